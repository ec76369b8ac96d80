/*
 * Checks whether a club has space and opens tapped attachments for the clubs and trips page.
 * CheckClubReservation asks the data access object for room and alerts, naming the group kind,
 * when there is none. A tapped attachment is matched by ID against a cached list that is loaded on
 * first tap, and its file data is opened natively or in a viewer page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrabeBex.DataAccess;
using BrabeBex.Models.ClubsAndTrips;
using BrabeBex.Interfaces;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.ClubsAndTrips
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AvailableClubsAndTripsContentPage : ContentPage
    {

        /// <summary>
        /// Filled on the first tap; stays null if loading fails, so the next tap retries.
        /// </summary>
        List<ClubAttachment> _clubAttachments;
        public int ClubID { get; set; }
        /// <summary>
        /// Picks the alert wording: 1 is Club, 2 is Trip, and any other value is Wraparound Club.
        /// </summary>
        int groupType;
        ClubsAndTripsDataAccess _clubsAndTripsDataAccessObject = new ClubsAndTripsDataAccess();

        private async System.Threading.Tasks.Task<bool> CheckClubReservation(int clubID)
        {
            try
            {
                var result = await _clubsAndTripsDataAccessObject.CheckClubReservation(clubID);

                if (!result)
                {
                    var title = groupType == 1 ? "Club" : groupType == 2 ? "Trip" : "Wraparound Club";

                    await Application.Current.MainPage.DisplayAlert(" ", $"Selected {title} cannot be added as there is not enough space.", Constant.OK_Message);
                }
                return result;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // An exception counts as no space, but no alert is shown.
                return false;
            }
        }

        private async void AttachmentsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var clubAttachment = e.Item as ClubAttachment;
            if (_clubAttachments == null)
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                try
                {
                    // Uses the tapped item's ClubID, so later taps reuse whichever club's list was
                    // cached first.
                    var data = await _clubsAndTripsDataAccessObject.GetAvailableClubsListingDetail(clubAttachment.ClubID.ToString(), true);
                    _clubAttachments = data?.ClubAttachmentList?.ToList();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }
                finally
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                }
            }
            if (_clubAttachments == null) return;
            // The cached copy, not the tapped item, supplies FileData and FileName.
            var work = _clubAttachments.FirstOrDefault(c => c.ClubAttachmentID == clubAttachment.ClubAttachmentID);
            if (work == null || work.FileData == null) return;

            try
            {
                DependencyService.Get<IDocumentOpener>().OpenDocument(work.FileData, work.FileName);
            }
            catch (Exception)
            {
                // Shown only when the platform document opener throws.
                await Navigation.PushAsync(new ViewDocumentContentPage(work.FileData, work.FileName, false));
            }
        }
    }
}
