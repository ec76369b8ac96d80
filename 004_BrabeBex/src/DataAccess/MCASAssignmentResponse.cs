/*
 * Loads one page of a student's homework behaviour records and works out how many pages there are.
 * The selected student is read from settings once, when the object is built, so an existing
 * instance does not see a later change of child. Each call replaces the held collection, fills it
 * from the response and writes the page count to a global. On an error it returns whatever items
 * were already added. A small response type for assignment lists is declared alongside.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Serilog;
using BrabeBex.Models;
using Xamarin.Forms;
using BrabeBex.DataAccess;

namespace BrabeBex.DataAccess
{
    public class HomeworkBehaviorDataAccess
    {
        ObservableCollection<HomeworkBehaviorModel> homeworkBehaviorCollection = new ObservableCollection<HomeworkBehaviorModel>();
        SelectChildModel _selectedStudentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
        public HomeworkBehaviorDataAccess()
        {

        }
        public async Task<ObservableCollection<HomeworkBehaviorModel>> GetHomeworkBehaviorData(DateTime dt, int pageNumber, int pageSize)
        {
            try
            {
                homeworkBehaviorCollection = new ObservableCollection<HomeworkBehaviorModel>();
                // The year record is deserialized right after this, and its YearID goes into the
                // request URL, so this request has to finish first.
                if (string.IsNullOrEmpty(Helpers.Settings.SelectedYearRecord))
                    await new StudentBehaviourDataAccess().GetStudentBehaviorByToken(Constant.STUDENT_BEHAVIOUR_LISTING + _selectedStudentInfo.studentID, await DataAccess.GetToken());
                var SelectedYearInfo = JsonConvert.DeserializeObject<OverallStudentAttendanceModel>(Helpers.Settings.SelectedYearRecord);

                var token = await DataAccess.GetToken();
                var uri = Constant.HOMEWORK_BEHAVIOR + _selectedStudentInfo.studentID + "/" + SelectedYearInfo.YearID + "/" + pageSize.ToString() + "/" + pageNumber.ToString();
                JObject jsonBahaviorObject = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(uri, token);

                // The progress indicator is hidden whether or not data came back, but an exception
                // thrown before this line skips it.
                DependencyService.Get<IProgressInterface>().Hide();

                if (jsonBahaviorObject != null)
                {
                    // A response without HomeworkList gives a null array here, and reading its
                    // Count then throws into the catch, which returns an empty collection.
                    JArray homeworkList = (JArray)jsonBahaviorObject.GetValue("HomeworkList");
                    for (int count = 0; count < homeworkList.Count; count++)
                    {
                        HomeworkBehaviorModel model = new HomeworkBehaviorModel(homeworkList[count]);
                        homeworkBehaviorCollection.Add(model);
                    }

                    // The page count uses a fixed size of ten, not pageSize. For example, 25
                    // records gives 25 / 10 = 2, plus one for the remainder of 5, so 3 pages; 7
                    // records gives 1 page. Zero leaves the global page count unchanged. A missing
                    // count throws, and the catch returns the items already added.
                    int total = (int)jsonBahaviorObject.SelectToken("TotalRecordCount");
                    if (total > 0)
                    {
                        if (total < 10)
                        {
                            Global.NumberOfHomeworkBehaviourPages = 1;
                        }
                        else
                        {
                            int tempValue = total / 10;
                            if (total % 10 > 0)
                            {
                                tempValue = tempValue + 1;
                            }
                            Global.NumberOfHomeworkBehaviourPages = tempValue;
                        }
                    }
                    return homeworkBehaviorCollection;
                }
                else
                {
                    return homeworkBehaviorCollection;
                }
            }
            catch (Exception)
            {
                return homeworkBehaviorCollection;
            }
        }
    }
    public class MCASAssignmentResponse
    {
    public bool Success { get; set; }
    public string Message { get; set; }
    public List<HomeworkAssignmentModel> Assignments { get; set; }
    }
}
