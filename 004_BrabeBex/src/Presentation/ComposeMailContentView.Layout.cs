/*
 * Builds the compose-mail screen from controls placed by parent-size fractions inside a scroll
 * view.
 */
using CustomEntryPCL;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.Generic;

namespace BrabeBex.Presentation
{
    public partial class ComposeMailContentView : ContentView
    {
        /// <summary>
        /// The transparent dropDownButton shares EntryTo's bounds, so taps on the disabled
        /// recipient field reach DropDownButton.
        /// </summary>
        private void InitializeComponent()
        {
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);

            var scrollView = new ScrollView();
            var relativeLayout = new RelativeLayout();

            // Navigation bar
            NavigationGrid = new Grid();
            RelativeLayout.SetWidthConstraint(NavigationGrid, Constraint.RelativeToParent(parent => parent.Width * 1));
            RelativeLayout.SetYConstraint(NavigationGrid, Constraint.Constant(0));
            NavigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            NavigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
            NavigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btnCross = new Button();
            btnCross.Text = " ";
            Grid.SetRow(btnCross, 0);
            btnCross.BackgroundColor = Color.Transparent;
            btnCross.Image = "Cross.png";
            Grid.SetColumn(btnCross, 0);
            btnCross.VerticalOptions = LayoutOptions.Center;
            btnCross.Clicked += Handle_Clicked;
            NavigationGrid.Children.Add(btnCross);

            btnCrossForPushNotification = new Button();
            btnCrossForPushNotification.IsVisible = false;
            btnCrossForPushNotification.Text = " ";
            Grid.SetRow(btnCrossForPushNotification, 0);
            btnCrossForPushNotification.BackgroundColor = Color.Transparent;
            btnCrossForPushNotification.Image = "Cross.png";
            Grid.SetColumn(btnCrossForPushNotification, 0);
            btnCrossForPushNotification.VerticalOptions = LayoutOptions.Center;
            btnCrossForPushNotification.Clicked += Handle_Clicked;
            NavigationGrid.Children.Add(btnCrossForPushNotification);

            pinLabel = new Label();
            pinLabel.Text = "Compose";
            Grid.SetRow(pinLabel, 0);
            Grid.SetColumn(pinLabel, 1);
            pinLabel.TextColor = Color.FromRgb(231, 81, 88);
            pinLabel.VerticalTextAlignment = TextAlignment.Center;
            pinLabel.FontFamily = (string)Application.Current.Resources["FontSemiBold"];
            pinLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            NavigationGrid.Children.Add(pinLabel);

            var rightNavigationButton = new Button();
            Grid.SetRow(rightNavigationButton, 0);
            rightNavigationButton.BackgroundColor = Color.Transparent;
            Grid.SetColumn(rightNavigationButton, 2);
            NavigationGrid.Children.Add(rightNavigationButton);

            ((ICollection<View>)relativeLayout.Children).Add(NavigationGrid);

            // Recipient
            labelTo = new Label();
            labelTo.Text = "To";
            labelTo.TextColor = Color.FromRgb(196, 196, 196);
            labelTo.VerticalTextAlignment = TextAlignment.End;
            labelTo.FontFamily = (string)Application.Current.Resources["FontRegular"];
            RelativeLayout.SetYConstraint(labelTo, Constraint.RelativeToParent(parent => parent.Height * 0.09));
            RelativeLayout.SetXConstraint(labelTo, Constraint.RelativeToParent(parent => parent.Width * 0.05));
            RelativeLayout.SetWidthConstraint(labelTo, Constraint.RelativeToParent(parent => parent.Width * 0.9));
            RelativeLayout.SetHeightConstraint(labelTo, Constraint.RelativeToParent(parent => parent.Height * 0.05));
            ((ICollection<View>)relativeLayout.Children).Add(labelTo);

            EntryTo = new CustomEntry();
            EntryTo.BackgroundColor = Color.FromRgb(246, 246, 246);
            EntryTo.Placeholder = " ";
            EntryTo.IsEnabled = false;
            EntryTo.TextColor = Color.Black;
            RelativeLayout.SetYConstraint(EntryTo, Constraint.RelativeToParent(parent => parent.Height * 0.14));
            RelativeLayout.SetXConstraint(EntryTo, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(EntryTo, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(EntryTo, Constraint.RelativeToParent(parent => parent.Height * 0.08));
            ((ICollection<View>)relativeLayout.Children).Add(EntryTo);

            dropDownImage = new Image();
            dropDownImage.Source = "messageDropDown";
            dropDownImage.BackgroundColor = Color.Transparent;
            RelativeLayout.SetYConstraint(dropDownImage, Constraint.RelativeToView(EntryTo, (parent, view) => view.Y * 1));
            RelativeLayout.SetXConstraint(dropDownImage, Constraint.RelativeToView(EntryTo, (parent, view) => view.Width * 0.97));
            RelativeLayout.SetHeightConstraint(dropDownImage, Constraint.RelativeToView(EntryTo, (parent, view) => view.Height * 1));
            ((ICollection<View>)relativeLayout.Children).Add(dropDownImage);

            dropDownButton = new Button();
            dropDownButton.BackgroundColor = Color.Transparent;
            dropDownButton.Clicked += DropDownButton;
            RelativeLayout.SetYConstraint(dropDownButton, Constraint.RelativeToParent(parent => parent.Height * 0.14));
            RelativeLayout.SetXConstraint(dropDownButton, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(dropDownButton, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(dropDownButton, Constraint.RelativeToParent(parent => parent.Height * 0.08));
            ((ICollection<View>)relativeLayout.Children).Add(dropDownButton);

            // Subject
            var subjectLabel = new Label();
            subjectLabel.Text = "Subject";
            subjectLabel.TextColor = Color.FromRgb(196, 196, 196);
            subjectLabel.FontFamily = (string)Application.Current.Resources["FontRegular"];
            subjectLabel.VerticalTextAlignment = TextAlignment.End;
            RelativeLayout.SetYConstraint(subjectLabel, Constraint.RelativeToParent(parent => parent.Height * 0.26));
            RelativeLayout.SetXConstraint(subjectLabel, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(subjectLabel, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(subjectLabel, Constraint.RelativeToView(labelTo, (parent, view) => view.Height * 1));
            ((ICollection<View>)relativeLayout.Children).Add(subjectLabel);

            subjectEntry = new CustomEntry();
            ((Entry)subjectEntry).Completed += Handle_Completed;
            subjectEntry.BackgroundColor = Color.FromRgb(246, 246, 246);
            subjectEntry.Placeholder = " ";
            RelativeLayout.SetYConstraint(subjectEntry, Constraint.RelativeToParent(parent => parent.Height * 0.31));
            RelativeLayout.SetXConstraint(subjectEntry, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(subjectEntry, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(subjectEntry, Constraint.RelativeToView(EntryTo, (parent, view) => view.Height * 1));
            ((ICollection<View>)relativeLayout.Children).Add(subjectEntry);

            // Message body
            var messageLabel = new Label();
            messageLabel.Text = "Message";
            messageLabel.TextColor = Color.FromRgb(196, 196, 196);
            messageLabel.FontFamily = (string)Application.Current.Resources["FontRegular"];
            messageLabel.VerticalTextAlignment = TextAlignment.End;
            RelativeLayout.SetYConstraint(messageLabel, Constraint.RelativeToParent(parent => parent.Height * 0.43));
            RelativeLayout.SetXConstraint(messageLabel, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(messageLabel, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(messageLabel, Constraint.RelativeToView(labelTo, (parent, view) => view.Height * 1));
            ((ICollection<View>)relativeLayout.Children).Add(messageLabel);

            messageBodyEntry = new CustomEditor();
            messageBodyEntry.BackgroundColor = Color.FromRgb(246, 246, 246);
            RelativeLayout.SetYConstraint(messageBodyEntry, Constraint.RelativeToParent(parent => parent.Height * 0.48));
            RelativeLayout.SetXConstraint(messageBodyEntry, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(messageBodyEntry, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(messageBodyEntry, Constraint.RelativeToView(EntryTo, (parent, view) => view.Height * 4));
            ((ICollection<View>)relativeLayout.Children).Add(messageBodyEntry);

            // Send
            sendButton = new CustomButton();
            sendButton.Text = "Send";
            sendButton.TextColor = Color.White;
            sendButton.BackgroundColor = Color.FromRgb(231, 81, 88);
            sendButton.HeightRequest = 50d;
            sendButton.BorderRadius = 25;
            ((Button)sendButton).Clicked += SendButtonPressed;
            RelativeLayout.SetYConstraint(sendButton, Constraint.RelativeToParent(parent => parent.Height * 0.83));
            RelativeLayout.SetXConstraint(sendButton, Constraint.RelativeToParent(parent => parent.Width * 0.2));
            RelativeLayout.SetWidthConstraint(sendButton, Constraint.RelativeToParent(parent => parent.Width * 0.6));
            ((ICollection<View>)relativeLayout.Children).Add(sendButton);

            // Teacher drop-down list
            teacherListingScrollView = new ScrollView();
            teacherListingScrollView.IsVisible = false;
            RelativeLayout.SetYConstraint(teacherListingScrollView, Constraint.RelativeToParent(parent => parent.Height * 0.22));
            RelativeLayout.SetXConstraint(teacherListingScrollView, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(teacherListingScrollView, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(teacherListingScrollView, Constraint.RelativeToParent(parent => parent.Height * 0.58));

            teacherListView = new ListView();
            teacherListView.IsRefreshing = true;
            teacherListView.BackgroundColor = Color.White;
            teacherListView.IsVisible = false;
            teacherListView.ItemSelected += Handle_ItemSelected;
            teacherListView.SeparatorColor = Color.Transparent;
            RelativeLayout.SetYConstraint(teacherListView, Constraint.RelativeToParent(parent => parent.Height * 0.22));
            RelativeLayout.SetXConstraint(teacherListView, Constraint.RelativeToView(labelTo, (parent, view) => view.X * 1));
            RelativeLayout.SetWidthConstraint(teacherListView, Constraint.RelativeToView(labelTo, (parent, view) => view.Width * 1));
            RelativeLayout.SetHeightConstraint(teacherListView, Constraint.RelativeToView(teacherListingScrollView, (parent, view) => view.Height * 1));

            var teacherTemplate = new DataTemplate();
            var templateLoader = new TeacherTemplateLoader();
            templateLoader.parentValues = new object[] { teacherTemplate, teacherListView, teacherListingScrollView, relativeLayout, scrollView, this };
            templateLoader.root = this;
            ((IDataTemplate)teacherTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            teacherListView.ItemTemplate = teacherTemplate;

            teacherListingScrollView.Content = teacherListView;
            ((ICollection<View>)relativeLayout.Children).Add(teacherListingScrollView);

            scrollView.Content = relativeLayout;
            Content = scrollView;
        }
    }
}
