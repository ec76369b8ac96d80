/*
 * Builds, in code, the row template for a list of additional contacts: each row is a horizontal
 * stack holding a word-wrapped label bound to AdditionalContactInfo and a cancel-image button. The
 * button's visibility binds to IsCancellable, and its clicks go to
 * BtnDeleteAdditionalContact_OnClicked with the row's item as command parameter.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms.Internals;


namespace BrabeBex.Presentation.DashBoardPages
{
    public partial class DataCollectionPopUpView : Rg.Plugins.Popup.Pages.PopupPage
    {
        DataTemplate LoadDataTemplate()
        {
            // The factory runs once for every cell the list creates, so each row gets its own
            // controls and handler subscription.
            DataTemplate template = new DataTemplate(() =>
            {
                var viewCell = new Xamarin.Forms.ViewCell();
                // Each cell gets its own name scope, so registering the same button name in every
                // row does not clash.
                var nameScope = new NameScope();
                NameScope.SetNameScope(viewCell, nameScope);

                Xamarin.Forms.Button btnDeleteAdditionalContact = new Xamarin.Forms.Button();
                ((INameScope)nameScope).RegisterName("BtnDeleteAdditionalContact", btnDeleteAdditionalContact);
                if (btnDeleteAdditionalContact.StyleId == null)
                {
                    btnDeleteAdditionalContact.StyleId = "BtnDeleteAdditionalContact";
                }

                Xamarin.Forms.StackLayout stack = new Xamarin.Forms.StackLayout();
                stack.Orientation = StackOrientation.Horizontal;
                stack.Margin = new Thickness(0d, 0d, 8d, 0d);
                stack.HorizontalOptions = LayoutOptions.FillAndExpand;
                stack.VerticalOptions = LayoutOptions.FillAndExpand;

                {
                    Xamarin.Forms.Label label = new Xamarin.Forms.Label();
                    label.SetBinding(Label.TextProperty, new Binding("AdditionalContactInfo"));
                    label.HorizontalTextAlignment = TextAlignment.Start;
                    object fontRegular;
                    // Page resources are tried first, then application resources; if neither has
                    // the key, the font family stays null.
                    if (!Resources.TryGetValue("FontRegular", out fontRegular) && Application.Current != null)
                    {
                        Application.Current.Resources.TryGetValue("FontRegular", out fontRegular);
                    }
                    label.FontFamily = (string)fontRegular;
                    label.Margin = new Thickness(10d);
                    label.LineBreakMode = LineBreakMode.WordWrap;
                    label.HorizontalOptions = LayoutOptions.FillAndExpand;
                    stack.Children.Add(label);
                }
                {
                    btnDeleteAdditionalContact.Clicked += BtnDeleteAdditionalContact_OnClicked;
                    btnDeleteAdditionalContact.SetValue(Button.ImageProperty, new FileImageSourceConverter().ConvertFromInvariantString("cancel.png"));
                    btnDeleteAdditionalContact.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCancellable"));
                    // Binding to "." passes the whole bound item, so the click handler can tell
                    // which row's contact to remove.
                    btnDeleteAdditionalContact.SetBinding(Button.CommandParameterProperty, new Binding("."));
                    stack.Children.Add(btnDeleteAdditionalContact);
                }

                viewCell.View = stack;
                return viewCell;
            });
            return template;
        }
    }
}
