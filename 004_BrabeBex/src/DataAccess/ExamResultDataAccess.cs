/*
 * Fetches the exam results for the student selected in Settings and converts each row of the
 * "Table" array into an ExamResultModel. The last row is flagged to show a trailing blank label.
 * The method never returns null: a failed request or an exception gives an empty list.
 */
using System;
using System.Collections.Generic;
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
using Framework.WebServices.Models.Authentication;
using Framework.Business.Parent;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms.Xaml;
using Framework.Business.Parent.Contracts.Environment;

namespace BrabeBex.DataAccess
{
    public class ExamResultDataAccess
    {
        public List<ExamResultModel> examResultList;
        /// <summary>
        /// The selected student is read once, when the instance is created. A student chosen later
        /// is not seen by this instance.
        /// </summary>
        public SelectChildModel _selectedStudentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
        public ExamResultDataAccess()
        {
        }

        public async System.Threading.Tasks.Task<List<ExamResultModel>> GetExamResults(string token)
        {
            try
            {
                examResultList = new List<ExamResultModel>();
                string endpoint = Constant.EXAM_RESULT + _selectedStudentInfo.studentID;
                var jsonTemporaryModel = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(endpoint, token);
                // The progress indicator is hidden as soon as the request finishes, before the
                // rows are converted.
                DependencyService.Get<IProgressInterface>().Hide();
                if (jsonTemporaryModel != null)
                {
                    JArray dataArr = (JArray)jsonTemporaryModel.GetValue("Table");

                    for (int i = 0; i <  dataArr.Count; i++)
                    {
                        ExamResultModel obj = new ExamResultModel(dataArr[i]);
                        // Only the final row gets the blank label, which gives the end of the list
                        // extra space.
                        if (i == dataArr.Count - 1)
                        {
                            obj.ShouldShowBlankLabel = true;
                        }
                        examResultList.Add(obj);
                    }

                    return examResultList;
                }
                else
                {
                    return examResultList;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // The catch returns a new empty list, so rows added before the failure are not
                // returned.
                List<ExamResultModel> examResultList = new List<ExamResultModel>();
                return examResultList;
            }

        }
    }
}
