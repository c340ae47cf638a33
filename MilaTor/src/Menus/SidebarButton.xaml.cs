/*
 * A sidebar menu entry that shows a text and an image and raises OnClicked when tapped or when
 * OnButtonClicked is called. Subscribing through Clicked attaches a single tap recognizer on the
 * first handler, and removing the last handler detaches recognizers again.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SidebarButton : ContentView
    {
        TapGestureRecognizer tapGestureRecognizer;
        public StackLayout _ButtonBackground {
            get { return ButtonBackground; }
        }

        public event EventHandler OnClicked;
        public void OnButtonClicked()
        {
            // Passes null event args, unlike taps, which forward the tap's sender and args.
            OnClicked?.Invoke(this, null);
        }

        public event EventHandler Clicked
        {
            add
            {
                lock(this)
                {
                    this.OnClicked += value;
                    if (tapGestureRecognizer == null)
                    {
                        tapGestureRecognizer = new TapGestureRecognizer();
                        // Reads OnClicked at each tap, so handlers added after the recognizer was
                        // created are still called.
                        tapGestureRecognizer.Tapped += (s, e) => this.OnClicked?.Invoke(s, e);
                        GestureRecognizers.Add(tapGestureRecognizer);
                    }
                }
            }
            remove
            {
                lock(this)
                {
                    this.OnClicked -= value;
                    if (this.OnClicked == null)
                    {
                        // Clear drops every gesture recognizer on this view, not just the tap one;
                        // nulling the field lets the next add create a fresh recognizer.
                        this.GestureRecognizers.Clear();
                        this.tapGestureRecognizer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Stays -1 until the constructor assigns the given id.
        /// </summary>
        public int id = -1;

        public SidebarButton(int id, string text, string image = "")
        {
            InitializeComponent();
            this.id = id;
            buttonText.Text = text;
            buttonImage.Source = image;
        }

        public void SetNotCurrent()
        {
            // Only sets the background, to the color stored under ColorPrimary.
            ButtonBackground.BackgroundColor = App.ColorDictionary[AppColor.ColorPrimary];
        }
    }
}
