// Stand-in for FFImageLoading.Forms.Platform.CachedImageRenderer: the two set-up calls 010 makes.
// Nothing is drawn headless, so they only note that they were made.
namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            IsInitialized = true;
        }

        public static void InitImageViewHandler()
        {
        }
    }
}
