/*
 * Drives the server side of a card payment order for the signed-in user at the selected school.
 * Each of the four methods first fetches a token and resolves the school's base URL from
 * Settings.SelectedSchoolDetails. It then POSTs with the same bearer, contact and optional
 * private-school headers, and awaits the callback-based ExecuteAsync through a
 * TaskCompletionSource. Three methods deserialize the body into an MCSOrderTransactionResponse and
 * one into a list of ints. Nothing in this class enforces an order between the calls. Any
 * exception, including a failed deserialization, is logged and turns into null.
 */
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Service;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Log = Serilog.Log;

namespace BrabeBex.DataAccess
{
    public class PaymentDataAccess
    {
        public PaymentDataAccess()
        { }

        /// <summary>
        /// The order code and the return value travel in the URL path, so no body is added to this
        /// request.
        /// </summary>
        public async Task<MCSOrderTransactionResponse> EndOrderProcessAsync(string orderCode, string worldPayReturn)
        {
            try
            {
                string token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(BrabeBex.Helpers.Settings.SelectedSchoolDetails);
                string baseUrl =await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                // Adding a char to a string concatenates, so prefix "P", code "A1" and return "7"
                // give "P/A1/7".
                var endpoint = Constant.END_ORDER_PROCESS + '/' + orderCode + '/' + worldPayReturn;
                var request = new RestRequest(endpoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", BrabeBex.Helpers.Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;

                // The callback sets the result on every path so the await below resumes. On a
                // transport error it first logs the exception and hides the progress indicator
                // obtained through DependencyService.
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "EndOrderProcessAsync failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, true);
                // A failed request still reaches this line. An empty body deserializes to null,
                // and a null or non-JSON body throws into the catch, so in both cases the caller
                // gets null.
                MCSOrderTransactionResponse result = Newtonsoft.Json.JsonConvert.DeserializeObject<MCSOrderTransactionResponse>(response.Content);
                // The {@...} token makes Serilog log the result's properties as a structured
                // object rather than through its ToString.
                Log.Logger.Information("EndOrderProcess executed... {@BRANELOROrderTransactionResponse}", result);
                return result;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "EndOrderProcessAsync Failed!");
                return null;
            }
        }

        /// <summary>
        /// Sends a POST with no body and, unlike the other three methods, without setting
        /// RequestFormat. The answer is read as a JSON array of integers.
        /// </summary>
        public async Task<List<int>> GetEncryptedWorldPayReturns()
        {
            try
            {
                string token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(BrabeBex.Helpers.Settings.SelectedSchoolDetails);
                string baseUrl =await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var endpoint = Constant.GET_ENCRYPTED_WORLDPAY_RETURNS;
                var request = new RestRequest(endpoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", BrabeBex.Helpers.Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "GetEncryptedWorldPayReturns failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, true);

                // For example, a body of "[1,2,3]" becomes a three-item list, and an empty body
                // gives null.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<int>>(response.Content);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetEncryptedWorldPayReturns Failed!");
                return null;
            }
        }

        /// <summary>
        /// The value initialized here is replaced by the deserialized response on success, and the
        /// catch returns null, so callers see either the server's response or null.
        /// </summary>
        public async Task<MCSOrderTransactionResponse> StartOrderProcess(PaymentProcessObj ob)
        {
            MCSOrderTransactionResponse result = new MCSOrderTransactionResponse();
            try
            {
                string token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(BrabeBex.Helpers.Settings.SelectedSchoolDetails);
                string baseUrl =await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var endpoint = Constant.START_ORDER_PROCESS;
                var request = new RestRequest(endpoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", BrabeBex.Helpers.Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;
                // The PaymentProcessObj is serialized as the JSON request body.
                request.AddBody(ob);

                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "StartOrderProcess failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, true);
                result = Newtonsoft.Json.JsonConvert.DeserializeObject<MCSOrderTransactionResponse>(response.Content);
                return result;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "StartOrderProcess Failed!");
                return null;
            }
        }


        /// <summary>
        /// Follows the same flow as StartOrderProcess, posting the SagePayParameter as the JSON
        /// body to the AFTER_3D_SECURITY endpoint and deserializing the reply the same way.
        /// </summary>
        public async Task<MCSOrderTransactionResponse> After3DSecurity(SagePayParameter ob)
        {
            try
            {
                string token = await DataAccess.GetToken();
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(BrabeBex.Helpers.Settings.SelectedSchoolDetails);
                string baseUrl =await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);
                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                var endpoint = Constant.AFTER_3D_SECURITY;
                var request = new RestRequest(endpoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", BrabeBex.Helpers.Settings.userID);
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
                        Log.Logger.Error(restResponse.ErrorException, "After3DSecurity failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, true);

                return Newtonsoft.Json.JsonConvert.DeserializeObject<MCSOrderTransactionResponse>(response.Content);
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "After3DSecurity Failed!");
                return null;
            }
        }
    }
}
