/*
 * Shows one contact message: the constructor fills the sender, date and content labels, and shows
 * the note label only when a note is given.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MilaTor.Menus
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactMessagePost : ContentView
    {
        public ContactMessagePost(string sender, string date, string contents, string note = "")
        {
            // Must run first, because it creates the named controls used below.
            InitializeComponent();

            messageSender.Text = sender;
            messageSendDate.Text = date;
            messageContent.Text = contents;

            if (!string.IsNullOrEmpty(note))
            {
                this.messageNote.IsVisible = true;
                messageNote.Text = note;
            }
            else
            {
                this.messageNote.IsVisible = false;
            }
        }

        public void SetBackgroundColor(bool value)
        {
            // False applies the fixed hex colour instead of white.
            if (value)
                this.messagePostBackground.BackgroundColor = Color.White;
            else
                this.messagePostBackground.BackgroundColor = Color.FromHex("#387E7A7A");
        }
    }
}
