using System;
using Xamarin.Forms;

namespace MilaTor.Scripts
{
    /// <summary>
    /// A label that can be tapped like a button: subscribing to Clicked adds one tap recognizer,
    /// the same way DetailedButton does.
    /// </summary>
    public class ExtendedLabel : Label
    {
        public event EventHandler OnClicked;

        TapGestureRecognizer tapGestureRecognizer;

        public event EventHandler Clicked
        {
            add
            {
                lock (this)
                {
                    OnClicked += value;

                    if (tapGestureRecognizer == null)
                    {
                        tapGestureRecognizer = new TapGestureRecognizer();
                        tapGestureRecognizer.Tapped += (s, e) => { OnClicked?.Invoke(s, e); };
                        GestureRecognizers.Add(tapGestureRecognizer);
                    }
                }
            }
            remove
            {
                lock (this)
                {
                    OnClicked -= value;

                    if (OnClicked == null && tapGestureRecognizer != null)
                    {
                        GestureRecognizers.Remove(tapGestureRecognizer);
                        tapGestureRecognizer = null;
                    }
                }
            }
        }
    }
}
