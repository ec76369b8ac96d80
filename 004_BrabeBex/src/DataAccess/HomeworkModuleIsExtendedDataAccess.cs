/*
 * Loads school-level configuration flags from the web API and copies three known keys into Global.
 * CheckMCASConfigurations sends the usual bearer, ContactID and optional proxy headers and waits
 * for RestSharp's callback through a TaskCompletionSource. It then scans the Table array of the
 * JSON body, setting a Global flag for each matching KeyName. The parsed body is returned so
 * callers can read the other rows, and any failure inside the try yields an empty JObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class HomeworkModuleIsExtendedDataAccess
    {
        bool isExtendedHomework;
        public async Task<JObject> CheckMCASConfigurations(string token)
        {
            // School details and the base URL are resolved before the try, so errors in them reach
            // the caller instead of producing an empty object.
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            string endPoint = Constant.EXTENDED_HOMEWORK_ISENABLED;
            try
            {
                //Gathering headers and parameters and adding to the request object
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);

                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer  " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                //Calling the web service API
                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    //Logging errors if any
                    if (restResponse.ErrorException != null)
                    {
                        // This callback logs transport errors but does not touch the loader.
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "CheckMCASConfigurations");
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                //Converting the response into a object to check
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The body must be a JSON object with a Table array. Otherwise parsing or the
                // Count access throws, and the catch returns an empty JObject.
                var body = JObject.Parse(response.Content);
                var bodyTable = (JArray)body.GetValue("Table");
                // Rows with any other KeyName are ignored. If a key appears twice, the later row's
                // value wins, and a key absent from the response leaves its Global flag unchanged.
                for (int i = 0; i < bodyTable.Count; i++)
                {
                    if ((string)bodyTable[i].SelectToken("KeyName") == "MCASHomeworkModuleHomeworkModeIsExtended")
                    {
                        // The bool cast throws if KeyValue is missing or not convertible. That
                        // ends the loop and returns an empty object, but flags set by earlier rows
                        // keep their new values.
                        Global.IsExtendedHomework = (bool)bodyTable[i].SelectToken("KeyValue");
                    }
                    else if ((string)bodyTable[i].SelectToken("KeyName") == "MCASoffice365OrGoogleAssignmentsEnabled")
                    {
                        Global.IsMCASoffice365OrGoogleAssignmentsEnabled = (bool)bodyTable[i].SelectToken("KeyValue");
                    }
                    else if ((string)bodyTable[i].SelectToken("KeyName") == "MCASDinnerMoneyModule_NegativeBalanceIsNotAllowed")
                    {
                        Global.IsDinnerNegativeBalanceIsNotAllowed = (bool)bodyTable[i].SelectToken("KeyValue");
                    }
                }

                return body;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "CheckMCASConfigurations");
                JObject obj = new JObject();
                return obj;
            }
        }
    }
}
