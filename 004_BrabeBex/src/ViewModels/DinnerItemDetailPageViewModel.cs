/*
 * Holds one meal item for the detail popup and page: it turns the item's base64 picture into an
 * image and sets flags that hide empty sections. The bytes are decoded once, and the stream
 * factory opens a new MemoryStream over them each time the image loads. Back closes any open
 * popup, otherwise the top modal.
 */
using System;
using System.Windows.Input;
using BrabeBex.Models.DinnerMenu;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BrabeBex.ViewModels
{
    /// <summary>
    /// Name, description, nutrition and picture of one meal item, for the popup and the page.
    /// </summary>
    public class DinnerItemDetailPageViewModel : BaseViewModel
    {
        public ICommand BackCommand { get; set; }
        public DinnerMealSelectionAvailableDay DinnerMealSelectionAvailableDay { get; set; }
        public ImageSource ItemImageSource { get; set; }
        /// <summary>
        /// These flags and ItemImageSource raise no change notice, so a later change of item does
        /// not refresh them.
        /// </summary>
        public bool IsImageVisible => ItemImageSource != null;
        public bool IsDinnerFoodOptionDescriptionVisible => !string.IsNullOrWhiteSpace(DinnerMealSelectionAvailableDay?.DinnerFoodOptionDescription);
        public bool IsNutritionalInformationVisible => !string.IsNullOrWhiteSpace(DinnerMealSelectionAvailableDay?.NutritionalInformation);

        public DinnerItemDetailPageViewModel(INavigation navigation, DinnerMealSelectionAvailableDay item)
        {
            Navigation = navigation;
            DinnerMealSelectionAvailableDay = item;
            try
            {
                // With no picture string the image stays hidden; a malformed one throws
                // FormatException and also leaves no image.
                if (!string.IsNullOrEmpty(item?.DinnerFoodOptionImage))
                {
                    var bytes = Convert.FromBase64String(item.DinnerFoodOptionImage);
                    ItemImageSource = ImageSource.FromStream(() => new System.IO.MemoryStream(bytes));
                }
            }
            catch (FormatException)
            {
                ItemImageSource = null;
            }
            BackCommand = new Command(OnBack);
        }

        /// <summary>
        /// Both callers pass no navigation: the popup closes itself, the page is a modal of the
        /// main page.
        /// </summary>
        private async void OnBack()
        {
            try
            {
                // Any open popup is closed first, even one this page did not open.
                if (PopupNavigation.PopupStack.Count > 0)
                    await PopupNavigation.PopAsync();
                else
                    await (Navigation ?? Application.Current.MainPage.Navigation).PopModalAsync();
            }
            catch (Exception ex)
            {
                // A failed close is only logged.
                Serilog.Log.Logger.Error(ex, "DinnerItemDetailPageViewModel back failed!");
            }
        }
    }
}
