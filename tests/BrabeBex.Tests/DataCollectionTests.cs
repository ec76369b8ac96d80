/*
 * xUnit tests that drive the data-collection form through the simulated phone. They check the
 * screen text and what the server stored in State: PersonRecords, CustomValues, OtherContacts,
 * AdmissionSubmitted and AcknowledgedDocuments. OpenForm and OpenAdmissionForm get past the
 * document acknowledgement the form requires, then answer the 'what to edit' prompt with Personal
 * or Student. Save also dismisses the result dialog, so the next step starts on the form again.
 * Brookfield tests use the pupil the parent adds; Hillcrest tests use an admission pupil. Several
 * tests change a school setting before the form opens, so the app reads the new value.
 */
using System.Linq;
using SchoolServer;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// The data-collection form (menu "Student Details", "Admissions Form" for an admission pupil): the
    /// school's documents, the pupil's and the contact's records with their look-ups, and their save.
    /// </summary>
    public class DataCollectionTests : AppTestBase
    {
        /// <summary>
        /// School IDs as strings; they key State.School and the tuple keys of the stored records.
        /// </summary>
        const string Brookfield = "100234", Hillcrest = "200517";

        /// <summary>Sarah at Brookfield, on Oliver's data-collection page with the document acknowledged.</summary>
        string OpenForm(string details)
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");
            OpenMenu("Student Details");
            // The form will not open until the document switch is on, as the first test shows, so
            // it is toggled before Edit Details.
            Phone.Toggle("Acceptable Use Policy");
            Phone.Tap("Edit Details");
            // Answers the prompt that asks which details to edit; the returned string is the
            // opened form.
            return Phone.Answer(details);
        }

        string OpenAdmissionForm(string details)
        {
            // The admission path has no school-picking step, and acknowledges the Privacy Notice
            // instead.
            SignInAsMark();
            OpenMenu("Admissions Form");
            Phone.Toggle("Privacy Notice");
            Phone.Tap("Edit Details");
            return Phone.Answer(details);
        }

        string Save()
        {
            // The screen is captured while the save message is still up, before OK dismisses it.
            // Callers look for validation or success text in it.
            var screen = Phone.Tap("Save");
            Phone.Answer("OK");
            return screen;
        }

        [Fact]
        public void DocumentsMustBeAcknowledgedBeforeTheFormOpens()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");

            var screen = OpenMenu("Student Details");
            // The document switch starts off; Home School Agreement is only listed, with no
            // switch.
            Assert.Contains("Acceptable Use Policy | switch = off | I confirm", screen);
            Assert.Contains("  - Home School Agreement\n", screen);
            // Edit Details is refused with a message while the switch is off.
            screen = Phone.Tap("Edit Details");
            Assert.Contains("Please confirm that you have read and understood the documents above", screen);
            Phone.Answer("OK");
            screen = Phone.Tap("Home School Agreement");
            Assert.Contains("device: open document Home School Agreement.pdf", screen);

            // Turning the switch on stores document 311 as acknowledged under key 5001.
            screen = Phone.Toggle("Acceptable Use Policy");
            Assert.Contains("Acceptable Use Policy | switch = on", screen);
            Assert.Equal(new[] { 311 }, State.AcknowledgedDocuments[5001]);
            // A second toggle throws, so the switch cannot be turned off again once on.
            Assert.Throws<PhoneHost.PhoneException>(() => Phone.Toggle("Acceptable Use Policy"));

            // Reopening the page keeps the switch on, and Edit Details now offers the Personal and
            // Student choices.
            screen = OpenMenu("Student Details");
            Assert.Contains("Acceptable Use Policy | switch = on", screen);
            screen = Phone.Tap("Edit Details");
            Assert.Contains("What details would you like to edit\n  [Personal] [Student]", screen);
        }

        [Fact]
        public void FormShowsThePupilsAndTheContactsRecordsWithTheirLookups()
        {
            var screen = OpenForm("Student");
            Assert.Contains("entry #txtFullName = Oliver James Collins (read-only)\nPreferred First Name *\nentry #txtPrefFirstName = Oliver", screen);
            Assert.Contains("Gender *\nMale\n", screen);
            Assert.Contains("Country of Birth\nUnited Kingdom\n", screen);
            Assert.Contains("Languages *\n[1 Language]", screen);
            Assert.Contains("Addresses *\n[1 Address]", screen);

            // Stored addresses show read-only. Find looks up the typed postcode and fills a picker
            // with its matches, the first one preselected.
            screen = Phone.Tap("1 Address");
            Assert.Contains("14 Willow Walk, Chesterton, Cambridge, CB4 2QW (read-only) | Home", screen);
            Phone.Type("Postcode", "CB4 2QW");
            screen = Phone.Tap("Find");
            Assert.Contains("picker \"Select address\" = 12 Willow Walk, Chesterton, Cambridge, CB4 2QW [12 Willow Walk, Chesterton, Cambridge, CB4 2QW | 14 Willow", screen);
            Phone.Back();
            screen = Phone.Tap("1 Language");
            Assert.Contains("  - English | ", screen);
            Phone.Back();

            screen = Phone.Tap("Medical Details");
            Assert.Contains("Emergency Consent to School *\nswitch = on", screen);
            Assert.Contains("[Select | O+ | O- |", screen);
            screen = Phone.Tap("View Special Educational Needs");
            Assert.Contains("SEN Support", screen);
            // The expected date comes from Dates.Resolve, formatted dd/MM/yyyy as the page shows
            // it.
            Assert.Contains(Dates.Resolve("Y+1-02-02").ToString("dd/MM/yyyy"), screen);
            Assert.Contains("Specific Learning Difficulty (dyslexia)", screen);
            Assert.Contains("Coloured overlays and extra reading time in class.", screen);
            Phone.Back();
            // Two Backs: one leaves the SEN view, one leaves Medical Details.
            Phone.Back();

            screen = Phone.Tap("Other Details");
            Assert.Contains("Dietary requirements *\npicker \"Select\" = None", screen);
            Assert.Contains("Walks home alone\ncheckbox = unchecked", screen);
            Assert.Contains("Last dental check", screen);
            Assert.Contains("Anything else we should know\nentry  = ", screen);
            Phone.Back();
            // #btnBack leaves the form for the page with Edit Details, so the Personal record can
            // be opened next.
            Phone.Tap("#btnBack");

            Phone.Tap("Edit Details");
            screen = Phone.Answer("Personal");
            Assert.Contains("Title *\nMrs\n", screen);
            Assert.Contains("entry #txtFullName = Sarah Collins", screen);
            Assert.Contains("Relationship *\nMother\n", screen);
            Assert.Contains("Preferred form of written contact *\nE-mail\n", screen);
            Assert.Contains("Email Addresses *\n[1 Email Address]", screen);
            screen = Phone.Tap("1 Telephone Number");
            Assert.Contains("entry  = 07700 900101 | Mobile", screen);
            Phone.Back();
            screen = Phone.Tap("Other Details");
            Assert.Contains("Happy to help on school trips\ncheckbox = unchecked\nEmployer", screen);
        }

        [Fact]
        public void EditedPupilIsSavedWithItsCustomFieldsAndShownOnTheNextOpen()
        {
            OpenForm("Student");
            // Clearing a required entry makes Save fail, and nothing is stored for (Brookfield,
            // 7001) until validation passes.
            Phone.Type("#txtPrefFirstName", "");
            var screen = Save();
            Assert.Contains("Preferred First Name is required", screen);
            Assert.False(State.PersonRecords.ContainsKey((Brookfield, 7001)));

            Phone.Type("#txtPrefFirstName", "Ollie");
            Phone.Pick("#pickerReligious", "Christian");
            // A phone number is added in three steps: type it, pick its type, then tap '+'.
            Phone.Tap("No Telephone Numbers saved");
            Phone.Type("#txtNumber", "07700 900123");
            Phone.Pick("#pickerTelephone", "Mobile");
            Phone.Tap("+");
            Phone.Back();
            Phone.Tap("1 Address");
            Phone.Type("Postcode", "CB4 2QW");
            Phone.Tap("Find");
            // The address is picked by partial text and added next to the existing one as
            // Correspondence, giving 2 Addresses.
            Phone.Pick("Select address", "16 Willow Walk");
            Phone.Pick("#pickerAddressType", "Correspondence");
            Phone.Tap("+");
            Phone.Back();
            Phone.Tap("Other Details");
            Phone.Pick("Dietary requirements", "Vegan");
            Phone.Toggle("Walks home alone");
            Phone.Toggle("After-school interests");
            Phone.Type("Anything else we should know", "Likes chess");
            Phone.Back();
            screen = Save();

            Assert.Contains("Details saved successfully", screen);
            var saved = State.PersonRecords[(Brookfield, 7001)];
            Assert.Equal("Ollie", (string)saved["Person"]["PreferredFirstName"]);
            // Index 1 is the added address; the original stays at index 0.
            Assert.Equal("16 Willow Walk", (string)saved["Addresses"][1]["Street"]);
            Assert.Equal("Chesterton", (string)saved["Addresses"][1]["Locality"]);
            // Custom answers are stored as strings keyed by (school, pupil, field ID). The array
            // gives the expected values for fields 901 to 905 in order, including an empty string
            // for a field left blank.
            Assert.Equal(new[] { "902", "True", "911", "", "Likes chess" }, new[] { 901, 902, 903, 904, 905 }.Select(f => State.CustomValues[(Brookfield, 7001, f)]));

            // Reopening the form reads the saved record back, so every edit must show again.
            Phone.Tap("#btnBack");
            Phone.Tap("Edit Details");
            screen = Phone.Answer("Student");
            Assert.Contains("entry #txtPrefFirstName = Ollie", screen);
            Assert.Contains("Religious Affiliation\nChristian\n", screen);
            Assert.Contains("[1 Telephone Number]", screen);
            screen = Phone.Tap("2 Addresses");
            Assert.Contains("16 Willow Walk, Chesterton, Cambridge, CB4 2QW (read-only) | Correspondence", screen);
            Phone.Back();
            screen = Phone.Tap("Other Details");
            Assert.Contains("Dietary requirements *\npicker \"Select\" = Vegan", screen);
            Assert.Contains("Walks home alone\ncheckbox = checked\nAfter-school interests\ncheckbox = checked\nMusic", screen);
            Assert.Contains("entry  = Likes chess", screen);
        }

        [Fact]
        public void AdmissionContactMustAddTheSchoolsMinimumOfAdditionalContacts()
        {
            // Hillcrest now requires two additional contacts; the admission pupil starts with one,
            // so the first Save is refused.
            State.School(Hillcrest).Settings["MCASContactDetailsMinimumNumberOfAdditionalContacts"] = "2";
            var screen = OpenAdmissionForm("Personal");
            Assert.Contains("At least 2 additional contacts are required\nAdditional Contacts\n[1 Additional Contact]", screen);
            screen = Save();
            Assert.Contains("The school requires you to submit at least 2 additional contacts.", screen);

            screen = Phone.Tap("1 Additional Contact");
            Assert.Contains("  - Sarah Collins (Mother)", screen);
            Phone.Tap("Add Additional Contact");
            // The new contact's page has its own Save, which checks the contact's fields and
            // reports Title first.
            screen = Save();
            Assert.Contains("Title is required", screen);
            Phone.Pick("#pickerTitle", "Mrs");
            Phone.Type("#txtAdditionalContactFirstName", "Jane");
            Phone.Type("#txtAdditionalContactLastName", "Collins");
            Phone.Pick("#pickerRelationship", "Grandparent");
            Phone.Pick("#pickerPrefContact", "Letter");
            Phone.Tap("No Telephone Numbers saved");
            Phone.Type("#txtNumber", "01727 555111");
            Phone.Pick("#pickerTelephone", "Home");
            Phone.Tap("+");
            Phone.Back();
            Phone.Tap("No Email Addresses saved");
            Phone.Type("#txtNumber", "jane@example.org");
            Phone.Pick("#pickerEmail", "Personal");
            Phone.Tap("+");
            Phone.Back();
            // This Save is the contact page's; it returns to the main form with the count at 2.
            screen = Phone.Tap("Save");
            Assert.Contains("entry #txtFullName = Mark Collins", screen);
            Assert.Contains("[2 Additional Contacts]", screen);

            // Only the form's own Save stores anything; after it succeeds the Save button is
            // disabled.
            screen = Save();
            Assert.Contains("Details saved successfully", screen);
            Assert.Contains("[Save] (disabled)", Phone.Screen());
            // Exactly one link to another contact is created, for pupil 8101; its person ID finds
            // the new contact's stored record.
            var (_, pupil, person) = Assert.Single(State.OtherContacts);
            Assert.Equal(8101, pupil);
            Assert.Equal("Jane", (string)State.PersonRecords[(Hillcrest, person)]["Person"]["FirstName"]);
            // The third value is 2 after this Personal save and 1 after the Student save in the
            // next test.
            Assert.Contains((Hillcrest, 8101, 2), State.AdmissionSubmitted);

            Phone.Tap("#btnBack");
            Phone.Tap("Edit Details");
            Phone.Answer("Personal");
            screen = Phone.Tap("2 Additional Contacts");
            Assert.Contains("  - Jane Collins (Grandparent)", screen);
        }

        [Fact]
        public void RequiredCustomFieldIsReportedOnlyOnceThePupilsOwnFieldsAreComplete()
        {
            // Makes the Traveller/Gypsy field required at Hillcrest before the form opens.
            State.School(Hillcrest).Settings["MCASStudentPersonalTravellerRequired"] = "True";
            OpenAdmissionForm("Student");
            // Errors come one at a time: the Traveller field first, then NHS Number, and the
            // required custom field only once the pupil's own fields pass.
            Assert.Contains("Traveller/Gypsy is required", Save());
            Phone.Pick("#pickerGypsy", "Not a traveller");
            var screen = Phone.Tap("Other Details");
            Assert.Contains("Sibling at the school", screen);
            Phone.Toggle("Photo consent for the yearbook");
            Phone.Back();

            screen = Save();
            Assert.Contains("NHS Number is required", screen);
            Phone.Tap("Medical Details");
            Phone.Type("#txtNHS", "485 777 3456");
            Phone.Back();
            screen = Save();
            Assert.Contains("Photo consent for the yearbook is required", screen);
            // No record is stored while any error remains.
            Assert.Empty(State.PersonRecords);

            Phone.Tap("Other Details");
            Phone.Toggle("Photo consent for the yearbook");
            Phone.Back();
            screen = Save();
            Assert.Contains("Details saved successfully", screen);
            // The NHS number is saved under StudentAdditionalDetails, and the custom field 953 as
            // 'True'.
            Assert.Equal("485 777 3456", (string)State.PersonRecords[(Hillcrest, 8101)]["StudentAdditionalDetails"]["NHSNumber"]);
            Assert.Equal("True", State.CustomValues[(Hillcrest, 8101, 953)]);
            Assert.Contains((Hillcrest, 8101, 1), State.AdmissionSubmitted);
        }

        [Fact]
        public void PopupsRefuseBadEntriesAndDeletesAskFirst()
        {
            OpenForm("Student");
            Phone.Tap("No Telephone Numbers saved");
            Phone.Type("#txtNumber", "0113 49a");
            // A number with a letter is refused twice: first for the missing type, then, once a
            // type is picked, as an invalid number.
            Assert.Contains("Please ensure all data has been entered", Phone.Tap("+"));
            Phone.Answer("OK");
            Phone.Pick("#pickerTelephone", "Home");
            Assert.Contains("Please ensure phone number is valid", Phone.Tap("+"));
            Phone.Answer("OK");
            Phone.Back();

            var screen = Phone.Tap("1 Address");
            // An empty postcode asks for one; an unknown postcode reports no results.
            Assert.Contains("Please enter a postcode first", Phone.Tap("Find"));
            Phone.Answer("OK");
            Phone.Type("Postcode", "ZZ1 1ZZ");
            Assert.Contains("No results found, please make sure postcode is correct", Phone.Tap("Find"));
            Phone.Answer("OK");
            // Deleting asks first. After Yes the only address is gone, so Save reports Address as
            // required and the list shows none saved.
            Assert.Contains("Are you sure you want to delete this Address?", Phone.Tap("cancel.png"));
            screen = Phone.Answer("Yes");
            Assert.DoesNotContain("Willow Walk", screen);
            Phone.Back();
            screen = Save();
            Assert.Contains("[No Addresses saved]", screen);
            Assert.Contains("Address is required", screen);
            Phone.Tap("#btnBack");

            Phone.Tap("Edit Details");
            Phone.Answer("Personal");
            Phone.Tap("1 Email Address");
            Phone.Type("#txtNumber", "sarah@work");
            Phone.Pick("#pickerEmail", "Work");
            // The refused value stays in the entry and is typed over. The accepted address is then
            // added to the list beside its type.
            Assert.Contains("Please ensure e-mail is valid", Phone.Tap("+"));
            Phone.Answer("OK");
            Phone.Type("#txtNumber", "sarah@work.example.org");
            Assert.Contains("  - entry  = sarah@work.example.org | Work", Phone.Tap("+"));
        }
    }
}
