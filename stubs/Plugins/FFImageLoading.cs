// Stand-in for FFImageLoading.Forms.Platform.CachedImageRenderer: the two set-up calls MilaTor.Droid makes.
// Nothing is drawn headless, so they do nothing.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static void Init(bool? enableFastRenderer)
        {
        }

        public static void InitImageViewHandler()
        {
        }
    }
}
