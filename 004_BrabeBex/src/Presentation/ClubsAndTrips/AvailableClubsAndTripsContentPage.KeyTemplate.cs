/*
 * Builds the row cell for a running-balance key list: a three-column grid whose labels bind to
 * BulletPoint, DisplayKey and Cost, with its background bound to SelectedColour. FindResource
 * supplies the semi-bold font, searching parentValues before application resources.
 */
using Xamarin.Forms;

namespace BrabeBex.Presentation.ClubsAndTrips 
{

    public partial class AvailableClubsAndTripsContentPage : ContentPage
    {
        private sealed partial class RunningBalanceKeyTemplate
        {
            /// <summary>
            /// Each call builds a new cell, so rows never share grid or label instances.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();
                var grid = new Grid();
                grid.SetBinding(VisualElement.BackgroundColorProperty, "SelectedColour");
                // Star widths split the row 1:7:3 of 11 parts; a 330-unit row gives columns of 30,
                // 210 and 90.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var bulletLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = (string)FindResource("FontSemiBold"),
                    Margin = new Thickness(0, 10, 0, 10)
                };
                Grid.SetRow(bulletLabel, 0);
                Grid.SetColumn(bulletLabel, 0);
                bulletLabel.SetBinding(Label.TextProperty, "BulletPoint");
                grid.Children.Add(bulletLabel);

                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontFamily = (string)FindResource("FontSemiBold"),
                    Margin = new Thickness(0, 10, 10, 10)
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "DisplayKey");
                grid.Children.Add(nameLabel);

                var costLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontFamily = (string)FindResource("FontSemiBold"),
                    Margin = new Thickness(0, 10, 10, 10)
                };
                Grid.SetRow(costLabel, 0);
                Grid.SetColumn(costLabel, 2);
                // Index 00 is argument 0, and N adds group separators and the culture's decimal
                // places, so 1234.5 shows as "£ 1,234.50" under a UK culture.
                costLabel.SetBinding(Label.TextProperty, new Binding("Cost", stringFormat: "£ {00:N}"));
                grid.Children.Add(costLabel);

                cell.View = grid;
                return cell;
            }

            private object FindResource(string key)
            {
                // The first VisualElement in parentValues whose own Resources holds the key wins;
                // other entries are skipped.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }

                // Falls back to application-wide resources, returning null when neither source has
                // the key.
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }

                return null;
            }
        }
    }
}
