/*
 * Loads a school's configuration flags and a student's active option setups from a REST API. The
 * base URL and the private-school headers both come from the school details stored in Settings.
 * Each method builds an authenticated GET request, turns RestSharp's callback-based ExecuteAsync
 * into an awaitable result through a TaskCompletionSource, and logs the response before using it.
 * The configuration result is stored globally and in Settings, while the options result is
 * returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using BrabeBex.Helpers;
using BrabeBex.Models;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace BrabeBex.DataAccess

{
    public class ConfigurationDataAccess
    {
        /// <summary>
        /// Returns 0 when the API replies with the authorization-denied message, 1 after the
        /// configuration is parsed and stored, and 2 if anything inside the try block throws.
        /// Reading the school details and the base URL happens before the try, so failures there
        /// reach the caller instead.
        /// </summary>
        public async Task<int> CheckWhichOptionsAreEnabled()
        {
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string _baseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var client = new RestClient(_baseUrl);
            // The callback completes this source, and the await below resumes with that response.
            // SetResult runs after error logging, so a transport failure still completes the task
            // and moves on to parsing.
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                var authorizationToken = token;
                var request = new RestRequest("/api/v1/mcas/configurations/", Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer" + "  " + authorizationToken);
                request.AddHeader("ContactID", Settings.userID);
                // Private schools are reached through a proxy, which needs the proxy type and the
                // school ID as extra headers.
                if(Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        const string message = "CheckWhichOptionsAreEnabled";
                        Log.Logger.Error(restResponse.ErrorException, message);
                    }
                    taskCompletionSource.SetResult(restResponse);

                });
                var data = await taskCompletionSource.Task;

                IRestResponse response = data;
                LogHelper.LogWebServiceResponse(response, false);
                // An empty or non-object body makes Parse throw, which the catch turns into the
                // return value 2.
                JObject jO = JObject.Parse(response.Content);
                string str = (string)jO.GetValue("Message");
                if (!string.IsNullOrEmpty(str))
                {
                    // Only this exact text yields 0. Any other non-empty Message falls through and
                    // is parsed as configuration.
                    if (str == "Authorization has been denied for this request.")
                    {
                        return 0;
                    }
                }

                ConfigurationModel legacyGradesDataModel = new ConfigurationModel(jO);
                // The configuration is kept in memory for the running app and persisted as JSON in
                // Settings.
                Global.ConfigurationData = legacyGradesDataModel;
                Settings.SaveOptionStrings = JsonConvert.SerializeObject(legacyGradesDataModel);
                return 1;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "CheckWhichOptionsAreEnabled failed!");
                return 2;
            }
        }
        /// <summary>
        /// Returns null when any exception occurs in the request or in deserialization, so callers
        /// must handle null separately from an empty list.
        /// </summary>
        public async Task<IEnumerable<OptionDTO>> GetOptionsAsync(string studentId)
        {
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string _baseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var client = new RestClient(_baseUrl);
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                var authorizationToken = token;
                var request = new RestRequest("/api/v1/options/activesetupsmcas/" + studentId, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer" + "  " + authorizationToken);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {

                        const string message = "CheckWhichOptionsAreEnabled";
                        Log.Logger.Error(restResponse.ErrorException, message);
                    }
                    taskCompletionSource.SetResult(restResponse);

                });
                var data = await taskCompletionSource.Task;

                IRestResponse response = data;
                LogHelper.LogWebServiceResponse(response, false);
                return JsonConvert.DeserializeObject<IEnumerable<OptionDTO>>(response.Content);
            }

            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetOptionsAsync failed!");
                return null;
            }
        }
    }

    /// <summary>
    /// One option setup from the activesetupsmcas response, filled by Newtonsoft from the JSON keys
    /// with matching names.
    /// </summary>
    public class OptionDTO
    {
        public int SetupID { get; set; }    
        public int FormID { get; set; }
        public string Name { get; set; }
        public string TimeFrame { get; set; }
        public string Status { get; set; }
        public string MCASViewOnly { get; set; }
        public string Link { get; set; }
    }
}
