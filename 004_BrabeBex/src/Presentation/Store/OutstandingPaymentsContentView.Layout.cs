/*
 * Builds a scrollable page in code with three stacked sections (orders, instalments, balances),
 * each a hidden header above a list, with a hidden empty-state label overlaid in one root grid;
 * tapped rows go to the partial class's handlers.
 */
using Xamarin.Forms;
using BrabeBex.Controls;
using BrabeBex.Models;

namespace BrabeBex.Presentation.Store
{
    public partial class OutstandingPaymentsContentView : ContentView
    {
        /// <summary>
        /// Headers, list views and the empty label start hidden; code that fills the lists must set
        /// IsVisible, or nothing but a blank screen appears.
        /// </summary>
        private Grid headerGrid;
        private StackLayout headerStack;
        private ListView listViewOutstandingPayments;
        private Grid instalmentHeaderGrid;
        /// <summary>
        /// Unlike the other two lists, this one is not created hidden; only its header grid is.
        /// </summary>
        private ListView listViewInstalmentPayments;
        private StackLayout balanceHeaderStack;
        private ListView listViewOutstandingBalances;
        /// <summary>
        /// Shares the root grid's single cell with the scroll view, so it overlays the content when
        /// shown.
        /// </summary>
        private Label lblEmpty;

        /// <summary>
        /// Row 0 of headerGrid gets no child, so the orders section in row 1 starts the visible
        /// content.
        /// </summary>
        private void InitializeComponent()
        {
            string semiBoldFont = (string)Application.Current.Resources["FontSemiBold"];

            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            headerGrid = new Grid
            {
                BackgroundColor = Color.White,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            // Outstanding orders
            var ordersSection = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(ordersSection, 1);
            Grid.SetColumn(ordersSection, 0);

            headerStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 10, 20, 0),
                Spacing = 0,
                IsVisible = false
            };
            Grid.SetRow(headerStack, 0);
            Grid.SetColumn(headerStack, 0);

            var ordersHeaderGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }
                }
            };

            var ordersTitle = new Label
            {
                Text = "Outstanding Orders",
                FontSize = 16,
                TextColor = Color.Black,
                FontFamily = semiBoldFont,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(ordersTitle, 0);
            Grid.SetColumnSpan(ordersTitle, 2);
            ordersHeaderGrid.Children.Add(ordersTitle);

            var orderNumberLabel = new Label
            {
                FontFamily = semiBoldFont,
                Text = "Order Number",
                FontSize = 13,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(orderNumberLabel, 1);
            Grid.SetColumn(orderNumberLabel, 0);
            ordersHeaderGrid.Children.Add(orderNumberLabel);

            var orderPriceLabel = new Label
            {
                FontFamily = semiBoldFont,
                Text = "Order Price",
                FontSize = 13,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(orderPriceLabel, 1);
            Grid.SetColumn(orderPriceLabel, 1);
            ordersHeaderGrid.Children.Add(orderPriceLabel);

            var ordersSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(ordersSeparator, 2);
            Grid.SetColumnSpan(ordersSeparator, 2);
            ordersHeaderGrid.Children.Add(ordersSeparator);

            headerStack.Children.Add(ordersHeaderGrid);
            ordersSection.Children.Add(headerStack);

            var ordersListStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(ordersListStack, 1);
            Grid.SetColumn(ordersListStack, 0);

            var ordersListGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            listViewOutstandingPayments = new ListView
            {
                HasUnevenRows = true,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 70,
                ItemTemplate = new DataTemplate(new OutstandingPaymentTemplate { root = this }.LoadDataTemplate)
            };
            listViewOutstandingPayments.ItemTapped += ListViewOutstandingPayments_ItemSelected;
            Grid.SetRow(listViewOutstandingPayments, 0);
            Grid.SetColumn(listViewOutstandingPayments, 0);

            ordersListGrid.Children.Add(listViewOutstandingPayments);
            ordersListStack.Children.Add(ordersListGrid);
            ordersSection.Children.Add(ordersListStack);
            headerGrid.Children.Add(ordersSection);

            // Outstanding payment instalments
            var instalmentSection = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(instalmentSection, 2);
            Grid.SetColumn(instalmentSection, 0);

            instalmentHeaderGrid = new Grid
            {
                IsVisible = false,
                Margin = new Thickness(20, 0, 20, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(3.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3.33, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3.33, GridUnitType.Star) }
                }
            };
            Grid.SetRow(instalmentHeaderGrid, 0);
            Grid.SetColumn(instalmentHeaderGrid, 0);

            var instalmentTitle = new Label
            {
                Text = "Outstanding Payment Instalments",
                FontSize = 16,
                TextColor = Color.Black,
                FontFamily = semiBoldFont,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(instalmentTitle, 0);
            Grid.SetColumnSpan(instalmentTitle, 3);
            instalmentHeaderGrid.Children.Add(instalmentTitle);

            var itemLabel = new Label
            {
                Text = "Item",
                FontSize = 13,
                TextColor = Color.Gray,
                FontFamily = semiBoldFont,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetRow(itemLabel, 1);
            Grid.SetColumn(itemLabel, 0);
            instalmentHeaderGrid.Children.Add(itemLabel);

            var instalmentsLabel = new Label
            {
                Text = "Instalments",
                FontSize = 13,
                TextColor = Color.Gray,
                FontFamily = semiBoldFont,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(instalmentsLabel, 1);
            Grid.SetColumn(instalmentsLabel, 1);
            instalmentHeaderGrid.Children.Add(instalmentsLabel);

            var totalLabel = new Label
            {
                Text = "Total",
                FontSize = 13,
                TextColor = Color.Gray,
                FontFamily = semiBoldFont,
                HorizontalTextAlignment = TextAlignment.End,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetRow(totalLabel, 1);
            Grid.SetColumn(totalLabel, 2);
            instalmentHeaderGrid.Children.Add(totalLabel);

            var instalmentSeparator = new BoxView
            {
                BackgroundColor = Color.Silver,
                HeightRequest = 1
            };
            Grid.SetRow(instalmentSeparator, 2);
            Grid.SetColumn(instalmentSeparator, 0);
            Grid.SetColumnSpan(instalmentSeparator, 3);
            instalmentHeaderGrid.Children.Add(instalmentSeparator);

            instalmentSection.Children.Add(instalmentHeaderGrid);

            listViewInstalmentPayments = new ListView
            {
                HasUnevenRows = true,
                HeightRequest = 80,
                ItemTemplate = new DataTemplate(CreateInstalmentPaymentCell)
            };
            listViewInstalmentPayments.ItemTapped += ListViewInstalmentPayments_ItemSelected;
            Grid.SetRow(listViewInstalmentPayments, 1);
            Grid.SetColumn(listViewInstalmentPayments, 0);

            instalmentSection.Children.Add(listViewInstalmentPayments);
            headerGrid.Children.Add(instalmentSection);

            // Outstanding balances
            var balanceSection = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetRow(balanceSection, 3);
            Grid.SetColumn(balanceSection, 0);

            balanceHeaderStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 10, 20, 0),
                Spacing = 0,
                IsVisible = false
            };
            Grid.SetRow(balanceHeaderStack, 0);
            Grid.SetColumn(balanceHeaderStack, 0);

            var balanceHeaderGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }
                }
            };

            var balanceTitle = new Label
            {
                Text = "Outstanding Balances",
                FontSize = 16,
                TextColor = Color.Black,
                FontFamily = semiBoldFont,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetRow(balanceTitle, 0);
            Grid.SetColumnSpan(balanceTitle, 2);
            balanceHeaderGrid.Children.Add(balanceTitle);

            var clubNameLabel = new Label
            {
                FontFamily = semiBoldFont,
                Text = "Club Name",
                FontSize = 13,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(clubNameLabel, 1);
            Grid.SetColumn(clubNameLabel, 0);
            balanceHeaderGrid.Children.Add(clubNameLabel);

            var balanceLabel = new Label
            {
                FontFamily = semiBoldFont,
                Text = "Balance",
                FontSize = 13,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.End,
                HorizontalTextAlignment = TextAlignment.End,
                BackgroundColor = Color.Transparent
            };
            Grid.SetRow(balanceLabel, 1);
            Grid.SetColumn(balanceLabel, 1);
            balanceHeaderGrid.Children.Add(balanceLabel);

            var balanceSeparator = new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.Silver,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(balanceSeparator, 2);
            Grid.SetColumnSpan(balanceSeparator, 2);
            balanceHeaderGrid.Children.Add(balanceSeparator);

            balanceHeaderStack.Children.Add(balanceHeaderGrid);
            balanceSection.Children.Add(balanceHeaderStack);

            var balanceListStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(balanceListStack, 1);
            Grid.SetColumn(balanceListStack, 0);

            var balanceListGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            listViewOutstandingBalances = new ListView
            {
                HasUnevenRows = true,
                IsVisible = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Footer = "",
                ItemTemplate = new DataTemplate(new OutstandingBalanceTemplate { root = this }.LoadDataTemplate)
            };
            listViewOutstandingBalances.ItemTapped += ListViewOutstandingBalance_ItemSelected;
            Grid.SetRow(listViewOutstandingBalances, 0);
            Grid.SetColumn(listViewOutstandingBalances, 0);

            balanceListGrid.Children.Add(listViewOutstandingBalances);
            balanceListStack.Children.Add(balanceListGrid);
            balanceSection.Children.Add(balanceListStack);
            headerGrid.Children.Add(balanceSection);

            var scrollView = new ScrollView
            {
                Content = headerGrid
            };

            lblEmpty = new Label
            {
                Text = "No Outstanding Payments Found",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                IsVisible = false
            };

            var rootGrid = new Grid();
            rootGrid.Children.Add(scrollView);
            rootGrid.Children.Add(lblEmpty);

            Content = rootGrid;
        }

    }
}
