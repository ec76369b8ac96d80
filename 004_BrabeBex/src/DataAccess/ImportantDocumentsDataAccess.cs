/*
 * Fetches the selected student's important-document list and individual document files from the
 * school's web API. Both methods read school details from Settings, resolve the base URL and fetch
 * a token. They build a request with bearer, ContactID and, for private schools, proxy headers,
 * and wait for RestSharp's callback through a TaskCompletionSource. The list call turns a JSON
 * array into ImportantDocumentsModel items, while the file call returns the body with its quotes
 * stripped. Errors inside the try are logged and reported as null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using BrabeBex.Helpers;
using BrabeBex.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrabeBex.DataAccess
{
    public class ImportantDocumentsDataAccess
    {
        public async Task<ObservableCollection<ImportantDocumentsModel>> GetImportantDocuments()
        {
            // School details, the base URL and the student ID are all read before the try, so
            // failures in them propagate instead of returning null.
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolData.SchoolID));
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            string studentID = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation).studentID;
            try
            {
                string token = await DataAccess.GetToken();
                // This is a GET with studentID appended directly to the document-list path.
                RestRequest mRestRequest = new RestRequest(Constant.GET_IMPORTANT_DOCUMENTS + studentID, Method.GET);
                mRestRequest.AddHeader("Content-Type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolData.SchoolID);
                }
                mRestRequest.RequestFormat = DataFormat.Json;

                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetImportantDocuments");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });

                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // The body must be a JSON array, because a JSON object makes the cast throw into
                // the catch. A null result takes the else branch below.
                var importantDocumentsResponse = (JArray)JsonConvert.DeserializeObject(response.Content);
                if (importantDocumentsResponse != null)
                {
                    ObservableCollection<ImportantDocumentsModel> objDocumentList = new ObservableCollection<ImportantDocumentsModel>();
                    for (int i = 0; i < importantDocumentsResponse.Count; i++)
                    {
                        ImportantDocumentsModel objDocument = new ImportantDocumentsModel();
                        // Each array element is handed to the model's own Parse method to fill its
                        // fields.
                        objDocument.Parse(importantDocumentsResponse[i]);
                        // The last item is flagged only when there are more than 4 documents. With
                        // 5 documents, index 4 gets ShouldShowBlankLabel; with 4 or fewer, none
                        // does.
                        if ((i == importantDocumentsResponse.Count - 1) && importantDocumentsResponse.Count > 4)
                        {
                            objDocument.ShouldShowBlankLabel = true;
                        }
                        objDocumentList.Add(objDocument);
                    }
                    // An empty array returns null rather than an empty collection, so callers see
                    // the same value for no documents as for a failure.
                    return objDocumentList.Count > 0 ? objDocumentList : null;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetImportantDocuments");
                return null;
            }
        }
        /// <summary>
        /// Requests one document by numeric ID with a POST to which no body is added. Returns the
        /// content with all double quotes removed, or null if anything inside the try throws.
        /// </summary>
        public async Task<string> GetImportantDocumentFile(int fileID)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            // As in GetImportantDocuments, these steps run before the try, so their exceptions
            // reach the caller.
            var webApimCient = new RestClient(await Constant.GetBaseUrl(schoolData.SchoolID));
            TaskCompletionSource<IRestResponse> taskCompletionSource = new TaskCompletionSource<IRestResponse>();
            try
            {
                string token = await DataAccess.GetToken();
                RestRequest mRestRequest = new RestRequest(Constant.GET_IMPORTANT_DOCUMENT_FILE + fileID.ToString(), Method.POST);
                mRestRequest.AddHeader("Content-Type", "application/json");
                mRestRequest.AddHeader("Authorization", "Bearer " + token);
                mRestRequest.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    mRestRequest.AddHeader("ProxyType", "mcas");
                    mRestRequest.AddHeader("SchoolID", schoolData.SchoolID);
                }
                mRestRequest.RequestFormat = DataFormat.Json;

                webApimCient.ExecuteAsync(mRestRequest, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Serilog.Log.Logger.Error(restResponse.ErrorException, "GetImportantDocumentFile");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    taskCompletionSource.SetResult(restResponse);
                });
                var response = await taskCompletionSource.Task;
                LogHelper.LogWebServiceResponse(response, false);
                // Removing every double quote unwraps a JSON string body, so a body of "abc" in
                // quotes becomes abc.
                var fileResponse = response.Content.Replace("\"", "");
                return fileResponse;
            }
            catch (Exception ex)
            {
                Serilog.Log.Logger.Error(ex, "GetImportantDocumentFile");
                return null;
            }
        }
    }
}
