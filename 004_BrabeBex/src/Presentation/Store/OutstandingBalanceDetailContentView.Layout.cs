using CustomEntryPCL;
using Framework.Business;
using Syncfusion.SfChart.XForms;
using NewLayoutLessonPlanning;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Framework.Persistence;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamForms.Controls;
using BrabeBex.Presentation.Club;
using System.Threading.Tasks;
using TabView = Xam.Plugin.TabView.TabView;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingBalanceDetailContentView : ContentView
    {
        private Color _green = Color.FromHex("#73aa42");

        private Label lblClubName;
        private StackLayout AttachmentsStackLayout;
        private ListView AttachmentsListView;
        private Label lblNumbeOfSessions;
        private Label lblTotalCost;
        private Label lblPaymentReceived;
        private Label lblBalance;
        private Button PaymentButton;
        private StackLayout stackRunningBalanceKey;
        private ListView listviewRunningBalanceKey;
        private StackLayout stackCalendarSelect;
        private Label lblErol;
        private Label lblPref;
        private Label lblStarCodes;
        private Grid gridCalendar;
        private StackLayout prefStackLayout;
        private Label lblPrefDays;
        private CustomButton SessionButton;

        public OutstandingBalanceDetailContentView()
        {
            InitializeComponent();
            RunningBalanceDate = DateTime.Now;
            RunningClubService = ServiceContainer.Resolve<StoreClubService>();
            if (CalendarDictionary == null)
                CalendarDictionary = new Dictionary<DateTime, Grid>();

            PaymentStackLayout = new StackLayout() { IsVisible = false, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            ToggleAdd(false);
        }


        public void ToggleAdd(bool isGetFees)
        {
            RunningClubService = ServiceContainer.Resolve<StoreClubService>();

            #region Formatting new layout
            stackBalance.Children.Clear();

            stackPref.Children.Clear();
            stackPref.IsVisible = false;

            stackCalendarSelect.IsVisible = false;
            if (((StoreClubActivity)RunningClub.ClubDefinition.ClubActivities.ElementAt(0)).IsCalendarBooking)
            {
                lblCalendarTitle.Text =  "Select the dates you would like yourself/child to attend";
                lblCalendarTitle.IsVisible = stackCalendarSelect.IsVisible = true;
                clubCalendar.IsVisible = stackCalendarSelect.IsVisible = true;
            }
            #endregion
            #region Balance content defaults

            lblClubName.Text = RunningClub.ClubDefinition.Name;
            lblBalance.Text = RunningClub.Balance.ToString("C");
            lblBalance.TextColor = RunningClub.Balance > 0 ? _green : Color.Red;
            lblNumbeOfSessions.Text = RunningClub.NumberOfSessions;
            _currentClub = RunningClub;

            var attachmentList = RunningClub.Attachments;

            if (attachmentList.Count > 0)
            {
                AttachmentsListView.ItemsSource = new List<Extra>();
                AttachmentsListView.ItemsSource = attachmentList;
                AttachmentsStackLayout.IsVisible = true;
            }
            else
            {
                AttachmentsListView.ItemsSource = new List<Extra>();
                AttachmentsStackLayout.IsVisible = false;
            }

            #endregion

            // Actual formatting
            PaymentButton.Text = "Make a ".AddTopUpPaymentPluralText(this.UsesSessions);

            Button _BtnAddNewChild = new Button()
            {
                Text = "Add your child",
                BorderColor = _green,
                TextColor = Color.White,
                BackgroundColor = _green,
                MinimumHeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(40, 0, 40, 0),
                BorderRadius = 20
            };

            _BtnAddNewChild.Clicked += (sender, e) => this.AddNewChild(AddViewEnum.Switching);

            BoxView LineViewBottom = new BoxView()
            {
                HeightRequest = 1,
                BackgroundColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Add your child button at the bottom.
            PaymentStackLayout.Children.Add(_BtnAddNewChild);

            (PaymentButton.Parent as Layout<View>)?.Children.Remove(PaymentButton);

            StackLayout footerStackLayout = new StackLayout
            {
                Children =
                {
                    LineViewBottom,
                     new StackLayout()
                     {
                         Children = { PaymentButton },
                         Margin = new Thickness(0, 0, 20, 0),
                         IsVisible= HasBalance
                     },
                    PaymentStackLayout
                },
                VerticalOptions = LayoutOptions.End,

            };

            // Home button layout
            ContentLayout.Children.Add(footerStackLayout);
        }

        public void AddCalendar(IEnumerable<BookableDailyAvailability> bookableDailyAvailability)
        {
            Pageloader.IsLoading = true;           

            var colors = new List<Color>
            {
                #if __IOS__
                Color.White.MultiplyAlpha(100),
                Color.IndianRed.MultiplyAlpha(100),
                Color.LightSkyBlue.MultiplyAlpha(100),
                Color.LightSkyBlue.MultiplyAlpha(100),
                Color.Green.MultiplyAlpha(50)
                #else
                Color.White.MultiplyAlpha(40),
                Color.IndianRed.MultiplyAlpha(40),
                Color.LightSkyBlue.MultiplyAlpha(40),
                Color.LightSkyBlue.MultiplyAlpha(40),
                Color.Green.MultiplyAlpha(40)
                #endif
            };

            clubCalendar.ShowNavigationButtons = false;
            var datesCollection = new List<DateTime>();
            var datesCollectionSelected = new List<DateTime>();

            foreach (var item in bookableDailyAvailability)
            {
                if (item.CanBook)
                    datesCollectionSelected.Add(item.Date);

                if (item.BookingsCount > 0) // Won't book through calendar if they already have sessions that day
                    datesCollection.Add(item.Date);
            }

            clubCalendar.DatesCollection = datesCollection;
            clubCalendar.SelectedDatesCollection = datesCollectionSelected;

            foreach (var item in bookableDailyAvailability)
            {
                if (!item.CanCurrentUserBook)
                {
                    if (!item.CanBook)
                    {
                        clubCalendar.Events.Add(new TimeRange()
                        { Color = colors[1], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                    }
                    else if (!item.IsStaffMemberAdmin || (item.IsStaffMemberAdmin && !item.StaffCanBeBooked))
                    {
                        clubCalendar.Events.Add(new TimeRange()
                        { Color = colors[2], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                    }
                }
                else
                {
                    if (!item.CanBook)
                    {
                        clubCalendar.Events.Add(new TimeRange()
                        { Color = colors[3], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                    }
                    else if (!item.IsStaffMemberAdmin || (item.IsStaffMemberAdmin && !item.StaffCanBeBooked))
                    {
                        clubCalendar.Events.Add(new TimeRange()
                        { Color = colors[4], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                    }
                }

                RefreshView();
            }

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    clubCalendar.HeightRequest = 300;
                    break;

                default:
                    clubCalendar.HeightRequest = 200;
                    break;
            }

            Pageloader.IsLoading = false;
        }

        public async Task AddSessionsCalendar(IEnumerable<BookableDailyAvailability> bookableDailyAvailability)
        {
            await Request.RequestAsync(async ()  =>
            {
                var colors = new List<Color>
                {
                    Color.White.MultiplyAlpha(40),
                    Color.IndianRed.MultiplyAlpha(40),
                    Color.LightSkyBlue.MultiplyAlpha(40),
                    Color.LightSkyBlue.MultiplyAlpha(40),
                    Color.Green.MultiplyAlpha(40)
                };

                var datesCollection = new List<DateTime>();
                var datesCollectionSelected = new List<DateTime>();

                foreach (var item in bookableDailyAvailability)
                {
                    if (item.CanBook)
                        datesCollectionSelected.Add(item.Date);

                    if (item.BookingsCount > 0) // Won't book through calendar if they already have sessions that day
                        datesCollection.Add(item.Date);
                }

                clubCalendar.DatesCollection = datesCollection;
                clubCalendar.SelectedDatesCollection = datesCollectionSelected;

                IsLoading = true;

                foreach (var item in bookableDailyAvailability)
                {
                    if (!item.CanCurrentUserBook)
                    {
                        if (!item.CanBook)
                        {
                            clubCalendar.Events.Add(new TimeRange()
                            { Color = colors[1], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                        }
                        else if (!item.IsStaffMemberAdmin || (item.IsStaffMemberAdmin && !item.StaffCanBeBooked))
                        {
                            clubCalendar.Events.Add(new TimeRange()
                            { Color = colors[2], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                        }
                    }
                    else
                    {
                        if (!item.CanBook)
                        {
                            clubCalendar.Events.Add(new TimeRange()
                            { Color = colors[3], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                        }
                        else if (!item.IsStaffMemberAdmin || (item.IsStaffMemberAdmin && !item.StaffCanBeBooked))
                        {
                            clubCalendar.Events.Add(new TimeRange()
                            { Color = colors[4], StartTime = item.Date.ToString("dd/MM/yy"), EndTime = item.Date.ToString("dd/MM/yy"), Day = item.Date.ToString("dddd") });
                        }
                    }
                }

                RefreshView();

                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        clubCalendar.HeightRequest = 300;
                        break;

                    default:
                        clubCalendar.HeightRequest = 200;
                        break;
                }

                IsLoading = false;
            });
        }

        /// <summary>
        /// Metot to display club prefs about each club after the calendar has been populated
        /// </summary>
        /// <param name="studentClubProfile"></param>
        public void AddPreferences(StudentClubProfile studentClubProfile)
        {
            prefStackLayout.Children.Clear();

            foreach (var item in RunningClub.Preferences)
            {
                prefStackLayout.Children.Add(new Grid()
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(30) },
                        new RowDefinition { Height =  new GridLength(30) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star)}
                    },
                    Children =
                    {
                        new Label()
                        {
                            Text = item.Name,
                            FontFamily = "FontSemiBold",
                            FontSize = 13,
                            TextColor = Color.Gray,
                            HorizontalOptions = LayoutOptions.Start,
                            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                            BackgroundColor = Color.Transparent
                        }.Row(0).Column(0),

                        new Label()
                        {
                            Text = item.DayName,
                            FontFamily = "FontSemiBold",
                            FontSize = 13,
                            TextColor = Color.Gray,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                            BackgroundColor = Color.Transparent
                        }.Row(0).Column(1),

                        new Label()
                        {
                            Text = item.PreferenceCode,
                            FontFamily = "FontSemiBold",
                            FontSize = 13,
                            TextColor = Color.Gray,
                            HorizontalOptions = LayoutOptions.EndAndExpand,
                            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                            BackgroundColor = Color.Transparent,
                            Margin = new Thickness(0, 0, 10, 0)
                        }.Row(0).Column(2),

                        new BoxView
                        {
                            HeightRequest = 1,
                            BackgroundColor = Color.Silver,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(0, 10, 0, -6)
                        }.Row(2).ColumnSpan(3),
                    }
                });
            }
        }

        void AttachmentsListView_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            if (((ListView)sender).SelectedItem == null)
                return;

            ((ListView)sender).SelectedItem = null;
        }

        private void AddNewChild(AddViewEnum viewType)
        {
            Navigation.PushAsync(new FamilyPage { HideAddSwitch = true }, true);
        }

        #region Button Handlers for Payment and start.
        public async void BtnRunningClub_Clicked(object sender, EventArgs args)
        {
            await Request.RequestAsync(async () =>
            {
                Request req = Request.Instance;

                #region input validatong

                if (!clubCalendar.RegisteredDates.Any())
                {
                    await DisplayAlert("Whoops!", "Please select an option.", "OK");
                    return;
                }

                #endregion

                var bookingGroupSelection = new BookingGroupSelection();

                bookingGroupSelection.StudentClubProfile = _currentClub;
                bookingGroupSelection.SelectedDates.AddRange(clubCalendar.RegisteredDates);

                // Make Call.
                await Navigation.PushAsync(new ClubWaitingPage(bookingGroupSelection));
            });
        }
        #endregion

        /*
         * Show Payment button if Balance needs to be loaded up.
         */
        private void BtnPayment_Clicked(object sender, EventArgs e)
        {
            PaymentButton.IsVisible = false;

            PaymentStackLayout.Children.Add(from);
            PaymentStackLayout.Children.Add(to);
            PaymentStackLayout.Children.Add(DefaultPayment);
            PaymentStackLayout.Children.Add(OtherPayment);
            PaymentStackLayout.Children.Add(IsRunningPayment);
            PaymentStackLayout.Children.Add(stackTopUp);
            PaymentStackLayout.IsVisible = true;
            PaymentButton.IsEnabled = false;
        }

        protected override void OnBindingContextChanged()
        {
            lblPref.IsVisible = false;
        }

        #region Layout
        private void InitializeComponent()
        {
            var fontSemiBold = (string)Application.Current.Resources["FontSemiBold"];
            var darkGrey = Color.FromHex("#4E4E4E");
            var green = Color.FromHex("#8FC54B");
            var blue = Color.FromHex("#39AEE2");

            Label HeaderLabel(string text) => new Label
            {
                Text = text,
                FontFamily = fontSemiBold,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.LightGray,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
            };

            Label ValueLabel() => new Label
            {
                FontFamily = fontSemiBold,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(20, 0, 0, 20),
                TextColor = Color.Black,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
            };

            BoxView Divider() => new BoxView
            {
                Margin = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 1
            };

            Grid SummaryGrid(string title, Label value)
            {
                var header = HeaderLabel(title);
                header.Margin = new Thickness(20, 20, 0, 0);

                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };
                grid.Children.Add(header, 0, 0);
                grid.Children.Add(value, 0, 1);
                grid.Children.Add(Divider(), 0, 2);
                return grid;
            }

            Label NoteLabel(string text, double fontSize) => new Label
            {
                Text = text,
                TextColor = darkGrey,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.End,
                FontSize = fontSize
            };

            Label ColumnLabel(string text) => new Label
            {
                Text = text,
                FontFamily = fontSemiBold,
                FontSize = 13,
                TextColor = Color.Gray,
                BackgroundColor = Color.Transparent
            };

            Button KeyMarker(Color color, LayoutOptions options) => new Button
            {
                BackgroundColor = color,
                HeightRequest = 5,
                HorizontalOptions = options
            };

            Label KeyLabel(string text, LayoutOptions options) => new Label
            {
                Text = text,
                HorizontalOptions = options,
                FontSize = 12,
                TextColor = darkGrey
            };

            // Club name
            lblClubName = ValueLabel();

            // Attachments
            AttachmentsListView = new ListView
            {
                HasUnevenRows = true,
                Footer = "",
                SelectionMode = ListViewSelectionMode.None,
                RowHeight = 40,
                ItemTemplate = new DataTemplate(LoadAttachmentsTemplate)
            };
            AttachmentsListView.ItemTapped += AttachmentsListView_OnItemTapped;

            AttachmentsStackLayout = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(20, 20, 0, 0),
                Children =
                {
                    new Label
                    {
                        Text = "Attachments",
                        TextColor = darkGrey,
                        FontFamily = fontSemiBold,
                        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start
                    },
                    AttachmentsListView
                }
            };

            // Sessions, cost and payments
            lblNumbeOfSessions = ValueLabel();
            lblTotalCost = ValueLabel();
            lblPaymentReceived = ValueLabel();

            // Current balance
            lblBalance = ValueLabel();

            PaymentButton = new Button
            {
                IsVisible = true,
                Text = "Top Up",
                FontFamily = fontSemiBold,
                BorderColor = green,
                TextColor = Color.White,
                BackgroundColor = green,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                HeightRequest = 40,
                MinimumHeightRequest = 40,
                BorderRadius = 20,
                WidthRequest = 100,
                Margin = new Thickness(0, 0, 20, 0)
            };
            PaymentButton.Clicked += BtnPayment_Clicked;

            var balanceHeader = HeaderLabel("Current Balances");
            balanceHeader.Margin = new Thickness(20, 20, 0, 0);

            var balanceDivider = Divider();

            var balanceGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) }
                }
            };
            balanceGrid.Children.Add(balanceHeader, 0, 2, 0, 1);
            balanceGrid.Children.Add(lblBalance, 0, 1);
            balanceGrid.Children.Add(PaymentButton, 1, 2, 0, 2);
            balanceGrid.Children.Add(balanceDivider, 0, 2, 2, 3);

            // Club options
            var refLabel = ColumnLabel("Ref");
            refLabel.HorizontalOptions = LayoutOptions.Start;
            refLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;

            var nameLabel = ColumnLabel("Name");
            nameLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            nameLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start;

            var priceLabel = ColumnLabel("Price");
            priceLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            priceLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End;
            priceLabel.Margin = new Thickness(0, 0, 10, 0);

            var optionsHeaderGrid = new Grid
            {
                Margin = new Thickness(0, 10, 0, -6),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(7, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                }
            };
            optionsHeaderGrid.Children.Add(refLabel, 0, 0);
            optionsHeaderGrid.Children.Add(nameLabel, 1, 0);
            optionsHeaderGrid.Children.Add(priceLabel, 2, 0);
            optionsHeaderGrid.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand
            }, 0, 3, 2, 3);

            listviewRunningBalanceKey = new ListView
            {
                HasUnevenRows = true,
                IsVisible = true,
                Footer = "",
                Margin = new Thickness(0, 0, 0, 0),
                ItemTemplate = new DataTemplate(LoadRunningBalanceKeyTemplate)
            };
            listviewRunningBalanceKey.ItemSelected += Handle_ItemSelected;

            stackRunningBalanceKey = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(20, 20, 20, 0),
                Children =
                {
                    new Label
                    {
                        Text = "Club Options",
                        TextColor = darkGrey,
                        FontFamily = fontSemiBold,
                        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                        HorizontalOptions = LayoutOptions.Start
                    },
                    NoteLabel("Please select the option you would like to enrol with", Device.GetNamedSize(NamedSize.Small, typeof(Label))),
                    optionsHeaderGrid,
                    listviewRunningBalanceKey
                }
            };

            // Club schedule
            lblErol = NoteLabel("Select the dates you would like your child to attend", 12);
            lblErol.IsVisible = false;

            lblPref = NoteLabel("The grid below shows which sessions your child has been added to.", 12);
            lblPref.IsVisible = false;

            lblStarCodes = NoteLabel("* Enrolled session is not available for use but it was used in the past.", Device.GetNamedSize(NamedSize.Small, typeof(Label)));
            lblStarCodes.IsVisible = false;

            gridCalendar = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            var keyGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(15) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15) },
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(15) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) }
                }
            };
            keyGrid.Children.Add(KeyMarker(Color.LightSkyBlue, LayoutOptions.Start), 0, 0);
            keyGrid.Children.Add(KeyLabel("Available", LayoutOptions.Start), 1, 0);
            keyGrid.Children.Add(KeyMarker(Color.IndianRed, LayoutOptions.Start), 2, 0);
            keyGrid.Children.Add(KeyLabel("Full", LayoutOptions.Start), 3, 0);
            keyGrid.Children.Add(KeyMarker(green, LayoutOptions.Start), 4, 0);
            keyGrid.Children.Add(KeyLabel("Enrolled", LayoutOptions.Start), 5, 0);
            keyGrid.Children.Add(KeyMarker(Color.LightGray, LayoutOptions.End), 6, 0);
            keyGrid.Children.Add(KeyLabel("Unavailable", LayoutOptions.End), 7, 0);

            stackCalendarSelect = new StackLayout
            {
                Margin = new Thickness(20, 20, 20, 0),
                Children =
                {
                    HeaderLabel("Club Schedule"),
                    lblErol,
                    lblPref,
                    lblStarCodes,
                    gridCalendar,
                    keyGrid
                }
            };

            // Preferences
            lblPrefDays = new Label
            {
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };

            prefStackLayout = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(20, 20, 20, 40),
                Children =
                {
                    new BoxView
                    {
                        BackgroundColor = Color.LightGray,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        HeightRequest = 1
                    },
                    HeaderLabel("Your Preferences"),
                    lblPrefDays,
                    NoteLabel("To make any changes, please contact the school.", 12)
                }
            };

            // Proceed
            SessionButton = new CustomButton
            {
                IsVisible = false,
                Text = "Proceed",
                FontFamily = fontSemiBold,
                BorderWidth = 2,
                BorderColor = blue,
                TextColor = Color.White,
                BackgroundColor = blue,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(74, 20, 74, 70),
                HeightRequest = 50,
                BorderRadius = 25
            };
            SessionButton.Clicked += BtnRunningClub_Clicked;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        SummaryGrid("Club Name", lblClubName),
                        AttachmentsStackLayout,
                        SummaryGrid("Number of Sessions", lblNumbeOfSessions),
                        SummaryGrid("Total Cost", lblTotalCost),
                        SummaryGrid("Payment Received", lblPaymentReceived),
                        balanceGrid,
                        stackRunningBalanceKey,
                        stackCalendarSelect,
                        prefStackLayout,
                        SessionButton
                    }
                }
            };
        }
        #endregion
    }
}
