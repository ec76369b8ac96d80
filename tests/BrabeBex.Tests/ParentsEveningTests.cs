/*
 * Covers parents' evenings from the parent's side through the phone UI. There are two evenings at
 * Brookfield, one upcoming and one past, and one at Hillcrest where Mark already holds a booking.
 * The tests check the rendered rows and the bookings stored for each evening. Booking flows open
 * an evening, choose a time from a popup or from quick-book proposals, then confirm, after which
 * the evening page is rebuilt. Some tests change the seed between steps to see how the app reacts
 * to data that changes on the server.
 */
using System;
using System.Linq;
using SchoolServer;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// Parents' evenings: Oliver's at Brookfield (31 in nine days, 32 past), Jack's at Hillcrest (33, Mark
    /// already booked with Mme Dubois): the list, an evening's appointments, booking and cancelling a
    /// slot, quick booking from an arrival time, and messaging a teacher.
    /// </summary>
    public class ParentsEveningTests : AppTestBase
    {
        /// <summary>
        /// Signs in, adds Brookfield and opens the upcoming evening, returning its appointment
        /// page.
        /// </summary>
        string OpenSpringEvening()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");
            OpenMenu("Parents' Evening");
            return Phone.Tap("Spring Term Parents' Evening");
        }

        /// <summary>
        /// Reads the stored bookings of one evening straight from the seed.
        /// </summary>
        EveningBooking[] Bookings(int evening) => State.Seed.EveningBookings.Where(b => b.EveningID == evening).ToArray();

        [Fact]
        public void ListShowsThePupilsEveningsWithTheirBookingDeadlines()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");

            var screen = OpenMenu("Parents' Evening");
            Assert.Contains("DashboardParentsEveningListingPage", screen);
            var deadline = DateTime.Today.AddDays(7);
            // The upcoming evening closes in seven days at 18:00, and the regex accepts any
            // ordinal suffix. The past evening follows it with "Booking closed on".
            Assert.Matches(@"Spring Term Parents' Evening\n.+\nBooking will close on " + deadline.Day + @"(st|nd|rd|th) " + deadline.ToString("MMMM yyyy") + @", 18:00\n\[button\]\nAutumn Parents' Evening\n.+\nBooking closed on ", screen);
        }

        [Fact]
        public void EveningShowsBookedAndUnbookedAppointments()
        {
            SignInAsMark();
            OpenMenu("Parents' Evening");

            var screen = Phone.Tap("Year 9 Parents' Evening");
            Assert.Contains("[Quick Book]", screen);
            // Mark's existing booking shows with its room, time and a Cancel button, while
            // unbooked teachers show initials, subjects and a Book button.
            Assert.Contains("- Booked | Mme Dubois | Jack Collins - French | Main Hall | 17:10 | [Cancel]", screen);
            Assert.Contains("- [TT] | Ms Turner | English | [Book]", screen);
            // Nine unbooked appointments each end with both a Book button and a message button.
            Assert.Equal(9, screen.Split('\n').Count(l => l.EndsWith("| [Book] | [#ButtonSendMessage]")));
        }

        [Fact]
        public void BookingASlotTakesItFromTheFreeSlots()
        {
            OpenSpringEvening();

            var screen = Phone.Tap("Book");
            Assert.Contains("SelectTimePopUpView", screen);
            // The time popup opens with 15:50 as its first free slot.
            Assert.Contains("list:\n  - 15:50 |", screen);
            Phone.Tap("16:10");
            screen = Phone.Tap("#btnBook");
            Assert.Contains("Evening booked successfully", screen);
            screen = Phone.Answer("OK");
            Assert.Contains("- Booked | Mr Hughes | Oliver Collins - English, Maths, History | Classrooms | 16:10 | [Cancel]", screen);
            // The booking is stored against staff 801, the teacher whose row was booked.
            Assert.Equal(801, Bookings(31).Single().StaffID);

            // Mrs Khan: the parent is with Mr Hughes at 16:10.
            screen = Phone.Tap("Book");
            Assert.Contains("  - 16:00 |", screen);
            Assert.DoesNotContain("  - 16:10 |", screen);
        }

        /// <summary>
        /// Cancelling Mark's only booking turns the row back into a bookable one and empties
        /// evening 33's bookings.
        /// </summary>
        [Fact]
        public void CancellingABookingFreesTheSlot()
        {
            SignInAsMark();
            OpenMenu("Parents' Evening");
            Phone.Tap("Year 9 Parents' Evening");

            var screen = Phone.Tap("Cancel");
            Assert.Contains("Cancelled Successfully", screen);
            screen = Phone.Answer("OK");
            Assert.Contains("- [DD] | Mme Dubois | French | [Book]", screen);
            Assert.Empty(Bookings(33));
        }

        [Fact]
        public void QuickBookBooksTheTickedProposalsFromTheArrivalTime()
        {
            OpenSpringEvening();

            var screen = Phone.Tap("Quick Book");
            Assert.Contains("Select arrival time\nlist:\n  - 15:30 |", screen);
            Assert.Contains("  - 18:15 |", screen);
            // Choosing 17:00 as the arrival time proposes consecutive slots, one teacher at 17:00
            // and the next at 17:20.
            Phone.Tap("17:00");
            screen = Phone.Tap("OK");
            Assert.Contains("PEAutoBookingListPage", screen);
            Assert.Contains("- LL | Miss Lowe | PE | 17:00", screen);
            Assert.Contains("- PP | Mr Price | Music | 17:20", screen);
            // Tapping a proposal unticks it, so that teacher stays unbooked and only the remaining
            // proposals become the three stored bookings.
            Phone.Tap("Mr Price");
            screen = Phone.Tap("Book");
            Assert.Contains("- Booked | Miss Lowe | Oliver Collins - PE | Classrooms | 17:00 | [Cancel]", screen);
            Assert.Contains("- Booked | Mrs Khan | Oliver Collins - Science, Art | Classrooms | 17:30 | [Cancel]", screen);
            Assert.Contains("- [PP] | Mr Price | Music | [Book]", screen);
            Assert.Equal(3, Bookings(31).Length);
        }

        [Fact]
        public void TeacherIsMessagedFromAnAppointment()
        {
            OpenSpringEvening();

            var screen = Phone.Tap("#ButtonSendMessage");
            Assert.Contains("DashboardMessageDetailPage", screen);
            // The message page opens on the teacher named in the appointment, shown by the surname
            // under the back button.
            Assert.Contains("[#btnLeft]\nHughes\n", screen);
        }

        [Fact]
        public void TeacherIsMessagedWhileTheStaffListIsCached()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");
            OpenMenu("Messages");
            // Visiting the new-conversation page first loads the staff list, so messaging from the
            // appointment then runs while that list is held.
            Assert.Contains("DashboardNewConversationPage", Phone.Tap("Add_Account_Listing.png"));

            OpenMenu("Parents' Evening");
            Phone.Tap("Spring Term Parents' Evening");
            var screen = Phone.Tap("#ButtonSendMessage");
            Assert.Contains("[#btnLeft]\nHughes\n", screen);
        }

        [Fact]
        public void NothingIsBookedOnceTheDeadlineHasPassed()
        {
            OpenSpringEvening();
            Phone.Tap("Book");
            Phone.Tap("16:10");

            // The deadline moves into the past after a slot has been chosen but before Book is
            // tapped, so the refusal comes from the check at booking time.
            State.Seed.Schools.First(s => s.ID == "100234").ParentsEvenings.First(e => e.ID == 31).Deadline = "-1";
            var screen = Phone.Tap("#btnBook");
            Assert.DoesNotContain("Evening booked successfully", screen);
            Assert.Contains("- [HH] | Mr Hughes | English, Maths, History | [Book]", screen);
            Assert.Empty(Bookings(31));

            OpenMenu("Parents' Evening");
            screen = Phone.Tap("Spring Term Parents' Evening");
            Assert.Contains("There are no booked appointments", screen);
            // Reopening the evening after the deadline shows no bookings and no Quick Book button.
            Assert.DoesNotContain("Quick Book", screen);
        }

        [Fact]
        public void QuickBookLeavesOutTeachersWithoutAFreeSlot()
        {
            OpenSpringEvening();
            Phone.Tap("Quick Book");
            Phone.Tap("18:15");

            var screen = Phone.Tap("OK");
            Assert.Contains("- LL | Miss Lowe | PE | 18:20", screen);
            // From an 18:15 arrival, one teacher still has 18:20, while another has no free slot
            // and shows N/A.
            Assert.Contains("- HH | Mr Hughes | English, Maths, History | N/A", screen);
            screen = Phone.Tap("Book");
            Assert.Contains("- Booked | Miss Lowe | Oliver Collins - PE | Classrooms | 18:20 | [Cancel]", screen);
            // Only the teacher with a free slot is booked, giving a single booking for staff 803.
            Assert.Equal(803, Bookings(31).Single().StaffID);
        }
    }
}
