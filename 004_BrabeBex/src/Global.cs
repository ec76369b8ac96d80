/*
 * Holds the app-wide static state that pages share, and runs the startup path that builds the main
 * tabbed screen. NavigateHomeAsync creates the five-tab bottom bar and awaits FetchUserDataAsync
 * before adding any tabs. FetchUserDataAsync stores the school's menu settings as JSON in
 * Settings.DynamicTabInfo. The GetDynamicDashboardPage* helpers read that JSON back to title,
 * enable and order the tabs. RefreshTabs writes the badges from cartListing, announcementLists and
 * numberOfUnreadMessages, and it needs the tab layout from NavigateHomeAsync. The class also
 * registers and deregisters the device for push notifications, checks the minimum app version, and
 * has Reset, which puts much of the shared state back to its defaults.
 */
using BottomBar.XamarinForms;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using BrabeBex.Models.ClubsAndTrips;
using BrabeBex.Models.DinnerMenu;
using BrabeBex.Models.ParentsEvening;
using BrabeBex.Models.Store;
using BrabeBex.Presentation;
using BrabeBex.Presentation.DashBoardPages;
using BrabeBex.Presentation.Store;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Framework.WebServices.Models.Authentication;
using Framework.WebServices.Contracts.WebServices.Framework;
using Microsoft.Extensions.DependencyInjection;
using Framework.Persistence.Persistence;
using Framework.Persistence.Contracts.Persistence;
using Framework.Business.Contracts.Environment;
using Framework.WebServices.Enums;
using Framework.Business.Parent.Contracts.Environment;

namespace BrabeBex
{
    /// <summary>
    /// Every member is static, so all values last for the life of the process. Reset puts back many
    /// of them, but not all. For example, ProductPage, CategoryCollection, productCollection,
    /// CheckoutCartList, IsProductsTabEnabled and the shouldDisplay flags keep their values across
    /// a Reset.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Use only static back property
        /// </summary>
        public static int PageActionCount
        {
            // There is no backing field here; each read goes straight to Settings, so a value
            // written through Settings elsewhere shows here at once.
            get
            {
                return Settings.PageActionCount;
            }
            // Writes through to Settings rather than keeping a copy in this class.
            set
            {
                Settings.PageActionCount = value;
            }
        }

        /// <summary>
        /// Starts false and is not changed by any method in this class.
        /// </summary>
        public static bool IsForceUpdateEnabled { get; set; } = false;

        /// <summary>
        /// Will only be true if app is loaded
        /// </summary>
        public static bool IsAppLoaded { get; set; } = false;

        /// <summary>
        /// async void, so callers cannot await it or see its failures. iOS goes through the
        /// StoreReview plugin, and Android goes through whatever IInAppReview implementation is
        /// registered. Any other platform does nothing, and any exception from either path is
        /// swallowed by the empty catch.
        /// </summary>
        public static async void ShowReviewUI()
        {
            // Smart way to call the native API for review.
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                  Plugin.StoreReview.CrossStoreReview.Current.RequestReview();
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // If no implementation is registered, this returns null and the next call
                    // throws, which the empty catch absorbs.
                    var managerInstance = DependencyService.Get<IInAppReview>();
                    managerInstance.LaunchReview();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both stay null until some other code assigns them.
        /// </summary>
        public static StudentMenuSelections StudentMenuSelections { get; set; } = null;
        public static StudentClubsAndTripsSchedule StudentClubsAndTripsSchedule { get; set; } = null;

        /// <summary>
        /// Created once during type initialization; Reset does not replace it.
        /// </summary>
        public static ClubReservationClass ClubReservationClassObject = new ClubReservationClass();
        
        #region Products

        public static BrabeBex.Models.Store.CardDetailsModel NewCardModel = null;
        /// <summary>
        /// Reset clears this, and RefreshTabs clears it on every call, which includes every tab
        /// change.
        /// </summary>
        public static string NewCardCVV = "";

        #endregion

        /// <summary>
        /// Set by NavigateHomeAsync to the first tab's DashboardMasterDetailPage.
        /// AddToolBarItemInMasterDetailPage and RemoveToolBarItemFromMasterDEtailPage dereference
        /// it, so they need NavigateHomeAsync to have run first.
        /// </summary>
        public static DashboardMasterDetailPage _page = null;

        /// <summary>
        /// A single instance that NavigateHomeAsync reuses as the Basket tab each time it rebuilds
        /// the bar. RefreshTabs gives it PreviousPage when the Basket tab is selected.
        /// </summary>
        public static CartListingPageView ProductPage = new CartListingPageView();

        /// <summary>
        /// CheckProductModuleIsEnabledOrNot replaces this collection and productCollection with new
        /// instances. A view bound to the earlier instance keeps showing the earlier contents.
        /// </summary>
        public static ObservableCollection<ProductCategotyModel> CategoryCollection = new ObservableCollection<ProductCategotyModel>();

        public static ObservableCollection<ProductDetailListingModel> productCollection = new ObservableCollection<ProductDetailListingModel>();

        /// <summary>
        /// Starts at -1 and is not read or changed by any method in this class.
        /// </summary>
        public static int cartIndex = -1;

        /// <summary>
        /// Its Count, which is the number of entries rather than the total quantity, is the Basket
        /// badge in RefreshTabs. numberOfProductsInAccount and DisableKeboardForDinnerMoney also
        /// read it, and Reset replaces it with an empty collection.
        /// </summary>
        public static ObservableCollection<ProductInCartModel> cartListing = new ObservableCollection<ProductInCartModel>();


        /// <summary>
        /// Separate from cartListing and not cleared by Reset.
        /// </summary>
        public static ObservableCollection<ProductInCartModel> CheckoutCartList { get; set; } = new ObservableCollection<ProductInCartModel>();

        public static string totalAmountOfItems = "";

        #region Messages
        public static RecievedMessagesModel test = new RecievedMessagesModel();
        /// <summary>
        /// Reset sets this back to false.
        /// </summary>
        public static bool IsNotificationReceivedOnForeground = false;

        /// <summary>
        ///  For controlling any issue related to updating count on bottom tab bar
        /// </summary>
        public static bool IsNotificationReceivedWhenAppIsNotKilled = false;
        /// <summary>
        /// Holds default(DateTime) until some other code assigns it, and Reset does not touch it.
        /// </summary>
        public static DateTime ParentsEveningBookingDeadline;
        /// <summary>
        /// ReceiveMessages and Reset both replace this with new instances rather than clearing it
        /// in place.
        /// </summary>
        public static ObservableCollection<RecievedMessagesModel> recievedMessagesCollection = new ObservableCollection<RecievedMessagesModel>();
        /// <summary>
        /// The number of items with IsRead false becomes the badge on tab 1 in RefreshTabs.
        /// AnnouncementListingAsync and Reset replace the collection.
        /// </summary>
        public static ObservableCollection<Models.AnnouncementListModel> announcementLists = new ObservableCollection<Models.AnnouncementListModel>();
        /// <summary>
        /// Shown as the badge on tab 0. ReceiveMessages sets it to 0 at the start of each run, and
        /// Reset sets it to 0.
        /// </summary>
        public static int numberOfUnreadMessages = 0;
        #endregion Messages

        /// <summary>
        /// CheckParentAppMinimumVersion compares this with the minimum as dot-separated integers,
        /// and an empty value makes that check pass. RegisterDeviceAsync sends it as the app
        /// version on every platform except iOS.
        /// </summary>
        public static string appVersion = string.Empty;

        public static bool isComposeMailContentViewOpened = false;
        public static bool isComposeMailContentViewComesFromDetailPage = false;

        /// <summary>
        /// Every shouldDisplay flag below starts true, and neither Reset nor any other method in
        /// this class changes them.
        /// </summary>
        public static bool shouldDisplayAcademicPage = true;
        public static bool shouldDisplayAttendancePage = true;
        public static bool shouldDisplayBehaviourPage = true;
        public static bool shouldDisplayExamResultsDetailPage = true;
        public static bool shouldDisplayHomeworkPage = true;
        public static bool shouldDisplayParentsEveningPage = true;
        public static bool shouldDisplayReportsPage = true;
        public static bool shouldDisplayTimetablePage = true;

        public static bool shouldDisplayAccountSettingContentView = true;
        public static bool shouldDisplayAddAccountPage = true;
        public static bool shouldDisplayAnnouncementsPage = true;
        public static bool shouldDisplayChangePinPage = true;
        public static bool shouldDisplayComposeMailContentView = true;
        public static bool shouldDisplayDashboardMasterDetailPage = true;
        public static bool shouldDisplayHomeworkBehaviorPage = true;
        public static bool shouldDisplayMessageListingContentview = true;
        public static bool shouldDisplayMessageListingPage = true;
        public static bool shouldDisplayProfileHomepage = true;
        public static bool shouldShowAccountListingScreen = true;
        public static bool shouldDisplayHomePage = true;
        /// <summary>
        /// Stays 0 until some other code assigns it.
        /// </summary>
        public static double ScreenWidth = 0;
        public static bool shouldProfilePageAnimate = true;

        /// <summary>
        /// Reset sets this back to today's date.
        /// </summary>
        public static DateTime SelectedDateAcadmicCalender = DateTime.Today;
        public static string selectedParentEveningName = string.Empty;

        /// <summary>
        /// Built with a null argument during type initialization, like the other static
        /// initializers. Reset builds a new one the same way.
        /// </summary>
        public static DashboardParentEveningPage objectPage = new DashboardParentEveningPage(null);

        public static Common HideKeyboard = new Common();

        public static List<List<SubjectWiseAttendaceModel>> AttendanceList = new List<List<SubjectWiseAttendaceModel>>();

        public static bool isAnnouncementAttachmentOpened = false;

        public static AnnouncementListModel announcementSelectedData = new AnnouncementListModel();

        /// <summary>
        /// Reset sets this back to 0.
        /// </summary>
        public static int NumberOfHomeworkBehaviourPages = 0;

        /// <summary>
        /// Reset replaces this collection and the other two parents' evening collections with empty
        /// ones.
        /// </summary>
        public static ObservableCollection<UnbookedParentsEveningModel> ParentsEveningUnBookedCollection = new ObservableCollection<UnbookedParentsEveningModel>();
        public static ObservableCollection<ParentsEveningBookedAppointmentsModel> ParentsEveningAppointmentCollection = new ObservableCollection<ParentsEveningBookedAppointmentsModel>();

        public static ObservableCollection<ParentsEveningTimeSlotsModel> ParentsEveningTimeSlotCollection = new ObservableCollection<ParentsEveningTimeSlotsModel>();

        /// <summary>
        /// Reset replaces this with a new ConfigurationModel.
        /// </summary>
        public static ConfigurationModel ConfigurationData = new ConfigurationModel();

        /// <summary>
        /// These flags are read from the stored menu settings when the class is first used, and
        /// again each time FetchUserDataAsync stores new menu settings.
        /// </summary>
        public static bool IsAnnouncementsTabEnabled = GetDynamicDashboardPageIsEnabled("Announcements");

        /// <summary>
        /// Reset sets this and IsAnnouncementsTabEnabled to false.
        /// </summary>
        public static bool IsInboxTabEnabled = GetDynamicDashboardPageIsEnabled("Inbox");

        /// <summary>
        /// Unlike the Announcements and Inbox flags, Reset does not change this one, so it keeps
        /// its last value until FetchUserDataAsync reads it again.
        /// </summary>
        public static bool IsProductsTabEnabled = GetDynamicDashboardPageIsEnabled("Products");

        public static bool IsBackbuttonenabledforTermsAndConditionPage = false;
        public static bool IsBackbuttonenabledforContactinfoPage = false;

        public static ObservableCollection<AcademicCalenderModel> AcademicCalenderGeneralData = new ObservableCollection<AcademicCalenderModel>();

        public static ObservableCollection<AcademicCalenderEventdescriptionModel> EventDescriptionData = new ObservableCollection<AcademicCalenderEventdescriptionModel>();

        /// <summary>
        /// Starts true, and Reset sets it back to true.
        /// </summary>
        public static bool IsExtendedHomework = true;
        public static bool IsMCASoffice365OrGoogleAssignmentsEnabled = true;

        public static bool IsDinnerNegativeBalanceIsNotAllowed = true;

        public static ObservableCollection<WholeAcademicYearCalendeModel> academicData = new ObservableCollection<WholeAcademicYearCalendeModel>();
        public static ObservableCollection<SubjectWiseAttendaceModel> myCollection = new ObservableCollection<SubjectWiseAttendaceModel>();
        public static ObservableCollection<AttendanceStatusColorModel> attendanceStatusColorCollection = new ObservableCollection<AttendanceStatusColorModel>();
        /// <summary>
        /// Backing field for SelectedDate. Reset writes it directly.
        /// </summary>
        static DateTime _selectedDate = DateTime.Today;

        /// <summary>
        /// A plain pass-through with no checks; any DateTime is accepted.
        /// </summary>
        public static DateTime SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                _selectedDate = value;
            }
        }

        /// <summary>
        /// Static field initializers run in textual order. Because _selectedDate is declared above,
        /// this starts as today's date. If this line came before _selectedDate, it would read
        /// default(DateTime) instead.
        /// </summary>
        public static DateTime startOfMonth = SelectedDate;

        public static ObservableCollection<OverallStudentAttendanceModel> yearListCollection = new ObservableCollection<OverallStudentAttendanceModel>();
        public static YearToDateAttendanceModel yearToDateAttendanceData = new YearToDateAttendanceModel();
        public static AttendanceStatusColorModel attenanceStatusColorList = new AttendanceStatusColorModel();
        public static bool isLoadingAttendancePage = false;

        /// <summary>
        /// Reset sets these three behaviour counters and employeeId back to 0, and collectionId and
        /// description back to empty strings.
        /// </summary>
        public static int noOfBehaviourRecords = 0;
        public static int noOfBehaviourPages = 0;
        public static int lastBehaviorData = 0;
        public static int employeeId = 0;
        public static string collectionId = "";
        public static string description = "";

        /// <summary>
        /// async void. It checks the Storage permission and, when it is not granted, starts the
        /// request. The request task is stored in results and is not awaited, so the method
        /// finishes before the user answers.
        /// </summary>
        public static async void Permission()
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Storage);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                var results = CrossPermissions.Current.RequestPermissionsAsync(new Plugin.Permissions.Abstractions.Permission[] { Plugin.Permissions.Abstractions.Permission.Storage });
            }
        }

        /// <summary>
        /// Sets IsAmountToBeEditted to false on every cart entry. It does nothing when cartListing
        /// is null or empty.
        /// </summary>
        public static void DisableKeboardForDinnerMoney()
        {
            if (cartListing != null && cartListing.Count > 0)
            {
                foreach (var cartItem in cartListing)
                {
                    cartItem.IsAmountToBeEditted = false;
                }
            }
        }

        /// <summary>
        /// Sets the text of _page.settings and adds the item only when the toolbar is empty.
        /// Calling it again changes the text without adding a second item.
        /// </summary>
        public static void AddToolBarItemInMasterDetailPage(string text)
        {
            _page.settings.Text = text;
            if (_page.ToolbarItems.Count == 0)
            {
                _page.ToolbarItems.Add(_page.settings);
            }
        }

        /// <summary>
        /// Clears the settings text and removes the toolbar item at index 0. That is the settings
        /// item when it was added by AddToolBarItemInMasterDetailPage on an empty toolbar. It does
        /// nothing when the toolbar is empty.
        /// </summary>
        public static void RemoveToolBarItemFromMasterDEtailPage()
        {
            if (_page.ToolbarItems.Count > 0)
            {
                _page.settings.Text = "";
                _page.ToolbarItems.RemoveAt(0);
            }
        }

        /// <summary>
        /// Empty until the first call to CheckRestrictedDocument, which fills it; later calls reuse
        /// it.
        /// </summary>
        public static List<string> extensioCollection = new List<string>();
        /// <summary>
        /// Returns true when the extension is not in the list, meaning it is allowed. List.Contains
        /// uses exact, case-sensitive string equality, and the list entries include the leading
        /// dot. So ".zip" returns false, while ".ZIP", "zip" and ".pdf" all return true.
        /// </summary>
        public static bool CheckRestrictedDocument(string extention)
        {
            if (extensioCollection.Count == 0)
            {
                extensioCollection.Add(".7z");
                extensioCollection.Add(".cbr");
                extensioCollection.Add(".rar");
                extensioCollection.Add(".sitx");
                extensioCollection.Add(".tar");
                extensioCollection.Add(".gz");
                extensioCollection.Add(".zip");
                extensioCollection.Add(".zipx");
                extensioCollection.Add(".apk");
                extensioCollection.Add(".app");
                extensioCollection.Add(".bat");
                extensioCollection.Add(".cgi");
                extensioCollection.Add(".com");
                extensioCollection.Add(".exe");
                extensioCollection.Add(".gadget");
                extensioCollection.Add(".jar");
                extensioCollection.Add(".wsf");
                extensioCollection.Add(".dex");
                extensioCollection.Add(".gz");
                extensioCollection.Add(".dll");
                extensioCollection.Add(".java");
            }
            return !extensioCollection.Contains(extention);
        }

        /// <summary>
        /// Adds up ProductCount over the cart entries whose ItemId equals productId, and returns 0
        /// when none match. For example, two matching entries with counts 2 and 3 give 5.
        /// </summary>
        public static int numberOfProductsInAccount(string productId)
        {
            return cartListing.Where(p => p.ItemId == productId).Sum(p => p.ProductCount);
        }


        #region New message
        public static bool ProductsPageLoad = true;
        public static OutstandingPaymentModel IsDirectCheckout = null;

        public static List<Conversation> CachedListOfConversations { get; set; } = new List<Conversation>();
        /// <summary>
        /// Reset replaces CachedListOfPeople but leaves CachedListOfConversations as it is.
        /// </summary>
        public static List<StaffList> CachedListOfPeople { get; set; } = new List<StaffList>();

        public static bool IsSavingNewCard { get; set; } = false;
        public static string IsSavingNewCardNumber { get; set; } = "";

        public static bool isSentEnable = false;
        public static List<String> myList = new List<string>();

        /// <summary>
        /// Reset replaces each of these address lists, and the contact lists further down, with
        /// empty lists.
        /// </summary>
        public static List<string> schoolAdressStreet = new List<string>();
        public static List<string> schoolAdressTown = new List<string>();
        public static List<String> BuildingNameNumber = new List<string>();
        public static List<String> AdministrativeArea = new List<string>();
        public static List<String> PostCode = new List<string>();
        public static bool isNewMessageSend = true;
        public static List<string> emailAddress = new List<string>();

        public static List<String> userNameList = new List<string>();
        public static List<String> phoneNumber = new List<string>();
        public static List<String> Password = new List<string>();
        public static bool isCancel = false;

        /// <summary>
        /// Starts at 100, and Reset sets it back to 100.
        /// </summary>
        public static int tagValue = 100;

        public static List<Entry> entries = new List<Entry>();
        
        public static bool shouldDisplayBiometricAlert = true;

        public static List<string> schoolID = new List<string>();

        public static bool haveMessageListing = false;

        /// <summary>
        /// Null until NavigateHomeAsync creates it, and Reset sets it back to null. RefreshTabs
        /// dereferences it without a check, so it must run only after NavigateHomeAsync.
        /// ReceiveMessages also dereferences it, but its catch absorbs the failure.
        /// </summary>
        public static BottomBar.XamarinForms.BottomBarPage bottomBarPage = null;

        public static string dateString = "";
        public static bool isItemChanged = false;

        public static string detail = null;
        public static string name = null;
        public static string subject = null;
        public static string date = null;
        public static string homeworkCompletedColor = null;
        public static string homeworkNotCompletedColor = null;
        public static string homeworkMissedColor = null;

        /// <summary>
        /// Reset clears this field. RegisterDeviceAsync reads Settings.DeviceToken, not this field.
        /// </summary>
        public static string DeviceToken = "";

        public static ObservableCollection<CheckMenuItemsEnabledModel> menuItemCollection = new ObservableCollection<CheckMenuItemsEnabledModel>();


        #endregion New message
        public static ObservableCollection<StudentReportModel> collection = new ObservableCollection<StudentReportModel>();

        /// <summary>
        /// Remembers the Accounts tab while it is selected, and is handed to ProductPage when
        /// Basket is selected. It stays null until Accounts has been current during a refresh.
        /// </summary>
        static Page PreviousPage { get; set; }

      /// <summary>
      /// Subscribed in NavigateHomeAsync, so each tab switch runs RefreshTabs.
      /// </summary>
      private static async void BottomBarPage_CurrentPageChanged(object sender, EventArgs e)
     {
           await RefreshTabs();
     }

       /// <summary>
       /// Acts only when the bar has exactly five tabs, the layout NavigateHomeAsync builds; the
       /// fixed indices below depend on that order. After updating the badges it clears NewCardCVV.
       /// It then reacts to whichever of the Accounts, Announcements or Basket tabs is now current.
       /// </summary>
       public static async Task RefreshTabs()
        {
            if (bottomBarPage.Children.Count == 5)
            {
                // Basket badge: each badge is set to 0 before its value is written. A cart with
                // three entries shows 3 here, whatever their ProductCount values are.
                bottomBarPage.Children[2].SetBadgeCount(0);
                bottomBarPage.Children[2].SetBadgeCount(cartListing.Count);
                bottomBarPage.Children[1].SetBadgeCount(0);
                // Announcements badge: for example, five announcements with two read gives a badge
                // of 3.
                var unreadAnnouncements = announcementLists.Where(x => !x.IsRead);
                if(unreadAnnouncements != null)
                {
                    bottomBarPage.Children[1].SetBadgeCount(unreadAnnouncements.Count());
                }
                bottomBarPage.Children[0].SetBadgeCount(0);
                bottomBarPage.Children[0].SetBadgeCount(numberOfUnreadMessages);
            }
            // Runs whether or not the bar has five tabs.
            NewCardCVV = "";
            
            if(bottomBarPage.Children.Count == 5)
            {
                // Index 3 is the Accounts tab, so selecting it records that page for the Basket
                // tab to use later.
                if (bottomBarPage.CurrentPage == bottomBarPage.Children[3])
                {
                    PreviousPage = bottomBarPage.CurrentPage;
                }
                else if (bottomBarPage.CurrentPage == bottomBarPage.Children[1])
                {
                    // When the Announcements module is turned off, selecting its tab moves the
                    // user to Accounts and shows an alert. The alert's text depends on whether
                    // there is a connection. Setting CurrentPage here can raise CurrentPageChanged
                    // again and run RefreshTabs with Accounts selected.
                    AnnouncementsPage.shouldDisplayPage = true;
                    if (!IsAnnouncementsTabEnabled)
                    {
                        bottomBarPage.CurrentPage = bottomBarPage.Children[3];
                        // Both branches hide the progress indicator before the alert is shown.
                        if (!DataAccess.DataAccess.CheckConnection())
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                        }
                        else
                        {
                            DependencyService.Get<IProgressInterface>().Hide();
                            await Application.Current.MainPage.DisplayAlert(" ", "Announcements module is not available for your account.", "OK");
                        }
                    }
                }
                else if (bottomBarPage.CurrentPage == bottomBarPage.Children[2])
                {
                    // Gives the Basket page the last Accounts page recorded, or null if Accounts
                    // has not been current during a refresh.
                    ProductPage.PreviousPage = PreviousPage;
                }
            }
        }

        #region Navigation
        /// <summary>
        /// Builds a new bottom bar on every call and styles it per platform. It subscribes the
        /// tab-change handler, then awaits FetchUserDataAsync before adding any tabs, so tab titles
        /// come from fresh menu settings. The bar becomes MainPage only after all five tabs are
        /// added, and then the badges are set.
        /// </summary>
        public static async Task NavigateHomeAsync(bool isAppStart = false)
        {
           
            bottomBarPage = new BottomBar.XamarinForms.BottomBarPage();
            AccountListingScreen page;
            if (Device.RuntimePlatform == Device.Android)
            {
                // Android gets a non-fixed bar. iOS gets a fixed bar with black text and a black
                // background; both use the DarkWithAlpha theme.
                bottomBarPage.FixedMode = false;
                bottomBarPage.BarTheme = BottomBar.XamarinForms.BottomBarPage.BarThemeTypes.DarkWithAlpha;
            }
            else
            {
                #region For IOS
                bottomBarPage.BarTextColor = Color.Black;

                 bottomBarPage.BarTheme = BottomBar.XamarinForms.BottomBarPage.BarThemeTypes.DarkWithAlpha;
                bottomBarPage.FixedMode = true;
              
               
                bottomBarPage.BarBackgroundColor = Color.Black;
                #endregion
            }
            bottomBarPage.CurrentPageChanged += BottomBarPage_CurrentPageChanged;

            // The bar has no children yet at this point, so the badge update inside
            // ReceiveMessages is skipped. The RefreshTabs call at the end sets the badges instead.
            await FetchUserDataAsync();
            
            DashboardMasterDetailPage dashboard = null;
            // A new Accounts page is created each time, unlike ProductPage, which is shared.
            page = new AccountListingScreen();

            // This order sets the indices that RefreshTabs relies on: 0 My Child, 1 Announcements,
            // 2 Basket, 3 Accounts, 4 Profile. Every name except the first is also the key looked
            // up in the stored menu settings.
            string[] tabs = new string[] { "My Child", "Announcements", "Basket", "Accounts", "Profile" };

            // None of these file names has a format placeholder. So the string.Format calls below
            // return the name unchanged; for example, "Basket" still maps to
            // "shopping_cart_light.png".
            string[] tabsIcons = new string[] {"MyChildEnabled.png",
                "Announcements_Grey.png",
                "shopping_cart_light.png",
                "Accounts_White.png"
                ,"Profile_Grey.png"
            };

            // Entry i pairs with tabs[i] and tabsIcons[i]. The Basket slot is the shared
            // ProductPage.
            ContentPage[] pages = new ContentPage[] {
               new AnnouncementsPage(),
                new AnnouncementsPage(),
                ProductPage,
                page,
                new ProfileHomepage()
            };

            for (int i = 0; i < tabs.Length; i++)
            {
                // The first tab is always a new DashboardMasterDetailPage. Its title "My Child" is
                // used as written and not looked up in the menu settings, and _page is set to it.
                if (i == 0)
                {
                    var title = tabs[i];
                    var icon = (FileImageSource)ImageSource.FromFile(string.Format(tabsIcons[i], title.ToLowerInvariant()));

                    dashboard = new DashboardMasterDetailPage();
                    dashboard.Title = title;
                    dashboard.Icon = icon;

                    bottomBarPage.Children.Add(dashboard);
                    _page = bottomBarPage.Children[0] as DashboardMasterDetailPage;
                }
                else
                {
                    // The title comes from the menu settings, falling back to the key. If the
                    // stored settings map Name "Announcements" to Title "News", this tab shows
                    // "News"; with no stored settings it shows "Announcements".
                    var title = GetDynamicDashboardPageTitle(tabs[i]);
                    var icon = (FileImageSource)ImageSource.FromFile(string.Format(tabsIcons[i], title.ToLowerInvariant()));

                    pages[i].Icon = icon;
                    pages[i].Title = title;

                    var tabPage = pages[i];

                    bottomBarPage.Children.Add(tabPage);
                }
            }
            (bottomBarPage.Children[0] as DashboardMasterDetailPage).SetUpPageMenuItems();
            // MainPage is replaced only after all five tabs exist, so the Count check in
            // RefreshTabs passes on the call below.
            Application.Current.MainPage = bottomBarPage;
            
             await RefreshTabs();
        }
        #endregion


        #region Dashboard tab title
        /// <summary>
        /// Parses Settings.DynamicTabInfo again on every call and takes the first entry whose Name
        /// exactly equals oldTitle. It returns that entry's Title, or oldTitle when the settings
        /// are empty, parse to null or have no match. A parse exception also returns oldTitle. A
        /// matching entry with a null Title yields null.
        /// </summary>
        public static string GetDynamicDashboardPageTitle(string oldTitle)
            {
                var newTitle = oldTitle;
                try
                {
                    string jsonString = Settings.DynamicTabInfo;
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<CheckMenuItemsEnabledModel> tabInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CheckMenuItemsEnabledModel>>(jsonString);

                        if (tabInfo != null)
                        {
                            var menuItems = (from dt in tabInfo
                                             where dt.Name == oldTitle
                                             select dt).ToList();

                            if (menuItems.Count > 0)
                            {
                                newTitle = menuItems[0].Title;
                            }
                        }
                    }

                    return newTitle;
                }
                catch(Exception)
                {
                    return newTitle;
                }
            }

            /// <summary>
            /// Uses the same lookup as GetDynamicDashboardPageTitle but returns the entry's Enabled
            /// value. It returns false when the settings are empty, parse to null, have no match or
            /// throw while parsing. The static initializers call it during type initialization, so
            /// they read whatever Settings holds at that moment.
            /// </summary>
            public static bool GetDynamicDashboardPageIsEnabled(string oldTitle)
            {
                bool isEnabled = false;
                try
                {
                    var isAndroid = Device.RuntimePlatform == Device.Android;
                    string jsonString = Settings.DynamicTabInfo;

                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<CheckMenuItemsEnabledModel> tabInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CheckMenuItemsEnabledModel>>(jsonString);

                        if (tabInfo != null)
                        {
                            var menuItems = (from dt in tabInfo
                                             where dt.Name == oldTitle
                                             select dt).ToList();

                            if (menuItems.Count > 0)
                            {
                                isEnabled = menuItems[0].Enabled;
                            }
                        }
                    }

                    return isEnabled;
                }
                catch(Exception)
                {
                    return isEnabled;
                }
            }

            /// <summary>
            /// Uses the same lookup and returns the entry's SortOrder. It returns 0 when there is
            /// no match or parsing fails, which is the same value an entry with SortOrder 0 gives.
            /// </summary>
            public static int GetDynamicDashboardPagePosition(string oldTitle)
            {
                int pagePosition = 0;
                try
                {
                    var isAndroid = Device.RuntimePlatform == Device.Android;
                    string jsonString = Settings.DynamicTabInfo;
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<CheckMenuItemsEnabledModel> tabInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<List<CheckMenuItemsEnabledModel>>(jsonString);

                        if (tabInfo != null)
                        {
                            var menuItems = (from dt in tabInfo
                                             where dt.Name == oldTitle
                                             select dt).ToList();

                            if (menuItems.Count > 0)
                            {
                                pagePosition = menuItems[0].SortOrder;
                            }
                        }
                    }

                    return pagePosition;
                }
                catch(Exception)
                {
                    return pagePosition;
                }
            }

            #endregion

        #region DataFetch

        /// <summary>
        /// Does nothing unless a token is available. The steps run one after another in a fixed
        /// order. The menu settings are written to Settings.DynamicTabInfo before the three tab
        /// flags are read again, so the flags reflect this fetch. There is no try here, so an
        /// exception from CheckMCASConfigurations, the menu fetch or the product fetch reaches the
        /// caller. The later steps are then skipped.
        /// </summary>
        public static async Task FetchUserDataAsync()
        {
            string jwtToken;
            jwtToken = await DataAccess.DataAccess.GetToken();
            if(jwtToken != null)
            {
                Settings.isStudentYearSelectedForFirstTime = true;
                HomeworkModuleIsExtendedDataAccess homeworkModuleIsExtendedDataAccess = new HomeworkModuleIsExtendedDataAccess();
                await homeworkModuleIsExtendedDataAccess.CheckMCASConfigurations(jwtToken);

                List<CheckMenuItemsEnabledModel> tabInfo = await CheckWhichMenuItemsAreEnabled();
                // JsonConvert.SerializeObject(null) produces the text "null". That text later
                // parses back to a null list, so all three flags below become false.
                Settings.DynamicTabInfo = JsonConvert.SerializeObject(tabInfo);
                IsAnnouncementsTabEnabled = GetDynamicDashboardPageIsEnabled("Announcements");
                IsInboxTabEnabled = GetDynamicDashboardPageIsEnabled("Inbox");
                IsProductsTabEnabled = GetDynamicDashboardPageIsEnabled("Products");
                await GetAllModulesProperties();
                await CheckOptionsForBehaviour();
               
               await CheckProductModuleIsEnabledOrNot();
                await ReceiveMessages();

                 await AnnouncementListingAsync();
                }
        }

        /// <summary>
        /// Fetches the token again and returns an empty list, not null, when there is none.
        /// </summary>
        static async Task<List<CheckMenuItemsEnabledModel>> CheckWhichMenuItemsAreEnabled()
        {
            var jwtToken = await DataAccess.DataAccess.GetToken();
            var checkMenuItemsEnabledDataAccess = new CheckMenuItemsEnabledDataAccess();
            var tabInfo = new List<CheckMenuItemsEnabledModel>();
            if (jwtToken != null)
            {
                tabInfo = await checkMenuItemsEnabledDataAccess.FetchMenuItemsForSchoolAsync(jwtToken);
            }
            return tabInfo;
        }

        /// <summary>
        /// Loads the configuration options through ConfigurationDataAccess when a token is
        /// available. Every exception is swallowed, so this step never stops FetchUserDataAsync.
        /// </summary>
        static async Task GetAllModulesProperties()
        {
            try
            {

                var jwtToken = await DataAccess.DataAccess.GetToken();
                if (jwtToken != null)
                {
                    ConfigurationDataAccess configurationDataAccess = new ConfigurationDataAccess();

                    await configurationDataAccess.CheckWhichOptionsAreEnabled();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Calls GetBehaviourConfigurationOptions when a token is available, inside a catch-all
        /// that swallows any error.
        /// </summary>
        static async Task CheckOptionsForBehaviour()
        {
            try
            {

                var jwtToken = await DataAccess.DataAccess.GetToken();
                if (jwtToken != null)
                {
                    StudentBehaviourDataAccess studentBehaviourDataAccess = new StudentBehaviourDataAccess();

                    var IsBehaviourConfigurationOptionAreEnabled = await studentBehaviourDataAccess.GetBehaviourConfigurationOptions();
                   
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces both product collections only when the listing is not null; otherwise both keep
        /// their previous instances. There is no catch, so a failure here reaches the caller.
        /// </summary>
        public static async Task CheckProductModuleIsEnabledOrNot()
        {
                StoreDataAccess storeDataAccess = new StoreDataAccess();
                 ProductListingModel productListModel = await storeDataAccess.GetProductListing();
                 if(productListModel != null)
                  {
                      CategoryCollection = productListModel.ProductCategory;
                      productCollection = productListModel.ProductListing;
                  }
        }

        /// <summary>
        /// Clears the count and collection before fetching. With no connection it shows the
        /// lost-connectivity alert instead of fetching. A null result becomes an empty collection.
        /// The tab 0 badge is written only when the bar already has five tabs, and every exception
        /// is swallowed.
        /// </summary>
        private static async Task ReceiveMessages()
        {
            try
            {
                numberOfUnreadMessages = 0;
                recievedMessagesCollection = new ObservableCollection<RecievedMessagesModel>();
                
                var messageDataAccess = new MessageDataAccess();

                if (DataAccess.DataAccess.CheckConnection())
                {
                    var recievedMessages = await messageDataAccess.GetReceivedMessagesListing();
                    recievedMessagesCollection = recievedMessages ?? new ObservableCollection<RecievedMessagesModel>();
                    if(recievedMessagesCollection.Count ==0 || recievedMessagesCollection == null)
                    {
                        numberOfUnreadMessages = 0;
                    }

                    if (bottomBarPage.Children.Count == 5)
                    {
                        bottomBarPage.Children[0].SetBadgeCount(numberOfUnreadMessages);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The list is replaced with an empty one before the fetch. So when there is no token or
        /// the fetch throws, announcementLists is left empty rather than holding earlier items.
        /// Errors are logged, not thrown.
        /// </summary>
        private static async Task AnnouncementListingAsync()
        {
            try
            {
                announcementLists = new ObservableCollection<Models.AnnouncementListModel>();

                var jwtToken = await DataAccess.DataAccess.GetToken();
                if (jwtToken != null)
                {
                    AnnouncementListingDataAccess announcementListingDataAccess = new AnnouncementListingDataAccess();
                    announcementLists = await announcementListingDataAccess.GetAnnouncementList(jwtToken);
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "AnnouncementListingAsync failed!");
            }
        }

        #endregion 

        #region Push notifications

        public static async Task NotificationReceivedOnClickEvent(string schoolID, string recordID, string page)
        {
        }
        #endregion

        #region Push notification helper methods
        /// <summary>
        /// Looks in the persisted "DeviceRequestCollection" for the first record matching the
        /// token's username and user id. If one is found, it sends a deregister request with that
        /// record's device id and then removes the record. If the service call throws, the removal
        /// line is not reached and the record stays stored. With no match, nothing is sent.
        /// </summary>
        public static async Task DeRegisterDeviceAsync(ServiceToken serviceToken)
        {
            var persistanceService = AppContainer.ServiceProvider.GetRequiredService<IPersistenceService>();
            var userDeviceModels = new PersistentCollection<RegisterUserDeviceModel>(persistanceService, "DeviceRequestCollection");
            var check = userDeviceModels.FirstOrDefault(d => d.Email.Equals(serviceToken.Username) && d.UserId == serviceToken.UserId);
            if (check != null)
            {
                var deRegisterDeviceRequest = new Framework.WebServices.Models.WebServices.Framework.Device.DeRegisterDeviceRequestDTO
                {
                    UniqueDeviceID = check.UniqueDeviceId,
                    UserID = serviceToken.UserId
                };
                var deviceWebServices = AppContainer.ServiceProvider.GetRequiredService<IDeviceWebServices>();
                await deviceWebServices.DeRegisterDeviceAsync(deRegisterDeviceRequest, serviceToken);
                userDeviceModels.Remove(check);
            }
        }

        /// <summary>
        /// Returns early when there is no stored push token or device identifier. Without a
        /// serviceToken, it builds one from the selected account profile. It then registers the
        /// device once for each linked account on that token. Each successful registration is
        /// stored once in the persisted collection. Any exception is logged and ends the method.
        /// </summary>
        public static async Task RegisterDeviceAsync(ServiceToken serviceToken = null)
        {
            try
            {
                if (string.IsNullOrEmpty(Settings.DeviceToken))
                {
                    return;
                }
                IDevice device = DependencyService.Get<IDevice>();
                string deviceIdentifier = device.GetIdentifier();
                if (string.IsNullOrEmpty(deviceIdentifier))
                {
                    return;
                }
                var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<IBaseAddressStore>();
                if (serviceToken == null)
                {
                    var accountStore = AppContainer.ServiceProvider.GetRequiredService<IAccountStore>();
                    // The base address is looked up for the selected account's school, with the
                    // user type set to Parent.
                    var baseAddress = await baseAddressStore.GetBaseAddressAsync(accountStore.GetSelectedAccountProfile().SchoolId, UserType.Parent); ;
                    var serviceTokenProvider = AppContainer.ServiceProvider.GetRequiredService<IServiceTokenProvider>();
                    var authToken = await serviceTokenProvider.GetTokenAsync();
                    serviceToken = new ServiceToken(authToken, accountStore.GetSelectedAccountProfile().SchoolId, baseAddress, accountStore.GetSelectedAccountProfile().ContactId);
                }
                IDeviceWebServices deviceWebServices = AppContainer.ServiceProvider.GetRequiredService<IDeviceWebServices>();
                string deviceType = string.Empty;
                // Every platform other than iOS is reported as "ANDROID".
                if (Device.RuntimePlatform == Device.iOS)
                {
                    deviceType = "IOS";
                }
                else
                {
                    deviceType = "ANDROID";                  
                }
                string appVersion = Global.appVersion;
                // iOS reads its version from the IVersionInfo service; other platforms send
                // Global.appVersion.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    appVersion = DependencyService.Get<IVersionInfo>().GetVersion();
                }
                string deviceVersion = DeviceInfo.VersionString;
                string deviceToken = Settings.DeviceToken;
                // int.Parse throws on a non-numeric ContactID, and the exception jumps to the
                // outer catch. Later linked accounts are then not registered, while registrations
                // already made for earlier accounts are kept.
                foreach (var linkedAccount in serviceToken.AuthenticationToken.LinkedAccounts)
                {
                    var userId = int.Parse(linkedAccount.ContactID);
                    var baseAddress = await baseAddressStore.GetBaseAddressAsync(linkedAccount.SchoolID, UserType.Parent);
                    // A separate token is built for each linked account, using that account's
                    // school, base address and contact id.
                    var token = new ServiceToken(serviceToken, linkedAccount.SchoolID, baseAddress, userId);
                    var registerDeviceRequest = new Framework.WebServices.Models.WebServices.Framework.Device.RegisterDeviceRequestDTO
                    {
                        UserID = userId,
                        UniqueDeviceID = deviceIdentifier,
                        DeviceToken = deviceToken,
                        AppVersion = appVersion,
                        DeviceType = deviceType,
                        DeviceVersion = deviceVersion
                    };
                    var registered = await deviceWebServices.RegisterDeviceAsync(registerDeviceRequest, token);
                    if (!registered)
                    {
                        Log.Logger.Warning("Device Registration Failed for UserId: {ContactId} SchoolId: {SchoolId}", linkedAccount.ContactID, linkedAccount.SchoolID);
                    }
                    else
                    {
                        Log.Logger.Debug("Device Registered for UserId: {ContactId} SchoolId: {SchoolId}", linkedAccount.ContactID, linkedAccount.SchoolID);
                        var persistanceService = AppContainer.ServiceProvider.GetRequiredService<IPersistenceService>();
                        var userDeviceModels = new PersistentCollection<RegisterUserDeviceModel>(persistanceService, "DeviceRequestCollection");
                        // Matching on username, user id and device id keeps a repeated
                        // registration from adding a second record.
                        var check = userDeviceModels.FirstOrDefault(d => d.Email.Equals(serviceToken.Username) && d.UserId == registerDeviceRequest.UserID && d.UniqueDeviceId.Equals(registerDeviceRequest.UniqueDeviceID));
                        if (check == null)
                        {
                            userDeviceModels.Add(new RegisterUserDeviceModel(serviceToken.Username, registerDeviceRequest.UserID, registerDeviceRequest.UniqueDeviceID));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "RegisterDeviceAsync failed!");
            }
        }
        #endregion Push notification helper methods

        /// <summary>
        /// Returns false only when the current version is below the server's minimum, comparing the
        /// first two numeric parts. Any missing, short or unparsable value returns true. For
        /// example: current 3.4 against minimum 3.5 gives false, 3.6 against 3.5 gives true, 2.9
        /// against 3.0 gives false, and 4.0 against 3.9 gives true. Parts after the second are
        /// ignored, so 3.5.0 against 3.5.9 gives true.
        /// </summary>
        public static async Task<bool> CheckParentAppMinimumVersion()
        {
            try
            {
                var appMinVer = await new AccountDataAccess().GetParentAppMinimumVersion();
                // Strips double quotes, so a quoted value such as "3.5" becomes 3.5. A null result
                // throws here, and the catch returns true.
                appMinVer = appMinVer.Replace("\"", "");
                if (!string.IsNullOrEmpty(appMinVer))
                {
                    // A part that is not an integer, such as "5-beta", makes int.Parse throw, and
                    // the method returns true from the catch.
                    var allowedAppVersion = appMinVer.Split('.').Select(int.Parse).ToList();
                    if (allowedAppVersion.Count < 2)
                    {
                        Log.Error("Can't parse allowed version number!");
                        return true;
                    }
                    if(string.IsNullOrEmpty(appVersion))
                    {
                        Log.Error("Can't get current version!");
                        return true;
                    }
                    // The current version must also split into at least two integer parts;
                    // otherwise the method returns true.
                    var appCurrentVersion = appVersion.Split('.').Select(int.Parse).ToList();
                    if (appCurrentVersion.Count < 2)
                    {
                        Log.Error("Can't parse current version number!");
                        return true;
                    }

                    // With equal major versions, only the minor versions decide. A higher major
                    // version skips both branches and returns true.
                    if (appCurrentVersion[0] == allowedAppVersion[0])
                    {
                        if (appCurrentVersion[1] < allowedAppVersion[1])
                        {
                            Log.Warning("App current version is lower than minimum allowed version! Can't use online payment!");
                            return false;
                        }
                    }
                    else if (appCurrentVersion[0] < allowedAppVersion[0])
                    {
                        Log.Warning("App current version {CurrentVersion} is lower than minimum allowed {MinimumAllowedVersion} version! Can't use online payment!", appVersion, appMinVer);
                        return false;
                    }
                    return true;
                }
                else
                {
                    Log.Error("GetParentAppMinimumVersion() returned null or empty");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "CheckParentAppMinimumVersion");
                return true;
            }
        }

        /// <summary>
        /// Puts much of the shared state back to its startup values by assigning new instances.
        /// Views still bound to the old collections keep the old contents. bottomBarPage becomes
        /// null, so RefreshTabs must not run again until NavigateHomeAsync has rebuilt the bar.
        /// IsProductsTabEnabled, the product collections, ProductPage and the shouldDisplay flags
        /// are not touched.
        /// </summary>
        public static void Reset()
        {
            NewCardModel = null;
            NewCardCVV = "";

            cartListing = new ObservableCollection<ProductInCartModel>();
            IsNotificationReceivedOnForeground = false;
            recievedMessagesCollection = new ObservableCollection<RecievedMessagesModel>();
            announcementLists = new ObservableCollection<Models.AnnouncementListModel>();
            numberOfUnreadMessages = 0;

            isComposeMailContentViewOpened = false;
            isComposeMailContentViewComesFromDetailPage = false;
            SelectedDateAcadmicCalender = DateTime.Today;


            objectPage = new DashboardParentEveningPage(null);

            AttendanceList = new List<List<SubjectWiseAttendaceModel>>();

            isAnnouncementAttachmentOpened = false;

            announcementSelectedData = new AnnouncementListModel();
            NumberOfHomeworkBehaviourPages = 0;

            ParentsEveningUnBookedCollection = new ObservableCollection<UnbookedParentsEveningModel>();
            ParentsEveningAppointmentCollection = new ObservableCollection<ParentsEveningBookedAppointmentsModel>();

            ParentsEveningTimeSlotCollection = new ObservableCollection<ParentsEveningTimeSlotsModel>();
            CachedListOfPeople = new List<StaffList>();

            ConfigurationData = new ConfigurationModel();

            IsAnnouncementsTabEnabled = false;
            IsInboxTabEnabled = false;

            AcademicCalenderGeneralData = new ObservableCollection<AcademicCalenderModel>();

            EventDescriptionData = new ObservableCollection<AcademicCalenderEventdescriptionModel>();

            IsExtendedHomework = true;

            academicData = new ObservableCollection<WholeAcademicYearCalendeModel>();

            myCollection = new ObservableCollection<SubjectWiseAttendaceModel>();

            attendanceStatusColorCollection = new ObservableCollection<AttendanceStatusColorModel>();

            _selectedDate = DateTime.Today;

            // Must come after _selectedDate is reset above, so startOfMonth also becomes today's
            // date.
            startOfMonth = SelectedDate;

            yearListCollection = new ObservableCollection<OverallStudentAttendanceModel>();
            yearToDateAttendanceData = new YearToDateAttendanceModel();
            attenanceStatusColorList = new AttendanceStatusColorModel();
            isLoadingAttendancePage = false;

            noOfBehaviourRecords = 0;
            noOfBehaviourPages = 0;
            lastBehaviorData = 0;
            employeeId = 0;
            collectionId = "";
            description = "";

            isSentEnable = false;
            myList = new List<string>();

            schoolAdressStreet = new List<string>();
            schoolAdressTown = new List<string>();
            BuildingNameNumber = new List<string>();
            AdministrativeArea = new List<string>();
            PostCode = new List<string>();
            isNewMessageSend = true;
            emailAddress = new List<string>();

            userNameList = new List<string>();
            phoneNumber = new List<string>();
            Password = new List<string>();
            isCancel = false;

            tagValue = 100;

            entries = new List<Entry>();
            
            shouldDisplayBiometricAlert = true;

            schoolID = new List<string>();

            haveMessageListing = false;

            // After this, bottomBarPage is null until the next NavigateHomeAsync call.
            bottomBarPage = null;

            dateString = "";
            isItemChanged = false;

            detail = null;
            name = null;
            subject = null;
            date = null;
            homeworkCompletedColor = null;
            homeworkNotCompletedColor = null;
            homeworkMissedColor = null;

            // Only this field is cleared; Settings.DeviceToken, which RegisterDeviceAsync reads,
            // keeps its value.
            DeviceToken = "";
            menuItemCollection = new ObservableCollection<CheckMenuItemsEnabledModel>();

            collection = new ObservableCollection<StudentReportModel>();
        }
    }
}
