/*
 * Declares the checkout view's controls as fields and builds them in code. The layout is a
 * four-row grid: header, amount, payment selector, then a scroll view holding payment choices,
 * new-card fields, the saved-card code entry, address fields and the confirm button. Most sections
 * start hidden, and handlers and templates elsewhere in the partial class show or hide them. The
 * card and club templates receive this view as their root. Two small factories supply separators
 * and dropdown images, because each row needs its own copy.
 */
using System;
using Framework.WebServices;
using Framework.Logging;
using Xamarin.Forms;
using BrabeBex;
using Xamarin.Forms.Xaml;
using BrabeBex.Presentation.Store;
using System.Security.Cryptography;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Settings.Abstractions;
using Plugin.Settings;
using Microsoft.AppCenter.Analytics;
using CustomEntryPCL;

namespace BrabeBex.Presentation.Store
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CheckOutContentView : ContentView
	{	
		/// <summary>
		/// Each section below the payment list starts hidden and is shown by the payment handlers.
		/// </summary>
		private StackLayout paymentListView;
		private SuaveControls.DynamicStackLayout.DynamicStackLayout listViewCardListing;
		private SuaveControls.DynamicStackLayout.DynamicStackLayout ClubsList;
		private Button addCartButton;
		private StackLayout PayPointStatckV;
		private Image imagePaypointBullet;
		private Label lblPaypointBalance;
		private Button btnPaypointTransaction;
		private StackLayout OfflinePaymentStack;
		private Image imageOfflinePaymentBullet;
		private Label lblOfflinePayment;
		private Button btnOfflinePayment;
		private StackLayout offlinePaymentMessageStack;
		private Label offlinePaymentText;
		private StackLayout addCardFieldStackView;
		private CustomEntry entryCardNumber;
		private Label lblCardType;
		private Picker pickerCardType;
		/// <summary>
		/// A label under pickerExpMonth that shows the field text. The picker sits over it in the
		/// same grid cell with transparent text.
		/// </summary>
		private Label entryExpMonth;
		private Picker pickerExpMonth;
		private Label entryExpYear;
		private Picker pickerExpYear;
		private CustomEntry entryCardHolderName;
		private CustomEntry entryCVV2;
		/// <summary>
		/// Save-card toggle for a new card; its image and CommandParameter start in the unchecked
		/// state.
		/// </summary>
		private Button btnSaveCard;
		private StackLayout AddCardCVCNumber;
		private CustomEntry entryCVV;
		private Image cardImage;
		private StackLayout stackLayoutAddressDetails;
		private CustomEntry entryAddress;
		private CustomEntry entryCity;
		private CustomEntry entryPostalCode;
		private StackLayout StackLayoutWorldPaySaveCard;
		private Button btnWorldPaySaveCard;
		private Button btnConfirm;
		private Grid navigationGrid;
		private Image imgBack;
		private Button btnBack;
		private Label headingLabel;
		/// <summary>
		/// A hidden, zero-size web view placed in the navigation grid; it takes up no visible
		/// space.
		/// </summary>
		private WebView WebViewColorDepth;
		private Label amountLabel;
		/// <summary>
		/// A transparent button used as the tappable "Select Payment Options" caption.
		/// </summary>
		private Button labelSelectPaymentOptions;
		private Button btnDropdown;

		public CheckOutContentView ()
		{
									
			// Any failure while building is only logged as a warning, so the view can end up with
			// no content and fields left null.
			try{									
			// Calls the code-built InitializeComponent in this partial class, not a XAML-generated
			// one.
			InitializeComponent ();
			
			}
			catch (Exception ex)
			{
				// Only the exception message is logged, without the stack trace.
				Xamarin.Forms.Internals.Log.Warning("Exception Message: ", ex.Message);
			}
		}

		/// <summary>
		/// Builds the whole view in code: the scroll view, navigation bar, amount and payment
		/// selector all go into one four-row grid. Everything is built before Content is set, and
		/// the fields must be assigned here because the handlers use them.
		/// </summary>
		private void InitializeComponent()
		{
			var fontSemiBold = (string)Application.Current.Resources["FontSemiBold"];
			var separatorColor = Color.FromHex("#EFEFEF");
			var fieldColor = Color.FromHex("#F6F6F6");
			var addressTextColor = Color.FromHex("#999898");

			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

			// Saved cards
			listViewCardListing = new SuaveControls.DynamicStackLayout.DynamicStackLayout
			{
				Orientation = StackOrientation.Vertical,
				Margin = new Thickness(0, 0, 0, 0),
				ItemTemplate = new DataTemplate(new CardListingTemplate { root = this }.LoadDataTemplate)
			};
			Grid.SetRow(listViewCardListing, 1);
			Grid.SetColumn(listViewCardListing, 0);
			Grid.SetColumnSpan(listViewCardListing, 2);

			ClubsList = new SuaveControls.DynamicStackLayout.DynamicStackLayout
			{
				ItemTemplate = new DataTemplate(new ClubsListTemplate { root = this }.LoadDataTemplate)
			};

			// New card option
			addCartButton = new Button
			{
				ImageSource = "UnselectedOval.png",
				Margin = new Thickness(30, 0, 0, 0),
				Padding = new Thickness(0),
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.Start
			};
			addCartButton.Clicked += Handle_Clicked;

			var useNewCardButton = new Button
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			useNewCardButton.Clicked += Handle_Clicked;

			var newCardStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Margin = new Thickness(0, 22, 0, 0),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children =
						{
							addCartButton,
							new Grid
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children =
								{
									new Label
									{
										Text = "Use New Card",
										FontFamily = fontSemiBold,
										FontSize = 17,
										Margin = new Thickness(30, 0, 0, 0),
										VerticalOptions = LayoutOptions.Center,
										VerticalTextAlignment = TextAlignment.Center
									},
									useNewCardButton
								}
							}
						}
					},
					CreateSeparator(separatorColor)
				}
			};

			// Pay point balance option
			imagePaypointBullet = new Image
			{
				Source = "UnselectedOval.png",
				Margin = new Thickness(30, 0, 0, 0),
				VerticalOptions = LayoutOptions.Center
			};
			lblPaypointBalance = new Label
			{
				FontFamily = fontSemiBold,
				FontSize = 17,
				Margin = new Thickness(30, 0, 0, 0)
			};
			btnPaypointTransaction = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent
			};
			btnPaypointTransaction.Clicked += BtnPaypoint_Clicked;

			PayPointStatckV = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					new Grid
					{
						Children =
						{
							new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								Margin = new Thickness(0, 22, 0, 0),
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children = { imagePaypointBullet, lblPaypointBalance }
							},
							btnPaypointTransaction
						}
					},
					CreateSeparator(separatorColor)
				}
			};

			// Offline payment option
			imageOfflinePaymentBullet = new Image
			{
				Source = "UnselectedOval.png",
				Margin = new Thickness(30, 0, 0, 0),
				VerticalOptions = LayoutOptions.Center
			};
			lblOfflinePayment = new Label
			{
				FontFamily = fontSemiBold,
				FontSize = 17,
				Margin = new Thickness(30, 0, 0, 0),
				Text = "Offline Payment (cash, cheque, ect.)"
			};
			btnOfflinePayment = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent
			};
			btnOfflinePayment.Clicked += OfflinePaymentBtn_Clicked;

			OfflinePaymentStack = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Children =
				{
					new Grid
					{
						Children =
						{
							new StackLayout
							{
								Orientation = StackOrientation.Horizontal,
								Margin = new Thickness(0, 22, 0, 0),
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Children = { imageOfflinePaymentBullet, lblOfflinePayment }
							},
							btnOfflinePayment
						}
					},
					CreateSeparator(separatorColor)
				}
			};

			paymentListView = new StackLayout
			{
				Children =
				{
					listViewCardListing,
					new StackLayout
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children = { ClubsList }
					},
					newCardStack,
					PayPointStatckV,
					OfflinePaymentStack
				}
			};

			offlinePaymentText = new Label
			{
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Center,
				Margin = new Thickness(30, 10, 30, 10)
			};
			offlinePaymentMessageStack = new StackLayout
			{
				IsVisible = false,
				Children = { offlinePaymentText }
			};

			// New card fields
			entryCardNumber = new CustomEntry
			{
				Placeholder = "Card Number",
				BackgroundColor = fieldColor,
				Margin = new Thickness(25, 27, 25, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				Keyboard = Keyboard.Numeric,
				HeightRequest = 50
			};
			entryCardNumber.TextChanged += CardNumber_TextChanged;

			lblCardType = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray,
				Text = "Card Type",
				Margin = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50
			};
			pickerCardType = new Picker
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Transparent
			};

			entryExpMonth = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray,
				Text = "Exp Month",
				Margin = new Thickness(5, 0, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 50
			};
			pickerExpMonth = new Picker
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Transparent
			};

			entryExpYear = new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray,
				Text = "Exp Year",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(5, 0, 0, 0),
				HeightRequest = 50
			};
			pickerExpYear = new Picker
			{
				TextColor = Color.Transparent,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			entryCardHolderName = new CustomEntry
			{
				Placeholder = "Card Holder Name",
				BackgroundColor = fieldColor,
				Margin = new Thickness(25, 27, 25, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				HeightRequest = 50
			};

			entryCVV2 = new CustomEntry
			{
				Placeholder = "CVC/CVC2",
				BackgroundColor = fieldColor,
				Margin = new Thickness(25, 0, 0, 0),
				IsPassword = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				Keyboard = Keyboard.Numeric,
				HeightRequest = 50
			};
			entryCVV2.TextChanged += CVVEntry_TextChanged;

			btnSaveCard = new Button
			{
				ImageSource = "EmptyBox.png",
				BackgroundColor = Color.Transparent,
				CommandParameter = "0"
			};

			addCardFieldStackView = new StackLayout
			{
				IsVisible = false,
				Children =
				{
					entryCardNumber,
					new Grid
					{
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Margin = new Thickness(25, 27, 25, 0),
						Children =
						{
							new StackLayout
							{
								BackgroundColor = fieldColor,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Orientation = StackOrientation.Horizontal,
								Children = { lblCardType, CreateDropDownImage() }
							},
							pickerCardType
						}
					},
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Spacing = 25,
						Margin = new Thickness(0, 27, 0, 0),
						Children =
						{
							new Grid
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Margin = new Thickness(25, 0, 0, 0),
								Children =
								{
									new StackLayout
									{
										BackgroundColor = fieldColor,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										Orientation = StackOrientation.Horizontal,
										Children = { entryExpMonth, CreateDropDownImage() }
									},
									pickerExpMonth
								}
							},
							new Grid
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Margin = new Thickness(0, 0, 25, 0),
								Children =
								{
									new StackLayout
									{
										Orientation = StackOrientation.Horizontal,
										BackgroundColor = fieldColor,
										HorizontalOptions = LayoutOptions.FillAndExpand,
										Children =
										{
											entryExpYear,
											new Button
											{
												ImageSource = "messageDropDown.png",
												BackgroundColor = Color.Transparent,
												VerticalOptions = LayoutOptions.Center,
												Margin = new Thickness(0, 0, 5, 0),
												HorizontalOptions = LayoutOptions.End
											}
										}
									},
									pickerExpYear
								}
							}
						}
					},
					entryCardHolderName,
					new StackLayout
					{
						Orientation = StackOrientation.Horizontal,
						Spacing = 15,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Margin = new Thickness(0, 20, 0, 0),
						Children =
						{
							entryCVV2,
							new StackLayout
							{
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Margin = new Thickness(0, 0, 20, 0),
								Orientation = StackOrientation.Horizontal,
								Children =
								{
									btnSaveCard,
									new Label
									{
										Text = "Save Card",
										VerticalTextAlignment = TextAlignment.Center,
										VerticalOptions = LayoutOptions.Center
									}
								}
							}
						}
					}
				}
			};

			// Saved card CVC
			entryCVV = new CustomEntry
			{
				Placeholder = "CVC/CVC2",
				IsPassword = true,
				BackgroundColor = fieldColor,
				TextColor = Color.FromHex("#AEADAD"),
				FontFamily = fontSemiBold,
				Keyboard = Keyboard.Numeric
			};
			entryCVV.TextChanged += CVVEntry_TextChanged;

			cardImage = new Image
			{
				Source = "visa.png",
				HeightRequest = 20,
				WidthRequest = 40
			};

			AddCardCVCNumber = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = false,
				Children =
				{
					new StackLayout
					{
						Margin = new Thickness(25, 0, 0, 0),
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Children =
						{
							new StackLayout
							{
								IsVisible = true,
								Orientation = StackOrientation.Horizontal,
								HorizontalOptions = LayoutOptions.FillAndExpand,
								Margin = new Thickness(0, 10, 0, 0),
								Spacing = 12,
								Children =
								{
									new StackLayout
									{
										Orientation = StackOrientation.Horizontal,
										BackgroundColor = fieldColor,
										Spacing = 10,
										Padding = new Thickness(0, 0, 10, 0),
										Children =
										{
											entryCVV,
											new Image
											{
												Source = "CardBackSide",
												HorizontalOptions = LayoutOptions.Start
											}
										}
									},
									cardImage
								}
							}
						}
					}
				}
			};

			// Address details
			entryAddress = new CustomEntry
			{
				Placeholder = "Address",
				TextColor = addressTextColor,
				BackgroundColor = fieldColor,
				Margin = new Thickness(10, 10, 10, 10),
				FontSize = 17,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				MaxLength = 50,
				HorizontalTextAlignment = TextAlignment.Start,
				HeightRequest = 50
			};

			entryCity = new CustomEntry
			{
				Placeholder = "City",
				TextColor = addressTextColor,
				BackgroundColor = fieldColor,
				Margin = new Thickness(10, 10, 10, 10),
				FontSize = 17,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				HeightRequest = 50
			};
			Grid.SetColumn(entryCity, 0);

			entryPostalCode = new CustomEntry
			{
				Placeholder = "Post Code",
				TextColor = addressTextColor,
				BackgroundColor = fieldColor,
				Margin = new Thickness(10, 10, 10, 10),
				FontSize = 17,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				HorizontalTextAlignment = TextAlignment.Start,
				HeightRequest = 50
			};
			Grid.SetColumn(entryPostalCode, 1);

			btnWorldPaySaveCard = new Button
			{
				ImageSource = "EmptyBox.png",
				BackgroundColor = Color.Transparent,
				CommandParameter = "0"
			};

			StackLayoutWorldPaySaveCard = new StackLayout
			{
				Margin = new Thickness(16, 0, 0, 0),
				Orientation = StackOrientation.Horizontal,
				IsVisible = false,
				Children =
				{
					btnWorldPaySaveCard,
					new Label
					{
						Text = "Save Card",
						VerticalTextAlignment = TextAlignment.Center,
						VerticalOptions = LayoutOptions.Center
					}
				}
			};

			stackLayoutAddressDetails = new StackLayout
			{
				IsVisible = false,
				Margin = new Thickness(20, 12, 20, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0),
				Children =
				{
					new Label
					{
						Text = "Address Detail",
						TextColor = Color.Black,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						HorizontalTextAlignment = TextAlignment.Center
					},
					entryAddress,
					entryCity,
					entryPostalCode,
					StackLayoutWorldPaySaveCard
				}
			};

			btnConfirm = new Button
			{
				Text = "Confirm & Pay",
				TextColor = Color.White,
				HeightRequest = 50,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(75, 20, 75, 112),
				CornerRadius = 25,
				BackgroundColor = Color.FromHex("#8FC54B"),
				FontFamily = fontSemiBold,
				FontSize = 18
			};

			var scrollView = new ScrollView
			{
				Content = new StackLayout
				{
					Children =
					{
						paymentListView,
						offlinePaymentMessageStack,
						addCardFieldStackView,
						AddCardCVCNumber,
						stackLayoutAddressDetails,
						btnConfirm
					}
				}
			};
			Grid.SetRow(scrollView, 3);

			var headerBackground = new BoxView
			{
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			Grid.SetRow(headerBackground, 0);
			Grid.SetRowSpan(headerBackground, 3);

			// Navigation bar
			imgBack = new Image
			{
				Source = "backButton.png",
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 30,
				BackgroundColor = Color.Transparent,
				Margin = new Thickness(20, 0, 0, 0)
			};
			Grid.SetRow(imgBack, 0);
			Grid.SetColumn(imgBack, 0);

			btnBack = new Button
			{
				IsVisible = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 30,
				BackgroundColor = Color.Transparent
			};
			Grid.SetRow(btnBack, 0);
			Grid.SetColumn(btnBack, 0);

			headingLabel = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = fontSemiBold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				Text = "Payment Options",
				TextColor = Color.FromHex("#E75158"),
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(headingLabel, 0);
			Grid.SetColumn(headingLabel, 1);

			var headerRightImage = new Image
			{
				HorizontalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 25, 0)
			};
			Grid.SetRow(headerRightImage, 0);
			Grid.SetColumn(headerRightImage, 2);

			WebViewColorDepth = new WebView
			{
				WidthRequest = 0,
				HeightRequest = 0,
				IsVisible = false
			};
			Grid.SetRow(WebViewColorDepth, 0);
			Grid.SetColumn(WebViewColorDepth, 0);

			navigationGrid = new Grid
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto }
				},
				Children = { imgBack, btnBack, headingLabel, headerRightImage, WebViewColorDepth }
			};
			Grid.SetRow(navigationGrid, 0);
			Grid.SetColumn(navigationGrid, 0);

			// Amount
			amountLabel = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				FontFamily = fontSemiBold,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.Black
			};
			var amountStack = new StackLayout
			{
				Margin = new Thickness(20, 10, 20, 0),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.Center,
				Orientation = StackOrientation.Horizontal,
				Children = { amountLabel }
			};
			Grid.SetRow(amountStack, 1);

			// Payment option selector
			labelSelectPaymentOptions = new Button
			{
				Text = "Select Payment Options",
				TextColor = Color.Black,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				HeightRequest = 50
			};
			btnDropdown = new Button
			{
				ImageSource = "messageDropDown",
				Margin = new Thickness(0, 0, 5, 0),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.Transparent,
				WidthRequest = 20
			};
			var selectPaymentStack = new StackLayout
			{
				Margin = new Thickness(25, 10, 25, 0),
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Children = { labelSelectPaymentOptions, btnDropdown }
			};
			Grid.SetRow(selectPaymentStack, 2);

			var rootGrid = new Grid
			{
				Margin = new Thickness(0),
				Padding = new Thickness(0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
				},
				Children = { scrollView, headerBackground, navigationGrid, amountStack, selectPaymentStack }
			};

			Content = rootGrid;
		}

		/// <summary>
		/// Returns a new one-pixel line on every call, because a view can have only one parent.
		/// </summary>
		private static BoxView CreateSeparator(Color color)
		{
			// Every call returns the same settings: a 1-unit line with a 22-unit top margin,
			// aligned to the top.
			return new BoxView
			{
				BackgroundColor = color,
				HeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(0, 22, 0, 0),
				VerticalOptions = LayoutOptions.Start
			};
		}

		/// <summary>
		/// A new image per call, since each dropdown field needs its own child.
		/// </summary>
		private static Image CreateDropDownImage()
		{
			// A 20-unit-wide image aligned to the end of its horizontal stack, so it sits at the
			// right edge of the field.
			return new Image
			{
				Source = "messageDropDown.png",
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 0, 5, 0),
				HorizontalOptions = LayoutOptions.End,
				WidthRequest = 20
			};
		}
    }
}
