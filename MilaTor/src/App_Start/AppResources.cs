using System.Collections.Generic;
using Xamarin.Forms;

namespace MilaTor.App_Start
{
    /// <summary>
    /// The application-wide resources the XAML pages look up: every AppColor under its name, the
    /// secondary colour, and the shared styles.
    /// </summary>
    public static class AppResources
    {
        public static void Fill(ResourceDictionary resources, Dictionary<AppColor, Color> colors)
        {
            foreach (var color in colors)
            {
                resources[color.Key.ToString()] = color.Value;
            }
            resources["ColorSecondary"] = Color.FromHex("#7E7A7A");

            var bookFont = (Device.RuntimePlatform == "iOS") ? "Gotham-Book" : "Fonts/Gotham-Book.otf#Gotham-Book";
            var boldFont = (Device.RuntimePlatform == "iOS") ? "Gotham-Bold" : "Fonts/Gotham-Bold.otf#Gotham-Bold";

            var beldeTraLabelStyle = new Style(typeof(Label));
            beldeTraLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = bookFont });
            beldeTraLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 14.0 });
            beldeTraLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = colors[AppColor.TextSecondary] });
            resources["BeldeTraLabelStyle"] = beldeTraLabelStyle;

            var titleLabelStyle = new Style(typeof(Label));
            titleLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = boldFont });
            titleLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 18.0 });
            titleLabelStyle.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            resources["DT_TITLE1_LABEL"] = titleLabelStyle;

            var launchCourseImageButtonStyle = new Style(typeof(ImageButton));
            launchCourseImageButtonStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 40.0 });
            launchCourseImageButtonStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 40.0 });
            resources["DT_LAUNCH_COURSE_IMAGE_BUTTON"] = launchCourseImageButtonStyle;
        }
    }
}
