/*
 * Talks to the school's web service to fetch the selected student's announcements, resolve an
 * attachment to a file name, and delete announcements. Each call reads the selected school from
 * Settings and gets that school's base URL from Constant.GetBaseUrl. It sends the bearer token and
 * a ContactID header, and adds ProxyType and SchoolID headers only when Settings.IsPrivateSchool
 * is set. Most failures become a neutral result (an empty collection, an empty string or false)
 * instead of an exception.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class AnnouncementListingDataAccess
    {
        /// <summary>
        /// Returns the announcements for the selected student with their attachments attached; the
        /// caller passes the token in, while the other two methods fetch their own.
        /// </summary>
        public async Task<ObservableCollection<AnnouncementListModel>> GetAnnouncementList(string token)
        {
            // Turns RestSharp's callback-style ExecuteAsync into an awaitable task: the callback
            // sets the result, and the await further down then resumes.
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();

            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                // Settings must already hold both the selected school and the selected student as
                // JSON; a missing or malformed value throws here, is caught, and gives an empty
                // list.
                SelectChildModel selectedStudent = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string studentId = selectedStudent.studentID;
                string baseURL = await Constant.GetBaseUrl(schoolInfo.SchoolID);
                string endPoint = Constant.ANNOUNCEMENT_LIST + Settings.userID;

                RestClient restClient = new RestClient(baseURL);
                RestRequest mRestRequest = new RestRequest(endPoint, Method.POST);
                mRestRequest.AddHeader("Authorization", "Bearer " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                mRestRequest.RequestFormat = DataFormat.Json;
                mRestRequest.AddBody(studentId);

                restClient.ExecuteAsync(mRestRequest, restResponse => {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "GetAnnouncementList failed!");
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                // This completes only after the callback runs; a transport error is logged there,
                // but the response is still returned and parsed.
                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);

                // The response holds two arrays: Table with announcements and Table1 with
                // attachments. If a key is missing the array is null and the foreach throws, so
                // the caller gets an empty collection.
                JObject obj = JObject.Parse(response.Content);
                JArray attachmentAJA = (JArray)obj.GetValue("Table");
                ObservableCollection<AnnouncementListModel> announcementList = new ObservableCollection<AnnouncementListModel>();
                foreach (var jToken in attachmentAJA)
                {
                    AnnouncementListModel model = new AnnouncementListModel(jToken);
                    model.From = schoolInfo.SchoolName;
                    announcementList.Add(model);
                }
                ObservableCollection<AnnouncementAttachmentModel> attachmentList = new ObservableCollection<AnnouncementAttachmentModel>();
                JArray attachmentAJA2 = (JArray)obj.GetValue("Table1");
                foreach (var jToken in attachmentAJA2)
                {
                    attachmentList.Add(new AnnouncementAttachmentModel(jToken));
                }

                // Attachments are matched to announcements by AnnouncementID, and the order of
                // Table is kept; nothing is sorted. For example, attachments with IDs 5, 5 and 7
                // put two attachments on announcement 5 and one on announcement 7, and an
                // attachment whose ID matches no announcement is dropped.
                ObservableCollection<AnnouncementListModel> sortedEvents = new ObservableCollection<AnnouncementListModel>();
                foreach (var currentEvent in announcementList)
                {
                    foreach (var attachment in attachmentList)
                    {
                        if (attachment.AnnouncementID == currentEvent.AnnouncementID)
                        {
                            currentEvent.AttachmentList.Add(attachment);
                        }
                    }
                    sortedEvents.Add(currentEvent);
                }

                return sortedEvents;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, "GetAnnouncementList failed!");
                // Any failure, including content that cannot be parsed, returns an empty
                // collection instead of throwing.
                return new ObservableCollection<AnnouncementListModel>();
            }
        }

        /// <summary>
        /// Asks the server for the file name of one attachment and returns an empty string on a
        /// non-success status or on any exception.
        /// </summary>
        public async Task<string> GetFile(string AttachmentID, string attachmentType)
        {
            try
            {
                SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

                string baseURL = await Constant.GetBaseUrl(schoolInfo.SchoolID);

                var client = new RestClient(baseURL + Constant.ANNOUNCEMENT_GET_FILE);
                client.Timeout = -1;
                var request = new RestRequest(Method.POST);
                request.AddHeader("Content-type", "application/json");
                var token = await DataAccess.GetToken(false);
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                GetFileRequestModel getFileRequest = new GetFileRequestModel();
                getFileRequest.ID = AttachmentID;
                getFileRequest.Type = attachmentType;

                // The two arguments are sent as a JSON object with the properties ID and Type.
                request.AddParameter("application/json", JsonConvert.SerializeObject(getFileRequest), ParameterType.RequestBody);
                IRestResponse response = await client.ExecuteTaskAsync(request);
                LogHelper.LogWebServiceResponse(response, false);
                if (!response.IsSuccessful)
                {
                    return "";
                }
                // The service returns a JSON string, so the quote characters are stripped: a body
                // of "report.pdf" in quotes becomes report.pdf.
                string fileName = response.Content.Replace("\"", "");
                return fileName;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, "GetFile failed!");
                return "";
            }
        }

        /// <summary>
        /// Deletes the announcements named in announcementIDs and reports whether the server
        /// answered with a success status. Reading Settings, resolving the base URL and getting the
        /// token all run before the try block, so failures there reach the caller instead of
        /// returning false.
        /// </summary>
        public async Task<bool> RemoveAnnouncements(string announcementIDs)
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string baseURL = await Constant.GetBaseUrl(schoolInfo.SchoolID);

            var restClient = new RestClient(baseURL);
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            var token = await DataAccess.GetToken(false);
            try
            {
                RestRequest mRestRequest = new RestRequest(Constant.ANNOUNCEMENT_REMOVE + Settings.userID, Method.DELETE);
                mRestRequest.AddHeader("Content-type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer  " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolInfo.SchoolID);
                }

                mRestRequest.RequestFormat = DataFormat.Json;
                mRestRequest.AddBody(announcementIDs);

                // On a transport error, the callback hides the progress indicator obtained through
                // DependencyService and then passes the response on.
                restClient.ExecuteAsync(mRestRequest, restResponse => {
                    if (restResponse.ErrorException != null)
                    {
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    taskCompletionSource.SetResult(restResponse);
                });

                var jResponse = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(jResponse, false);

                return jResponse.IsSuccessful;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, "RemoveAnnouncements");
                return false;
            }
        }
        /// <summary>
        /// The request body for GetFile, serialized to JSON with the properties ID and Type.
        /// </summary>
        public class GetFileRequestModel
        {
            public string ID { get; set; }
            public string Type { get; set; }
        }
    }
}
