/*
 * Builds in code a list row for one instalment: a ViewCell whose single-row grid holds three
 * labels bound to the item's title, due date and amount. LoadDataTemplate creates the grid and
 * cell, CreateLabel gives each label its column and shared styling, and FindResource looks up the
 * font family by key. The lookup searches the new elements first, then parentValues, then
 * application resources, so parentValues must be set before LoadDataTemplate runs if enclosing
 * resources matter.
 */
namespace BrabeBex.Presentation.ClubsAndTrips {
    using System.Collections.Generic;
    using Xamarin.Forms;
    
    
    public partial class AvailableClubsAndTripsContentPage {
        private sealed partial class InstalmentTemplate {

            internal object[] parentValues;

            internal object LoadDataTemplate() {
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // Star widths 6:5:5 give the title column 6/16 of the row width and the date and
                // amount columns 5/16 each.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });

                var cell = new ViewCell();

                var titleLabel = CreateLabel(0, TextAlignment.Start, LayoutOptions.Start);
                titleLabel.SetBinding(Label.TextProperty, new Binding("InstalmentTitle"));
                // The label comes before grid and cell in the search, so a key defined on the
                // label itself wins over one on its container.
                titleLabel.FontFamily = (string)FindResource("FontSemiBold", titleLabel, grid, cell);
                grid.Children.Add(titleLabel);

                var dueDateLabel = CreateLabel(1, TextAlignment.Center, LayoutOptions.Center);
                // TargetNullValue makes a null due date show as empty text rather than a formatted
                // value.
                dueDateLabel.SetBinding(Label.TextProperty, new Binding("InstalmentDueDate", stringFormat: "{0:dd/MM/yyyy}") { TargetNullValue = "" });
                dueDateLabel.FontFamily = (string)FindResource("FontSemiBold", dueDateLabel, grid, cell);
                grid.Children.Add(dueDateLabel);

                var amountLabel = CreateLabel(2, TextAlignment.End, LayoutOptions.End);
                // Format item 00 is index 0; N adds group separators and the culture's default
                // decimals, so 1234.5 shows as "£ 1,234.50" under en-GB.
                amountLabel.SetBinding(Label.TextProperty, new Binding("InstalmentAmount", stringFormat: "£ {00:N}"));
                amountLabel.FontFamily = (string)FindResource("FontSemiBold", amountLabel, grid, cell);
                grid.Children.Add(amountLabel);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// column is expected to be 0, 1 or 2, matching the three column definitions.
            /// </summary>
            private static Label CreateLabel(int column, TextAlignment textAlignment, LayoutOptions horizontalOptions) {
                var label = new Label {
                    Margin = new Thickness(0, 15, 0, 0),
                    TextColor = new Color(0.30588236451148987, 0.30588236451148987, 0.30588236451148987, 1),
                    HorizontalTextAlignment = textAlignment,
                    HorizontalOptions = horizontalOptions
                };
                Grid.SetRow(label, 0);
                Grid.SetColumn(label, column);
                return label;
            }

            private object FindResource(string key, params object[] elements) {
                var candidates = new List<object>(elements);
                if (parentValues != null) {
                    candidates.AddRange(parentValues);
                }
                foreach (var candidate in candidates) {
                    // Candidates that are not VisualElement, such as the ViewCell, are skipped.
                    if (candidate is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var resource)) {
                        return resource;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appResource)) {
                    return appResource;
                }
                // Reached when no element, parent or application dictionary holds the key.
                throw new KeyNotFoundException("StaticResource not found for key " + key);
            }
        }

        private sealed partial class RunningBalanceKeyTemplate {

            internal object[] parentValues;

            internal AvailableClubsAndTripsContentPage root;

            public RunningBalanceKeyTemplate() {
            }
        }
    }
}
