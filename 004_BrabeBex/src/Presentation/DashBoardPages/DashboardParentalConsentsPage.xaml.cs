/*
 * Shows the selected child's parental consents in a list, lets the user toggle them, and sends
 * back which consent types are granted and which are revoked. The constructor starts loading
 * straight away: GetData awaits GetParentalConsentsData, which fills the list or shows the empty
 * message, then adds a Save toolbar item. Toggle events set IsChanged, and SaveParentalConsents
 * sends nothing unless that flag is set and no other save is in progress. SetReady clears
 * IsChanged one second after a load, so toggles fired within that second are discarded.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrabeBex.DataAccess;
using System.Collections.ObjectModel;
using BrabeBex.Models;
using BrabeBex.Helpers;
using Newtonsoft.Json;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardParentalConsentsPage : ContentPage
    {
        bool _isChanged;
        /// <summary>
        /// Set by any consent toggle and cleared by SetReady; while it is false, Save does nothing.
        /// </summary>
        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                _isChanged = value;
            }
        }

        ToolbarItem itemSave;
        /// <summary>
        /// Replaced by a new collection on each load and used as the list's ItemsSource; Save reads
        /// IsGranted from each item here.
        /// </summary>
        ObservableCollection<ParentalConsentsModel> _parentalConsentsCollection = new ObservableCollection<ParentalConsentsModel>();
        /// <summary>
        /// Blocks a second save while one is awaiting the server; it is cleared after success,
        /// failure and exceptions.
        /// </summary>
        bool _isSaving;

        public DashboardParentalConsentsPage()
        {
            InitializeComponent();
            Title = Global.GetDynamicDashboardPageTitle("ParentalConsents");

            listViewParentalConsents.IsVisible = true;

            listViewParentalConsents.ItemSelected += ListViewParentalConsents_ItemSelected;
            emptyLabel.IsVisible = false;

            // GetData is async void, so the constructor returns before the data arrives and load
            // errors never reach the caller.
            GetData();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        async void SetReady()
        {
            try
            {
                // The one-second wait runs after ItemsSource is assigned, so any Toggled events
                // raised in that window are wiped out by the reset below.
                await Task.Delay(1000);
                IsChanged = false;
            }
            catch (Exception ex)
            {
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so it cannot be used to leave this
            // page.
            return true;
        }
        void ListViewParentalConsents_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }
        async void GetData()
        {
            await GetParentalConsentsData();

            // The Save button is added at most once, and not when the empty message is showing; if
            // loading threw, emptyLabel stays hidden, so the button is still added.
            if (ToolbarItems.Count == 0 && !emptyLabel.IsVisible)
            {
                itemSave = new ToolbarItem { Text = "Save" };
                ToolbarItems.Add(itemSave);
                itemSave.Command = new Command(() =>
                {
                    SaveParentalConsents();
                });
            }
        }

        async Task<bool> GetParentalConsentsData()
        {
            emptyLabel.Text = Global.ConfigurationData.MCASParentalConsentModuleNoDataExistMessage;
            var allowParentalConsentEnabled = Global.ConfigurationData.MCASAllowParentToParentalConsentEnabled;

            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                _parentalConsentsCollection = new ObservableCollection<ParentalConsentsModel>();
                // With no token, no request is sent, and the new empty collection leads to the
                // empty message below.
                var token = await DataAccess.DataAccess.GetToken(false);

                if (!string.IsNullOrEmpty(token))
                {
                    await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.PARENTAL_CONSENTS_MESSAGE, token, null, null);
                    _parentalConsentsCollection = await new ParentalConsentsDataAccess().GetParentalConsents();
                }

                if (_parentalConsentsCollection == null || _parentalConsentsCollection.Count == 0)
                {
                    emptyLabel.IsVisible = true;
                    listViewParentalConsents.IsVisible = false;
                }
                else if(!allowParentalConsentEnabled)
                {
                    listViewParentalConsents.IsVisible = true;
                    // When revoking is not allowed, the list is still shown and a note starting
                    // with an asterisk is added under it.
                    revokeConsentLabel.Text = "*" + Global.ConfigurationData.MCASParentalConsentModuleRevokesAreNotAllowedMessage;
                    revokeConsentLabel.IsVisible = true;
                }
                else
                {
                    listViewParentalConsents.IsVisible = true;
                }

                listViewParentalConsents.ItemsSource = _parentalConsentsCollection;

                // Not awaited, so this method returns without waiting for the delayed reset.
                SetReady();

                return true;
            }
            catch (Exception ex)
            {
                // GetData ignores this result, so a failed load shows no error.
                return false;
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        async void SaveParentalConsents()
        {
            try
            {
                if(!IsChanged)
                {
                    return;
                }

                if (_isSaving)
                {
                    return;
                }

                _isSaving = true;

                var parentalConsentsDataAccess = new ParentalConsentsDataAccess();

                // The student ID comes from JSON stored in settings, not from this page.
                var selectedStudentInformation = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                Newtonsoft.Json.Linq.JArray grantedConsentsIDs = new Newtonsoft.Json.Linq.JArray();
                Newtonsoft.Json.Linq.JArray revokedConsentsIDs = new Newtonsoft.Json.Linq.JArray();

                // Each consent lands in exactly one list; for example, items 3 granted, 5 revoked
                // and 7 granted give "3,7" granted and "5" revoked.
                foreach (var selectedConsent in _parentalConsentsCollection)
                {
                    if (selectedConsent.IsGranted)
                    {
                        grantedConsentsIDs.Add(selectedConsent.ParentalConsentTypeID);
                    }
                    else
                    {
                        revokedConsentsIDs.Add(selectedConsent.ParentalConsentTypeID);
                    }
                }

                var saveParentalConsentsParameter = new ParentalConsentSavedModel
                {
                    userID = Convert.ToInt32(selectedStudentInformation.studentID),
                    ContactID = Convert.ToInt32(Settings.userID),
                    GrantedParentalConsentTypes = string.Join(",", grantedConsentsIDs),
                    RevokedParentalConsentTypes = string.Join(",", revokedConsentsIDs)
                };

                var result = await parentalConsentsDataAccess.SaveParentalConsents(saveParentalConsentsParameter);

                if (result)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ",
                                       "Parental Consents successfully saved", "OK");
                }
                else
                {
                    await DisplayAlert("", "Parental consents could not be saved", Constant.OK_Message);
                }

                // Reset on this path so a later Save can run.
                _isSaving = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);

                await DisplayAlert("", "Parental consents could not be saved", Constant.OK_Message);
                _isSaving = false;
            }
         }

        void ConsentToggle_Toggled(object sender, ToggledEventArgs e)
        {
            // Any toggle marks the page as changed, whether or not the value ends up different
            // from the loaded one.
            IsChanged = true;
        }
    }
}
