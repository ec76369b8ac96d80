// System Imports
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

// Project Imports
using BrabeBex.Models;

using RestSharp;


using BrabeBex.Helpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    /// <summary>
    /// Wraps the two web-service calls of a school login: posting form parameters to a token
    /// endpoint, then fetching the school's details with the returned token. The details call needs
    /// that token, so callers run the token call first. Each call resolves the server base URL from
    /// the school id and sends its request with RestSharp's callback-style ExecuteAsync. A
    /// TaskCompletionSource turns that callback into an awaitable result, and the response is
    /// logged before it is read. On failure paths the shared progress overlay is hidden, and
    /// failures come back as values rather than thrown exceptions.
    /// </summary>
    public class SchoolLoginDataAccess
    {
        /// <summary>
        /// Get token from web service via token endpoint.
        /// </summary>
        /// <param name="paramDict">Parameter dictionary</param>
        /// <param name="endPoint">Token endpoint</param>
        /// <returns>Token from web service</returns>
        public static async Task<Tuple<int, string>> GetTokenDataAccess(Dictionary<string, string> paramDict, string endPoint, string schoolID)
        {
            var serverUrl = await Constant.GetBaseUrl(schoolID);
            // No base URL for this school id means no request is sent; the tuple then carries code
            // 0 and the wrong-details message.
            if (string.IsNullOrEmpty(serverUrl))
            {
                return new Tuple<int, string>(0, Constant.WRONG_DETAIL_MESSAGE_ADD_ACCOUNT);
            }

            var client = new RestClient(serverUrl);

            // The callback below completes this source, so the method can await a callback-based
            // API.
            var wait = new TaskCompletionSource<IRestResponse>();

            try
            {
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-type", "application/x-www-form-urlencoded");
                // Each dictionary entry becomes a separate parameter of the form-encoded POST
                // body.
                foreach (KeyValuePair<string, string> pair in paramDict)
                {
                    request.AddParameter(pair.Key, pair.Value);
                }

                client.ExecuteAsync(request, restResponse => {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetTokenDataAccess failed!");

                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    // Set on every callback path, including errors; without it the await below
                    // would never finish.
                    wait.SetResult(restResponse);
                });

                var response = await wait.Task;

                LogHelper.LogWebServiceResponse(response);

                System.Net.HttpStatusCode codes = response.StatusCode;
                // The raw HTTP status becomes the tuple's first item, so callers can branch on it,
                // e.g. 200, 400 or 902.
                int statusCode = (int)codes;
                string token = "";
                if (statusCode == 200)
                {
                    // A 200 body such as {"access_token":"abc"} yields the tuple (200, "abc"); a
                    // missing key gives a null token.
                    var obj = JObject.Parse(response.Content);
                    token = (string)obj.GetValue("access_token");
                }
                else if (statusCode == 902 || statusCode == 400)
                {
                    // Status 902 or 400 is reported as bad credentials, e.g. (400,
                    // WRONG_USER_NAME_OR_PASSWORD).
                    DependencyService.Get<IProgressInterface>().Hide();
                    token = Constant.WRONG_USER_NAME_OR_PASSWORD;
                }
                else
                {
                    // Any other status keeps its code but carries the generic error message.
                    DependencyService.Get<IProgressInterface>().Hide();
                    token = Constant.SOMETHING_WENT_WRONG;
                }

                return new Tuple<int, string>(statusCode, token);
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetTokenDataAccess failed!");
                // Thrown errors, including a body that is not valid JSON, collapse to code 0, the
                // same code used when no base URL was found.
                return new Tuple<int, string>(0, Constant.SOMETHING_WENT_WRONG);
            }
        }

        public static async Task<SchoolInfoModel> GetSchoolDetailByToken(string endPoint, string token, string schoolId, string userName, string password)
        {
            var serverUrl = await Constant.GetBaseUrl(schoolId);
            var client = new RestClient(serverUrl);

            var wait = new TaskCompletionSource<IRestResponse>();
            try
            {
                var request = new RestRequest(endPoint, Method.GET);
                request.AddHeader("Content-type", "application/json");
                // Sends the token obtained from GetTokenDataAccess, plus the stored user id as
                // ContactID.
                request.AddHeader("Authorization", "Bearer " + " " + token);
                request.AddHeader("ContactID", Helpers.Settings.userID);

                // Only for private schools are the proxy type and school id also sent as headers.
                if (Helpers.Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolId);
                }

                client.ExecuteAsync(request, restResponse => {
                    if (restResponse.ErrorException != null)
                    {
                        // The progress overlay is hidden here because the caller is not told
                        // directly that the transport failed.
                        DependencyService.Get<IProgressInterface>().Hide();

                        var param = new Dictionary<string, string>();
                        param.Add("Endpoint", "GetSchoolDetailByToken");
                        param.Add("SchoolID", schoolId);
                        param.Add("Username", userName);
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetSchoolDetailByToken failed - {@LoginDetails}", param);
                    }
                    wait.SetResult(restResponse);
                });

                var response = await wait.Task;

                LogHelper.LogWebServiceResponse(response);

                // A non-JSON body makes Parse throw, which routes to the catch block below.
                var schoolInfo = JObject.Parse(response.Content);

                // The success test is the presence of SchoolName in the JSON, whatever the HTTP
                // status was.
                var schoolNode = schoolInfo.GetValue("SchoolName");
                if (schoolNode != null)
                {
                    SchoolInfoModel info = new SchoolInfoModel(schoolInfo, schoolId, userName, password);
                    // An empty ExceptionMsg marks success; both failure paths set it to a message
                    // instead.
                    info.ExceptionMsg = string.Empty;
                    return info;
                }
                else
                {
                    Exception e = new Exception("Something went wrong!");
                    var param = new Dictionary<string, string>();
                    param.Add("Endpoint", "GetSchoolDetailByToken");
                    param.Add("SchoolID", schoolId);
                    param.Add("Username", userName);
                    Serilog.Log.Logger.Error(e, "GetSchoolDetailByToken failed - {@LoginDetails}", param);
                    // Failure still returns a default-constructed model rather than null, so
                    // callers must check ExceptionMsg.
                    SchoolInfoModel info = new SchoolInfoModel();
                    info.ExceptionMsg = "Something went wrong.";
                    return info;
                }
            }
            catch (Exception ex)
            {
                var param = new Dictionary<string, string>();
                param.Add("Endpoint", "GetSchoolDetailByToken");
                param.Add("SchoolID", schoolId);
                param.Add("Username", userName);
                Serilog.Log.Logger.Error(ex, "GetSchoolDetailByToken failed - {@LoginDetails}", param);
                // Same fallback as the missing-SchoolName case, so callers see one failure shape.
                SchoolInfoModel info = new SchoolInfoModel();
                info.ExceptionMsg = "Something went wrong.";
                return info;
            }
        }


    }
}
