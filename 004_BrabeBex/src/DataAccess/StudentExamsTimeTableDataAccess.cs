/*
 * Loads the selected student's exam timetable from the school's REST API and checks per-school
 * options that decide whether exam rooms and seat locations are shown. FetchStudentTimeTableList
 * first awaits CheckExamOptions twice and then requests the timetable. It copies the two results
 * into static flags on StudentExamTimeTableModel before building models from the "Table" array,
 * and returns the models with the newest date first. Both methods resolve the base URL from the
 * school stored in Settings, send bearer token and ContactID headers (plus proxy headers for
 * private schools), and await RestSharp's callback through a TaskCompletionSource. Failures inside
 * the try blocks are logged and return an empty collection or false.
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
using Syncfusion.DataSource.Extensions;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class StudentExamsTimeTableDataAccess
    {
        /// <summary>
        /// Read once at construction. It supplies the student ID for the request and is written to
        /// StudentExamsTimeTableInfo after a successful fetch.
        /// </summary>
        SelectChildModel _selectedChildInfo = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
        private ObservableCollection<StudentExamTimeTableModel> _tempCollection = new ObservableCollection<StudentExamTimeTableModel>();
        /// <summary>
        /// The school lookup and base URL resolution run before the try block, so failures there
        /// reach the caller.
        /// </summary>
        public async Task<ObservableCollection<StudentExamTimeTableModel>> FetchStudentTimeTableList()
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);

            var BaseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var restClient = new RestClient(BaseUrl);


            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                // Each option is its own request and is awaited before the timetable request is
                // sent.
                bool isShowExamRoomsEnabled = await CheckExamOptions("MCASExamTimetablesShowExamRooms");
                bool isShowExamSeatLocationEcabled = await CheckExamOptions("MCASExamTimetablesShowSeatLocationInExamRooms");
                var request = new RestRequest(Constant.STUDENT_EXAM_TIMETABLE_LIST + _selectedChildInfo.studentID, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Helpers.Settings.userID);
                if (Helpers.Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "FetchStudentTimeTableList failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });
                IRestResponse response = response = await taskCompletionSource.Task;

                LogHelper.LogWebServiceResponse(response, false);

                // A literal "null" body means there is no timetable, and JObject.Parse would throw
                // on it.
                if (response.Content == "null")
                {
                    return new ObservableCollection<StudentExamTimeTableModel>();
                }
                JObject json = JObject.Parse(response.Content);
                var test = json.GetValue("error");
                if (test == null)
                {
                    // These are static, so the values are shared by every
                    // StudentExamTimeTableModel and stay in place until the next successful fetch.
                    // They are set before any model is constructed.
                    StudentExamTimeTableModel.ShowExamRooms = isShowExamRoomsEnabled;
                    StudentExamTimeTableModel.ShowSeatLocationInExamRooms = isShowExamSeatLocationEcabled;
                    JArray abc = (JArray)json.GetValue("Table");
                    var listx1 = new List<StudentExamTimeTableModel>();
                    for (int i = 0; i < abc.Count; i++)
                    {
                        StudentExamTimeTableModel model = new StudentExamTimeTableModel(abc[i]);
                        listx1.Add(model);
                    }
                    Helpers.Settings.StudentExamsTimeTableInfo = JsonConvert.SerializeObject(_selectedChildInfo);
                    // Sorted by Date with the newest first, regardless of the order the service
                    // returns.
                    return listx1.OrderByDescending(t => t.Date).ToObservableCollection();
                }
                return new ObservableCollection<StudentExamTimeTableModel>();

            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "FetchStudentTimeTableList failed!");
                return new ObservableCollection<StudentExamTimeTableModel>();

            }
        }

        /// <summary>
        /// Asks the service for the school's setting named keyName and returns true when the body
        /// contains "True" or "true" anywhere. A "null" body, any other body or an exception gives
        /// false.
        /// </summary>
        public async Task<bool> CheckExamOptions(string keyName)
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);

            var BaseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var restClient = new RestClient(BaseUrl);


            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                var request = new RestRequest(Constant.SHOW_EXAMTIMETABLE_PERMISSION + keyName, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Helpers.Settings.userID);
                if (Helpers.Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }
                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "CheckExamOptions");
                        DependencyService.Get<IProgressInterface>().Hide();

                    }
                    taskCompletionSource.SetResult(restResponse);
                });
                IRestResponse response = await taskCompletionSource.Task;

                LogHelper.LogWebServiceResponse(response, false);
                if (response.Content == "null")
                {
                    return false;
                }
                // The check is a case-sensitive substring match, so {"Value":"True"} gives true,
                // while "TRUE" and "false" give false.
                var obj = Regex.IsMatch(response.Content, "True");
                var obj1 = Regex.IsMatch(response.Content, "true");
                if (obj || obj1)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "CheckExamOptions");
                return false;
            }
        }


    }
}
