/*
 * Lists the options available for the currently selected student and opens a tapped option in a
 * web view page. Each time the page appears, it reads the selected student from stored JSON
 * settings, fetches that student's options and binds them to the list, showing a no-data label
 * when the result is empty. Any failure hides the progress indicator and shows the no-data label
 * instead.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Options
{
    public partial class OptionsPage : ContentPage
    {
        public OptionsPage()
        {
            InitializeComponent();
            Title = Global.ConfigurationData.MCASOptionsModuleTitle;
        }

        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var stu = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);


                var lstC2Verify = await new ConfigurationDataAccess().GetOptionsAsync(stu.studentID);
                DependencyService.Get<IProgressInterface>().Hide();

                ListViewOptions.ItemsSource = lstC2Verify;
                // A null result leaves both visibility flags as they were set in the markup or by
                // the last appearance.
                if (lstC2Verify != null)
                {
                    LabelNoData.IsVisible = lstC2Verify.ToList().Count == 0;
                    ListViewOptions.IsVisible = lstC2Verify.ToList().Count != 0;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IProgressInterface>()?.Hide();
                ListViewOptions.IsVisible = false;
                LabelNoData.IsVisible = true;
                Log.Logger.Error(ex, "OptionsPage - OnAppearing");
            }
        }

        private async void
            ListViewOptions_OnItemTapped(object sender, ItemTappedEventArgs e) //Items Click or Item Tapped
        {
            // Tapped items that are not OptionDTO are ignored.
            if (e.Item is OptionDTO option)
                await Navigation.PushAsync(new OptionsFormPage(option));
        }
    }
}
