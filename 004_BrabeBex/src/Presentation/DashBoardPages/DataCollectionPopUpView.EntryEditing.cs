/*
 * Event handlers for a popup that edits a person's lists of telephone numbers, email addresses,
 * languages, addresses, surgery details, additional contacts and previous schools. One tap handler
 * serves every list: a bound model object as the tap parameter means delete that item, and a
 * string tag means validate the entry controls and add a new item. After each change the handler
 * re-sorts the list view by SortOrder, resizes it where needed, and rewrites the shared customBtn
 * label with a count. The additional-contact and previous-school handlers change the
 * AdditionalContacts and PreviousSchools collections and report each change to subscribers through
 * MessagingCenter.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrabeBex.Presentation.DashBoardPages
{
    using Serilog;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using Models.DataCollection;
    using BrabeBex.Models;
    using Xamarin.Forms.Xaml;

    public partial class DataCollectionPopUpView
    {
        #region Methods

        private async void Tapped_Gesture(Object sender, EventArgs e)
        {
            // The try/finally pairs the progress indicator shown below with the Hide call at the
            // end, so even the early returns after failed validation dismiss it.
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");

                // When the parameter is not a string this is null, so none of the string-tag
                // branches can match. The cast of e throws if the event is not a TappedEventArgs,
                // and the catch block below absorbs that.
                string tappedImgID = ((TappedEventArgs) e).Parameter as string;
                var tappedObj = ((TappedEventArgs) e).Parameter;

                // Type tests come before tag tests in the chain: a model-object parameter always
                // means delete, and a string tag always means add.
                if (tappedObj is Telephones telephone)
                {
                    var isDelete = await Application.Current.MainPage.DisplayAlert("",
                        "Are you sure you want to delete this telephone number?", "Yes", "No");
                    if (isDelete)
                    {
                        // The tapped parameter is the bound list item itself, so removing it takes
                        // the displayed row out of the backing collection.
                        TelephonesData.Remove(telephone);

                        // Assigning a new ordered sequence makes the list view rebind to the
                        // changed collection in SortOrder order.
                        telephoneListView.ItemsSource =
                            TelephonesData.OrderBy(x => (x.SortOrder));

                        // Each row is given 70 units plus a fixed 10, so three numbers give 70 * 3
                        // + 10 = 220.
                        telephoneListView.HeightRequest =
                            (70 * TelephonesData.Count()) + 10;
                        // Pluralises the label: 1 gives "1 Telephone Number", 2 gives "2 Telephone
                        // Numbers", and 0 gives the "none saved" text.
                        customBtn.Text = TelephonesData.Count() > 0
                            ? TelephonesData.Count() + " Telephone Number" + (TelephonesData.Count() == 1 ? "" : "s")
                            : "No Telephone Numbers saved";
                    }
                }
                else if (tappedImgID == "Telephone")
                {
                    // Both the number text and a telephone type are required; if either is missing
                    // the else branch shows a generic prompt.
                    if (!string.IsNullOrEmpty(txtNumber.Text) && pickerTelephone.SelectedItem != null)
                    {
                        // The lookahead requires at least one digit, and the rest of the text may
                        // hold only digits, spaces, plus signs, hyphens and parentheses. "+44 (0)
                        // 1234-567" passes, while "()" and "abc" fail.
                        string pattern = @"^(?=.*[0-9])[- +()0-9]+$";
                        Match checkTelephone = Regex.Match(txtNumber.Text, pattern, RegexOptions.IgnoreCase);
                        if (!checkTelephone.Success)
                        {
                            await Application.Current.MainPage.DisplayAlert("", "Please ensure phone number is valid",
                                Constant.OK_Message);
                            return;
                        }
                        TelephoneTypes telephoneTypes = (TelephoneTypes) pickerTelephone.SelectedItem;
                        // The new entry is appended with SortOrder one past the current count, so
                        // with two numbers stored it gets 3. It also carries the full type list so
                        // its row can offer editing.
                        Telephones data = new Telephones()
                        {
                            Number = txtNumber.Text,
                            TelephoneTypeCategory = telephoneTypes.TelephoneTypeID,
                            PersonID = Convert.ToInt32(Helpers.Settings.userID),
                            SortOrder = TelephonesData.Count() + 1,
                            TelephoneTypes = TelephoneTypesData,
                            SelectedTelephoneType = telephoneTypes.TelephoneTypeDescription,
                            TelephoneEditable = true
                        };
                        TelephonesData.Add(data);

                        telephoneListView.ItemsSource =
                            TelephonesData.OrderBy(x => (x.SortOrder));

                        telephoneListView.HeightRequest =
                            (70 * TelephonesData.Count()) + 10;
                        customBtn.Text = TelephonesData.Count() > 0
                            ? TelephonesData.Count() + " Telephone Number" + (TelephonesData.Count() == 1 ? "" : "s")
                            : "No Telephone Numbers saved";
                        // Clears the input and resets the type picker to its first item, ready for
                        // the next number.
                        txtNumber.Text = "";
                        pickerTelephone.SelectedIndex = 0;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please ensure all data has been entered",
                            Constant.OK_Message);
                    }
                }
                else if (tappedObj is BrabeBex.Models.Emails email)
                {
                    // Email deletion mirrors telephone deletion: the user confirms, then the item
                    // is removed, and the list and label are refreshed with "es" as the plural
                    // ending.
                    var isDelete = await Application.Current.MainPage.DisplayAlert("",
                        "Are you sure you want to delete this email address?", "Yes", "No");

                    if (isDelete)
                    {
                        EmailsData.Remove(email);

                        emailListView.ItemsSource =
                            EmailsData.OrderBy(x => (x.SortOrder));

                        emailListView.HeightRequest =
                            (70 * EmailsData.Count()) + 10;
                        customBtn.Text = EmailsData.Count() > 0
                            ? EmailsData.Count() + " Email Address" + (EmailsData.Count() == 1 ? "" : "es")
                            : "No Email Addresses saved";
                    }
                }
                else if (tappedImgID == "Email")
                {
                    // The same txtNumber entry supplies the email text; only the picker checked
                    // and the pattern applied differ from the telephone branch.
                    if (!string.IsNullOrEmpty(txtNumber.Text) && pickerEmail.SelectedItem != null)
                    {
                        // Accepts an unquoted local part of dot-separated runs without spaces or
                        // special characters, or a quoted string, then "@", then either a
                        // bracketed four-part numeric literal or dotted labels ending in a
                        // top-level part of at least two letters.
                        string pattern =
                            "^(([^<>()\\[\\]\\\\.,;:\\s@\"]+(\\.[^<>()\\[\\]\\\\.,;:\\s@\"]+)*)|(\".+\"))@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}])|(([a-zA-Z\\-0-9]+\\.)+[a-zA-Z]{2,}))$";
                        Match checkEmail = Regex.Match(txtNumber.Text, pattern, RegexOptions.IgnoreCase);
                        if (!checkEmail.Success)
                        {
                            await Application.Current.MainPage.DisplayAlert("", "Please ensure e-mail is valid",
                                Constant.OK_Message);
                            return;
                        }

                        var emailType = (BrabeBex.Models.EmailTypes) pickerEmail.SelectedItem;
                        // Built the same way as a telephone entry: appended with SortOrder of
                        // count plus one and the full email type list attached for inline editing.
                        Emails data = new Emails()
                        {
                            Address = txtNumber.Text,
                            EmailType = emailType.EmailTypeID,
                            PersonID = Convert.ToInt32(Helpers.Settings.userID),
                            SortOrder = EmailsData.Count() + 1,
                            EmailTypes = EmailTypesData,
                            SelectedEmailType = emailType.EmailTypeDescription,
                            EmailEditable = true
                        };
                        EmailsData.Add(data);
                        emailListView.ItemsSource =
                            EmailsData.OrderBy(x => (x.SortOrder));

                        emailListView.HeightRequest =
                            (70 * EmailsData.Count()) + 10;
                        customBtn.Text = EmailsData.Count() > 0
                            ? EmailsData.Count() + " Email Address" + (EmailsData.Count() == 1 ? "" : "es")
                            : "No Email Addresses saved";
                        // Clears the shared entry and resets the email type picker to its first
                        // item.
                        txtNumber.Text = "";
                        pickerEmail.SelectedIndex = 0;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please ensure all data has been entered",
                            Constant.OK_Message);
                    }
                }
                else if (tappedObj is BrabeBex.Models.Languages language)
                {
                    var isDelete = await Application.Current.MainPage.DisplayAlert("",
                        "Are you sure you want to delete this Language?", "Yes", "No");
                    if (isDelete)
                    {
                        // Languages live on the person's StudentAdditionalDetails rather than a
                        // page-level collection, so removing from there changes the person record
                        // directly.
                        _person.StudentAdditionalDetails.Languages.Remove(language);

                        languageListView.ItemsSource =
                            _person.StudentAdditionalDetails.Languages.OrderBy(x => (x.SortOrder));

                        var count = _person.StudentAdditionalDetails.Languages.Count();
                        languageListView.HeightRequest = (70 * count) + 10;
                        customBtn.Text = count > 0 ? count + " Language" + ((count == 1) ? "" : "s") : "No Languages saved";
                    }
                }
                else if (tappedImgID == "Language")
                {
                    // Both the language and its type must be picked; there is no text to validate
                    // in this branch.
                    if (pickerLanguages.SelectedItem != null && pickerLanguageTypes.SelectedItem != null)
                    {
                        var selectedLanguage = (BrabeBex.Models.Languages) pickerLanguages.SelectedItem;
                        var languageType = (BrabeBex.Models.LanguageTypes) pickerLanguageTypes.SelectedItem;
                        // The new row copies the id and description of the picked language and
                        // type, and attaches the full language and type lists from StudentData for
                        // its editable row.
                        BrabeBex.Models.Languages data = new BrabeBex.Models.Languages()
                        {
                            LanguageID = selectedLanguage.LanguageID,
                            LanguageName = selectedLanguage.LanguageDescription,
                            SortOrder = _person.StudentAdditionalDetails.Languages.Count() + 1,
                            LanguageTypeID = languageType.LanguageTypeID,
                            LanguageType = languageType.LanguageTypeDescription,
                            LanguageList = StudentData.Languages,
                            LanguageTypes = StudentData.LanguageTypes,
                            LanguageEditable = true
                        };
                        _person.StudentAdditionalDetails.Languages.Add(data);

                        languageListView.ItemsSource =
                            _person.StudentAdditionalDetails.Languages.OrderBy(x => (x.SortOrder));

                        var count = _person.StudentAdditionalDetails.Languages.Count();

                        languageListView.HeightRequest = (70 * count) + 10;
                        customBtn.Text = count > 0 ? count + " Language" + ((count == 1) ? "" : "s") : "No Languages saved";

                        // Both pickers go back to their first item after each add.
                        pickerLanguages.SelectedIndex = 0;
                        pickerLanguageTypes.SelectedIndex = 0;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please ensure all data has been entered",
                            Constant.OK_Message);
                    }
                }
                else if (tappedObj is BrabeBex.Models.Address address)
                {
                    var isDelete = await Application.Current.MainPage.DisplayAlert("",
                        "Are you sure you want to delete this Address?", "Yes", "No");
                    if (isDelete)
                    {
                        // Address deletion only re-sorts and relabels; unlike the other lists it
                        // does not recompute addressListView height here.
                        _person.Addresses.Remove(address);

                        addressListView.ItemsSource =
                            _person.Addresses.OrderBy(x => (x.SortOrder));

                        var count = _person.Addresses.Count();

                        customBtn.Text = count > 0 ? count + " Address" + ((count == 1) ? "" : "es") : "No Addresses saved";
                    }
                }
                else if (tappedImgID == "AddressNonUK")
                {
                    // The address type is checked first, so the user is prompted for it before the
                    // address lines are checked.
                    var addressType = (BrabeBex.Models.AddressTypes) pickerNonUKAddressType.SelectedItem;
                    // A null item, a "Select" description or an id of 0 all count as no selection.
                    if (addressType == null || addressType.AddressTypeDescription == "Select" ||
                        addressType.AddressTypeID == 0)
                    {
                        await App.Current.MainPage.DisplayAlert("", "Please select an address type", Constant.OK_Message);
                        return;
                    }

                    if (string.IsNullOrEmpty(EntryAddressLine1.Text))
                    {
                        await App.Current.MainPage.DisplayAlert("", "Please enter at least first address line", Constant.OK_Message);
                        return;
                    }

                    // The chosen country supplies the NationalityID stored on the new address.
                    var selectedCountry = (BrabeBex.Models.DataCollection.Country)PickerNonUKSelectCountry.SelectedItem;

                    var fullAddress = EntryAddressLine1.Text;

                    if (!string.IsNullOrEmpty(EntryAddressLine2.Text))
                    {
                        fullAddress += $", {EntryAddressLine2.Text}";
                    }

                    if (!string.IsNullOrEmpty(EntryAddressLine3.Text))
                    {
                        fullAddress += $", {EntryAddressLine3.Text}";
                    }

                    if (!string.IsNullOrEmpty(EntryNonUKPostCode.Text))
                    {
                        fullAddress += $", {EntryNonUKPostCode.Text}";
                    }

                    Address data = new BrabeBex.Models.Address()
                    {
                        NationalityID = selectedCountry.NationalityID,
                        FlatNameNumber = EntryAddressLine1.Text,
                        BuildingNameNumber = EntryAddressLine2.Text,
                        Street = EntryAddressLine3.Text,
                        Locality = EntryAddressLine4.Text,
                        Town = EntryAddressLine5.Text,
                        PostCode = EntryNonUKPostCode.Text,
                        FormattedAddress = fullAddress,
                        AddressTypeID = addressType.AddressTypeID,
                        SelectedAddressType = addressType.AddressTypeDescription,
                        AddressTypes = AddressTypesData,
                        SortOrder = _person.Addresses.Count() + 1,
                        AddressEditable = true
                    };
                    _person.Addresses.Add(data);

                    addressListView.ItemsSource =
                        _person.Addresses.OrderBy(x => (x.SortOrder));

                    var count = _person.Addresses.Count();

                    customBtn.Text = count > 0 ? count + " Address" + ((count == 1) ? "" : "es") : "No Addresses saved";
                    // Clears every non-UK entry and resets the country and type pickers to their
                    // first items, so the form is empty for the next address.
                    EntryNonUKPostCode.Text = "";
                    EntryAddressLine1.Text = "";
                    EntryAddressLine2.Text = "";
                    EntryAddressLine3.Text = "";
                    EntryAddressLine4.Text = "";
                    EntryAddressLine5.Text = "";
                    PickerNonUKSelectCountry.SelectedIndex = 0;
                    pickerNonUKAddressType.SelectedIndex = 0;

                }
                else if (tappedImgID == "Address")
                {
                    // This branch adds an address already picked from the lookup list, so its
                    // fields come from that object rather than from typed lines.
                    if (pickerAddress.SelectedItem != null && pickerAddressType.SelectedItem != null)
                    {

                        var selectedAddress = (BrabeBex.Models.Address)pickerAddress.SelectedItem;
                        var addressType = (BrabeBex.Models.AddressTypes)pickerAddressType.SelectedItem;

                        // Applies the same "no real type" test as the non-UK branch, but shows the
                        // generic missing-data message.
                        if (addressType == null || addressType.AddressTypeDescription == "Select" ||
                            addressType.AddressTypeID == 0)
                        {
                            await App.Current.MainPage.DisplayAlert("", "Please ensure all data has been entered", Constant.OK_Message);
                            return;
                        }
                        var selectedCountry = (BrabeBex.Models.DataCollection.Country)PickerSelectCountry.SelectedItem;
                        // Copies the structured fields, the formatted text and UPRN from the
                        // looked-up address. A new object is created so that the type, sort order
                        // and editable flag belong to the person's copy.
                        BrabeBex.Models.Address data = new BrabeBex.Models.Address()
                        {
                            FlatNameNumber = selectedAddress.FlatNameNumber,
                            BuildingNameNumber = selectedAddress.BuildingNameNumber,
                            Street = selectedAddress.Street,
                            Locality = selectedAddress.Locality,
                            Town = selectedAddress.Town,
                            PostCode = selectedAddress.PostCode,
                            NationalityID = selectedCountry.NationalityID,
                            FormattedAddress = selectedAddress.FormattedAddress,
                            AddressTypeID = addressType.AddressTypeID,
                            SelectedAddressType = addressType.AddressTypeDescription,
                            AddressTypes = AddressTypesData,
                            SortOrder = _person.Addresses.Count() + 1,
                            AddressEditable = true,
                            UPRN = selectedAddress.UPRN
                        };
                        _person.Addresses.Add(data);

                        addressListView.ItemsSource =
                            _person.Addresses.OrderBy(x => (x.SortOrder));

                        var count = _person.Addresses.Count();

                        customBtn.Text = count > 0 ? count + " Address" + ((count == 1) ? "" : "es") : "No Addresses saved";

                        pickerAddress.SelectedIndex = 0;
                        pickerAddressType.SelectedIndex = 0;
                        // Clears the postcode and hides the address picker and its container, so
                        // the next UK address needs a fresh lookup.
                        txtPostCode.Text = "";
                        pickerAddress.IsVisible = false;
                        stackAddress.IsVisible = false;

                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please ensure all data has been entered",
                            Constant.OK_Message);
                    }
                }
                else if (tappedImgID == "Surgery")
                {
                    // Only the surgery description is required; a missing phone or address is
                    // stored as given, and the cast yields null when no address is picked.
                    if (!string.IsNullOrEmpty(txtSurgeryDescription.Text))
                    {
                        var selectedAddress = (BrabeBex.Models.Address) pickerSurgeryAddress.SelectedItem;

                        NewSurgeryDetails data = new BrabeBex.Models.NewSurgeryDetails()
                        {
                            Address = selectedAddress,
                            Description = txtSurgeryDescription.Text,
                            Telephone = txtSurgeryPhone.Text
                        };
                        // Replaces any earlier surgery details rather than adding to a list, so
                        // only one surgery is kept.
                        _person.StudentAdditionalDetails.NewSurgeryDetails = data;
                        // Shows the surgery description on the button, then closes the popup
                        // because this edit is complete.
                        customBtn.Text = txtSurgeryDescription.Text;
                        customBtn.IsVisible = true;
                        await PopupNavigation.PopAsync();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please ensure all data has been entered",
                            Constant.OK_Message);
                    }
                }
            }
            catch (Exception exception)
            {
                // Exceptions are written to the console and not rethrown, so the user sees no
                // error and the popup stays open.
                Console.WriteLine(exception);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        /// <summary>
        /// Sets the three columns as star sizes, so the values are proportions rather than units:
        /// (1, 2, 1) gives the middle column half the width and each outer column a quarter.
        /// </summary>
        private void SetColumnWidth(Double width1, Double width2, Double width3)
        {
            col1.Width = new GridLength(width1, GridUnitType.Star);
            col2.Width = new GridLength(width2, GridUnitType.Star);
            col3.Width = new GridLength(width3, GridUnitType.Star);
        }

        /// <summary>
        /// Sends the message asking subscribers to show the entry form, and only then closes this
        /// popup.
        /// </summary>
        private async void BtnAddAdditionalContactClicked(Object sender, EventArgs e)
        {
            MessagingCenter.Send(this, "DisplayAdditionalContactEntryForm");
            await PopupNavigation.PopAsync();
        }

        /// <summary>
        /// Removes the contact bound to the pressed button, refreshes the list, and tells
        /// subscribers the contacts have changed.
        /// </summary>
        private void BtnDeleteAdditionalContact_OnClicked(Object sender, EventArgs e)
        {
            var senderButton = sender as Button;
            var additionalContact = senderButton.CommandParameter as AdditionalContact;
            AdditionalContacts.Remove(additionalContact);
            // ItemsSource is set to null first because assigning the same collection reference
            // again would not make the list view rebind.
            additionalContactsListView.ItemsSource = null;
            additionalContactsListView.ItemsSource = AdditionalContacts;
            // Uses the same 70-per-row plus 10 sizing as the other lists, so four contacts give
            // 290.
            additionalContactsListView.HeightRequest = 70 * AdditionalContacts.Count() + 10;
            additionalContactsListView.IsVisible = true;
            // Caps the list at five contacts: the add button is disabled at five and re-enabled
            // once a delete brings the count to four.
            BtnAddAdditionalContact.IsEnabled = AdditionalContacts.Count < 5;
            MessagingCenter.Send(this, "AdditionalContactUpdated");
        }

        /// <summary>
        /// Triggered when the additional contact list view is selected
        /// </summary>
        /// <param name="sender">The List View</param>
        /// <param name="e">Event arguments</param>
        private async void AdditionalContactsListView_OnItemSelected(Object sender, SelectedItemChangedEventArgs e)
        {
            var selectedAdditionalContact = e.SelectedItem as AdditionalContact;

            // A null item or one that is not an AdditionalContact, for example when the selection
            // is cleared, is ignored.
            if (selectedAdditionalContact == null)
            {
                return;
            }

            // Only contacts flagged IsCancellable are passed on. The message carries the chosen
            // contact to subscribers before the popup closes; other contacts trigger a refusal
            // alert.
            if (selectedAdditionalContact.IsCancellable)
            {
                MessagingCenter.Send(this, "AdditionalContactSelected", selectedAdditionalContact);
                await PopupNavigation.PopAsync();
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("", "You are not permitted to see this contact", Constant.OK_Message);
            }
        }

        /// <summary>
        /// Triggered when the Add Previous School button is selected
        /// </summary>
        /// <param name="sender">The button</param>
        /// <param name="e">Event arguments</param>
        private async void BtnAddPreviousSchool_OnClicked(Object sender, EventArgs e)
        {
            // The "as" cast gives null if nothing or a non-school item is picked, and that case
            // returns silently with no alert.
            var previousSchool = PickerSchool.SelectedItem as SchoolLookupModel;

            if(previousSchool == null)
            {
                return;
            }

            // A SchoolID of -1 is treated as no real school picked, so the user is prompted to
            // choose one.
            if (previousSchool.SchoolID == -1)
            {
                await Application.Current.MainPage.DisplayAlert("",
                    "Please select a school",
                    Constant.OK_Message);

                return;
            }

            // Both dates must be set through NullableDate before the Date values below are
            // compared.
            if (PSEntryDatePicker.NullableDate == null)
            {
                await Application.Current.MainPage.DisplayAlert("",
                    "Please enter entry date",
                    Constant.OK_Message);

                return;
            }

            if (PreviousSchoolLeavingDatePicker.NullableDate == null)
            {
                await Application.Current.MainPage.DisplayAlert("",
                    "Please enter the date of leaving",
                    Constant.OK_Message);

                return;
            }

            // The entry date may be today but not later; the leaving date is not checked against
            // today.
            if(PSEntryDatePicker.Date > DateTime.Today)
            {
                await Application.Current.MainPage.DisplayAlert("",
                "Entry date can not be a future date",
                Constant.OK_Message);

                return;
            }

            // Equal entry and leaving dates pass, since only a strictly later entry date is
            // rejected.
            if (PSEntryDatePicker.Date > PreviousSchoolLeavingDatePicker.Date)
            {
                await Application.Current.MainPage.DisplayAlert("",
                "Entry date should be before leaving date",
                Constant.OK_Message);

                return;
            }

            // Formats with two-digit day and month and a four-digit year; the "/" in the format is
            // replaced by the current culture's date separator.
            var entryDate = PSEntryDatePicker.Date.ToString("dd/MM/yyyy");

            var leavingDate = PreviousSchoolLeavingDatePicker.NullableDate == null
                ? ""
                : PreviousSchoolLeavingDatePicker.NullableDate.Value.ToString("dd/MM/yyyy");

            // New rows are marked IsCancellable so that their delete buttons act on them.
            var ps = new PreviousSchoolModel()
            {
                DateOfEntry = entryDate,
                DateOfLeaving = leavingDate,
                SchoolID = previousSchool.SchoolID,
                SchoolName = previousSchool.SchoolName,
                IsCancellable = true
            };

            PreviousSchools.Add(ps);

            AdjustPreviousSchoolsListViewHeight();

            // Uses the same notification name as the contact handlers, so subscribers refresh on
            // previous-school changes too.
            MessagingCenter.Send(this, "AdditionalContactUpdated");

            // Resets the school picker to its first item and clears both dates so the form starts
            // empty.
            this.PickerSchool.SelectedIndex = 0;

            PSEntryDatePicker.NullableDate = null;
            PreviousSchoolLeavingDatePicker.NullableDate = null;
        }

        /// <summary>
        /// Triggered when the Delete Previous School button is selected
        /// </summary>
        /// <param name="sender">The button</param>
        /// <param name="e">Event arguments</param>
        private void BtnDeletePreviousSchool_OnClicked(Object sender, EventArgs e)
        {
            Button btnSender = (Button)sender;

            PreviousSchoolModel _selectedItem = (PreviousSchoolModel)btnSender.CommandParameter;

            // Finds the entry by SchoolID rather than by reference, so if the same school appears
            // twice the first match is removed, not necessarily the row that was pressed.
            var psToDelete = PreviousSchools.FirstOrDefault(s => s.SchoolID == _selectedItem.SchoolID);

            if (psToDelete != null)
            {
                PreviousSchools.Remove(psToDelete);
                AdjustPreviousSchoolsListViewHeight();
            }

            // Subscribers are notified even when no matching entry was found and nothing was
            // removed.
            MessagingCenter.Send(this, "AdditionalContactUpdated");

        }
        #endregion
    }
}
