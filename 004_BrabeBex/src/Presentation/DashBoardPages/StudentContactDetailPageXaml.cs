/*
 * Builds the page's visual tree from its XAML markup, then binds each named element of that tree
 * to a field of this partial class. This lets the page's other code reach controls directly
 * instead of searching for them by name. Loading and lookups share one name scope: loading
 * registers every x:Name, and each FindByName call reads from that scope. The lookups therefore
 * depend on loading having already run on the same instance. The string passed to each lookup is
 * the only link between a field and its element, so names and types here must match the markup.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Serilog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrabeBex.Presentation.DashBoardPages {
    public partial class StudentContactDetailPage : Xamarin.Forms.ContentPage {
        /// <summary>
        /// The fields assigned in this method hold their default values until it has run, so any
        /// code that reads them must run after this method.
        /// </summary>
        private void __InitComponentRuntime() {
            // Parses the markup tied to the StudentContactDetailPage type and applies it to this
            // instance. This sets the page's content and fills the name scope that the FindByName
            // calls below query, which is why it must come first.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(StudentContactDetailPage));
            // Each lookup passes the element's markup name as a string and the expected control
            // type as the generic argument. If an element is renamed in the markup but the string
            // here is left unchanged, the link breaks without any compile-time error.
            MainScrollView = this.FindByName<global::Xamarin.Forms.ScrollView> ("MainScrollView");
            stackMain = this.FindByName<global::Xamarin.Forms.StackLayout> ("stackMain");
            gridTitle = this.FindByName<global::Xamarin.Forms.Grid> ("gridTitle");
            lblTitle = this.FindByName<global::Xamarin.Forms.Label> ("lblTitle");
            selectTitle = this.FindByName<global::Xamarin.Forms.Label> ("selectTitle");
            pickerTitle = this.FindByName<global::Xamarin.Forms.Picker> ("pickerTitle");
            gridFullName = this.FindByName<global::Xamarin.Forms.Grid> ("gridFullName");
            // The name inputs are looked up as CustomEntry from CustomEntryPCL rather than the
            // stock Entry. The type argument must keep matching whatever control the markup
            // declares for that name.
            txtFullName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtFullName");
            gridAdditionalContactFirstName = this.FindByName<global::Xamarin.Forms.Grid> ("gridAdditionalContactFirstName");
            txtAdditionalContactFirstName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtAdditionalContactFirstName");
            gridAdditionalContactMiddleName = this.FindByName<global::Xamarin.Forms.Grid> ("gridAdditionalContactMiddleName");
            txtAdditionalContactMiddleName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtAdditionalContactMiddleName");
            gridAdditionalContactLastName = this.FindByName<global::Xamarin.Forms.Grid> ("gridAdditionalContactLastName");
            txtAdditionalContactLastName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtAdditionalContactLastName");
            // The order of lookups here carries no layout meaning. The name scope is flat for the
            // whole markup, so an element nested deep inside stackStudentOnly is found exactly
            // like a top-level one.
            stackStudentOnly = this.FindByName<global::Xamarin.Forms.StackLayout> ("stackStudentOnly");
            gridPrefFirstName = this.FindByName<global::Xamarin.Forms.Grid> ("gridPrefFirstName");
            lblPrefFirstName = this.FindByName<global::Xamarin.Forms.Label> ("lblPrefFirstName");
            txtPrefFirstName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtPrefFirstName");
            gridPrefLastName = this.FindByName<global::Xamarin.Forms.Grid> ("gridPrefLastName");
            lblPrefLastName = this.FindByName<global::Xamarin.Forms.Label> ("lblPrefLastName");
            txtPrefLastName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtPrefLastName");
            gridFormerLastName = this.FindByName<global::Xamarin.Forms.Grid> ("gridFormerLastName");
            lblFormerLastName = this.FindByName<global::Xamarin.Forms.Label> ("lblFormerLastName");
            txtFormerLastName = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtFormerLastName");
            gridDoB = this.FindByName<global::Xamarin.Forms.Grid> ("gridDoB");
            lblDoB = this.FindByName<global::Xamarin.Forms.Label> ("lblDoB");
            // pickerDoB is a DatePicker, not a Picker, and pickerUKArrival below is one as well.
            // Code reading these two fields works with a date rather than a selected item.
            pickerDoB = this.FindByName<global::Xamarin.Forms.DatePicker> ("pickerDoB");
            gridGender = this.FindByName<global::Xamarin.Forms.Grid> ("gridGender");
            lblGender = this.FindByName<global::Xamarin.Forms.Label> ("lblGender");
            // txtGender is looked up as a Label, not an entry, and is followed by a Picker under
            // pickerGender. The same Label-plus-Picker pairing repeats for country of birth,
            // religious, ethnicity, refugee, gypsy, nationality, service child, relationship,
            // priority and preferred contact.
            txtGender = this.FindByName<global::Xamarin.Forms.Label> ("txtGender");
            pickerGender = this.FindByName<global::Xamarin.Forms.Picker> ("pickerGender");
            gridCountryOfBirth = this.FindByName<global::Xamarin.Forms.Grid> ("gridCountryOfBirth");
            lblCountryOfBirth = this.FindByName<global::Xamarin.Forms.Label> ("lblCountryOfBirth");
            txtCountryOfBirth = this.FindByName<global::Xamarin.Forms.Label> ("txtCountryOfBirth");
            pickerCountryOfBirth = this.FindByName<global::Xamarin.Forms.Picker> ("pickerCountryOfBirth");
            gridUKArrival = this.FindByName<global::Xamarin.Forms.Grid> ("gridUKArrival");
            lblUKArrival = this.FindByName<global::Xamarin.Forms.Label> ("lblUKArrival");
            pickerUKArrival = this.FindByName<global::Xamarin.Forms.DatePicker> ("pickerUKArrival");
            gridLanguage = this.FindByName<global::Xamarin.Forms.Grid> ("gridLanguage");
            lblLanguage = this.FindByName<global::Xamarin.Forms.Label> ("lblLanguage");
            // txtLanguage is a CustomButton, unlike the Label and CustomEntry fields that share
            // its prefix. The same holds for txtPreviousSchool, txtPhoneNo, txtEmail, txtAddress
            // and txtAdditionalContacts, so code using these fields works with the button type
            // rather than an entry.
            txtLanguage = this.FindByName<global::CustomEntryPCL.CustomButton> ("txtLanguage");
            gridReligious = this.FindByName<global::Xamarin.Forms.Grid> ("gridReligious");
            lblReligious = this.FindByName<global::Xamarin.Forms.Label> ("lblReligious");
            txtReligious = this.FindByName<global::Xamarin.Forms.Label> ("txtReligious");
            pickerReligious = this.FindByName<global::Xamarin.Forms.Picker> ("pickerReligious");
            gridEthnicity = this.FindByName<global::Xamarin.Forms.Grid> ("gridEthnicity");
            lblEthnicity = this.FindByName<global::Xamarin.Forms.Label> ("lblEthnicity");
            txtEthnicity = this.FindByName<global::Xamarin.Forms.Label> ("txtEthnicity");
            pickerEthnicity = this.FindByName<global::Xamarin.Forms.Picker> ("pickerEthnicity");
            gridRefugee = this.FindByName<global::Xamarin.Forms.Grid> ("gridRefugee");
            lblRefugee = this.FindByName<global::Xamarin.Forms.Label> ("lblRefugee");
            txtRefugee = this.FindByName<global::Xamarin.Forms.Label> ("txtRefugee");
            pickerRefugee = this.FindByName<global::Xamarin.Forms.Picker> ("pickerRefugee");
            gridGypsy = this.FindByName<global::Xamarin.Forms.Grid> ("gridGypsy");
            lblGypsy = this.FindByName<global::Xamarin.Forms.Label> ("lblGypsy");
            txtGypsy = this.FindByName<global::Xamarin.Forms.Label> ("txtGypsy");
            pickerGypsy = this.FindByName<global::Xamarin.Forms.Picker> ("pickerGypsy");
            gridNationality = this.FindByName<global::Xamarin.Forms.Grid> ("gridNationality");
            lblNationality = this.FindByName<global::Xamarin.Forms.Label> ("lblNationality");
            txtNationality = this.FindByName<global::Xamarin.Forms.Label> ("txtNationality");
            pickerNationality = this.FindByName<global::Xamarin.Forms.Picker> ("pickerNationality");
            gridServiceChild = this.FindByName<global::Xamarin.Forms.Grid> ("gridServiceChild");
            lblServiceChild = this.FindByName<global::Xamarin.Forms.Label> ("lblServiceChild");
            txtServiceChild = this.FindByName<global::Xamarin.Forms.Label> ("txtServiceChild");
            pickerServiceChild = this.FindByName<global::Xamarin.Forms.Picker> ("pickerServiceChild");
            gridPreviousSchools = this.FindByName<global::Xamarin.Forms.Grid> ("gridPreviousSchools");
            lblPreviousSchool = this.FindByName<global::Xamarin.Forms.Label> ("lblPreviousSchool");
            txtPreviousSchool = this.FindByName<global::CustomEntryPCL.CustomButton> ("txtPreviousSchool");
            gridMedical = this.FindByName<global::Xamarin.Forms.Grid> ("gridMedical");
            // btnMedical is a CustomButton. Only the shown lookups tie these fields to the markup;
            // what the buttons do is not defined in this method.
            btnMedical = this.FindByName<global::CustomEntryPCL.CustomButton> ("btnMedical");
            // stackPersonalOnly is a second StackLayout container, separate from stackStudentOnly.
            // Keeping a field for each container gives code one reference per group of rows.
            stackPersonalOnly = this.FindByName<global::Xamarin.Forms.StackLayout> ("stackPersonalOnly");
            gridHonours = this.FindByName<global::Xamarin.Forms.Grid> ("gridHonours");
            lblHonours = this.FindByName<global::Xamarin.Forms.Label> ("lblHonours");
            txtHonours = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtHonours");
            gridSalutation = this.FindByName<global::Xamarin.Forms.Grid> ("gridSalutation");
            lblSalutation = this.FindByName<global::Xamarin.Forms.Label> ("lblSalutation");
            txtSalutation = this.FindByName<global::CustomEntryPCL.CustomEntry> ("txtSalutation");
            gridRelationship = this.FindByName<global::Xamarin.Forms.Grid> ("gridRelationship");
            lblRelationship = this.FindByName<global::Xamarin.Forms.Label> ("lblRelationship");
            txtRelationship = this.FindByName<global::Xamarin.Forms.Label> ("txtRelationship");
            pickerRelationship = this.FindByName<global::Xamarin.Forms.Picker> ("pickerRelationship");
            gridPriority = this.FindByName<global::Xamarin.Forms.Grid> ("gridPriority");
            lblPriority = this.FindByName<global::Xamarin.Forms.Label> ("lblPriority");
            // The field txtContactPriority does not follow the gridPriority and pickerPriority
            // naming of its neighbours. Its lookup string must still match the markup name
            // exactly, not the pattern of the surrounding names.
            txtContactPriority = this.FindByName<global::Xamarin.Forms.Label> ("txtContactPriority");
            pickerPriority = this.FindByName<global::Xamarin.Forms.Picker> ("pickerPriority");
            gridPrefContact = this.FindByName<global::Xamarin.Forms.Grid> ("gridPrefContact");
            lblPrefContact = this.FindByName<global::Xamarin.Forms.Label> ("lblPrefContact");
            txtPrefContact = this.FindByName<global::Xamarin.Forms.Label> ("txtPrefContact");
            pickerPrefContact = this.FindByName<global::Xamarin.Forms.Picker> ("pickerPrefContact");
            gridArmedForces = this.FindByName<global::Xamarin.Forms.Grid> ("gridArmedForces");
            lblArmedForces = this.FindByName<global::Xamarin.Forms.Label> ("lblArmedForces");
            // swtArmedForces is the only Switch looked up in this method. Every other input here
            // is a Picker, DatePicker, CustomEntry or CustomButton.
            swtArmedForces = this.FindByName<global::Xamarin.Forms.Switch> ("swtArmedForces");
            gridUDF = this.FindByName<global::Xamarin.Forms.Grid> ("gridUDF");
            btnUDF = this.FindByName<global::CustomEntryPCL.CustomButton> ("btnUDF");
            gridTelephone = this.FindByName<global::Xamarin.Forms.Grid> ("gridTelephone");
            lblTelephone = this.FindByName<global::Xamarin.Forms.Label> ("lblTelephone");
            txtPhoneNo = this.FindByName<global::CustomEntryPCL.CustomButton> ("txtPhoneNo");
            gridEmail = this.FindByName<global::Xamarin.Forms.Grid> ("gridEmail");
            lblEmail = this.FindByName<global::Xamarin.Forms.Label> ("lblEmail");
            txtEmail = this.FindByName<global::CustomEntryPCL.CustomButton> ("txtEmail");
            gridAddress = this.FindByName<global::Xamarin.Forms.Grid> ("gridAddress");
            lblAddress = this.FindByName<global::Xamarin.Forms.Label> ("lblAddress");
            txtAddress = this.FindByName<global::CustomEntryPCL.CustomButton> ("txtAddress");
            gridAdditionalContacts = this.FindByName<global::Xamarin.Forms.Grid> ("gridAdditionalContacts");
            // Two labels are looked up for the additional contacts row,
            // lblAdditionalContactNumberRequired and lblAdditionalContacts. Each needs its own
            // matching name in the markup.
            lblAdditionalContactNumberRequired = this.FindByName<global::Xamarin.Forms.Label> ("lblAdditionalContactNumberRequired");
            lblAdditionalContacts = this.FindByName<global::Xamarin.Forms.Label> ("lblAdditionalContacts");
            txtAdditionalContacts = this.FindByName<global::CustomEntryPCL.CustomButton> ("txtAdditionalContacts");
            // saveAccountDetailButton is a CustomButton. No handler is attached to it in this
            // method.
            saveAccountDetailButton = this.FindByName<global::CustomEntryPCL.CustomButton> ("saveAccountDetailButton");
            // navigationGrid, btnBack and headingLabel are looked up last. Because lookups use the
            // name scope rather than position, moving them in the markup does not affect these
            // lines.
            navigationGrid = this.FindByName<global::Xamarin.Forms.Grid> ("navigationGrid");
            // btnBack is the only stock Xamarin.Forms Button here; every other button-like field
            // is a CustomButton. Changing its markup type would also require changing this generic
            // argument.
            btnBack = this.FindByName<global::Xamarin.Forms.Button> ("btnBack");
            headingLabel = this.FindByName<global::Xamarin.Forms.Label> ("headingLabel");
        }
    }
}
