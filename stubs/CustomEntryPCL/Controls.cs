// Stand-in for the CustomEntryPCL controls library (not served here). On a phone its renderers
// only restyle the native views; here the controls are the plain Xamarin.Forms ones.
using Xamarin.Forms;

namespace CustomEntryPCL
{
    public class CustomEntry : Entry
    {
    }

    public class CustomEntryCartListing : Entry
    {
    }

    public class CustomTransparentEntry : Entry
    {
    }

    public class CustomEditor : Editor
    {
    }

    /// <summary>A page whose content shrinks above the on-screen keyboard (done by the phone).</summary>
    public class KeyboardResizingAwareContentPage : ContentPage
    {
    }

    public enum TextAndImageIconAlignment
    {
        Center,
        FloatLeft
    }

    /// <summary>A button with a border thickness and an icon placed left or right of its text.</summary>
    public class CustomButton : Button
    {
        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(
            nameof(BorderThickness), typeof(double), typeof(CustomButton), -1d,
            propertyChanged: (b, o, n) => ((CustomButton)b).BorderWidth = (double)n);

        public static readonly BindableProperty ImageOnLeftProperty = BindableProperty.Create(
            nameof(ImageOnLeft), typeof(bool), typeof(CustomButton), true,
            propertyChanged: (b, o, n) => ((CustomButton)b).UpdateLayout());

        public static readonly BindableProperty ImagePathProperty = BindableProperty.Create(
            nameof(ImagePath), typeof(string), typeof(CustomButton), null,
            propertyChanged: (b, o, n) => ((CustomButton)b).ImageSource =
                string.IsNullOrEmpty((string)n) ? null : ImageSource.FromFile((string)n));

        public static readonly BindableProperty IconLeftMarginProperty = BindableProperty.Create(
            nameof(IconLeftMargin), typeof(double), typeof(CustomButton), 0d,
            propertyChanged: (b, o, n) => ((CustomButton)b).UpdateLayout());

        public static readonly BindableProperty TextAndImageIconAlignmentProperty = BindableProperty.Create(
            nameof(TextAndImageIconAlignment), typeof(TextAndImageIconAlignment), typeof(CustomButton),
            TextAndImageIconAlignment.Center);

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        public bool ImageOnLeft
        {
            get => (bool)GetValue(ImageOnLeftProperty);
            set => SetValue(ImageOnLeftProperty, value);
        }

        public string ImagePath
        {
            get => (string)GetValue(ImagePathProperty);
            set => SetValue(ImagePathProperty, value);
        }

        public double IconLeftMargin
        {
            get => (double)GetValue(IconLeftMarginProperty);
            set => SetValue(IconLeftMarginProperty, value);
        }

        public TextAndImageIconAlignment TextAndImageIconAlignment
        {
            get => (TextAndImageIconAlignment)GetValue(TextAndImageIconAlignmentProperty);
            set => SetValue(TextAndImageIconAlignmentProperty, value);
        }

        void UpdateLayout() => ContentLayout = new ButtonContentLayout(
            ImageOnLeft ? ButtonContentLayout.ImagePosition.Left : ButtonContentLayout.ImagePosition.Right,
            IconLeftMargin);
    }
}
