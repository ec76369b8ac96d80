/*
 * Builds the inbox view in code: a header bar and Received/Sent tabs, each tab being a label under
 * a transparent button with the same frame. Below them, one shared region holds the list, the
 * empty label and the hidden detail pane on top of each other. Tap, selection and binding events
 * are wired to handlers in the class's other parts, and list rows come from the go loader.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Framework.WebServices;
using Framework.Business.Parent;
using Framework.Business;
using Newtonsoft.Json;

namespace BrabeBex.Presentation

{
    public partial class MessageListingContentview : ContentView
    {
        /// <summary>
        /// Fields are assigned only in InitializeComponent, so every handler that touches them
        /// depends on the constructor having run it first.
        /// </summary>
        private RelativeLayout relativeLayoutParent;
        private Grid navigationGrid;
        private Button cancelButton;
        private Label messageLabel;
        private Button replyButton;
        /// <summary>
        /// The received label and button share one frame, so the transparent button takes the tap
        /// while the label underneath shows the text.
        /// </summary>
        private Label recieveLabel;
        private Button recieveButton;
        private Label sendLabel;
        private Button sendButton;
        private BoxView underline1;
        private BoxView underline2;
        private Label emptyLabel;
        private ListView listViewMessage;
        private Button ComposeButton;
        private ContentView DetailContentView;
        private Label fromLabel;
        private Label fromLabelValue;
        private Label subjectLabel;
        private Label subjectLabelValue;
        private Label dateLabel;
        private Label message;

        /// <summary>
        /// Builds the whole view in code; the list, empty label and hidden detail pane share one
        /// region starting near 14% of the height and filling the remaining 86.1%, so toggling
        /// visibility swaps between them.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = Color.White;

            relativeLayoutParent = new RelativeLayout();

            navigationGrid = new Grid { HeightRequest = 44d };
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });
            navigationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            navigationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            cancelButton = new Button
            {
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                BackgroundColor = Color.Transparent,
                TextColor = Color.Black,
                IsVisible = true,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 30d,
                Margin = new Thickness(20d, 0d, 0d, 0d)
            };
            Grid.SetRow(cancelButton, 0);
            Grid.SetColumn(cancelButton, 0);
            cancelButton.Clicked += Back_ButtonPressed;
            navigationGrid.Children.Add(cancelButton);

            messageLabel = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                Text = "Messages",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(messageLabel, 0);
            Grid.SetColumn(messageLabel, 1);
            navigationGrid.Children.Add(messageLabel);

            replyButton = new Button
            {
                IsVisible = true,
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                BackgroundColor = Color.Transparent,
                Text = " ",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(replyButton, 0);
            Grid.SetColumn(replyButton, 2);
            replyButton.Clicked += ReplyButtonPressed;
            navigationGrid.Children.Add(replyButton);

            relativeLayoutParent.Children.Add(navigationGrid,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 1d));

            recieveLabel = new Label
            {
                Text = "Received",
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };
            relativeLayoutParent.Children.Add(recieveLabel,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0d),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.03),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.09));

            recieveButton = new Button
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            recieveButton.Clicked += ReceiveClicked;
            relativeLayoutParent.Children.Add(recieveButton,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0d),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.03),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.09));

            sendLabel = new Label
            {
                Text = "Sent",
                FontFamily = (string)Application.Current.Resources["FontSemiBold"],
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Start
            };
            relativeLayoutParent.Children.Add(sendLabel,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                yConstraint: Constraint.RelativeToView(recieveButton, (parent, view) => view.Y * 1d),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                heightConstraint: Constraint.RelativeToView(recieveButton, (parent, view) => view.Height * 1d));

            sendButton = new Button
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            sendButton.Clicked += SentClicked;
            relativeLayoutParent.Children.Add(sendButton,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                yConstraint: Constraint.RelativeToView(recieveButton, (parent, view) => view.Y * 1d),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                heightConstraint: Constraint.RelativeToView(recieveButton, (parent, view) => view.Height * 1d));

            underline1 = new BoxView { HeightRequest = 3d };
            relativeLayoutParent.Children.Add(underline1,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0d),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.135),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5));

            underline2 = new BoxView { HeightRequest = 3d };
            relativeLayoutParent.Children.Add(underline2,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                yConstraint: Constraint.RelativeToView(underline1, (parent, view) => view.Y * 1d),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.5),
                heightConstraint: Constraint.RelativeToView(underline1, (parent, view) => view.Height * 1d));

            emptyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                BackgroundColor = Color.White
            };
            relativeLayoutParent.Children.Add(emptyLabel,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0d),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.14),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 1d),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.861));

            listViewMessage = new ListView
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                HasUnevenRows = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            listViewMessage.ItemTapped += Handle_ItemTapped;
            listViewMessage.ItemSelected += MessageListItemSelected;
            listViewMessage.BindingContextChanged += Handle_BindingContextChanged;

            var messageTemplate = new DataTemplate();
            var messageTemplateLoader = new go
            {
                parentValues = new object[] { messageTemplate, listViewMessage, relativeLayoutParent, this },
                root = this
            };
            ((IDataTemplate)messageTemplate).LoadTemplate = messageTemplateLoader.LoadDataTemplate;
            listViewMessage.ItemTemplate = messageTemplate;

            relativeLayoutParent.Children.Add(listViewMessage,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0d),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.139),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 1d),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.861));

            ComposeButton = new Button
            {
                ImageSource = "ComposeMailButton.png",
                BackgroundColor = Color.Transparent
            };
            ComposeButton.Clicked += ComposeButtonClicked;
            if (Device.RuntimePlatform == Device.iOS)
            {
                ComposeButton.Scale = 1d;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                ComposeButton.Scale = 0.6;
            }
            else
            {
                ComposeButton.Scale = 0d;
            }
            relativeLayoutParent.Children.Add(ComposeButton,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0.7),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.8));

            var detailGrid = new Grid { Margin = new Thickness(20d, 20d, 20d, 0d) };
            for (int row = 0; row < 6; row++)
            {
                detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) });

            fromLabel = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontRegular"],
                Text = "From:",
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(fromLabel, 0);
            Grid.SetColumn(fromLabel, 0);
            detailGrid.Children.Add(fromLabel);

            fromLabelValue = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontRegular"],
                Text = " ",
                TextColor = Color.Black
            };
            Grid.SetRow(fromLabelValue, 0);
            Grid.SetColumn(fromLabelValue, 1);
            detailGrid.Children.Add(fromLabelValue);

            var topSeparator = new Label
            {
                Margin = new Thickness(0d, 20d, 0d, 20d),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1d,
                BackgroundColor = Color.Silver
            };
            Grid.SetRow(topSeparator, 1);
            Grid.SetColumn(topSeparator, 0);
            Grid.SetColumnSpan(topSeparator, 2);
            detailGrid.Children.Add(topSeparator);

            subjectLabel = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontRegular"],
                Text = "Subject:",
                TextColor = Color.Gray
            };
            Grid.SetRow(subjectLabel, 2);
            Grid.SetColumn(subjectLabel, 0);
            detailGrid.Children.Add(subjectLabel);

            subjectLabelValue = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontRegular"],
                Text = "Subject:",
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(subjectLabelValue, 2);
            Grid.SetColumn(subjectLabelValue, 1);
            detailGrid.Children.Add(subjectLabelValue);

            dateLabel = new Label
            {
                Margin = new Thickness(0d, 10d, 0d, 20d),
                Text = " ",
                FontFamily = (string)Application.Current.Resources["FontRegular"],
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.Center
            };
            Grid.SetRow(dateLabel, 3);
            Grid.SetColumn(dateLabel, 0);
            Grid.SetColumnSpan(dateLabel, 2);
            detailGrid.Children.Add(dateLabel);

            var bottomSeparator = new Label
            {
                Margin = new Thickness(0d, 0d, 0d, 20d),
                HeightRequest = 1d,
                BackgroundColor = Color.Silver
            };
            Grid.SetRow(bottomSeparator, 4);
            Grid.SetColumn(bottomSeparator, 0);
            Grid.SetColumnSpan(bottomSeparator, 2);
            detailGrid.Children.Add(bottomSeparator);

            message = new Label
            {
                FontFamily = (string)Application.Current.Resources["FontRegular"],
                Text = "",
                TextColor = Color.Gray,
                LineBreakMode = LineBreakMode.WordWrap
            };
            Grid.SetRow(message, 5);
            Grid.SetColumn(message, 0);
            Grid.SetColumnSpan(message, 2);
            detailGrid.Children.Add(message);

            DetailContentView = new ContentView
            {
                IsVisible = false,
                BackgroundColor = Color.White,
                Content = new ScrollView { Content = detailGrid }
            };
            relativeLayoutParent.Children.Add(DetailContentView,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width * 0d),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.139),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width * 1d),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height * 0.861));

            Content = relativeLayoutParent;
        }
    }
}
