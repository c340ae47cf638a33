/*
 * Builds the terms-of-use page by hiding the navigation bar, placing a back-title view above the
 * layout's existing children, and filling the terms label from an embedded text resource.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Common.Configuration;
using MilaTor.Scripts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsOfUsePage : ExtendedContentPage
    {
        public TermsOfUsePage()
        {
            InitializeComponent();

            // Remove navigation bar from page
            NavigationPage.SetHasNavigationBar(this, false);

            // Copy the children before clearing so they can be re-added after the title view,
            // keeping their order.
            var layoutChildren = PageLayout.Children.ToArray();
            PageLayout.Children.Clear();
            PageLayout.Children.Add(SimpleBackTitleView(this.Title));
            for (int i = 0; i < layoutChildren.Length; i++)
            {
                PageLayout.Children.Add(layoutChildren[i]);
            }

            // If the resource name matches nothing, the stream is null and the StreamReader
            // constructor throws.
            Stream stream = typeof(TermsOfUsePage).GetTypeInfo().Assembly.GetManifestResourceStream("MilaTor.Resources.TermsOfUse.txt");
            string termsText = "";
            using (var reader = new StreamReader(stream))
            {
                termsText = reader.ReadToEnd();
            }
            TermsLabel.Text = termsText;
        }
    }
}
