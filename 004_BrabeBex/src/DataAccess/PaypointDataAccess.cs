/*
 * Fetches the signed-in user's paypoint balance as the raw response text from an authenticated GET
 * to the selected school's base URL. Nothing is parsed here: the caller receives whatever body the
 * server sent, or an empty string.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class PaypointDataAccess
    {
        public PaypointDataAccess() { }

        public async Task<string> GetUserPaypointBalance()
        {
            string token = await DataAccess.GetToken();

            // A null token skips the request and returns an empty string, the same value returned
            // when the request throws, so "" covers both cases.
            if (token != null)
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                // Resolving the school and the base URL sits outside the try block, so failures
                // there propagate to the caller.
                string baseUrl =await Constant.GetBaseUrl(schoolInfo.SchoolID);
                var client = new RestClient(baseUrl);
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

                try
                {
                    var endpoint = Constant.GET_PAYPOINT_BALANCE;
                    var request = new RestRequest(endpoint, Method.GET);

                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", "Bearer  " + token);
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }

                    // Unlike the other request helpers, this callback only logs and does not hide
                    // a progress indicator. It sets the result on every path so the await resumes.
                    client.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Serilog.Log.Logger.Error(restResponse.ErrorException, "GetUserPaypointBalance");
                        }
                        taskCompletionSource.SetResult(restResponse);
                    });

                    IRestResponse response = await taskCompletionSource.Task;
                    LogHelper.LogWebServiceResponse(response, false);
                    // A transport error still returns here, handing back the Content of the failed
                    // response.
                    return response.Content;
                }
                catch (Exception ex)
                {
                    Serilog.Log.Logger.Error(ex, "GetUserPaypointBalance");
                    return "";

                }
            }
            else
            {
                return "";
            }

        }
    }
}
