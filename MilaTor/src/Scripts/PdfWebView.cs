using Xamarin.Forms;

namespace MilaTor.Scripts
{
    /// <summary>
    /// Web view for PDF documents; on Android the page points it at the bundled pdf.js viewer.
    /// </summary>
    public class PdfWebView : WebView
    {
    }
}
