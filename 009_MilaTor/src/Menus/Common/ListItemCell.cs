using Xamarin.Forms;

namespace MilaTor.Menus.Common {
    public class ListItemCell : ViewCell {
        Label bullet;
        Label text;
        StackLayout layout;

        public ListItemCell(string content) {
            bullet = new Label();
            // The bullet is bound by path rather than set as literal text.
            bullet.SetBinding(Label.TextProperty, "•");

            text = new Label();
            // The content string is used as a binding path, not as the displayed text.
            text.SetBinding(Label.TextProperty, content);

        }
    }
}
