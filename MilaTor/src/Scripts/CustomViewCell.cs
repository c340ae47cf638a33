/*
 * Extends ViewCell with one bindable Color property, SelectedItemBackgroundColor, which nothing in
 * this class reads itself.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MilaTor.Scripts
{
    public class CustomViewCell : ViewCell
    {
        public Color SelectedItemBackgroundColor
        {
            get { return (Color)GetValue(SelectedItemBackgroundColorProperty); }
            set { SetValue(SelectedItemBackgroundColorProperty, value); }
        }

        /// <summary>
        /// Registered one-way with no change callbacks, so setting it only stores the value.
        /// </summary>
        public static readonly BindableProperty SelectedItemBackgroundColorProperty =
            BindableProperty.Create("SelectedItemBackgroundColor", typeof(Color), typeof(CustomViewCell), null, BindingMode.OneWay, null, null, null, null, null);
    }
}
