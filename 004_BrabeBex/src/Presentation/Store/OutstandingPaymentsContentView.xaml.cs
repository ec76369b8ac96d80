/*
 * Loads a store user's outstanding payments, instalment payments and outstanding balances into
 * three list views and opens a detail page for a tapped row. The constructor starts the load,
 * which checks connectivity, shows a progress indicator, records a user-activity entry with a
 * token, then fetches the three lists one after another. Each non-null result becomes its list's
 * source, sizes the list from its count and shows its header; a null result hides that section.
 * The tap handlers disable their list while the detail page is pushed.
 */
using BrabeBex.DataAccess;
using BrabeBex.Models.Store;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.Store
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OutstandingPaymentsContentView : ContentView
    {
        /// <summary>
        /// Replaced by whatever the data-access call returns, which the loader treats as possibly
        /// null, so this initial empty collection is never displayed.
        /// </summary>
        private ObservableCollection<OutstandingPaymentModel> _outstandingPayments
            = new ObservableCollection<OutstandingPaymentModel>();
        private ObservableCollection<InstalmentPaymentModel> _instalmentPayments
            = new ObservableCollection<InstalmentPaymentModel>();

        private ObservableCollection<OutstandingBalanceModel> _outstandingBalances
        = new ObservableCollection<OutstandingBalanceModel>();
        public OutstandingPaymentsContentView()
        {
            InitializeComponent();
            // The method is async void, so the constructor returns at its first await and the
            // lists fill in later; its exceptions are caught inside and not seen here.
            GetOutstandingPayments();
        }

        private async void ListViewOutstandingPayments_ItemSelected(object sender, ItemTappedEventArgs e)
        {

            try
            {
                // Disabling the list stops further taps from pushing more pages while this push is
                // awaited; the finally block re-enables it even if building or pushing the page
                // throws.
                listViewOutstandingPayments.IsEnabled = false;
                OutstandingPaymentModel oustandingModel = e.Item as OutstandingPaymentModel;
                OutstandingPaymentsDetailPage outstandingPaymentsDetailPage = new OutstandingPaymentsDetailPage(oustandingModel);
                await Navigation.PushAsync(outstandingPaymentsDetailPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                listViewOutstandingPayments.IsEnabled = true;
            }
        }
        /// <summary>
        /// Same tap-to-detail pattern as the outstanding-payments handler, for instalment rows.
        /// </summary>
        private async void ListViewInstalmentPayments_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            try
            {
                listViewInstalmentPayments.IsEnabled = false;
                InstalmentPaymentModel instalmentPayment = e.Item as InstalmentPaymentModel;
                InstalmentPaymentDetailPage instalmentPaymentDetailPage = new InstalmentPaymentDetailPage(instalmentPayment);
                await Navigation.PushAsync(instalmentPaymentDetailPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                listViewInstalmentPayments.IsEnabled = true;
            }
        }

        /// <summary>
        /// Same tap-to-detail pattern, for outstanding-balance rows.
        /// </summary>
        private async void ListViewOutstandingBalance_ItemSelected(object sender, ItemTappedEventArgs e)
        {
            try
            {
                listViewOutstandingBalances.IsEnabled = false;
                OutstandingBalanceModel outstandingBalance = e.Item as OutstandingBalanceModel;
                OutstandingBalanceDetailPage outstandingBalanceDetailPage = new OutstandingBalanceDetailPage(outstandingBalance);
                await Navigation.PushAsync(outstandingBalanceDetailPage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                listViewOutstandingBalances.IsEnabled = true;
            }
        }
        private async void GetOutstandingPayments()
        {
            try
            {
                // Without a connection, nothing is fetched and only the connectivity alert is
                // shown.
                if (DataAccess.DataAccess.CheckConnection())
                {
                    OutstandingPaymentDataAccess paymentDataAccess = new OutstandingPaymentDataAccess();

                    DependencyService.Get<IProgressInterface>().Show("Loading...");

                    string apiControllerName = Constant.DATA_REQUEST;
                    string message = Constant.OUTSTANDING_PAYMENT_MESSAGE;
                    var UserToken = await DataAccess.DataAccess.GetToken(false);

                    // Awaited before any fetch, so a failure here skips all three loads and goes
                    // straight to the catch block.
                    await SaveUserActivityDataAccess.SaveUserActivity
                        (apiControllerName, message, UserToken, null, null);

                    _outstandingPayments = await paymentDataAccess.GetOutstandingPaymentDetails();

                    if (_outstandingPayments != null)
                    {
                        listViewOutstandingPayments.ItemsSource = _outstandingPayments;
                        // The list is given a fixed height of 70 units per row plus 10, so three
                        // payments request 3 × 70 + 10 = 220.
                        listViewOutstandingPayments.HeightRequest = 70 * _outstandingPayments.Count + 10;
                        listViewOutstandingPayments.IsVisible = true;
                        headerStack.IsVisible = true;
                        lblEmpty.IsVisible = false;
                        // Adds top spacing above the instalment section only when the
                        // outstanding-payments list is shown above it.
                        instalmentHeaderGrid.Margin = new Thickness(20, 40, 20, 0);
                    }
                    else
                    {
                        headerStack.IsVisible = false;
                        listViewOutstandingPayments.IsVisible = false;
                    }

                    // The three fetches run in sequence, so a throw here leaves the balance
                    // section unchanged from its XAML state.
                    _instalmentPayments = await new InstalmentPaymentDataAccess().FindProductsPaymentsInstalments();

                    if (_instalmentPayments != null)
                    {
                        instalmentHeaderGrid.IsVisible = true ;
                        listViewInstalmentPayments.ItemsSource = _instalmentPayments;
                        // Instalment rows are sized at 80 units each, so two instalments request 2
                        // × 80 + 10 = 170.
                        listViewInstalmentPayments.HeightRequest = 80 * _instalmentPayments.Count + 10;
                        listViewInstalmentPayments.IsVisible = true;
                    }
                    else
                    {
                        instalmentHeaderGrid.IsVisible = false;
                        listViewInstalmentPayments.IsVisible = false;
                    }

                    _outstandingBalances = await paymentDataAccess.GetOutstandingBalances();

                    if (_outstandingBalances != null)
                    {
                        balanceHeaderStack.IsVisible = true;
                        listViewOutstandingBalances.ItemsSource = _outstandingBalances;
                        listViewOutstandingBalances.HeightRequest = 70 * _outstandingBalances.Count + 10;
                        listViewOutstandingBalances.IsVisible = true;
                    }
                    else
                    {
                        balanceHeaderStack.IsVisible = false;
                        listViewOutstandingBalances.IsVisible = false;
                    }

                    // The empty label is shown only when all three results are null; an empty but
                    // non-null collection still counts as data.
                    if (_outstandingPayments == null &&
                        _instalmentPayments == null &&
                        _outstandingBalances == null)
                    {
                        lblEmpty.IsVisible = true;
                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Runs on every exit path, including the no-connection branch where Show was not
                // called.
                DependencyService.Get<IProgressInterface>().Hide();
            }


        }
    }
}
