using System;
using BrabeBex.Business;
using BrabeBex.Business.Parent;
using BrabeBex.Persistence.Entities;
using BrabeBex.Business.Services;
using Autofac;
using BrabeBex.Persistence.Entities.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static BrabeBex.Resources.Localization.Language;
using IContainer = Autofac.IContainer;
using BrabeBex.Persistence.Entities.Validations;
using Framework.Business;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentSENDetails : ContentPage
    {
        public StudentSENDetails()
        {
            // Both sections start with IsVisible set to False in the XAML, so filling their fields
            // alone does not show them.
            InitializeComponent();
        }

        private void BackButton_Action(object sender, EventArgs e)
        {
            // Pops without animation, and the task is not awaited, so the handler returns before
            // the page has left the stack.
            Navigation.PopAsync(false);
        }
    }
}
