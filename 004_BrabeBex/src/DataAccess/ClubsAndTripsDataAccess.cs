/*
 * Fetches and updates the selected student's clubs and trips data over HTTP. It covers club detail
 * with its schedule, instalments, charges and attachments, the running-balance view, outstanding
 * balances, the enrolled, available and waiting-list listings, reservations and enrolment checks.
 * Each method reads the current student, parent and school from Settings, which hold
 * JSON-serialised models, so those settings must be filled before any call. Plain reads go through
 * DataAccess.GetRequestHavingJSONContentTypeWithNoParameter and turn named JSON arrays into model
 * objects. Calls that need a body or school-specific headers build a RestSharp request and bridge
 * its callback into a Task with a TaskCompletionSource. Failures are mostly logged with Serilog
 * and reported as null, false or 0 rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.ClubsAndTrips;
using Xamarin.Forms;
using Serilog;
using System.Net;
using System.Net.NetworkInformation;
using BrabeBex.Models.Store;
using System.Linq;
using BrabeBex.Models.QuickTopup;

namespace BrabeBex.DataAccess
{
    /// <summary>
    /// Holds no fields; every method deserialises what it needs from Settings on each call, so a
    /// change to the selected student or school takes effect on the next call without resetting
    /// anything here.
    /// </summary>
    class ClubsAndTripsDataAccess
    {
        /// <summary>
        /// Returns the full detail of one club for the selected student, or null when there is no
        /// token, when the response has no ClubInformation, or when any step throws. Which extra
        /// lists get filled depends on the club's Price value, while attachments are read for every
        /// price type.
        /// </summary>
        public async Task<AvailableClubsAndTripsDetailModel> GetAvailableClubsListingDetail(string ClubId, bool shouldDownloadAttachmentData = true)
        {
            try
            {
                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // Path order is club, user, then student. For example, club "12", user "5" and
                // student "9" append "12/5/9?shouldDownloadAttachmentData=True", because a bool
                // interpolates as True or False.
                string endPoint = Constant.AVAILABLE_CLUBS_AND_TRIPS_DETAIL + ClubId + "/" + Settings.userID + "/" + selectChildModel.studentID + $"?shouldDownloadAttachmentData={shouldDownloadAttachmentData}";
                string accessToken = await DataAccess.GetToken(false);


                // A null token skips the request entirely and falls through to the final return
                // null.
                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);

                    // GetValue yields null for a missing property, and casting that null to JArray
                    // stays null. A property of another JSON type makes the cast throw, which the
                    // catch turns into null.
                    JArray availableClubsArray = (JArray)parsedResponse.GetValue("ClubInformation");


                    if (availableClubsArray != null)
                    {
                        AvailableClubsAndTripsDetailModel detainModel = new AvailableClubsAndTripsDetailModel();
                        // Only the first element of ClubInformation is used. An empty array throws
                        // on the [0] index and the whole method returns null through the catch.
                        detainModel.Parse(availableClubsArray[0]);


                        // Schedule rows are nested inside the first club object, whereas
                        // instalments, charges and attachments are top-level arrays of the
                        // response.
                        var clubschedule = availableClubsArray[0]["ClubSchedule"];
                        if (clubschedule != null)
                        {
                            // A fresh collection replaces ClubSchedule only when the key exists.
                            // Otherwise the property keeps whatever Parse or the model's
                            // initialiser left there.
                            ObservableCollection<ClubsAndTripsRunningBalanceModel> NewList = new ObservableCollection<ClubsAndTripsRunningBalanceModel>();
                            foreach (var item in clubschedule)
                            {
                                ClubsAndTripsRunningBalanceModel newItem = new ClubsAndTripsRunningBalanceModel();
                                newItem.Parse(item);
                                NewList.Add(newItem);
                            }
                            detainModel.ClubSchedule = NewList;
                        }


                        //If instalment
                        if (detainModel.Price == "Instalment")
                        {
                            // Instalments are appended to ClubInstalmentList, so that list must
                            // already exist after construction. If it did not, the resulting
                            // exception would make the whole detail come back as null.
                            JArray installmentsArray = (JArray)parsedResponse.GetValue("ClubInstalments");

                            if (installmentsArray != null && installmentsArray.Count > 0)
                            {
                                foreach (var item in installmentsArray)
                                {
                                    ClubInstalmentDetails newItem = new ClubInstalmentDetails();
                                    newItem.Parse(item);
                                    detainModel.ClubInstalmentList.Add(newItem);
                                }
                            }

                        }
                        //If Running balance
                        else if (detainModel.Price == "RunningBalance")
                        {
                            // Charges are read only when Price is exactly "RunningBalance". The
                            // comparison is case-sensitive, so any other spelling loads neither
                            // charges nor instalments.
                            JArray chargesArray = (JArray)parsedResponse.GetValue("ClubCharges");

                            if (chargesArray != null && chargesArray.Count > 0)
                            {
                                for (int i = 0; i < chargesArray.Count; i++)
                                {

                                    ClubCharges newItem = new ClubCharges();
                                    newItem.Parse(chargesArray[i]);
                                    // Charges flagged as default get a fixed colour string in
                                    // SelectedColour. Other charges keep whatever value Parse gave
                                    // them.
                                    if (newItem.IsDefault)
                                    {
                                        newItem.SelectedColour = "#7ee060";
                                    }

                                    // Labels follow response order: index 0 gives "A", 25 gives
                                    // "Z" and 26 gives "AA". Reordering the array therefore
                                    // relabels the charges.
                                    newItem.BulletPoint = GetColumnName(i);



                                    detainModel.clubCharges.Add(newItem);
                                }
                            }
                        }

                        // Attachments are parsed from whatever the server returns, whatever value
                        // shouldDownloadAttachmentData was given. An absent array leaves
                        // ClubAttachmentList as constructed.
                        JArray clubAttachmentArray = (JArray)parsedResponse.GetValue("ClubAttachmentList");

                        //If  club attachment
                        if (clubAttachmentArray != null)
                        {
                            for (int i = 0; i < clubAttachmentArray.Count; i++)
                            {

                                ClubAttachment newItem = new ClubAttachment();
                                newItem.Parse(clubAttachmentArray[i]);
                                detainModel.ClubAttachmentList.Add(newItem);
                            }
                        }

                        return detainModel;
                    }
                }
            }
            catch (Exception e)
            {
                // Deserialisation, network, cast and parse failures all end here, so callers
                // cannot tell them apart from a plain absence of data.
                Log.Logger.Error(e, "GetAvailableClubsListingDetail failed!");
                return null;
            }
            return null;
        }

        /// <summary>
        /// Sends a GET for the club, student and user (in that path order) and returns the response
        /// body read as a boolean. The Settings reads and the base-URL lookup run before the try,
        /// so exceptions from them reach the caller instead of becoming false.
        /// </summary>
        public async Task<bool> CheckAndEnrollStudnets(string ClubId)
        {

            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            SelectChildModel selectedStudentData = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            // The base URL is resolved per school id, so requests go to the host for the school
            // currently stored in SelectedSchoolDetails.
            string BaseUrl = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var client = new RestClient(BaseUrl);
            var endPoint = Constant.CHECK_AND_ENROLL_STUDENTS + ClubId + "/" + selectedStudentData.studentID + "/" + Settings.userID;
            // The TaskCompletionSource turns RestSharp's callback-style ExecuteAsync into
            // something awaitable. The callback must call SetResult exactly once, or the await
            // below never completes.
            var completionSource = new TaskCompletionSource<IRestResponse>();

            try
            {
                string accessToken = await DataAccess.GetToken(false);

                if (accessToken != null)
                {
                    var request = new RestRequest(endPoint, Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", "Bearer  " + accessToken);
                    request.AddHeader("ContactID", Settings.userID);
                    // Private schools add ProxyType and SchoolID headers. The school id is the
                    // same one used to pick the base URL.
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }

                    request.RequestFormat = DataFormat.Json;

                    // ExecuteAsync is not awaited and returns at once; the lambda runs when the
                    // response arrives. On a transport error ErrorException is set and the
                    // response still resolves the task, so the await below does not throw for it.
                    client.ExecuteAsync(request, restResponse =>
                    {

                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "CheckAndEnrollStudnets failed!");
                        }
                        completionSource.SetResult(restResponse);
                    });

                    var response = await completionSource.Task;
                    LogHelper.LogWebServiceResponse(response);

                    // Convert.ToBoolean on a string accepts "True" or "False" in any case,
                    // ignoring surrounding whitespace, and returns false for null. Any other body,
                    // such as a JSON object, throws FormatException, and the catch returns false.
                    bool IsStudentsEnrolled = Convert.ToBoolean(response.Content);

                    return IsStudentsEnrolled;
                }
                // Without a token no request is sent and the answer is false.
                return false;

            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "CheckAndEnrollStudnets failed!");
                return false;
            }

        }

        /// <summary>
        /// POSTs the reservation object as JSON and reports only whether the HTTP call succeeded;
        /// the response body is not read. Setup before the try (settings and base URL) can throw to
        /// the caller.
        /// </summary>
        public async Task<bool> ReserveWraparoundClub(WraparoundClubReservations ob)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string BaseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            var client = new RestClient(BaseUrl);
            var completionSource = new TaskCompletionSource<IRestResponse>();

            try
            {

                string accessToken = await DataAccess.GetToken(false);

              
                RestRequest request = new RestRequest(Constant.WraparoundClubReservation, Method.POST);
                // Each request carries the bearer token and the parent id as ContactID, the same
                // header set used by the other RestSharp calls here.
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;

                // AddBody serialises the object according to RequestFormat, which is why the
                // format is set on the line before.
                request.AddBody(ob);
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "ReserveWraparoundClub");
                        // On a transport error the callback also hides the platform progress
                        // indicator, obtained through DependencyService, before the task resolves
                        // with the failed response.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    completionSource.SetResult(restResponse);

                });

                var response = await completionSource.Task;
                LogHelper.LogWebServiceResponse(response);
                // IsSuccessful is true only for a completed response with a 2xx status, so both
                // transport errors and error status codes give false.
                return response.IsSuccessful;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "ReserveWraparoundClub");
                return false;
            }
        }
        /// <summary>
        /// Same POST pattern as ReserveWraparoundClub, sending the student's club schedule to the
        /// schedule-saving endpoint and returning only HTTP success.
        /// </summary>
        public async Task<bool> SaveStudentClubSchedule(StudentClubsAndTripsSchedule ob)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string BaseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            var client = new RestClient(BaseUrl);
            var completionSource = new TaskCompletionSource<IRestResponse>();

            try
            {

                string accessToken = await DataAccess.GetToken(false);

              

                RestRequest request = new RestRequest(Constant.SAVE_STUDENT_CLUB_SCHEDULES, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;

                // The schedule object becomes the JSON body; its shape is whatever the serializer
                // produces from StudentClubsAndTripsSchedule's public members.
                request.AddBody(ob);
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {

                        Log.Logger.Error(restResponse.ErrorException, "SaveStudentClubSchedule");
                        // Hiding the progress indicator here means a caller that showed it need
                        // not hide it again after a transport failure.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    completionSource.SetResult(restResponse);

                });

                var response = await completionSource.Task;
                LogHelper.LogWebServiceResponse(response);

                // Non-2xx statuses give false even when the server sent a body explaining the
                // error; that body is only logged by LogWebServiceResponse.
                return response.IsSuccessful;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "SaveStudentClubSchedule");
                return false;
            }
        }
        /// <summary>
        /// Same POST pattern again, sending the student's club preferences and returning only HTTP
        /// success.
        /// </summary>
        public async Task<bool> SaveStudentClubPreferences(StudentClubsAndTripsPreferences ob)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string BaseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            var client = new RestClient(BaseUrl);
            var completionSource = new TaskCompletionSource<IRestResponse>();

            try
            {

                string accessToken = await DataAccess.GetToken(false);

               
                RestRequest request = new RestRequest(Constant.SAVE_STUDENT_CLUB_PREFERENCES, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + accessToken);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;

                // The preferences object becomes the JSON body.
                request.AddBody(ob);

                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "SaveStudentClubPreferences failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    completionSource.SetResult(restResponse);

                });

                var response = await completionSource.Task;
                LogHelper.LogWebServiceResponse(response);

                // The result reflects only the HTTP outcome, not any content returned.
                return response.IsSuccessful;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "SaveStudentClubPreferences failed!");
                return false;
            }
        }


        #region Running Balance
        /// <summary>
        /// Calls the same detail endpoint as GetAvailableClubsListingDetail but keeps only
        /// running-balance data: the buying option and cost of the first club, the student's saved
        /// preferences and schedule, and lettered charges. It returns null for a null or empty
        /// token, and for any exception.
        /// </summary>
        public async Task<StudentClubsAndTripsPreferences.EnrolledRunningBalanceClubDetails> GetRunningClubDetails(string clubID, bool shouldDownloadAttachmentData = true)
        {
            try
            {
                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string endPoint = Constant.AVAILABLE_CLUBS_AND_TRIPS_DETAIL + clubID + "/" + Settings.userID + "/" + selectChildModel.studentID + $"?shouldDownloadAttachmentData={shouldDownloadAttachmentData}";
                string accessToken = await DataAccess.GetToken(false);
                // Unlike the other read methods, which test only for null, an empty token is
                // rejected here too.
                if (!string.IsNullOrEmpty(accessToken))
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);
                    StudentClubsAndTripsPreferences.EnrolledRunningBalanceClubDetails detailsModel = new StudentClubsAndTripsPreferences.EnrolledRunningBalanceClubDetails();

                    JArray clubInfoArray = (JArray)parsedResponse.GetValue("ClubInformation");
                    // A missing or empty ClubInformation array makes the [0] index throw, and the
                    // catch returns null. Both values are converted through the token's
                    // IConvertible implementation.
                    detailsModel.MCASBuyingOption = Convert.ToInt32(clubInfoArray[0]["MCASBuyingOption"]);
                    detailsModel.Cost = Convert.ToDouble(clubInfoArray[0]["Cost"]);

                    JArray studentClubPreferencesArray = (JArray)parsedResponse.GetValue("StudentClubPreferences");
                    // A missing StudentClubPreferences array makes Count throw, which ends in
                    // null. An empty array just leaves StudentClubPreferences unset, and only the
                    // first preference row is used.
                    if (studentClubPreferencesArray.Count > 0)
                    {
                        StudentClubsAndTripsPreferences model = new StudentClubsAndTripsPreferences();
                        model.Parse(studentClubPreferencesArray[0]);
                        detailsModel.StudentClubPreferences = model;
                    }

                    JArray studentClubScheduleArray = (JArray)parsedResponse.GetValue("StudentClubSchedule");
                    // The same rule applies to the schedule: a missing array gives null for the
                    // whole call, and an empty one leaves StudentClubSchedule unset.
                    if (studentClubScheduleArray.Count > 0)
                    {
                        ObservableCollection<ClubsAndTripsRunningBalanceModel> NewList = new ObservableCollection<ClubsAndTripsRunningBalanceModel>();
                        foreach (var item in studentClubScheduleArray)
                        {
                            ClubsAndTripsRunningBalanceModel newItem = new ClubsAndTripsRunningBalanceModel();
                            newItem.Parse(item);
                            NewList.Add(newItem);
                        }

                        detailsModel.StudentClubSchedule = NewList;
                    }

                    JArray chargesArray = (JArray)parsedResponse.GetValue("ClubCharges");

                    if (chargesArray != null && chargesArray.Count > 0)
                    {
                        for (int i = 0; i < chargesArray.Count; i++)
                        {

                            ClubCharges newItem = new ClubCharges();
                            newItem.Parse(chargesArray[i]);
                            // Charges get the same A, B, C lettering as in the detail view. No
                            // default-charge colour is applied here.
                            newItem.BulletPoint = GetColumnName(i);
                            detailsModel.clubCharges.Add(newItem);
                        }
                    }

                    return detailsModel;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetRunningClubDetails failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches every outstanding balance for the selected student and returns the row whose
        /// ClubID matches clubID. An empty Table or an empty clubID gives null, and no token check
        /// is made before the request.
        /// </summary>
        public async Task<OutstandingBalanceModel> GetClubOutstandingBalance(string clubID)
        {
            try
            {
                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string studentId = selectChildModel.studentID;
                string accessToken = await DataAccess.GetToken(false);
                JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.FIND_OUTSTANDING_BALANCES + studentId, accessToken);

                JArray passesArray = (JArray)parsedResponse.GetValue("Table");
                // A response without a Table array makes Count throw, which the catch turns into
                // null.
                if (passesArray.Count > 0)
                {
                    if (!string.IsNullOrEmpty(clubID))
                    {
                       
                        // Matching compares the token's text exactly, so clubID "7" matches ClubID
                        // 7 but "07" does not. A row without ClubID makes ToString throw and ends
                        // in null. When nothing matches, passValue is null and is handed to Parse
                        // as it is.
                        var passValue = passesArray.Children<JObject>().FirstOrDefault(x => ((JObject)x)["ClubID"].ToString() == clubID);

              


                        OutstandingBalanceModel obutstandingModel = new OutstandingBalanceModel();
                        obutstandingModel.Parse(passValue);
                        return obutstandingModel;
                    }

                    return null;
                }
                return null;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetClubOutstandingBalance failed!");
                return null;
            }
        }


        #endregion





        #region Search Club Listing
        /// <summary>
        /// Lists the clubs the selected student is enrolled in for one group type, one
        /// StudentsClubsAndTrips per row of Table. An empty Table gives an empty collection, while
        /// a missing token, a missing Table or an error gives null.
        /// </summary>
        public async Task<ObservableCollection<StudentsClubsAndTrips>> GetEnrolledGroupType(int type)
        {
            try
            {
                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // The path is the constant, then the student id, "/", and the type. For example,
                // student "9" with type 2 appends "9/2".
                string endPoint = Constant.ENROLLED_GROUP_TYPE + selectChildModel.studentID + "/" + type.ToString();

                string accessToken = await DataAccess.GetToken(false);

                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);

                    JArray studentClubsAndTripsArray = (JArray)parsedResponse.GetValue("Table");

                    if (studentClubsAndTripsArray != null)
                    {
                        ObservableCollection<StudentsClubsAndTrips> enrolledClubs = new ObservableCollection<StudentsClubsAndTrips>();

                        foreach (var item in studentClubsAndTripsArray)
                        {
                            StudentsClubsAndTrips newAvailableClubsAndTrips = new StudentsClubsAndTrips();

                            newAvailableClubsAndTrips.Parse(item);
                            enrolledClubs.Add(newAvailableClubsAndTrips);
                        }

                        return enrolledClubs;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetEnrolledGroupType failed!");
                return null;
            }
            return null;
        }

        /// <summary>
        /// The endpoint constant ends in "/", so the student id follows it directly, as for the
        /// enrolled and waiting-list ones.
        /// </summary>
        public async Task<ObservableCollection<AvailableClubsAndTripsModel>> GetAvailableGroupType(int type)
        {
            // Same shape as GetEnrolledGroupType, but rows are parsed into
            // AvailableClubsAndTripsModel. The null and empty rules are the same: no token or no
            // Table gives null, and an empty Table gives an empty collection.
            try
            {

                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // The type is appended as its decimal text, so the server receives the integer
                // group type directly.
                string endPoint = Constant.AVAILABLE_GROUP_TYPE + selectChildModel.studentID + "/" + type.ToString();

                string accessToken = await DataAccess.GetToken(false);

                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);

                    JArray availableClubsArray = (JArray)parsedResponse.GetValue("Table");

                    if (availableClubsArray != null)
                    {
                        ObservableCollection<AvailableClubsAndTripsModel> AvailableClubs = new ObservableCollection<AvailableClubsAndTripsModel>();
                        foreach (var item in availableClubsArray)
                        {
                            AvailableClubsAndTripsModel newAvailableClubs = new AvailableClubsAndTripsModel();
                            newAvailableClubs.Parse(item);
                            AvailableClubs.Add(newAvailableClubs);
                        }

                        return AvailableClubs;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetAvailableGroupType failed!");
                return null;
            }
            return null;
        }

        /// <summary>
        /// Lists waiting-list entries for a group type. Rows are parsed with Parse(item, true), the
        /// same overload used for the other waiting-list calls and unlike the enrolled listing.
        /// </summary>
        public async Task<ObservableCollection<StudentsClubsAndTrips>> GetWaitingListGroupType(int type)
        {
            try
            {

                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // Path order is student, then type, matching the other group-type listings.
                string endPoint = Constant.WAITING_LIST_GROUP_TYPE + selectChildModel.studentID + "/" + type.ToString();

                string accessToken = await DataAccess.GetToken(false);

                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);
                    JArray waitinglistClubsAndTripsArray = (JArray)parsedResponse.GetValue("Table");

                    if (waitinglistClubsAndTripsArray != null)
                    {
                        ObservableCollection<StudentsClubsAndTrips> waitingListClubsAndTrips = new ObservableCollection<StudentsClubsAndTrips>();
                        foreach (var item in waitinglistClubsAndTripsArray)
                        {
                            StudentsClubsAndTrips newAvailableClubsAndTrips = new StudentsClubsAndTrips();

                            newAvailableClubsAndTrips.Parse(item, true);
                            waitingListClubsAndTrips.Add(newAvailableClubsAndTrips);
                        }

                        return waitingListClubsAndTrips;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetWaitingListGroupType failed!");
                return null;
            }
            return null;
        }
        /// <summary>
        /// Turns a zero-based index into spreadsheet-style letters of at most two characters. For
        /// example, 27/26 = 1 gives 'A' + 1 - 1 = 'A' and 27 % 26 = 1 gives 'B', so the result is
        /// "AB"; 52 gives "BA" and 675 gives "ZZ".
        /// </summary>
        private static string GetColumnName(int index)
        {
            string columnName = "";
            if (index >= 26) // If the index is greater than or equal to 26, we need to handle the multi-letter case
            {
                columnName += (char)('A' + (index / 26) - 1); // Calculate the first letter
            }
            columnName += (char)('A' + (index % 26)); // Calculate the last letter
            return columnName;
        }
        #endregion

        /// <summary>
        /// Asks the server to add the student to the club's waiting list, with the path in club,
        /// student, user order. It returns true when the response contains a Table array; the rows
        /// are parsed but not returned to the caller.
        /// </summary>
        public async Task<bool> AddToClubWaitingList(string clubID)
        {
            try
            {

                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string endPoint = Constant.CLUBS_AND_TRIPS_ADDTOCLUBWAITINGLIST + clubID + "/" + selectChildModel.studentID + "/" + Settings.userID;

                string accessToken = await DataAccess.GetToken(false);

                // A null token gives false without sending anything.
                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);
                    JArray waitinglistClubsAndTripsArray = (JArray)parsedResponse.GetValue("Table");

                    // The presence of Table, even an empty one, is what counts as success here.
                    if (waitinglistClubsAndTripsArray != null)
                    {
                        ObservableCollection<StudentsClubsAndTrips> waitingListClubsAndTrips = new ObservableCollection<StudentsClubsAndTrips>();
                        foreach (var item in waitinglistClubsAndTripsArray)
                        {
                            StudentsClubsAndTrips newAvailableClubsAndTrips = new StudentsClubsAndTrips();

                            newAvailableClubsAndTrips.Parse(item, true);
                            waitingListClubsAndTrips.Add(newAvailableClubsAndTrips);
                        }

                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "AddToClubWaitingList failed!");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Fetches the student's waiting-list entries for a group type and parses them like
        /// GetWaitingListGroupType. It returns null for no token, a missing Table or an error.
        /// </summary>
        public async Task<ObservableCollection<StudentsClubsAndTrips>> GetClubWaitingList(int groupType)
        {
            try
            {

                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // Unlike the group-type listings, this inserts an explicit "/" between the
                // endpoint constant and the student id.
                string endPoint = Constant.CLUBS_AND_TRIPS_FINDCLUBWAITINGLIST + "/" + selectChildModel.studentID + "/" + groupType.ToString();

                string accessToken = await DataAccess.GetToken(false);

                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);
                    JArray waitinglistClubsAndTripsArray = (JArray)parsedResponse.GetValue("Table");

                    if (waitinglistClubsAndTripsArray != null)
                    {
                        ObservableCollection<StudentsClubsAndTrips> waitingListClubsAndTrips = new ObservableCollection<StudentsClubsAndTrips>();
                        foreach (var item in waitinglistClubsAndTripsArray)
                        {
                            StudentsClubsAndTrips newAvailableClubsAndTrips = new StudentsClubsAndTrips();

                            newAvailableClubsAndTrips.Parse(item, true);
                            waitingListClubsAndTrips.Add(newAvailableClubsAndTrips);
                        }

                        return waitingListClubsAndTrips;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetClubWaitingList failed!");
                return null;
            }
            return null;
        }

        /// <summary>
        /// Requests removal from the waiting list, with the path in club then student order. It
        /// returns true only when the helper yields a null JObject; any parsed body, a missing
        /// token or an exception gives false.
        /// </summary>
        public async Task<bool> RemoveFromClubWaitingList(int clubID)
        {

            try
            {


                SelectChildModel selectChildModel = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                // clubID is an int here, while AddToClubWaitingList takes a string, so callers
                // convert accordingly.
                string endPoint = Constant.CLUBS_AND_TRIPS_REMOVEFROMCLUBWAITINGLIST + "/" + clubID.ToString() + "/" + selectChildModel.studentID;

                string accessToken = await DataAccess.GetToken(false);

                if (accessToken != null)
                {

                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);

                    if (parsedResponse == null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "RemoveFromClubWaitingList failed!");
                return false;
            }
            return false;

        }

        /// <summary>
        /// Checks the club, student and user combination (in that path order) and returns true only
        /// for a 2xx response whose body parses as true. All setup runs inside the try, so every
        /// failure becomes false.
        /// </summary>
        public async Task<bool> CheckClubReservation(int clubID)
        {
            string accessToken;
            string endPoint;
            RestRequest request;
            IRestResponse response;
            try
            {
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                string baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(baseUrl);
                var completionSource = new TaskCompletionSource<IRestResponse>();
                SelectChildModel selectedStudentData = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

                accessToken = await DataAccess.GetToken(false);


                endPoint = Constant.CHECK_CLUB_RESERVATION + clubID.ToString() + "/" + selectedStudentData.studentID + "/" + Settings.userID;

                // The braces after this line only group the request setup and have no effect on
                // control flow.
                request = new RestRequest(endPoint, Method.GET);
                {
                    request.AddHeader("Content-Type", "application/json");
                    request.AddHeader("Authorization", "Bearer " + accessToken);
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolData.SchoolID);
                    }
                    request.RequestFormat = DataFormat.Json;

                    client.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "CheckClubReservation failed!");
                            // A transport error also hides the progress indicator before the task
                            // resolves.
                            DependencyService.Get<IProgressInterface>().Hide();
                        }

                        completionSource.SetResult(restResponse);
                    });

                    response = await completionSource.Task;
                    LogHelper.LogWebServiceResponse(response);

                    // The && short-circuits, so Boolean.Parse runs only on successful responses. A
                    // successful but non-boolean body throws FormatException and returns false
                    // through the catch.
                    return (response.IsSuccessful && Boolean.Parse(response.Content));
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "CheckClubReservation failed!");
                return false;
            }

        }

        /// <summary>
        /// Returns the first basket reservation id for the user, with 0 meaning none. That covers a
        /// missing token, a first row without BasketClubReservationID, and a missing or empty
        /// BasketReservations array, where the [0] index throws and is caught.
        /// </summary>
        public async Task<int> GetClubReservation()
        {
            try
            {
                string endPoint = Constant.GET_CLUB_RESERVATION + Settings.userID;
                string accessToken = await DataAccess.GetToken(false);
                if (accessToken != null)
                {
                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);

                    JArray reservationArray = (JArray)parsedResponse.GetValue("BasketReservations");
                    // SelectToken returns null when the property is absent, which leads to the 0
                    // result below. Only the first reservation row is ever read.
                    var ClubBasketId = reservationArray[0].SelectToken("BasketClubReservationID");
                    if (ClubBasketId != null)
                    {
                        // Conversion goes through the token's IConvertible implementation, so both
                        // a numeric value and a numeric string convert. Non-numeric text throws
                        // and gives 0.
                        var ClubBasketID = Convert.ToInt32(ClubBasketId);
                        return ClubBasketID;
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "GetClubReservation failed!");
                return 0;
            }
        }

        /// <summary>
        /// Sends the removal request for a reservation id and discards the response. Every
        /// exception is logged and swallowed, so the returned task completes normally whatever the
        /// outcome.
        /// </summary>
        public async Task RemoveClubReservation(int reservationID)
        {
            try
            {
                // The id is appended directly to the endpoint constant as decimal text, with no
                // separator added here.
                string endPoint = Constant.REMOVE_CLUB_RESERVATION + reservationID.ToString();
                string accessToken = await DataAccess.GetToken(false);
                // With no token nothing is sent, and the method completes silently.
                if (accessToken != null)
                {
                    JObject parsedResponse = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken);
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "RemoveClubReservation failed!");
            }
        }
    }
}
