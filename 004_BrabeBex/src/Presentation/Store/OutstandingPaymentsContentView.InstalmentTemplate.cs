/*
 * Builds the row template for an outstanding-payments list. A static factory returns a ViewCell
 * whose grid has two rows and three equal columns. The first row shows the item name, the
 * instalment count and the total, the second row shows a next-payment line, and an arrow sits at
 * the right. Every value comes from a data binding, so each cell shows whichever item becomes its
 * BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store 
{
	public partial class OutstandingPaymentsContentView : ContentView 
	{
		private static ViewCell CreateInstalmentPaymentCell()
		{
			// The resource key must exist when a cell is created, or the indexer throws, and the
			// value must be a string for the cast to succeed.
			var fontSemiBold = (string)Application.Current.Resources["FontSemiBold"];

			// Equal star weights split the width after padding into thirds; only the ratio between
			// them matters.
			var grid = new Grid
			{
				Padding = new Thickness(20, 10, 20, 20),
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto }
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(3.33, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(3.33, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(3.33, GridUnitType.Star) }
				}
			};

			var itemNameLabel = new Label
			{
				TextColor = Color.Black,
				FontFamily = fontSemiBold,
				HorizontalTextAlignment = TextAlignment.Start,
				HorizontalOptions = LayoutOptions.Start
			};
			itemNameLabel.SetBinding(Label.TextProperty, "ItemName");
			Grid.SetRow(itemNameLabel, 0);
			Grid.SetColumn(itemNameLabel, 0);
			grid.Children.Add(itemNameLabel);

			var nextPaymentLabel = new Label
			{
				FontFamily = fontSemiBold,
				TextColor = Color.Gray,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				FontSize = 13,
				HorizontalTextAlignment = TextAlignment.Start
			};
			Grid.SetRow(nextPaymentLabel, 1);
			// The label spans the whole second row, so the longer text can use the full width.
			Grid.SetColumnSpan(nextPaymentLabel, 3);
			// N adds group separators and two decimals under the current culture, so 1234.5 shows
			// as "Next Payment Amount: £ 1,234.50" in a UK culture.
			nextPaymentLabel.SetBinding(Label.TextProperty, "NextPaymentAmount", stringFormat: "Next Payment Amount: £ {00:N}");
			// The label is visible only while the bound IsPaid value is true.
			nextPaymentLabel.SetBinding(VisualElement.IsVisibleProperty, "IsPaid");
			grid.Children.Add(nextPaymentLabel);

			var instalmentsLabel = new Label
			{
				TextColor = Color.Black,
				FontFamily = fontSemiBold,
				HorizontalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			instalmentsLabel.SetBinding(Label.TextProperty, "Instalments");
			Grid.SetRow(instalmentsLabel, 0);
			Grid.SetColumn(instalmentsLabel, 1);
			grid.Children.Add(instalmentsLabel);

			var totalAmountLabel = new Label
			{
				FontFamily = fontSemiBold,
				TextColor = Color.Black,
				FontAttributes = FontAttributes.Bold,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(totalAmountLabel, 0);
			Grid.SetColumn(totalAmountLabel, 2);
			totalAmountLabel.SetBinding(Label.TextProperty, "TotalAmount", stringFormat: "£ {00:N}");
			grid.Children.Add(totalAmountLabel);

			var arrowImage = new Image
			{
				Source = ImageSource.FromFile("Arrow.png"),
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End
			};
			// The arrow spans both rows and shares column 2 with the total, which keeps it
			// vertically centred on the right edge.
			Grid.SetRowSpan(arrowImage, 2);
			Grid.SetColumn(arrowImage, 2);
			grid.Children.Add(arrowImage);

			return new ViewCell { View = grid };
		}
	}
}
