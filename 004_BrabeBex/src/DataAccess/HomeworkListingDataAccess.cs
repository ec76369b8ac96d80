/*
 * Fetches homework, assignment, quiz and resource data for the selected student and school from
 * the school's web API. Most methods follow one pattern: they read the selected school, and often
 * the student, from Settings as JSON. They build a GET request with a bearer token, ContactID and,
 * for private schools, ProxyType and SchoolID headers, then wait for RestSharp's callback-based
 * ExecuteAsync by completing a TaskCompletionSource from the callback. The awaited response is
 * logged, then parsed or returned as raw content, and failures are logged with Serilog and turned
 * into empty or default results. Some methods take the token from the caller, others fetch it
 * through DataAccess.GetToken, and GetQuizList uses DataAccess's shared GET helper instead of its
 * own client.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RestSharp;
using Xamarin.Forms;
using System.Threading.Tasks;
using BrabeBex.Models;
using BrabeBex.Helpers;
using Newtonsoft.Json.Linq;

namespace BrabeBex.DataAccess
{
    public class HomeworkListingDataAccess
    {
        /// <summary>
        /// Gets the homework assignment list.
        /// </summary>
        /// <returns>The homework assignment list.</returns>
        public async Task<MCASAssignmentResponse> GetHomeworkAssignmentList(string token)
        {
            // The callback completes this source, and awaiting its Task further down is what makes
            // the method pause until the HTTP response has arrived.
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                // Both selections are kept in Settings as JSON strings. If either is missing or
                // not valid JSON, deserializing it or reading its properties throws, and the catch
                // returns a failed response.
                var selectedStudent = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                //Getting the complete URl endpoint to call the web service API
                string endPoint = Constant.HOMEWORK_ASSIGNMENT_LISTING + selectedStudent.studentID;
                // The loader is shown before the request. The callback hides it on a transport
                // error, the catch hides it, and the finally block hides it once more on every
                // exit.
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                //Calling the web service API
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                // Only private schools get the proxy headers; other schools are sent just the
                // three common headers above.
                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                // The base URL is resolved per school ID, so the client can only be created once
                // the school details are known.
                var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
                // ExecuteAsync returns at once and the lambda runs when the response arrives. On a
                // network failure ErrorException is set, but the response object is still passed
                // to the callback.
                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    // The result is set whether or not ErrorException is set, so the awaiting code
                    // resumes in both cases and receives the response.
                    taskCompletionSource.SetResult(restResponse);
                });

                //Converting the response into a object
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The whole body is deserialized into the response model; malformed JSON throws
                // and is handled by the catch.
                var rootObject = JsonConvert.DeserializeObject<MCASAssignmentResponse>(response.Content);

                return rootObject;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetHomeworkAssignmentList failed!");

                DependencyService.Get<IProgressInterface>().Hide();
                // The failure result has Success set to false and an empty Message, so callers
                // test Success instead of handling an exception.
                var errorResponse = new MCASAssignmentResponse();
                errorResponse.Success = false;
                errorResponse.Message = "";
                return errorResponse;
            }
            finally
            {
                // This runs after both the normal return and the catch, so the loader is hidden
                // when the method finishes, whatever the outcome.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        /// <summary>
        /// Asks the server to convert a resource URL and returns the raw response body, or an empty
        /// string if anything throws.
        /// </summary>
        public async Task<string> GetResourceConvertedURL(string token, string url, bool isMicrosoft)
        {
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                //Getting the complete URl endpoint to call the web service API
                string encodedURl = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(url));

                // School details are needed both for the private-school headers and to resolve the
                // base URL.
                var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                // The URL is Base64-encoded from its UTF-8 bytes before it goes into the path, and
                // isMicrosoft is appended as its bool text. For example, url "a/b" with true ends
                // the endpoint in YS9i/True.
                string endPoint = Constant.HOMEWORK_ASSIGNMENT_RESOURCE_CONVERTURL + encodedURl + "/" + isMicrosoft.ToString();
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                //Calling the web service API
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/x-www-form-urlencoded");
                mRestRequest.AddHeader("Authorization", "Bearer " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        // Unlike GetHomeworkAssignmentList, this callback also logs the transport
                        // error before hiding the loader.
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetResourceConvertedURL failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                //Converting the response into a object
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The body is returned as-is. Unlike the resource-stream methods, it keeps any
                // surrounding JSON quotes.
                return response.Content;

            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetResourceConvertedURL failed!");
                DependencyService.Get<IProgressInterface>().Hide();
                var errorResponse = new MCASAssignmentResponse();
                errorResponse.Success = false;
                errorResponse.Message = "";
                // Failure is reported to the caller as an empty string.
                return "";
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        /// <summary>
        /// Returns today's homework entries for the selected student, built from the Table and
        /// Table2 arrays of the response, or an empty list if anything throws.
        /// </summary>
        public async Task<List<HomeworkListingModel>> GetHomeworkList(string token)
        {
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                // The endpoint appends studentID, then today's local day, month and year without
                // zero padding. For example, student 42 on day 5 of month 3 gives .../42/5/3/
                // followed by the year.
                var selectedStudent = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                //Getting the complete URl endpoint to call the web service API
                string endPoint = Constant.HOMEWORK_LISTING + selectedStudent.studentID + "/" + DateTime.Today.Day + "/" + DateTime.Today.Month + "/" + DateTime.Today.Year;
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                //Calling the web service API
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetHomeworkList failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                //Converting the response into a object
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The body must be a JSON object. JObject.Parse throws on an array or invalid
                // text, and the catch then returns an empty list.
                var rootObject = JObject.Parse(response.Content);
                // A missing Table key makes bodyTable null, so the Count access below throws into
                // the catch. A missing Table2 is simply passed to every model as null.
                var bodyTable = (JArray)rootObject.GetValue("Table");
                var bodyTable2 = (JArray)rootObject.GetValue("Table2");
                List<HomeworkListingModel> homeworkListingModel = new List<HomeworkListingModel>();
                for (int i = 0; i < bodyTable.Count; i++)
                {
                    // Each row is built together with the whole Table2 array, not a slice of it.
                    var objHomeworkModel = new HomeworkListingModel(bodyTable[i], bodyTable2);
                    // Only the last row is flagged, so with 3 rows only i = 2 gets
                    // ShouldShowBlankLabel. An empty Table yields an empty list with no flag.
                    if (i == bodyTable.Count - 1)
                    {
                        objHomeworkModel.ShouldShowBlankLabel = true;
                    }
                    homeworkListingModel.Add(objHomeworkModel);

                }
                return homeworkListingModel;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetHomeworkList failed!");
                DependencyService.Get<IProgressInterface>().Hide();
                var rootObject = new List<HomeworkListingModel>();
                return rootObject;
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
        /// <summary>
        /// Requests the endpoint formed from Constant.SHOW_EXAMTIMETABLE_PERMISSION plus keyName
        /// and returns the raw response body. It neither shows the loader nor hides it in a finally
        /// block; only the callback hides it, and only on a transport error.
        /// </summary>
        public async Task<string> GetHomeworkColorCodes(string keyName)
        {
            // School details are read outside the try, so a missing or invalid selection throws to
            // the caller instead of being caught here.
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            TaskCompletionSource<IRestResponse> taskCompletionSource =
                new TaskCompletionSource<IRestResponse>();
            try
            {
                // Verifying whether token is valid or not
                string authtoken = await DataAccess.GetToken();

                // Getting the endpoint to call the web API
                string endPoint = Constant.SHOW_EXAMTIMETABLE_PERMISSION + keyName;

                // Calling the web API to get the response
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer  " + authtoken);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetHomeworkColorCodes failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                // Converting the response into a object
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                return response.Content;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetHomeworkColorCodes failed!");
                // On failure the method returns a fixed string literal, not null or an empty
                // string.
                return "dscdfsf";
            }
        }
        /// <summary>
        /// Fetches a homework resource by file ID and returns the response body with every double
        /// quote removed, or null if anything inside the try throws.
        /// </summary>
        public async Task<string> GetHomeworkResourceStream(string fileID)
        {
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            // School details and the base URL are resolved before the try, so failures there
            // propagate to the caller rather than producing null.
            var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                // Verifying whether token is valid or not
                string authtoken = await DataAccess.GetToken();

                // Getting the endpoint to call the web API
                string endPoint = Constant.HOMEWORK_RESOURCE + fileID;

                // Calling the web API to get the response
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer  " + authtoken);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetHomeworkResourceStream failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                // Converting the response into a object
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // Stripping every double quote unwraps a JSON string body, so a body of "abc" in
                // quotes comes back as abc.
                string availableResources = response.Content.Replace("\"", "");
                return availableResources;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetHomeworkResourceStream failed!");
                return null;
            }
        }
        /// <summary>
        /// Works like GetHomeworkResourceStream, but builds its path with string.Format. That call
        /// fills placeholders {0} to {3} of QUIZ_RESOURCE with studentId, quizId, resourceId and
        /// question, in that order; question defaults to 0.
        /// </summary>
        public async Task<string> GetQuizResourceStream(string studentId,int quizId,string resourceId, int question=0)
        {
            
            // As in GetHomeworkResourceStream, these two steps run before the try, so their
            // exceptions reach the caller.
            var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolInfo.SchoolID));
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                // Verifying whether token is valid or not
                string authtoken = await DataAccess.GetToken();

                // Getting the endpoint to call the web API
                string endPoint = string.Format(Constant.QUIZ_RESOURCE, studentId, quizId, resourceId, question);

                // Calling the web API to get the response
                RestRequest mRestRequest = new RestRequest(endPoint, Method.GET);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer  " + authtoken);
                mRestRequest.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetQuizResourceStream failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                // Converting the response into a object
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The same quote stripping as GetHomeworkResourceStream is applied to the body.
                string availableResources = response.Content.Replace("\"", "");
                return availableResources;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetQuizResourceStream failed!");
                return null;
            }
        }
        /// <summary>
        /// Fetches today's quiz list for the selected student through DataAccess's shared GET
        /// helper. It falls back to a new, empty QuizListModel when the token or response is null
        /// or when anything throws.
        /// </summary>
        public async Task<QuizListModel> GetQuizList()
        {

            try
            {
                var selectedStudent = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // string.Format fills QuizList with studentID and today's local day, month and
                // year, as placeholders {0} to {3}.
                string endPoint = string.Format(Constant.QuizList, selectedStudent.studentID, DateTime.Today.Day, DateTime.Today.Month, DateTime.Today.Year);

                string token = await DataAccess.GetToken();
                // A null token skips the request entirely and falls through to the empty result at
                // the end.
                if (token != null)
                {
                    var quizListResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(endPoint, token);
                    // A null response from the helper also falls through to the empty result.
                    if (quizListResponse != null)
                    {
                        return JsonConvert.DeserializeObject<QuizListModel>(quizListResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetQuizList failed!");
            }
            // Reached after a null token, a null response or a caught exception.
            return new QuizListModel();
        }
    }
}
