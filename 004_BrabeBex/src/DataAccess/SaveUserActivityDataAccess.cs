/*
 * Posts a user-activity log entry, made of a change type and a message, to the selected school's
 * server. The entry is attributed to the signed-in user and the selected student, unless another
 * person and school are passed. In that case it is attributed to the user and student that a
 * user-details request returns for that school. The token comes from the caller and is not fetched
 * here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    class SaveUserActivityDataAccess
    {
        /// <summary>
        /// Returns false when no school is selected or when any step throws. It returns true once
        /// any response arrives, whatever its status code.
        /// </summary>
        public static async Task<bool> SaveUserActivity(string changeType, string logMesssage, string token, string personID = null, string schoolID = null)
        {
            try
            {
                if (string.IsNullOrEmpty(BrabeBex.Helpers.Settings.SelectedSchoolDetails))
                {
                    Serilog.Log.Logger.Warning("SelectedSchoolDetails is null or empty! Skipped SaveUserActivity");
                    return false;
                }
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(BrabeBex.Helpers.Settings.SelectedSchoolDetails);
                string baseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
                var client = new RestClient(baseUrl);
                SaveUserActivityModel ob = new SaveUserActivityModel();
                var endPoint = Constant.SAVE_USER_ACTIVITY;

                var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                SelectChildModel selectChild = JsonConvert.DeserializeObject<SelectChildModel>(BrabeBex.Helpers.Settings.SelectedStudentInformation);
                ob.ChangeType = changeType;
                ob.Log = logMesssage;

                // For example, personID "34" with a schoolID, while Settings.userID is "12",
                // triggers the lookup. A personID of "12", or a missing schoolID, uses the stored
                // user and student instead.
                if (personID != null && schoolID != null && Settings.userID != personID)
                {
                    JObject userDetailsJson = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.USERDETAILS, token, schoolID);
                    // A missing UserID or StudentID makes the explicit int cast throw, which ends
                    // in the catch with a false result.
                    int userId = (int)userDetailsJson.GetValue("UserID");
                    int studentId = (int)userDetailsJson.GetValue("StudentID");
                    ob.PersonID = userId.ToString();
                    ob.StudentID = studentId.ToString();
                }
                else
                {
                    ob.PersonID = Settings.userID;
                    ob.StudentID = selectChild.studentID;
                }

                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                // ContactID follows the attributed person, so after the lookup it can differ from
                // the signed-in user.
                request.AddHeader("ContactID", ob.PersonID);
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
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "SaveUserActivity failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // Reaching here means a response arrived; transport errors were already logged in
                // the callback and do not change the result.
                return true;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SaveUserActivity failed!");
                return false;
            }
        }

    }
}
