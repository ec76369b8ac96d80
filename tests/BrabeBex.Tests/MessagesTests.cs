/*
 * Runs the app from sign-in as Sarah at Brookfield and checks the conversation list, the inbox and
 * the announcements tab against both the screen and the school server's state. Helpers look up
 * what Sarah, contact 5001, sent to a given recipient and fetch announcements by ID, so tests can
 * confirm that a tap really changed the server. Settings and server data are changed directly on
 * State, sometimes while a page is already open, to show how the app reacts to refusals and
 * missing items. Screens that update in the background are awaited with WaitUntil and a shared
 * 20-second limit.
 */
using System;
using System.Linq;
using SchoolServer;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// Messages (the conversation list of the menu's "Messages" entry), the inbox (its "Inbox" entry) and the announcements tab,
    /// run from the app's start as Sarah at Brookfield (contact 5001, pupil Oliver).
    /// </summary>
    public class MessagesTests : AppTestBase
    {
        const string Brookfield = "Brookfield Primary School";
        /// <summary>
        /// Sarah's contact ID at this school: the sender of every message LastSentTo looks for, and
        /// the ID expected in an announcement's ReadBy and RemovedBy lists.
        /// </summary>
        const int SarahAtBrookfield = 5001;

        /// <summary>
        /// Limit for WaitUntil where the screen changes only after a background refresh, such as a
        /// conversation's last message or an unread badge.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        string SignInAtBrookfield()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap(Brookfield);
            return Phone.Tap("Add");
        }

        /// <summary>
        /// Returns the newest matching message, or null if there is none; recipient 0 is what a
        /// message to the school office is stored with.
        /// </summary>
        SchoolMessage LastSentTo(int recipient) =>
            State.Messages.LastOrDefault(m => m.SenderID == SarahAtBrookfield && m.RecipientID == recipient);

        /// <summary>
        /// Single throws if school 100234 has no announcement with that ID, failing the test at the
        /// lookup.
        /// </summary>
        Announcement Announcement(int id) => State.School("100234").Announcements.Single(a => a.ID == id);

        [Fact]
        public void OpeningAConversationMarksItReadAndLowersTheUnreadCount()
        {
            // The My Child tab and the menu's Messages entry both start with two unread.
            Assert.Contains("[*My Child (2)]", SignInAtBrookfield());
            Assert.Contains("- Messages | 2", Phone.Tap("menu"));

            var screen = Phone.Tap("Messages");
            Assert.Contains("- Mrs Green | Millie's PE kit needs a named water bottle, please. PE is on Tuesday afternoons. |", screen);
            Assert.Contains("- Mr Hughes | Thank you, we will keep reading every evening. |", screen);

            Phone.Tap("Mrs Green");
            // Opening Mrs Green's conversation marks message 8 read while message 2 stays unread,
            // so the badge drops from 2 to 1.
            Phone.WaitUntil(s => s.Contains("[*My Child (1)]"), Wait);
            Assert.True(State.Messages.Single(m => m.ID == 8).IsRead);
            Assert.False(State.Messages.Single(m => m.ID == 2).IsRead);

            Phone.Back();
            Assert.Contains("- Messages | 1", Phone.Tap("menu"));
        }

        [Fact]
        public void RepliesReachTheTeacherAndTheSchoolOffice()
        {
            SignInAtBrookfield();
            OpenMenu("Messages");

            Phone.Tap("Mr Hughes");
            Phone.Type("#Entry1", "Oliver finished Holes last night.");
            // The sent text appears in the conversation at once, and the server stores it for Mr
            // Hughes (801) tagged with Oliver's pupil ID 7001.
            Assert.Contains("- Oliver finished Holes last night.", Phone.Tap("#sendMessage"));
            var toTeacher = LastSentTo(801);
            Assert.Equal("Oliver finished Holes last night.", toTeacher.Message);
            Assert.Equal(7001, toTeacher.StudentID);

            Phone.Back();
            Phone.Tap(Brookfield);
            // Pressing enter sends just as the send button does, here to the school office.
            Phone.Type("#Entry1", "The tins will come in on Friday.", enter: true);
            Assert.Equal("The tins will come in on Friday.", LastSentTo(0)?.Message);
            // A message the server refuses (too long) is reported and stays in the entry.
            var tooLong = new string('a', 8001);
            // The 8001-character message is refused, the alert is shown, and the text is kept in
            // the entry so it can be edited.
            Phone.Type("#Entry1", tooLong);
            Assert.Contains("Message not sent", Phone.Tap("#sendMessage"));
            Phone.Answer("OK");
            Assert.Contains("entry #Entry1 = " + tooLong, Phone.Screen());

            Phone.Back();
            // After Back the list shows the office message as Brookfield's latest, which may take
            // a refresh, hence the wait.
            Phone.WaitUntil(s => s.Contains($"- {Brookfield} | The tins will come in on Friday. |"), Wait);
        }

        [Fact]
        public void NewConversationWithAMemberOfStaff()
        {
            SignInAtBrookfield();
            OpenMenu("Messages");

            // The add icon opens a picker of the school office and the staff Sarah may contact; Ms
            // Ahmed is absent from it.
            var staff = Phone.Tap("Add_Account_Listing.png");
            Assert.Contains("Start New Conversation", staff);
            Assert.Contains("- " + Brookfield, staff);
            Assert.Contains("- Mrs Khan", staff);
            Assert.DoesNotContain("Ms Ahmed", staff);

            Phone.Tap("Mrs Khan");
            Phone.Type("#Entry1", "Could Amelia bring her recorder on Monday?");
            Phone.Tap("#sendMessage");
            Assert.Equal("Could Amelia bring her recorder on Monday?", LastSentTo(802)?.Message);

            Phone.Back();
            Phone.WaitUntil(s => s.Contains("- Mrs Khan | Could Amelia bring her recorder on Monday? |"), Wait);
        }

        [Fact]
        public void MessageAttachmentOpensOnTheDevice()
        {
            SignInAtBrookfield();
            OpenMenu("Messages");
            Phone.Tap("Mr Hughes");

            Phone.Tap("Year 5 Reading List.pdf");

            // Opening an attachment hands the file to the device, recorded in DeviceLog as a line
            // beginning with the file name.
            Assert.Contains(Phone.DeviceLog, l => l.StartsWith("open document Year 5 Reading List.pdf ("));
        }

        [Fact]
        public void TeacherMessagingTurnedOffLeavesOnlyTheSchoolOffice()
        {
            // With this setting "False", teacher conversations open without an entry and the staff
            // picker keeps only the school office.
            State.School("100234").Settings["MCASClassListPanelPopupAllowMessageTeacherDirectly"] = "False";
            SignInAtBrookfield();
            OpenMenu("Messages");

            Assert.DoesNotContain("#Entry1", Phone.Tap("Mr Hughes"));
            Phone.Back();
            Assert.Contains("#Entry1", Phone.Tap(Brookfield));
            Phone.Back();
            var staff = Phone.Tap("Add_Account_Listing.png");
            Assert.Contains("- " + Brookfield, staff);
            Assert.DoesNotContain("Mrs Khan", staff);
        }

        [Fact]
        public void InboxOffersNoComposeWhenNeitherTeachersNorTheSchoolCanBeContacted()
        {
            State.School("100234").Settings["MCASClassListPanelPopupAllowMessageTeacherDirectly"] = "False";
            // With teacher and school contact both turned off, the compose button is gone.
            State.School("100234").Settings["MCASNotificationSettingsEnableContactSchool"] = "False";
            SignInAtBrookfield();
            Assert.DoesNotContain("ComposeMailButton.png", OpenMenu("Inbox"));
        }

        [Fact]
        public void InboxOpensAReceivedMessageAsReadAndListsTheSentOnes()
        {
            SignInAtBrookfield();
            var screen = OpenMenu("Inbox");
            // The inbox lists only received messages; Dentist appointment appears under Sent
            // instead.
            Assert.Contains($"- {Brookfield} | Harvest Festival donations |", screen);
            Assert.DoesNotContain("Dentist appointment", screen);

            screen = Phone.Tap("Harvest Festival donations");
            Assert.Contains("Please send tins and packets for the food bank by Friday.", screen);
            // Reading message 2 lowers the My Child badge to 1 and marks it read on the server.
            Assert.Contains("[*My Child (1)]", screen);
            Assert.True(State.Messages.Single(m => m.ID == 2).IsRead);

            Phone.Tap("Back");
            screen = Phone.Tap("Sent");
            Assert.Contains($"- {Brookfield} | Dentist appointment |", screen);
            Assert.DoesNotContain("Harvest Festival donations", screen);
        }

        [Fact]
        public void InboxComposesToATeacherAndRepliesFromTheDetail()
        {
            SignInAtBrookfield();
            OpenMenu("Inbox");
            Phone.Tap("ComposeMailButton.png");
            Phone.Tap("To");
            Phone.Tap("Mrs Khan");
            Phone.Type("Subject", "Recorder");
            Phone.Type("Message", "Yes, she will bring it on Monday.");
            Assert.Contains("MessageSentAlertView", Phone.Tap("Send"));
            Phone.Tap("Ok");
            Assert.Equal("Yes, she will bring it on Monday.", LastSentTo(802).Message);

            Phone.Tap("Reading records");
            // Reply fills the recipient, Mr Hughes, as a read-only entry; the subject is typed by
            // hand.
            Assert.Contains("entry \" \" = Mr Hughes (read-only)", Phone.Tap("Reply"));
            Phone.Type("Subject", "Re: Reading records");
            Phone.Type("Message", "Thank you for the book list.");
            Phone.Tap("Send");
            Assert.Equal("Re: Reading records", LastSentTo(801).Subject);
        }

        [Fact]
        public void InboxEditModeDeletesTheSelectedMessages()
        {
            SignInAtBrookfield();
            OpenMenu("Inbox");
            Phone.Tap("Edit");
            Phone.Tap("Welcome back");
            var screen = Phone.Tap("Delete");

            Assert.DoesNotContain("Welcome back", screen);
            Assert.Contains("Harvest Festival donations", screen);
            // Deleting in edit mode removes message 1 from the server, not only from the list.
            Assert.DoesNotContain(State.Messages, m => m.ID == 1);
        }

        [Fact]
        public void AnnouncementsShowEventDatesOpenAnAttachmentAndRemoveOne()
        {
            SignInAtBrookfield();
            var fair = DateTime.Today.AddDays(5);
            // English ordinal suffix: days 1, 21 and 31 get "st", 2 and 22 "nd", 3 and 23 "rd",
            // every other day "th", so day 22 shows as "22nd".
            var day = fair.Day is 1 or 21 or 31 ? "st" : fair.Day is 2 or 22 ? "nd" : fair.Day is 3 or 23 ? "rd" : "th";

            var screen = Phone.Tap("News");
            Assert.Contains("[*News (2)]", screen);
            Assert.Contains($"- Christmas Fair | [Remove] | {Brookfield}  |  {fair.Day}{day} {fair:MMMM yyyy} |", screen);
            // The News badge counts two unread and Phonics screening practice is not listed.
            Assert.DoesNotContain("Phonics screening practice", screen);

            screen = Phone.Tap("Christmas Fair Poster.pdf");
            Assert.Contains(Phone.DeviceLog, l => l.StartsWith("open document Christmas Fair Poster.pdf ("));
            // Opening the fair poster marks announcement 41 read for Sarah and lowers the badge to
            // 1.
            Assert.Contains("[*News (1)]", screen);
            Assert.Contains(SarahAtBrookfield, Announcement(41).ReadBy);

            Assert.Contains("list:\n  - Bad weather closures | [Remove]", screen);
            Phone.Tap("Remove");
            screen = Phone.Answer("Yes");
            Assert.DoesNotContain("Bad weather closures", screen);
            // Removing announcement 43 leaves the badge with no count, and it stays hidden after
            // switching tabs and back.
            Assert.Contains("[*News]", screen);
            Assert.Contains(SarahAtBrookfield, Announcement(43).RemovedBy);

            Phone.Tap("My Child");
            Assert.DoesNotContain("Bad weather closures", Phone.Tap("News"));
        }

        [Fact]
        public void AnnouncementGoneFromTheServerShowsAnAlert()
        {
            SignInAtBrookfield();
            Phone.Tap("News");
            // Both changes happen on the server after News has loaded: the poster's attachment is
            // gone and announcement 43 is already removed for Sarah.
            Announcement(41).Attachments.Clear();
            Announcement(43).RemovedBy.Add(SarahAtBrookfield);

            Phone.Tap("Christmas Fair Poster.pdf");
            Assert.Contains("The attachment could not be opened.", Phone.Screen());
            Phone.Answer("OK");
            // The failed attachment shows an alert and nothing is handed to the device.
            Assert.DoesNotContain(Phone.DeviceLog, l => l.StartsWith("open document"));

            Phone.Tap("Remove");
            Assert.Contains("The announcement could not be removed.", Phone.Answer("Yes"));
        }
    }
}
