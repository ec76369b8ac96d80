/*
 * Sets up dependency injection and logging, shows AppUpdatePage as the first root page, and reacts
 * to lifecycle and push-notification events. AppContainer.Init must run before anything resolves
 * IAppLogger, because the constructor and every lifecycle handler resolve the logger from
 * AppContainer.ServiceProvider. Message notifications share state held in Global and Settings: an
 * unread counter, the badge on the first bottom-bar tab, and the notification page and ids. Each
 * resume checks the minimum version again, and replaces the root page only while it is still
 * AppUpdatePage.
 */
using BrabeBex.Helpers;
using BrabeBex.Presentation;
using Xamarin.Forms;
using System;
using Plugin.LatestVersion;
using System.Threading.Tasks;
using Serilog;
using Microsoft.Extensions.DependencyInjection;
using BottomBar.XamarinForms;
using Framework.Logging.Contracts;
using Syncfusion.Licensing;

namespace BrabeBex
{
    public partial class App : Application
    {
        private bool _isLatestVersion = true;

        public App()
        {
            AppContainer.Init();
            IAppLogger appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
            appLogger.SetAppCenterUserDetails();

            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            InitializeComponent();
            // Cleared at startup. HandleNotificationOpened sets it to true when a message
            // notification is opened, and clears it again only after it has routed to the message
            // page.
            Settings.IsNotificationReceived = false;
            Global.appVersion = CrossLatestVersion.Current.InstalledVersionNumber;

            // Only Android overrides these two shared resource values. Other platforms keep
            // whatever the application resources define.
            if(Device.RuntimePlatform == "Android")
            {
                Application.Current.Resources["TitleRowHeight"] = 60;
                Application.Current.Resources["Radius"] = 30;
            }

            // Starts on the version-check page. That page or CheckMinimumAppVersion later swaps in
            // the PIN flow.
            MainPage = new AppUpdatePage();
        }

        public async Task HandleNotificationReceived()
        {
            // Counts only while the bottom bar exists with exactly five tabs. Tab 0 carries the
            // badge, so a counter of 2 becomes 3 and the badge shows 3.
            if (Settings.NotificationPage == "MESSAGES" && Global.bottomBarPage != null && Global.bottomBarPage.Children.Count == 5)
            {
                ++Global.numberOfUnreadMessages;
                Global.bottomBarPage.Children[0].SetBadgeCount(Global.numberOfUnreadMessages);
                await MainPage.DisplayAlert("", "You have a new message", Constant.OK_Message);
            }
        }

        public async Task HandleNotificationOpened()
        {
            if (Settings.NotificationPage == "MESSAGES")
            {
                Settings.IsNotificationReceived = true;
                // If the tab page is not built yet, the flag stays true and nothing else happens
                // here.
                if (Global.bottomBarPage == null)
                {
                    return;
                }
                DashboardMasterDetailPage dashboardMasterDetailPage = Global.bottomBarPage.Children[0] as DashboardMasterDetailPage;
                // Routing happens only while the dashboard's static shouldDisplayPage is false.
                if (Global.bottomBarPage != null 
                    && dashboardMasterDetailPage != null 
                    && !DashboardMasterDetailPage.shouldDisplayPage)
                {
                    ++Global.numberOfUnreadMessages;
                    Global.bottomBarPage.Children[0].SetBadgeCount(Global.numberOfUnreadMessages);
                    // page11's right-hand text mirrors the same counter when that item exists.
                    if (dashboardMasterDetailPage.page11 != null)
                    {
                        dashboardMasterDetailPage.page11.RightText = Global.numberOfUnreadMessages.ToString();
                    }
                    // The stored school, record and page values are handed on before the message
                    // page opens.
                    await Global.NotificationReceivedOnClickEvent(Settings.NotificationSchoolId, Settings.NotificationRecordId, Settings.NotificationPage);
                    dashboardMasterDetailPage.OpenMessagePage();
                    Settings.IsNotificationReceived = false;
                }
            }
        }

        public void HideKeyBoardAndroid()
        {
            // Any exception, or a missing IHideKeyBoard service, is swallowed, so resume continues
            // either way.
            try
            {
                IHideKeyBoard hideKeyBoard = DependencyService.Get<IHideKeyBoard>();
                hideKeyBoard?.DismissKeyboard();
            }
            catch (Exception)
            {
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            IAppLogger appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
            appLogger.TrackEvent(Constant.AppOnStartEvent, null);
        }

        /// <summary>
        /// Because this is async void, nothing awaits the version check. CheckMinimumAppVersion
        /// therefore catches its own exceptions.
        /// </summary>
        protected async override void OnResume()
        {
            base.OnResume();
            IAppLogger appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
            appLogger.TrackEvent(Constant.AppOnResumeEvent, null);
            if (Device.RuntimePlatform == "Android")
            {
                HideKeyBoardAndroid();
            }

            await CheckMinimumAppVersion();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            IAppLogger appLogger = AppContainer.ServiceProvider.GetRequiredService<IAppLogger>();
            appLogger.TrackEvent(Constant.AppOnSleepEvent, null);
        }


        /// <summary>
        /// When the version is too old, it alerts, opens the store and leaves MainPage as it is.
        /// When the version is acceptable, it replaces MainPage only if it is still AppUpdatePage,
        /// so a session already past the PIN page is not reset. Failures are only logged.
        /// </summary>
        private async Task CheckMinimumAppVersion()
        {
            try
            {
                var isMinimumVersionOk = await Global.CheckParentAppMinimumVersion();
                if (!isMinimumVersionOk)
                {
                    await Application.Current.MainPage.DisplayAlert("", Constant.MINIMUM_APP_VERSION_MESSAGE, Constant.OK_Message);
                    await CrossLatestVersion.Current.OpenAppInStore();
                    return;
                }
                if (MainPage is AppUpdatePage)
                {
                    MainPage = new NavigationPage(new FirstPinPage());
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "Application OnResume - Check minimum app version failed!");
            }
        }
    }
}
