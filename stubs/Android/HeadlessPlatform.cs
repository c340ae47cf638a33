// Stand-in for the page-showing half of Xamarin.Forms' Android platform (Platform, the page
// renderers, the alert dialogs), headless. For the Application that LoadApplication attaches it
// works out which pages are on screen (top modal page or MainPage; a NavigationPage's or
// TabbedPage's current page; a FlyoutPage's flyout and detail), enables them for the platform,
// creates the registered renderers (WebView), and sends Appearing/Disappearing as they come and go,
// a moment later on the main thread as Android does. DisplayAlert/DisplayActionSheet open a Dialog
// that stays in OpenDialogs until answered.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public static class HeadlessPlatform
    {
        private static readonly object _subscriber = new object();
        private static readonly HashSet<Element> _watched = new HashSet<Element>();
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private static readonly List<Dialog> _dialogs = new List<Dialog>();
        private static List<Page> _shown = new List<Page>();
        private static Application _application;
        private static Page _root;
        private static int _refreshPending;

        /// <summary>The context renderers are made with (the activity that called Forms.Init).</summary>
        public static global::Android.Content.Context Context { get; internal set; }

        public static Application Application => _application;

        /// <summary>The pages on screen, outermost first; the last is the page the user sees.</summary>
        public static IReadOnlyList<Page> ShownPages => _shown.ToList();

        public static Page CurrentPage => _shown.LastOrDefault();

        public static IReadOnlyList<Dialog> OpenDialogs
        {
            get { lock (_dialogs) return _dialogs.ToList(); }
        }

        /// <summary>The renderer made for the element (a WebViewRenderer for a WebView), or null.</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return _renderers.TryGetValue(element, out IVisualElementRenderer renderer) ? renderer : null;
        }

        internal static void Start()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, (page, arguments) => Open(new Dialog(page, arguments)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, (page, arguments) => Open(new Dialog(page, arguments)));
        }

        /// <summary>
        /// Shows this application's pages (LoadApplication calls it). They appear once the main
        /// thread's current work is done (after the activity's OnCreate, as on Android).
        /// </summary>
        public static void Attach(Application application)
        {
            Looper.MainLooper.Run(() =>
            {
                if (_application == application)
                {
                    return;
                }
                if (_application != null)
                {
                    _application.PropertyChanged -= OnPropertyChanged;
                    _application.ModalPushed -= OnModalChanged;
                    _application.ModalPopped -= OnModalChanged;
                }
                _application = application;
                application.PropertyChanged += OnPropertyChanged;
                application.ModalPushed += OnModalChanged;
                application.ModalPopped += OnModalChanged;
                ScheduleRefresh();
            });
        }

        internal static void SendDisappearing()
        {
            for (int i = _shown.Count - 1; i >= 0; i--)
            {
                _shown[i].SendDisappearing();
            }
        }

        internal static void SendAppearing()
        {
            foreach (Page page in _shown)
            {
                page.SendAppearing();
            }
        }

        /// <summary>
        /// Back key on the Forms activity: the top modal page or the MainPage handles it (a
        /// NavigationPage pops); an unhandled modal page is popped. False when nothing took it.
        /// </summary>
        public static bool SendBackButtonPressed()
        {
            if (_application == null)
            {
                return false;
            }
            Page modal = _application.NavigationProxy.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    _application.NavigationProxy.PopModalAsync();
                }
                return true;
            }
            return _application.MainPage?.SendBackButtonPressed() ?? false;
        }

        /// <summary>
        /// Waits (off the main thread) until the main thread has nothing queued and no async void
        /// method started there is still running, or one waits on an open dialog. False on timeout.
        /// </summary>
        public static bool WaitForIdle(int timeoutMilliseconds = 30000)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                throw new InvalidOperationException("WaitForIdle blocks; call it off the main thread.");
            }
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (clock.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Looper looper = Looper.MainLooper;
                bool idle = looper.IsIdle && Volatile.Read(ref _refreshPending) == 0
                    && (looper.PendingOperations == 0 || OpenDialogs.Count > 0);
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= 3)
                {
                    return true;
                }
                Thread.Sleep(20);
            }
            return false;
        }

        private static void Open(Dialog dialog)
        {
            lock (_dialogs)
            {
                _dialogs.Add(dialog);
            }
        }

        internal static void Close(Dialog dialog)
        {
            lock (_dialogs)
            {
                _dialogs.Remove(dialog);
            }
        }

        private static void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MainPage":
                case "CurrentPage":
                case "Detail":
                case "Flyout":
                case "Master":
                    ScheduleRefresh();
                    break;
            }
        }

        private static void OnModalChanged(object sender, EventArgs e)
        {
            ScheduleRefresh();
        }

        private static void ScheduleRefresh()
        {
            if (Interlocked.Exchange(ref _refreshPending, 1) == 0)
            {
                Looper.MainLooper.Post(Refresh);
            }
        }

        private static void Refresh()
        {
            Volatile.Write(ref _refreshPending, 0);
            var shown = new List<Page>();
            Page root = _application == null ? null : (_application.NavigationProxy.ModalStack.LastOrDefault() ?? _application.MainPage);
            Collect(root, shown);
            foreach (Page page in shown)
            {
                Enable(page);
            }
            if (root != null && root != _root)
            {
                _root = root;
                root.Layout(new Rectangle(Point.Zero, Device.Info.ScaledScreenSize));
            }
            List<Page> old = _shown;
            _shown = shown;
            for (int i = old.Count - 1; i >= 0; i--)
            {
                if (!shown.Contains(old[i]))
                {
                    old[i].SendDisappearing();
                }
            }
            foreach (Page page in shown)
            {
                if (!old.Contains(page))
                {
                    page.SendAppearing();
                }
            }
        }

        private static void Collect(Page page, List<Page> shown)
        {
            if (page == null || shown.Contains(page))
            {
                return;
            }
            shown.Add(page);
            if (_watched.Add(page))
            {
                page.PropertyChanged += OnPropertyChanged;
                page.DescendantAdded += (sender, e) => Enable(e.Element);
            }
            switch (page)
            {
                case NavigationPage navigation:
                    Collect(navigation.CurrentPage, shown);
                    break;
                case FlyoutPage flyout:
                    Collect(flyout.Flyout, shown);
                    Collect(flyout.Detail, shown);
                    break;
                case TabbedPage tabbed:
                    Collect(tabbed.CurrentPage, shown);
                    break;
            }
        }

        /// <summary>The element and its descendants: platform enabled, and given their renderers.</summary>
        private static void Enable(Element element)
        {
            if (element is VisualElement visual)
            {
                visual.IsPlatformEnabled = true;
                if (!_renderers.TryGetValue(visual, out _))
                {
                    Type rendererType = Registrar.Registered.GetHandlerTypeForObject(visual);
                    if (rendererType != null && typeof(IVisualElementRenderer).IsAssignableFrom(rendererType))
                    {
                        var renderer = (IVisualElementRenderer)Activator.CreateInstance(rendererType, Context ?? global::Android.App.Application.Context);
                        _renderers.Add(visual, renderer);
                        renderer.SetElement(visual);
                    }
                }
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }
    }

    /// <summary>An open alert or action sheet. Answer it with one of its Buttons.</summary>
    public class Dialog
    {
        private readonly Action<string> _answer;

        internal Dialog(Page page, AlertArguments arguments)
        {
            Page = page;
            Kind = "alert";
            Title = arguments.Title;
            Message = arguments.Message;
            Buttons = new[] { arguments.Accept, arguments.Cancel }.Where(b => b != null).ToList();
            _answer = button => arguments.SetResult(button != null && button == arguments.Accept);
        }

        internal Dialog(Page page, ActionSheetArguments arguments)
        {
            Page = page;
            Kind = "actionsheet";
            Title = arguments.Title;
            Buttons = new[] { arguments.Destruction }.Concat(arguments.Buttons ?? new string[0]).Concat(new[] { arguments.Cancel }).Where(b => b != null).ToList();
            _answer = button => arguments.SetResult(button);
        }

        public Page Page { get; }

        /// <summary>"alert" or "actionsheet".</summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Presses the button (null: dismissed, as by the back key).</summary>
        public void Answer(string button)
        {
            HeadlessPlatform.Close(this);
            _answer(button);
        }

        public override string ToString()
        {
            return "[" + Kind + "] " + Title + (Message == null ? "" : ": " + Message) + " (" + string.Join(" | ", Buttons) + ")";
        }
    }
}
