/*
 * Sends a JSON body as a POST to the account-settings save endpoint of the selected school and
 * returns the integer the server replies with. The base URL is looked up from the school ID, which
 * is deserialized from the JSON in Settings. A bearer token and contact ID go in the headers, plus
 * proxy headers for private schools. ChangePassword and ChangeEmailAddress both go through this
 * same post.
 */
using Newtonsoft.Json;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using System;
using System.Net;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class AccountSettingsDataAccess
    {
        public async System.Threading.Tasks.Task<int> PostRequestWithRawBodyParameters(object ob)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            String endPoint = Constant.SAVE_USER_ACCOUNT_SETTINGS;
            string token;
            // The school lookup, base URL and token are fetched before the try block, so failures
            // there reach the caller rather than returning 100.
            String baseurl = await Constant.GetBaseUrl(schoolData.SchoolID);

            RestClient client = new RestClient(baseurl);
            // The callback form of ExecuteAsync is turned into an awaitable task here. The
            // callback sets the result even on a transport error, so the await below does not
            // hang.
            var taskCompletion = new TaskCompletionSource<IRestResponse>();
            token = await DataAccess.GetToken(false);
            try
            {
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;
                request.AddBody(ob);

                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "PostRequestWithRawBodyParameters failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletion.SetResult(restResponse);
                });
                IRestResponse response = await taskCompletion.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The body must be a plain integer. Non-numeric or empty content makes int.Parse
                // throw, and the catch then returns 100.
                int NumVal = int.Parse(response.Content);
                return NumVal;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "PostRequestWithRawBodyParameters failed!");
                return 100;
            }
        }

        public async System.Threading.Tasks.Task<int> ChangePassword(object ob)
        {
            int Result = await PostRequestWithRawBodyParameters(ob);
            return Result;
        }

        public async System.Threading.Tasks.Task<int> ChangeEmailAddress(object ob)
        {
            int Result = await PostRequestWithRawBodyParameters(ob);
            return Result;
        }
    }
}
