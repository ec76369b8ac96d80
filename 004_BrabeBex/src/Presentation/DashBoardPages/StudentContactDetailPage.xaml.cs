/*
 * Runs the save flow of a contact-details page that serves either a student or a contact, switched
 * by pageType, with _userDetails as the shared person being edited. ButtonClicked_Save does one of
 * two things: it ends the inline additional-contact form through SaveAdditionalContact, or it
 * enforces the required counts, calls SaveContactDetails and then SendFormToBackend. ValidateSave
 * checks required user-defined fields (UDFList) and the config-driven required fields, and shows a
 * single alert naming one missing field. SendFormToBackend uploads the queued AdditionalContacts
 * first, then the UDFs and the personal record. UpdateData refreshes summary labels and the
 * UK-arrival row after SetTypeVisibility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class StudentContactDetailPage : ContentPage
    {
        /// <summary>
        /// Copies the inline form into _userDetails, validates it, and on success queues it in
        /// AdditionalContacts. It returns true only when validation passed. Any exception makes it
        /// return false without an alert.
        /// </summary>
        private async Task<bool> SaveAdditionalContact()
        {
            try
            {
                // Additional contacts exist only on the contact page, so a student page never
                // queues one.
                if (pageType == "Student")
                {
                    return false;
                }

                // While the entry form is open, _userDetails is the additional contact's own person
                // (see OpenAdditionalContactForm), so the main contact is left as it is.
                _userDetails.FirstName = txtAdditionalContactFirstName.Text;
                _userDetails.MiddleName = txtAdditionalContactMiddleName.Text;
                _userDetails.LastName = txtAdditionalContactLastName.Text;

                _userDetails.Honours = txtHonours.Text;
                _userDetails.Salutation = txtSalutation.Text;

                // Both flags are set before validation, so a rejected form still leaves them on
                // _userDetails.
                _userDetails.IsOtherContact = true;
                _userDetails.IsSourceAdmissionForm = true;

                // If no relationship is picked, the cast gives null and the next line throws. The
                // catch then returns false.
                Models.DataCollection.RelationshipType selectedRelationshipItem = pickerRelationship.SelectedItem as Models.DataCollection.RelationshipType;
                _userDetails.StudentRelationTypeId = selectedRelationshipItem.RelationTypeID;
                int intSelectedItem = 0;
                // A priority that is not numeric parses to 0. ValidateSave reports 0 as a missing
                // priority when priority is required.
                int.TryParse(pickerPriority.SelectedItem.ToString(), out intSelectedItem);
                _userDetails.ContactPriority = intSelectedItem;
                // Pattern matches leave the previous form-of-contact, prefix and title values in
                // place when nothing of the right type is selected.
                if (pickerPrefContact.SelectedItem is FormsOfWrittenContact objFormsOfWrittenContact)
                {
                    _userDetails.FormsOfWrittenContactID = objFormsOfWrittenContact.FormsOfWrittenContactID;
                }
                if (pickerTitle.SelectedItem is Prefixes objPrefixes)
                {
                    _userDetails.PrefixID = objPrefixes.PrefixID;
                    _userDetails.Title = objPrefixes.PrefixDescription;
                }
                _userDetails.MemberOfArmedForces = swtArmedForces.IsToggled;

                // Passing true adds the first and last name checks for the contact branch of
                // ValidateSave.
                bool isValid = await ValidateSave(true);

                if (isValid)
                {
                    // Editing removes the old entry and appends a fresh one, so an edited contact
                    // moves to the end of AdditionalContacts.
                    if (SelectedAdditionalContact != null)
                    {
                        // existing entry edited
                        AdditionalContacts.Remove(SelectedAdditionalContact);
                        SelectedAdditionalContact = null;
                    }

                    // The list entry is rebuilt on every save rather than updated, so its display
                    // fields always match the latest form values.
                    Models.DataCollection.AdditionalContact additionalContact = new Models.DataCollection.AdditionalContact();
                    // Middle name is left out; "Ann" and "Lee" give "Ann Lee".
                    additionalContact.LegalFullName = _userDetails.FirstName + " " + _userDetails.LastName;
                    additionalContact.RelationTypeDescription = selectedRelationshipItem.RelationTypeDescription;
                    additionalContact.IsCancellable = true;
                    // The stored entry keeps that person itself, so reopening the entry edits it.
                    additionalContact.Contact = _userDetails;
                    // The config is stored per entry because SendFormToBackend skips entries whose
                    // Contact or Config is null.
                    additionalContact.Config = _dataCollectionConfig;
                    AdditionalContacts.Add(additionalContact);
                }

                return isValid;
            }
            catch (Exception)
            { }
            return false;
        }
        
        /// <summary>
        /// Handles the Save button for both the inline additional-contact form and the main page.
        /// </summary>
        async void ButtonClicked_Save(object sender, EventArgs e)
        {
            // This check runs before either branch, so a student with no previous schools can't
            // reach validation or saving while the config requires one.
            if (_dataCollectionConfig.MCASStudentPersonalPreviousSchoolRequired && pageType == "Student" && _userDetails.StudentAdditionalDetails.PreviousSchools.Count == 0)
            {
                await App.Current.MainPage.DisplayAlert("", "Previous school is required", Constant.OK_Message);
                return;
            }

            // In entry mode a valid save only closes the inline form. Nothing is sent until the
            // page is saved outside entry mode.
            if (IsAdditionalContactEntryForm)
            {
                var isValid = await SaveAdditionalContact();
                if (isValid)
                {
                    // Switching back shows the full-name grid and hides the three separate name
                    // grids again.
                    IsAdditionalContactEntryForm = false;
                    gridFullName.IsVisible = true;
                    gridAdditionalContactFirstName.IsVisible = false;
                    gridAdditionalContactMiddleName.IsVisible = false;
                    gridAdditionalContactLastName.IsVisible = false;
                }
            }
            else
            {
                // Enforcing a minimum count needs the admission form to be shown and the config to
                // allow additional contacts.
                bool isAdmissionTaskAllowed = (Settings.IsAdmissionFormNeedsToBeShown && _dataCollectionConfig.MCASContactDetailsContactsCanAddadditionalContactDetail);
                // With a minimum of 2 and one queued contact, the alert reads "at least 2
                // additional contacts" and nothing is saved. A minimum of 0 turns the check off.
                if (isAdmissionTaskAllowed &&
                    pageType != "Student" && 
                    _dataCollectionConfig.MCASContactDetailsMinimumNumberOfAdditionalContacts > 0 && 
                    AdditionalContacts.Count < _dataCollectionConfig.MCASContactDetailsMinimumNumberOfAdditionalContacts)
                {
                    var message = $"The school requires you to submit at least {_dataCollectionConfig.MCASContactDetailsMinimumNumberOfAdditionalContacts} additional contacts.";
                    await App.Current.MainPage.DisplayAlert("", message, Constant.OK_Message);
                    return;
                }
                var isSaved = await SaveContactDetails();
                if (isSaved)
                {
                    // The backend send only follows a successful local save.
                    await SendFormToBackend();
                }
            }
        }

        /// <summary>
        /// Sends the queued additional contacts, the UDFs and the personal record in that order.
        /// </summary>
        private async Task SendFormToBackend()
        {
            bool isAdmissionTaskAllowed = (Settings.IsAdmissionFormNeedsToBeShown && _dataCollectionConfig.MCASContactDetailsContactsCanAddadditionalContactDetail);
            if(isAdmissionTaskAllowed && pageType != "Student")
            {
                // Contacts are saved one at a time. The first failure shows "Error" and returns,
                // so contacts already sent stay sent and the UDFs and personal data are not sent.
                foreach (var contact in AdditionalContacts)
                {
                    if(contact.Contact != null && contact.Config!= null)
                    {
                        var isAdditionalContactSaved = await new DataCollectionDataAccess().SaveAdditionalContactPersonalData(contact.Contact, pageType, contact.Config);
                        if (!isAdditionalContactSaved)
                        {
                            await App.Current.MainPage.DisplayAlert("", "Error", Constant.OK_Message);
                            return;
                        }
                    }
                }
            }
            // The selected student is read from the JSON stored in Settings and supplies the
            // student id and the admission submit statuses.
            var studentInfo = JsonConvert.DeserializeObject<SelectChildModel>(Settings.SelectedStudentInformation);
            // The student page saves UDFs under the student's id and the contact page under the
            // logged-in user's id.
            var userId = pageType == "Student" ? studentInfo.studentID : Settings.userID;
            // A non-numeric id stops here with an alert, before anything else is sent.
            var checkConvert = int.TryParse(userId,out int intUserId);
            if (!checkConvert)
            {
                await App.Current.MainPage.DisplayAlert("", "Error", Constant.OK_Message);
                return;
            }
            bool isAdmission = (Settings.IsAdmissionFormNeedsToBeShown);
            bool isStudent = pageType == "Student";
            // The UDF save and the personal save both run whatever the other returns. Only when
            // both succeed does the success path below run.
            var isUdfListSaved = await new DataCollectionDataAccess().SaveUDFs(UDFList,intUserId,isStudent,isAdmission);

            var isSaved = await new DataCollectionDataAccess().SavePersonalData(_userDetails,pageType,_dataCollectionConfig);
            if(isSaved && isUdfListSaved)
            {
                await App.Current.MainPage.DisplayAlert("", "Details saved successfully", Constant.OK_Message);
                if (Settings.IsAdmissionFormNeedsToBeShown)
                {
                    // Index 1 of the submit statuses stands for the student section and index 2
                    // for the contact section. The entry is set to 1 on the deserialized model.
                    var submitStatusesIndex = pageType == "Student" ? 1 : 2;
                    studentInfo.AdmissionFormSubmitStatuses[submitStatusesIndex] = 1;
                    // After a successful admission submission, the Save button and the main stack
                    // are disabled so the form can't be sent twice.
                    saveAccountDetailButton.IsEnabled = false;
                    stackMain.IsEnabled = false;
                }
            }
        }


        /// <summary>
        /// Builds one alert message from the required-field rules and shows it when it is not
        /// empty. It returns false after the alert and true otherwise.
        /// </summary>
        private async Task<bool> ValidateSave(bool isAdditionalContact = false)
        {
            // Each failing check assigns to this variable, so a later failure replaces an earlier
            // one. Only the last match is reported.
            var alertMessage = "";


            // Instances are built from the current UDFList so the check sees the values as
            // entered.
            var udfInstance = new DataCollectionDataAccess().ConstructUDFInstances(UDFList);
            // Every required UDF is checked, and the last missing one wins. If both the first and
            // the third are empty, the third one's title is reported.
            foreach (var udf in UDFList)
            {
                if (udf.Required)
                {
                    // A required UDF passes only when its instance exists with a non-empty value.
                    var existingUdf = udfInstance.FirstOrDefault(x =>
                        x.UdfInstanceId == udf.UdfInstanceId &&
                        !string.IsNullOrEmpty(x.Value)
                        );
                    if(existingUdf == null)
                    {
                        // The alert uses the title with its last two characters removed.
                        alertMessage = udf.Title.Remove(udf.Title.Length-2);
                    } else
                    {
                        //check yes/no values 
                        if (udf.FieldType == 1 && bool.TryParse(existingUdf.Value, out bool boolResult) && !boolResult)
                            alertMessage = udf.Title.Remove(udf.Title.Length - 2);
                    }
                }
            }

            // The student rules form one else-if chain, so at most one of them sets the message.
            // It replaces any UDF message.
            if(pageType == "Student")
            {
                // Text pickers count as empty when their text is null, empty or the placeholder
                // "Select".
                if (_dataCollectionConfig.MCASStudentPersonalPreferredFirstNameRequired && string.IsNullOrEmpty(_userDetails.PreferredFirstName))
                {
                    alertMessage = "Preferred First Name";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalPreferredLastNameRequired && string.IsNullOrEmpty(_userDetails.PreferredLastName))
                {
                    alertMessage = "Preferred Last Name";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalFormerLastNameRequired && string.IsNullOrEmpty(_userDetails.FormerLastName))
                {
                    alertMessage = "Former Last Name";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalBirthdateRequired && (_userDetails.DateOfBirth == default(DateTime)))
                {
                    alertMessage = "Date of Birth";
                }
                else if (_dataCollectionConfig.MCASStudentDetailsHomeRequired && _userDetails.Addresses.Count == 0)
                {
                    alertMessage = "Address";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalTelephoneRequired && _userDetails.Telephones.Count == 0)
                {
                    alertMessage = "Telephone";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalEmailRequired && _userDetails.Emails.Count == 0)
                {
                    alertMessage = "Email Address";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalGenderRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.GenderText) || _userDetails.StudentAdditionalDetails.GenderText == "Select"))
                {
                    alertMessage = "Gender";   
                }
                else if (_dataCollectionConfig.MCASStudentPersonalCountryOfBirthRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.BirthCountryText) || _userDetails.StudentAdditionalDetails.BirthCountryText == "Select"))
                {

                    alertMessage = "Country of Birth";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalLanguageRequired && _userDetails.StudentAdditionalDetails.Languages.Count == 0)
                {

                    alertMessage = "Languages";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalReligiousAffiliationRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.ReligiousAffiliationText) || _userDetails.StudentAdditionalDetails.ReligiousAffiliationText == "Select"))
                {
                    alertMessage = "Religious Affiliation";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalEthinicityRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.EthnicityText) || _userDetails.StudentAdditionalDetails.EthnicityText == "Select"))
                {
                    alertMessage = "Ethnicity";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalRefugeeRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.RefugeeAsylumSeekerTypeText) || _userDetails.StudentAdditionalDetails.RefugeeAsylumSeekerTypeText == "Select"))
                {
                    alertMessage = "Refugee/Asylum Seeker";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalTravellerRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.GypsyCodeText) || _userDetails.StudentAdditionalDetails.GypsyCodeText == "Select"))
                {
                    alertMessage = "Traveller/Gypsy";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalNationalityRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.NationalityText) || _userDetails.StudentAdditionalDetails.NationalityText == "Select"))
                {
                    alertMessage = "Nationality";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalServiceChildRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.ServiceChildrenInEducationText) || _userDetails.StudentAdditionalDetails.ServiceChildrenInEducationText == "Select"))
                {
                    alertMessage = "Service Child";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsNHSNumberRequired && string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.NHSNumber))
                {
                    alertMessage = "NHS Number";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsBloodGroupRequired && (string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.BloodGroupText) || _userDetails.StudentAdditionalDetails.BloodGroupText == "Select"))
                {
                    alertMessage = "Blood Group";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsEmerConsentRequired && string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.EmergencyConsentGivenToSchool))
                {
                    alertMessage = "Emergency Consent";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsParamedSupportRequired && string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.ParamedicalSupportTypeText))
                {
                    alertMessage = "Paramedical Support";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsLinkedSurgForcesRequired && string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.SurgeryText))
                {
                    alertMessage = "Linked Surgeries";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsMedicalConditionsRequired && string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.MedicalConditionText))
                {
                    alertMessage = "Medical Conditions";
                }
                else if (_dataCollectionConfig.MCASMedicalDetailsDisabilitiesRequired && string.IsNullOrEmpty(_userDetails.StudentAdditionalDetails.DisabilityText))
                {
                    alertMessage = "Disabilities";
                }
                else if (_dataCollectionConfig.MCASStudentPersonalDateOfArrivalRequired && _userDetails.StudentAdditionalDetails.BirthCountryText?.ToLower() != "united kingdom" && _userDetails.StudentAdditionalDetails.CountryArrivalDate == default(DateTime))
                {
                    // This rule applies when the birth-country text is anything but "united
                    // kingdom" in any letter case, including null. It then needs a non-default
                    // arrival date.
                    alertMessage = "Date of Arrival in UK";
                }
            }
            else
            {
                // The name checks run before the contact chain below. A failing title, honours or
                // similar rule overwrites them, so a missing first name plus a missing required
                // title reports "Title".
                if (isAdditionalContact)
                {
                    if (string.IsNullOrEmpty(_userDetails.FirstName))
                    {
                        alertMessage = "First Name";
                    }
                    else if (string.IsNullOrEmpty(_userDetails.LastName))
                    {
                        alertMessage = "Last Name";
                    }
                }

                // Contact-side rules: unset ids and priority count as 0, and lists count as
                // missing when empty.
                if (_dataCollectionConfig.MCASContactDetailsTitleRequired && (string.IsNullOrEmpty(_userDetails.Title) || _userDetails.Title == "Select"))
                {
                    alertMessage = "Title";
                }
                else if (_dataCollectionConfig.MCASContactDetailsHonoursRequired && string.IsNullOrEmpty(_userDetails.Honours))
                {
                    alertMessage = "Honours";
                }
                else if (_dataCollectionConfig.MCASContactDetailsSalutationRequired && string.IsNullOrEmpty(_userDetails.Salutation))
                {
                    alertMessage = "Salutation";
                }
                else if (_dataCollectionConfig.MCASContactDetailsRelationshipRequired && _userDetails.StudentRelationTypeId == 0)
                {
                    alertMessage = "Relationship";
                }
                else if (_dataCollectionConfig.MCASContactDetailsPriorityRequired && _userDetails.ContactPriority == 0)
                {
                    alertMessage = "Priority";
                }
                else if (_dataCollectionConfig.MCASContactDetailsHomeRequired && _userDetails.Addresses.Count == 0)
                {
                    alertMessage = "Address";
                }
                else if (_dataCollectionConfig.MCASContactDetailsTelephoneRequired && _userDetails.Telephones.Count == 0)
                {
                    alertMessage = "Telephone";
                }
                else if (_dataCollectionConfig.MCASContactDetailsEmailRequired && _userDetails.Emails.Count == 0)
                {
                    alertMessage = "Email Address";
                }
                else if (_dataCollectionConfig.MCASContactDetailsPreferredConsentRequired && _userDetails.FormsOfWrittenContactID == 0)
                {
                    alertMessage = "Preferred form of written contact";
                }
            }

            if(!string.IsNullOrEmpty(alertMessage))
            {
                // With alertMessage "Telephone", the user sees "Telephone is required".
                await App.Current.MainPage.DisplayAlert("", alertMessage + " is required", Constant.OK_Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Opens the UDF editor modally on the same UDFList instance, which ValidateSave and
        /// SendFormToBackend later read.
        /// </summary>
        async void BtnUDF_OnClicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new StudentOtherDetails(UDFList));
        }

        /// <summary>
        /// Fetches the UDF definitions for the contact and student ids, passing the admission flag
        /// through.
        /// </summary>
        async Task<List<Models.DataCollection.UDF>> GetUDFData(string contactId, string studentId,bool isAdmission)
        {
            // Shows the loading indicator before the fetch. This method does not hide it.
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            List<Models.DataCollection.UDF> dataCollections =
                await new DataCollectionDataAccess().GetUDFs(contactId,studentId,isAdmission);
            return dataCollections;
        }

        /// <summary>
        /// Refreshes the student summaries and the UK-arrival row after SetTypeVisibility has
        /// finished.
        /// </summary>
        async Task UpdateData()
        {
            DependencyService.Get<IProgressInterface>().Show("Loading...");
            // Awaited first so the visibility set here for gridUKArrival is the last one applied.
            await SetTypeVisibility();

            if (pageType == "Student")
            {
                var languageCount = _userDetails.StudentAdditionalDetails.Languages.Count();
                // The label text depends on the count: 0 gives "No Languages saved", 1 gives "1
                // Language" and 3 gives "3 Languages". The previous-school label follows the same
                // pattern.
                txtLanguage.Text = $"{(languageCount > 1 ? languageCount.ToString() + " Languages" : (languageCount == 0 ? "No Languages saved" : languageCount.ToString() + " Language"))}";

                var previousSchoolCount = _userDetails.StudentAdditionalDetails.PreviousSchools.Count();
                txtPreviousSchool.Text = $"{(previousSchoolCount > 1 ? previousSchoolCount.ToString() + " Previous Schools" : (previousSchoolCount == 0 ? "No Previous Schools saved" : previousSchoolCount.ToString() + " Previous School"))}";

                // The arrival row is left as it is when no country is selected.
                if (pickerCountryOfBirth.SelectedItem is CountryOfBirth countryOfBirth)
                {
                    // This uses the picked item's NationalityDescription, while ValidateSave uses
                    // BirthCountryText.
                    if (countryOfBirth.NationalityDescription.ToLower() == "united kingdom")
                    {
                        gridUKArrival.IsVisible = false;
                    }
                    else
                    {
                        gridUKArrival.IsVisible = _dataCollectionConfig.MCASStudentPersonalDateOfArrivalVisible;
                    }
                }
            }
            // The indicator is hidden only when no earlier step throws.
            DependencyService.Get<IProgressInterface>().Hide();
        }


    }
}
