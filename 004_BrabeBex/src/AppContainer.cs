using System;
using BrabeBex.Helpers;
using Framework.Business.Parent.Contracts.Environment;
using Framework.Business.Parent.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace BrabeBex
{
    /// <summary>
    /// The app's service container: the framework's parent services, and the app's fixed hosts
    /// pointed at the server that BRABEBEX_SERVER names (the same setting the framework reads).
    /// </summary>
    public static class AppContainer
    {
        public static IServiceProvider ServiceProvider { get; private set; }

        public static void Init()
        {
            var server = Environment.GetEnvironmentVariable("BRABEBEX_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                Constant.MIS_BASE_URL = server + "/nucleus/api";
                Constant.MCAS_BASE_URL = server;
                Constant.FORGOT_PASSWORD_LINK = server + "/MCAS/MCSForgottenLogin";
                Constant.TERMS_AND_CONDITION = Constant.PRIVACY_POLICY = server + "/proxy/config/";
            }

            ServiceProvider = new ServiceCollection().AddParentBusinessServices().BuildServiceProvider();

            // The data-access classes read the selected contact, school and pupil from Settings.
            var appEnvironment = ServiceProvider.GetRequiredService<IAppEnvironment>();
            appEnvironment.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IAppEnvironment.SelectedSchoolDetailsJObject) && appEnvironment.SelectedStudentDetailsJObject != null)
                {
                    Settings.SetSelection(appEnvironment);
                }
            };
        }
    }
}
