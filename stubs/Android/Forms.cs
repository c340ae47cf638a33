// Stand-in for Xamarin.Forms.Forms.Init of Xamarin.Forms' Android platform: it installs a
// headless platform under the real Xamarin.Forms. Device.PlatformServices runs main-thread work on
// the phone's main Looper (Android.OS.Looper.MainLooper), timers post to it, OpenUri shows the link
// on the phone's screen log, sizes are plain numbers; an ISystemResourcesProvider supplies the
// system styles; HeadlessPlatform shows the pages (Appearing, alerts, renderers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            HeadlessPlatform.Context = activity ?? HeadlessPlatform.Context;
            if (IsInitialized)
            {
                return;
            }
            Device.PlatformServices = new HeadlessPlatformServices();
            Device.Info = new HeadlessDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new List<string>());
            DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            HeadlessPlatform.Start();
            IsInitialized = true;
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient _http = new HttpClient();

        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        /// <summary>Always queued, as Android's Handler.Post does, also when called on the main thread.</summary>
        public void BeginInvokeOnMainThread(Action action)
        {
            Looper.MainLooper.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new HeadlessTicker();
        }

        /// <summary>This assembly first, so that the app's renderers replace the default ones.</summary>
        public Assembly[] GetAssemblies()
        {
            Assembly self = typeof(HeadlessPlatformServices).Assembly;
            return new[] { self }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => a != self && !a.IsDynamic)).ToArray();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Android's sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return _http.GetStreamAsync(uri);
        }

        /// <summary>The app's isolated storage (UriImageSource keeps its image cache there), as on Android.</summary>
        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new IsolatedStorageFile(System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication());
        }

        private class IsolatedStorageFile : IIsolatedStorageFile
        {
            private readonly System.IO.IsolatedStorage.IsolatedStorageFile _store;

            public IsolatedStorageFile(System.IO.IsolatedStorage.IsolatedStorageFile store)
            {
                _store = store;
            }

            public Task CreateDirectoryAsync(string path)
            {
                _store.CreateDirectory(path);
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(_store.DirectoryExists(path));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(_store.FileExists(path));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(_store.GetLastWriteTime(path));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
                => Task.FromResult<Stream>(_store.OpenFile(path, mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
                => Task.FromResult<Stream>(_store.OpenFile(path, mode, access, share));
        }

        /// <summary>The link shows on the phone's screen log (event "uri").</summary>
        public void OpenUriAction(Uri uri)
        {
            global::Android.StandIn.Phone.Post("uri", uri.ToString());
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }), null, interval, interval);
        }

        public void QuitApplication()
        {
            global::Android.StandIn.Phone.Post("quit", "application quit");
        }

        /// <summary>Nothing is drawn: every native view measures the same.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(100, 40));
        }
    }

    /// <summary>Animations are off (as with the animator scale at 0): they jump to their end.</summary>
    public class HeadlessTicker : Ticker
    {
        private Timer _timer;

        public override bool SystemEnabled => false;

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>A 360x640 dp phone in portrait at 3x.</summary>
    public class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    /// <summary>The system styles Xamarin.Forms looks up (Device.Styles), sized as on Android.</summary>
    public class HeadlessSystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(24);
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(16);
            resources[Device.Styles.BodyStyleKey] = LabelStyle(14);
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(12);
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(16);
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14);
            return resources;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }
}
