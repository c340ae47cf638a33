// Stands in for the Resource class that the Android build generates from Resources/: the ids of the
// layouts, of the views they declare and of the mipmap icon, as MilaTor.Droid uses them. The Android stand-in's
// SetContentView finds a layout's file and its views' ids here by name.
namespace MilaTor.Droid
{
    public partial class Resource
    {
        public partial class Id
        {
            public const int BackButton = 0x7f080001;
            public const int toolbar = 0x7f080002;
            public const int web_view = 0x7f080003;
        }

        public partial class Layout
        {
            public const int activity_webview = 0x7f0b0001;
            public const int Tabbar = 0x7f0b0002;
            public const int Toolbar = 0x7f0b0003;
        }

        public partial class Mipmap
        {
            public const int icon = 0x7f0d0001;
        }
    }
}
