namespace BrabeBex.Presentation {
    using Xamarin.Forms;
    using System;
    using Xamarin.Forms.Xaml;
    using ImageCircle.Forms.Plugin.Abstractions;
    using BrabeBex.Business.SharedObjects;
    using BrabeBex.Business.Managers;
    using Rg.Plugins.Popup.Extensions;
    using System.Web;
    
    
    public partial class ComposeMailContentView : ContentView {

        public static bool shouldDisplayPage = true;

        [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private void __InitComponentRuntime() {
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ComposeMailContentView));
            NavigationGrid = this.FindByName<Grid>("NavigationGrid");
            btnCross = this.FindByName<Button>("btnCross");
            btnCrossForPushNotification = this.FindByName<Button>("btnCrossForPushNotification");
            pinLabel = this.FindByName<Label>("pinLabel");
            labelTo = this.FindByName<Label>("labelTo");
            EntryTo = this.FindByName<CustomEntryPCL.CustomEntry>("EntryTo");
            dropDownImage = this.FindByName<Image>("dropDownImage");
            dropDownButton = this.FindByName<Button>("dropDownButton");
            subjectEntry = this.FindByName<CustomEntryPCL.CustomEntry>("subjectEntry");
            messageBodyEntry = this.FindByName<CustomEntryPCL.CustomEditor>("messageBodyEntry");
            sendButton = this.FindByName<CustomEntryPCL.CustomButton>("sendButton");
            teacherListingScrollView = this.FindByName<ScrollView>("teacherListingScrollView");
            teacherListView = this.FindByName<ListView>("teacherListView");
        }

        private static DataTemplate CreateTeacherItemTemplate() {
            return new DataTemplate(() => {
                var cell = new TextCell();
                cell.TextColor = Color.Black;
                cell.SetBinding(TextCell.TextProperty, "TeacherName");
                cell.Height = 30;
                return cell;
            });
        }
    }
}
namespace BrabeBex.Presentation {
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using System;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MessageSentAlertView : Rg.Plugins.Popup.Pages.PopupPage {

        public MessageSentAlertView() {
            this.InitializeComponent();
            okButton.Clicked += OkButton_Clicked;
        }

        async void OkButton_Clicked(object sender, EventArgs e) {
            await Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
    }
}
