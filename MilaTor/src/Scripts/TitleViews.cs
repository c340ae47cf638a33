using Xamarin.Forms;

namespace MilaTor.Scripts
{
    /// <summary>
    /// A title bar built by ExtendedContentPage and the text button on it.
    /// </summary>
    public class TextButtonTitleView
    {
        public View view;
        public Button textButton;

        public TextButtonTitleView(View view, Button textButton)
        {
            this.view = view;
            this.textButton = textButton;
        }
    }

    /// <summary>
    /// A title bar built by ExtendedContentPage and the image button on it.
    /// </summary>
    public class ImageButtonTitleView
    {
        public View view;
        public Button imageButton;

        public ImageButtonTitleView(View view, Button imageButton)
        {
            this.view = view;
            this.imageButton = imageButton;
        }
    }

    /// <summary>
    /// A title bar with the kebab button, the text button, and the card (group and button) that
    /// the kebab opens.
    /// </summary>
    public class CardButtonTitleView
    {
        public View view;
        public ImageButton kebobButton;
        public Button textButton;
        public StackLayout cardGroup;
        public Button cardButton;

        public CardButtonTitleView(View view, ImageButton kebobButton, Button textButton, StackLayout cardGroup, Button cardButton)
        {
            this.view = view;
            this.kebobButton = kebobButton;
            this.textButton = textButton;
            this.cardGroup = cardGroup;
            this.cardButton = cardButton;
        }
    }

    /// <summary>
    /// A notification card, its one or two link buttons (button2 is null when there is none) and
    /// the overlay that holds it.
    /// </summary>
    public class NotificationCardView
    {
        public View card;
        public ExtendedLabel button1;
        public ExtendedLabel button2;
        public View overlay;

        public NotificationCardView(View card, ExtendedLabel button1, ExtendedLabel button2, View overlay)
        {
            this.card = card;
            this.button1 = button1;
            this.button2 = button2;
            this.overlay = overlay;
        }
    }
}
