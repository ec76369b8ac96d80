/*
 * Fills and edits the sections of a person's data collection popup: a new surgery, three medical
 * multi-select lists, addresses, previous schools and additional contacts. In the multi-select
 * lists, an item counts as selected when its Image string is "Message_selected.png". The item
 * click handlers switch that string between the selected and deselected images, and
 * BtnMultiSelectAdd_Clicked later reads it back to write joined text and ID values onto
 * _person.StudentAdditionalDetails before closing the popup. Postcode lookups go through
 * GetPostCodeAddresses, which refills the PostCodeAddresses field and then the address or surgery
 * picker. Picker_SelectedIndexChanged is shared by many pickers and uses each picker's ClassId to
 * choose between editing an existing row and filling a new-entry field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomEntryPCL;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models;
using BrabeBex.Models.DataCollection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DataCollectionPopUpView : PopupPage
    {
        /// <summary>
        /// Prefills the surgery fields only when NewSurgeryDetails already exists. If it has an
        /// address, the stored postcode is looked up with the "OldSurgery" parameter so the surgery
        /// picker can reselect that address by AddressID.
        /// </summary>
        private void LoadSurgery()
        {
            lblTitle.Text = "Add New Surgery";
            gridNewSurgery.IsVisible = true;

            if (this._person.StudentAdditionalDetails.NewSurgeryDetails != null)
            {
                txtSurgeryDescription.Text = this._person.StudentAdditionalDetails.NewSurgeryDetails.Description;
                txtSurgeryPhone.Text = this._person.StudentAdditionalDetails.NewSurgeryDetails.Telephone;
                // The null-conditional leaves the postcode box null when there is no address. The
                // lookup below has its own check, so it never reads Address.PostCode from a null
                // Address.
                txtSurgeryPostCode.Text = this._person.StudentAdditionalDetails.NewSurgeryDetails.Address?.PostCode;

                // GetPostCodeAddresses is async void and is not awaited, so this method returns
                // before the surgery picker is filled.
                if (this._person.StudentAdditionalDetails.NewSurgeryDetails.Address != null)
                    GetPostCodeAddresses("OldSurgery", this._person.StudentAdditionalDetails.NewSurgeryDetails.Address.PostCode);
            }
        }

        /// <summary>
        /// Clearing the selection straight away leaves no row highlighted. Row state is kept in
        /// each item's Image rather than in the ListView selection.
        /// </summary>
        private void ListViewParamedic_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            paramedicListView.SelectedItem = null;
        }

        private void ListViewMedicalCondition_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            medicalConditionListView.SelectedItem = null;
        }

        private void ListViewDisability_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            disabilityListView.SelectedItem = null;
        }

        /// <summary>
        /// Switches only the items whose ID, as a string, equals the button's CommandParameter.
        /// Example: with parameter 3, an item with ID 3 showing "Message_Deselected.png" becomes
        /// selected, and a second click switches it back. When the config flag is false, nothing
        /// changes.
        /// </summary>
        private void Paramedic_Item_Clicked(object sender, EventArgs e)
        {
            var senderButton = (Button)sender;

            if (this._dataCollectionConfig.MCASMedicalDetailsParamedSupportEditable)
            {
                for (int i = 0; i < this.StudentMedicalData.ParamedicalSupportTypes.Count; i++)
                {
                    // The loop does not break, so every item with a matching ID is switched. Items
                    // whose Image is neither of the two known names are left as they are.
                    if (this.StudentMedicalData.ParamedicalSupportTypes[i].ParamedicalSupportTypeID.ToString() == senderButton.CommandParameter.ToString() && this.StudentMedicalData.ParamedicalSupportTypes[i].Image == "Message_Deselected.png")
                    {
                        this.StudentMedicalData.ParamedicalSupportTypes[i].Image = "Message_selected.png";
                    }
                    else if (this.StudentMedicalData.ParamedicalSupportTypes[i].ParamedicalSupportTypeID.ToString() == senderButton.CommandParameter.ToString() && this.StudentMedicalData.ParamedicalSupportTypes[i].Image == "Message_selected.png")
                    {
                        this.StudentMedicalData.ParamedicalSupportTypes[i].Image = "Message_Deselected.png";
                    }
                }
            }
        }
        /// <summary>
        /// Same toggle rule as the paramedic handler, applied to MedicalConditions and gated by the
        /// medical-conditions editable flag.
        /// </summary>
        private void MedicalCondition_Item_Clicked(object sender, EventArgs e)
        {
            var senderButton = (Button)sender;

            if (this._dataCollectionConfig.MCASMedicalDetailsMedicalConditionsEditable)
            {
                for (int i = 0; i < this.StudentMedicalData.MedicalConditions.Count; i++)
                {
                    if (this.StudentMedicalData.MedicalConditions[i].MedicalConditionID.ToString() == senderButton.CommandParameter.ToString() && this.StudentMedicalData.MedicalConditions[i].Image == "Message_Deselected.png")
                    {
                        this.StudentMedicalData.MedicalConditions[i].Image = "Message_selected.png";
                    }
                    else if (this.StudentMedicalData.MedicalConditions[i].MedicalConditionID.ToString() == senderButton.CommandParameter.ToString() && this.StudentMedicalData.MedicalConditions[i].Image == "Message_selected.png")
                    {
                        this.StudentMedicalData.MedicalConditions[i].Image = "Message_Deselected.png";
                    }
                }
            }
        }

        /// <summary>
        /// Same toggle rule again, applied to Disabilities and gated by the disabilities editable
        /// flag.
        /// </summary>
        private void Disability_Item_Clicked(object sender, EventArgs e)
        {
            var senderButton = (Button)sender;

            if (this._dataCollectionConfig.MCASMedicalDetailsDisabilitiesEditable)
            {
                for (int i = 0; i < this.StudentMedicalData.Disabilities.Count; i++)
                {
                    if (this.StudentMedicalData.Disabilities[i].DisabilityID.ToString() == senderButton.CommandParameter.ToString() && this.StudentMedicalData.Disabilities[i].Image == "Message_Deselected.png")
                    {
                        this.StudentMedicalData.Disabilities[i].Image = "Message_selected.png";
                    }
                    else if (this.StudentMedicalData.Disabilities[i].DisabilityID.ToString() == senderButton.CommandParameter.ToString() && this.StudentMedicalData.Disabilities[i].Image == "Message_selected.png")
                    {
                        this.StudentMedicalData.Disabilities[i].Image = "Message_Deselected.png";
                    }
                }
            }
        }

        /// <summary>
        /// CommandParameter picks which list to read. Selected items are collected in list order,
        /// so descriptions and IDs stay aligned by position. Example: conditions with IDs 2 and 5
        /// selected give MedicalConditionVal "2,5" and button text "2 Medical Conditions selected".
        /// With nothing selected, both values become empty strings. An unrecognised parameter
        /// writes nothing, but the popup still closes.
        /// </summary>
        private async void BtnMultiSelectAdd_Clicked(object sender, EventArgs e)
        {
            var senderButton = (Button)sender;
            var parameter = senderButton.CommandParameter.ToString();

            var selectionsDescriptionResult = new List<string>();
            var selectionsIDResult = new List<int>();

            if (parameter == "Paramedic")
            {
                foreach (var item in this.StudentMedicalData.ParamedicalSupportTypes)
                {
                    if (item.Image == "Message_selected.png")
                    {
                        selectionsDescriptionResult.Add(item.ParamedicalSupportTypeDescription);
                        selectionsIDResult.Add(item.ParamedicalSupportTypeID);
                    }
                }
                this._person.StudentAdditionalDetails.ParamedicalSupportTypeText = String.Join(",", selectionsDescriptionResult);
                this._person.StudentAdditionalDetails.ParamedicalSupportTypeVal = String.Join(",", selectionsIDResult);
                // This label is not pluralised, so one selection reads "1 Paramedical Support
                // selected".
                this.customBtn.Text = selectionsDescriptionResult.Count() > 0 ? selectionsDescriptionResult.Count().ToString() + " Paramedical Support selected" : "No Paramedical Support Selected";
            }
            else if (parameter == "Conditions")
            {
                foreach (var item in this.StudentMedicalData.MedicalConditions)
                {
                    if (item.Image == "Message_selected.png")
                    {
                        selectionsDescriptionResult.Add(item.MedicalConditionDescription);
                        selectionsIDResult.Add(item.MedicalConditionID);
                    }
                }
                this._person.StudentAdditionalDetails.MedicalConditionText = String.Join(",", selectionsDescriptionResult);
                this._person.StudentAdditionalDetails.MedicalConditionVal = String.Join(",", selectionsIDResult);
                // The suffix depends on the count: 1 gives "1 Medical Condition selected", 3 gives
                // "3 Medical Conditions selected".
                this.customBtn.Text = selectionsDescriptionResult.Count() > 0 ? selectionsDescriptionResult.Count().ToString() + " Medical Condition" + (selectionsDescriptionResult.Count() == 1 ? " selected" : "s selected") : "No Medical Conditions Selected";
            }
            else if (parameter == "Disability")
            {
                foreach (var item in this.StudentMedicalData.Disabilities)
                {
                    if (item.Image == "Message_selected.png")
                    {
                        selectionsDescriptionResult.Add(item.DisabilityDescription);
                        selectionsIDResult.Add(item.DisabilityID);
                    }
                }
                this._person.StudentAdditionalDetails.DisabilityText = String.Join(",", selectionsDescriptionResult);
                this._person.StudentAdditionalDetails.DisabilityVal = String.Join(",", selectionsIDResult);
                // The stem "Disabilit" takes "y" for one and "ies" otherwise: 1 gives "1
                // Disability selected", 2 gives "2 Disabilities selected".
                this.customBtn.Text = selectionsDescriptionResult.Count() > 0 ? selectionsDescriptionResult.Count().ToString() + " Disabilit" + (selectionsDescriptionResult.Count() == 1 ? "y" : "ies") + " selected" : "No Disabilities Selected";
            }
            // Runs after the values are written, so the page underneath sees the updated details
            // once the popup is gone.
            await PopupNavigation.PopAsync(true);
        }
        /// <summary>
        /// Loads the address types and attaches to each existing address the type list ordered by
        /// ID, the description of its current type and its editability. It then fills the type and
        /// country pickers. Any exception ends the setup early, and the remaining pickers stay
        /// unfilled.
        /// </summary>
        private async void LoadAddress()
        {
            try
            {
                // Cleared at the start of every address load.
                this.IsUpdatingNonUKAddressChange = false;

                lblTitle.Text = "Address Details";
                lblAddress.IsVisible = true;

                this.AddressTypesData = await new DataCollectionDataAccess().GetAddressTypes();

                foreach (Address data in this._person.Addresses)
                {
                    data.AddressTypes = this.AddressTypesData.OrderBy(x => x.AddressTypeID).ToList();
                    // First() throws when an address's AddressTypeID is not among the loaded
                    // types. The catch below then stops the rest of the setup.
                    data.SelectedAddressType = this.AddressTypesData.Where(x => x.AddressTypeID == data.AddressTypeID).First().AddressTypeDescription;
                    // A personType of exactly "Student" uses the student home-editable flag. Any
                    // other value uses the contact home-editable flag. The same rule gates the add
                    // grid below.
                    data.AddressEditable = this.personType == "Student" ? this._dataCollectionConfig.MCASStudentDetailsHomeEditable : this._dataCollectionConfig.MCASContactDetailsHomeEditable;
                }

                addressListView.ItemsSource = this._person.Addresses;
                addressListView.IsVisible = true;

                // Both type pickers get the list ordered by AddressTypeID, matching the order
                // attached to each address row.
                pickerAddressType.ItemsSource = this.AddressTypesData.OrderBy(x => x.AddressTypeID).ToList();
                gridAddressAdd.IsVisible = this.personType == "Student" ? this._dataCollectionConfig.MCASStudentDetailsHomeEditable : this._dataCollectionConfig.MCASContactDetailsHomeEditable;

                pickerNonUKAddressType.ItemsSource = this.AddressTypesData.OrderBy(x => x.AddressTypeID).ToList();

                // Two fixed labels: index 0 fills the UK country box and index 1 fills the non-UK
                // one.
                var countrySelections = new List<string>();
                countrySelections.Add("UK");
                countrySelections.Add("Any Other Country");

                // The same country table feeds both pickers, but only the UK picker is preselected
                // on its first entry.
                var countries = await new DataCollectionDataAccess().GetCountries();
                PickerSelectCountry.ItemsSource = countries.Table;
                PickerSelectCountry.SelectedIndex = 0;
                txtCountry.Text = countrySelections[0];

                PickerNonUKSelectCountry.ItemsSource = countries.Table;
                txtNonUKCountry.Text = countrySelections[1];
            }
            catch (Exception ex)
            {
                // Errors only reach the console, so the user sees a partly loaded popup.
                Console.WriteLine(ex);
            }
        }

        private void ListViewAddress_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            addressListView.SelectedItem = null;
        }

        /// <summary>
        /// The "Address" parameter reads the address postcode box. Any other value reads the
        /// surgery postcode box and is passed on unchanged, which sends the result to the surgery
        /// picker.
        /// </summary>
        private void BtnPostCodeFind_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not a CustomButton throws here and is caught below.
                var senderButton = (CustomButton)sender;
                var parameter = senderButton.CommandParameter.ToString();

                var postcode = parameter == "Address" ? txtPostCode.Text : txtSurgeryPostCode.Text;

                GetPostCodeAddresses(parameter, postcode);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Shows an alert, with no request, when the postcode is null or empty, and another alert
        /// when the lookup returns null or no rows. PostCodeAddresses is replaced on each
        /// successful call. "Address" fills the address picker; every other parameter fills the
        /// surgery picker.
        /// </summary>
        private async void GetPostCodeAddresses(string parameter, string postcode)
        {
            try
            {
                if (!string.IsNullOrEmpty(postcode))
                {
                    var dataAccess = new DataCollectionDataAccess();
                    this.PostCodeAddresses = await dataAccess.GetPostCodeAddress(postcode);

                    if (this.PostCodeAddresses != null && this.PostCodeAddresses.Count > 0)
                    {
                        if (parameter == "Address")
                        {
                            pickerAddress.ItemsSource = this.PostCodeAddresses;
                            pickerAddress.SelectedIndex = 0;
                            pickerAddress.IsVisible = true;
                            stackAddress.IsVisible = true;
                        }
                        else
                        {
                            pickerSurgeryAddress.ItemsSource = this.PostCodeAddresses;
                            pickerSurgeryAddress.IsEnabled = true;
                            // The first result is selected before the "OldSurgery" case overrides
                            // it. FirstOrDefault there gives a null selection when the stored
                            // AddressID is not in the new results.
                            pickerSurgeryAddress.SelectedIndex = 0;

                            if (parameter == "OldSurgery")
                            {
                                // This relies on NewSurgeryDetails.Address being non-null, which
                                // LoadSurgery checks before it passes "OldSurgery".
                                pickerSurgeryAddress.SelectedItem = this.PostCodeAddresses.Where(x => x.AddressID == this._person.StudentAdditionalDetails.NewSurgeryDetails.Address.AddressID).FirstOrDefault();
                            }
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "No results found, please make sure postcode is correct", Constant.OK_Message);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("", "Please enter a postcode first", Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private async void LoadPreviousSchools()
        {
            // One editable flag controls both the add grid and whether each existing school row
            // can be cancelled.
            gridAddPreviousSchool.IsVisible = this._dataCollectionConfig.MCASStudentPersonalPreviousSchoolEditable;
            foreach (var data in this.PreviousSchools)
            {
                data.IsCancellable = this._dataCollectionConfig.MCASStudentPersonalPreviousSchoolEditable;
            }

            var dataAccess = new DataCollectionDataAccess();
            // A null result becomes an empty list, so the placeholder insert below always has a
            // list to work on.
            var schools = await dataAccess.GetSchools() ?? new List<SchoolLookupModel>();
            // The placeholder at index 0 lets the picker start on "Select School" with SchoolID
            // -1, even when no schools load.
            schools.Insert(0, new SchoolLookupModel() { SchoolID = -1, SchoolName = "Select School" });
            PickerSchool.ItemsSource = schools;
            PickerSchool.SelectedIndex = 0;

            lblTitle.Text = "Previous Schools";
            AdjustPreviousSchoolsListViewHeight();
            previousSchoolsListView.IsVisible = true;

            // Both dates start empty for each new entry.
            PSEntryDatePicker.NullableDate = null;
            PreviousSchoolLeavingDatePicker.NullableDate = null;
        }

        private async void LoadAdditionalContacts()
        {
            lblTitle.Text = "Additional Contacts";
            gridAdditionalContacts.IsVisible = true;
            additionalContactsListView.ItemsSource = this.AdditionalContacts;
            // Each contact row gets 70 units plus a fixed 10. Example: 3 contacts give 220, and
            // none gives 10.
            additionalContactsListView.HeightRequest = ((70 * this.AdditionalContacts.Count()) + 10);
            additionalContactsListView.IsVisible = true;
        }

        /// <summary>
        /// Dispatches on the runtime type of the selected item. A non-empty ClassId marks a picker
        /// inside a list row and holds that row's ID. Telephones, emails and languages parse it as
        /// an int, while addresses compare it as a string. An empty ClassId marks the new-entry
        /// form, and only a text box is set. A null SelectedItem matches no branch.
        /// </summary>
        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var senderPicker = ((Picker)sender);

                if (senderPicker.SelectedItem as TelephoneTypes is TelephoneTypes telephoneType)
                {
                    if (!string.IsNullOrEmpty(senderPicker.ClassId))
                    {
                        // First() throws when no telephone has this ID. The outer catch logs it
                        // and leaves the row unchanged.
                        var selectedTelephone = this.TelephonesData.Where(x => x.TelephoneID == Convert.ToInt32(senderPicker.ClassId)).First();
                        selectedTelephone.SelectedTelephoneType = telephoneType.TelephoneTypeDescription;
                        selectedTelephone.TelephoneTypeCategory = telephoneType.TelephoneTypeID;
                    }
                    else
                    {
                        this.txtPicker.Text = telephoneType.TelephoneTypeDescription;
                    }
                }
                else if (senderPicker.SelectedItem as EmailTypes is EmailTypes emailType)
                {
                    if (!string.IsNullOrEmpty(senderPicker.ClassId))
                    {
                        var selectedEmail = this.EmailsData.Where(x => x.ID == Convert.ToInt32(senderPicker.ClassId)).First();
                        selectedEmail.SelectedEmailType = emailType.EmailTypeDescription;
                        selectedEmail.EmailType = emailType.EmailTypeID;
                    }
                    else
                    {
                        this.txtPicker.Text = emailType.EmailTypeDescription;
                    }
                }
                else if (senderPicker.SelectedItem as Languages is Languages languageType)
                {
                    if (!string.IsNullOrEmpty(senderPicker.ClassId))
                    {
                        // The language picker and the language-type picker below both edit rows of
                        // StudentAdditionalDetails.Languages, matched by the same row ID.
                        var selectedEmail = this._person.StudentAdditionalDetails.Languages.Where(x => x.ID == Convert.ToInt32(senderPicker.ClassId)).First();
                        selectedEmail.LanguageID = languageType.LanguageID;
                        selectedEmail.LanguageName = languageType.LanguageDescription;
                    }
                    else
                    {
                        this.txtLanguage.Text = languageType.LanguageDescription;
                    }
                }
                else if (senderPicker.SelectedItem as LanguageTypes is LanguageTypes languageTypes)
                {
                    if (!string.IsNullOrEmpty(senderPicker.ClassId))
                    {
                        var selectedEmail = this._person.StudentAdditionalDetails.Languages.Where(x => x.ID == Convert.ToInt32(senderPicker.ClassId)).First();
                        selectedEmail.LanguageType = languageTypes.LanguageTypeDescription;
                        selectedEmail.LanguageTypeID = languageTypes.LanguageTypeID;
                    }
                    else
                    {
                        // New-entry language types share txtPicker with telephone and email types.
                        // Only the language name goes to txtLanguage.
                        this.txtPicker.Text = languageTypes.LanguageTypeDescription;
                    }
                }
                else if (senderPicker.SelectedItem as AddressTypes is AddressTypes addressTypes)
                {
                    if (!string.IsNullOrEmpty(senderPicker.ClassId))
                    {
                        var selectedAddress = this._person.Addresses.Where(x => x.ID == senderPicker.ClassId).First();
                        selectedAddress.SelectedAddressType = addressTypes.AddressTypeDescription;
                        selectedAddress.AddressTypeID = addressTypes.AddressTypeID;
                    }
                    else
                    {
                        // A new-entry address type is copied into both the UK and non-UK type
                        // boxes, so either form shows the chosen type.
                        this.txtAddressType.Text = addressTypes.AddressTypeDescription;
                        this.txtNonUKAddressType.Text = addressTypes.AddressTypeDescription;
                    }
                }
                else if (senderPicker.SelectedItem as Address is Address address)
                {
                    // Whichever postcode picker raised the event, the formatted address is written
                    // to both the address box and the surgery address box.
                    this.txtAddress.Text = address.FormattedAddress;
                    this.txtSurgeryAddress.Text = address.FormattedAddress;
                }
            }
            catch (Exception ex)
            {
                // Failures in any branch are only logged, and any fields set before the failure
                // keep their new values.
                Console.WriteLine(ex);
            }
        }
    }
}
