/*
 * Lays a rounded badge frame over a transparent image button in one grid cell. Each bindable
 * property's change callback pushes the new value straight into the inner controls, and the text
 * and zero-hiding properties both rerun UpdateBadge to decide whether the badge shows. Taps on the
 * inner button are raised again as this view's Clicked, with this view as the sender.
 */
using System;
using Xamarin.Forms;

namespace BrabeBex.CustomViews
{
    /// <summary>
    /// An image button with a small count badge in its top-right corner (e.g. basket item count).
    /// </summary>
    public class BadgeButton : ContentView
    {
        /// <summary>
        /// The callback runs only on a change, so the badge stays hidden until BadgeText first gets
        /// a non-empty value.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty = BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(BadgeButton), null, propertyChanged: (b, o, n) => ((BadgeButton)b).UpdateBadge());
        /// <summary>
        /// These defaults equal what the constructor puts on the inner controls; callbacks don't
        /// run for defaults, so a different default would not reach the screen.
        /// </summary>
        public static readonly BindableProperty BadgeTextColorProperty = BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(BadgeButton), Color.White, propertyChanged: (b, o, n) => ((BadgeButton)b)._badgeLabel.TextColor = (Color)n);
        public static readonly BindableProperty BadgeBackgroundColorProperty = BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(BadgeButton), Color.Red, propertyChanged: (b, o, n) => ((BadgeButton)b)._badge.BackgroundColor = (Color)n);
        public static readonly BindableProperty BadgeFontSizeProperty = BindableProperty.Create(nameof(BadgeFontSize), typeof(double), typeof(BadgeButton), 10.0, propertyChanged: (b, o, n) => ((BadgeButton)b)._badgeLabel.FontSize = (double)n);
        public static readonly BindableProperty HideBadgeIfTextIsZeroProperty = BindableProperty.Create(nameof(HideBadgeIfTextIsZero), typeof(bool), typeof(BadgeButton), false, propertyChanged: (b, o, n) => ((BadgeButton)b).UpdateBadge());
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(BadgeButton), null, propertyChanged: (b, o, n) => ((BadgeButton)b)._button.ImageSource = (ImageSource)n);

        private readonly Button _button;
        private readonly Frame _badge;
        private readonly Label _badgeLabel;

        public event EventHandler Clicked;

        public BadgeButton()
        {
            _button = new Button { BackgroundColor = Color.Transparent, Padding = 0 };
            _button.Clicked += (s, e) => Clicked?.Invoke(this, e);
            _badgeLabel = new Label { TextColor = Color.White, FontSize = 10, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            // InputTransparent lets taps fall through to the button, and End and Start keep the
            // frame at its content's size in the top-right corner instead of filling the cell.
            _badge = new Frame
            {
                Content = _badgeLabel, BackgroundColor = Color.Red, Padding = new Thickness(4, 1), CornerRadius = 8, HasShadow = false,
                HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, InputTransparent = true, IsVisible = false
            };
            // The badge is listed after the button so it draws on top.
            Content = new Grid { Children = { _button, _badge } };
        }

        public string BadgeText { get => (string)GetValue(BadgeTextProperty); set => SetValue(BadgeTextProperty, value); }
        public Color BadgeTextColor { get => (Color)GetValue(BadgeTextColorProperty); set => SetValue(BadgeTextColorProperty, value); }
        public Color BadgeBackgroundColor { get => (Color)GetValue(BadgeBackgroundColorProperty); set => SetValue(BadgeBackgroundColorProperty, value); }
        /// <summary>
        /// Lets XAML give a named size such as Small as well as a number.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double BadgeFontSize { get => (double)GetValue(BadgeFontSizeProperty); set => SetValue(BadgeFontSizeProperty, value); }
        public bool HideBadgeIfTextIsZero { get => (bool)GetValue(HideBadgeIfTextIsZeroProperty); set => SetValue(HideBadgeIfTextIsZeroProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }

        private void UpdateBadge()
        {
            _badgeLabel.Text = BadgeText;
            // Only the exact text "0" counts as zero: with HideBadgeIfTextIsZero on, "0" hides the
            // badge while "00" or " 0" still shows it. Null or empty text always hides it.
            _badge.IsVisible = !string.IsNullOrEmpty(BadgeText) && !(HideBadgeIfTextIsZero && BadgeText == "0");
        }
    }
}
