/*
 * A list cell that shows a bullet followed by a label, laid out side by side; content is a binding
 * path into the cell's BindingContext, not literal text.
 */
using Xamarin.Forms;

namespace MilaTor.Menus.Common {
    public class ListItemCell : ViewCell {
        Label bullet;
        Label text;
        StackLayout layout;

        public ListItemCell(string content) {
            bullet = new Label();
            bullet.Text = "•";

            text = new Label();
            text.SetBinding(Label.TextProperty, content);

            layout = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { bullet, text } };
            View = layout;
        }
    }
}
