/*
 * Shows a Picker (pickerObject, from XAML) preset with one entry and focuses it when the view is
 * tapped. The Clicked event stores handlers in OnClicked and attaches one tap recognizer on the
 * first subscription. Once the last handler unsubscribes, it clears the view's gesture
 * recognizers.
 */
using System;
using MilaTor.Scripts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.Xaml.Internals.XamlLoader;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomContactPicker : ContentView
    {
        TapGestureRecognizer tapGestureRecognizer;

        public Picker PickerObject
        {
            get
            {
                return pickerObject;
            }
        }

        public CustomContactPicker()
        {
            InitializeComponent();

            pickerObject.ItemsSource = new[] { "Subject: Class" };

            Clicked += OnFocus;
        }

        public void OnFocus(object sender, EventArgs e)
        {
            PickerObject.Focus();
        }


        public event EventHandler OnClicked;
        public void OnButtonClicked()
        {
            // Raises the same handlers a tap would, but with null event args, so handlers must
            // tolerate a null e.
            OnClicked?.Invoke(this, null);
        }

        public event EventHandler Clicked
        {
            add
            {
                lock (this)
                {
                    OnClicked += value;
                    // Only the first subscription creates the recognizer, so a tap invokes each
                    // handler once.
                    if (tapGestureRecognizer == null)
                    {
                        tapGestureRecognizer = new TapGestureRecognizer();

                        // OnClicked is read when the tap happens, so handlers added later are also
                        // called.
                        tapGestureRecognizer.Tapped += (s, e) =>
                        {
                            // handle the tap
                            OnClicked?.Invoke(s, e);
                        };
                        GestureRecognizers.Add(tapGestureRecognizer);
                    }
                }
            }
            remove
            {
                lock (this)
                {
                    OnClicked -= value;
                    if (OnClicked == null)
                    {
                        // This clears every gesture recognizer on the view, not just the tap
                        // recognizer added here.
                        GestureRecognizers.Clear();
                        tapGestureRecognizer = null;
                    }
                }
            }
        }
    }
}
