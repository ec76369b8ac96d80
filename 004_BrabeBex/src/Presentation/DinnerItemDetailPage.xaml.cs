/*
 * Shows one dinner menu day item by wrapping it in a view model that becomes the page's binding
 * context.
 */
using BrabeBex.Models;
using BrabeBex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DinnerItemDetailPage : ContentPage
	{
		public DinnerItemDetailPageViewModel ViewModel { get; set; }

		public DinnerItemDetailPage(Models.DinnerMenu.DinnerMealSelectionAvailableDay item)
		{
			// Must run first, since it creates the XAML-declared controls such as btnBack used
			// below.
			InitializeComponent();

			ViewModel = new DinnerItemDetailPageViewModel(null, item);
			BindingContext = ViewModel;

			// Only Android gets left_arrow.png as the back button image.
			if (Device.RuntimePlatform == Device.Android)
				btnBack.Image = "left_arrow.png";
		}
	}
}
