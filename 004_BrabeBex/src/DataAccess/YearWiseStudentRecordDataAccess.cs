/*
 * Fetches a student's attendance for the year from an endpoint the caller passes, then spreads the
 * data across shared Global state: per-period records from "Table1", the same records grouped by
 * day, status colours and labels from "Table3", and year-to-date totals from "Table5". The parsed
 * response is returned, or an empty JObject on any failure. The percentage methods read the
 * year-to-date totals that GetAttendanceDetail stored on the same instance, so it must complete
 * first. The period records and the day groups are filled only while their Global lists are empty,
 * so later calls reuse what the first call loaded.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class YearWiseStudentRecordDataAccess
    {
        /// <summary>
        /// The token comes from the caller instead of being fetched here, and the endpoint is used
        /// as given, relative to the per-school base URL.
        /// </summary>
        public async Task<JObject> GetAttendanceDetail(string endPoint, string token)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            var _restClient = new RestClient(baseUrl);
            var taskCompletion = new TaskCompletionSource<IRestResponse>();
            try
            {
                // Shown at the start; in this method only the catch block hides it again.
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                var request = new RestRequest(endPoint)
                {
                    Method = Method.GET
                };
                request.AddHeader("Content-type", "application/x-www-form-urlencoded");
                request.AddHeader("Authorization", "Bearer " + token);

                request.AddHeader("ContactID", Settings.userID);
                // As in the report requests, private schools add the proxy type and school ID
                // headers.
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                // The callback sets the result on error too, so the await resumes. Unlike the
                // report methods, it does not hide the indicator there.
                _restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(GetAttendanceDetail)} failed!");
                    }
                    taskCompletion.SetResult(restResponse);
                });

                var response1 = await taskCompletion.Task;

                LogHelper.LogWebServiceResponse(response1);

                // Non-JSON content throws here, and the catch returns an empty JObject.
                JObject responseLoginData = JObject.Parse(response1.Content);
                JArray detailedAttendanceLoginWebServiceDetails = (JArray)responseLoginData.GetValue("Table1");
                var myCollection = new ObservableCollection<SubjectWiseAttendaceModel>();

                // Filled only while empty, so the periods from the first successful call stay in
                // Global.myCollection, and a later call, even with a different endpoint, does not
                // replace them.
                if (Global.myCollection.Count == 0)
                {
                    for (int i = 0; i < detailedAttendanceLoginWebServiceDetails.Count; i++)
                    {
                        // One model per Table1 row; its AttendanceDate is the key used by the
                        // grouping below.
                        SubjectWiseAttendaceModel subjectWise = new SubjectWiseAttendaceModel(detailedAttendanceLoginWebServiceDetails[i]);
                        Global.myCollection.Add(subjectWise);  // Add to collection
                    }
                }

                // Groups periods by calendar day, ignoring the time part. GroupBy yields each date
                // once, in the order it first appears, so the dictionary Add below cannot hit a
                // duplicate key.
                var linqQuery = Global.myCollection.GroupBy(at => at.AttendanceDate.Date);

                Dictionary<DateTime, List<SubjectWiseAttendaceModel>> subjectPeriodsDict = new Dictionary<DateTime, List<SubjectWiseAttendaceModel>>();
                foreach (var group in linqQuery)
                {
                    subjectPeriodsDict.Add(group.Key, group.ToList());
                }

                int totalDays = subjectPeriodsDict.Count;

                var resultList = new List<List<SubjectWiseAttendaceModel>>();


                // Also filled only while empty, with one list of periods per day. A dictionary's
                // Keys and Values enumerate in the same order, so index i pairs a date with its
                // periods; periods on two distinct days give two inner lists.
                if (Global.AttendanceList.Count == 0)
                {
                    for (int i = 0; i < subjectPeriodsDict.Count; i++)
                    {
                        DateTime keyName = subjectPeriodsDict.Keys.ToArray()[i];

                        Global.AttendanceList.Add(subjectPeriodsDict.Values.ToList()[i]);
                    }
                }
                //Attendance status color collection
                JArray dataAttendanceLoginWebServiceDetailsgetThem = (JArray)responseLoginData.GetValue("Table3"); ;
                // Table3 rows are read by fixed position: 0 not taken, 1 authorised absence, 2
                // late, 3 unauthorised absence, 4 default, 5 present, 6 absent. Fewer than seven
                // rows, or a row with no "Colour", throws, and the catch returns an empty JObject.
                var attendanceStatusColorModel = new AttendanceStatusColorModel();

                // Every Table3 row is appended to Global.attendanceStatusColorCollection on each
                // call; nothing here clears that list first.
                for (int i = 0; i < dataAttendanceLoginWebServiceDetailsgetThem.Count; i++)
                {
                    AttendanceStatusColorModel dataAttendanceStatusColorModel = new AttendanceStatusColorModel(dataAttendanceLoginWebServiceDetailsgetThem[i]);
                    Global.attendanceStatusColorCollection.Add(dataAttendanceStatusColorModel);  // Add to collection
                }

                // Colours are normalised to start with "#": a value of 00AA00 is stored as
                // #00AA00, while #00AA00 is kept as it is. The same row's MarkMeaningName becomes
                // the icon text, and this pattern repeats for each status below.
                var notTakenColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[0].SelectToken("Colour");
                if (!notTakenColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.NotTakenColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[0].SelectToken("Colour");
                    attendanceStatusColorModel.NotTakenIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[0].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.NotTakenColor = "#" + attendanceStatusColorModel.NotTakenColor;
                }
                else
                {
                    attendanceStatusColorModel.NotTakenColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[0].SelectToken("Colour");
                    attendanceStatusColorModel.NotTakenIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[0].SelectToken("MarkMeaningName");

                }

                // Row 2 supplies the late colour and icon.
                var lateColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[2].SelectToken("Colour");
                if (!lateColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.LateColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[2].SelectToken("Colour");
                    attendanceStatusColorModel.LateIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[2].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.LateColor = "#" + attendanceStatusColorModel.LateColor;

                }
                else
                {
                    attendanceStatusColorModel.LateColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[2].SelectToken("Colour");
                    attendanceStatusColorModel.LateIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[2].SelectToken("MarkMeaningName");
                }

                // Row 3 supplies the unauthorised absence colour and icon.
                var unauthorizedColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[3].SelectToken("Colour");
                if (!unauthorizedColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.UAuthorizedAbsentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[3].SelectToken("Colour");
                    attendanceStatusColorModel.UAuthorizedAbsentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[3].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.UAuthorizedAbsentColor = "#" + attendanceStatusColorModel.UAuthorizedAbsentColor;
                }
                else
                {
                    attendanceStatusColorModel.UAuthorizedAbsentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[3].SelectToken("Colour");
                    attendanceStatusColorModel.UAuthorizedAbsentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[3].SelectToken("MarkMeaningName");

                }

                // Row 5 supplies the present colour and icon.
                var presentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[5].SelectToken("Colour");
                if (!presentColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.PresentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[5].SelectToken("Colour");
                    attendanceStatusColorModel.PresentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[5].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.PresentColor = "#" + attendanceStatusColorModel.PresentColor;

                }
                else
                {
                    attendanceStatusColorModel.PresentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[5].SelectToken("Colour");
                    attendanceStatusColorModel.PresentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[5].SelectToken("MarkMeaningName");
                }

                // Row 6 supplies the absent colour and icon.
                var absentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[6].SelectToken("Colour");
                if (!absentColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.AbsentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[6].SelectToken("Colour");
                    attendanceStatusColorModel.AbsentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[6].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.AbsentColor = "#" + attendanceStatusColorModel.AbsentColor;
                }
                else
                {
                    attendanceStatusColorModel.AbsentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[6].SelectToken("Colour");
                    attendanceStatusColorModel.AbsentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[6].SelectToken("MarkMeaningName");

                }

                // Row 1 supplies the authorised absence colour and icon.
                var authorizedColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[1].SelectToken("Colour");
                if (!authorizedColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.AuthorizedAbsentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[1].SelectToken("Colour");
                    attendanceStatusColorModel.AuthorizedAbsentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[1].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.AuthorizedAbsentColor = "#" + attendanceStatusColorModel.AuthorizedAbsentColor;
                }
                else
                {
                    attendanceStatusColorModel.AuthorizedAbsentColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[1].SelectToken("Colour");
                    attendanceStatusColorModel.AuthorizedAbsentIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[1].SelectToken("MarkMeaningName");

                }

                // Row 4 supplies the default colour and icon.
                var DefaultColor = (string)dataAttendanceLoginWebServiceDetailsgetThem[4].SelectToken("Colour");
                if (!DefaultColor.StartsWith("#"))
                {
                    attendanceStatusColorModel.DefaultColour = (string)dataAttendanceLoginWebServiceDetailsgetThem[4].SelectToken("Colour");
                    attendanceStatusColorModel.DefaultIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[4].SelectToken("MarkMeaningName");
                    attendanceStatusColorModel.DefaultColour = "#" + attendanceStatusColorModel.DefaultColour;
                }
                else
                {
                    attendanceStatusColorModel.DefaultColour = (string)dataAttendanceLoginWebServiceDetailsgetThem[4].SelectToken("Colour");
                    attendanceStatusColorModel.DefaultIcon = (string)dataAttendanceLoginWebServiceDetailsgetThem[4].SelectToken("MarkMeaningName");

                }
                // The shared colour model is replaced on every successful call, unlike the period
                // lists above, which keep their first contents.
                Global.attenanceStatusColorList = attendanceStatusColorModel;

                //Year to Date Attendance

                JArray dataYearToDateAttendance = (JArray)responseLoginData.GetValue("Table5");
                // Cleared first, so after this call the collection holds at most one item. An
                // empty Table5 leaves it empty and sets the shared year-to-date model to null.
                YearToDateAttendanceCollection.Clear();
                if (dataYearToDateAttendance.Count == 0)
                {
                    Global.yearToDateAttendanceData = null;
                }
                else
                {
                    // The whole Table5 array, not a single row, is handed to the model
                    // constructor, and the same object is stored both globally and in this
                    // instance's collection.
                    Global.yearToDateAttendanceData = new YearToDateAttendanceModel(dataYearToDateAttendance);
                    YearToDateAttendanceCollection.Add(Global.yearToDateAttendanceData);
                }

                // The whole parsed response is returned, including tables this method does not
                // read.
                return responseLoginData;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, $"{nameof(GetAttendanceDetail)} failed!");
                DependencyService.Get<IProgressInterface>().Hide();

                // Any failure yields an empty JObject rather than null, so a caller that reads it
                // finds no tables instead of a null reference.
                JObject result = new JObject();
                return result;
            }
        }

        /// <summary>
        /// This collection is filled by GetAttendanceDetail from "Table5". The percentage methods
        /// below index item 0 and throw on an empty collection.
        /// </summary>
        private ObservableCollection<YearToDateAttendanceModel> YearToDateAttendanceCollection = new ObservableCollection<YearToDateAttendanceModel>();
        /// <summary>
        /// Returns PresentMarks as a percentage of TotalMarks: a total of 200 and 180 present give
        /// 18000 / 200 = 90. Both parses write to one variable, and a failed TryParse sets it to 0,
        /// so a non-numeric mark reads as 0 and a zero total gives infinity or NaN.
        /// </summary>
        public double Present_Percentage()
        {
            double totalMarks = 0;
            double.TryParse(YearToDateAttendanceCollection[0].TotalMarks, out totalMarks);
            double total = totalMarks;
            double.TryParse(YearToDateAttendanceCollection[0].PresentMarks, out totalMarks);
            double presentMarks = totalMarks;
            return ((presentMarks * 100) / total);

        }
        /// <summary>
        /// Authorised absence percentage, computed from AbsentMarks. A null or non-numeric mark
        /// reads as 0. A zero total gives infinity, or NaN when the count is also 0.
        /// </summary>
        public double Authorized_Absent_Percentage()
        {
            double.TryParse(YearToDateAttendanceCollection[0].TotalMarks, out double total);
            double.TryParse(YearToDateAttendanceCollection[0].AbsentMarks, out double aAbsent);
            return ((aAbsent * 100) / total);
        }
        /// <summary>
        /// Unauthorised absence percentage, computed from UAbsentMarks. Parsing and zero-total
        /// behaviour are the same as above.
        /// </summary>
        public double Unauthorized_Absent_Percentage()
        {
            double.TryParse(YearToDateAttendanceCollection[0].TotalMarks, out double total);
            double.TryParse(YearToDateAttendanceCollection[0].UAbsentMarks, out double uaAbsent);
            return ((uaAbsent * 100) / total);
        }

        /// <summary>
        /// Same formula with NotTakenMarks: 10 not taken out of 200 gives 5.
        /// </summary>
        public double NotTaken_Percentage()
        {
            double.TryParse(YearToDateAttendanceCollection[0].TotalMarks, out double total);
            double.TryParse(YearToDateAttendanceCollection[0].NotTakenMarks, out double notTaken);
            return ((notTaken * 100) / total);
        }

        /// <summary>
        /// Same formula with LateMarks: 30 late out of 200 gives 15, and a late count of 0 gives 0
        /// whenever the total is not zero.
        /// </summary>
        public double Late_Percentage()
        {
            double.TryParse(YearToDateAttendanceCollection[0].TotalMarks, out double total);
            double.TryParse(YearToDateAttendanceCollection[0].LateMarks, out double late);
            return ((late * 100) / total);
        }
    }
}
