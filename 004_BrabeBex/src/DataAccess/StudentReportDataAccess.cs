/*
 * Fetches the selected student's report list, the content of one report, and on-report records
 * from a school web service. The first two methods build their own RestSharp client against a
 * per-school base URL and attach a bearer token, a contact ID and, for private schools, proxy
 * headers. Each turns the callback-style ExecuteAsync into an awaited result through a
 * TaskCompletionSource. The third method hands its GET to a shared DataAccess helper. Each method
 * reads the selected school, the selected student, or both from JSON kept in Settings, so those
 * must be set before any call.
 */
using BrabeBex.Helpers;
using BrabeBex.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Serilog;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class StudentReportDataAccess
    {
        /// <summary>
        /// Returns one StudentReportModel per row of the response's "Table" array, and an empty
        /// collection when that array is empty. It returns null when any step inside the try
        /// throws, for example on non-JSON content, or when "Table" is missing (GetValue gives null
        /// and Count then throws).
        /// </summary>
        public async Task<ObservableCollection<StudentReportModel>> LoadReportListing()
        {
            ObservableCollection<StudentReportModel> studentReportCollection = new ObservableCollection<StudentReportModel>();

            // These two steps sit outside the try, so a missing school selection or a failing base
            // URL lookup reaches the caller as an exception instead of a null result.
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var _restClient = new RestClient(baseUrl);
            // Completed by the ExecuteAsync callback below; awaiting its Task turns that callback
            // into an awaitable response.
            var taskCompletion = new TaskCompletionSource<IRestResponse>();


            try
            {
                var token = await DataAccess.GetToken();
                var studentInformation = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var request = new RestRequest(Constant.STUDENT_REPORT_LISTING + studentInformation.studentID)
                {
                    Method = Method.GET
                };
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);

                request.AddHeader("ContactID", Settings.userID);
                // Private schools are reached through a proxy that also needs the school ID; other
                // schools get only the token and contact headers.
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                // The callback sets the result even after a transport error, so the await below
                // does not hang. On error it also hides the shared progress indicator, and the
                // response is then handled like any other.
                _restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(LoadReportListing)} failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletion.SetResult(restResponse);
                });

                var response = await taskCompletion.Task;

                LogHelper.LogWebServiceResponse(response);

                JObject responseLoginData = JObject.Parse(response.Content);

                if (responseLoginData == null)
                    return null;

                JArray tableLoginWebService = (JArray)responseLoginData.GetValue("Table");

                for (int i = 0; i < tableLoginWebService.Count; i++)
                {
                    StudentReportModel studentReportDetails = new StudentReportModel(tableLoginWebService[i]);
                    // Only the last row gets ShouldShowBlankLabel: with three rows, i runs from 0
                    // to 2 and the flag is set when i == 2.
                    if (i == tableLoginWebService.Count - 1)
                        studentReportDetails.ShouldShowBlankLabel = true;
                    studentReportCollection.Add(studentReportDetails);  // Add to collection
                }
                return studentReportCollection;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(LoadReportListing)} failed!");
                return null;
            }
        }

        /// <summary>
        /// Returns the document content with every double quote stripped, or "" on failure or an
        /// empty body.
        /// </summary>
        public async Task<string> LoadReportDetailsAsync(string Path, string formatType, bool isEncrypted)
        {
            // As in LoadReportListing, the settings read and the base URL lookup are outside the
            // try, so their exceptions propagate to the caller.
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var _restClient = new RestClient(baseUrl);
            var taskCompletion = new TaskCompletionSource<IRestResponse>();

            try
            {
                var token = await DataAccess.GetToken();
                var request = new RestRequest(Constant.STUDENT_REPORT_DETAILS_LISTING)
                {
                    // Specify Method type
                    Method = Method.POST
                };
                // Add Headers
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                // Add Body
                request.RequestFormat = DataFormat.Json;
                // The three arguments are wrapped in StudentReportDetailsRequestModel and
                // serialized as the JSON body, which is why RequestFormat is set to Json before
                // AddBody.
                request.AddBody(new StudentReportDetailsRequestModel(Path, formatType, isEncrypted));

                _restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(LoadReportDetailsAsync)} failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletion.SetResult(restResponse);
                });

                var response = await taskCompletion.Task;

                LogHelper.LogWebServiceResponse(response);

                if (string.IsNullOrEmpty(response.Content))
                    return "";

                // A body of "abc" with its surrounding quotes comes back as abc, so a payload
                // returned as a JSON string yields the bare text.
                var dataLoaded = response.Content.Replace("\"", "");
                return dataLoaded;
            }
            catch (Exception ex)
            {
                // Unlike the catch in LoadReportListing, this one also hides the progress
                // indicator before returning the empty string.
                DependencyService.Get<IProgressInterface>().Hide();
                Log.Logger.Error(ex, $"{nameof(LoadReportDetailsAsync)} failed!");
                JObject result = new JObject();
                return "";
            }
        }




        /// <summary>
        /// Returns null both on failure and when "Table" has no rows, whereas LoadReportListing
        /// returns an empty collection for no rows. Here null covers both cases.
        /// </summary>
        public async Task<ObservableCollection<OnReportModel>> GetOnReportData()
        {
            try
            {
                //Declare Variables

                string studentId = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation).studentID;
                string token = await DataAccess.GetToken();
                // The student ID is appended directly to GET_ON_REPORT, and the token and an empty
                // string are passed to the shared GET helper.
                JObject response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.GET_ON_REPORT + studentId, token, "");
                // A null response or a missing "Table" throws on this line or the next, and the
                // catch below turns that into null.
                JArray tableLoginWebService = (JArray)response.GetValue("Table");
                if (tableLoginWebService.Count > 0)
                {
                    ObservableCollection<OnReportModel> onReportList = new ObservableCollection<OnReportModel>();
                    foreach (JToken item in tableLoginWebService)
                    {
                        // Each model is created empty and then filled from its row by Parse.
                        OnReportModel onReport = new OnReportModel();
                        onReport.Parse(item);
                        onReportList.Add(onReport);
                    }
                    return onReportList;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(GetOnReportData)} failed!");
                return null;
            }
        }
    }


    /// <summary>
    /// Holds the report path, format and encryption flag in public fields that make up the JSON
    /// body posted by LoadReportDetailsAsync. The defaults of "PDF" and true apply only when a
    /// caller leaves those arguments out; LoadReportDetailsAsync always passes all three.
    /// </summary>
    public class StudentReportDetailsRequestModel
    {
        public string filePath;
        public string fileExtension;

        public bool IsEncrypted;

        public StudentReportDetailsRequestModel(string _filePath, string _fileExtension = "PDF", bool _IsEncrypted = true)
        {
            filePath = _filePath;
            fileExtension = _fileExtension;
            IsEncrypted = _IsEncrypted;
        }
    }
}
