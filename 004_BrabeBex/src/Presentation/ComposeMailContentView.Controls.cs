/*
 * Declares the controls that the compose view's layout code assigns, and supplies the row template
 * for the recipient drop-down list. Each row is a black TextCell, 30 units high, bound to the
 * item's TeacherName. TeacherTemplateLoader exposes this template through LoadDataTemplate so that
 * a DataTemplate's loader delegate can call it.
 */
namespace BrabeBex.Presentation {
    using Xamarin.Forms;
    using System;
    using Xamarin.Forms.Xaml;
    using ImageCircle.Forms.Plugin.Abstractions;
    using System.Web;
    
    
    public partial class ComposeMailContentView : ContentView {

        private Grid NavigationGrid;
        private Button btnCross;
        private Button btnCrossForPushNotification;
        private Label pinLabel;
        private Label labelTo;
        private CustomEntryPCL.CustomEntry EntryTo;
        private Image dropDownImage;
        private Button dropDownButton;
        private CustomEntryPCL.CustomEntry subjectEntry;
        private CustomEntryPCL.CustomEditor messageBodyEntry;
        private CustomEntryPCL.CustomButton sendButton;
        private ScrollView teacherListingScrollView;
        private ListView teacherListView;

        /// <summary>
        /// Each call returns a new template, and the binding is resolved against whatever object
        /// the list row holds.
        /// </summary>
        private static DataTemplate CreateTeacherItemTemplate() {
            return new DataTemplate(() => {
                var cell = new TextCell();
                cell.TextColor = Color.Black;
                cell.SetBinding(TextCell.TextProperty, "TeacherName");
                cell.Height = 30;
                return cell;
            });
        }

        /// <summary>
        /// Builds one recipient row of the drop-down list.
        /// </summary>
        private class TeacherTemplateLoader {
            public object[] parentValues;
            public ComposeMailContentView root;

            /// <summary>
            /// Builds a fresh cell from a new template on every call, so list rows never share a
            /// cell instance.
            /// </summary>
            public object LoadDataTemplate() {
                return CreateTeacherItemTemplate().CreateContent();
            }
        }
    }
}
