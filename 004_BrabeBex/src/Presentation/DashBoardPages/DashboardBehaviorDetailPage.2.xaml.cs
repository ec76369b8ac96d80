using System;
using System.Linq;
using System.Threading.Tasks;
using Framework.Business.Parent.Behavior;
using Framework.Business.Parent.Behavior.Service;
using Framework.Business.Parent.DashboardService;
using Newtonsoft.Json.Linq;
using BrabeBex.Models;
using BrabeBex.Models.ApiModels;
using BrabeBex.Presentation.LocationUtils;
using BrabeBex.Service;
using BrabeBex.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardBehaviorDetailPage : ContentPage
    {
        public DashboardBehaviorDetailPage()
        {
            InitializeComponent();

            // GetBehaviourDetail is called without being awaited here, so the constructor returns
            // before the detail is loaded and rows must tolerate filling in later.
            GetBehaviourDetail();
        }

        /// <summary>
        /// Returns a two-item array of the configured label and then the record's value for that
        /// field, or null when the position has no configured row or the field name is not
        /// recognised.
        /// </summary>
        async Task<JArray> GetValue(int position)
        {
            try
            {
                var tempArr = new JArray();
                // When no configuration entry has this PositionFromTop, FirstOrDefault yields null
                // and reading FieldName throws; the catch turns that into a null result.
                var x = behaviourConfigurationCollection
                     .FirstOrDefault(y => y.PositionFromTop == position)
                     .FieldName;
                // The same lookup is repeated for the label, so label and value both come from the
                // first entry at this position.
                tempArr.Add(behaviourConfigurationCollection.FirstOrDefault(y => y.PositionFromTop == position).DisplayedName);

                switch (x)
                {
                    case "Teacher":

                        tempArr.Add(modal.Owner);
                        return tempArr;

                    case "Date":
                        tempArr.Add(modal.EventDateString);
                        return tempArr;

                    case "Subject":
                        tempArr.Add(modal.Subject);
                        return tempArr;

                    case "Comment":
                        tempArr.Add(modal.Comments);
                        return tempArr;

                    case "Event":
                        tempArr.Add(modal.EventName);
                        return tempArr;

                    case "Outcome":
                        tempArr.Add(modal.OutcomeName);
                        return tempArr;

                    case "ActionDescription":
                        tempArr.Add(modal.ActionDescription);
                        return tempArr;

                    case "Action":
                        tempArr.Add(modal.ActionName);
                        return tempArr;

                    case "ActionDate":
                        tempArr.Add(modal.InstantDateString);
                        return tempArr;

                    case "Class":
                        tempArr.Add(modal.Class);
                        return tempArr;

                    case "OutcomeDescription":
                        tempArr.Add(modal.OutcomeDescription);
                        return tempArr;

                    case "Witness":
                        tempArr.Add(modal.Witness);
                        return tempArr;

                    // A field name outside this list gives null rather than an empty row, so
                    // callers must check for null.
                    default:
                        return null;

                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }
}
