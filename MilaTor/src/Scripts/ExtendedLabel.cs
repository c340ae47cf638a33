using System;
using Xamarin.Forms;

namespace MilaTor.Scripts
{
    /// <summary>
    /// A label that can be tapped like a button: the first subscriber to Clicked adds the one tap
    /// recognizer that raises it.
    /// </summary>
    public class ExtendedLabel : Label
    {
        EventHandler clicked;
        TapGestureRecognizer tapGestureRecognizer;

        public event EventHandler Clicked
        {
            add
            {
                if (tapGestureRecognizer == null)
                {
                    tapGestureRecognizer = new TapGestureRecognizer();
                    tapGestureRecognizer.Tapped += (s, e) => clicked?.Invoke(s, e);
                    GestureRecognizers.Add(tapGestureRecognizer);
                }
                clicked += value;
            }
            remove
            {
                clicked -= value;
            }
        }
    }
}
