/*
 * Wraps the messaging endpoints of the school web API. It fetches received and sent message lists,
 * conversation threads with their attachments, staff contacts and user photos, and it sends
 * messages and marks them read. Each call gets a bearer token from DataAccess.GetToken, and the
 * RestSharp calls resolve the selected school's base URL from Settings, adding the ProxyType and
 * SchoolID headers when Settings.IsPrivateSchool is set. RestSharp's callback-style ExecuteAsync
 * is bridged to await through a TaskCompletionSource that the callback completes. State is shared
 * through Global: the unread-message count, the cached conversation and people lists, and the
 * bottom bar page that ShowUnreadMessageCount updates.
 */
using RestSharp;
using BottomBar.XamarinForms;
using BrabeBex.Helpers;
using BrabeBex.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Serilog;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using BrabeBex.Presentation;

namespace BrabeBex.DataAccess
{
    /// <summary>
    /// Has no fields of its own. Everything it reads or writes across calls lives in Settings and
    /// Global, so separate instances see the same caches and counters.
    /// </summary>
    public class MessageDataAccess
    {
        /// <summary>
        /// Get Received Messages Listing
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<RecievedMessagesModel>> GetReceivedMessagesListing()
        {
            try
            {
                // The global unread count is zeroed before anything else can fail. ReadAllMessages
                // calls this method just before ShowUnreadMessageCount, so the badge shows
                // whatever value this call leaves. If the call throws, that value is zero.
                Global.numberOfUnreadMessages = 0;

                ObservableCollection<RecievedMessagesModel> receiveMessagesCollection = new ObservableCollection<RecievedMessagesModel>(); ;
                // A null token skips the request, and the method returns an empty collection
                // rather than null.
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {
                    // The URL is the FIND_MESSAGES prefix followed by the user ID and "/Received".
                    // For user ID 42, the FIND_MESSAGES text is followed by "42/Received".
                    string url = Constant.FIND_MESSAGES + Settings.userID + "/Received";

                    var data = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(url, token, "");

                    // The rows sit under the response's "Table" property. A missing property
                    // yields null and so an empty collection. A non-array value makes the cast
                    // throw, and a null response makes GetValue throw; both are caught below.
                    JArray gettinglist = (JArray)data.GetValue("Table");
                    if (gettinglist != null)
                    {
                        foreach (JObject messageItems in gettinglist)
                        {
                            // Each row is turned into a model by the model's own constructor, one
                            // entry per JSON object in order.
                            var messages = new RecievedMessagesModel(messageItems);
                            receiveMessagesCollection.Add(messages);
                        }
                    }
                }
                return receiveMessagesCollection;
            }
            catch (Exception exception)
            {
                // Failure returns null, while a null token or missing table returns an empty
                // collection, so callers see two different empty outcomes.
                Log.Logger.Error(exception, $"{nameof(GetReceivedMessagesListing)} failed!");
                return null;
            }

        }

        /// <summary>
        /// Get Sent Messages
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<MessageListingModel>> GetSentMessagges()
        {
            try
            {
                // Follows the same flow as GetReceivedMessagesListing but with the "/Sent" suffix
                // and MessageListingModel rows, and it leaves the global unread count untouched.
                ObservableCollection<MessageListingModel> messagesCollection = new ObservableCollection<MessageListingModel>();
                var token = await DataAccess.GetToken(false);

                if (token != null)
                {
                    string url = Constant.FIND_MESSAGES + Settings.userID + "/Sent";

                    var data = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(url, token, "");

                    // A missing "Table" gives an empty collection. A null response or a non-array
                    // value throws and ends in the null return below.
                    JArray gettinglist = (JArray)data.GetValue("Table");
                    if (gettinglist != null)
                    {
                        foreach (JObject messageItems in gettinglist)
                        {
                            var messages = new MessageListingModel(messageItems);
                            messagesCollection.Add(messages);
                        }
                    }
                }
                return messagesCollection;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(GetSentMessagges)} failed!");
                return null;
            }
        }

        /// <summary>
        /// Set Message Status
        /// </summary>
        /// <param name="messageID">messageID</param>
        /// <returns></returns>
        public async Task SetMessageStatus(string messageID)
        {

            // The school details and the base URL are read before the try block, so a failure to
            // deserialize Settings.SelectedSchoolDetails reaches the caller unlogged.
            var selectedSchoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);

            var urlLocal = await Constant.GetBaseUrl(selectedSchoolInfo.SchoolID);
            var client = new RestClient(urlLocal);

            MessageStatus mesageID = new MessageStatus();
            // The caller's messageID string becomes the selectedIDs property of the JSON body
            // unchanged.
            mesageID.selectedIDs = messageID;

            // The task completes only when the RestSharp callback calls SetResult, which lets the
            // method await a callback-based request.
            var tcs = new TaskCompletionSource<IRestResponse>();
            string token = await DataAccess.GetToken(false);
            try
            {
                var request4 = new RestRequest("api/v1/mcas/user/updateMessageStatus", Method.POST);

                request4.AddHeader("Content-type", "application/json");
                request4.AddHeader("Authorization", "Bearer  " + token);
                request4.AddHeader("ContactID", Settings.userID);

                if (Settings.IsPrivateSchool)
                {
                    request4.AddHeader("ProxyType", "mcas");
                    request4.AddHeader("SchoolID", selectedSchoolInfo.SchoolID);
                }

                // RequestFormat is set before AddBody because AddBody picks its serializer from
                // the format at the moment it is called.
                request4.RequestFormat = DataFormat.Json;
                request4.AddBody(mesageID);

                // The callback calls SetResult on transport errors too, after logging them, so the
                // awaiting code always resumes with the response object.
                client.ExecuteAsync(request4, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(SetMessageStatus)}");
                    }
                    tcs.SetResult(restResponse);
                });
                var restResponse = await tcs.Task;
                // The response is only logged. The method returns no status, so callers cannot
                // tell whether the update succeeded.
                LogHelper.LogWebServiceResponse(restResponse);

            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(SetMessageStatus)} failed!");
            }
        }

        /// <summary>
        /// Get Conversations
        /// </summary>
        /// <param name="token">token</param>
        /// <returns></returns>
        public async Task<ConversationsModel> GetConversations(string token)
        {
            try
            {
                // Builds the conversations URL by formatting GET_CONVERSATIONS with the user ID
                // and appending "/true". A null result from the GET makes ToString throw, which
                // the catch turns into null.
                JObject Data = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(string.Format(Constant.GET_CONVERSATIONS, Settings.userID) + "/true", token, "");
                var conversations = JsonConvert.DeserializeObject<ConversationsModel>(Data.ToString());
                // Null is returned both when the server sends no conversations and on failure.
                // Callers such as GetConversationsForListPage and RefreshMessageDetails read
                // Conversations.Count on the result, so a null from here makes them throw.
                if (conversations != null && conversations.Conversations.Count > 0)
                {
                    // Attachment entries are gathered here and appended only after the loops.
                    // Adding them to conversation.Messages while that list is being enumerated
                    // would throw an InvalidOperationException.
                    List<Messages> messaagesToCache = new List<Models.Messages>();
                    foreach (Conversation conversation in conversations.Conversations)
                    {
                        foreach (Messages messages in conversation.Messages)
                        {
                            // URLs in the text are wrapped in anchor tags by FormatURLString. The
                            // original Message is kept alongside.
                            messages.MessageFormattedString = FormatURLString(messages.Message);
                            messages.ShowMessageDetails = true;
                            if (conversations.MessageAttachments != null && conversations.MessageAttachments.Count > 0)
                            {
                                foreach (MessageAttachments messageAttachments in conversations.MessageAttachments)
                                {
                                    // Only messages with Mode 0 receive attachment entries. Each
                                    // attachment whose MessageID matches adds one entry, so a
                                    // message with two matching attachments produces two extra
                                    // entries.
                                    if (messageAttachments.MessageID == messages.MessageId && messages.Mode == 0)
                                    {
                                        // The synthetic entry uses the file name as its text and
                                        // carries AttachmentID, hides message details, and copies
                                        // read state, date and mode from its parent message.
                                        // LinkingRecipientID records which conversation it belongs
                                        // to.
                                        Messages attachmentMessage = new Messages
                                        {
                                            Message = messageAttachments.FileName,
                                            MessageFormattedString = messageAttachments.FileName,
                                            AttachmentID = messageAttachments.AttachmentID,
                                            LinkingRecipientID = conversation.RecipientId,
                                            RecipientName = messages.RecipientName,
                                            IsRead = messages.IsRead,
                                            MessageDate = messages.MessageDate,
                                            Mode = messages.Mode,
                                            ShowMessageDetails = false,

                                        };
                                        messaagesToCache.Add(attachmentMessage);
                                    }
                                }

                            }
                        }
                    }

                    if (messaagesToCache != null && messaagesToCache.Count > 0)
                    {
                        foreach (Messages att in messaagesToCache)
                        {
                            // Each attachment entry goes to the end of the first conversation with
                            // the matching RecipientId, after all real messages. First() throws if
                            // no conversation matches, which would make the whole call return
                            // null.
                            conversations.Conversations.Where(x => x.RecipientId == att.LinkingRecipientID).First().Messages.Add(att);
                        }

                    }

                    return conversations;
                }
                else
                {
                    return null;
                }

            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(GetConversations)} failed!");
                return null;
            }
        }

        /// <summary>
        /// Get Conversations For List Page
        /// </summary>
        /// <returns></returns>
        public async Task<ConversationsModel> GetConversationsForListPage()
        {
            try
            {
                // The same token is reused for the conversations request and for every photo
                // request below.
                string token = await DataAccess.GetToken(false);
                var response = await GetConversations(token);

                // If GetConversations returned null, reading Count throws, and the method returns
                // null through the catch.
                if (response.Conversations.Count > 0)
                {
                    // The cache is judged only by conversation count. When the counts match,
                    // photos are copied from cached conversations by RecipientId and no photo
                    // requests are made, even if the recipients themselves changed.
                    if (Global.CachedListOfConversations.Count == response.Conversations.Count)
                    {
                        foreach (Conversation conversation in response.Conversations)
                        {
                            foreach (Conversation cachedConversation in Global.CachedListOfConversations)
                            {
                                if (cachedConversation.RecipientId == conversation.RecipientId)
                                {
                                    conversation.UserImage = cachedConversation.UserImage;
                                    // Stops at the first cached conversation with the same
                                    // RecipientId. A conversation with no cached match keeps
                                    // whatever UserImage it was deserialized with.
                                    break;
                                }
                            }

                            foreach (Messages item in conversation.Messages)
                            {
                                // Both branches call AssignAdditionalProperties on every message
                                // with the conversation's RecipientName.
                                item.AssignAdditionalProperties(conversation.RecipientName);
                            }
                        }
                    }
                    else
                    {
                        foreach (Conversation conversation in response.Conversations)
                        {
                            foreach (Messages item in conversation.Messages)
                            {
                                item.AssignAdditionalProperties(conversation.RecipientName);
                            }
                            // Photos are fetched one conversation at a time, so ten conversations
                            // mean ten awaited requests in sequence.
                            conversation.UserImage = await GetUserPhoto(conversation.RecipientId, token);

                        }
                        // The fresh list replaces the cache, so the next call with the same count
                        // takes the copy-photo branch.
                        Global.CachedListOfConversations = response.Conversations;
                    }
                    return response;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(GetConversationsForListPage)}");
                return null;
            }

        }

        /// <summary>
        /// Get User Photo
        /// </summary>
        /// <param name="recipientID">recipientID</param>
        ///<param name="token">token</param>
        /// <returns></returns>
        public async Task<ImageSource> GetUserPhoto(int recipientID, string token)
        {
            try
            {
                // A recipient ID of 0 returns null without any request.
                if (recipientID != 0)
                {
                    var schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                    var url = await Constant.GetBaseUrl(schoolData.SchoolID);
                    var client = new RestClient(url);
                    var tcs = new TaskCompletionSource<IRestResponse>();
                    // This placeholder request is always replaced by one of the two branches
                    // below.
                    IRestRequest request = new RestRequest();
                    // An ID of -1 asks for the school logo with a POST to GET_SCHOOL_LOGO. Any
                    // other non-zero ID asks for that user's photo with a GET whose path ends in
                    // the ID. GetStaffListing uses -1 for its school entry.
                    if (recipientID == -1)
                    {
                        request = new RestRequest(Constant.GET_SCHOOL_LOGO, Method.POST);
                    }
                    else
                    {
                        request = new RestRequest(Constant.GET_USER_PHOTO + recipientID, Method.GET);
                    }
                    request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                    request.AddHeader("Authorization", "Bearer " + token);
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolData.SchoolID);
                    }
                    request.RequestFormat = DataFormat.Json;

                    // The callback completes the task even after a transport error, so the code
                    // below always runs with a response object.
                    client.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, $"{nameof(GetUserPhoto)}");
                        }
                        tcs.SetResult(restResponse);
                    });
                    var response = await tcs.Task;
                    LogHelper.LogWebServiceResponse(response);

                    // When Content is null the method falls through to the null return, which is
                    // different from the default image returned for an empty string.
                    if (response.Content != null)
                    {
                        // The body is a JSON string holding a base64 jpg data URI (prefix dropped
                        // here, as the framework's photo and logo calls do). An empty string falls
                        // back to the bundled default image.
                        string data = JsonConvert.DeserializeObject<string>(response.Content)?.Replace("data:image/jpg;base64,", "");
                        if (!string.IsNullOrEmpty(data))
                        {
                            // The factory decodes the base64 text each time the image source asks
                            // for a stream, so decoding happens when the image loads, not inside
                            // this try block.
                            return ImageSource.FromStream(() => new System.IO.MemoryStream(Convert.FromBase64String(data)));
                        }
                        else
                        {
                            return ImageSource.FromFile("userDefault.png");
                        }
                    }
                }
                // Reached for recipient ID 0 and for a null response body.
                return null;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(GetUserPhoto)} failed!");
                return null;
            }
        }

        /// <summary>
        /// Send Message
        /// </summary>
        /// <param name="message">message</param>
        /// <returns></returns>
        public async Task<bool> SendMessage(Messages message, string recipientIDs)
        {
            try
            {
                // The student ID comes from the child stored in
                // Settings.SelectedStudentInformation at the time of sending.
                var studentid = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation).studentID;

                JArray arr = new JArray();
                // The whole recipientIDs string becomes a single array element. "12" is sent as
                // ["12"], and a string holding several IDs is still one element.
                arr.Add(recipientIDs);

                // MessageID is sent as a string, and IsRead is sent as the string "False", not a
                // JSON boolean.
                var jParams = new JObject()
                {
                    { "StudentID", studentid},
                    { "MessageID", message.MessageId.ToString() },
                    { "SenderID", Settings.userID },
                    { "Subject", message.Subject },
                    { "Body", message.Message },
                    { "IsRead", "False" },
                    { "RecipientIDs", arr }
                };

                var token = await DataAccess.GetToken(false);
                var schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var url = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(url);

                var tcs = new TaskCompletionSource<IRestResponse>();
                // SEND_MESSAGE is formatted with the user ID to form the endpoint path.
                var request = new RestRequest(string.Format(Constant.SEND_MESSAGE, Settings.userID), Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                // The JObject is attached as the raw request body under the application/json
                // content type.
                request.AddParameter("application/json", jParams, ParameterType.RequestBody);
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(SendMessage)}");
                        // On a transport error the progress indicator obtained through
                        // IProgressInterface is hidden here. On success it is left as it is.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;
                LogHelper.LogWebServiceResponse(response);
                // RestSharp's IsSuccessful is true only when the request completed and the status
                // code is in the 2xx range.
                return response.IsSuccessful;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(SendMessage)} failed!");
                return false;
            }
        }

        /// <summary>
        /// Refresh Message Details
        /// </summary>
        /// <param name="recipientID">recipientID</param>
        /// <returns></returns>
        public async Task<ChatListingMessages> RefreshMessageDetails(int recipientID)
        {
            try
            {
                string token = await DataAccess.GetToken(false);
                ChatListingMessages chatListing = new ChatListingMessages();
                // A null from GetConversations makes the Count access below throw, so this method
                // also returns null in that case.
                ConversationsModel response = await GetConversations(token);
                if (response.Conversations.Count > 0)
                {
                    IList<string> messagesToRead = new List<string>();
                    foreach (Conversation conversation in response.Conversations)
                    {
                        // Only the conversation with the requested recipient is used. If none
                        // matches, chatListing is returned without MessagesModel being assigned
                        // here.
                        if (conversation.RecipientId == recipientID)
                        {
                            foreach (Messages item in conversation.Messages)
                            {
                                item.AssignAdditionalProperties(conversation.RecipientName);
                                // The IDs of unread messages are collected as strings. IDs 5 and 9
                                // become "5,9" and are marked read in a single ReadAllMessages
                                // call.
                                if (!item.IsRead)
                                {
                                    messagesToRead.Add(item.MessageId.ToString());
                                }
                            }

                            // The collection includes the attachment entries that GetConversations
                            // appended to the end of the thread.
                            chatListing.MessagesModel = new ObservableCollection<Messages>(conversation.Messages);
                        }
                    }
                    if (messagesToRead.Count > 0)
                    {
                        // Marking messages read is awaited before the method returns, and
                        // ReadAllMessages also refreshes the global unread count and badge.
                        await ReadAllMessages(String.Join(",", messagesToRead));
                    }
                    return chatListing;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(RefreshMessageDetails)} failed!");
                return null;
            }
        }


        /// <summary>
        /// Get Staff Listing
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<TeacherListingModel>> GetStaffListing()
        {
            // The school details are deserialized as SchoolDetailsModel here, and the token is
            // fetched before the try block, so failures in these three lines reach the caller.
            ObservableCollection<TeacherListingModel> _staffList = new ObservableCollection<TeacherListingModel>();
            var _selectedSchoolInfo = JsonConvert.DeserializeObject<SchoolDetailsModel>(Settings.SelectedSchoolDetails);
            var token = await DataAccess.GetToken(false);
            try
            {
                if (token != null)
                {
                    var url = Constant.TEACHER_LISTING + Settings.userID;
                    var response = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(url, token, "");
                    if (response != null)
                    {
                        JToken data = response.GetValue("Table");
                        if (data != null)
                        {
                            // The people cache counts as unchanged when the sum of its groups'
                            // Count equals the number of rows. Cached groups of 3 and 4 against 7
                            // rows return null, meaning nothing to rebuild. Null is therefore a
                            // third result, besides a filled list and an empty one.
                            if (Global.CachedListOfPeople.Count > 0)
                            {
                                int cachedCount = 0, responseCount = 0;
                                foreach (var item in Global.CachedListOfPeople)
                                {
                                    cachedCount += item.Count;
                                }
                                foreach (var item in data)
                                {
                                    responseCount++;
                                }
                                if (cachedCount == responseCount)
                                {
                                    return null;
                                }
                            }

                            foreach (JObject item in data)
                            {
                                // TeacherID is read as an int. A value that cannot be converted
                                // throws, and the method returns an empty collection.
                                var teacherID = (int)item.GetValue("TeacherID");
                                string TeacherName = "";
                                string TeacherNameOnly = "";
                                // A row with TeacherID 0 becomes an entry for the school, but only
                                // when the contact-school setting is on. The entry gets ID "-1",
                                // the school name, "#" as its first letter and the school logo
                                // from GetUserPhoto(-1).
                                if (teacherID == 0)
                                {
                                    if (Global.ConfigurationData.MCASNotificationSettingsEnableContactSchool)
                                    {
                                        TeacherName = _selectedSchoolInfo.SchoolName;
                                        var teacher = new TeacherListingModel
                                        {
                                            TeacherID = "-1",
                                            TeacherName = TeacherName,
                                            NameOnly = TeacherName,
                                            FirstLetter = "#",
                                            UserImage = await GetUserPhoto(-1, token),
                                        };
                                        _staffList.Add(teacher);
                                    }

                                }
                                else if (Global.ConfigurationData.MCASClassListPanelPopupAllowMessageTeacherDirectly)
                                {
                                    TeacherName = (string)item.GetValue("TeacherName");
                                    if (TeacherName.Length > 0)
                                    {
                                        // NameOnly is the text after the first space. For "Mr
                                        // Smith", IndexOf gives 2, plus 1 is 3, and NameOnly
                                        // becomes "Smith". With no space, IndexOf gives -1, plus 1
                                        // is 0, and NameOnly is the whole name.
                                        var indexOfSpace = TeacherName.IndexOf(" ") + 1;
                                        TeacherNameOnly = TeacherName.Substring(indexOfSpace);
                                    }

                                    var teacher = new TeacherListingModel
                                    {
                                        TeacherID = (string)item.GetValue("TeacherID"),
                                        TeacherName = TeacherName,
                                        NameOnly = TeacherNameOnly,
                                        FirstLetter = System.Globalization.StringInfo.GetNextTextElement(TeacherNameOnly, 0),
                                        UserImage = await GetUserPhoto(teacherID, token),
                                    };
                                    _staffList.Add(teacher);
                                }
                            }
                            return _staffList;
                        }
                    }
                }
                // Reached when the token, the response or its "Table" property is null.
                return new ObservableCollection<TeacherListingModel>();
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(GetStaffListing)} failed!");
                return new ObservableCollection<TeacherListingModel>();
            }
        }

        /// <summary>
        /// Read All Messages
        /// </summary>
        /// <param name="messageID">messageID</param>
        /// <returns></returns>
        public async Task<bool> ReadAllMessages(string messageID)
        {
            try
            {
                var token = await DataAccess.GetToken(false);
                var schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                var url = await Constant.GetBaseUrl(schoolData.SchoolID);
                var client = new RestClient(url);
                var tcs = new TaskCompletionSource<IRestResponse>();
                // The IDs are placed in the path. GET_CONVERSATIONS formatted with the user ID is
                // followed by "/5,9/true" when the IDs are "5,9", and the request is sent as a
                // POST.
                var readAllUrl = string.Format(Constant.GET_CONVERSATIONS, Settings.userID) + "/" + messageID + "/true";
                var request = new RestRequest(readAllUrl, Method.POST);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(ReadAllMessages)}");
                        // On a transport error the progress indicator is hidden here, as in
                        // SendMessage.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;
                LogHelper.LogWebServiceResponse(response);
                if (response.IsSuccessful)
                {
                    // The unread count (messages entry, tab badge) is taken again from the server.
                    await GetReceivedMessagesListing();
                    // Reads the value GetReceivedMessagesListing left in
                    // Global.numberOfUnreadMessages. If that call failed, the value is the zero it
                    // set first.
                    ShowUnreadMessageCount();
                }
                return response.IsSuccessful;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(ReadAllMessages)} failed!");
                return false;
            }
        }

        /// <summary>
        /// Puts Global.numberOfUnreadMessages on the My Child tab and the menu's messages entry.
        /// </summary>
        public static void ShowUnreadMessageCount()
        {
            // Does nothing unless the bottom bar page exists and has exactly five children. Being
            // static, it can be called without an instance of this class.
            if (Global.bottomBarPage == null || Global.bottomBarPage.Children.Count != 5)
                return;
            // The badge always goes on the first tab.
            Global.bottomBarPage.Children[0].SetBadgeCount(Global.numberOfUnreadMessages);
            // page11 is used only when the first tab is a DashboardMasterDetailPage. A count of
            // zero clears its RightText instead of showing "0".
            var messagesEntry = (Global.bottomBarPage.Children[0] as DashboardMasterDetailPage)?.page11;
            if (messagesEntry != null)
                messagesEntry.RightText = Global.numberOfUnreadMessages > 0 ? Global.numberOfUnreadMessages.ToString() : "";
        }

        /// <summary>
        /// Method to Format URL String
        /// </summary>
        /// <param name="message">message</param>
        /// <returns></returns>
        public string FormatURLString(string message)
        {
            try
            {
                RegexOptions options = RegexOptions.Multiline;
                string pattern = @"(https?:\/\/(?:www\.|(?!www))[a-zA-Z0-9][a-zA-Z0-9-]+[a-zA-Z0-9]\.[^\s]{2,}|www\.[a-zA-Z0-9][a-zA-Z0-9-]+[a-zA-Z0-9]\.[^\s]{2,}|https?:\/\/(?:www\.|(?!www))[a-zA-Z0-9]+\.[^\s]{2,}|www\.[a-zA-Z0-9]+\.[^\s]{2,})";
                return Regex.Replace(message, pattern, "<a href=\"$1\">$1</a>", options);
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(FormatURLString)} failed!");
                // On failure, such as a null message making Regex.Replace throw, the input is
                // returned unchanged.
                return message;
            }
        }

        /// <summary>
        /// Method to Send School Message
        /// </summary>
        /// <param name="message">message</param>
        /// <returns>Whether the server took the message</returns>
        public async Task<bool> SendSchoolMessage(Messages message)
        {
            try
            {
                bool response;
                ComposeMessageModel composeMessageModel = new ComposeMessageModel();
                {
                    composeMessageModel.senderID = Settings.userID;
                    // The recipient is always the fixed ID "0". The compose model carries no
                    // student or message ID, unlike the body built in SendMessage.
                    composeMessageModel.recipientID = "0";
                    composeMessageModel.messageSubject = message.Subject;
                    composeMessageModel.messageBody = message.Message;
                }
                // The bool from DataAccess.postRequestWebService_rawContentType is passed straight
                // back. Only an exception turns into false here.
                response = await DataAccess.postRequestWebService_rawContentType(Constant.SEND_SCHOOL_MESSAGE, composeMessageModel);
                return response;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(SendSchoolMessage)} failed!");
                return false;
            }
        }
        /// <summary>
        /// Get Message Attahment Data
        /// </summary>
        /// <param name="attachmentID">attachmentID</param>
        /// <returns></returns>
        public async Task<string> GetMessageAttahmentData(int attachmentID)
        {
            // School details, base URL and client are set up before the try block, so failures
            // here reach the caller.
            var schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var url = await Constant.GetBaseUrl(schoolData.SchoolID);
            var client = new RestClient(url);
            var tcs = new TaskCompletionSource<IRestResponse>();

            try
            {
                string token = await DataAccess.GetToken(false);
                // GET_MESSAGE_ATTACHMENT is formatted with the user ID, a fixed 0 and the
                // attachment ID, in that order.
                var request1 = new RestRequest(string.Format(Constant.GET_MESSAGE_ATTACHMENT, Settings.userID, 0, attachmentID), Method.GET);
                request1.AddHeader("Content-Type", "application/json");
                request1.AddHeader("Authorization", "Bearer " + token);
                request1.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request1.AddHeader("ProxyType", "mcas");
                    request1.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request1.RequestFormat = DataFormat.Json;
                client.ExecuteAsync(request1, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, $"{nameof(GetMessageAttahmentData)} failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;
                LogHelper.LogWebServiceResponse(response);
                // Every double quote is removed from the body, so a JSON string response such as
                // "\"abc\"" comes back as abc. A null Content throws and the method returns null.
                var data1 = response.Content.Replace("\"", "");
                return data1;
            }
            catch (Exception exception)
            {
                Log.Logger.Error(exception, $"{nameof(GetMessageAttahmentData)} failed!");
                return null;
            }
        }
    }
}
