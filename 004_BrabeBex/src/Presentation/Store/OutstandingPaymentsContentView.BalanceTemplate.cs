/*
 * Builds, in code, a list cell showing one outstanding balance: a two-row, two-column grid with
 * the club name and session count on the left and a currency total plus an arrow image on the
 * right. LoadDataTemplate creates the views and their bindings, which resolve against the cell's
 * binding context. FindResource supplies the font names by searching the resource dictionaries of
 * parentValues first, then the application's.
 */
using System.Linq;
using Xamarin.Forms;

namespace BrabeBex.Presentation.Store
{
	public partial class OutstandingPaymentsContentView
	{
		private sealed class OutstandingBalanceTemplate
		{
			internal object[] parentValues;
			internal OutstandingPaymentsContentView root;

			public OutstandingBalanceTemplate()
			{
			}

			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					Padding = new Thickness(20, 10, 20, 20)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// Star widths 8 and 4 split the width two to one; for example, 300 units gives 200
				// and 100.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });

				var clubNameLabel = new Label
				{
					FontFamily = (string)FindResource("FontSemiBold"),
					TextColor = Color.Black
				};
				Grid.SetRow(clubNameLabel, 0);
				Grid.SetColumn(clubNameLabel, 0);
				clubNameLabel.SetBinding(Label.TextProperty, "ClubName");
				grid.Children.Add(clubNameLabel);

				var sessionsLabel = new Label
				{
					FontFamily = (string)FindResource("FontSemiBold"),
					TextColor = Color.Gray,
					FontSize = 13
				};
				Grid.SetRow(sessionsLabel, 1);
				Grid.SetColumn(sessionsLabel, 0);
				// The format yields, for example, "Number of Sessions: 3".
				sessionsLabel.SetBinding(Label.TextProperty, "NumberOfSessions", stringFormat: "Number of Sessions: {0}");
				grid.Children.Add(sessionsLabel);

				var totalLabel = new Label
				{
					FontFamily = (string)FindResource("FontSemiBold"),
					TextColor = Color.Black,
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				Grid.SetRow(totalLabel, 0);
				Grid.SetRowSpan(totalLabel, 2);
				Grid.SetColumn(totalLabel, 1);
				// "{0:c}" formats the total as currency in the current culture.
				totalLabel.SetBinding(Label.TextProperty, "TotalOutstanding", stringFormat: "{0:c}");

				// While IsNegativeBalance matches Value, this trigger's setter turns the total
				// red.
				var negativeBalanceTrigger = new DataTrigger(typeof(Label))
				{
					Binding = new Binding("IsNegativeBalance"),
					Value = "True"
				};
				negativeBalanceTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Red });

				var totalStyle = new Style(typeof(Label));
				totalStyle.Triggers.Add(negativeBalanceTrigger);
				// The base setter gives black whenever the trigger condition does not match.
				totalStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Black });
				totalLabel.Style = totalStyle;
				grid.Children.Add(totalLabel);

				var arrowImage = new Image
				{
					Source = ImageSource.FromFile("Arrow.png"),
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow(arrowImage, 0);
				// The arrow shares the total's cell and spans both rows, but End alignment pushes
				// it to the right edge.
				Grid.SetRowSpan(arrowImage, 2);
				Grid.SetColumn(arrowImage, 1);
				grid.Children.Add(arrowImage);

				var cell = new ViewCell
				{
					View = grid
				};
				return cell;
			}

			/// <summary>
			/// Returns the first match in parentValues order, checking only VisualElement entries.
			/// It returns null if no dictionary has the key, and the string casts above then give a
			/// null FontFamily.
			/// </summary>
			private object FindResource(string key)
			{
				if (parentValues != null)
				{
					foreach (var parent in parentValues.OfType<VisualElement>())
					{
						if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
							return value;
					}
				}
				// The null-conditional covers a missing Application.Current.
				if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
					return appValue;
				return null;
			}
		}
	}
}
