/*
 * Loads the selected student's instalment plans for the current user and nests each plan's
 * instalment rows under it. One authenticated GET returns two tables: "Table" holds one row per
 * plan, and "Table1" holds instalment rows that are matched to plans by InstalmentGuid. The
 * student comes from the JSON stored in Settings.SelectedStudentInformation, so a student must be
 * selected before the call.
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
    public class InstalmentPaymentDataAccess : ContentPage
    {
        public InstalmentPaymentDataAccess() { }

        /// <summary>
        /// Returns null both when "Table" is empty and when anything throws, including a response
        /// with no "Table" key, so callers cannot tell "no plans" apart from a failure.
        /// </summary>
        public async Task<ObservableCollection<InstalmentPaymentModel>> FindProductsPaymentsInstalments()
        {
            try
            {
                SelectChildModel studentDetails = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);

                //Token Check
                string token = await DataAccess.GetToken();

                string _ACCESSTOKEN = token;
                // The user ID and student ID are joined with "/", so user 7 and student 42 append
                // "7/42" to the constant prefix.
                string endPoint = Constant.FIND_PRODUCTS_PAYMENT_INSTALMENTS + Settings.userID + "/" +studentDetails.studentID;

                JObject json = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endPoint, _ACCESSTOKEN);

                JArray jsonTable1 = (JArray)json.GetValue("Table");
                JArray jsonTable2 = (JArray)json.GetValue("Table1");

                InstalmentPaymentModel instalmentPaymentModel;
                InstalmentDetailModel instalmentDetailModel;
                ObservableCollection<InstalmentPaymentModel> lstInstalmentPaymentModel = new ObservableCollection<InstalmentPaymentModel>();

                if (jsonTable1.Count > 0)
                {
                    foreach (var jsonTable1Token in jsonTable1)
                    {
                        instalmentPaymentModel = new InstalmentPaymentModel();
                        instalmentPaymentModel.Parse(jsonTable1Token);
                        // A missing "Table1" leaves each plan with no details and with IsPaid as
                        // Parse set it.
                        if (jsonTable2 != null)
                        {
                            // Every detail row is parsed again for each plan, so 3 plans and 10
                            // detail rows mean 30 parses. Rows whose guid matches no plan are
                            // dropped.
                            foreach (var jsonTable2Token in jsonTable2)
                            {
                                instalmentDetailModel = new InstalmentDetailModel();
                                instalmentDetailModel.Parse(jsonTable2Token);
                                if (instalmentDetailModel.InstalmentGuid == instalmentPaymentModel.InstalmentGuid)
                                {
                                    instalmentPaymentModel.InstalmentDetails.Add(instalmentDetailModel);

                                    // The plan's IsPaid means "has an unpaid instalment" (it shows the next payment).
                                    instalmentPaymentModel.IsPaid |= !instalmentDetailModel.IsPaid;

                                }
                            }
                        }

                        lstInstalmentPaymentModel.Add(instalmentPaymentModel);
                    }

                    return lstInstalmentPaymentModel;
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
