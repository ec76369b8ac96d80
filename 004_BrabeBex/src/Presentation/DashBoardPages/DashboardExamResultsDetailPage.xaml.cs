/*
 * Shows the details of one exam result and picks which detail rows appear based on the school's
 * configuration. Each time the page appears, OnAppearing builds a token for the result's school
 * from the parent token and the school's base address. It then fetches that school's configuration
 * JSON and wraps it in a ConfigurationModel. If any step throws, it logs the error and uses the
 * app-wide Global.ConfigurationData instead. Start runs in either case, filling the labels from
 * the result and showing only the rows whose configuration flags are set.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms.Xaml;
using BrabeBex.Models;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class DashboardExamResultsDetailPage : Xamarin.Forms.ContentPage
    {
        ConfigurationModel _configurationData;
        /// <summary>
        /// Holds the result being shown. The parameterless constructor leaves it as a new
        /// ExamResultModel, so the labels get that model's default values.
        /// </summary>
        ExamResultModel modal = new ExamResultModel();
        public static bool shouldDisplayPage = true;
        public DashboardExamResultsDetailPage()
        {
            InitializeComponent();
            shouldDisplayPage = true;
        }

        public DashboardExamResultsDetailPage(ExamResultModel data)
        {
            InitializeComponent();
            shouldDisplayPage = true;
            // The passed model replaces the default one. OnAppearing reads its SchoolID, and Start
            // reads its display fields.
            modal = data;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            if (shouldDisplayPage)
            {
                shouldDisplayPage = false;
            }
            try
            {
                var baseAddressStore = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Contracts.Environment.IBaseAddressStore>();
                var studentDetailBaseAddress = await baseAddressStore.GetBaseAddressAsync(modal.SchoolID, Framework.WebServices.Enums.UserType.Parent, false);

                var accountSore = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Parent.Contracts.Environment.IAccountStore>();
                var serviceTokenProvider = AppContainer.ServiceProvider.GetRequiredService<Framework.Business.Parent.Contracts.Environment.IServiceTokenProvider>();
                var serviceTokenParent = await serviceTokenProvider.GetTokenAsync(false);

                // The parent token can hold linked accounts at several schools, and the one whose
                // SchoolID matches the result supplies the ContactID. First throws when no account
                // matches, and Int32.Parse throws when the ContactID is not numeric. Both cases
                // land in the catch block and fall back to the global configuration.
                var contact = serviceTokenParent.AuthenticationToken.LinkedAccounts.First(a => a.SchoolID.Equals(modal.SchoolID)).ContactID;
                // The token is built for this one school, so the configuration request goes to the
                // result's school at the base address fetched above.
                var schoolToken = new Framework.WebServices.Models.Authentication.ServiceToken(serviceTokenParent, modal.SchoolID, studentDetailBaseAddress, Int32.Parse(contact));

                var configurationWebservice = AppContainer.ServiceProvider.GetRequiredService<Framework.WebServices.Contracts.WebServices.MCAS.IConfigurationWebServices>();
                var configurationJsonValue = await configurationWebservice.GetSchoolConfigurationsStringAsync(schoolToken);
                var res = Newtonsoft.Json.Linq.JObject.Parse(configurationJsonValue);
                _configurationData = new ConfigurationModel(res);


                Xamarin.Forms.DependencyService.Get<IProgressInterface>().Hide();
            }
            catch (Exception ex)
            {
                // The fallback gives Start a configuration to read after a network, lookup or
                // parse failure.
                _configurationData = Global.ConfigurationData;
                Serilog.Log.Logger.Error(ex, "");
                Xamarin.Forms.DependencyService.Get<IProgressInterface>().Hide();

            }
            finally
            {
                // Start runs after _configurationData has been set by either path, because it
                // reads its flags.
                Start();
            }
        }

        /// <summary>
        /// Returning false leaves back navigation to the default handling.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        public void Start()
        {
            // Every row is hidden first. On a later appearance, this stops rows shown under an
            // earlier configuration from staying visible when their flag is now off.
            gridCourseDetail.IsVisible = false;
            gridForecastDetail.IsVisible = false;
            gridResult1.IsVisible = false;
            gridResult2.IsVisible = false;
            gridMarkOrGrade.IsVisible = false;
            gridBoard.IsVisible = false;
            lblExamNameDef.Text = modal.Exam;
            lblCourseDetailDef.Text = modal.CourseworkGrade;
            lblForecastDetailDef.Text = modal.ForecastGrade;
            lblResult1Def.Text = modal.Result1;
            lblResult2Def.Text = modal.Result2;
            lblMarkOrGradeDef.Text = modal.MarkGrade;
            lblBoardDef.Text = modal.Board;

            // Each flag can only turn a row on. The exam name label is filled without any flag
            // check.
            if (_configurationData.IsExamResultsCourseEnabled)
            {
                gridCourseDetail.IsVisible = true;
            }
            if (_configurationData.IsExamResultsForecastEnabled)
            {
                gridForecastDetail.IsVisible = true;
            }
            if (_configurationData.IsExamResultsResult1Enabled)
            {
                gridResult1.IsVisible = true;
            }
            if (_configurationData.IsExamResultsForecastEnabled)
            {
                gridForecastDetail.IsVisible = true;
            }
            if (_configurationData.IsExamResultsResult1Enabled)
            {
                gridResult1.IsVisible = true;
            }
            if (_configurationData.IsExamResultResult2Enabled)
            {
                gridResult2.IsVisible = true;
            }
            if (_configurationData.IsExamResultsMarkGradeEnabled)
            {
                gridMarkOrGrade.IsVisible = true;
            }
            if (_configurationData.IsExamResultsBoardEnabled)
            {
                gridBoard.IsVisible = true;
            }
        }

    }
}
