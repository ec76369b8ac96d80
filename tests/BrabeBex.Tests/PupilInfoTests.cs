/*
 * Tests for the pupil dashboard, driven through the phone host. Most tests sign in, open a module
 * from the side menu with OpenMenu, and check the rendered screen text. That text shows list rows
 * as "  - " lines, label/value pairs split by newlines and device actions as "device: …" lines.
 * Some tests change the server state first, such as the pupil's records or a school setting, so
 * that the app loads the changed data when it signs in.
 */
using System;
using System.Globalization;
using System.Linq;
using SchoolServer;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// The pupil dashboard: the menu the school enables for the selected pupil and each module page
    /// opened from it, against the pupil's records on the stand-in server.
    /// </summary>
    public class PupilInfoTests : AppTestBase
    {
        /// <summary>
        /// Each access looks the pupil up again by school id and pupil id. Tests change Records
        /// through this property before signing in, so the app fetches the edited lists.
        /// </summary>
        Pupil Jack => State.Pupil("200517", 8101);

        /// <summary>
        /// Seed-style date strings such as "Y-10-14" go through the same Dates.Resolve the records
        /// use, so an expected date matches the day the app shows.
        /// </summary>
        static DateTime SchoolDate(string seedDate) => Dates.Resolve(seedDate);

        /// <summary>
        /// Returns the screen straight after Add, without waiting for the dashboard. Callers that
        /// assert at once must first open something that waits for it.
        /// </summary>
        string SignInAsSarahAtBrookfield()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            return Phone.Tap("Add");
        }

        /// <summary>Opens the page's date picker and taps the day, paging months from the one shown.</summary>
        string PickDay(DateTime day)
        {
            // The loop pages at most 24 times. It goes backwards when the day is before today and
            // forwards otherwise, and stops once the invariant month header, e.g. "October
            // 2024"-style "MMMM yyyy", is on screen. If the header never appears, it still taps
            // the day number on whatever month is shown.
            var screen = Phone.Tap("#btnDate");
            for (var i = 0; i < 24 && !screen.Contains(day.ToString("MMMM yyyy", CultureInfo.InvariantCulture)); i++)
                screen = Phone.Tap(day < DateTime.Today ? "<" : ">");
            // The day is tapped by its bare invariant number, so the 9th is "9", not "09".
            return Phone.Tap(day.Day.ToString(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void MenuShowsOnlyThePagesTheSchoolEnables()
        {
            // Sign-in as Sarah lands on a pupil whose school enables attendance and student
            // details but none of the three exam or report modules checked below.
            SignInAsSarahAtBrookfield();
            var menu = Phone.Tap("menu");
            Assert.Contains("Oliver James Collins", menu);
            // The two-space dash prefix marks a module row under the pupil, which is what
            // separates it from the pupil's name line.
            Assert.Contains("  - Attendance", menu);
            Assert.Contains("  - Student Details", menu);
            Assert.DoesNotContain("Exam Timetable", menu);
            Assert.DoesNotContain("Exam Results", menu);
            Assert.DoesNotContain("On Report", menu);
        }

        [Fact]
        public void AttendanceShowsTheYearToDateSummaryAndTheLessonsOfAChosenDay()
        {
            // The screen after sign-in is the attendance dashboard itself, so it is checked
            // without opening the menu.
            var screen = SignInAsMark();

            Assert.Contains("Attendance (DashboardAttendancePage)", screen);
            Assert.Contains("Year to Date Attendance", screen);
            // The seeded pupil has some authorised absence and none unauthorised, so only the
            // second is pinned to 0.00%.
            Assert.DoesNotContain("Authorised Absence 0.00%", screen);
            Assert.Contains("Unauthorised Absence 0.00%", screen);

            // Steps back to the latest Saturday, or stays on today if today is one. For Wednesday
            // (3), -(3+1)%7 is -4, so four days back; for Saturday (6), -7%7 is 0; for Sunday (0),
            // one day back.
            var saturday = DateTime.Today.AddDays(-((int)DateTime.Today.DayOfWeek + 1) % 7);
            Assert.Contains("No attendance found", PickDay(saturday));

            screen = PickDay(SchoolDate("Y-10-14"));
            // The trailing "]" requires the month header to end there, so a month name elsewhere
            // on the page does not satisfy the check.
            Assert.Contains(SchoolDate("Y-10-14").ToString("MMMM yyyy", CultureInfo.InvariantCulture) + "]", screen);
            // Each lesson row begins with its bracketed mark code; P1 carries the late mark, and
            // P5 later that day is present.
            Assert.Contains("[L] | P1 (08:50)", screen);
            Assert.Contains("| Late", screen);
            Assert.Contains("[P] | P5 (14:00)", screen);
        }

        [Fact]
        public void BehaviourEventsComeTenToAPageWithTheSchoolsLabelsAndPoints()
        {
            // Adds twelve one-point merits dated Y-09-01 to Y-09-12, zero-padded to match the seed
            // format.
            for (var day = 1; day <= 12; day++)
                Jack.Records.Behaviour.Add(new BehaviourEvent { Date = $"Y-09-{day:00}", Type = "Positive", EventName = $"Merit {day}", Points = 1, Owner = "Mr Okafor" });
            SignInAsMark();

            var screen = OpenMenu("Behaviour");
            // Fifteen rows means the page shows the twelve added merits plus three seeded events
            // on its first page.
            Assert.Equal(15, screen.Split('\n').Count(l => l.StartsWith("  - ")));
            Assert.Contains("  - Merit 1 | " + SchoolDate("Y-09-01").ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), screen);

            // Opens a seeded negative event; its detail page lists recorder, outcome and action as
            // label-then-value lines.
            screen = Phone.Tap("Homework Not Completed");
            Assert.Contains("Recorded by\nMme Dubois", screen);
            Assert.Contains("Outcome\nDetention", screen);
            Assert.Contains("Action\nLunchtime Detention", screen);

            Phone.Back();
            screen = Phone.Tap("Behaviour Points");
            // The overall total is positive plus negative: 14 + (-1) = 13.
            Assert.Contains("Year to Date (YTD)\nOverall Total Points\n13\nTotal Positive Points\n14\nTotal Negative Points\n-1", screen);
            Assert.Contains("Lunchtime Detention (30 minute lunchtime detention)\n-1", screen);
        }

        [Fact]
        public void ExtendedHomeworkListsHomeworkAndQuizzesWithTheirDetailAndFiles()
        {
            SignInAsMark();

            var screen = OpenMenu("Homework");
            // The page type in brackets shows the extended homework mode is in use, with homework
            // and quizzes in one list and their status or due-date column.
            Assert.Contains("Homework (DashboardHomeworkPage)", screen);
            Assert.Contains("Algorithms | Computing | Due Date", screen);
            Assert.Contains("Algebra quiz | Maths | Marked", screen);
            Assert.Contains("Forces quiz | Science | Outstanding", screen);

            screen = Phone.Tap("Source analysis");
            Assert.Contains("Assigned By\nMrs Price", screen);
            // Tapping an attachment hands the file to the device, and the host logs the request
            // instead of showing a new page.
            screen = Phone.Tap("Sources.pdf");
            Assert.Contains("device: open document Sources.pdf", screen);

            Phone.Back();
            screen = Phone.Tap("Forces quiz");
            Assert.Contains("Assignment Type\nQuiz", screen);
            screen = Phone.Tap("Forces Revision.pdf");
            Assert.Contains("device: open document Forces Revision.pdf", screen);
        }

        [Fact]
        public void HomeworkInTheSimpleModeIsTheBehaviourStyleList()
        {
            // Setting this school flag to "False" makes the app use the simpler behaviour-style
            // homework page, checked by its page type below.
            State.School("200517").Settings["MCASHomeworkModuleHomeworkModeIsExtended"] = "False";
            SignInAsMark();

            var screen = OpenMenu("Homework");

            Assert.Contains("Homework (HomeworkBehaviorPage)", screen);
            // The due date is two days after today, formatted dd/MM/yyyy, and is followed by the
            // title and task text on one row.
            Assert.Contains("  - History | Mrs Price | " + DateTime.Today.AddDays(2).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " | Source analysis: Answer questions 1-4 on the source sheet.", screen);
            Assert.Equal(3, screen.Split('\n').Count(l => l.StartsWith("  - ")));
        }

        [Fact]
        public void ExamResultsOpenTheirDetailAndTheTimetableShowsRoomsAndSeats()
        {
            SignInAsMark();

            var screen = OpenMenu("Exam Results");
            // The bracketed value on the row is the result shown for the exam.
            Assert.Contains("Year 8 Maths Assessment | KS3 | Summer | [6]", screen);
            screen = Phone.Tap("Year 8 Maths Assessment");
            Assert.Contains("Result1\nPaper 1: 38/50", screen);
            Assert.Contains("Board\nInternal", screen);

            screen = OpenMenu("Exam Timetable");
            // The timetable row joins the long date with the start time, the room and seat, and
            // the duration in brackets followed by "mins"; the exam is 20 days from today.
            Assert.Contains("Maths Mock Paper 1 | " + DateTime.Today.AddDays(20).ToString("dddd dd MMMM yyyy", CultureInfo.InvariantCulture) + " 09:00 | Sports Hall, Seat B12 | [90] | mins", screen);
        }

        [Fact]
        public void ExamTimetableLeavesOutSeatsWhenTheSchoolHidesThem()
        {
            State.School("200517").Settings["MCASExamTimetablesShowSeatLocationInExamRooms"] = "False";
            SignInAsMark();

            var screen = OpenMenu("Exam Timetable");

            Assert.Contains("Science Mock | ", screen);
            // With seats hidden, the room is followed directly by the duration column.
            Assert.Contains("| Main Hall | [75]", screen);
            Assert.DoesNotContain("Seat", screen);
        }

        [Fact]
        public void ReportsListAndOpenTheFileFromTheServer()
        {
            SignInAsSarahAtBrookfield();

            var screen = OpenMenu("Reports");
            Assert.Contains("Progress Check.pdf", screen);
            // Only some of the pupil's reports are listed, so one known report title must be
            // absent.
            Assert.DoesNotContain("Spring Term Report", screen);

            screen = Phone.Tap("Progress Check.pdf");
            // The check is case-sensitive, so the device is asked to open the name with the
            // upper-case extension, not the list label.
            Assert.Contains("device: open document Progress Check.PDF", screen);
        }

        [Fact]
        public void TimetableShowsAChosenDayAndTheCalendarADaysEvents()
        {
            SignInAsSarahAtBrookfield();
            // Moves forward from Y-09-09 to the first Wednesday on or after it, so the picked day
            // has the seeded PE lesson.
            var wednesday = SchoolDate("Y-09-09");
            while (wednesday.DayOfWeek != DayOfWeek.Wednesday)
                wednesday = wednesday.AddDays(1);
            var nativity = SchoolDate("Y-12-11");
            // A Saturday moves on two days and a Sunday one day, so the chosen day is always the
            // following Monday or the weekday itself.
            nativity = nativity.AddDays(nativity.DayOfWeek == DayOfWeek.Saturday ? 2 : nativity.DayOfWeek == DayOfWeek.Sunday ? 1 : 0);

            // OpenMenu's returned screen is not needed; PickDay opens the date picker on the page
            // it leaves shown.
            OpenMenu("Timetable");
            var screen = PickDay(wednesday);
            Assert.Contains("P3 13:30 - 14:30 | Brookfield Primary School | 5 Oak | PE | Miss Lowe", screen);

            OpenMenu("School Calendar");
            screen = PickDay(nativity);
            Assert.Contains("| Nativity | Key Stage 1 nativity performance. | School Hall |", screen);
        }

        [Fact]
        public void OnReportListsReportsAndOpensOne()
        {
            SignInAsMark();

            var screen = OpenMenu("On Report");
            Assert.Contains("Currently on report", screen);
            Assert.Contains("Reason: Punctuality to lessons", screen);
            Assert.Contains("Reason: Homework completion", screen);

            // Opening a closed report shows its concluding comment and a teacher's comment as
            // label/value lines.
            screen = Phone.Tap("Reason: Homework completion");
            Assert.Contains("Conclusive Comment\nTargets met; report closed.", screen);
            Assert.Contains("Teacher Comment\nHomework handed in.", screen);
        }

        [Fact]
        public void ImportantDocumentsListAndOpen()
        {
            SignInAsSarahAtBrookfield();

            var screen = OpenMenu("Important Documents");
            Assert.Contains("Term Dates | Published on: " + SchoolDate("Y-09-01").ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), screen);

            screen = Phone.Tap("Uniform Policy");
            Assert.Contains("device: open document Uniform Policy.pdf", screen);
        }

        [Fact]
        public void ParentalConsentsAreGrantedRevokedAndSaved()
        {
            SignInAsSarahAtBrookfield();

            var screen = OpenMenu("Parental Consents");
            // Each consent row ends with its switch state, and Sun Cream starts off.
            Assert.Contains("Sun Cream | I consent to staff helping my child to apply sun cream. | switch = off", screen);
            // Toggling flips each switch: Sun Cream goes on and Photographs goes off. Nothing
            // reaches the server until Save.
            Phone.Toggle("Sun Cream");
            Phone.Toggle("Photographs");
            screen = Phone.Tap("Save");
            Assert.Contains("Parental Consents successfully saved", screen);
            Phone.Answer("OK");

            // Answers are stored per pair of ids. The granted one is true and the revoked one
            // false, and the reopened page at the end agrees.
            Assert.True(State.ConsentAnswers[(7001, 3)]);
            Assert.False(State.ConsentAnswers[(7001, 1)]);
            screen = OpenMenu("Parental Consents");
            Assert.Contains("Photographs | I consent to photographs of my child being used in school publications. | switch = off", screen);
        }

        [Fact]
        public void ConsentsGrantedCannotBeRevokedWhereTheSchoolSaysSo()
        {
            SignInAsMark();

            var screen = OpenMenu("Parental Consents");

            Assert.Contains("*Please contact the school office to withdraw a consent.", screen);
            Assert.Contains("Photographs | I consent to photographs of my child being used on the school website. | switch = on", screen);
            // At this school a granted consent cannot be withdrawn in the app, so toggling its
            // switch makes the phone host throw.
            Assert.Throws<PhoneHost.PhoneException>(() => Phone.Toggle("Photographs"));
        }

        [Fact]
        public void PupilDetailsShowThePupilWithMedicalAndSenDetails()
        {
            SignInAsSarahAtBrookfield();

            OpenMenu("Student Details");
            // The policy toggle comes first, before the details can be edited.
            Phone.Toggle("Acceptable Use Policy");
            Phone.Tap("Edit Details");
            // Edit Details asks which person to edit; answering "Student" opens the pupil's form
            // with its name entry and date of birth.
            var screen = Phone.Answer("Student");
            Assert.Contains("entry #txtFullName = Oliver James Collins", screen);
            Assert.Contains("date = 14/03/2015", screen);

            Phone.Tap("Medical Details");
            screen = Phone.Tap("View Special Educational Needs");
            Assert.Contains("SEN Support", screen);
        }

        [Fact]
        public void EmptyListsShowThePagesOwnNoDataMessage()
        {
            // Every list the following pages read is emptied, as well as the school's documents,
            // before sign-in so that no page has data.
            var records = Jack.Records;
            records.Behaviour.Clear();
            records.Homework.Clear();
            records.Quizzes.Clear();
            records.Reports.Clear();
            records.ExamResults.Clear();
            records.Exams.Clear();
            State.School("200517").Documents.Clear();
            SignInAsMark();

            // Each module has its own wording for an empty list, so each message is checked
            // against its own page.
            Assert.Contains("No Behaviour Data", OpenMenu("Behaviour"));
            Assert.Contains("No homework found", OpenMenu("Homework"));
            Assert.Contains("No Reports found", OpenMenu("Reports"));
            Assert.Contains("No Exam Results Found", OpenMenu("Exam Results"));
            Assert.Contains("No Exams Timetable Found", OpenMenu("Exam Timetable"));
            Assert.Contains("There are no documents to show.", OpenMenu("Important Documents"));
        }
    }
}
