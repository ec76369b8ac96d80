/*
 * Reads and saves parental consents for the selected student. The read is an authenticated GET
 * whose body is a JSON array, parsed item by item into models. It never returns null: it gives an
 * empty collection when there is no data and on any error. The save POSTs the given model as JSON
 * to the selected school's base URL and reports success only when the server answers with an empty
 * body. Both depend on a student or school already stored in Settings.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;
using BrabeBex.Models;
using RestSharp;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class ParentalConsentsDataAccess
    {
        public ParentalConsentsDataAccess() { }

        /// <summary>
        /// An empty result means either that there are no consents or that the request failed; the
        /// two cases are not told apart.
        /// </summary>
        public async Task<ObservableCollection<ParentalConsentsModel>> GetParentalConsents()
        {
            try
            {
                var selectChild = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                var studentID = selectChild.studentID;

                ObservableCollection<ParentalConsentsModel> parentalConsentsData = new ObservableCollection<ParentalConsentsModel>();
                var endPoint = Constant.FIND_PARENTAL_CONSENTS + studentID;

                //token check
                string token = await DataAccess.GetToken();

                string _ACCESSTOKEN = token;
                // This helper returns the response as a JArray rather than a JObject, matching an
                // array-shaped body.
                JArray jsonData = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterForSecurityQuestion(endPoint, _ACCESSTOKEN);

                ParentalConsentsModel parentalConsentsModel;

                // A null array skips the loop and returns the empty collection created above.
                if (jsonData != null)
                {
                    for (int data = 0; data < jsonData.Count; data++)
                    {
                        parentalConsentsModel = new ParentalConsentsModel();
                        parentalConsentsModel.ParseData(jsonData[data]);
                        parentalConsentsData.Add(parentalConsentsModel);
                    }
                }

                return parentalConsentsData;
            }
            catch (Exception)
            {
                ObservableCollection<ParentalConsentsModel> parentalConsentsData = new ObservableCollection<ParentalConsentsModel>();
                return parentalConsentsData;
            }
        }

        /// <summary>
        /// Reading the school, resolving the base URL and fetching the token all happen before the
        /// try block, so exceptions from those steps reach the caller instead of becoming false.
        /// </summary>
        public async Task<bool> SaveParentalConsents(ParentalConsentSavedModel parentalConsents)
        {
            var schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var baseUrl = await Constant.GetBaseUrl(schoolData.SchoolID);

            var client = new RestClient(baseUrl);
            var taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            //token check
            string token = await DataAccess.GetToken();

            string _ACCESSTOKEN = token;
            string endPoint = Constant.SAVE_PARENTAL_CONSENTS;

            try
            {
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + _ACCESSTOKEN);
                request.AddHeader("ContactID", Settings.userID);
                // For a private school the extra proxy headers are sent, with the school ID taken
                // from the stored school details.
                if(Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;
                request.AddBody(parentalConsents);

                // ExecuteAsync reports through a callback, and the TaskCompletionSource turns that
                // callback into an awaitable task. On a transport error the callback logs the
                // error and hides the progress indicator before setting the result, so the await
                // still resumes.
                client.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "SaveParentalConsents");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                IRestResponse response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);

                // Success means an empty body, so any returned text yields false. A null Content
                // throws into the catch, which also gives false.
                if (response.Content.ToString() == "")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "SaveParentalConsents");
                return false;
            }
        }
    }
}
