using System;
using System.Collections.Generic;
using System.Linq;
using CustomEntryPCL;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using BrabeBex.Models.DataCollection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    /// <summary>
    /// The pupil's medical details on the data-collection form. Every change goes straight into the
    /// pupil's StudentAdditionalDetails, which the form saves.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentMedicalDetails : ContentPage
    {
        readonly Person _person;
        readonly StudentAdditionalDetails _details;
        readonly DataCollectionConfiguration _config;
        StudentMedical _medical;
        StudentSEN _sen;
        bool _filling;

        public StudentMedicalDetails(Person person, DataCollectionConfiguration config)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _person = person;
            _details = person.StudentAdditionalDetails;
            _config = config;

            txtNHS.Text = _details.NHSNumber;
            swtEmergency.IsToggled = new[] { "yes", "true", "1" }.Contains((_details.EmergencyConsentGivenToSchool ?? "").ToLower());
            swtEmergency.Toggled += (sender, e) => _details.EmergencyConsentGivenToSchool = e.Value ? "Yes" : "No";
            var count = SelectedCount(_details.ParamedicalSupportTypeVal);
            txtParamedic.Text = count > 0 ? count + " Paramedical Support selected" : "No Paramedical Support Selected";
            count = SelectedCount(_details.MedicalConditionVal);
            txtMedicalConditions.Text = count > 0 ? count + " Medical Condition" + (count == 1 ? " selected" : "s selected") : "No Medical Conditions Selected";
            count = SelectedCount(_details.DisabilityVal);
            txtDisabilities.Text = count > 0 ? count + " Disabilit" + (count == 1 ? "y" : "ies") + " selected" : "No Disabilities Selected";
            txtNewSurgery.Text = _details.NewSurgeryDetails?.Description ?? "Add New Surgery";
            txtNewSurgery.IsVisible = true;
            foreach (var (label, required) in new[] { (lblNHS, config.MCASMedicalDetailsNHSNumberRequired), (lblBloodGroup, config.MCASMedicalDetailsBloodGroupRequired),
                (lblEmergency, config.MCASMedicalDetailsEmerConsentRequired), (lblParamedic, config.MCASMedicalDetailsParamedSupportRequired),
                (lblMedicalConditions, config.MCASMedicalDetailsMedicalConditionsRequired), (lblDisabilities, config.MCASMedicalDetailsDisabilitiesRequired),
                (lblSurgery, config.MCASMedicalDetailsLinkedSurgForcesRequired) })
            {
                label.Text += required ? " *" : "";
            }
            LoadLookups();
        }

        private static int SelectedCount(string ids)
        {
            return (ids ?? "").Split(',').Count(x => !string.IsNullOrWhiteSpace(x));
        }

        private async void LoadLookups()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                var dataAccess = new DataCollectionDataAccess();
                _medical = await dataAccess.GetStudentMedicalDetails();
                if (_medical != null)
                {
                    _filling = true;
                    _medical.ParamedicalSupportTypes = _medical.ParamedicalSupportTypes ?? new List<ParamedicalSupportTypes>();
                    _medical.MedicalConditions = _medical.MedicalConditions ?? new List<MedicalConditions>();
                    _medical.Disabilities = _medical.Disabilities ?? new List<Disabilities>();
                    var bloodGroups = new List<BloodGroup> { new BloodGroup { BloodGroupDescription = "Select" } };
                    bloodGroups.AddRange(_medical.BloodGroup ?? new List<BloodGroup>());
                    pickerBloodGroup.ItemsSource = bloodGroups;
                    pickerBloodGroup.SelectedIndex = Math.Max(0, bloodGroups.FindIndex(1, x => x.BloodGroupID.ToString() == _details.BloodGroupVal || x.BloodGroupDescription == _details.BloodGroupText));
                    txtBloodGroup.Text = string.IsNullOrEmpty(_details.BloodGroupText) ? "Select" : _details.BloodGroupText;
                    gridBloodGroup.IsVisible = true;
                    var surgeries = new List<Surgeries> { new Surgeries { SurgeryDescription = "Select" } };
                    surgeries.AddRange(_medical.Surgeries ?? new List<Surgeries>());
                    pickerSurgery.ItemsSource = surgeries;
                    pickerSurgery.SelectedIndex = Math.Max(0, surgeries.FindIndex(1, x => x.SurgeryID.ToString() == _details.SurgeryVal || x.SurgeryDescription == _details.SurgeryText));
                    gridSurgery.IsVisible = true;
                    _filling = false;
                }
                _sen = await dataAccess.GetStudentSEN();
                btnViewSEN.IsVisible = _sen?.Provisions != null || _sen?.Needs != null;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                _filling = false;
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var picker = (Picker)sender;
            if (_filling || picker.SelectedIndex < 0)
            {
                return;
            }
            var chosen = picker.SelectedIndex > 0;
            if (picker == pickerBloodGroup)
            {
                var bloodGroup = (BloodGroup)picker.SelectedItem;
                _details.BloodGroupVal = chosen ? bloodGroup.BloodGroupID.ToString() : "";
                _details.BloodGroupText = chosen ? bloodGroup.BloodGroupDescription : "";
                txtBloodGroup.Text = bloodGroup.BloodGroupDescription;
            }
            else if (picker == pickerSurgery)
            {
                var surgery = (Surgeries)picker.SelectedItem;
                _details.SurgeryVal = chosen ? surgery.SurgeryID.ToString() : "";
                _details.SurgeryText = chosen ? surgery.SurgeryDescription : "";
            }
        }

        private async void ButtonClicked_PopUp(object sender, EventArgs e)
        {
            try
            {
                var button = (CustomButton)sender;
                var type = button.CommandParameter.ToString();
                if (_medical != null || type == "Surgery")
                {
                    await PopupNavigation.PushAsync(new DataCollectionPopUpView(type, "Student", _person, button, _config, null, _medical));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private async void ButtonViewSEN_ClickedAsync(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new StudentSENDetails(_sen));
        }

        private void EntryTextCompleted(object sender, EventArgs e)
        {
            _details.NHSNumber = txtNHS.Text;
        }

        private async void BackButton_Action(object sender, EventArgs e)
        {
            _details.NHSNumber = txtNHS.Text;
            await Navigation.PopModalAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            BackButton_Action(this, EventArgs.Empty);
            return true;
        }
    }
}
