/*
 * Holds the shared RestSharp helpers that the data-access classes use to call the school web
 * service. Each helper deserialises the selected school from Settings and resolves that school's
 * base URL through Constant.GetBaseUrl. It then builds a request with a JSON content type, a
 * bearer token and the ContactID header, and adds ProxyType and SchoolID headers when Settings
 * marks the school as private. The callback-based ExecuteAsync is bridged to an awaitable task,
 * and the response is logged through LogHelper. Failures come back as null or false rather than as
 * exceptions. GET helpers take the token from the caller, while the POST helpers fetch it
 * themselves through GetToken.
 */
using System;
using System.Threading.Tasks;
using Framework.WebServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xamarin.Essentials;
using Syncfusion.Licensing;
using BrabeBex.Helpers;
using RestSharp.Extensions;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Framework.Business.Parent;
using Framework.WebServices.Models.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms.Xaml;
using Framework.Business.Parent.Contracts.Environment;

namespace BrabeBex.DataAccess
{
    public static class DataAccess
    {
        #region Methods
        /// <summary>
        /// When the device is offline, the shared progress indicator is hidden before returning
        /// false, so a spinner shown by the caller does not stay on screen.
        /// </summary>
        public static bool CheckConnection()
        {
            if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected == false)
            {
                DependencyService.Get<IProgressInterface>().Hide();
                return false;
            }
            else
            {
                return true;
            }

        }
        #endregion

        #region Post Requests

        /// <summary>
        /// Unlike the other GET helpers, the school ID is passed in rather than read from Settings.
        /// It selects both the base URL and, for private schools, the SchoolID header. The method
        /// returns the parsed object, or null on error.
        /// </summary>
        public async static Task<JObject> NewStudentInformation(string endPoint, string token, string schoolID)
        {
            string baseURl = await Constant.GetBaseUrl(schoolID);

            var client = new RestClient(baseURl);

            TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();
            try
            {
                var request = new RestRequest(endPoint, Method.GET);
                request.AddHeader("Content-type", "application/json");
                // The token is concatenated directly, so a null token from GetToken leaves only
                // the "Bearer" prefix in the header.
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolID);
                }


                // SetResult is called exactly once from the callback, which completes the awaited
                // task whether or not the transport failed. A failed call usually leaves Content
                // empty, so the parse below throws and the catch returns null.
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                        Log.Logger.Error(restResponse.ErrorException, "NewStudentInformation failed!");
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

                // A body that is not a JSON object makes Parse throw, which ends in the catch. A
                // valid object with a top-level "error" property yields null instead of the
                // object.
                JObject o = JObject.Parse(response.Content);

                JToken errorToken = o.GetValue("error");
                if (errorToken == null)
                {
                    return o;
                }

                return null;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "NewStudentInformation failed!");
                return null;
            }

        }

        /// <summary>
        /// Get Request With No Parameter
        /// </summary>
        /// <returns>The request having JSO n content type with no parameter.</returns>
        /// <param name="endPoint">End point.</param>
        /// <param name="token">Token.</param>
        public async static Task<JObject> GetRequestHavingJSONContentTypeWithNoParameter(string endPoint, string token, string tempSchoolID = "")
        {
            // An empty tempSchoolID, the default, means the school saved in Settings is used. A
            // non-empty value overrides both the base URL and the private-school SchoolID header
            // for this call only.
            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var id = !string.IsNullOrEmpty(tempSchoolID) ? tempSchoolID : schoolInfo.SchoolID;

                string baseURl = await Constant.GetBaseUrl(id);

                var client = new RestClient(baseURl);
                TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

                var request = new RestRequest(endPoint, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    // The SchoolID header always matches the school whose base URL was chosen
                    // above.
                    if (!string.IsNullOrEmpty(tempSchoolID))
                    {
                        request.AddHeader("SchoolID", tempSchoolID);
                    }
                    else
                    {
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                }


                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                        Log.Logger.Error(restResponse.ErrorException, "GetRequestHavingJSONContentTypeWithNoParameter");
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

                // The method returns null in three cases: a top-level "error" property, a body
                // that is not a JSON object, or any exception. Callers cannot tell these cases
                // apart.
                JObject o = JObject.Parse(response.Content);
                JToken errorToken = o.GetValue("error");
                if (errorToken == null)
                {
                    return o;
                }

                return null;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "GetRequestHavingJSONContentTypeWithNoParameter");
                return null;
            }

        }

        /// <summary>
        /// Builds the same request as GetRequestHavingJSONContentTypeWithNoParameter but returns
        /// the body text without parsing it. An error payload therefore comes back as text rather
        /// than as null.
        /// </summary>
        public async static Task<string> GetRequestHavingJSONContentTypeWithNoParameterReturnsString(string endPoint, string token, string tempSchoolID = "")
        {
            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
				var id = !string.IsNullOrEmpty(tempSchoolID) ? tempSchoolID : schoolInfo.SchoolID;

                string baseURl = await Constant.GetBaseUrl(id);

				var client = new RestClient(baseURl);
				TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

				var request = new RestRequest(endPoint, Method.GET);
				request.AddHeader("Content-type", "application/json");
				request.AddHeader("Authorization", "Bearer  " + token);
				request.AddHeader("ContactID", Settings.userID);
				if (Settings.IsPrivateSchool)
				{
					request.AddHeader("ProxyType", "mcas");
					if (!string.IsNullOrEmpty(tempSchoolID))
					{
						request.AddHeader("SchoolID", tempSchoolID);
					}
					else
					{
						request.AddHeader("SchoolID", schoolInfo.SchoolID);
					}
				}


				client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                        Log.Logger.Error(restResponse.ErrorException, "GetRequestHavingJSONContentTypeWithNoParameterReturnsString failed!");
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

                // The content is returned whatever the HTTP status; null is returned only when an
                // exception is thrown before this point.
                return response.Content;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "GetRequestHavingJSONContentTypeWithNoParameterReturnsString failed!");
                return null;
            }

        }

        /// <summary>
        /// Get Request With No Parameter
        /// </summary>
        /// <returns>The request having JSO n content type with no parameter.</returns>
        /// <param name="endPoint">End point.</param>
        public async static Task<JArray> GetRequestHavingJSONContentTypeWithNoParameterForSecurityQuestion(string endPoint, string token)
        {
            // Always uses the school saved in Settings. The endpoint is expected to return a JSON
            // array rather than an object.
            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                string baseURl = await Constant.GetBaseUrl(schoolInfo.SchoolID);

                var client = new RestClient(baseURl);
                TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

                var request = new RestRequest(endPoint, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }


                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                        Log.Logger.Error(restResponse.ErrorException, "GetRequestHavingJSONContentTypeWithNoParameterForSecurityQuestion failed!");
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

                // The first element is parsed only as a check: an empty array, or a first element
                // that is not an object, throws here, so the method returns null instead of the
                // array.
                JArray o = JArray.Parse(response.Content);
                JObject OS = JObject.Parse(o[0].ToString());
                return o;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "GetRequestHavingJSONContentTypeWithNoParameterForSecurityQuestion failed!");
                return null;
            }

        }

        /// <summary>
        /// Gets the service authentication token.
        /// </summary>
        /// <returns>The authentication token.</returns>
        /// <param name="shouldRefreshToken">Whether the token should be refreshed.</param>
        public async static Task<string> GetToken(bool shouldRefreshToken = false)
        {
            // The token comes from the service token provider of the IAppEnvironment registered in
            // AppContainer. Passing true asks that provider to refresh the token.
            try
            {
                var appEnvironment = AppContainer.ServiceProvider.GetRequiredService<IAppEnvironment>();

                ServiceToken serviceToken = await appEnvironment.ServiceTokenProvider.GetTokenAsync(shouldRefreshToken);


                // Any exception, including a missing registration or a null token object, is
                // logged and turns into a null token.
                return serviceToken.AuthenticationToken.Token;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "GetToken() failed!");
                return null;
            }

        }

        #endregion Post Requests



        /// <summary>
        /// Post Request to web post service
        /// </summary>
        /// <returns>The request web service.</returns>
        /// <param name="endPoint">End point.</param>
        public async static Task<bool> postRequestWebService_rawContentType(string endPoint, ComposeMessageModel ob)
        {
            // Fetches its own token, sends the model as a JSON body in a POST, and reports success
            // from the HTTP outcome.
            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                string baseURl = await Constant.GetBaseUrl(schoolInfo.SchoolID);

                var client = new RestClient(baseURl);
                TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

                string token = await DataAccess.GetToken();

                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                // The JSON request format must be set before AddBody, because it decides how the
                // model is serialised.
                request.RequestFormat = DataFormat.Json;
                request.AddBody(ob);


                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                        Log.Logger.Error(restResponse.ErrorException, "postRequestWebService_rawContentType");
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

                // IsSuccessful reflects both a completed transport and a success status code, so a
                // server rejection returns false.
                return response.IsSuccessful;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "postRequestWebService_rawContentType");
                return false;
            }

        }

        /// <summary>
        /// Sends the delete model as a JSON POST, with the same headers and token handling as
        /// postRequestWebService_rawContentType.
        /// </summary>
        public async static Task<bool> DeleteMessageWebService(string endPoint, DeleteMessageModel ob)
        {
            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                string baseURl = await Constant.GetBaseUrl(schoolInfo.SchoolID);

                var client = new RestClient(baseURl);
                TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

                string token = await DataAccess.GetToken();

                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;
                request.AddBody(ob);


                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                        Log.Logger.Error(restResponse.ErrorException, "DeleteMessageWebService failed!");
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

                // Any response that arrives returns true, whatever its status code; false is
                // returned only when an exception is thrown.
                return true;
            }
            catch (Exception e1)
            {
                Log.Logger.Error(e1, "DeleteMessageWebService failed!");
                return false;
            }

        }


    }
}
