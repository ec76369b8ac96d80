/*
 * xUnit tests that drive the app through the simulated phone and check two things: the screen text
 * returned by each tap or answer, and the club records the server keeps in State. Each test signs
 * in and picks the pupil through OpenAsSarah, then walks the Clubs, Trips or Wraparound Care
 * pages. Club and Place read the seeded records for the Brookfield school. Tests assert on the
 * status of a place, or change a club's fields part-way through a flow to make a booking fail.
 * Screens are plain strings, so assertions are substring checks. Assert.Empty(Phone.Crashes)
 * checks that the phone recorded no crash during the flow.
 */
using System;
using System.Linq;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// Clubs, trips and wraparound care from the pupil menu: the three lists, a club's page, booking
    /// into the basket, running-balance sessions, the waiting list and club letters.
    /// </summary>
    public class ClubsAndTripsTests : AppTestBase
    {
        /// <summary>
        /// School ID as a string; it keys State.School and filters the seeded club places.
        /// </summary>
        const string Brookfield = "100234";
        /// <summary>
        /// Pupil ID that Place filters on, so every place and booking checked here is this child's.
        /// </summary>
        const int Oliver = 7001;

        /// <summary>Sarah at Brookfield (Oliver selected), then the menu entry.</summary>
        string OpenAsSarah(string menuItem)
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");
            // Returns the screen text of the opened menu page, so a test can assert on it straight
            // away.
            return OpenMenu(menuItem);
        }

        /// <summary>
        /// Single throws if the ID is missing or repeated. Tests set fields on the returned club,
        /// such as WaitingList or OtherPupils, to change what the app is served next.
        /// </summary>
        SchoolServer.Club Club(int id) => State.School(Brookfield).Clubs.Single(k => k.ID == id);

        /// <summary>
        /// Gives null when the pupil has no place for the club, which tests use to prove that
        /// nothing was booked or that a waiting-list entry was removed. It throws if two places
        /// match.
        /// </summary>
        SchoolServer.ClubPlace Place(int club) => State.Seed.ClubPlaces.SingleOrDefault(p => p.SchoolID == Brookfield && p.ClubID == club && p.PupilID == Oliver);

        [Fact]
        public void ClubsTripsAndWraparoundCareListEnrolledAvailableAndWaiting()
        {
            // The Clubs page opens on the enrolled list, so Choir and its staff name appear before
            // any tab is tapped.
            var screen = OpenAsSarah("Clubs");
            Assert.Contains("Choir", screen);
            Assert.Contains("Mr Price", screen);

            screen = Phone.Tap("Available");
            Assert.Contains("Art Club", screen);
            Assert.Contains("£5.00 to £10.00", screen);
            Assert.Contains("Football Club", screen);
            // An enrolled club must not be offered again under Available.
            Assert.DoesNotContain("Choir", screen);

            screen = Phone.Tap("Waiting List");
            Assert.Contains("There are no clubs to show.", screen);
            Assert.Empty(Phone.Crashes);

            screen = OpenMenu("Trips");
            Assert.Contains("There are no trips to show.", screen);
            screen = Phone.Tap("Available");
            Assert.Contains("Kingswood Residential", screen);
            Assert.DoesNotContain("Willow Farm", screen);

            // Wraparound Care shows a balance and has no waiting-list tab; its tabs are named
            // differently, as 'Available Wraparound Care'.
            screen = OpenMenu("Wraparound Care");
            Assert.Contains("Breakfast Club", screen);
            Assert.Contains("Balance", screen);
            Assert.DoesNotContain("Waiting List", screen);
            screen = Phone.Tap("Available Wraparound Care");
            Assert.Contains("After School Club", screen);
            Assert.Contains("£9.50", screen);
        }

        [Fact]
        public void TripPageShowsInstalmentsAndPutsTheDepositInTheBasketWithAHold()
        {
            OpenAsSarah("Trips");
            Phone.Tap("Available");
            var screen = Phone.Tap("Kingswood Residential");
            // The page class name in the screen text confirms that the tap opened the detail page
            // for an available trip.
            Assert.Contains("AvailableClubsAndTripsContentPage", screen);
            Assert.Contains("Instalment 3", screen);
            Assert.Contains("Kingswood Itinerary.pdf", screen);

            screen = Phone.Tap("Pay Deposit");
            Assert.Contains("I give permission for my child to take part in outdoor and adventurous activities.", screen);
            screen = Phone.Answer("Yes I give Consent");
            Assert.Contains("[Basket (1)]", screen);
            // Club 511 is the trip. Its place is created as a Hold whose expiry must lie more than
            // 15 minutes ahead.
            var hold = Place(511);
            Assert.Equal("Hold", hold.Status);
            Assert.True(hold.Expires > DateTime.Now.AddMinutes(15));

            screen = Phone.Tap("Basket");
            Assert.Contains("Kingswood Residential (Deposit)", screen);
            // The basket line is the deposit amount rather than the full trip price.
            Assert.Contains("£60.00", screen);
        }

        [Fact]
        public void RunningBalanceClubEnrolsInTheChosenSessionAndShowsTheBalance()
        {
            // With this school setting at False the enrolment below succeeds. The last test leaves
            // it unset, and there the same enrol of an unpaid session fails.
            State.School(Brookfield).Settings["MCASOnlinePaymentConfiguration_PreventNegativeBalance"] = "False";
            OpenAsSarah("Wraparound Care");
            Phone.Tap("Available Wraparound Care");
            var screen = Phone.Tap("After School Club");
            Assert.Contains("Short session to 16:30", screen);

            Phone.Tap("Short session to 16:30");
            var day = FirstBookableSession();
            // The calendar labels day buttons with the day number alone. FirstBookableSession
            // picks a session in the month the calendar opens on, so this tap finds the right day.
            Phone.Tap(day.Day.ToString());
            screen = Phone.Tap("Enrol");
            Assert.Contains("You're about to enrol your child into 1 session.", screen);
            Assert.Contains("6.00", screen);
            screen = Phone.Answer("Yes");

            // Assert.Single fails on zero or duplicate bookings; the booking must carry charge
            // 52202.
            var booking = Assert.Single(State.Seed.ClubBookings, b => b.SchoolID == Brookfield && b.ClubID == 522 && b.PupilID == Oliver);
            Assert.Equal(52202, booking.ChargeID);
            Assert.Equal("Enrolled", Place(522).Status);
            screen = Phone.Tap("Enrolled Wraparound Care");
            Assert.Contains("After School Club", screen);
            // Searching only from the club name onward makes sure the 6.00 belongs to that entry,
            // not to text earlier on the screen.
            Assert.Contains("6.00", screen.Substring(screen.IndexOf("After School Club")));
        }

        [Fact]
        public void FullClubJoinsTheWaitingListAndLeavesIt()
        {
            OpenAsSarah("Clubs");
            Phone.Tap("Available");
            var screen = Phone.Tap("Football Club");
            // Club 502 is full and still offers its waiting list, so Join Waiting List replaces
            // Add to Basket.
            Assert.Contains("Full", screen);
            Assert.DoesNotContain("Add to Basket", screen);

            screen = Phone.Tap("Join Waiting List");
            Assert.Equal("Waiting", Place(502).Status);
            // Joining moves the club off the Available list and onto the Waiting List tab.
            Assert.DoesNotContain("Football Club", screen);
            screen = Phone.Tap("Waiting List");
            Assert.Contains("Football Club", screen);

            // The delete button is found by its image name. After Yes the place record is removed,
            // not re-marked, so Place(502) becomes null.
            Phone.Tap("black_delete.png");
            screen = Phone.Answer("Yes");
            Assert.Null(Place(502));
            Assert.Contains("There are no clubs to show.", screen);
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void ClubLetterOpensOnTheDevice()
        {
            OpenAsSarah("Clubs");
            // The magnifying glass opens the enrolled Choir's details: its letter is listed, but
            // there is nothing to book.
            var screen = Phone.Tap("magnifyingGlass");
            Assert.Contains("Choir Concert Letter.pdf", screen);
            Assert.DoesNotContain("Add to Basket", screen);

            Phone.Tap("Choir Concert Letter.pdf");
            // Opening a document is checked through the device log rather than the screen.
            Assert.Contains(Phone.DeviceLog, l => l.StartsWith("open document Choir Concert Letter.pdf"));
        }

        [Fact]
        public void BookingIsRefusedWhenThePlaceIsGoneTheItemIsInTheBasketOrTheAppIsOutdated()
        {
            // Without a waiting list, a full club is refused with a space message as soon as it is
            // tapped.
            Club(502).WaitingList = false;
            OpenAsSarah("Clubs");
            Phone.Tap("Available");
            var screen = Phone.Tap("Football Club");
            Assert.Contains("Selected Club cannot be added as there is not enough space.", screen);
            Phone.Answer("OK");

            OpenMenu("Trips");
            Phone.Tap("Available");
            Phone.Tap("Kingswood Residential");
            // Raising the count after the trip page has opened shows that space is checked again
            // when Pay Full Amount is tapped.
            Club(511).OtherPupils = 30;
            screen = Phone.Tap("Pay Full Amount");
            Assert.Contains("Selected Trip cannot be added as there is not enough space.", screen);
            Phone.Answer("OK");
            // The consent prompt still follows the OK; answering it returns to the trip page, and
            // no place is created.
            screen = Phone.Answer("Yes I give Consent");
            Assert.Contains("Pay Full Amount", screen);
            Assert.Null(Place(511));

            // With 21 other pupils there is room again, so this attempt reaches the basket.
            Club(511).OtherPupils = 21;
            Phone.Tap("Pay Full Amount");
            Phone.Answer("Yes I give Consent");
            Phone.Tap("Kingswood Residential");
            Phone.Tap("Pay Full Amount");
            screen = Phone.Answer("Yes I give Consent");
            // A second Pay Full Amount for the same trip is refused as a duplicate, and the basket
            // count stays at 1.
            Assert.Contains("Kingswood Residential payment already in basket", screen);
            screen = Phone.Answer("OK");
            Assert.Contains("[Basket (1)]", screen);

            // A minimum version above the app's own makes the next booking show the
            // outdated-version message.
            State.MinimumAppVersion = "99.0";
            Phone.Tap("Kingswood Residential");
            screen = Phone.Tap("Pay Deposit");
            Assert.Contains("You are not currently using the latest version", screen);
        }

        [Fact]
        public void WithoutNegativeBalancesARunningClubEnrolsWithoutSessionsButRefusesUnpaidOnes()
        {
            // PreventNegativeBalance is left unset here, and no session type is chosen before the
            // day is tapped.
            OpenAsSarah("Wraparound Care");
            Phone.Tap("Available Wraparound Care");
            var screen = Phone.Tap("After School Club");
            var day = FirstBookableSession();
            Phone.Tap(day.Day.ToString());
            screen = Phone.Tap("Enrol");
            Assert.Contains("Failed to enroll in club", screen);
            Phone.Answer("OK");
            Assert.Null(Place(522));

            // A second tap on the same day clears the choice. The Enrol that follows therefore
            // books no session and succeeds, and no booking is stored for club 522.
            Phone.Tap(day.Day.ToString());
            screen = Phone.Tap("Enrol");
            Assert.Contains("[Enrolled Wraparound Care] (disabled)", screen);
            Assert.Contains("After School Club", screen);
            Assert.Equal("Enrolled", Place(522).Status);
            Assert.DoesNotContain(State.Seed.ClubBookings, b => b.ClubID == 522 && b.PupilID == Oliver);
        }

        /// <summary>The After School Club's first session after today: the calendar opens on its month.</summary>
        DateTime FirstBookableSession() => SchoolServer.Derived.Sessions(State.School(Brookfield), Club(522)).First(d => d > DateTime.Today);
    }
}
