/*
 * Builds in code the list cell that shows one outstanding payment. The cell is a grid of two rows
 * and two columns: the order number sits above the student name on the left, and the price and an
 * arrow image share the right column across both rows. The labels take their text from bindings
 * against the cell's binding context. Fonts are looked up by key, first in the owning view's
 * resources and then in the application's, so root should be set before LoadDataTemplate runs.
 */
using Framework.Business;
using Framework.Business.Parent;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;

namespace BrabeBex.Presentation.Store
{
	public partial class OutstandingPaymentsContentView : ContentView
	{
		private sealed class OutstandingPaymentTemplate
		{
			internal OutstandingPaymentsContentView root;

			internal object LoadDataTemplate()
			{
				var cell = new ViewCell();

				var grid = new Grid
				{
					Padding = new Thickness(20d, 10d, 20d, 20d)
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				// The star widths split the available width 8:3, so the left column gets 8/11 and
				// the right 3/11.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });

				var orderNumber = new Label
				{
					StyleId = "orderNumber",
					FontFamily = (string)FindResource("FontSemiBold"),
					TextColor = Color.Black
				};
				Grid.SetRow(orderNumber, 0);
				Grid.SetColumn(orderNumber, 0);
				// The path is resolved against the cell's binding context, and a missing property
				// leaves the label empty.
				orderNumber.SetBinding(Label.TextProperty, "OrderNumber");
				grid.Children.Add(orderNumber);

				var studentName = new Label
				{
					StyleId = "studentName",
					FontFamily = (string)FindResource("FontSemiBold"),
					TextColor = Color.Gray
				};
				Grid.SetRow(studentName, 1);
				Grid.SetColumn(studentName, 0);
				studentName.SetBinding(Label.TextProperty, "StudentName");
				grid.Children.Add(studentName);

				var orderPrice = new Label
				{
					StyleId = "orderPrice",
					FontFamily = (string)FindResource("FontSemiBold"),
					TextColor = Color.Black,
					FontAttributes = FontAttributes.Bold,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				Grid.SetRow(orderPrice, 0);
				// The price spans both rows and is centred beside the two stacked labels. The
				// arrow shares this cell, aligned to the end.
				Grid.SetRowSpan(orderPrice, 2);
				Grid.SetColumn(orderPrice, 1);
				// The format index 00 means argument 0, and N adds group separators and culture
				// decimals, so 1234.5 becomes "£ 1,234.50" under en-GB.
				orderPrice.SetBinding(Label.TextProperty, "OrderPrice", stringFormat: "£ {00:N}");
				grid.Children.Add(orderPrice);

				var arrow = new Image
				{
					Source = "Arrow.png",
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow(arrow, 0);
				Grid.SetRowSpan(arrow, 2);
				Grid.SetColumn(arrow, 1);
				grid.Children.Add(arrow);

				cell.View = grid;
				return cell;
			}

			private object FindResource(string key)
			{
				object value;
				// View-level resources take precedence. A key that neither dictionary holds
				// returns null, so the font cast yields null and the default font stays.
				if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value))
				{
					return value;
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				{
					return value;
				}
				return null;
			}
		}
	}
}
