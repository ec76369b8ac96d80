/*
 * Builds one list row for a balance item: a ViewCell holding a three-column grid with a bullet, a
 * key label and a cost label, each bound to properties of the row's data item. Fonts are looked up
 * by resource key, first in the elements held in parentValues and then in the application's
 * resources. A missing key throws, so building the cell fails.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace BrabeBex.Presentation.Store {
    public partial class OutstandingBalanceDetailContentView : ContentView {
        private sealed partial class BalanceItemTemplate {
            /// <summary>
            /// These are searched in order before application resources. The array is empty by
            /// default, so only application-level resources are consulted until it is filled.
            /// </summary>
            internal object[] parentValues = new object[0];

            internal object LoadDataTemplate() {
                var viewCell = new ViewCell();

                var grid = new Grid();
                // The whole row's background follows each item's SelectedColour.
                grid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("SelectedColour"));
                // Star widths split the row 1:7:3, so a 330-unit-wide row gives columns of 30, 210
                // and 90.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

                var bulletLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(bulletLabel, 0);
                Grid.SetColumn(bulletLabel, 0);
                bulletLabel.SetBinding(Label.TextProperty, new Binding("BulletPoint"));
                // FindResource throws KeyNotFoundException when FontSemiBold is absent everywhere,
                // rather than falling back to the default font.
                bulletLabel.FontFamily = (string)FindResource("FontSemiBold");
                bulletLabel.Margin = new Thickness(0, 10, 0, 10);
                grid.Children.Add(bulletLabel);

                var keyLabel = new Label {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                Grid.SetRow(keyLabel, 0);
                Grid.SetColumn(keyLabel, 1);
                keyLabel.SetBinding(Label.TextProperty, new Binding("DisplayKey"));
                keyLabel.FontFamily = (string)FindResource("FontSemiBold");
                keyLabel.Margin = new Thickness(0, 10, 10, 10);
                grid.Children.Add(keyLabel);

                var costLabel = new Label {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    HorizontalTextAlignment = TextAlignment.End
                };
                Grid.SetRow(costLabel, 0);
                Grid.SetColumn(costLabel, 2);
                // {00:N} formats argument 0 with thousands separators and the culture's decimal
                // digits; 1234.5 shows as "£ 1,234.50" where the culture uses two decimals.
                costLabel.SetBinding(Label.TextProperty, new Binding("Cost", stringFormat: "£ {00:N}"));
                costLabel.FontFamily = (string)FindResource("FontSemiBold");
                costLabel.Margin = new Thickness(0, 10, 10, 10);
                grid.Children.Add(costLabel);

                viewCell.View = grid;
                return viewCell;
            }

            private object FindResource(string key) {
                // The first parent whose Resources contains the key wins, and entries that are not
                // VisualElements are skipped.
                foreach (var parent in parentValues) {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        return value;
                }
                // If Application.Current is null, the lookup falls through to the throw.
                var appResources = Application.Current?.Resources;
                if (appResources != null && appResources.TryGetValue(key, out var appValue))
                    return appValue;
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
