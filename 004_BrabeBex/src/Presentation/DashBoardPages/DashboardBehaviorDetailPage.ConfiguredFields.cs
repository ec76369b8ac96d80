/*
 * Fills a detail page for one student behaviour record with up to twelve rows whose order and
 * captions come from a configuration list stored as JSON in Settings. The constructor deserializes
 * that list once and then starts GetBehaviourDetail. GetBehaviourDetail asks GetValue for
 * positions 1 to 12 in turn and shows or hides each row. GetValue returns a caption and a record
 * value for a position, or null when the position gives no usable field.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DashboardBehaviorDetailPage : ContentPage
    {
        /// <summary>
        /// The behaviour record whose properties GetValue reads.
        /// </summary>
        StudentBehaviourModel modal;
        ObservableCollection<BehaviourConfigurationModel> behaviourConfigurationCollection;

        public DashboardBehaviorDetailPage(StudentBehaviourModel data)
        {
            InitializeComponent();
            modal = data;
            // If the stored JSON deserializes to null, the empty fallback makes every position
            // resolve to no field, so all twelve rows hide.
            behaviourConfigurationCollection = JsonConvert.DeserializeObject<ObservableCollection<BehaviourConfigurationModel>>(Settings.BehaviourConfiguration)
                ?? new ObservableCollection<BehaviourConfigurationModel>();

            // This method is async void, so the constructor returns before the rows are filled.
            GetBehaviourDetail();
        }

        /// <summary>
        /// Row i shows the field the school put at position i, under the school's caption; a
        /// position without a field hides its row.
        /// </summary>
        async void GetBehaviourDetail()
        {
            // Each tuple holds a row grid, its caption label and its value label. Array index i
            // maps to configured position i + 1, so gridFirst shows position 1.
            var rows = new[] { (gridFirst, lblFirst, lblFirstDef), (gridSecond, lblSecond, lblSecondDef), (gridThird, lblThird, lblThirdDef),
                (gridFourth, lblFourth, lblFourthDef), (gridFifth, lblFifth, lblFifthDef), (gridSixth, lblSix, lblSixDef),
                (gridSeventh, lblSeven, lblSevenDef), (gridEight, lblEight, lblEightDef), (gridNine, lblNine, lblNineDef),
                (gridTen, lblTen, lblTenDef), (gridEleven, lblEleven, lblElevenDef), (gridTwelve, lblTwelve, lblTwelveDef) };
            for (int i = 0; i < rows.Length; i++)
            {
                // Positions are fetched one after another. GetValue contains no awaits, so each
                // call completes synchronously.
                var value = await GetValue(i + 1);
                rows[i].Item1.IsVisible = value != null;
                if (value != null)
                {
                    // Element 0 is the configured DisplayedName and element 1 is the record value;
                    // a null value casts to a null label text.
                    rows[i].Item2.Text = (string)value[0];
                    rows[i].Item3.Text = (string)value[1];
                }
            }
        }

        async Task<JArray> GetValue(int position)
        {
            try
            {
                var tempArr = new JArray();
                // If no entry has this position, FirstOrDefault yields null and reading FieldName
                // throws. The catch below then returns null, which hides the row.
                var x = behaviourConfigurationCollection
                     .FirstOrDefault(y => y.PositionFromTop == position)
                     .FieldName;
                tempArr.Add(behaviourConfigurationCollection.FirstOrDefault(y => y.PositionFromTop == position).DisplayedName);

                // Matching is exact and case-sensitive. For example, "teacher" or a null FieldName
                // falls to default and the row hides.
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

                    default:
                        return null;

                }
            }
            catch (Exception e)
            {
                // Returning null on any failure hides this row and lets the loop continue with the
                // next position.
                return null;
            }
        }
    }
}
