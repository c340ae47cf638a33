// THROWAWAY probe (not committed)
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.StandIn;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Xunit.Abstractions;

namespace MilaTor.Tests
{
    public static class P
    {
        public static IEnumerable<Element> Tree(Element e)
            => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Tree));
        public static void Main(Action a) { Looper.MainLooper.Run(a); HeadlessPlatform.WaitForIdle(); }
        public static bool Vis(Element e) { for (var x = e; x != null; x = x.Parent) if (x is VisualElement v && !v.IsVisible) return false; return true; }
        public static string Dump()
        {
            var sb = new System.Text.StringBuilder();
            string r = null;
            Looper.MainLooper.Run(() => {
                var pages = HeadlessPlatform.ShownPages;
                foreach (var p in pages) {
                    sb.AppendLine("== " + p.GetType().Name + " '" + p.Title + "'");
                    if (p is NavigationPage || p is FlyoutPage) continue;
                    foreach (var e in Tree(p).Where(Vis)) {
                        switch (e) {
                            case Label l when !string.IsNullOrEmpty(l.Text): sb.AppendLine(" L " + l.Text); break;
                            case Button b: sb.AppendLine(" B [" + b.Text + "] " + b.ImageSource + (b.IsEnabled?"":" (disabled)")); break;
                            case ImageButton ib: sb.AppendLine(" IB " + ib.Source + " " + ib.AutomationId); break;
                            case Entry en: sb.AppendLine(" E " + en.Placeholder + ": [" + en.Text + "]"); break;
                            case Picker pk: sb.AppendLine(" P " + pk.Title + ": " + pk.SelectedItem); break;
                            case WebView w: sb.AppendLine(" W " + (w.Source as UrlWebViewSource)?.Url + (w.Source as HtmlWebViewSource)?.Html?.Substring(0, Math.Min(80, (w.Source as HtmlWebViewSource).Html.Length))); break;
                            case Image im: sb.AppendLine(" I " + im.Source); break;
                            case ContentView cv: sb.AppendLine(" CV " + cv.GetType().Name); break;
                        }
                    }
                }
                foreach (var d in HeadlessPlatform.OpenDialogs) sb.AppendLine(" D " + d);
            });
            foreach (var ev in Phone.Events) sb.AppendLine(" EV " + ev);
            Phone.ClearEvents();
            return sb.ToString();
        }
        public static T Find<T>(Func<T, bool> f) where T : Element
        {
            T r = null;
            Looper.MainLooper.Run(() => r = HeadlessPlatform.ShownPages.SelectMany(Tree).OfType<T>().Where(Vis).FirstOrDefault(f));
            return r;
        }
        public static void Click(Button b) => Main(() => ((IButtonController)b).SendClicked());
        public static void SignIn(string u, string pw)
        {
            var es = new List<Entry>();
            Looper.MainLooper.Run(() => es = Tree(HeadlessPlatform.CurrentPage).OfType<Entry>().ToList());
            Main(() => { es[0].Text = u; es[1].Text = pw; });
            Click(Find<Button>(b => b.Text == "SIGN IN"));
        }
    }

    [Collection("server")]
    public class ZzProbe
    {
        ITestOutputHelper o;
        public ZzProbe(ServerFixture f, ITestOutputHelper o) { this.o = o; }

        [Fact]
        public void Probe()
        {
            P.SignIn("alice", "Northwind1!");
            System.Threading.Thread.Sleep(2000); HeadlessPlatform.WaitForIdle();
            o.WriteLine(P.Dump());
        }
    }
}
