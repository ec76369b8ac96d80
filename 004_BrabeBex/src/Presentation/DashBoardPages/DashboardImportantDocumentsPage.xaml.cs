/*
 * Loads the important-documents list as soon as the page is built and either binds it to the list
 * view or shows a configured empty message. Tapping a row with a positive attachment ID downloads
 * that file and opens it through the platform document opener, falling back to an in-app viewer
 * page if the opener throws. All three workers are async void and catch their own exceptions,
 * writing them to the console, and a progress overlay is shown during each network call and hidden
 * in a finally block.
 */
using BrabeBex.DataAccess;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    /// <summary>
    /// Xamarin UI Code For Important Documents Dasboard Page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardImportantDocumentsPage : ContentPage
    {
        /// <summary>
        /// Starts as an empty collection but is replaced by the data-access result, which may be
        /// null.
        /// </summary>
        ObservableCollection<ImportantDocumentsModel> _importantDocuments = new ObservableCollection<ImportantDocumentsModel>();
        public DashboardImportantDocumentsPage()
        {
            InitializeComponent();
            Title = Global.GetDynamicDashboardPageTitle("ImportantDocuments");

            // On iOS only, the application's main page is swapped for the shared bottomBarPage
            // before loading begins.
            if (Device.RuntimePlatform == "iOS")
            {
                Application.Current.MainPage = Global.bottomBarPage;
            }
            // Not awaited, so the constructor returns before data arrives.
            GetImportantDocData();

        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not pop this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// This function Get All Important Doc data from api 
        /// </summary>
        private async void GetImportantDocData()
        {

            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                _importantDocuments = await new ImportantDocumentsDataAccess().GetImportantDocuments();
                // Only null shows the empty label; an empty but non-null collection binds an
                // empty, visible list.
                if (_importantDocuments != null)
                {
                    listviewImportantDocuments.ItemsSource = _importantDocuments;
                    listviewImportantDocuments.IsVisible = true;
                }
                else
                {
                    lblEmpty.Text = Global.ConfigurationData.QUALEDORImportantDocumentsModuleNoDataExistMessage;
                    // The configured colour is prefixed with "#", so it is expected without one.
                    lblEmpty.TextColor = Color.FromHex("#" + Global.ConfigurationData.QUALEDORImportantDocumentsModuleNoDataExistMessageColour);
                    lblEmpty.IsVisible = true;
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

        /// <summary>
        /// This function show the Important Doc 
        /// </summary>
        private async void ListViewImportantDocuments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Disables the list while the tap is handled. Because GetDocumentFile is not
                // awaited, the finally block re-enables it as soon as the download starts, not
                // when it ends.
                listviewImportantDocuments.IsEnabled = false;
                var importantDocuments = e.Item as ImportantDocumentsModel;
                listviewImportantDocuments.SelectedItem = null;
                Global.Permission();
                // An ID of zero or below means no attachment. If e.Item is not an
                // ImportantDocumentsModel, the null reference throws here and is only logged.
                if (importantDocuments.ImportantDocumentAttachmentID > 0)
                {
                    GetDocumentFile(importantDocuments.ImportantDocumentAttachmentID, importantDocuments.FileName);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(" ", "No File Attached", Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                listviewImportantDocuments.IsEnabled = true;
            }
        }

        /// <summary>
        /// This function get Attachment file(pdf) foe Important Doc
        /// by Api call and Give path where file save and then open with reader.
        /// </summary>
        /// <param name="fileID">Attachment file ID</param>
        /// <param name="fileName">Attachment file name</param>
        private async void GetDocumentFile(int fileID, string fileName)
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var filePath = await new ImportantDocumentsDataAccess().GetImportantDocumentFile(fileID);
                try
                {
                    // If the platform opener throws, the same saved path and name go to
                    // ViewDocumentContentPage instead.
                    DependencyService.Get<IDocumentOpener>().OpenDocument(filePath, fileName);
                }
                catch (Exception)
                {
                    await Navigation.PushAsync(new ViewDocumentContentPage(filePath, fileName, false));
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
