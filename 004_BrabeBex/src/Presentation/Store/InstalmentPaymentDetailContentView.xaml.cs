/*
 * Shows the instalments of one payment plan in a list and lets the user add a single instalment to
 * the shopping cart. The plan and its instalment list live in static fields. The parameterless
 * constructor therefore reuses whatever an earlier instance left there and refetches it, while the
 * other constructor replaces both. LoadInstalmentDetails binds the list and disables instalments
 * already in Global.cartListing. Item_Clicked checks the app version, disables the chosen
 * instalment, and then either opens a part-pay popup or calls AddToBasket. AddToBasket appends a
 * cart entry and refreshes the cart tab badge.
 */
using System;
using System.Linq;
using BottomBar.XamarinForms;
using BrabeBex.Controls;
using BrabeBex.DataAccess;
using BrabeBex.Helpers;
using BrabeBex.Models.Store;
using BrabeBex.Presentation.ClubsAndTrips;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BrabeBex.Presentation.Store
{
    public partial class InstalmentPaymentDetailContentView : ContentView
    {
        /// <summary>
        /// Both fields are static and shared by every instance, so the parameterless constructor
        /// depends on values stored by an earlier instance.
        /// </summary>
        private static InstalmentPaymentModel _PaymentInstalment = new InstalmentPaymentModel();
        private static System.Collections.Generic.List<InstalmentDetailModel> _InstalmentDetails = new System.Collections.Generic.List<InstalmentDetailModel>();

        public InstalmentPaymentDetailContentView()
        {
            InitializeComponent();
            listViewInstalmentDetails.ItemSelected += ListViewInstalmentDetails_ItemSelected;

            // ReloadInstalmentDetails is async void, so the constructor returns before the fetch
            // finishes and the list is bound later.
            ReloadInstalmentDetails();
        }

        public InstalmentPaymentDetailContentView(InstalmentPaymentModel paymentInstalment)
        {
            InitializeComponent();
            listViewInstalmentDetails.ItemSelected += ListViewInstalmentDetails_ItemSelected;

            _PaymentInstalment = new InstalmentPaymentModel();
            _InstalmentDetails = new System.Collections.Generic.List<InstalmentDetailModel>();

            _PaymentInstalment = paymentInstalment;

            // Copies the plan's details into the static list and flags only the final one as
            // IsLastItem; with three details, only index 2 gets the flag. An empty details list
            // leaves the list empty, so LoadInstalmentDetails shows lblEmpty.
            for (int i = 0; i < _PaymentInstalment.InstalmentDetails.Count; i++)
            {
                if ((i + 1) == _PaymentInstalment.InstalmentDetails.Count)
                {
                    _PaymentInstalment.InstalmentDetails[i].IsLastItem = true;
                }
                _InstalmentDetails.Add(_PaymentInstalment.InstalmentDetails[i]);
            }

            LoadInstalmentDetails();
        }

        private void LoadInstalmentDetails()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                if (_PaymentInstalment != null && _InstalmentDetails.Count > 0)
                {
                    // All is used only for its side effect; because the lambda returns true, it
                    // visits every item and re-enables each one before the cart is checked.
                    _InstalmentDetails.All(x => { x.IsItemEnabled = true; return true; });

                    //disable instalments which have already been added to cart
                    if (Global.cartListing.Count > 0)
                    {
                        // Disables every instalment whose PaymentInstalmentID matches a cart
                        // entry's InstalmentID, so an instalment already in the basket cannot be
                        // picked again.
                        foreach (ProductInCartModel cartItem in Global.cartListing)
                        {
                            for (int i = 0; i < _InstalmentDetails.Count; i++)
                            {
                                if (_InstalmentDetails[i].PaymentInstalmentID == cartItem.InstalmentID)
                                {
                                    _InstalmentDetails[i].IsItemEnabled = false;
                                }
                            }
                        }
                    }

                    listViewInstalmentDetails.ItemsSource = _InstalmentDetails;

                    listViewInstalmentDetails.IsVisible = true;
                    contentStack.IsVisible = true;
                }
                else
                {
                    // Reached when there is no plan or no instalments; the list and contentStack
                    // keep the visibility they already had.
                    lblEmpty.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }


        private async void ReloadInstalmentDetails()
        {
            try
            {
                DependencyService.Get<IProgressInterface>().Show("Loading...");
                // Refetches only when the static list already holds items; otherwise
                // LoadInstalmentDetails falls through to the empty label.
                if (_PaymentInstalment != null && _InstalmentDetails.Count > 0)
                {
                    var instalments = await new InstalmentPaymentDataAccess().FindProductsPaymentsInstalments();
                    // Matches the fetched plans by InstalmentGuid. If none matches, the list stays
                    // empty and the view shows lblEmpty.
                    var paymentInstalment = instalments.Where(x => x.InstalmentGuid == _PaymentInstalment.InstalmentGuid).FirstOrDefault();
                    _InstalmentDetails = new System.Collections.Generic.List<InstalmentDetailModel>();
                    if (paymentInstalment != null)
                    {
                        foreach (var item in paymentInstalment.InstalmentDetails)
                        {
                            _InstalmentDetails.Add(item);
                        }
                    }
                }

                // LoadInstalmentDetails shows and hides the progress indicator itself, and the
                // finally block below hides it again.
                LoadInstalmentDetails();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }        

        private void ListViewInstalmentDetails_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection stops a tapped row from staying highlighted and lets the same
            // row raise the event again.
            listViewInstalmentDetails.SelectedItem = null;
        }

        private async void Item_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Continues only when the check returns true; false shows the alert and stops
                // before anything is changed.
                bool newVersionAvailable = await Global.CheckParentAppMinimumVersion();

                if (newVersionAvailable == false)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "You are not currently using the latest version of the MyChildAtSchool App. Please go to your app store and download the latest version before you can continue to make any online payments", Constant.OK_Message);
                    return;
                }

                Button button = (Button)sender;

                InstalmentDetailModel instalment = new InstalmentDetailModel();

                // Matches by comparing the string forms of PaymentInstalmentID and the button's
                // CommandParameter. If nothing matches, instalment stays a new default model,
                // which AddToBasket rejects unless its ProductID is above zero.
                for (int i = 0; i < _InstalmentDetails.Count; i++)
                {
                    if (_InstalmentDetails[i].PaymentInstalmentID.ToString() == button.CommandParameter.ToString())
                    {
                        instalment = _InstalmentDetails[i];
                        instalment.IsItemEnabled = false;
                        _InstalmentDetails[i].IsItemEnabled = false;
                    }
                }

                listViewInstalmentDetails.ItemsSource = _InstalmentDetails;

                // A part-pay instalment whose Amount exceeds MinPaymentAmount goes to the popup;
                // for example, Amount 100 with a minimum of 20 opens it, while Amount 20 with a
                // minimum of 20 goes straight to the basket.
                if (instalment.IsPartPay && instalment.Amount > instalment.MinPaymentAmount)
                {
                    await PopupNavigation.PushAsync(new SelectClubEnrolmentPopUpView(instalment));
                }
                else
                {
                    AddToBasket(instalment);
                }              
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                await Application.Current.MainPage.DisplayAlert("", ex.Message, "OK");
            }
        }

        private async void AddToBasket(InstalmentDetailModel instalment)
        {
            if (instalment.ProductID > 0)
            {
                ProductInCartModel newInstalment = new ProductInCartModel();
                // The global counter is incremented first, so each new cart entry gets the next
                // index.
                Global.cartIndex++;
                newInstalment.Index = Global.cartIndex;
                newInstalment.ItemId = instalment.ProductID.ToString();

                // Builds the name as ItemName, then " (Part Paid) " for part-pay or a single space
                // otherwise, then InstalmentName; "Trip" with "Term 1" gives "Trip Term 1".
                // ProductDetail repeats the same string.
                newInstalment.ProductName = _PaymentInstalment.ItemName + (instalment.IsPartPay ? " (Part Paid) " : " ") + instalment.InstalmentName;
                newInstalment.ProductDetail = _PaymentInstalment.ItemName + (instalment.IsPartPay ? " (Part Paid) " : " ") + instalment.InstalmentName;

                newInstalment.Price = instalment.Amount;

                newInstalment.IsOfflinePaymentEnabled  = instalment.IsOfflinePaymentEnabled.ToString();

                newInstalment.ProductCount = 1;

                newInstalment.IsItemOfTypeProduct = _PaymentInstalment.ItemType == "Product";
                newInstalment.IsItemOfTypeClubsAndTrips = _PaymentInstalment.ItemType == "Club";

                // TypeId is 1 for "Product" and 3 for every other ItemType, including "Club".
                newInstalment.TypeId = _PaymentInstalment.ItemType == "Product" ? 1 : 3;

                newInstalment.InstalmentID = instalment.PaymentInstalmentID;

                newInstalment.StudentId = instalment.StudentID.ToString();

                newInstalment.HideClubTimer = 1;

                newInstalment.IsPartPay = instalment.IsPartPay;

                LogHelper.LogCartListWillAddItem(newInstalment, "InstallPaymentDetailContentView - AddToBasket");
                Global.cartListing.Add(newInstalment);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(" ", "Instalment could not be added to basket.", Constant.OK_Message);
            }

            // Resets the badge on the third bottom-bar tab to zero and then sets it to the cart
            // count; this also runs when the instalment was rejected.
            Global.bottomBarPage.Children[2].SetBadgeCount(0);
            Global.bottomBarPage.Children[2].SetBadgeCount(Global.cartListing.Count);
        }
    }
}
