/*
 * Fetches the timetable from the given endpoint and keeps only the lessons whose start date falls
 * on Global.SelectedDate, sorted by start time. The last kept lesson gets a white line colour. The
 * method returns null when the server denies authorization or when anything throws. The shared
 * progress indicator is hidden on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Framework.WebServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Xamarin.Essentials;
using Syncfusion.Licensing;
using BrabeBex.Helpers;
using RestSharp.Extensions;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;
using Polly;
using System.Net;
using Framework.WebServices.Models.Authentication;
using Framework.Business.Parent;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms.Xaml;
using Framework.Business.Parent.Contracts.Environment;

namespace BrabeBex.DataAccess
{
    public class StudentTimeTableDataAccess
    {
        private List<StudentTimeTableModel> timeTableList = new List<StudentTimeTableModel>();

        public async Task<List<StudentTimeTableModel>> GetTimeTableData(string endPoint)
        {
            SchoolInfoModel schoolInfo = JsonConvert.DeserializeObject<SchoolInfoModel>(Settings.SelectedSchoolDetails);
            SelectChildModel selectedStudentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            TaskCompletionSource<IRestResponse> tcs = new TaskCompletionSource<IRestResponse>();

            try
            {
                string token = await DataAccess.GetToken();

				var request = new RestRequest(endPoint, Method.GET);
				request.AddHeader("Content-type", "application/json");
				request.AddHeader("Authorization", "Bearer  " + token);
				request.AddHeader("ContactID", Settings.userID);
				if (Settings.IsPrivateSchool)
				{
					request.AddHeader("ProxyType", "mcas");
					request.AddHeader("SchoolID", schoolInfo.SchoolID);
				}

				// The base URL is resolved after the request is built; RestSharp combines the two
				// only when the request is executed.
				string baseURl = await Constant.GetBaseUrl(schoolInfo.SchoolID);

				var client = new RestClient(baseURl);

				// On a transport error, the indicator is hidden inside the callback as well as in
				// finally.
				client.ExecuteAsync(request, restResponse =>
				{
					if (restResponse.ErrorException != null)
					{
						Log.Logger.Error(restResponse.ErrorException, "GetTimeTableData failed!");
						DependencyService.Get<IProgressInterface>().Hide();
					}
					tcs.SetResult(restResponse);
				});

				var response = await tcs.Task;

				LogHelper.LogWebServiceResponse(response, false);

				JObject o = JObject.Parse(response.Content);
				string message = (string)o.GetValue("Message");
				// An authorization denial comes back as a JSON object with this exact Message
				// text, and it is reported as null rather than as an empty list.
				if (!string.IsNullOrEmpty(message) && message == "Authorization has been denied for this request.")
				{
					return null;
				}

				// A missing "Table" makes the cast null and Count throw, which leads to the catch
				// and a null result.
				var table = (JArray)o.GetValue("Table");
				for (int i = 0; i < table.Count; i++)
				{
					StudentTimeTableModel obj = new StudentTimeTableModel(table[i]);

					// The "ddMMyy" format compares day, month and two-digit year, and ignores the
					// time. Both 5 March 2024 08:30 and 5 March 2024 13:00 format as "050324", so
					// both lessons are kept.
					if (Global.SelectedDate.ToString("ddMMyy") == obj.StartDate.ToString("ddMMyy"))
					{
						timeTableList.Add(obj);
					}
				}

				timeTableList = timeTableList.OrderBy(t => t.StartDate).ToList();
				if (timeTableList.Count >= 1)
				{
					// The last lesson shown gets a white line, which hides its connector.
					timeTableList[timeTableList.Count - 1].LineColor = "#FFFFFF";
				}

				return timeTableList;
            }
			catch (Exception e1)
			{
				Log.Logger.Error(e1, "GetTimeTableData failed!");
				DependencyService.Get<IProgressInterface>().Hide();
				return null;
			}
			finally
			{
				// The finally block runs after the returns and after the catch, so the indicator
				// is hidden whether the method succeeds or fails.
				DependencyService.Get<IProgressInterface>().Hide();
			}
        }
    }
}
