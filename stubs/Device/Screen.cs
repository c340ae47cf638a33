// Stand-in for the phone's screen, touch and keyboard (the device): it starts the app as Android does
// and drives the real Xamarin.Forms pages on the headless platform. Every input runs on the main
// thread (Looper.MainLooper) and every call returns once the app is idle again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.OS;
using Android.StandIn;
using Newtonsoft.Json.Linq;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

namespace Device
{
    public static class Screen
    {
        private static int _seen;

        /// <summary>What the screen shows of one element: its line, the names it is found by, what a tap does.</summary>
        private sealed class Item
        {
            public string Line;
            public List<string> Names = new List<string>();
            public Action Tap;
            public object Element;
        }

        /// <summary>Launches the app as the phone does (MainApplication, then the launcher activity).</summary>
        public static void Start()
        {
            Microsoft.AppCenter.Crashes.Crashes.Tracked += text => Phone.Post("crash", "Crashes.TrackError " + text);
            Xamarin.Essentials.Launcher.Opened += (sender, uri) => Phone.Post("uri", uri.ToString());
            Phone.Launch(typeof(MilaTor.Droid.MainApplication).Assembly);
            Idle();
        }

        public static void Idle()
        {
            HeadlessPlatform.WaitForIdle();
        }

        /// <summary>The current screen as text, then what the phone showed since the last render.</summary>
        public static string Render()
        {
            var text = new StringBuilder();
            foreach (Item item in Main(() => Items(true)))
            {
                if (item.Line != null)
                {
                    text.AppendLine(item.Line);
                }
            }
            IReadOnlyList<Phone.Event> events = Phone.Events;
            foreach (Phone.Event e in events.Skip(_seen))
            {
                text.AppendLine("* " + e);
            }
            _seen = events.Count;
            return text.ToString();
        }

        /// <summary>Taps a button, image button, tappable label/image/view, list row, toolbar or menu item.</summary>
        public static void Tap(string text)
        {
            Act(Find(text, i => i.Tap != null).Tap);
        }

        /// <summary>Types into an entry or editor found by its placeholder or the label before it.</summary>
        public static void Type(string field, string text)
        {
            var input = (InputView)Find(field, i => i.Element is InputView).Element;
            Act(() => input.Text = text);
        }

        public static void Pick(string field, string item)
        {
            var picker = (Picker)Find(field, i => i.Element is Picker).Element;
            Act(() =>
            {
                int index = picker.Items.ToList().FindIndex(t => string.Equals(t, item, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    throw new InvalidOperationException("No item \"" + item + "\" in " + field);
                }
                picker.SelectedIndex = index;
            });
        }

        public static void Check(string label, bool on = true)
        {
            var box = (CheckBox)Find(label, i => i.Element is CheckBox).Element;
            Act(() => box.IsChecked = on);
        }

        /// <summary>The back key.</summary>
        public static void Back()
        {
            Phone.Back();
            Idle();
        }

        /// <summary>Presses a button of the open alert or action sheet.</summary>
        public static void Answer(string button)
        {
            Dialog dialog = HeadlessPlatform.OpenDialogs.LastOrDefault(d => d.Buttons.Contains(button, StringComparer.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("No open dialog has \"" + button + "\"");
            Act(() => dialog.Answer(dialog.Buttons.First(b => string.Equals(b, button, StringComparison.OrdinalIgnoreCase))));
        }

        /// <summary>Pull to refresh on the refresh view shown.</summary>
        public static void Refresh()
        {
            var view = (RefreshView)Main(() => Items(false)).First(i => i.Element is RefreshView).Element;
            Act(() => view.IsRefreshing = true);
        }

        /// <summary>A push message arrives with the JSON object's keys and values as its data.</summary>
        public static void Push(string json)
        {
            var data = JObject.Parse(json).Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.String ? (object)(string)p.Value : p.Value.ToString());
            Act(() => FirebasePushNotificationManager.DeliverMessage(data));
        }

        /// <summary>Firebase hands out a new push token.</summary>
        public static void NewToken(string token)
        {
            Act(() => FirebasePushNotificationManager.DeliverToken(token));
        }

        /// <summary>The foreground web view goes to the URL (as when the page navigates).</summary>
        public static void Navigate(string url)
        {
            AWebView view = Main(ForegroundWebView);
            Act(() => view.ClickLink(url));
        }

        /// <summary>The foreground web view's page opens the link in a new window.</summary>
        public static void OpenWindow(string url)
        {
            AWebView view = Main(ForegroundWebView);
            Act(() => view.OpenWindow(url));
        }

        /// <summary>Airplane mode off (on) or on (off): with it, no internet and no connection types.</summary>
        public static void Network(bool on)
        {
            Act(() => Xamarin.Essentials.Connectivity.NetworkAccess = on ? Xamarin.Essentials.NetworkAccess.Internet : Xamarin.Essentials.NetworkAccess.None);
        }

        /// <summary>The foreground web view's page stores the value (localStorage).</summary>
        public static void SetLocalStorage(string key, string value)
        {
            AWebView view = Main(ForegroundWebView);
            Act(() => view.LocalStorage[key] = value);
        }

        private static T Main<T>(Func<T> func)
        {
            return Looper.MainLooper.RunAsync(func).GetAwaiter().GetResult();
        }

        /// <summary>Input goes to the main thread as on the phone (an exception there is the app's crash).</summary>
        private static void Act(Action action)
        {
            Looper.MainLooper.Post(action);
            Idle();
        }

        private static Item Find(string text, Func<Item, bool> filter)
        {
            List<Item> items = Main(() => Items(false)).Where(filter).ToList();
            string wanted = text.Trim();
            return items.FirstOrDefault(i => i.Names.Any(n => n?.Trim() == wanted))
                ?? items.FirstOrDefault(i => i.Names.Any(n => string.Equals(n?.Trim(), wanted, StringComparison.OrdinalIgnoreCase)))
                ?? items.FirstOrDefault(i => i.Names.Any(n => n != null && n.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0))
                ?? throw new InvalidOperationException("Not on the screen: \"" + text + "\"");
        }

        private static AWebView ForegroundWebView()
        {
            Android.App.Activity activity = Phone.CurrentActivity;
            if (!(activity is FormsAppCompatActivity))
            {
                return activity?.ContentViews.OfType<AWebView>().FirstOrDefault() ?? throw new InvalidOperationException("No web view on the screen");
            }
            object webView = Items(false).FirstOrDefault(i => i.Element is WebView)?.Element ?? throw new InvalidOperationException("No web view on the screen");
            return (HeadlessPlatform.GetRenderer((WebView)webView) as WebViewRenderer)?.Control;
        }

        /// <summary>What is on screen, in order (on the main thread).</summary>
        private static List<Item> Items(bool dialogs)
        {
            var items = new List<Item>();
            Android.App.Activity activity = Phone.CurrentActivity;
            if (activity != null && !(activity is FormsAppCompatActivity))
            {
                items.Add(new Item { Line = "== " + activity.GetType().Name + " ==" });
                foreach (Android.Views.View view in activity.ContentViews.Where(v => v.Visibility == Android.Views.ViewStates.Visible))
                {
                    string name = typeof(MilaTor.Droid.Resource.Id).GetFields().FirstOrDefault(f => Equals(f.GetValue(null), view.Id))?.Name;
                    if (view is AWebView web)
                    {
                        items.Add(new Item { Line = "web: " + web.Url, Element = web, Names = { name } });
                    }
                    else if (view is Android.Widget.Button button)
                    {
                        items.Add(new Item { Line = "[ " + name + " ]", Names = { name }, Tap = () => button.PerformClick() });
                    }
                }
                return items;
            }
            var hidden = new HashSet<Page>();
            foreach (Page page in HeadlessPlatform.ShownPages)
            {
                if (page is FlyoutPage flyout && !flyout.IsPresented)
                {
                    hidden.Add(flyout.Flyout);
                }
                if (hidden.Contains(page) || page is NavigationPage || page is FlyoutPage || page is TabbedPage)
                {
                    continue;
                }
                items.Add(new Item { Line = "== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==" });
                foreach (ToolbarItem tool in page.ToolbarItems)
                {
                    items.Add(new Item { Line = "[ " + (tool.Text ?? File(tool.IconImageSource)) + " ]", Names = { tool.Text, File(tool.IconImageSource), tool.AutomationId }, Tap = ((IMenuItemController)tool).Activate });
                }
                Walk(page, new Walker { Items = items }, null);
            }
            if (dialogs)
            {
                foreach (Dialog dialog in HeadlessPlatform.OpenDialogs)
                {
                    items.Add(new Item { Line = dialog.ToString() });
                }
            }
            return items;
        }

        private sealed class Walker
        {
            public List<Item> Items;
            public string LastLabel;
            public Item PendingCheck;
        }

        private static void Walk(Element element, Walker w, View tappable)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                tappable = view;
                w.Items.Add(new Item { Names = { view.AutomationId, view.StyleId }, Tap = TapOn(view), Element = view });
            }
            Action tap = tappable == null ? null : TapOn(tappable);
            switch (element)
            {
                case Label label:
                    string text = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrEmpty(text))
                    {
                        break;
                    }
                    // A tappable span (a link in a formatted text) is tapped by its own text.
                    foreach (Span span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.Any()).ToList() ?? new List<Span>())
                    {
                        w.Items.Add(new Item { Names = { span.Text }, Tap = () => span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList().ForEach(r => r.SendTapped(label)), Element = span });
                    }
                    if (w.PendingCheck != null)
                    {
                        w.PendingCheck.Line += " " + text;
                        w.PendingCheck.Names.Add(text);
                        w.PendingCheck = null;
                    }
                    else
                    {
                        w.Items.Add(new Item { Line = tap == null ? text : "[ " + text + " ]", Names = { text, label.AutomationId, label.StyleId }, Tap = tap, Element = label });
                    }
                    w.LastLabel = text;
                    break;
                case Button button:
                    w.Items.Add(new Item
                    {
                        Line = "[ " + (string.IsNullOrEmpty(button.Text) ? File(button.ImageSource) : button.Text) + " ]" + (button.IsEnabled ? "" : " (off)"),
                        Names = { button.Text, button.AutomationId, button.StyleId, File(button.ImageSource) },
                        Tap = () => { if (button.IsEnabled) ((IButtonController)button).SendClicked(); },
                        Element = button,
                    });
                    break;
                case ImageButton imageButton:
                    w.Items.Add(new Item
                    {
                        Line = "[ " + File(imageButton.Source) + " ]" + (imageButton.IsEnabled ? "" : " (off)"),
                        Names = { File(imageButton.Source), imageButton.AutomationId, imageButton.StyleId },
                        Tap = () => { if (imageButton.IsEnabled) ((IButtonController)imageButton).SendClicked(); },
                        Element = imageButton,
                    });
                    break;
                case Image image when tap != null && !string.IsNullOrEmpty(File(image.Source)):
                    w.Items.Add(new Item { Line = "[ " + File(image.Source) + " ]", Names = { File(image.Source), image.AutomationId, image.StyleId }, Tap = tap, Element = image });
                    break;
                case InputView input:
                    string placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    string shown = (input as Entry)?.IsPassword == true ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    w.Items.Add(new Item
                    {
                        Line = (string.IsNullOrEmpty(placeholder) ? w.LastLabel : placeholder) + ": [" + shown + "]" + (input.IsEnabled ? "" : " (off)"),
                        Names = { placeholder, w.LastLabel, input.AutomationId, input.StyleId },
                        Element = input,
                    });
                    break;
                case Picker picker:
                    w.Items.Add(new Item
                    {
                        Line = (string.IsNullOrEmpty(picker.Title) ? w.LastLabel : picker.Title) + ": <" + picker.SelectedItem + "> (" + string.Join(" | ", picker.Items) + ")" + (picker.IsEnabled ? "" : " (off)"),
                        Names = { picker.Title, w.LastLabel, picker.AutomationId, picker.StyleId },
                        Element = picker,
                    });
                    break;
                case CheckBox check:
                    w.PendingCheck = new Item { Line = check.IsChecked ? "[x]" : "[ ]", Names = { w.LastLabel, check.AutomationId, check.StyleId }, Tap = () => check.IsChecked = !check.IsChecked, Element = check };
                    w.Items.Add(w.PendingCheck);
                    break;
                case ActivityIndicator busy when busy.IsRunning:
                    w.Items.Add(new Item { Line = "(busy)" });
                    break;
                case RefreshView refresh:
                    w.Items.Add(new Item { Line = refresh.IsRefreshing ? "(refreshing)" : null, Element = refresh });
                    break;
                case WebView web:
                    AWebView control = (HeadlessPlatform.GetRenderer(web) as WebViewRenderer)?.Control;
                    // A page loaded from HTML shows its text.
                    string url = control?.Data != null ? Text(control.Data) : control?.Url;
                    string source = web.Source is UrlWebViewSource u ? u.Url : web.Source is HtmlWebViewSource h ? "(html " + h.Html?.Length + " chars)" : null;
                    w.Items.Add(new Item { Line = "web: " + (url ?? source), Names = { web.AutomationId, web.StyleId }, Element = web });
                    break;
                case ListView list:
                    int index = 0;
                    foreach (Cell cell in ((ITemplatedItemsView<Cell>)list).TemplatedItems.ToList())
                    {
                        var row = new Walker { Items = new List<Item>() };
                        if (cell is TextCell textCell)
                        {
                            row.Items.Add(new Item { Line = textCell.Text, Names = { textCell.Text } });
                            row.Items.Add(new Item { Line = textCell.Detail, Names = { textCell.Detail } });
                        }
                        else if (cell is ViewCell viewCell && viewCell.View != null)
                        {
                            Walk(viewCell.View, row, null);
                        }
                        int at = index++;
                        Cell tapped = cell;
                        var item = new Item { Line = "- " + string.Join(" / ", row.Items.Select(i => i.Line).Where(l => !string.IsNullOrEmpty(l))), Tap = () => list.NotifyRowTapped(at, tapped), Element = cell };
                        item.Names.AddRange(row.Items.SelectMany(i => i.Names));
                        w.Items.Add(item);
                        w.Items.AddRange(row.Items.Where(i => i.Tap != null).Select(i => new Item { Names = i.Names, Tap = i.Tap, Element = i.Element }));
                    }
                    return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
            {
                Walk(child, w, tappable);
            }
        }

        private static Action TapOn(View view)
        {
            return () =>
            {
                foreach (TapGestureRecognizer recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    recognizer.SendTapped(view);
                }
            };
        }

        /// <summary>The text of an HTML page: no tags, styles or scripts, entities decoded, spaces collapsed.</summary>
        private static string Text(string html)
        {
            string text = Regex.Replace(html, @"<(style|script)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", " ");
            return Regex.Replace(System.Net.WebUtility.HtmlDecode(text), @"\s+", " ").Trim();
        }

        /// <summary>An image's file name ("menu_icon"), or null.</summary>
        private static string File(ImageSource source)
        {
            return (source as FileImageSource)?.File;
        }
    }
}
