/*
 * Fetches two lists for the selected student over authenticated GETs. The first is outstanding
 * payments, keyed by the current user ID and the student ID; the second is outstanding balances,
 * keyed by the student ID alone. Both methods read the response's "Table" array and parse each row
 * into a model in array order. Each returns null when the array is empty and also when any step
 * throws, such as a missing selected student or a response without "Table".
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;
using BrabeBex.Models;
using RestSharp;
using Serilog;
using Xamarin.Forms;
using BrabeBex.Models.Store;

namespace BrabeBex.DataAccess
{
    public class OutstandingPaymentDataAccess : ContentPage
    {
        public OutstandingPaymentDataAccess() { }

        public async Task<ObservableCollection<OutstandingPaymentModel>> GetOutstandingPaymentDetails()
        {
            try
            {
                var selectChild = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string studentID = selectChild.studentID;

                //Token Check
                string token = await DataAccess.GetToken();

                string _ACCESSTOKEN = token;
                string _PERSONID = studentID;
                string userId = Settings.userID;
                // The user and student IDs are joined with "/", so user 7 and student 42 append
                // "7/42" to the constant prefix.
                string endPoint = Constant.FIND_OUTSTANDING_PAYMENTS + userId + "/" + _PERSONID;

                JObject json = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, _ACCESSTOKEN);

                // GetValue returns null for a missing key, and the Count check below then throws
                // into the catch, which yields null.
                JArray jsonTable1 = (JArray)json.GetValue("Table");

                OutstandingPaymentModel outstandingPaymentModel;
                if (jsonTable1.Count > 0)
                {
                    ObservableCollection<OutstandingPaymentModel> lstOutstandingPaymentModel = new ObservableCollection<OutstandingPaymentModel>();
                    foreach (var jsonTable1Token in jsonTable1)
                    {
                        outstandingPaymentModel = new OutstandingPaymentModel();
                        outstandingPaymentModel.Parse(jsonTable1Token);
                        lstOutstandingPaymentModel.Add(outstandingPaymentModel);
                    }

                    // The list is built only when rows exist, so a non-null result always has at
                    // least one item.
                    return lstOutstandingPaymentModel;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }

        }

        /// <summary>
        /// Unlike the method above, the path carries only the student ID and not the user ID. Null
        /// again covers both an empty "Table" and any exception.
        /// </summary>
        public async Task<ObservableCollection<OutstandingBalanceModel>> GetOutstandingBalances()
        {
            try
            {
                var selectChild = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                string studentID = selectChild.studentID;

                string token = await DataAccess.GetToken();
                string _ACCESSTOKEN = token;
                string endPoint = Constant.FIND_OUTSTANDING_BALANCES + studentID;

                JObject json = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, _ACCESSTOKEN);

                JArray jsonTable1 = (JArray)json.GetValue("Table");

                OutstandingBalanceModel outstandingBalanceModel;
                if (jsonTable1.Count > 0)
                {
                    ObservableCollection<OutstandingBalanceModel> lstOutstandingPaymentModel = new ObservableCollection<OutstandingBalanceModel>();
                    foreach (var jsonTable1Token in jsonTable1)
                    {
                        outstandingBalanceModel = new OutstandingBalanceModel();
                        outstandingBalanceModel.Parse(jsonTable1Token);
                        lstOutstandingPaymentModel.Add(outstandingBalanceModel);
                    }
                    // As in the payments method, a non-null result here always holds at least one
                    // parsed row.
                    return lstOutstandingPaymentModel;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return null;
            }
        }
    }
}
