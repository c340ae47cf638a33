// Stand-in for Xamarin.Essentials DeviceDisplay (the served portable build throws on this platform).
namespace Xamarin.Essentials
{
    /// <summary>
    /// The display the app runs on. The headless device reports one fixed phone screen, in physical
    /// pixels as Essentials does (the pages compare Height with 900), at 3 pixels per layout unit.
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 3);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }
}
