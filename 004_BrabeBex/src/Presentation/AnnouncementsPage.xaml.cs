/*
 * Shows the announcement list kept in Global.announcementLists, reloading it from the server
 * through AnnouncementListingDataAccess when the tab is shown or the list is pulled.
 * ShowAnnouncements is the one place that rebinds the list, toggles the empty label and sets the
 * unread badge, and every change (a load, a read, a removal) calls it. Opening an attachment marks
 * its announcement read locally and sets Global.isAnnouncementAttachmentOpened, so the page skips
 * its reload when the document viewer closes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using BottomBar.XamarinForms;
using BrabeBex.DataAccess;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    /// <summary>
    /// The Announcements tab: the school's announcements loaded into Global.announcementLists
    /// (pull to reload), their attachments and removing one.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnouncementsPage : ContentPage
    {
        /// <summary>
        /// Set by Global.RefreshTabs when the tab is selected; the list is loaded again then,
        /// except on the return from an attachment.
        /// </summary>
        public static bool shouldDisplayPage = true;

        public AnnouncementsPage()
        {
            InitializeComponent();
            // Pull-to-refresh uses the same loader as the first appearance.
            listViewAnnouncements.RefreshCommand = new Command(async () => await LoadAnnouncements());
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Closing a document viewer brings this page back into view. The flag is consumed here
            // so that return does not reload the list.
            if (Global.isAnnouncementAttachmentOpened)
            {
                Global.isAnnouncementAttachmentOpened = false;
                return;
            }
            if (!shouldDisplayPage)
                return;
            // Cleared before loading, so later appearances skip the reload until the flag is set
            // again.
            shouldDisplayPage = false;
            // The cached list is shown at once, then replaced when the server answers.
            ShowAnnouncements();
            await LoadAnnouncements();
            var token = await DataAccess.DataAccess.GetToken();
            // Activity is recorded only when a non-empty token exists.
            if (!string.IsNullOrEmpty(token))
            {
                await SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.ANNOUNCEMENT_MESSAGE, token);
            }
        }

        async Task LoadAnnouncements()
        {
            listViewAnnouncements.IsRefreshing = true;
            var token = await DataAccess.DataAccess.GetToken();
            // With a null token the previous list stays and is shown again, and the refresh
            // indicator still stops.
            if (token != null)
            {
                Global.announcementLists = await new AnnouncementListingDataAccess().GetAnnouncementList(token);
            }
            ShowAnnouncements();
            listViewAnnouncements.IsRefreshing = false;
        }

        /// <summary>
        /// Shows Global.announcementLists and puts the number of unread ones on the tab.
        /// </summary>
        void ShowAnnouncements()
        {
            // Setting ItemsSource to null first makes the ListView rebind. The same list instance
            // is assigned each time and is changed in place, so assigning it alone would not
            // refresh the rows.
            listViewAnnouncements.ItemsSource = null;
            listViewAnnouncements.ItemsSource = Global.announcementLists;
            lblEmpty.IsVisible = Global.announcementLists.Count == 0;
            listViewAnnouncements.IsVisible = Global.announcementLists.Count > 0;
            // The badge is set only when the bar has all five tabs, and index 1 is taken to be
            // this tab. Example: 7 announcements with 3 unread give a badge of 3.
            if (Global.bottomBarPage != null && Global.bottomBarPage.Children.Count == 5)
            {
                Global.bottomBarPage.Children[1].SetBadgeCount(Global.announcementLists.Count(x => !x.IsRead));
            }
        }

        async void AttachmentTapped(object sender, EventArgs e)
        {
            var attachment = ((TappedEventArgs)e).Parameter as AnnouncementAttachmentModel;
            if (attachment == null)
                return;
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                Global.Permission();
                var data = await new AnnouncementListingDataAccess().GetFile(attachment.AnnouncementAttachmentID.ToString(), attachment.AttachmentsType);
                // An empty result means the file was not fetched, and nothing is marked read.
                if (string.IsNullOrEmpty(data))
                {
                    await DisplayAlert(" ", "The attachment could not be opened.", Constant.OK_Message);
                    return;
                }
                // The server counts an announcement read once an attachment of it is fetched.
                var announcement = Global.announcementLists.FirstOrDefault(x => x.AnnouncementID == attachment.AnnouncementID);
                if (announcement != null && !announcement.IsRead)
                {
                    // Updated locally to match, then redrawn so the badge drops by one.
                    announcement.IsRead = true;
                    ShowAnnouncements();
                }
                // Set before opening, so the OnAppearing that follows the viewer skips the reload.
                Global.isAnnouncementAttachmentOpened = true;
                try
                {
                    DependencyService.Get<IDocumentOpener>().OpenDocument(data, attachment.FileName);
                }
                catch (Exception)
                {
                    //if opening with external app fails, open with internal app
                    await Navigation.PushModalAsync(new ViewDocumentContentPage(data, attachment.FileName, true));
                }
            }
            catch (Exception ex)
            {
                // Reset on failure, so the next appearance reloads normally.
                Global.isAnnouncementAttachmentOpened = false;
                Log.Logger.Error(ex, $"{nameof(AnnouncementsPage)}.{nameof(AttachmentTapped)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        async void RemoveClicked(object sender, EventArgs e)
        {
            var announcement = (sender as Button)?.CommandParameter as AnnouncementListModel;
            // Nothing happens without a valid announcement and a "Yes" answer.
            if (announcement == null || !await DisplayAlert(" ", "Do you want to remove this announcement?", "Yes", "No"))
                return;
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // The item is removed locally only after the server confirms. On a false answer
                // the list is unchanged and the user is told.
                if (await new AnnouncementListingDataAccess().RemoveAnnouncements(announcement.AnnouncementID.ToString()))
                {
                    Global.announcementLists.Remove(announcement);
                    ShowAnnouncements();
                }
                else
                {
                    await DisplayAlert(" ", "The announcement could not be removed.", Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(AnnouncementsPage)}.{nameof(RemoveClicked)} failed!");
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
