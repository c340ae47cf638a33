/*
 * Builds the sidebar menu from a fixed set of buttons, with the first one highlighted as the
 * current page. A click on another button moves the highlight and asks the root page to navigate
 * by that button's id. A click on the current button only toggles the root page's flyout.
 */
using MilaTor.Resources;
using MilaTor.Scripts;
using System;
using System.Collections.Generic;
using TrainingSystem.Domain.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// Reads Application.Current.MainPage on each access, so it yields null if the main page is
        /// not a MainPage.
        /// </summary>
        private MainPage RootPage { get { return Application.Current.MainPage as MainPage; } }
        /// <summary>
        /// Holds the id of the highlighted button and starts at 0, matching the highlight set
        /// below; it also serves as an index into sidebarButtons.
        /// </summary>
        private int _currentPage { get; set; }
        private List<SidebarButton> sidebarButtons = new List<SidebarButton>();

        public MenuPage(bool allowContactTrainer)
        {
            InitializeComponent();

            // Each id equals its list position, and Contact Trainer stays in the list even when
            // hidden, so indexing by id stays valid.
            sidebarButtons.Add(new SidebarButton(0, "My Courses", ""));
            sidebarButtons.Add(new SidebarButton(1, "Contact Trainer", ""));
            sidebarButtons.Add(new SidebarButton(2, "Guide for New Learners", ""));
            sidebarButtons.Add(new SidebarButton(3, "Technical Support", ""));
            sidebarButtons.Add(new SidebarButton(4, "Manage Downloads", ""));
            sidebarButtons.Add(new SidebarButton(5, "Profile", ""));
            sidebarButtons.Add(new SidebarButton(6, "Log Out", "logout_icon.png"));

            sidebarButtons[0]._ButtonBackground.BackgroundColor = App.ColorDictionary[AppColor.ColorPrimaryLight];

            ButtonLayout.Children.Add(sidebarButtons[0]);
            // When false, button 1 is never added to the layout and so never gets a click handler.
            if (allowContactTrainer)
            {
                ButtonLayout.Children.Add(sidebarButtons[1]);
            }
            ButtonLayout.Children.Add(sidebarButtons[2]);
            ButtonLayout.Children.Add(sidebarButtons[3]);
            ButtonLayout.Children.Add(sidebarButtons[4]);
            ButtonLayout.Children.Add(sidebarButtons[5]);
            ButtonLayout.Children.Add(sidebarButtons[6]);

            try
            {
                for (int i = 0; i < ButtonLayout.Children.Count; i++)
                {
                    if (ButtonLayout.Children[i].GetType() == typeof(SidebarButton))
                    {
                        (ButtonLayout.Children[i] as SidebarButton).Clicked += async (sender, e) =>
                        {
                            // For example, with page 0 current, tapping Profile highlights button
                            // 5, resets button 0, sets _currentPage to 5 and then navigates to 5;
                            // the old highlight is reset before _currentPage is overwritten.
                            if ((sender as SidebarButton).id != _currentPage)
                            {
                                (sender as SidebarButton)._ButtonBackground.BackgroundColor = App.ColorDictionary[AppColor.ColorPrimaryLight];
                                sidebarButtons[_currentPage]._ButtonBackground.BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary];
                                _currentPage = (sender as SidebarButton).id;
                                await RootPage.NavigateFromMenu((sender as SidebarButton).id);
                            }
                            else
                            {
                                RootPage.IsPresented = !RootPage.IsPresented;
                            }
                        };
                    }
                }
            }
            catch(Exception ex)
            {
                var msg = ex.Message;
            }
        }

        /// <summary>
        /// Toggles the flyout, like tapping the current page's button again.
        /// </summary>
        private void MenuButtonClicked(Object sender, EventArgs e)
        {
            RootPage.IsPresented = !RootPage.IsPresented;
        }
    }
}
