using Xamarin.Forms;

namespace MilaTor
{
    /// <summary>
    /// Groups color names by their role in the UI, as the comments inside show.
    /// </summary>
    public enum AppColor
    {
        // Text Colors
        TextTitle,
        TextPrimary,
        TextSecondary,
        TextTertiary,
        TextLight,

        // Primary Colors
        ColorPrimary,
        ColorPrimaryLight,
        ColorTransparent,
        ColorWhite,

        // Option Colors
        OptionLight,
        OptionDark,

        // Accent Colors
        ColorAccent,
        ColorAccentLight,

        // Alert Colors
        AlertDark,
        AlertLight
    }
}
