using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrabeBex.Helpers;
using BrabeBex.MenuItems;
using BrabeBex.Models;
using BrabeBex.Presentation.ClubsAndTrips;
using BrabeBex.Presentation.DashBoardPages;
using BrabeBex.Presentation.DashBoardPages.Messgaes;
using BrabeBex.Presentation.Options;
using BrabeBex.Presentation.Store;
using Framework.Business.Parent.Contracts.Environment;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    /// <summary>
    /// The "My Child" tab: the selected child, a menu of the modules the school enables
    /// (api/v1/mcas/pages, kept in Settings.DynamicTabInfo) and the module page last opened.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardMasterDetailPage : MasterDetailPage
    {
        /// <summary>
        /// True until the first appearance opens the first module; App reads false as "dashboard
        /// already shown".
        /// </summary>
        public static bool shouldDisplayPage = true;

        /// <summary>
        /// Put on the toolbar only by Global.AddToolBarItemInMasterDetailPage.
        /// </summary>
        public ToolbarItem settings = new ToolbarItem();

        /// <summary>
        /// The Messages menu item, whose RightText shows the unread count; null when the school has
        /// no messages module.
        /// </summary>
        public MasterPageItem page11;

        /// <summary>
        /// Menu names sent by the school and the page each one opens. Homework follows the school's
        /// extended-homework setting; the clubs page takes its group type from the item's Index.
        /// </summary>
        static readonly Dictionary<string, Type> ModulePages = new Dictionary<string, Type>
        {
            { "Attendance", typeof(DashboardAttendancePage) },
            { "Behaviour", typeof(DashboardBehaviourTabsPage) },
            { "Timetable", typeof(DashboardTimetablePage) },
            { "ExamTimetable", typeof(DashboardExamsTimetablePage) },
            { "ExamResults", typeof(DashboardExamResultsPage) },
            { "Homework", typeof(DashboardHomeworkPage) },
            { "Reports", typeof(DashboardReportsPage) },
            { "AcademicCalendar", typeof(DashboardAcademicCalenderPage) },
            { "OnReport", typeof(DashboardOnReportPage) },
            { "ParentEvening", typeof(DashboardParentsEveningListingPage) },
            { "ParentalConsents", typeof(DashboardParentalConsentsPage) },
            { "Messages", typeof(DashboardConversationListPage) },
            { "Inbox", typeof(MessageListingPage) },
            { "ImportantDocuments", typeof(DashboardImportantDocumentsPage) },
            { "Data Collection Form", typeof(DashboardStudentDetailsPage) },
            { "Options", typeof(OptionsPage) },
            { "Clubs", typeof(ClubsAndTripsContentPage) },
            { "Trips", typeof(ClubsAndTripsContentPage) },
            { "WraparoundCareClubs", typeof(ClubsAndTripsContentPage) },
            { "Products", typeof(ProductListingPage) },
            { "Outstanding Payments", typeof(OutstandingPaymentsPage) },
            { "DinnerMoney", typeof(DinnerMoneyContentPage) },
            { "DinnerMenu", typeof(DashboardDinnerMenuPage) },
            { "Dinners", typeof(DinnersPage) }
        };

        static readonly List<string> ClubTypes = new List<string> { "Clubs", "Trips", "WraparoundCareClubs" };

        readonly ObservableCollection<MasterPageItem> _menuItems = new ObservableCollection<MasterPageItem>();

        public DashboardMasterDetailPage()
        {
            InitializeComponent();
            shouldDisplayPage = true;
            menuListView.ItemsSource = _menuItems;
            // A detail page must exist before this page joins the tab bar.
            Detail = new NavigationPage(new BlankPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (shouldDisplayPage)
            {
                shouldDisplayPage = false;
                if (_menuItems.Count > 0)
                {
                    OpenPage(_menuItems[0]);
                }
            }
        }

        /// <summary>
        /// Builds the menu for the selected child from the enabled pages, in the school's sort
        /// order. Parental consents and dinner money are left out for a child without them.
        /// </summary>
        public void SetUpPageMenuItems()
        {
            var student = string.IsNullOrEmpty(Settings.SelectedStudentInformation) ? null : JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            var tabInfo = string.IsNullOrEmpty(Settings.DynamicTabInfo) ? null : JsonConvert.DeserializeObject<List<CheckMenuItemsEnabledModel>>(Settings.DynamicTabInfo);
            Settings.IsAdmissionFormNeedsToBeShown = student != null && student.IsStudentInMCASAdmissionGroups && student.IsShowAdmissionForm;

            studentNameLabel.Text = student?.studentName;
            if (!string.IsNullOrEmpty(student?.studentImageString))
            {
                studentImage.Source = ImageSource.FromStream(() => new MemoryStream(Convert.FromBase64String(student.studentImageString)));
            }

            _menuItems.Clear();
            page11 = null;
            foreach (var tab in (tabInfo ?? new List<CheckMenuItemsEnabledModel>()).Where(t => t.Enabled && ModulePages.ContainsKey(t.Name)).OrderBy(t => t.SortOrder))
            {
                if ((tab.Name == "ParentalConsents" && student?.HasParentConsents == false) || (tab.Name == "DinnerMoney" && student?.ShowDinnerMoney == false))
                {
                    continue;
                }
                var item = new MasterPageItem
                {
                    Title = tab.Name == "Data Collection Form" && Settings.IsAdmissionFormNeedsToBeShown ? "Admissions Form" : (string.IsNullOrEmpty(tab.Title) ? tab.Name : tab.Title),
                    Icon = tab.Icon,
                    TargetType = tab.Name == "Homework" && !Global.IsExtendedHomework ? typeof(HomeworkBehaviorPage) : ModulePages[tab.Name],
                    Index = ClubTypes.IndexOf(tab.Name) + 1
                };
                if (tab.Name == "Messages")
                {
                    page11 = item;
                    item.ShouldShowRightText = true;
                    item.RightText = Global.numberOfUnreadMessages > 0 ? Global.numberOfUnreadMessages.ToString() : "";
                }
                _menuItems.Add(item);
            }
        }

        /// <summary>
        /// Shows the messages page in this tab, as after opening a message notification.
        /// </summary>
        public void OpenMessagePage()
        {
            shouldDisplayPage = false;
            if (Global.bottomBarPage != null)
            {
                Global.bottomBarPage.CurrentPage = this;
            }
            OpenPage(page11 ?? new MasterPageItem { TargetType = typeof(DashboardConversationListPage) });
        }

        /// <summary>
        /// Opens a new instance every time, so the module loads for the child selected now.
        /// </summary>
        void OpenPage(MasterPageItem item)
        {
            try
            {
                var page = item.TargetType == typeof(ClubsAndTripsContentPage)
                    ? new ClubsAndTripsContentPage(item.Index.ToString())
                    : (Page)Activator.CreateInstance(item.TargetType);
                var navigationPage = new NavigationPage(page);
                if (Device.RuntimePlatform == Device.iOS)
                {
                    navigationPage.BarBackgroundColor = Color.FromHex("#F8F8F8");
                    navigationPage.BarTextColor = Color.FromHex("#E75158");
                }
                else
                {
                    navigationPage.BarBackgroundColor = Color.FromHex("#E75158");
                    navigationPage.BarTextColor = Color.White;
                }
                Detail = navigationPage;
                HideMenu();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Dashboard - open {Page} failed!", item.TargetType?.Name);
            }
        }

        void MenuListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is MasterPageItem item)
            {
                OpenPage(item);
            }
        }

        /// <summary>
        /// The menu can't be closed while it is shown beside the detail (split view).
        /// </summary>
        void HideMenu()
        {
            if (CanChangeIsPresented)
            {
                IsPresented = false;
            }
        }

        async void SwitchChildClicked(object sender, EventArgs e)
        {
            HideMenu();
            await ShowSwitchChildPopupAsync();
        }

        /// <summary>
        /// Opens the switch-child popup with every child of every contact of the selected account.
        /// The popup announces the switch with "UpdateSwitchStudentList" or "UpdateAccountsList".
        /// </summary>
        public static async Task ShowSwitchChildPopupAsync()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();
                var students = await appEnvironment.GetSwitchStudentSelectionList();
                DependencyService.Get<IProgressInterface>().Hide();
                await PopupNavigation.PushAsync(new SelectChildPopUpView(students));
            }
            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                Log.Logger.Error(ex, "Dashboard - switch child list failed!");
                await Application.Current.MainPage.DisplayAlert("", Constant.SOMETHING_WENT_WRONG, Constant.OK_Message);
            }
        }
    }
}
