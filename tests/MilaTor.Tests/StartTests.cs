using System.Collections.Generic;
using System.Linq;
using MilaTor.Menus;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace MilaTor.Tests
{
    [Collection("server")]
    public class StartTests
    {
        public StartTests(ServerFixture fixture) { }

        static IEnumerable<Element> Tree(Element element)
            => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        [Fact]
        public void Start_shows_the_login_page_in_a_navigation_page()
        {
            Assert.IsType<NavigationPage>(Application.Current.MainPage);
            var login = Assert.IsType<LoginPage>(HeadlessPlatform.CurrentPage);
            var entries = Tree(login).OfType<Entry>().ToList();
            Assert.Equal(new[] { false, true }, entries.Select(e => e.IsPassword));
            Assert.Equal(new[] { "Username", "Password" }, Tree(login).OfType<Label>().Select(l => l.Text).Where(t => t == "Username" || t == "Password"));
            Assert.Contains(Tree(login).OfType<Button>(), b => b.Text == "SIGN IN" && b.IsEnabled);
        }
    }
}
