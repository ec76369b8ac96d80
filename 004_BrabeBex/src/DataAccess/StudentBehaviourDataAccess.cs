/*
 * Fetches a selected student's behaviour records, behaviour configuration and behaviour points
 * from a school-specific REST API. The selected school, student and year are read from JSON
 * strings held in Settings. Each request resolves the base URL from the school ID, sends a GET
 * with bearer token and ContactID headers (plus proxy headers for private schools), and turns
 * RestSharp's callback into an awaitable Task through a TaskCompletionSource.
 * GetStudentBehaviorsData first calls GetStudentBehaviorByToken, which stores the current year
 * record in Settings, and then reads that year to request one page of events. It also writes page
 * counts into Global. Failures inside the try blocks are logged and returned as an empty object,
 * an empty collection or null instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class StudentBehaviourDataAccess
    {
        /// <summary>
        /// Only the catch in GetBehaviourEventPointsData logs through this contextual logger; the
        /// other methods log through the static Log.Logger.
        /// </summary>
        public ILogger Logger = Serilog.Log.Logger.ForContext<StudentBehaviourDataAccess>();
        /// <summary>
        /// Each request method replaces this with a client bound to the school's base URL before
        /// executing anything.
        /// </summary>
        private RestClient restClient = new RestClient();
        /// <summary>
        /// Sends a GET to endPoint relative to the school's base URL and returns the parsed
        /// response. As a side effect it stores the response as the selected year record when the
        /// response carries a YearID. Any exception inside the try, including a body that is empty
        /// or not a JSON object, yields an empty JObject.
        /// </summary>
        public async Task<JObject> GetStudentBehaviorByToken(string endPoint, string token)
        {
            var dates = new ObservableCollection<OverallStudentAttendanceModel>();
            var temp = new ObservableCollection<OverallStudentAttendanceModel>();
            // This runs before the try block, so a failure to read the school details or to
            // resolve the base URL reaches the caller instead of producing an empty object.
            SchoolInfoModel SelectedSchoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);

            var BaseUrl = await Constant.GetBaseUrl(SelectedSchoolInfo.SchoolID);
            restClient = new RestClient(BaseUrl);


            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                var request = new RestRequest(endPoint, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Helpers.Settings.userID);
                // Only private schools get the ProxyType and SchoolID headers.
                if(Helpers.Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", SelectedSchoolInfo.SchoolID);
                }
                // The callback sets the result even when the transport fails, so the await below
                // always completes. A failed call then usually fails later at JObject.Parse and
                // lands in the catch.
                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "GetStudentBehaviorByToken failed!");
                    }
                    taskCompletionSource.SetResult(restResponse);
                });
                IRestResponse response = response = await taskCompletionSource.Task;

                LogHelper.LogWebServiceResponse(response, false);

                JObject json = JObject.Parse(response.Content);
                // The whole response is read as a year record. The YearID check keeps a response
                // without a year from overwriting the previously stored
                // Settings.SelectedYearRecord.
                var dates1 = new OverallStudentAttendanceModel(json);
                if (dates1.YearID != null)
                    Settings.SelectedYearRecord = JsonConvert.SerializeObject(dates1);
                // An "error" key only changes the console output, and the JSON is returned either
                // way, so callers must check for it themselves.
                var test = json.GetValue("error");
                if (test == null)
                {
                    System.Console.WriteLine("successful");
                }
                return json;

            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetStudentBehaviorByToken failed!");
                var myJSONobject = new JObject();
                return myJSONobject;

            }

        }



        /// <summary>
        /// Replaced with a fresh collection on each successful call to GetStudentBehaviorsData.
        /// </summary>
        public ObservableCollection<StudentBehaviourModel> list = new ObservableCollection<StudentBehaviourModel>();

        /// <summary>
        /// Read once when the instance is constructed, so it does not follow later changes to the
        /// selected student. It is the value GetStudentBehaviorsData writes to
        /// StudentExamsTimeTableInfo.
        /// </summary>
        SelectChildModel _selectedChildInfo = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
        /// <summary>
        /// Both methods that need the year declare locals with this name and read Settings at call
        /// time, so inside them this construction-time copy is hidden.
        /// </summary>
        OverallStudentAttendanceModel SelectedYearInfo = JsonConvert.DeserializeObject<OverallStudentAttendanceModel>(Helpers.Settings.SelectedYearRecord);
        SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);

        /// <summary>
        /// Returns one page of behaviour events for the selected student and year, with pageNo sent
        /// in the path. It also records the total record count and the page count in Global. An
        /// empty collection means a "null" body, an "error" key or an exception.
        /// </summary>
        public async Task<ObservableCollection<StudentBehaviourModel>> GetStudentBehaviorsData(int pageNo)
        {
            // Read at call time and outside the try, so missing student details throw to the
            // caller.
            SelectChildModel SelectedChildInfo = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
            var token = await DataAccess.GetToken(false);
            // Must run before SelectedYearRecord is read below, because it refreshes the stored
            // year record that the request path uses.
            JObject v = await GetStudentBehaviorByToken(Constant.STUDENT_BEHAVIOUR_LISTING + SelectedChildInfo.studentID, token);
            JObject json1 = v;

            SchoolInfoModel SelectedSchoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);

            var BaseUrl = await Constant.GetBaseUrl(SelectedSchoolInfo.SchoolID);
            restClient = new RestClient(BaseUrl);


            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            OverallStudentAttendanceModel SelectedYearInfo = JsonConvert.DeserializeObject<OverallStudentAttendanceModel>(Helpers.Settings.SelectedYearRecord);
            try
            {
                // The path is student/year/pageSize/pageNo with a fixed page size of 10, which the
                // page arithmetic below depends on. The student ID comes from the value just read
                // from Settings.
                var request = new RestRequest(Constant.STUDENT_BEHAVIOUR + SelectedChildInfo.studentID + "/" + SelectedYearInfo.YearID +"/"+"10"+"/" +Convert.ToString(pageNo), Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + token);
                request.AddHeader("ContactID", Helpers.Settings.userID);
                if (Helpers.Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", SelectedSchoolInfo.SchoolID);
                }
                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "GetStudentBehaviorsData");
                        // Hides the progress indicator on a transport failure, since the caller's
                        // flow may not reach its own hide call.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });
                IRestResponse response = response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The service answers with the literal body "null" when there is nothing to
                // return, and JObject.Parse would throw on that.
                if (response.Content == "null")
                {
                    return new ObservableCollection<StudentBehaviourModel>();
                }
                JObject json = JObject.Parse(response.Content);
                var test = json.GetValue("error");
                if (test == null)
                {
                    // The page count is the ceiling of records divided by the page size of 10. For
                    // 23 records the remainder is 3, so there are 23/10 + 1 = 3 pages. For 20
                    // records the remainder is 0, so there are 2 pages.
                    Global.noOfBehaviourRecords = Convert.ToInt32(json.SelectToken("TotalRecordCount"));
                    Global.lastBehaviorData = Global.noOfBehaviourRecords % 10;
                    if (Global.lastBehaviorData != 0)
                    {
                        Global.noOfBehaviourPages = (Global.noOfBehaviourRecords / 10) + 1;
                    }
                    else
                    {
                        Global.noOfBehaviourPages = Global.noOfBehaviourRecords / 10;
                    }
                    // A missing StudentEventsList makes abc null, and the loop then throws into
                    // the catch, which returns an empty collection.
                    JArray abc = (JArray)json.GetValue("StudentEventsList");

                    list = new ObservableCollection<StudentBehaviourModel>();
                    for (int i = 0; i < abc.Count; i++)
                    {
                        StudentBehaviourModel model = new StudentBehaviourModel((JObject)abc[i]);
                        // Only the last event of the last page is flagged. With 23 records, pageNo
                        // 3 and three events, the item at i = 2 gets ShouldShowBlankLabel.
                        if (pageNo == Global.noOfBehaviourPages && i == abc.Count - 1)
                            model.ShouldShowBlankLabel = true;
                        list.Add(model);

                    }
                    // Stores the construction-time student snapshot, not the SelectedChildInfo
                    // read at the top of this method.
                    Settings.StudentExamsTimeTableInfo = JsonConvert.SerializeObject(_selectedChildInfo);
                    return list;
                }
                return new ObservableCollection<StudentBehaviourModel>();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetStudentBehaviorsData");
                return new ObservableCollection<StudentBehaviourModel>();
            }
        }

        /// <summary>
        /// Fetches the behaviour configuration list and stores it in
        /// Settings.BehaviourConfiguration as JSON. Every path returns false, so the result is
        /// visible only through that setting. There is no try block, so failures from the token or
        /// request calls reach the caller.
        /// </summary>
        public async Task<bool> GetBehaviourConfigurationOptions()
        {
            ObservableCollection<BehaviourConfigurationModel> configurationCollection = new ObservableCollection<BehaviourConfigurationModel>();
            string token = await DataAccess.GetToken(false);
            // With a null token nothing is requested and the stored configuration is left
            // unchanged.
            if (token != null)
            {
                var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterForSecurityQuestion(Constant.BEHAVIOUR_CONFIGURATIONS, token);
                var responseOP = response;


                if (responseOP != null)
                {
                    for (int i = 0; i < responseOP.Count; i++)
                    {
                        // Each element of the response builds one model, kept in response order
                        // before serialization.
                        BehaviourConfigurationModel model = new BehaviourConfigurationModel(responseOP[i]);
                        configurationCollection.Add(model);

                    }
                    Settings.BehaviourConfiguration = JsonConvert.SerializeObject(configurationCollection);
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a points summary from one response with three arrays. Table holds this year's
        /// events, the first row of Table4 holds all-time totals, and Table5 holds actions. Any
        /// exception, including a missing array or an empty Table4, makes the method return null.
        /// </summary>
        public async Task<StudentBehaviourPoints> GetBehaviourEventPointsData()
        {
            try
            {
                var token = await DataAccess.GetToken(false);
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Helpers.Settings.SelectedSchoolDetails);
                SelectChildModel SelectedChildInfo = JsonConvert.DeserializeObject<SelectChildModel>(Helpers.Settings.SelectedStudentInformation);
                OverallStudentAttendanceModel SelectedYearInfo = JsonConvert.DeserializeObject<OverallStudentAttendanceModel>(Helpers.Settings.SelectedYearRecord);

                var BaseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                restClient = new RestClient(BaseUrl);


                TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
                string finalUrl = Constant.GET_BEHAVIOUR_EVENTS_POINTS + SelectedChildInfo.studentID + "/" + SelectedYearInfo.YearID;
                var request = new RestRequest(finalUrl, Method.GET);
                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Helpers.Settings.userID);
                if (Helpers.Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "GetBehaviourEventPointsData failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });
                IRestResponse response = await taskCompletionSource.Task;



                LogHelper.LogWebServiceResponse(response, false);

                JObject data = JObject.Parse(response.Content);


                StudentBehaviourPoints result = new StudentBehaviourPoints();

                JArray Table = (JArray)data.GetValue("Table");
                // The three pie counts count events whose EventType equals the configured
                // positive, negative or neutral text. An event matching none of these adds to no
                // count.
                result.PositivePointsPieChart = Table.Where(x => x.SelectToken("EventType").ToString() == Global.ConfigurationData.MCASBehaviourModuleEventTypesPositiveText).Count();
                result.NegativePointsPieChart = Table.Where(x => x.SelectToken("EventType").ToString() == Global.ConfigurationData.MCASBehaviourModuleEventTypesNegativeText).Count();
                result.NeutralPointsPieChart = Table.Where(x => x.SelectToken("EventType").ToString() == Global.ConfigurationData.MCASBehaviourModuleEventTypesNaturalText).Count();
                // Each Adjustment is added to the overall total and also to the positive or
                // negative total by its sign. For adjustments 3, -2, 0 and 5 this gives overall 6,
                // positive 8 and negative -2, so the negative total keeps its minus sign and zeros
                // count only toward the overall total.
                foreach (var item in Table)
                {
                    int points = Convert.ToInt32(item.SelectToken("Adjustment"));
                    result.OverallPointsYTD += points;
                    if (points > 0)
                        result.PositivePointsYTD += points;
                    else if (points < 0)
                        result.NegativePointsYTD += points;
                }

                JArray Table4 = (JArray)data.GetValue("Table4");

                // Only the first row is read. An empty Table4 throws, and the method then returns
                // null.
                result.OverallPointsAllTime = Convert.ToInt32(Table4[0]["ShowTotalPointsAllTime"]);
                result.PositivePointsAllTime = Convert.ToInt32(Table4[0]["PositivePointsAllTime"]);
                result.NegativePointsAllTime = Convert.ToInt32(Table4[0]["NegativePointsAllTime"]);



                JArray Table5 = (JArray)data.GetValue("Table5");

                // Rows with null Points are dropped. Rows that share an ActionID are merged by
                // adding their points, and the first row's name, description and order are kept.
                // For two rows with ActionID 4 and points 2 and 3, one action with 5 points
                // remains. The int casts of ActionID and SortingOrder throw if either value is
                // missing.
                foreach (var item in Table5)
                {
                    BehaviourAction _behaviourAction = new BehaviourAction()
                    {
                        ActionID = (int)item.SelectToken("ActionID"),
                        ActionName = (string)item.SelectToken("ActionName"),
                        ActionDescription = (string)item.SelectToken("ActionDescription"),
                        SortingOrder = (int)item.SelectToken("SortingOrder"),
                        Points = (int?)item.SelectToken("Points"),
                        SubjectID = (int?)item.SelectToken("SubjectID")
                    };

                    if (_behaviourAction.Points != null)
                    {
                        var _action = result.BehaviourActions.FirstOrDefault(a => a.ActionID == _behaviourAction.ActionID);

                        if (_action != null)
                        {
                            _action.Points = _action.Points + _behaviourAction.Points;
                        }
                        else
                            result.BehaviourActions.Add(_behaviourAction);
                    }
                    

                }
                // The merged actions are sorted by SortingOrder after merging, because merging
                // keeps first-seen order.
                result.BehaviourActions = result.BehaviourActions.OrderBy(ba => ba.SortingOrder).ToList();
                return result;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "GetBehaviourEventPointsData Failed");
                return null;
            }
        }



    }
}
