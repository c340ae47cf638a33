// Stand-in for Xamarin.Essentials DeviceDisplay (the served portable build throws on this platform).
namespace Xamarin.Essentials
{
    /// <summary>
    /// The display the app runs on. The headless device reports one fixed phone screen, in physical
    /// pixels as Essentials does (the pages compare Height with 900).
    /// </summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920);
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }
}
