/*
 * Sets up one section of the data-collection pop-up at a time: telephones, emails, languages,
 * address, surgery, one of three medical multi-selects, previous schools or additional contacts.
 * The constructor stores the person, the look-ups and the caller's button in fields that the other
 * partial parts share. It gives every list view its row template and then dispatches on type to a
 * single Load method. Each Load method sets the title and column widths, hands the look-up lists
 * to every existing item so that item's row picker has choices, binds the items ordered by
 * SortOrder and reveals the add row. Telephone and email first fetch their type lists
 * asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomEntryPCL;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using BrabeBex.Models.DataCollection;
using Xamarin.Forms;

namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DataCollectionPopUpView
    {
        /// <summary>
        /// LoadMedicalList gives every medical item one of these two images, depending on whether
        /// its id is among the saved ones.
        /// </summary>
        const string SelectedImage = "Message_selected.png";
        const string DeselectedImage = "Message_Deselected.png";

        string personType;
        Person _person;
        CustomButton customBtn;
        DataCollectionConfiguration _dataCollectionConfig;
        StudentDataDetails StudentData;
        StudentMedical StudentMedicalData;
        /// <summary>
        /// Same list instance as person.Telephones, so adding or removing through this field
        /// changes the person directly.
        /// </summary>
        List<Telephones> TelephonesData;
        /// <summary>
        /// Filled by LoadTelephones; it becomes an empty list when the service returns null.
        /// </summary>
        List<TelephoneTypes> TelephoneTypesData;
        /// <summary>
        /// Same list instance as person.Emails, so edits here land on the person.
        /// </summary>
        List<Emails> EmailsData;
        List<EmailTypes> EmailTypesData;
        List<AddressTypes> AddressTypesData;
        List<Address> PostCodeAddresses;
        /// <summary>
        /// Never null once the constructor has run; its count limits the add button to fewer than
        /// five contacts.
        /// </summary>
        List<AdditionalContact> AdditionalContacts;

        /// <summary>
        /// Opens one section of the form for the person being edited. type is "Telephone", "Email",
        /// "Language", "Address", "Surgery", "Paramedic", "Conditions", "Disability", "PreviousSchool"
        /// or "AdditionalContacts"; personType is the page type ("Student" or a contact type).
        /// Edits go straight into person's lists; customBtn is the form button whose summary text is
        /// kept up to date.
        /// </summary>
        public DataCollectionPopUpView(string type, string personType, Person person, CustomButton customBtn, DataCollectionConfiguration config,
            StudentDataDetails studentData = null, StudentMedical medicalData = null, List<AdditionalContact> additionalContacts = null) : this()
        {
            this.personType = personType;
            _person = person;
            this.customBtn = customBtn;
            _dataCollectionConfig = config;
            StudentData = studentData;
            StudentMedicalData = medicalData;
            // A null argument becomes an empty list, so the Count check in the AdditionalContacts
            // case never throws.
            AdditionalContacts = additionalContacts ?? new List<AdditionalContact>();
            // These take the person's own list references rather than copies, so every row edit
            // and every add goes straight into the person.
            TelephonesData = person.Telephones;
            EmailsData = person.Emails;
            // StudentAdditionalDetails must already be non-null; StudentContactDetailPage.FillForm
            // creates it when it is missing.
            PreviousSchools = person.StudentAdditionalDetails.PreviousSchools;

            // Every template is set whatever the type; only the list view that the switch below
            // loads is made visible.
            telephoneListView.ItemTemplate = new DataTemplate(LoadTelephoneCell);
            emailListView.ItemTemplate = new DataTemplate(LoadEmailDataTemplate);
            // Each template object gets this view as root before its LoadDataTemplate is used to
            // build rows.
            languageListView.ItemTemplate = new DataTemplate(new LanguageTemplate { root = this }.LoadDataTemplate);
            paramedicListView.ItemTemplate = new DataTemplate(new ParamedicTemplate { root = this }.LoadDataTemplate);
            medicalConditionListView.ItemTemplate = new DataTemplate(new MedicalConditionTemplate { root = this }.LoadDataTemplate);
            disabilityListView.ItemTemplate = new DataTemplate(new DisabilityTemplate { root = this }.LoadDataTemplate);
            previousSchoolsListView.ItemTemplate = CreatePreviousSchoolItemTemplate();
            additionalContactsListView.ItemTemplate = LoadDataTemplate();

            // A type that matches no case loads nothing, so every section stays hidden and the
            // title keeps its designer value.
            switch (type)
            {
                case "Telephone": LoadTelephones(); break;
                case "Email": LoadEmails(); break;
                case "Language": LoadLanguages(); break;
                case "Address": LoadAddress(); break;
                case "Surgery": LoadSurgery(); break;
                case "Paramedic":
                case "Conditions":
                case "Disability": LoadMedicalList(type); break;
                case "PreviousSchool": LoadPreviousSchools(); break;
                case "AdditionalContacts":
                    LoadAdditionalContacts();
                    // With four contacts the add button stays enabled; with five, Count < 5 is
                    // false and it is disabled.
                    BtnAddAdditionalContact.IsEnabled = AdditionalContacts.Count < 5;
                    break;
            }
        }

        /// <summary>
        /// Shows the add row with its first-column view, its type picker and the tap parameter that
        /// Tapped_Gesture adds with.
        /// </summary>
        private void ShowAddRow(View firstColumn, Picker typePicker, string parameter)
        {
            firstColumn.IsVisible = true;
            typePicker.IsVisible = true;
            // Tapped_Gesture reads this parameter to decide which list the add row appends to, so
            // it must match the section being shown.
            tapAdd.CommandParameter = parameter;
            gridAdd.IsVisible = true;
        }

        /// <summary>
        /// Because this method is async void, the constructor returns at the first await, and the
        /// rows are bound only once the telephone types arrive.
        /// </summary>
        private async void LoadTelephones()
        {
            lblTitle.Text = "Telephone Numbers";
            SetColumnWidth(5.5, 3.75, 0.75);
            // A null result becomes an empty list, so the loop and the pickers below still run
            // with no type choices.
            TelephoneTypesData = await new DataCollectionDataAccess().GetTelephoneTypes() ?? new List<TelephoneTypes>();
            foreach (var telephone in TelephonesData)
            {
                telephone.TelephoneTypes = TelephoneTypesData;
                telephone.TelephoneEditable = true;
                // Maps the stored category id to its description: category 2 with a type {ID 2,
                // "Home"} shows "Home". When no type matches, the row keeps its existing
                // SelectedTelephoneType.
                telephone.SelectedTelephoneType = TelephoneTypesData.FirstOrDefault(x => x.TelephoneTypeID == telephone.TelephoneTypeCategory)?.TelephoneTypeDescription ?? telephone.SelectedTelephoneType;
            }
            // Rows are displayed in SortOrder; the person's list itself is not reordered.
            telephoneListView.ItemsSource = TelephonesData.OrderBy(x => x.SortOrder);
            // Height is 70 per row plus 10: three numbers give 220 and an empty list gives 10.
            telephoneListView.HeightRequest = (70 * TelephonesData.Count) + 10;
            telephoneListView.IsVisible = true;
            pickerTelephone.ItemsSource = TelephoneTypesData;
            // The single txtNumber entry serves both telephone and email, so each section sets its
            // own keyboard.
            txtNumber.Keyboard = Keyboard.Telephone;
            ShowAddRow(txtNumber, pickerTelephone, "Telephone");
        }

        private async void LoadEmails()
        {
            lblTitle.Text = "Email Addresses";
            SetColumnWidth(6.15, 3, 0.75);
            EmailTypesData = await new DataCollectionDataAccess().GetEmailTypes() ?? new List<EmailTypes>();
            foreach (var email in EmailsData)
            {
                email.EmailTypes = EmailTypesData;
                email.EmailEditable = true;
                // Same mapping as for telephones: the EmailType id picks the description, and the
                // existing text is kept when no type matches.
                email.SelectedEmailType = EmailTypesData.FirstOrDefault(x => x.EmailTypeID == email.EmailType)?.EmailTypeDescription ?? email.SelectedEmailType;
            }
            emailListView.ItemsSource = EmailsData.OrderBy(x => x.SortOrder);
            emailListView.HeightRequest = (70 * EmailsData.Count) + 10;
            emailListView.IsVisible = true;
            pickerEmail.ItemsSource = EmailTypesData;
            txtNumber.Keyboard = Keyboard.Email;
            ShowAddRow(txtNumber, pickerEmail, "Email");
        }

        private void LoadLanguages()
        {
            lblTitle.Text = "Languages";
            SetColumnWidth(5.5, 3.75, 0.75);
            var languages = _person.StudentAdditionalDetails.Languages;
            foreach (var language in languages)
            {
                // StudentData is optional; when it is null, the rows' language and type lists stay
                // null as well.
                language.LanguageList = StudentData?.Languages;
                language.LanguageTypes = StudentData?.LanguageTypes;
                language.LanguageEditable = true;
            }
            languageListView.ItemsSource = languages.OrderBy(x => x.SortOrder);
            languageListView.HeightRequest = (70 * languages.Count) + 10;
            languageListView.IsVisible = true;
            pickerLanguages.ItemsSource = StudentData?.Languages;
            pickerLanguageTypes.ItemsSource = StudentData?.LanguageTypes;
            // The language add row uses stackLanguage as its first column, and its second picker,
            // pickerLanguages, is shown separately below.
            ShowAddRow(stackLanguage, pickerLanguageTypes, "Language");
            pickerLanguages.IsVisible = true;
        }

        /// <summary>
        /// Shows one of the medical multi-select lists with the person's saved choices (the
        /// comma-joined ids in the matching Val) ticked.
        /// </summary>
        private void LoadMedicalList(string type)
        {
            var details = _person.StudentAdditionalDetails;
            if (type == "Paramedic")
            {
                lblTitle.Text = "Paramedical Support";
                var ids = SelectedIds(details.ParamedicalSupportTypeVal);
                // Every item is reset, so ticks from an earlier opening do not linger. For
                // example, a Val of "3,7" ticks IDs 3 and 7 and unticks the rest.
                StudentMedicalData.ParamedicalSupportTypes.ForEach(x => x.Image = ids.Contains(x.ParamedicalSupportTypeID) ? SelectedImage : DeselectedImage);
                paramedicListView.ItemsSource = StudentMedicalData.ParamedicalSupportTypes;
                paramedicListView.IsVisible = true;
            }
            else if (type == "Conditions")
            {
                lblTitle.Text = "Medical Conditions";
                var ids = SelectedIds(details.MedicalConditionVal);
                StudentMedicalData.MedicalConditions.ForEach(x => x.Image = ids.Contains(x.MedicalConditionID) ? SelectedImage : DeselectedImage);
                medicalConditionListView.ItemsSource = StudentMedicalData.MedicalConditions;
                medicalConditionListView.IsVisible = true;
            }
            else
            {
                lblTitle.Text = "Disabilities";
                var ids = SelectedIds(details.DisabilityVal);
                StudentMedicalData.Disabilities.ForEach(x => x.Image = ids.Contains(x.DisabilityID) ? SelectedImage : DeselectedImage);
                disabilityListView.ItemsSource = StudentMedicalData.Disabilities;
                disabilityListView.IsVisible = true;
            }
            // The shared add button's parameter tells its handler which of the three medical lists
            // it is saving.
            btnMultiSelectAdd.CommandParameter = type;
            btnMultiSelectAdd.IsVisible = true;
        }

        private static List<int> SelectedIds(string value)
        {
            // Null becomes an empty string, and parts that do not parse as numbers are dropped.
            // For example, "4,x,,9" gives [4, 9] and null gives an empty list.
            return (value ?? "").Split(',').Select(x => int.TryParse(x, out int id) ? id : (int?)null).Where(x => x.HasValue).Select(x => x.Value).ToList();
        }
    }
}
