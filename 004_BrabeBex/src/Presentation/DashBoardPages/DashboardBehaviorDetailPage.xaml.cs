/*
 * Builds a scrollable page in code that shows twelve detail rows stacked vertically, such as date,
 * class, teacher and outcome. Each row is a three-row grid made by one helper: a grey caption
 * label, a black word-wrapped value label and a thin separator line. The page keeps every row grid
 * and both of its labels in fields. Only the "Action" row starts with value text; the other value
 * labels start empty. Both labels take their font from a lookup that checks the page's resources
 * before the application's.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardBehaviorDetailPage : ContentPage
    {
        /// <summary>
        /// Each "Def" label is the value label of its row, filled by CreateDetailGrid's second out
        /// parameter.
        /// </summary>
        Grid gridFirst, gridSecond, gridThird, gridFourth, gridFifth, gridSixth, gridSeventh, gridEight, gridNine, gridTen, gridEleven, gridTwelve;
        Label lblFirst, lblFirstDef, lblSecond, lblSecondDef, lblThird, lblThirdDef, lblFourth, lblFourthDef, lblFifth, lblFifthDef,
            lblSix, lblSixDef, lblSeven, lblSevenDef, lblEight, lblEightDef, lblNine, lblNineDef, lblTen, lblTenDef,
            lblEleven, lblElevenDef, lblTwelve, lblTwelveDef;

        /// <summary>
        /// Rows are added in call order, so the stack shows them from Date down to Witness.
        /// </summary>
        private void InitializeComponent()
        {
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            var stack = new StackLayout();

            gridFirst = CreateDetailGrid("Date", null, out lblFirst, out lblFirstDef);
            stack.Children.Add(gridFirst);
            gridSecond = CreateDetailGrid("Class", null, out lblSecond, out lblSecondDef);
            stack.Children.Add(gridSecond);
            gridThird = CreateDetailGrid("Subject", null, out lblThird, out lblThirdDef);
            stack.Children.Add(gridThird);
            gridFourth = CreateDetailGrid("Teacher", null, out lblFourth, out lblFourthDef);
            stack.Children.Add(gridFourth);
            gridFifth = CreateDetailGrid("Comment", null, out lblFifth, out lblFifthDef);
            stack.Children.Add(gridFifth);
            gridSixth = CreateDetailGrid("Event", null, out lblSix, out lblSixDef);
            stack.Children.Add(gridSixth);
            gridSeventh = CreateDetailGrid("Action", "Link", out lblSeven, out lblSevenDef);
            stack.Children.Add(gridSeventh);
            gridEight = CreateDetailGrid("Action Date", null, out lblEight, out lblEightDef);
            stack.Children.Add(gridEight);
            gridNine = CreateDetailGrid("Action Description", null, out lblNine, out lblNineDef);
            stack.Children.Add(gridNine);
            gridTen = CreateDetailGrid("Outcome Description", null, out lblTen, out lblTenDef);
            stack.Children.Add(gridTen);
            gridEleven = CreateDetailGrid("Outcome", null, out lblEleven, out lblElevenDef);
            stack.Children.Add(gridEleven);
            gridTwelve = CreateDetailGrid("Witness", null, out lblTwelve, out lblTwelveDef);
            stack.Children.Add(gridTwelve);

            Content = new ScrollView { Content = stack };
        }

        /// <summary>
        /// Returns the row grid and passes both labels out so the caller can keep them and change
        /// their text later.
        /// </summary>
        private Grid CreateDetailGrid(string caption, string value, out Label captionLabel, out Label valueLabel)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The font family is null if the key is not found or its value is not a string.
            captionLabel = new Label
            {
                FontFamily = FindStaticResource("FontSemiBold") as string,
                Margin = new Thickness(20, 20, 0, 0),
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = caption
            };
            Grid.SetRow(captionLabel, 0);
            Grid.SetColumn(captionLabel, 0);
            grid.Children.Add(captionLabel);

            valueLabel = new Label
            {
                FontFamily = FindStaticResource("FontSemiBold") as string,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(20, 0, 0, 20),
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };
            // With a null value, the label's Text is left at its default.
            if (value != null)
            {
                valueLabel.Text = value;
            }
            Grid.SetRow(valueLabel, 1);
            Grid.SetColumn(valueLabel, 0);
            grid.Children.Add(valueLabel);

            // The separator sits in the third auto-height row, 1 unit tall and inset 20 on both
            // sides.
            var separator = new BoxView
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };
            Grid.SetRow(separator, 2);
            Grid.SetColumn(separator, 0);
            grid.Children.Add(separator);

            return grid;
        }

        private object FindStaticResource(string key)
        {
            object value;
            // Page resources are checked first, so a page key overrides the same key in the
            // application's resources.
            if (Resources != null && Resources.TryGetValue(key, out value))
            {
                return value;
            }
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }
            // Null when neither dictionary holds the key.
            return null;
        }
    }
}
