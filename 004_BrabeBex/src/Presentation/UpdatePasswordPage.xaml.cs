/*
 * Lets the user change their password. The update button checks the three entries locally, then
 * sends the old and new passwords through AccountSettingsDataAccess.ChangePassword. On a result of
 * 0 it saves a hashed copy of the new password in the account store and closes the modal page. A
 * result of 1 shows an old-password alert. The finally block hides the progress indicator, and
 * exceptions are logged rather than shown. The constructor sets bar and heading styling for each
 * platform.
 */
using System;
using System.Text.RegularExpressions;
using Framework.WebServices.Contracts.Authentication;
using BrabeBex.DataAccess;
using Framework.Business.Entities.Environment;
using Microsoft.Extensions.DependencyInjection;
using Framework.Business.Parent.Contracts.Environment;
using Serilog;
using Framework.Business.Contracts.Environment;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    public partial class UpdatePasswordPage : ContentPage
    {
        public UpdatePasswordPage()
        {
            // The named controls used by the styling and handler wiring below exist only after
            // InitializeComponent runs.
            InitializeComponent();

            SetPlatformSpecificAppearance();
            cancelButton.Clicked += CancelButton_Clicked;
            btnUpdate.Clicked += UpdateButtonClicked;
        }

        async void UpdateButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Null or empty means every check passed; otherwise this holds the first failing
                // check's message.
                var checkResult = CheckValidation();

                if (string.IsNullOrEmpty(checkResult))
                {
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    var model = new UpdatePasswordModel
                    {
                        currentPassword = entryOldPassword.Text,
                        newPassword = entryNewPassword.Text
                    };

                    var deviceInfoService = new AccountSettingsDataAccess();
                    // Only 0 and 1 are handled; any other result shows nothing and leaves the page
                    // open.
                    switch (await deviceInfoService.ChangePassword(model))
                    {
                        case 0:
                            // success
                            var env = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
                            var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<IBaseAddressStore>();

                            var _hashService = AppContainer.ServiceProvider.GetRequiredService<IAuthenticationService>();
                            // The account store gets this hash, not the plain new password.
                            var pwd = await _hashService.GetHashedPasswordAsync(model.newPassword);

                            var accountStore = AppContainer.ServiceProvider.GetRequiredService<IAccountStore>();
                            // Keeps the selected account's username and replaces its stored
                            // password with the new hash.
                            accountStore.UpdateAccount(new Account(env.SelectedAccount.Username,
                                pwd,
                                true,
                                Framework.WebServices.Enums.UserType.Parent));
                            // The page closes only after the store update, so leaving this page
                            // means the local credentials were already updated.
                            await Navigation.PopModalAsync();
                            break;

                        case 1:
                            // invalid old password
                            await Application.Current.MainPage.DisplayAlert("", "Old password is not correct", Constant.OK_Message);
                            break;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", checkResult, Constant.OK_Message);
                }
            }
            catch (Exception exc)
            {
                // The failure is only logged; the user gets no alert.
                Log.Logger.Error(exc, "Update password failed!");
            }
            finally
            {
                // This runs on every path, including when validation failed and Show was never
                // called.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

         void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before the modal page is gone.
            Navigation.PopModalAsync();
        }

        /// <summary>
        /// Moves focus from old to new to confirm; Completed on the confirm entry does nothing.
        /// </summary>
        void Handle_Completed(object sender, EventArgs e)
        {
            // gets called when Entry fires Completed event
            var entry = (Entry)sender;

            if (entry == entryOldPassword)
                entryNewPassword.Focus();
            if (entry == entryNewPassword)
                entryConfirmPassword.Focus();
        }

        string CheckValidation()
        {
            // The checks run in order, and only the first failure is reported.
            string errorMessage = null;

            if (string.IsNullOrEmpty(entryOldPassword.Text))
            {
                errorMessage = "Please enter old password";
            }
            else if (string.IsNullOrEmpty(entryNewPassword.Text))
            {
                errorMessage = "Please enter new password";
            }
            else if (!Regex.Match(entryNewPassword.Text,
             @"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*[.!@#\$%\^&\*])(?=.{8,})").Success)
            {
                // The lookaheads require a lowercase letter, an uppercase letter, a digit, one of
                // . ! @ # $ % ^ & *, and at least 8 characters. For example, "Abcdef1!" passes,
                // while "abcdef1!" fails for lack of an uppercase letter.
                errorMessage = "Password must have 8 or more characters, 1 uppercase character, 1 numeric character, 1 special character";
            }
            else if (string.IsNullOrEmpty(entryConfirmPassword.Text))
            {
                // Confirmation is checked only once the new password itself is valid.
                errorMessage = "Please enter confirm password";
            }
            else if (entryNewPassword.Text != entryConfirmPassword.Text)
            {
                errorMessage = "Passwords do not match";
            }

            return errorMessage;
        }

        void SetPlatformSpecificAppearance()
        {
            // iOS gets a 44-high light bar with a centered red heading; other platforms get a
            // 56-high red bar with a white, left-aligned heading and extra top margins.
            if (Device.RuntimePlatform == Device.iOS)
            {
                navigationGrid.HeightRequest = 44;
                navigationGrid.BackgroundColor = Color.FromHex("#F8F8F8");
                headingLabel.TextColor = Color.FromHex("#E75158");
                headingLabel.HorizontalOptions = LayoutOptions.Center;
            }
            else
            {
                navigationGrid.HeightRequest = 56;
                navigationGrid.BackgroundColor = Color.FromHex("#E75158");
                headingLabel.TextColor = Color.White;
                headingLabel.Margin = new Thickness(0, 10, 0, 0);
                cancelButton.Margin = new Thickness(0, 8, 0, 0);
                headingLabel.HorizontalOptions = LayoutOptions.Start;
                headingLabel.VerticalOptions = LayoutOptions.Center;
            }
        }
    }
}
