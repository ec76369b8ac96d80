/*
 * Xamarin.Forms page that shows a pupil's special-needs provision and need in labels. Date strings
 * are reformatted through ShowDate, and the back button pops the page off the navigation stack.
 */
using System;
using System.Globalization;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Framework.Business;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentSENDetails : ContentPage
    {
        /// <summary>
        /// Builds the XAML controls; the data constructor chains here so the labels exist before
        /// they are filled.
        /// </summary>
        public StudentSENDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the pupil's provision and need; a section without data stays hidden.
        /// </summary>
        public StudentSENDetails(StudentSEN sen) : this()
        {
            // The built-in navigation bar is hidden, so leaving the page goes through
            // BackButton_Action.
            NavigationPage.SetHasNavigationBar(this, false);
            if (sen?.Provisions != null)
            {
                txtProvision.Text = sen.Provisions.Provision;
                txtStartStage.Text = ShowDate(sen.Provisions.StartDate);
                txtReviewDate.Text = ShowDate(sen.Provisions.ReviewDate);
                txtEndDateProv.Text = ShowDate(sen.Provisions.EndDate);
                stackProvision.IsVisible = true;
            }
            if (sen?.Needs != null)
            {
                txtNeed.Text = sen.Needs.TypeOfNeed;
                txtPriority.Text = sen.Needs.Priority.ToString();
                txtStartDate.Text = ShowDate(sen.Needs.StartDate);
                txtEndDateNeed.Text = ShowDate(sen.Needs.EndDate);
                txtNotes.Text = sen.Needs.NeedNote;
                stackNeeds.IsVisible = true;
            }
        }

        /// <summary>
        /// Parses with invariant culture and rewrites as day/month/year; the slashes follow the
        /// current culture's date separator. Null or unparsable text is returned unchanged.
        /// </summary>
        private static string ShowDate(string value)
        {
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date.ToString("dd/MM/yyyy") : value;
        }

        private void BackButton_Action(object sender, EventArgs e)
        {
            // Pops without animation, and the returned task is not awaited.
            Navigation.PopAsync(false);
        }
    }
}
