// Stand-in for Android.Graphics as MilaTor.Droid uses it: Color, Bitmap, BitmapFactory.
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public static Color Green => new Color(unchecked((int)0xFF00FF00));

        public static Color Transparent => new Color(0);

        public static explicit operator int(Color color)
        {
            return color._argb;
        }
    }

    public class Bitmap : Java.Lang.Object
    {
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeResource(Resources res, int id)
        {
            return new Bitmap();
        }
    }
}
