/*
 * Downloads the academic calendar as one JSON object holding three tables, turns them into model
 * collections and publishes them through Global. Table1 is read first, because its school-day row
 * supplies the title and colour that are stamped on every event description from Table2. The daily
 * rows from Table then pick up their events by matching calendar date, and their background colour
 * from the Table1 row with the same status code. The method returns false when the request returns
 * null or anything throws, and Global is only assigned after all three collections are built.
 */
using System;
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
using System.Collections.ObjectModel;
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
    public class AcademicCalenderDataAccess
    {
        public AcademicCalenderDataAccess()
        {
        }

        //This method is used to fetch students academic calender data
        public async Task<bool> GetAcademicCalenderData()
        {
            try
            {
                ObservableCollection<WholeAcademicYearCalendeModel> wholeAcademicCalenderCollection = new ObservableCollection<WholeAcademicYearCalendeModel>();
                ObservableCollection<AcademicCalenderModel> academicGeneralData = new ObservableCollection<AcademicCalenderModel>();
                ObservableCollection<AcademicCalenderEventdescriptionModel> eventDescriptionCollection = new ObservableCollection<AcademicCalenderEventdescriptionModel>();

                string token = await DataAccess.GetToken();
                var jsonTemporaryModel = await DataAccess.GetRequestHavingJSONContentTypeWithNoParameter(Constant.ACADEMIC_CALENDER, token);
                // A null here covers every failure the helper swallows: a transport error, a body
                // with a top-level "error" property, or an exception while building or parsing the
                // request.
                if (jsonTemporaryModel == null)
                {
                    return false;
                }
                // If a table name is absent, the cast yields null and the Count in the loop below
                // throws; the catch then turns that into a false result.
                var academicGeneral = (JArray)jsonTemporaryModel.SelectToken("Table1");
                var academicMonthly = (JArray)jsonTemporaryModel.SelectToken("Table");
                var academicEventdescription = (JArray)jsonTemporaryModel.SelectToken("Table2");

                // These stay empty strings when no Table1 row has the school-day code, so event
                // descriptions then get an empty title and colour.
                string dayinformationtitle = "";
                string colorcode = "";

                for (int i = 0; i < academicGeneral.Count; i++)
                {
                    AcademicCalenderModel academicObj = new AcademicCalenderModel(academicGeneral[i]);
                    // If several rows carry this code, the last one read wins.
                    if (academicObj.DayStatusCode == "SCHL")
                    {
                        dayinformationtitle = academicObj.DayStatusDescription;
                        colorcode = academicObj.ColourCode;
                    }

                    // Only the final row in Table1 gets a white line.
                    if (i == academicGeneral.Count - 1)
                    {
                        academicObj.LineColor = "#FFFFFF";
                    }

                    academicGeneralData.Add(academicObj);
                }

                for (int k = 0; k < academicEventdescription.Count; k++)
                {
                    AcademicCalenderEventdescriptionModel academicObj = new AcademicCalenderEventdescriptionModel(academicEventdescription[k]);
                    // All descriptions get the same title and colour, taken from the school-day
                    // row found above.
                    academicObj.EventDescriptionBackgroundColor = colorcode;
                    academicObj.EventDescriptionTitleInformation = dayinformationtitle;

                    eventDescriptionCollection.Add(academicObj);
                }

                for (int j = 0; j < academicMonthly.Count; j++)
                {
                    WholeAcademicYearCalendeModel academicObj = new WholeAcademicYearCalendeModel(academicMonthly[j]);


                    if (academicObj.HasDiaryEvents == true)
                    {
                        for (int l = 0; l < eventDescriptionCollection.Count; l++)
                        {
                            // Both sides are reduced to their Date before converting to text, so
                            // only the calendar day has to match. A day row at 09:00 and an event
                            // starting at 14:00 on the same day match; an event on the next day
                            // does not. One day can collect several events.
                            var aca = academicObj.Day.Date.ToString();
                            if (aca == eventDescriptionCollection[l].EventStartDate.Date.ToString())
                            {
                                academicObj.eventdescriptionList.Add(eventDescriptionCollection[l]);
                            }
                        }
                    }

                    // The first Table1 row with the same status code sets the colour and the loop
                    // stops; with no match, BackgroundColor keeps whatever the model gave it.
                    for (int m = 0; m < academicGeneralData.Count; m++)
                    {
                        if (academicGeneralData[m].DayStatusCode == academicObj.DayStatusCode)
                        {
                            academicObj.BackgroundColor = academicGeneralData[m].ColourCode;
                            break;
                        }
                    }

                    wholeAcademicCalenderCollection.Add(academicObj);
                }

                Global.academicData = wholeAcademicCalenderCollection;
                Global.AcademicCalenderGeneralData = academicGeneralData;
                Global.EventDescriptionData = eventDescriptionCollection;
                return true;
            }
            catch (Exception e1)
            {
                return false;
            }
        }
    }
}
