/*
 * Shows a popup offering the quarter-hour arrival times within a parents' evening and reports the
 * one chosen. The constructor builds the slots from the evening's start and end. The row button
 * keeps a single slot selected and rebinds the list. OK broadcasts the selected time through
 * MessagingCenter under "Arrival_Time_Selected", or closes the popup if nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using BrabeBex.Models.ParentsEvening;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectArrivalTimePopUpView : PopupPage
    {
        private ObservableCollection<ArrivalTimeModel> ArrivalTimes { get; set; }

        public SelectArrivalTimePopUpView(ParentsEveningModel selectedParentEvening)
        {
            InitializeComponent();
            lblWhenListIsEmpty.IsVisible = false;



            // Slots run every 15 minutes from midnight of the start day to 23:45, and only those
            // at or after StartDate and before EndDate are kept: a start of 18:10 and an end of
            // 20:00 give 18:15 through 19:45, seven slots. No slot falls after the start day, even
            // if EndDate does.
            List<DateTime> availableArravialTimes = new List<DateTime>();
            DateTime minDT = new DateTime(selectedParentEvening.StartDate.Year, selectedParentEvening.StartDate.Month,
                selectedParentEvening.StartDate.Day, 0, 0, 0);
            DateTime maxDT = new DateTime(selectedParentEvening.StartDate.Year, selectedParentEvening.StartDate.Month,
                selectedParentEvening.StartDate.Day, 23, 59, 59);
            for (DateTime dt = minDT; dt < maxDT; dt = dt.AddMinutes(15))
            {
                availableArravialTimes.Add(dt);
            }

            availableArravialTimes = availableArravialTimes.Where(dt =>
                dt >= selectedParentEvening.StartDate &&
                dt < selectedParentEvening.EndDate).ToList();


            List<ArrivalTimeModel> models = new List<ArrivalTimeModel>();
            foreach (DateTime availableArravialTime in availableArravialTimes)
            {
                models.Add(new ArrivalTimeModel(availableArravialTime));
            }

            ArrivalTimes = new ObservableCollection<ArrivalTimeModel>(models);

            arrivalTimeList.ItemsSource = null;
            arrivalTimeList.ItemsSource = ArrivalTimes;
        }



        /// <summary>
        /// Clearing every flag first keeps at most one slot selected.
        /// </summary>
        private  void BtnDropDown_OnClicked(object sender, EventArgs e)
        {
            //uncheck all
            foreach (ArrivalTimeModel parentEvening in ArrivalTimes)
            {
                parentEvening.IsSelected = false;
            }

            //check the one that has been selected
            var btn = (Button)sender;
            var arrivalTimeModel = btn.CommandParameter as ArrivalTimeModel;
            if (arrivalTimeModel != null) arrivalTimeModel.IsSelected = true;

            // ArrivalTimeModel raises no change events, so rebinding makes the list redraw
            // IconImage.
            arrivalTimeList.ItemsSource = null;
            arrivalTimeList.ItemsSource = ArrivalTimes;
        }

        private async void BtnOk_OnClicked(object sender, EventArgs e)
        {
            // Only the branch with no selection closes the popup here.
            var selectedPE = ArrivalTimes.FirstOrDefault(t => t.IsSelected);
            if (selectedPE != null)
            {
                // The colon in the formatted time is replaced with an underscore before it is
                // sent, so 18:15 goes as "18_15".
                var time=selectedPE.ArrivalTimeStr.Replace(":", "_");
                MessagingCenter.Send(this, "Arrival_Time_Selected", time);
            }
            else
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            }
        }
    }

    public class ArrivalTimeModel
    {
        public DateTime ArrivalTime { set; get; }
        public bool IsSelected { get; set; }

        /// <summary>
        /// The icon follows IsSelected but changes on screen only after the list is rebound.
        /// </summary>
        public string IconImage
        {
            get
            {
                return IsSelected ? "Message_selected.png" : "Message_Deselected.png";
            }
        }

        /// <summary>
        /// 24-hour clock whatever the culture, for example "18:15"; it also forms a path segment.
        /// </summary>
        public string ArrivalTimeStr => ArrivalTime.ToString("HH:mm");

        /// <summary>
        /// Every slot starts unselected, so OK only closes the popup until a row is tapped.
        /// </summary>
        public ArrivalTimeModel(DateTime arrivalTime)
        {
            ArrivalTime = arrivalTime;
            IsSelected = false;
        }
    }
}
