/*
 * Shows the active consent documents for the selected student and controls access to editing
 * contact or student details. The constructor reads the selected school and student from stored
 * settings as JSON, sets the title and notice text, then starts loading documents without waiting
 * for them. Tapping a row opens that document, switching a toggle on saves consent, and the detail
 * button will not navigate while loading or while any acknowledgement-required document is
 * unchecked. _isLoading and _filteredList are the state shared between loading and the button
 * handler.
 */
using Newtonsoft.Json;
using Plugin.Messaging;
using BrabeBex.DataAccess;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardStudentDetailsPage : ContentPage
    {
        /// <summary>
        /// Set while GetDocuments runs and checked by DetailButtonClicked, which returns early so
        /// the acknowledgement check never runs against a half-built list.
        /// </summary>
        private bool _isLoading = false;
        List<DataConsentDocuments> _documents = new List<DataConsentDocuments>();
        /// <summary>
        /// Filled by GetDocuments and bound to the list view; DetailButtonClicked counts
        /// unacknowledged items in it.
        /// </summary>
        List<DataConsentDocuments> _filteredList = new List<DataConsentDocuments>();
        public DashboardStudentDetailsPage()
        {
            InitializeComponent();
            Title = Helpers.Settings.IsAdmissionFormNeedsToBeShown ? "Admissions Form" : Global.GetDynamicDashboardPageTitle("Data Collection Form");
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
            // The format uses placeholders 0 and 2, so the school name and a line break are
            // inserted; SchoolID is passed as argument 1, which the format string does not
            // reference.
            lblviewDetails.Text = string.Format("Please note - Any amendments will first be approved by {0} - {2} Amendments that are not approved will revert back to their original state.", schoolInfo.SchoolName, schoolInfo.SchoolID, Environment.NewLine);

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                // On iOS the application's main page is replaced with Global.bottomBarPage while
                // this page is being constructed.
                Application.Current.MainPage = Global.bottomBarPage;
            }
            var data = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
            // When student details are not to be shown, the button becomes contact-only, and the
            // "Contact" parameter makes DetailButtonClicked skip the Personal/Student prompt.
            if (!data.ShowStudentDetails)
            {
                btnViewDetails.Text = "Edit Contact Details";
                btnViewDetails.CommandParameter = "Contact";
            }
            else
            {
                btnViewDetails.CommandParameter = "";

            }
            // This async void call is not awaited, so the constructor returns before documents
            // arrive; GetDocuments catches its own exceptions.
            GetDocuments();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back button, so the page cannot be left that
            // way.
            return true;
        }

        private async void GetDocuments()
        {
            try
            {
                _isLoading = true;
                DataCollectionDataAccess dataAccess = new DataCollectionDataAccess();
                _documents = await dataAccess.GetDataConsentDocuments();
                if (_documents != null && _documents.Count > 0)
                {
                    if (_documents.Where(x => x.IsActive == true).Count() > 0)
                    {
                        var documentConsent = await dataAccess.GetUserDocumentConsent();
                        foreach (var item in _documents.Where(x => x.IsActive == true))
                        {
                            // In admission-form mode every active document is kept; otherwise only
                            // documents with IncludeInAdmissionForm false are kept. For example,
                            // with the setting false, a document flagged for the admission form is
                            // skipped.
                            if ((Helpers.Settings.IsAdmissionFormNeedsToBeShown) || (!Helpers.Settings.IsAdmissionFormNeedsToBeShown && !item.IncludeInAdmissionForm))
                            {
                                if (documentConsent != null && documentConsent.Count > 0)
                                {
                                    // The consent list holds ids of documents already consented
                                    // to, so IsChecked becomes true when DocumentID is found; with
                                    // a null or empty list, IsChecked keeps the value the model
                                    // arrived with.
                                    item.IsChecked = documentConsent.IndexOf(item.DocumentID) == -1 ? false : true;
                                }
                                _filteredList.Add(item);
                            }
                        }
                        listViewDocuments.ItemsSource = _filteredList;
                        // Each row gets 80 units, so three documents give a height of 240.
                        listViewDocuments.HeightRequest = 80 * _filteredList.Count();
                        gridDocuments.IsVisible = true;
                    }
                    else
                    {
                        gridDocuments.IsVisible = false;
                    }
                }
                else
                {
                    gridDocuments.IsVisible = false;
                }
                _isLoading = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                _isLoading = false;
            }
            finally
            {
                // Only on the first load, a 3-second timer marks the app as loaded and hides the
                // progress indicator; returning false makes it fire once.
                if (!Global.IsAppLoaded)
                {
                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                    {
                        Global.IsAppLoaded = true;
                        DependencyService.Get<IProgressInterface>().Hide();
                        return false;
                    });
                }
            }
        }

        private async void ListViewDocuments_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Disabling the list blocks further taps until the finally block re-enables it,
                // and clearing the selection lets the same row be tapped again.
                listViewDocuments.IsEnabled = false;
                listViewDocuments.SelectedItem = null;
                Global.Permission();
                DataConsentDocuments data = e.Item as DataConsentDocuments;
                if (data != null)
                {
                    if (data.DocumentID > 0)
                    {
                        DependencyService.Get<IProgressInterface>().Show("Loading...");
                        try
                        {
                            // If the platform opener throws, the document is shown in-app through
                            // ViewDocumentContentPage instead.
                            DependencyService.Get<Interfaces.IDocumentOpener>().OpenDocument(data.DocumentData, data.DocumentName);
                        }
                        catch (Exception ex)
                        {
                            await Navigation.PushAsync(new ViewDocumentContentPage(data.DocumentData, data.DocumentName, false));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Runs on every path, including when the document id was not positive and no
                // indicator was shown.
                DependencyService.Get<IProgressInterface>().Hide();
                listViewDocuments.IsEnabled = true;
            }
        }

        private async void OnToggled(object sender, ToggledEventArgs e)
        {
            try
            {
                var switcher = (Switch)sender;
                if (switcher != null)
                {
                    // ClassId is bound to DocumentID, so it carries the document's id as a string.
                    var classId = switcher.ClassId;
                    // Only switching on is handled; turning a switch off sends nothing to the
                    // server.
                    if (!string.IsNullOrEmpty(classId) && e.Value)
                    {
                        DataCollectionDataAccess dataAccess = new DataCollectionDataAccess();
                        bool isTrue = await dataAccess.SaveUserDocumentConsent(classId);
                        // A consent the server did not record is not shown as given.
                        switcher.IsToggled = isTrue;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private async void DetailButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Returning here still runs the finally block, which hides the progress indicator.
                if (_isLoading)
                {
                    return;
                }
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                string detailType = "";
                // Counts documents that require acknowledgement but are unchecked; with two
                // required documents and one unchecked the count is 1, so the alert shows and no
                // navigation happens.
                int index = _filteredList.Where(x => x.IsChecked == false && x.AckRequired == true).Count();
                if (index > 0)
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please confirm that you have read and understood the documents above", Constant.OK_Message);
                }
                else
                {
                    if (btnViewDetails.CommandParameter.ToString() == "Contact")
                    {
                        detailType = "Personal";
                    }
                    else
                    {
                        var editDetils = await Application.Current.MainPage.DisplayAlert("", "What details would you like to edit", "Personal", "Student");
                        // The two-button DisplayAlert returns true for the accept button
                        // "Personal" and false for "Student".
                        detailType = editDetils == true ? "Personal" : "Student";
                    }
                    await Navigation.PushModalAsync(new StudentContactDetailPage(detailType));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
