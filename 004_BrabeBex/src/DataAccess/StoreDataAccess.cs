/*
 * Reads and changes store data for the signed-in user and the selected child: the product
 * catalogue, product images and variations, saved cards, club balances, the dinner money balance,
 * order history, a Paypoint barcode and stock checks, plus deleting a saved card. Each method gets
 * a bearer token from DataAccess.GetToken and reads user, school and student identity from
 * Settings, which must already hold JSON for the selected school or student. Some calls go through
 * DataAccess helpers that return parsed JSON or a string. The rest build a RestSharp request
 * against the base URL that Constant.GetBaseUrl returns for the school, and use a
 * TaskCompletionSource to turn the callback-based ExecuteAsync into an awaitable task. Exceptions
 * inside the try blocks become null, empty or false results instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using BrabeBex.Models;
using BrabeBex.Models.Store;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using BrabeBex.Helpers;
using System.Net;
using BrabeBex;

namespace BrabeBex.DataAccess
{
    /// <summary>
    /// Has no fields, and each call reads its context from Settings when it runs. Changing the
    /// selected school or child between calls therefore changes which server and records later
    /// calls use.
    /// </summary>
    public class StoreDataAccess
    {
        public StoreDataAccess()
        {
        }

        /// <summary>
        /// Builds the selected child's catalogue from one response that holds two arrays, parsing
        /// each row with its model's Parse. If an array is missing or empty, that part is skipped,
        /// so a model can come back with categories but no products. Returns null when there is no
        /// token or the helper returns null. Also returns null when anything throws, such as
        /// failing to deserialize the selected-student setting.
        /// </summary>
        public async Task<ProductListingModel> GetProductListing()
        {
            try
            {
                SelectChildModel selectedStudentDetails = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string studentID = selectedStudentDetails.studentID;

                // The path ends with the user ID and then the student ID. For example, user 15 and
                // student 42 give FIND_PRODUCT_CATALOGUE + "15/42".
                string endPoint = Constant.FIND_PRODUCT_CATALOGUE + Settings.userID + "/" + studentID;
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {
                    var returnResult = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, token, "");

                    if (returnResult != null)
                    {
                        var productListingModel = new ProductListingModel();
                        // Table rows become categories. The cast gives null when the key is
                        // absent, and the check below handles that.
                        var productCategories = (JArray)returnResult.GetValue("Table");

                        if (productCategories != null && productCategories.Count > 0)
                        {

                            for (int catId = 0; catId < productCategories.Count; catId++)
                            {

                                var categoryModel = new ProductCategotyModel();
                                categoryModel.Parse(productCategories[catId]);

                                productListingModel.ProductCategory.Add(categoryModel);

                            }
                        }

                        // Table1 rows become product entries and go through the same null-or-empty
                        // guard as the categories.
                        var productDetails = (JArray)returnResult.GetValue("Table1");

                        if (productDetails != null && productDetails.Count > 0)
                        {

                            for (int prodId = 0; prodId < productDetails.Count; prodId++)
                            {

                                var productModel = new ProductDetailListingModel();
                                productModel.Parse(productDetails[prodId]);

                                productListingModel.ProductListing.Add(productModel);

                            }
                        }
                        return productListingModel;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a product image as a bare base64 string. The settings lookup and base URL
        /// resolution run before the try, so failures there reach the caller as exceptions. A
        /// missing token, an empty body or a later exception gives null instead.
        /// </summary>
        public async Task<string> GetProductImage(string productId)
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string urlToUse = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var restClient = new RestClient(urlToUse);

            string endPoint = Constant.PRODUCT_IMAGE + productId;
            // ExecuteAsync reports through a callback. That callback completes tcs, which lets the
            // method await the response like any other task.
            var tcs = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {

                    var request = new RestRequest(endPoint, Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", "Bearer  " + token);
                    request.AddHeader("ContactID", Settings.userID);
                    // ContactID is always sent, while ProxyType and SchoolID are added only for
                    // private schools. Every direct RestSharp call in this class uses the same
                    // header pattern.
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    request.RequestFormat = DataFormat.Json;

                    restClient.ExecuteAsync(request, restResponse =>
                    {
                        tcs.SetResult(restResponse);
                    });
                    var response = await tcs.Task;
                    LogHelper.LogWebServiceResponse(response, false);
                    if (String.IsNullOrEmpty(response.Content))
                        return null;
                    // Removes the data-URI prefix and then every double quote. A JSON string body
                    // such as "data:image/jpg;base64,AAAA" becomes AAAA.
                    var jsonImageString = response.Content.Replace("data:image/jpg;base64,", "");
                    jsonImageString = jsonImageString.Replace("\"", "");
                    return jsonImageString;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetProductImage failed!");
                return null;
            }

        }


        /// <summary>
        /// Posts with no body to one product's variations for a student and keeps only variations
        /// whose parsed Quantity is above zero. An empty Table returns null, and so does a body
        /// that isn't JSON, a missing Table or any other exception. A non-empty Table whose rows
        /// all have zero quantity returns an empty collection rather than null, so callers must
        /// handle both.
        /// </summary>
        public async Task<ObservableCollection<ProductVariationDetailModel>> GetProductVariationDetails(int productID, string studentId)
        {
            SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            string urlToUse = await Constant.GetBaseUrl(schoolData.SchoolID);
            var restClient = new RestClient(urlToUse);

            var tcs = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                // For example, product 7 and student 42 give GET_PRODUCT_VARIATIONS +
                // "7/variations/42".
                string endPoint = Constant.GET_PRODUCT_VARIATIONS + productID.ToString() + "/variations/" + studentId;
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;

                restClient.ExecuteAsync(request, restResponse =>
                {
                    // Transport errors arrive in the callback as ErrorException rather than as
                    // thrown exceptions. They are logged here, and the progress indicator from
                    // DependencyService is hidden before the task completes.
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "GetProductVariationDetails failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;
                LogHelper.LogWebServiceResponse(response, false);

                JObject jResponse = JObject.Parse(response.Content);
                var productVariationLists = (JArray)jResponse.GetValue("Table");

                // Reading Count on a null Table throws inside the try, so a missing array also
                // ends with null.
                if (productVariationLists.Count > 0)
                {
                    var productVariationDetailModelList = new ObservableCollection<ProductVariationDetailModel>();
                    foreach (var data in productVariationLists)
                    {
                        var productVariationModel = new ProductVariationDetailModel();
                        productVariationModel.Parse(data);
                        if (productVariationModel.Quantity > 0)
                        {
                            productVariationDetailModelList.Add(productVariationModel);
                        }
                    }

                    return productVariationDetailModelList;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetProductVariationDetails failed!");
                return null;
            }
        }


        /// <summary>
        /// Loads the user's saved cards from the CardsList array returned by the shared JSON
        /// helper. It never returns null: no token, a null result, a missing CardsList or any
        /// exception all give an empty collection.
        /// </summary>
        public async Task<ObservableCollection<CardDetailsModel>> GetSavedCardsListing()
        {
            try
            {
                string endPoint = "api/v1/mcas/payments/getUserCardDetails/" + Settings.userID;
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {
                    var jObjects = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, token, "");

                    if (jObjects != null)
                    {
                        var cardDetailsList = new ObservableCollection<CardDetailsModel>();
                        var cardsDetailsArray = (JArray)jObjects.GetValue("CardsList");
                        // If CardsList is absent, the foreach over null throws, and the catch
                        // turns that into an empty collection.
                        foreach (var data in cardsDetailsArray)
                        {
                            var cardDetailsModel = new CardDetailsModel();
                            cardDetailsModel.Parse(data);
                            cardDetailsList.Add(cardDetailsModel);
                        }
                        return cardDetailsList;
                    }
                }
                return new ObservableCollection<CardDetailsModel>();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetProductVariationDetails failed!");
                return new ObservableCollection<CardDetailsModel>();
            }
        }

        /// <summary>
        /// Requests balances for several students in one call and deserializes the raw string
        /// response straight into TransferPaymentModel objects. Every failure path returns an empty
        /// list, including a null studentIDs list, which throws in the loop.
        /// </summary>
        public async Task<List<TransferPaymentModel>> GetClubBalancesListing(List<string> studentIDs)
        {
            try
            {
                // Joins the IDs with commas, with none before the first. For example, ["12", "34",
                // "56"] becomes 12,34,56, and an empty list leaves the path ending in a slash.
                bool first = true;
                StringBuilder csvSB = new StringBuilder();
                foreach (string item in studentIDs)
                {
                    if (!first)
                    {
                        csvSB.Append(",");
                    }
                    csvSB.Append(item);
                    first = false;
                }
                string endPoint = "api/v1/mcas/payments/getBalancesForStudents/" + csvSB;
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {
                    var returnedResult = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameterReturnsString(endPoint, token, "");
                    if (returnedResult != null)
                    {
                        // The body must be a JSON array. Anything else throws here and lands in
                        // the catch.
                        return JsonConvert.DeserializeObject<List<TransferPaymentModel>>(returnedResult);
                    }
                }
                return new List<TransferPaymentModel>();
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetProductVariationDetails failed!");
                return new List<TransferPaymentModel>();
            }
        }


        /// <summary>
        /// Deletes a saved card by posting, with no body, to DELETE_USER_CARD_DETAILS with the
        /// card-detail ID appended. The result is RestSharp's IsSuccessful, which is true only when
        /// the request completed with a success status code. Any exception gives false.
        /// </summary>
        public async Task<bool> DeleteUserCardDetails(string userCardDetailID)
        {
            try
            {
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                string urlToUse = await Constant.GetBaseUrl(schoolData.SchoolID);
                var restClient = new RestClient(urlToUse);

                var tcs = new TaskCompletionSource<IRestResponse>();

                var token = await DataAccess.GetToken(false);
                string endPoint = Constant.DELETE_USER_CARD_DETAILS + userCardDetailID;
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                request.RequestFormat = DataFormat.Json;

                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        Log.Logger.Error(restResponse.ErrorException, "DeleteUserCardDetails failed!");
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;
                LogHelper.LogWebServiceResponse(response, false);

                return response.IsSuccessful;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "DeleteUserCardDetails failed!");
                return false;
            }
        }

        /// <summary>
        /// Returns the raw body from the selected student's dinner balance endpoint without parsing
        /// it. The token is fetched before the try, so an exception from GetToken reaches the
        /// caller. With no token, or when a later step throws, the result is an empty string.
        /// </summary>
        public async Task<string> GetDinnerMoneyBalance()
        {
            var token = await DataAccess.GetToken(false);
            if (token != null)
            {
                try
                {
                    SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                    SelectChildModel selectedStudentDetails = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                    string selectedStudentId = selectedStudentDetails.studentID;
                    string urlToUse = await Constant.GetBaseUrl(schoolInfo.SchoolID);
                    var restClient = new RestClient(urlToUse);
                    var tcs = new TaskCompletionSource<IRestResponse>();
                    // For example, student 42 gives STUDENTS + "42/" + DINNER_BALANCE.
                    string endPoint = Constant.STUDENTS + selectedStudentId + "/" + Constant.DINNER_BALANCE;
                    var request = new RestRequest(endPoint, Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", "Bearer  " + token);
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    restClient.ExecuteAsync(request, restResponse =>
                    {
                        // A transport error is only logged here, so the method still returns
                        // whatever Content the response carries.
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "GetDinnerMoneyBalance failed!");
                        }
                        tcs.SetResult(restResponse);
                    });

                    var response = await tcs.Task;
                    LogHelper.LogWebServiceResponse(response, false);

                    return response.Content;
                }
                catch (Exception ex)
                {
                    Log.Logger.Error(ex, "GetDinnerMoneyBalance failed!");
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Builds the user's orders from two arrays: Table holds one row per order, and Table1
        /// holds the line rows of all orders together. A missing array makes its foreach throw,
        /// which gives null, as do no token and a null helper result.
        /// </summary>
        public async Task<List<OrderHistoryModel>> GetOrderHistory()
        {
            try
            {
                string endPoint = Constant.ORDERS_BY_USER + Settings.userID;
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {
                    var returnResult = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, token, "");

                    if (returnResult != null)
                    {
                        var listOfOrderHistories = new List<OrderHistoryModel>();
                        var listOfOrderDetails = new List<OrderDetailModel>();
                        var transactionsDetails = (JArray)returnResult.GetValue("Table");
                        var detailsOfRows = (JArray)returnResult.GetValue("Table1");
                        // Line rows are parsed before the orders so that each order can pick its
                        // own lines in the next loop.
                        foreach (var data in detailsOfRows)
                        {
                            var orderHistoryModel = new OrderDetailModel();
                            orderHistoryModel.Parse(data);
                            listOfOrderDetails.Add(orderHistoryModel);
                        }
                        foreach (var data in transactionsDetails)
                        {
                            var orderHistoryModel = new OrderHistoryModel();
                            orderHistoryModel.Parse(data);
                            // Each order scans every line row for a matching OrderID. If Table1
                            // has three rows for order 7 and one for order 8, order 7 gets a list
                            // of three. An order with no matching lines gets an empty list, and
                            // lines whose OrderID matches no order are left out of the result.
                            var rowsOfOrder = listOfOrderDetails.Where(s => s.OrderID.Equals(orderHistoryModel.OrderID)).ToList();
                            orderHistoryModel.OrderDetailList = rowsOfOrder;
                            listOfOrderHistories.Add(orderHistoryModel);
                        }
                        return listOfOrderHistories;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetDinnerMoneyBalance failed!");
                return null;
            }
        }

        /// <summary>
        /// Fetches a barcode string and returns the response body with every double quote removed.
        /// Settings and base URL are read before the try, so failures there propagate. No token or
        /// a later exception gives an empty string.
        /// </summary>
        public async Task<string> GetPaypointBarcodeString()
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            SelectChildModel selectedStudentDetails = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            string urlToUse = await Constant.GetBaseUrl(schoolInfo.SchoolID);
            var restClient = new RestClient(urlToUse);

            string endPoint = Constant.GET_PAYPOINT_BARCODE;
            var tcs = new TaskCompletionSource<IRestResponse>();
            try
            {
                var token = await DataAccess.GetToken(false);
                if (token != null)
                {
                    var request = new RestRequest(endPoint, Method.GET);
                    request.AddHeader("Content-type", "application/json");
                    request.AddHeader("Authorization", "Bearer  " + token);
                    request.AddHeader("ContactID", Settings.userID);
                    if (Settings.IsPrivateSchool)
                    {
                        request.AddHeader("ProxyType", "mcas");
                        request.AddHeader("SchoolID", schoolInfo.SchoolID);
                    }
                    request.RequestFormat = DataFormat.Json;

                    restClient.ExecuteAsync(request, restResponse =>
                    {
                        if (restResponse.ErrorException != null)
                        {
                            Log.Logger.Error(restResponse.ErrorException, "GetDinnerMoneyBalance failed!");
                        }
                        tcs.SetResult(restResponse);
                    });

                    var response = await tcs.Task;
                    LogHelper.LogWebServiceResponse(response, false);
                    // Removing the quotes turns a JSON string body into its bare text. If Content
                    // is null, this throws and the catch returns an empty string.
                    var barCode = response.Content.Replace("\"", "");
                    return barCode;
                }
                return "";
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "GetDinnerMoneyBalance failed!");
                return "";
            }
        }

        /// <summary>
        /// Posts the product IDs as a JSON array body to IS_ITEM_IN_STOCK and returns the raw
        /// response body for the caller to interpret. Any exception gives an empty string.
        /// </summary>
        public async Task<string> IsItemInStock(List<int> productIDs)
        {
            List<ab<int>> obj;
            try
            {
                // Each ID is wrapped in an ab<int> before serialization, so the body's shape
                // follows that type's serialized members. A null productIDs throws here and ends
                // in the catch.
                obj = productIDs.Select(x => new ab<int>(x)).ToList();
                string requestObjectStr = JsonConvert.SerializeObject(obj);
                SchoolInfoModel schoolData = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
                string urlToUse = await Constant.GetBaseUrl(schoolData.SchoolID);
                var restClient = new RestClient(urlToUse);

                var tcs = new TaskCompletionSource<IRestResponse>();

                var token = await DataAccess.GetToken(false);

                string endPoint = Constant.IS_ITEM_IN_STOCK;
                var request = new RestRequest(endPoint, Method.POST);
                request.AddHeader("Content-Type", "application/json");
                request.AddHeader("Authorization", "Bearer " + token);
                request.AddHeader("ContactID", Settings.userID);
                if (Settings.IsPrivateSchool)
                {
                    request.AddHeader("ProxyType", "mcas");
                    request.AddHeader("SchoolID", schoolData.SchoolID);
                }
                // Passing the JSON text as a RequestBody parameter named application/json sends it
                // as the raw request body instead of as form fields.
                request.AddParameter("application/json", requestObjectStr, ParameterType.RequestBody);
                request.RequestFormat = DataFormat.Json;
                restClient.ExecuteAsync(request, restResponse =>
                {
                    if (restResponse.ErrorException != null)
                    {
                        // On a transport error the progress indicator is hidden without logging.
                        // The response is still passed back, and its Content is returned.
                        DependencyService.Get<IProgressInterface>().Hide();
                    }
                    tcs.SetResult(restResponse);
                });

                var response = await tcs.Task;
                LogHelper.LogWebServiceResponse(response, false);
                return response.Content;
            }
            catch (Exception ex)
            {
                Log.Logger.Error(ex, "IsItemInStock Failed!");
                return "";
            }
        }
    }
}
