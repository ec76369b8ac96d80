/*
 * Fetches and updates the selected student's dinner menus over REST. Each method reads the stored
 * school details from settings, and most also read the selected student. It then gets a bearer
 * token and builds the URL from the school's base address plus an endpoint. Every request carries
 * the same auth and contact headers, plus two proxy headers for private schools. RestSharp's
 * callback is turned into an awaitable task, the response is logged, and the body is deserialized
 * into the return type. Exceptions are logged and become null, false or a silent return, so
 * callers must check for those values instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Models;
using BrabeBex.Models.DinnerMenu;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using Serilog;

namespace BrabeBex.DataAccess
{
    public class DinnerMenuDataAccess
    {
        /// <summary>
        /// Returns null when no token is obtained, and also on any exception: a failed read of the
        /// settings JSON, a failed request setup or a body that cannot be deserialized. The student
        /// ID is formatted into the endpoint template, so the template's placeholder decides where
        /// in the path it lands.
        /// </summary>
        public async Task<ICollection<DinnerHiddenMenu>> FindStudentDinnerHiddenMenus()
        {
            try
            {
                var token = await DataAccess.GetToken();
                if (token != null)
                {
                    var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                    var studentInformation = Newtonsoft.Json.JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
                    string endPoint = String.Format(Constant.STUDENT_DINNER_HIDDEN_MENUS, studentInformation.studentID);
                    var uri = await Constant.GetBaseUrl(schoolInfo.SchoolID) + endPoint;
                    var client = new RestClient(uri);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", $"Bearer {token}");
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    // ExecuteAsync reports through a callback, so the completion source gives the
                    // code something to await. SetResult runs even when ErrorException is set, so
                    // a transport failure does not throw here. Whatever content the failed
                    // response holds still goes on to logging and deserialization below.
                    var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                    client.ExecuteAsync(request, restResponse =>
                      {
                          if (restResponse.ErrorException != null)
                          {
                              Log.Logger.Error(restResponse.ErrorException, "FindStudentDinnerDetails");
                          }
                          taskCompletionSource.SetResult(restResponse);
                      });
                    var response = await taskCompletionSource.Task;
                    IRestResponse stuAttendanceHistroryResponse = response;
                    Helpers.LogHelper.LogWebServiceResponse(stuAttendanceHistroryResponse);
                    // A body that is not valid JSON for a collection of hidden menus makes this
                    // throw, and the catch turns that into null.
                    var result = JsonConvert.DeserializeObject<ICollection<DinnerHiddenMenu>>(stuAttendanceHistroryResponse.Content);
                    return result;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "FindStudentDinnerDetails");
                return null;
            }
        }


        /// <summary>
        /// Builds the same GET request as the hidden-menu lookup, with the details endpoint
        /// template and a single object as the result. It returns null when there is no token or on
        /// any exception.
        /// </summary>
        public async Task<StudentDinnerMenuDetails> FindStudentDinnerDetails()
        {
            try
            {
                var token = await DataAccess.GetToken();
                if (token != null)
                {
                    var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                    var studentInformation = Newtonsoft.Json.JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
                    string endPoint = String.Format(Constant.STUDENT_DINNER_DETAILS, studentInformation.studentID);
                    var uri = await Constant.GetBaseUrl(schoolInfo.SchoolID) + endPoint;
                    var client = new RestClient(uri);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", $"Bearer {token}");
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                    client.ExecuteAsync(request, restResponse =>
                      {
                          if (restResponse.ErrorException != null)
                          {
                              Log.Logger.Error(restResponse.ErrorException, "FindStudentDinnerDetails");
                          }
                          taskCompletionSource.SetResult(restResponse);
                      });
                    var response = await taskCompletionSource.Task;
                    IRestResponse stuAttendanceHistroryResponse = response;
                    Helpers.LogHelper.LogWebServiceResponse(stuAttendanceHistroryResponse);
                    var result = JsonConvert.DeserializeObject<StudentDinnerMenuDetails>(stuAttendanceHistroryResponse.Content);
                    return result;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "FindStudentDinnerDetails");
                return null;
            }
        }

        /// <summary>
        /// Unlike the two GET lookups, this posts the student and date range as a JSON body to a
        /// fixed endpoint. A date equal to DateTime.MinValue is sent as an empty string, so callers
        /// pass MinValue to leave that end of the range open. Any other date is sent as four-digit
        /// year, month and day joined by hyphens, with the time of day dropped.
        /// </summary>
        public async Task<DinnerMenuSelection> FindStudentDinnerMenuDetails(DateTime startDate, DateTime endDate)
        {
            try
            {
                string endPoint = "api/v1/dinner/FindStudentDinnerMenuDetails";
                var token = await DataAccess.GetToken();
                if (token != null)
                {
                    var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                    var studentInformation = Newtonsoft.Json.JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
                    // int.Parse throws on a stored student ID that is not numeric, which sends
                    // control to the catch and yields null.
                    var studentSelection = new StudentSelections()
                    {
                        StudentID = int.Parse(studentInformation.studentID),
                        StartDate = startDate == DateTime.MinValue ? "" : startDate.ToString("yyyy-MM-dd"),
                        EndDate = endDate == DateTime.MinValue ? "" : endDate.ToString("yyyy-MM-dd")
                    };
                    var selection = JsonConvert.SerializeObject(studentSelection);
                    var uri = await Constant.GetBaseUrl(schoolInfo.SchoolID) + endPoint;
                    var client = new RestClient(uri);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", $"Bearer {token}");
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    // The serialized selection becomes the raw request body, and the first
                    // argument names its content type.
                    request.AddParameter("application/json", selection, ParameterType.RequestBody);
                    var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                    client.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "FindStudentDinnerMenuDetails");
                        }
                        taskCompletionSource.SetResult(restResponse);
                    });
                    var response = await taskCompletionSource.Task;
                    IRestResponse stuAttendanceHistroryResponse = response;
                    Helpers.LogHelper.LogWebServiceResponse(stuAttendanceHistroryResponse);
                    // JObject.Parse requires the body to be a JSON object. Anything else throws
                    // here, so the method returns null before the typed deserialization on the
                    // next line is tried.
                    var resultNew = JObject.Parse(stuAttendanceHistroryResponse.Content);
                    var result = JsonConvert.DeserializeObject<DinnerMenuSelection>(stuAttendanceHistroryResponse.Content);
                    return result;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "FindStudentDinnerMenuDetails");
                return null;
            }
        }

        /// <summary>
        /// Posts the selections as JSON and returns whether the server took them; a failure or no
        /// token gives false.
        /// </summary>
        public async Task<bool> SaveStudentMenuSelections(StudentMenuSelections menuSelections)
        {
            try
            {
                string endPoint = "api/v1/dinner/SaveStudentMenuSelections";
                var token = await DataAccess.GetToken();
                if (token != null)
                {
                    var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                    // Unlike the lookups, no student is read from settings here; whatever
                    // menuSelections carries is serialized whole as the body.
                    var menu = JsonConvert.SerializeObject(menuSelections);
                    var uri = await Constant.GetBaseUrl(schoolInfo.SchoolID) + endPoint;
                    var client = new RestClient(uri);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.POST);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", $"Bearer {token}");
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    request.AddParameter("application/json", menu, ParameterType.RequestBody);
                    var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                    client.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "SaveStudentMenuSelections failed!");
                        }
                        taskCompletionSource.SetResult(restResponse);
                    });
                    var response = await taskCompletionSource.Task;
                    IRestResponse stuAttendanceHistroryResponse = response;
                    Helpers.LogHelper.LogWebServiceResponse(stuAttendanceHistroryResponse);
                    // IsSuccessful is RestSharp's check that the call completed with a 2xx status.
                    // The response body is never read, so the status alone decides the result.
                    return response.IsSuccessful;
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "SaveStudentMenuSelections failed!");
            }
            return false;
        }
        /// <summary>
        /// Sends a GET with the register ID in the path; for example, 42 gives an endpoint ending
        /// in DeleteStudentMenuSelections/42. Nothing is returned. No token, a failed response and
        /// an exception all end silently after logging, so callers cannot tell whether the record
        /// was removed.
        /// </summary>
        public async Task DeleteStudentMenuSelections(int dinnerRegisterId)
        {
            try
            {
                string endPoint = string.Format("api/v1/dinner/DeleteStudentMenuSelections/{0}", dinnerRegisterId);
                var token = await DataAccess.GetToken();
                if (token != null)
                {
                    var schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                    var uri = await Constant.GetBaseUrl(schoolInfo.SchoolID) + endPoint;
                    var client = new RestClient(uri);
                    client.Timeout = -1;
                    var request = new RestRequest(Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", $"Bearer {token}");
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                    client.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "DeleteStudentMenuSelections failed!");
                        }
                        taskCompletionSource.SetResult(restResponse);
                    });
                    var response = await taskCompletionSource.Task;
                    IRestResponse stuAttendanceHistroryResponse = response;
                    Helpers.LogHelper.LogWebServiceResponse(stuAttendanceHistroryResponse);
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "DeleteStudentMenuSelections failed!");
            }
        }
    }
}
