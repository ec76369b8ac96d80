/*
 * Runs the data-collection form for a pupil or a contact, from loading through to editing. The
 * constructor subscribes to three pop-up messages and starts LoadForm, which fetches the
 * configuration and the person; if either is null it alerts and closes. Otherwise it fetches
 * prefixes, then either the pupil look-ups or the relationship and written-contact types along
 * with any additional contacts, then the custom fields, and finally calls FillForm. FillForm makes
 * sure the person's lists exist and binds each picker through BindLookup, which registers a
 * per-picker callback in _lookupPickers that Picker_SelectedIndexChanged runs on every choice. The
 * form can temporarily edit an additional contact: OpenAdditionalContactForm keeps the page's own
 * person in _mainUserDetails, and the IsAdditionalContactEntryForm setter puts it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CustomEntryPCL;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.DataCollection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    /// <summary>
    /// The data-collection form for the pupil ("Student") or for the signed-in contact (any other
    /// type): loads the school's settings, the person and the look-ups, fills the form, and keeps
    /// the person up to date as pickers, dates and pop-ups change it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentContactDetailPage
    {
        string pageType;
        /// <summary>
        /// The person the form is editing now: the page's own, or an additional contact while the
        /// entry form is open.
        /// </summary>
        Person _userDetails;
        /// <summary>
        /// Holds the page's own person only while an additional contact is being entered; null at
        /// all other times.
        /// </summary>
        Person _mainUserDetails;
        DataCollectionConfiguration _dataCollectionConfig;
        /// <summary>
        /// Filled only on contact pages when the admission form is shown and the configuration
        /// allows extra contacts; the same list instance is passed to the pop-ups.
        /// </summary>
        List<AdditionalContact> AdditionalContacts = new List<AdditionalContact>();
        AdditionalContact SelectedAdditionalContact;
        List<UDF> UDFList = new List<UDF>();
        StudentDataDetails _studentLookups;
        List<Prefixes> _prefixes;
        List<RelationshipType> _relationshipTypes;
        List<FormsOfWrittenContact> _writtenContactForms;
        /// <summary>
        /// Maps each bound picker to the callback that writes its choice into the person;
        /// BindLookup replaces the entry on every fill, so choices always go to the current person.
        /// </summary>
        readonly Dictionary<Picker, Action<int>> _lookupPickers = new Dictionary<Picker, Action<int>>();
        bool _isAdditionalContactEntryForm;
        /// <summary>
        /// True while FillForm runs, so DatePicker_DateSelected ignores the dates the form sets for
        /// itself.
        /// </summary>
        bool _filling;

        public StudentContactDetailPage(string detailType)
        {
            InitializeComponent();
            pageType = detailType;
            headingLabel.Text = pageType == "Student" ? "Student Details" : "Contact Details";
            // The pop-up sends these messages to open the entry form for a new contact or an
            // existing one, and to report that a contact has changed.
            MessagingCenter.Subscribe<DataCollectionPopUpView>(this, "DisplayAdditionalContactEntryForm", sender => OpenAdditionalContactForm(null));
            MessagingCenter.Subscribe<DataCollectionPopUpView, AdditionalContact>(this, "AdditionalContactSelected", (sender, contact) => OpenAdditionalContactForm(contact));
            MessagingCenter.Subscribe<DataCollectionPopUpView>(this, "AdditionalContactUpdated", async sender => { SetSummaries(); await UpdateData(); });
            // LoadForm is async void, so the page appears before its data has loaded.
            LoadForm();
        }

        /// <summary>
        /// While an additional contact is entered the form edits that contact; setting this back to
        /// false returns the form to the page's own person.
        /// </summary>
        bool IsAdditionalContactEntryForm
        {
            get => _isAdditionalContactEntryForm;
            set
            {
                // Restoring happens only on a change from true to false while a person is stashed.
                // Setting true, or setting false when it is already false, changes only the flag.
                var leaving = _isAdditionalContactEntryForm && !value && _mainUserDetails != null;
                _isAdditionalContactEntryForm = value;
                if (leaving)
                {
                    // The stashed person comes back and is shown again, and the stash is cleared
                    // so the next contact starts fresh.
                    _userDetails = _mainUserDetails;
                    _mainUserDetails = null;
                    FillForm();
                    UpdateData();
                }
            }
        }

        private async void LoadForm()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var dataAccess = new DataCollectionDataAccess();
                _dataCollectionConfig = await dataAccess.GetConfigurations();
                _userDetails = await dataAccess.GetPersonalData(pageType);
                // The form cannot be built without both the configuration and the person, so
                // either being null closes the modal page.
                if (_dataCollectionConfig == null || _userDetails == null)
                {
                    DependencyService.Get<IProgressInterface>().Hide();
                    await DisplayAlert("", "Unable to load the details, please try again later", Constant.OK_Message);
                    await Navigation.PopModalAsync();
                    return;
                }
                // Settings.SelectedStudentInformation holds the selected pupil as JSON; its
                // studentID is used for the additional contacts and the pupil's custom fields.
                var student = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
                _prefixes = await dataAccess.GetPrefixes();
                if (pageType == "Student")
                {
                    _studentLookups = await dataAccess.GetStudentLookUp();
                }
                else
                {
                    _relationshipTypes = await dataAccess.GetRelationshipTypes();
                    _writtenContactForms = await dataAccess.GetWrittenFormOfConsent();
                    if (Settings.IsAdmissionFormNeedsToBeShown && _dataCollectionConfig.MCASContactDetailsContactsCanAddadditionalContactDetail)
                    {
                        // A null result becomes an empty list, so counts and the pop-up's add
                        // limit work.
                        AdditionalContacts = await dataAccess.GetAdditionalContacts(student.studentID) ?? new List<AdditionalContact>();
                    }
                }
                // The pupil's custom fields are asked for with the pupil's id, the contact's own with
                // student id 0.
                UDFList = await GetUDFData(Settings.userID, pageType == "Student" ? student.studentID : "0", Settings.IsAdmissionFormNeedsToBeShown) ?? new List<UDF>();
                FillForm();
                await UpdateData();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Shows _userDetails on the form. Pickers write their choice into the person as it is made;
        /// text entries are copied on save (CopyEntries).
        /// </summary>
        private void FillForm()
        {
            _filling = true;
            var person = _userDetails;
            // Missing lists are replaced on the person itself, so SetSummaries and the pop-ups can
            // rely on non-null lists.
            person.Telephones = person.Telephones ?? new List<Telephones>();
            person.Emails = person.Emails ?? new List<Emails>();
            person.Addresses = person.Addresses ?? new List<Address>();
            var details = person.StudentAdditionalDetails = person.StudentAdditionalDetails ?? new StudentAdditionalDetails();
            details.Languages = details.Languages ?? new List<Languages>();
            details.PreviousSchools = details.PreviousSchools ?? new List<PreviousSchoolModel>();

            // Empty or null name parts are skipped: "Ann", null, "Lee" gives "Ann Lee".
            txtFullName.Text = string.Join(" ", new[] { person.FirstName, person.MiddleName, person.LastName }.Where(x => !string.IsNullOrEmpty(x)));
            txtAdditionalContactFirstName.Text = person.FirstName;
            txtAdditionalContactMiddleName.Text = person.MiddleName;
            txtAdditionalContactLastName.Text = person.LastName;
            // The title picker stores both the prefix id and its description; choosing "Select"
            // stores id 0 through ToInt.
            BindLookup(pickerTitle, selectTitle, "PrefixDescription", new Prefixes { PrefixDescription = "Select" }, _prefixes, x => x.PrefixID.ToString(), x => x.PrefixDescription,
                person.PrefixID.ToString(), person.Title, (v, t) => { person.PrefixID = ToInt(v); person.Title = t; });

            if (pageType == "Student")
            {
                var lookups = _studentLookups ?? new StudentDataDetails();
                txtPrefFirstName.Text = person.PreferredFirstName;
                txtPrefLastName.Text = person.PreferredLastName;
                txtFormerLastName.Text = person.FormerLastName;
                // The default DateTime means no date is saved, and in that case the picker keeps
                // the date it already has.
                if (person.DateOfBirth != default(DateTime))
                {
                    pickerDoB.Date = person.DateOfBirth;
                }
                if (details.CountryArrivalDate != default(DateTime))
                {
                    pickerUKArrival.Date = details.CountryArrivalDate;
                }
                // Gender ids are the first letters, so "Male" is stored as "M", and a saved "F" or
                // "Female" selects Female.
                BindLookup(pickerGender, txtGender, null, "Select", new List<string> { "Male", "Female" }, x => x.Substring(0, 1), x => x,
                    details.GenderVal, details.GenderText, (v, t) => { details.GenderVal = v; details.GenderText = t; });
                BindLookup(pickerCountryOfBirth, txtCountryOfBirth, "NationalityDescription", new CountryOfBirth { NationalityDescription = "Select" }, lookups.CountryOfBirth, x => x.NationalityID.ToString(), x => x.NationalityDescription,
                    details.BirthCountryVal, details.BirthCountryText, (v, t) => { details.BirthCountryVal = v; details.BirthCountryText = t; });
                BindLookup(pickerReligious, txtReligious, "ReligiousAffiliationDescription", new ReligiousAffiliations { ReligiousAffiliationDescription = "Select" }, lookups.ReligiousAffiliations, x => x.ReligiousAffiliationID.ToString(), x => x.ReligiousAffiliationDescription,
                    details.ReligiousAffiliationVal, details.ReligiousAffiliationText, (v, t) => { details.ReligiousAffiliationVal = v; details.ReligiousAffiliationText = t; });
                BindLookup(pickerEthnicity, txtEthnicity, "EthnicityDescription", new Ethnicities { EthnicityDescription = "Select" }, lookups.Ethnicities, x => x.EthnicityID.ToString(), x => x.EthnicityDescription,
                    details.EthnicityVal, details.EthnicityText, (v, t) => { details.EthnicityVal = v; details.EthnicityText = t; });
                BindLookup(pickerRefugee, txtRefugee, "RefugeeAsylumSeekerTypeDescription", new RefugeeAsylumSeekerTypes { RefugeeAsylumSeekerTypeDescription = "Select" }, lookups.RefugeeAsylumSeekerTypes, x => x.RefugeeAsylumSeekerTypeID.ToString(), x => x.RefugeeAsylumSeekerTypeDescription,
                    details.RefugeeAsylumSeekerTypeVal, details.RefugeeAsylumSeekerTypeText, (v, t) => { details.RefugeeAsylumSeekerTypeVal = v; details.RefugeeAsylumSeekerTypeText = t; });
                BindLookup(pickerGypsy, txtGypsy, "GypsyCodeDescription", new GypsyCodes { GypsyCodeDescription = "Select" }, lookups.GypsyCodes, x => x.GypsyCodeID.ToString(), x => x.GypsyCodeDescription,
                    details.GypsyCodeVal, details.GypsyCodeText, (v, t) => { details.GypsyCodeVal = v; details.GypsyCodeText = t; });
                BindLookup(pickerNationality, txtNationality, "NationalityDescription", new Nationalities { NationalityDescription = "Select" }, lookups.Nationalities, x => x.NationalityID.ToString(), x => x.NationalityDescription,
                    details.NationalityVal, details.NationalityText, (v, t) => { details.NationalityVal = v; details.NationalityText = t; });
                BindLookup(pickerServiceChild, txtServiceChild, "ServiceChildrenInEducationDescription", new ServiceChildrenInEducation { ServiceChildrenInEducationDescription = "Select" }, lookups.ServiceChildrenInEducation, x => x.ServiceChildrenInEducationID.ToString(), x => x.ServiceChildrenInEducationDescription,
                    details.ServiceChildrenInEducationVal, details.ServiceChildrenInEducationText, (v, t) => { details.ServiceChildrenInEducationVal = v; details.ServiceChildrenInEducationText = t; });
            }
            else
            {
                txtHonours.Text = person.Honours;
                txtSalutation.Text = person.Salutation;
                swtArmedForces.IsToggled = person.MemberOfArmedForces;
                // Relationship is stored only as an int id, so matching is by id alone; choosing
                // "Select" stores 0.
                BindLookup(pickerRelationship, txtRelationship, "RelationTypeDescription", new RelationshipType { RelationTypeDescription = "Select" }, _relationshipTypes, x => x.RelationTypeID.ToString(), x => x.RelationTypeDescription,
                    person.StudentRelationTypeId.ToString(), null, (v, t) => person.StudentRelationTypeId = ToInt(v));
                // The priority choices are "1" to "9"; a saved 0 matches none of them and shows
                // "Select".
                BindLookup(pickerPriority, txtContactPriority, null, "Select", Enumerable.Range(1, 9).Select(x => x.ToString()).ToList(), x => x, x => x,
                    person.ContactPriority.ToString(), null, (v, t) => person.ContactPriority = ToInt(v));
                BindLookup(pickerPrefContact, txtPrefContact, "FormsOfWrittenContactDescription", new FormsOfWrittenContact { FormsOfWrittenContactDescription = "Select" }, _writtenContactForms, x => x.FormsOfWrittenContactID.ToString(), x => x.FormsOfWrittenContactDescription,
                    person.FormsOfWrittenContactID.ToString(), null, (v, t) => person.FormsOfWrittenContactID = ToInt(v));
            }
            // _filling is cleared only after all programmatic picker and date changes have been
            // made.
            SetSummaries();
            _filling = false;
        }

        /// <summary>
        /// Fills a picker with "Select" followed by the look-up items and selects the item whose id
        /// (or text) matches the saved one. Later choices show in label and go to store as
        /// (id, text); "Select" stores ("", "").
        /// </summary>
        private void BindLookup<T>(Picker picker, Label label, string display, T placeholder, List<T> items, Func<T, string> id, Func<T, string> text,
            string savedId, string savedText, Action<string, string> store)
        {
            // The placeholder always sits at index 0 with the items after it; null items leave
            // just the placeholder.
            var list = new List<T> { placeholder };
            list.AddRange(items ?? new List<T>());
            // The old callback is removed first, so setting ItemsSource and SelectedIndex below
            // does not write anything into the person.
            _lookupPickers.Remove(picker);
            if (display != null)
            {
                // A null display means the items are strings, which the picker shows as they are.
                picker.ItemDisplayBinding = new Binding(display);
            }
            picker.ItemsSource = list;
            // The search starts at 1, so the placeholder never matches; a match by id or by text
            // counts. For example, with items of ids 3 and 5 and savedId "5", index is 2.
            var index = list.FindIndex(1, x => (!string.IsNullOrEmpty(savedId) && id(x) == savedId) || (!string.IsNullOrEmpty(savedText) && text(x) == savedText));
            // When nothing is found, FindIndex returns -1 and the picker falls back to "Select" at
            // 0.
            picker.SelectedIndex = Math.Max(index, 0);
            // When no item matches but a saved text exists, the label shows that text even though
            // the picker sits on "Select".
            label.Text = index > 0 ? text(list[index]) : (string.IsNullOrEmpty(savedText) ? "Select" : savedText);
            // The callback is registered only after the initial selection is set, so only the
            // user's own choices reach store.
            _lookupPickers[picker] = selected =>
            {
                // A SelectedIndex of -1 (picker cleared) is ignored and leaves both the label and
                // the person unchanged.
                if (selected < 0)
                {
                    return;
                }
                label.Text = text(list[selected]);
                store(selected == 0 ? "" : id(list[selected]), selected == 0 ? "" : text(list[selected]));
            };
        }

        private static int ToInt(string value)
        {
            // Empty or unparsable text gives 0, which is how "Select" is stored for the id fields.
            int.TryParse(value, out int number);
            return number;
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            if (_lookupPickers.TryGetValue(picker, out var select))
            {
                select(picker.SelectedIndex);
            }
            // Besides the callback, the country of birth shows the arrival-date row only when the
            // country is not "united kingdom" (in any case) and the configuration shows that row.
            if (picker == pickerCountryOfBirth && picker.SelectedItem is CountryOfBirth country && _dataCollectionConfig != null)
            {
                gridUKArrival.IsVisible = country.NationalityDescription?.ToLower() != "united kingdom" && _dataCollectionConfig.MCASStudentPersonalDateOfArrivalVisible;
            }
        }

        private void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            if (_filling || _userDetails == null)
            {
                return;
            }
            // Any other date picker that raises this event is treated as the arrival date.
            if (sender == pickerDoB)
            {
                _userDetails.DateOfBirth = e.NewDate;
            }
            else
            {
                _userDetails.StudentAdditionalDetails.CountryArrivalDate = e.NewDate;
            }
        }

        private void SetSummaries()
        {
            // Relies on FillForm having created the lists; AdditionalContacts is never null.
            int phones = _userDetails.Telephones.Count, emails = _userDetails.Emails.Count, addresses = _userDetails.Addresses.Count, contacts = AdditionalContacts.Count;
            // Singular and plural forms: 1 gives "1 Telephone Number", 3 gives "3 Telephone
            // Numbers", and 0 gives "No Telephone Numbers saved".
            txtPhoneNo.Text = phones > 0 ? phones + " Telephone Number" + (phones == 1 ? "" : "s") : "No Telephone Numbers saved";
            txtEmail.Text = emails > 0 ? emails + " Email Address" + (emails == 1 ? "" : "es") : "No Email Addresses saved";
            txtAddress.Text = addresses > 0 ? addresses + " Address" + (addresses == 1 ? "" : "es") : "No Addresses saved";
            txtAdditionalContacts.Text = contacts > 0 ? contacts + " Additional Contact" + (contacts == 1 ? "" : "s") : "No Additional Contacts saved";
            btnMedical.Text = "Medical Details";
            btnUDF.Text = "Other Details";
        }

        /// <summary>
        /// Shows the sections that apply to this page type and the school's settings, and marks
        /// required fields with " *".
        /// </summary>
        private async Task SetTypeVisibility()
        {
            var config = _dataCollectionConfig;
            var isStudent = pageType == "Student";
            // While the entry form is open, the full-name row is replaced by separate first,
            // middle and last name rows, and the custom-field and additional-contact rows are
            // hidden.
            var entryForm = IsAdditionalContactEntryForm;
            stackStudentOnly.IsVisible = isStudent;
            stackPersonalOnly.IsVisible = !isStudent;
            gridFullName.IsVisible = !entryForm;
            gridAdditionalContactFirstName.IsVisible = gridAdditionalContactMiddleName.IsVisible = gridAdditionalContactLastName.IsVisible = entryForm;
            gridTelephone.IsVisible = isStudent ? config.MCASStudentPersonalTelephoneVisible : config.MCASContactDetailsTelephoneVisible;
            gridEmail.IsVisible = isStudent ? config.MCASStudentPersonalEmailVisible : config.MCASContactDetailsEmailVisible;
            gridAddress.IsVisible = isStudent ? config.MCASStudentDetailsHomeVisible : config.MCASContactDetailsHomeVisible;
            gridLanguage.IsVisible = config.MCASStudentPersonalLanguageVisible;
            // Picker_SelectedIndexChanged also sets this row whenever a country of birth is
            // chosen.
            gridUKArrival.IsVisible = config.MCASStudentPersonalDateOfArrivalVisible;
            gridUDF.IsVisible = !entryForm && UDFList.Count > 0;
            gridAdditionalContacts.IsVisible = !entryForm && !isStudent && Settings.IsAdmissionFormNeedsToBeShown && config.MCASContactDetailsContactsCanAddadditionalContactDetail;
            lblAdditionalContactNumberRequired.IsVisible = config.MCASContactDetailsMinimumNumberOfAdditionalContacts > 0;
            lblAdditionalContactNumberRequired.Text = $"At least {config.MCASContactDetailsMinimumNumberOfAdditionalContacts} additional contacts are required";
            // Each pair is a label and whether the school requires it; pupil-only and contact-only
            // labels are all evaluated, although the stack that holds them may be hidden.
            var required = new[]
            {
                (lblTitle, !isStudent && config.MCASContactDetailsTitleRequired),
                (lblPrefFirstName, config.MCASStudentPersonalPreferredFirstNameRequired),
                (lblPrefLastName, config.MCASStudentPersonalPreferredLastNameRequired),
                (lblFormerLastName, config.MCASStudentPersonalFormerLastNameRequired),
                (lblDoB, config.MCASStudentPersonalBirthdateRequired),
                (lblGender, config.MCASStudentPersonalGenderRequired),
                (lblCountryOfBirth, config.MCASStudentPersonalCountryOfBirthRequired),
                (lblUKArrival, config.MCASStudentPersonalDateOfArrivalRequired),
                (lblLanguage, config.MCASStudentPersonalLanguageRequired),
                (lblReligious, config.MCASStudentPersonalReligiousAffiliationRequired),
                (lblEthnicity, config.MCASStudentPersonalEthinicityRequired),
                (lblRefugee, config.MCASStudentPersonalRefugeeRequired),
                (lblGypsy, config.MCASStudentPersonalTravellerRequired),
                (lblNationality, config.MCASStudentPersonalNationalityRequired),
                (lblServiceChild, config.MCASStudentPersonalServiceChildRequired),
                (lblPreviousSchool, config.MCASStudentPersonalPreviousSchoolRequired),
                (lblHonours, config.MCASContactDetailsHonoursRequired),
                (lblSalutation, config.MCASContactDetailsSalutationRequired),
                (lblRelationship, config.MCASContactDetailsRelationshipRequired),
                (lblPriority, config.MCASContactDetailsPriorityRequired),
                (lblPrefContact, config.MCASContactDetailsPreferredConsentRequired),
                (lblTelephone, isStudent ? config.MCASStudentPersonalTelephoneRequired : config.MCASContactDetailsTelephoneRequired),
                (lblEmail, isStudent ? config.MCASStudentPersonalEmailRequired : config.MCASContactDetailsEmailRequired),
                (lblAddress, isStudent ? config.MCASStudentDetailsHomeRequired : config.MCASContactDetailsHomeRequired)
            };
            foreach (var (label, isRequired) in required)
            {
                // The EndsWith check stops repeated calls from adding the marker again: "Email"
                // becomes "Email *" and then stays so.
                if (isRequired && !label.Text.EndsWith(" *"))
                {
                    label.Text += " *";
                }
            }
        }

        /// <summary>
        /// Copies the typed entries into the person being edited.
        /// </summary>
        private void CopyEntries()
        {
            // Only the entries that exist for this page type are copied; pickers and dates have
            // already written their values.
            if (pageType == "Student")
            {
                _userDetails.PreferredFirstName = txtPrefFirstName.Text;
                _userDetails.PreferredLastName = txtPrefLastName.Text;
                _userDetails.FormerLastName = txtFormerLastName.Text;
            }
            else
            {
                _userDetails.Honours = txtHonours.Text;
                _userDetails.Salutation = txtSalutation.Text;
                _userDetails.MemberOfArmedForces = swtArmedForces.IsToggled;
            }
        }

        private async Task<bool> SaveContactDetails()
        {
            // Entries are copied before ValidateSave, so validation sees what was typed.
            CopyEntries();
            return await ValidateSave();
        }

        /// <summary>
        /// Switches the form to a new additional contact (contact null) or to one added earlier.
        /// </summary>
        private async void OpenAdditionalContactForm(AdditionalContact contact)
        {
            // Ignored while a contact is already being entered, or before the person has loaded.
            if (IsAdditionalContactEntryForm || _userDetails == null)
            {
                return;
            }
            // The current person's typed entries are saved first, because FillForm below
            // overwrites the entries.
            CopyEntries();
            SelectedAdditionalContact = contact;
            _mainUserDetails = _userDetails;
            // A new contact gets a fresh person carrying the page person's StudentId.
            _userDetails = contact?.Contact ?? new Person { StudentId = _mainUserDetails.StudentId };
            // Setting true only sets the flag; the page's person is restored when it goes back to
            // false.
            IsAdditionalContactEntryForm = true;
            FillForm();
            await UpdateData();
            await MainScrollView.ScrollToAsync(0, 0, false);
        }

        private async void ButtonClicked_PopUp(object sender, EventArgs e)
        {
            try
            {
                var button = (CustomButton)sender;
                if (_userDetails != null)
                {
                    // The button's CommandParameter names the section to open. The pop-up edits
                    // _userDetails in place and keeps this button's summary text up to date.
                    await PopupNavigation.PushAsync(new DataCollectionPopUpView(button.CommandParameter.ToString(), pageType, _userDetails, button, _dataCollectionConfig, _studentLookups, null, AdditionalContacts));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private async void BtnMedical_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new NavigationPage(new StudentMedicalDetails(_userDetails, _dataCollectionConfig)));
        }

        private async void BackButton_Action(object sender, EventArgs e)
        {
            // Back while entering a contact returns to the page's own person instead of closing
            // the page.
            if (IsAdditionalContactEntryForm)
            {
                // Leaves the entry form without adding the contact.
                SelectedAdditionalContact = null;
                IsAdditionalContactEntryForm = false;
                return;
            }
            // Subscriptions are dropped only when the page actually closes, so a closed page no
            // longer reacts to pop-up messages.
            MessagingCenter.Unsubscribe<DataCollectionPopUpView>(this, "DisplayAdditionalContactEntryForm");
            MessagingCenter.Unsubscribe<DataCollectionPopUpView, AdditionalContact>(this, "AdditionalContactSelected");
            MessagingCenter.Unsubscribe<DataCollectionPopUpView>(this, "AdditionalContactUpdated");
            await Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            BackButton_Action(this, EventArgs.Empty);
            // Returning true stops the system from handling the back press, because
            // BackButton_Action decides whether to close.
            return true;
        }
    }
}
