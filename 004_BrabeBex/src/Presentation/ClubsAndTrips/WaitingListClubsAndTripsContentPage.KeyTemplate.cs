/*
 * Builds in code the row template for a waiting-list page. Each row is a three-column grid whose
 * background, bullet, name and cost are bound to the row item's SelectedColour, BulletPoint,
 * DisplayKey and Cost. Fonts are looked up in the page's resources first, then in the
 * application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WaitingListClubsAndTripsContentPage : ContentPage {
		public WaitingListClubsAndTripsContentPage () {
			InitializeComponent ();
		}

		/// <summary>
		/// Each read returns a new DataTemplate, and the list calls the factory again for each cell
		/// it creates.
		/// </summary>
		DataTemplate WaitingListItemTemplate => new DataTemplate (CreateWaitingListItemCell);

		/// <summary>
		/// A key found on the page takes priority. Otherwise the application dictionary's indexer
		/// is used, which throws when the key is absent there.
		/// </summary>
		object FindStaticResource (string key) {
			return Resources != null && Resources.TryGetValue (key, out var value)
				? value
				: Application.Current.Resources[key];
		}

		ViewCell CreateWaitingListItemCell () {
			var grid = new Grid ();
			grid.SetBinding (VisualElement.BackgroundColorProperty, "SelectedColour");
			// Star widths 1:7:3 split the row; a 330-unit row gives columns of 30, 210 and 90.
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (7, GridUnitType.Star) });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (3, GridUnitType.Star) });

			var bulletLabel = new Label {
				HorizontalOptions = LayoutOptions.Start,
				HorizontalTextAlignment = TextAlignment.Start,
				FontFamily = (string)FindStaticResource ("FontSemiBold"),
				Margin = new Thickness (0, 10, 0, 10)
			};
			bulletLabel.SetBinding (Label.TextProperty, "BulletPoint");
			Grid.SetRow (bulletLabel, 0);
			Grid.SetColumn (bulletLabel, 0);
			grid.Children.Add (bulletLabel);

			var nameLabel = new Label {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				FontFamily = (string)FindStaticResource ("FontSemiBold"),
				Margin = new Thickness (0, 10, 10, 10)
			};
			nameLabel.SetBinding (Label.TextProperty, "DisplayKey");
			Grid.SetRow (nameLabel, 0);
			Grid.SetColumn (nameLabel, 1);
			grid.Children.Add (nameLabel);

			var costLabel = new Label {
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HorizontalTextAlignment = TextAlignment.End,
				FontFamily = (string)FindStaticResource ("FontSemiBold"),
				Margin = new Thickness (0, 10, 10, 10)
			};
			// N keeps two decimals, so a Cost of 1234.5 shows as "£ 1,234.50" under an English
			// culture.
			costLabel.SetBinding (Label.TextProperty, "Cost", stringFormat: "£ {00:N}");
			Grid.SetRow (costLabel, 0);
			Grid.SetColumn (costLabel, 2);
			grid.Children.Add (costLabel);

			return new ViewCell { View = grid };
		}
	}
}
