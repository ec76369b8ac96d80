/*
 * Fetches the menu pages enabled for the selected school and keeps only the entries whose model
 * reports itself valid. It builds the request the same way as the announcement calls: base URL
 * from Constant.GetBaseUrl, bearer token and ContactID headers, and proxy headers when
 * Settings.IsPrivateSchool is set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;

namespace BrabeBex.DataAccess
{
    public class CheckMenuItemsEnabledDataAccess
    {
        public async Task<List<CheckMenuItemsEnabledModel>> FetchMenuItemsForSchoolAsync(string token)
        {
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

            // The selected school is deserialized outside the try block, so a missing or malformed
            // setting throws to the caller.
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

            var CheckMenuItemsEnabledModelList = new List<CheckMenuItemsEnabledModel>();

            try
            {
                string baseURL = await Constant.GetBaseUrl(schoolInfo.SchoolID);
                RestClient restClient = new RestClient(baseURL);

                RestRequest mRestRequest = new RestRequest(Constant.MCAS_PAGES, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer  " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                restClient.ExecuteAsync(mRestRequest, restResponse => {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "FetchMenuItemsForSchoolAsync failed!");
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);

                // The whole body must be a top-level JSON array; a JSON object or an empty body
                // makes this cast or the loop throw, and the catch then handles it.
                JArray apiResponse = (JArray)JsonConvert.DeserializeObject(response.Content);
                foreach (var jToken in apiResponse)
                {
                    CheckMenuItemsEnabledModel model = new CheckMenuItemsEnabledModel(jToken);

                    if (model.IsValid())
                    {
                        CheckMenuItemsEnabledModelList.Add(model);
                    }
                }

                return CheckMenuItemsEnabledModelList;
            }
            catch (Exception exception)
            {
                // The exception is only printed to the console, and the list is returned as it was
                // filled so far, which may be empty or partial.
                Console.WriteLine(exception);
                return CheckMenuItemsEnabledModelList;
            }
        }
    }
}
