/*
 * Shows the details of one homework or quiz item to a parent. Each time the page appears it loads
 * that school's configuration, falling back to Global.ConfigurationData if anything fails, and
 * then calls Start. Start fills the labels and shows only the sections the configuration enables.
 * Resource labels get tap handlers: file resources go to HandleFileTap, which downloads a base64
 * stream and hands it to the platform document opener, or to ViewDocumentContentPage if that
 * throws; Url resources open in the browser.
 */
using Framework.Business.Parent.Contracts.Environment;
using Framework.WebServices.Models.Authentication;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardHomeworkDetailPage : ContentPage
    {
        /// <summary>
        /// Assigned on both paths of OnAppearing before Start runs, and Start reads it with no null
        /// check, so Start must not be called before it is set.
        /// </summary>
        private ConfigurationModel _configurationData;

        /// <summary>
        /// The parameterless constructor keeps this empty instance, while the other constructor
        /// replaces it. Start also writes Score and AssignedBy into it for quizzes.
        /// </summary>
        HomeworkListingModel modal = new HomeworkListingModel();
        public DashboardHomeworkDetailPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs on every appearance, including the return from a pushed ViewDocumentContentPage, so
        /// configuration is fetched and Start re-run each time. Any exception is caught here
        /// because an async void override cannot pass it to a caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {

                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Contracts.Environment.IBaseAddressStore>();
                var baseAddress = await baseAddressStore.GetBaseAddressAsync(modal.SchoolID, Framework.WebServices.Enums.UserType.Parent, false);

                var accountStore = AppContainer.ServiceProvider.GetRequiredService<IAccountStore>();
                var tokenProvider = AppContainer.ServiceProvider.GetRequiredService<IServiceTokenProvider>();
                var serviceToken = await tokenProvider.GetTokenAsync(false);
                var token = serviceToken;
                // First throws if no linked account matches the item's SchoolID, and int.Parse
                // throws if ContactID is not numeric. Either lands in the catch block, which uses
                // the global configuration instead.
                var contactID = token.AuthenticationToken.LinkedAccounts.First(a => a.SchoolID.Equals(modal.SchoolID)).ContactID;
                var serviceTokenForApi = new ServiceToken(token, modal.SchoolID, baseAddress, int.Parse(contactID));
                var webservice = AppContainer.ServiceProvider.GetRequiredService<Framework.WebServices.Contracts.WebServices.MCAS.IConfigurationWebServices>();
                var configurationsString = await webservice.GetSchoolConfigurationsStringAsync(serviceTokenForApi);
                var configurationsJson = configurationsString;
                var configurationsData = JObject.Parse(configurationsJson);
                _configurationData = new ConfigurationModel(configurationsData);
                // The progress indicator is hidden before Start on both paths, so the page is
                // populated after loading ends.
                DependencyService.Get<IProgressInterface>().Hide();
                Start();
            }
            catch (Exception ex)
            {
                // Fallback so Start still has configuration labels and flags when the fetch, token
                // or parsing fails.
                _configurationData = Global.ConfigurationData;
                Serilog.Log.Logger.Error(ex, "");
                DependencyService.Get<IProgressInterface>().Hide();
                Start();
            }
        }

        /// <summary>
        /// Returning false leaves the platform's default back handling in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
        /// <summary>
        /// Used to open the page for a specific item, whose SchoolID drives the configuration
        /// fetch.
        /// </summary>
        public DashboardHomeworkDetailPage(HomeworkListingModel data)
        {
            InitializeComponent();
            this.modal = data;
        }

        /// <summary>
        /// All optional grids are hidden first so that a repeated call after a later appearance
        /// starts from a clean state. Each configuration flag below then turns its own section back
        /// on.
        /// </summary>
        private void Start()
        {
            gridStatus.IsVisible = false;
            gridClass.IsVisible = false;
            gridRescource.IsVisible = false;
            gridAssignedBy.IsVisible = false;
            gridScore.IsVisible = false;
            gridSubmittedWork.IsVisible = false;
            gridTeacherComment.IsVisible = false;
            gridStudentComment.IsVisible = false;
            if(modal.QuizModel == null)
            {
                lblTitleDef.Text = modal.HomeworkTitle;
                lblStatusDef.Text = modal.HStatus;
                lblClassDef.Text = modal.CollectionDescription;
                lblDescriptionDef.Text = modal.HomeworkDescription;
                lblAssignedDateDef.Text = modal.AssignedDateString;
                lblDueDateDef.Text = modal.DueDateString;
                lblHomeworkTypeTitleDef.Text = "Homework";
            }
            else
            {
                lblTitleDef.Text = modal.QuizModel.QuizTitle;
                lblStatusDef.Text = modal.HStatus;
                lblClassDef.Text = modal.QuizModel.CollectionDescription;
                lblDescriptionDef.Text = modal.QuizModel.QuizDescription;
                lblAssignedDateDef.Text = modal.QuizModel.AssignedDateString;
                lblDueDateDef.Text = modal.QuizModel.DueDateString;
                // Copying the quiz score and author into the item lets the score and assigned-by
                // sections below read modal the same way for homework and quizzes.
                modal.Score = modal.QuizModel.Score.ToString()  ?? "";
                modal.AssignedBy = modal.QuizModel.AssignedBy;
                lblHomeworkTypeTitleDef.Text = "Quiz";

            }
            // Captions come from the school configuration, while the values next to them come from
            // the item.
            lblTitle.Text = _configurationData.HomeworkTitle;
            lblDescription.Text = _configurationData.HomeworkDescription;
            lblDueDate.Text = _configurationData.HomeworkDueDateLabel;
            lblAssignedDate.Text = _configurationData.HomeworkAssignedDateLabel;
            
            if(_configurationData.IsStudentCommentEnabled)
            {
                gridStudentComment.IsVisible = true;
                lblStudentComment.Text = _configurationData.HomeworkStudentCommentLabel;
                lblStudentCommentDef.Text = modal.StudentComment;
            }
            if (_configurationData.IsteacherCommentEnabled)
            {
                gridTeacherComment.IsVisible = true;
                lblTeacherComment.Text = _configurationData.HomeworkTeacherCommenLabel;
                lblTeacherCommentDef.Text = modal.TeacherComment;
            }
            if (_configurationData.IsHomeworkScoreEnabled)
            {
                gridScore.IsVisible = true;
                lblScore.Text = _configurationData.HomeworkScoreLabel;
                lblScoreDef.Text = modal.Score;
            }
            if(_configurationData.IsHomeworkResourcesEnabled)
            {
                gridRescource.IsVisible = true;
                lblResource.Text = _configurationData.HomeworkResourcesLabel;
                // Cleared before adding so that repeated Start calls do not duplicate resource
                // labels.
                stackLayoutResourceDef.Children.Clear();
                // Homework resources take precedence. Quiz resources are listed only when the
                // homework list is null or empty.
                if (modal.HomeworkResourcesArray!= null && modal.HomeworkResourcesArray.Count > 0)
                {
                    foreach (HomeworkResourceModel resourceData in modal.HomeworkResourcesArray)
                    {

                        Label label = new Label { Text = resourceData.FileName, TextColor = Color.Blue };
                        label.HorizontalOptions = LayoutOptions.StartAndExpand;
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        // The file ID travels as the command parameter and comes back as
                        // TappedEventArgs.Parameter, which becomes HandleFileTap's second
                        // argument.
                        tapGesture.CommandParameter = resourceData.FileID;
                        tapGesture.Tapped += async (s, e) =>
                        {
                            // Only "File" and "Url" resource types react to a tap; any other type
                            // does nothing.
                            if (resourceData.ResourceType == "File")
                            {
                                var tappedEventArgs = e as TappedEventArgs;
                                var labelText = s as Label;

                                if (tappedEventArgs is not null & labelText is not null)
                                {
                                    await HandleFileTap(labelText.Text, tappedEventArgs.Parameter.ToString());
                                }
                            }
                            else if (resourceData.ResourceType == "Url")
                            {
                                try
                                {
                                    // For Url resources the FileName holds the address. The Uri
                                    // constructor throws on a malformed or relative string, and
                                    // that message is shown in an alert.
                                    var uri = new Uri(resourceData.FileName);
                                    await Browser.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                                }
                                catch (Exception ex)
                                {
                                    await Application.Current.MainPage.DisplayAlert("", ex.Message, Constant.OK_Message);
                                }
                            }
                        };

                        label.GestureRecognizers.Add(tapGesture);

                        stackLayoutResourceDef.Children.Add(label);
                    }
                }
                else if (modal.QuizResources != null && modal.QuizResources.Count > 0)
                {
                    foreach (QuizResourceModel resourceData in modal.QuizResources)
                    {
                        Label label = new Label { Text = resourceData.ResourceFileName, TextColor = Color.Blue };
                        label.HorizontalOptions = LayoutOptions.StartAndExpand;
                        TapGestureRecognizer tapGesture = new TapGestureRecognizer();
                        // Quiz resources pass their QuizResourceID and always go through
                        // HandleFileTap, whatever the resource kind.
                        tapGesture.CommandParameter = resourceData.QuizResourceID;
                        tapGesture.Tapped +=async (s, e) =>
                        {
                            var tappedEventArgs = e as TappedEventArgs;
                            var labelText = s as Label;

                            if (tappedEventArgs is not null & labelText is not null)
                            {
                                await HandleFileTap(labelText.Text, tappedEventArgs.Parameter.ToString());
                            }
                        };
                        label.GestureRecognizers.Add(tapGesture);
                        stackLayoutResourceDef.Children.Add(label);
                    }
                }
            }
            if (_configurationData.IsHomeworkAssignedByEnabled)
            {
                gridAssignedBy.IsVisible = true;
                lblAssignedBy.Text = _configurationData.HomeworkAssignedByLabel;
                lblAssignedByDef.Text = modal.AssignedBy;
            }
            if (_configurationData.IsHomeworkSubmitted)
            {
                gridSubmittedWork.IsVisible = true;
                lblSubmittedWork.Text = _configurationData.HomeworkSubmittedLabel;
                lblSubmittedWorkDef.Text = modal.SubmissionFileName;
            }

            // For quizzes this overrides the configuration flags above and hides submitted work
            // and both comment sections, so it must stay after those blocks.
            if(modal.QuizModel != null)
            {
                gridSubmittedWork.IsVisible = false;
                gridTeacherComment.IsVisible = false;
                gridStudentComment.IsVisible = false;
            }
        }

        /// <summary>
        /// The second parameter is the tapped resource's ID: a homework FileID or a QuizResourceID.
        /// modal.QuizModel decides which download call uses it.
        /// </summary>
        private async Task HandleFileTap(string fileName, string quizId)
        {
            try
            {
                // When there is no connection, nothing is downloaded and only an alert is shown.
                if (DataAccess.DataAccess.CheckConnection())
                {
                    if( Device.RuntimePlatform == "iOS")
                    {
                        // On iOS the app's MainPage is replaced with Global.bottomBarPage before
                        // the download starts.
                        Application.Current.MainPage = Global.bottomBarPage;
                    }
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    string fileUrl = "";

                    if (modal.QuizModel != null)
                    {
                        // The quiz download needs the student ID, which is read from the
                        // selected-student JSON kept in Settings.
                        SelectChildModel selectChildModel = Newtonsoft.Json.JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                        HomeworkListingDataAccess dataAccess = new HomeworkListingDataAccess();
                        // Returns the resource content as a base64 string. An empty or null result
                        // skips opening entirely.
                        string base64Stream = await dataAccess.GetQuizResourceStream(selectChildModel.studentID, modal.QuizModel.QuizID, quizId, 0);

                        fileUrl = base64Stream;
                        if (!string.IsNullOrEmpty(fileUrl))
                        {
                            // count is set to 1 only when the native opener throws, and that is
                            // what triggers the in-app viewer fallback.
                            int count = 0;
                            try
                            {
                                var fileOpener = DependencyService.Get<IDocumentOpener>();
                                fileOpener.OpenDocument(fileUrl, fileName);
                            }
                            catch (Exception ex)
                            {
                                count = 1;
                            }
                            if (count == 1)
                            {
                                // Falls back to the in-app viewer page with the same content and
                                // file name.
                                await Navigation.PushAsync(new ViewDocumentContentPage(fileUrl, fileName, false));
                            }
                        }
                    }
                    else
                    {
                        HomeworkListingDataAccess dataAccess = new HomeworkListingDataAccess();
                        // Homework resources are fetched by resource ID alone, without the student
                        // ID the quiz path needs.
                        string base64Stream = await dataAccess.GetHomeworkResourceStream(quizId);
                        var fileURL = base64Stream;

                        if (!string.IsNullOrEmpty(fileURL))
                        {
                            int count = 0;
                            Exception openException = null;
                            try
                            {
                                var fileOpener = DependencyService.Get<IDocumentOpener>();
                                fileOpener.OpenDocument(fileURL, fileName);
                            }
                            catch (Exception ex)
                            {
                                openException = ex;
                                count = 1;
                            }
                            if (count == 1)
                            {
                                await Navigation.PushAsync(new ViewDocumentContentPage(fileURL, fileName, false));
                                // Only the homework path reports the opener failure to App Center;
                                // the quiz path falls back silently.
                                Crashes.TrackError(openException);
                            }
                        }
                    }

                }
                else
                {
                    // Shown on the current MainPage, which on iOS may be the page assigned above.
                    await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the download or navigation is logged here and not rethrown to the
                // tap handler.
                Serilog.Log.Logger.Error(ex, "HandleFileTap failed!");
            }
            finally
            {
                // Always runs, including on the offline path where Show was never called, so the
                // progress indicator cannot be left visible.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
