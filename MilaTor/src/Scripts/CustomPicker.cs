using Xamarin.Forms;

namespace MilaTor.Scripts
{
    /// <summary>
    /// A picker that carries the name of its drop-down image for a platform renderer to draw.
    /// </summary>
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(string), typeof(CustomPicker), string.Empty);

        public string Image
        {
            get { return (string)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
