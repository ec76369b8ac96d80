/*
 * Reads and writes parents' evening data for the student and school stored in Settings, so both
 * must be saved there before any call. Read methods get a token from DataAccess.GetToken, fetch
 * parsed JSON through a DataAccess GET helper and turn rows of its "Table", "Table1" and "Table2"
 * arrays into model objects. GetAppointments and FindTimeSlots also publish their results through
 * Global collections that other code reads. Write methods build a RestSharp POST with bearer and
 * contact headers, plus proxy headers for private schools, and turn RestSharp's callback into an
 * awaitable Task with a TaskCompletionSource. Failures inside the try blocks end in an empty
 * collection, null or false rather than an exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using RestSharp;
using Serilog;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.ParentsEvening;
using BrabeBex.Presentation.DashBoardPages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    //All data access related to Parents Evening App
    public class ParentsEveningDataAccess
    {
        /// <summary>
        /// Keeps no fields; every method works from the static Settings, Constant, DataAccess and
        /// Global members.
        /// </summary>
        public ParentsEveningDataAccess()
        {

        }
        // To get Parents Evenings 
        public async Task<ObservableCollection<ParentsEveningModel>> GetParentsEvenings()
        {

            // The stored student JSON is read inside the try, so missing or empty student details
            // end in the catch and give an empty collection.
            try
            {

                SelectChildModel student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string currentStudentID = student.studentID;

                {
                    var parentsEveningData = new ObservableCollection<ParentsEveningModel>();

                    // With a student ID of "123" the path becomes FIND_PARENTS_EVENING followed by
                    // "/123".
                    var endPoint = Constant.FIND_PARENTS_EVENING + "/" + currentStudentID;

                    // The token is used without an emptiness check here, unlike GetAppointments
                    // and FindTimeSlots, which return early on an empty token.
                    var accessToken = await DataAccess.GetToken(false);

                    var jsonData = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken, "");

                    // A null response gives the same empty collection as an exception does, so
                    // callers see no difference between no evenings and a failed request.
                    if (jsonData == null)
                    {
                        return parentsEveningData;
                    }

                    // The as-cast yields null when "Table" is missing or not an array; Count then
                    // throws and the catch returns an empty collection.
                    var jsonResult = jsonData.SelectToken("Table") as JArray;
                    for (int i = 0; i < jsonResult.Count; i++)
                    {
                        var classReSultData = new ParentsEveningModel();

                        // Each row is filled by the model's own ParseData and added in response
                        // order.
                        classReSultData.ParseData(jsonResult[i]);
                        parentsEveningData.Add(classReSultData);
                    }
                    return parentsEveningData;
                }
            }
            catch (Exception)
            {
                var parentsEveningData = new ObservableCollection<ParentsEveningModel>();
                return parentsEveningData;
            }
        }

        /// <summary>
        /// Splits one response into unbooked and booked appointments and publishes both through
        /// Global; the returned bool says whether the whole response was processed without error.
        /// </summary>
        public async Task<bool> GetAppointments(string endPoint)
        {

            try
            {
                bool isoutstanding = false;
                ObservableCollection<UnbookedParentsEveningModel> _parentsEveningAppointmentsCollection = new ObservableCollection<UnbookedParentsEveningModel>();
                ObservableCollection<ParentsEveningBookedAppointmentsModel> _parentEveningBookedCollection = new ObservableCollection<ParentsEveningBookedAppointmentsModel>();
                var accessToken = await DataAccess.GetToken(false);
                if (!String.IsNullOrEmpty(accessToken))
                {
                    var jsonData = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken, "");
                    if (jsonData == null)
                    {
                        return false;
                    }
                    // The first row of "Table2" supplies the ParentsEveningID copied onto every
                    // model; an empty or missing "Table2" throws here and the method returns
                    // false.
                    var jsonResult2 = jsonData.SelectToken("Table2") as JArray;
                    var ParentsEveningID = (string)jsonResult2[0].SelectToken("ParentsEveningID");
                    var jsonResult = jsonData.SelectToken("Table") as JArray;
                    // count1 numbers only outstanding rows, so the indices stay contiguous: rows
                    // flagged true, false, true get indices 0 and 1.
                    int count1 = 0;
                    for (int i = 0; i < jsonResult.Count; i++)
                    {
                        // A missing or null IsOutstanding value makes the cast throw, which ends
                        // the call with false.
                        isoutstanding = (bool)jsonResult[i].SelectToken("IsOutstanding");
                        if (isoutstanding == true)
                        {
                            var classReSultData = new UnbookedParentsEveningModel(jsonResult[i], count1);
                            count1 = count1 + 1;
                            classReSultData.ParentsEveningID = ParentsEveningID;
                            _parentsEveningAppointmentsCollection.Add(classReSultData);
                        }
                    }

                    // The unbooked collection is published before "Table1" is read, so a failure
                    // below returns false after this Global collection has already been replaced
                    // while the booked one keeps its old value.
                    Global.ParentsEveningUnBookedCollection = _parentsEveningAppointmentsCollection;
                    // The variable is reused for "Table1"; the ParentsEveningID already taken from
                    // "Table2" is unaffected.
                    jsonResult2 = jsonData.SelectToken("Table1") as JArray;
                    for (int j = 0; j < jsonResult2.Count; j++)
                    {
                        // Booked rows are indexed by their position j in "Table1", since every row
                        // is kept.
                        var classReSultData = new ParentsEveningBookedAppointmentsModel(jsonResult2[j], j);
                        classReSultData.ParentsEveningID = ParentsEveningID;
                        _parentEveningBookedCollection.Add(classReSultData);
                    }

                    Global.ParentsEveningAppointmentCollection = _parentEveningBookedCollection;
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> ParentsEveningBookingWebService(string endPoint, ParentsEveningBookingModel ob)

        {

            // These four steps run before the try, so missing school details or a failing
            // GetBaseUrl or GetToken reach the caller as an exception instead of false.
            SchoolInfoModel schoolData = Newtonsoft.Json.JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseServiceUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            RestClient client = new RestClient(baseServiceUrl);
            // Completed from inside the RestSharp callback, this lets the method await a
            // callback-based request.
            var taskCompletion = new TaskCompletionSource<IRestResponse>();
            var accessToken = await DataAccess.GetToken(false);
            try
            {
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + accessToken);
                // Every request carries the signed-in user's ID from Settings in the ContactID
                // header.
                request.AddHeader("ContactID", Settings.userID);

                //To send header request of ProxyType and SchoolID only for private schools
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                // RequestFormat is set before AddBody because AddBody picks its serializer from
                // it; here ob is sent as JSON.
                request.RequestFormat = DataFormat.Json;
                request.AddBody(ob);

                // execute the request asynchronously
                client.ExecuteAsync(request, restResponse =>
                {

                    //Checking api response
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "ParentsEveningBookingWebService");
                        // Of the three POST methods, only booking hides the progress indicator
                        // when the transport fails.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }

                    // SetResult runs for every response, including failed ones, so the await below
                    // resumes either way and error handling happens after it.
                    taskCompletion.SetResult(restResponse);
                });


                var responce = await taskCompletion.Task;
                // The raw response is logged before its content is read.
                LogHelper.LogWebServiceResponse(responce, false);

                // The service answers with the text "true" or "false". Convert.ToBoolean throws on
                // other text and sends control to the catch, returning false, so only "true" shows
                // the success alert.
                var booked = Convert.ToBoolean(responce.Content);
                if (booked)
                {
                    // DisplayAlert is awaited, so the method returns only after the user dismisses
                    // the alert.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(" ", "Evening booked successfully", "OK");
                }
                return booked; //Booking succesful message

            }
            catch (Exception e)
            {
                // Exceptions are logged under the method name and reported to the caller only as
                // false.
                Log.Logger.Error(e, "ParentsEveningBookingWebService");
                return false;

            }
        }

        /// <summary>
        /// Follows the same request pattern as the booking method, but the result comes from the
        /// HTTP status rather than the response text.
        /// </summary>
        public async Task<bool> ParentsEveningDeleteBookingWebService(string endPoint, ParentsEveningDeleteBookingModel ob)
        {

            // Runs outside the try, so failures in these setup steps propagate to the caller.
            SchoolInfoModel schoolData = Newtonsoft.Json.JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseServiceUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            RestClient client = new RestClient(baseServiceUrl);
            var taskCompletion = new TaskCompletionSource<IRestResponse>();
            var accessToken = await DataAccess.GetToken(false);
            try
            {
                var request = new RestRequest(endPoint, Method.POST);


                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + accessToken);
                request.AddHeader("ContactID", Settings.userID);

                //To send header request of ProxyType and SchoolID only for private schools
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                request.RequestFormat = DataFormat.Json;
                // The delete model is serialized as the JSON body.
                request.AddBody(ob);

                // execute the request asynchronously
                client.ExecuteAsync(request, restResponse =>
                {

                    //Checking api response
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "ParentsEveningDeleteBookingWebService failed!");
                    }

                    // Completing the task for every response lets the await resume on both success
                    // and failure.
                    taskCompletion.SetResult(restResponse);
                });

                var responce = await taskCompletion.Task;
                LogHelper.LogWebServiceResponse(responce, false);
                // Returns true when the request completes with a success status; a transport
                // error, an error status or an exception gives false.
                return responce.IsSuccessful;

            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "ParentsEveningDeleteBookingWebService failed!");
                return false;
            }
        }
        /// <summary>
        /// Returns available slots and stores them in Global; callers must handle three outcomes: a
        /// filled collection, an empty one when there is no token, and null when the response is
        /// null or anything throws.
        /// </summary>
        public async Task<ObservableCollection<ParentsEveningTimeSlotsModel>> FindTimeSlots(string endPoint)
        {
            try
            {
                // Numbers only available slots, so rows flagged true, true, false, true get
                // indices 0, 1 and 2.
                var departmentCommandParametre = 0;
                bool isAvailable = false;
                var parentsEveningData = new ObservableCollection<ParentsEveningTimeSlotsModel>();

                var accessToken = await DataAccess.GetToken(false);
                if (!String.IsNullOrEmpty(accessToken))
                {
                    var jsonData = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, accessToken, "");

                    if (jsonData == null)
                    {
                        return null;
                    }
                    // A missing "Table" leaves jsonResult null, the loop throws, and the catch
                    // returns null.
                    var jsonResult = jsonData.SelectToken("Table") as JArray;

                    for (int i = 0; i < jsonResult.Count; i++)
                    {
                        // A missing or null IsAvailable value throws here and ends the call with
                        // null.
                        isAvailable = (bool)jsonResult[i].SelectToken("IsAvailable");
                        if (isAvailable == true)
                        {
                            var classReSultData = new ParentsEveningTimeSlotsModel(jsonResult[i], departmentCommandParametre);
                            departmentCommandParametre = departmentCommandParametre + 1;



                            parentsEveningData.Add(classReSultData);
                        }
                    }

                    // Global is replaced only after every row has parsed; a failure leaves the
                    // previous collection in place.
                    Global.ParentsEveningTimeSlotCollection = parentsEveningData;
                    return parentsEveningData;

                }
                // Reached only with an empty token; this returns an empty collection and leaves
                // Global unchanged.
                return parentsEveningData;
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, "FindTimeSlots failed!");
                return null;
            }


        }


        /// <summary>
        /// Asks the service which slots auto-booking would pick for one student and contact from a
        /// start time, returning an empty list on an empty token or any failure.
        /// </summary>
        public async Task<List<AutoBookedAppointmentModel>> AutoBookingFindSlots(int parentsEveningID, string studentID, string contactID, string startTime)
        {
            try
            {
                var accessToken = await DataAccess.GetToken(false);

                if (string.IsNullOrEmpty(accessToken))
                    return new List<AutoBookedAppointmentModel>();


                // The four arguments fill the endpoint template's placeholders in order: evening
                // ID, student ID, contact ID, then the start time as given.
                var endPoint = string.Format(Constant.PARENTSEVENING_AUTOBOOK_GETSLOTS, parentsEveningID, studentID, contactID, startTime);

                // This helper returns the body as a string, so the list is deserialized directly
                // instead of being read from a Table array.
                var jsonDataString = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(endPoint, accessToken, "");

                // A body of JSON null deserializes to null and is returned as is; a malformed body
                // throws and goes to the catch.
                return JsonConvert.DeserializeObject<List<AutoBookedAppointmentModel>>(jsonDataString);

            }
            catch (Exception ex)
            {
                // Failures here go to the console rather than to the Serilog logger used elsewhere
                // in this class.
                Console.WriteLine(ex.Message);
                return new List<AutoBookedAppointmentModel>();
            }
        }

        /// <summary>
        /// Sends the whole list of requested appointments in one POST to the fixed auto-book
        /// endpoint.
        /// </summary>
        public async Task<bool> ParentsEveningAutoBook(List<BrabeBex.Presentation.DashBoardPages.AutoBookedAppointmentRequestModel> appointmentRequestModels)
        {
            // School details, base URL and token are resolved before the try, so errors in them
            // propagate to the caller.
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseServiceUrl = await Constant.GetBaseUrl(schoolData.SchoolID);
            RestClient client = new RestClient(baseServiceUrl);
            var taskCompletion = new TaskCompletionSource<IRestResponse>();
            var accessToken = await DataAccess.GetToken(false);
            try
            {
                var request = new RestRequest(Constant.PARENTSEVENING_AUTOBOOK, Method.POST);


                request.AddHeader("Content-type", "application/json");
                request.AddHeader("Authorization", "Bearer  " + accessToken);
                request.AddHeader("ContactID", Settings.userID);

                //To send header request of ProxyType and SchoolID only for private schools
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }

                request.RequestFormat = DataFormat.Json;
                // The list is serialized as a single JSON array body.
                request.AddBody(appointmentRequestModels);

                // execute the request asynchronously
                client.ExecuteAsync(request, restResponse =>
                {

                    //Checking api response
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "ParentsEveningAutoBook");
                    }

                    // Completing the task here lets the awaiting code continue whether the request
                    // succeeded or not.
                    taskCompletion.SetResult(restResponse);
                });

                var responce = await taskCompletion.Task;
                LogHelper.LogWebServiceResponse(responce, false);
                // True means the request completed with a success status; the service's content
                // is logged but not checked.
                return responce.IsSuccessful;

            }
            catch (Exception e)
            {
                // Exceptions are logged with the method name and reported as false.
                Log.Logger.Error(e, "ParentsEveningAutoBook");
                return false;
            }
        }
    }
}
