/*
 * Tests for the school shop, basket and checkout, run as Sarah, with server stock, balances,
 * ledger and saved cards read back from State. Rows that the screen text cannot reach by a plain
 * tap, such as product pictures, popup rows and row buttons, are found through the Xamarin.Forms
 * element tree by TapOver. Choose does the same for pickers. Both run on the host's main loop and
 * wait for it to go idle before reading the screen. Card payments fail until a test sets
 * State.CardPaymentsSucceed. The PayBasket helpers reach the payment page the same way each time,
 * and each test waits up to PaymentPage for the result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// The school shop, basket and payments, from the app's start, as Sarah at Brookfield.
    /// </summary>
    public class StoreTests : AppTestBase
    {
        /// <summary>
        /// The time allowed for a payment's result page, which appears only after the card flow
        /// finishes in the background.
        /// </summary>
        static readonly TimeSpan PaymentPage = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Returns straight after Add, without waiting for the dashboard; OpenMenu is the next step
        /// in every caller.
        /// </summary>
        string SignInAsSarah()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            return Phone.Tap("Add");
        }

        /// <summary>Sarah puts the shop's Book Bag in the basket.</summary>
        void BookBagInBasket()
        {
            // Afterwards the shop page is still shown with one Book Bag in the basket, which later
            // steps rely on.
            SignInAsSarah();
            OpenMenu("School Shop");
            TapOver("Book Bag");
            Phone.Tap("Add to Basket");
        }

        /// <summary>Taps the area a text-less button lays over the text (a product's picture, a popup's row), or the
        /// named button nearest the text (a list row's own button).</summary>
        string TapOver(string text, string buttonText = "")
        {
            Phone.MainLoop.Invoke(() =>
            {
                // Popups are searched top-most first, then the innermost page actually shown, so
                // text on an open popup wins over the page beneath it.
                var pages = PopupNavigation.Instance.PopupStack.Cast<Element>().Reverse().Append(Shown(Phone.App.MainPage));
                // First throws if no visible label starts with the text, which fails the test at
                // this point.
                var label = pages.SelectMany(All).OfType<Label>().First(l => l.IsVisible && l.Text?.StartsWith(text) == true);
                // Walks outwards from the label, searching each ancestor's whole subtree. The
                // closest enclosing container with a visible button of the given text (an empty
                // string for text-less ones) wins. If none is found, nothing is clicked and the
                // unchanged screen is returned.
                for (Element e = label; e != null; e = e.Parent)
                    if (All(e).OfType<Button>().FirstOrDefault(b => (b.Text ?? "") == buttonText && b.IsVisible) is { } button)
                    {
                        button.SendClicked();
                        return;
                    }
            });
            Phone.WaitIdle();
            return Phone.Screen();
        }

        /// <summary>Chooses the item in the shown picker that lists it.</summary>
        string Choose(string item)
        {
            // Only the shown page is searched, not popups. The first visible picker listing the
            // item gets it as SelectedItem, which raises the same change a user's choice would.
            Phone.MainLoop.Invoke(() => All(Shown(Phone.App.MainPage)).OfType<Picker>().First(p => p.IsVisible && p.Items.Contains(item)).SelectedItem = item);
            Phone.WaitIdle();
            return Phone.Screen();
        }

        /// <summary>
        /// Unwraps tabs, flyout detail and navigation stacks recursively, down to the page actually
        /// displayed.
        /// </summary>
        static Page Shown(Page page) => page switch
        {
            TabbedPage tabs => Shown(tabs.CurrentPage),
            FlyoutPage flyout => Shown(flyout.Detail),
            NavigationPage nav => Shown(nav.CurrentPage),
            _ => page
        };

        /// <summary>The element and what it shows, list rows included.</summary>
        static IEnumerable<Element> All(Element e) => e.LogicalChildren.SelectMany(All).Prepend(e)
            .Concat(e is ListView list ? ((IEnumerable<Cell>)list.TemplatedItems).OfType<ViewCell>().SelectMany(c => All(c.View)) : Enumerable.Empty<Element>());

        [Fact]
        public void ShopFiltersByCategoryAndAddsAVariationToTheBasket()
        {
            SignInAsSarah();
            var screen = OpenMenu("School Shop");
            Assert.Contains("Book Bag", screen);
            // The filter opens from an image button, tapped by its image file name.
            Phone.Tap("Filter2.png");
            // Category rows carry the count of products in brackets; applying Donations hides the
            // Book Bag.
            Phone.Tap("Donations (1)");
            screen = Phone.Tap("Apply");
            Assert.Contains("School Fund Donation", screen);
            Assert.DoesNotContain("Book Bag", screen);
            Phone.Tap("Filter2.png");
            // Clearing the filter brings the full product list back before the next step.
            Phone.Tap("Clear All");

            screen = TapOver("PE Kit");
            Assert.Contains("House T-shirt and navy shorts.", screen);
            screen = Phone.Tap("Add to Basket");
            // The variation list offers Age 9-10 but not Age 7-8.
            Assert.Contains("Age 9-10", screen);
            Assert.DoesNotContain("Age 7-8", screen);
            // The variation row has no text button, so it is picked through the area laid over its
            // label.
            TapOver("Age 9-10");
            Phone.Tap("Add");
            screen = Phone.Tap("Basket");
            Assert.Contains("PE Kit (Age 9-10)", screen);
            Assert.Contains("£13.50", screen);
        }

        [Fact]
        public void BasketChangesQuantityRemovesAndClears()
        {
            BookBagInBasket();
            TapOver("School Fund Donation");
            Phone.Tap("Add to Basket");
            Phone.Type("#entryPriceAmount", "5");
            Phone.Tap("Add to Basket");
            Phone.Tap("Basket");
            // The first "+" raises the Book Bag to two: 2 × £6.50 + £5.00 donation = £18.00.
            var screen = Phone.Tap("+");
            Assert.Contains("£18.00", screen);
            screen = Phone.Tap("+");
            // A third Book Bag goes over the purchase limit and is refused with an alert.
            Assert.Contains("You've reached the maximum amount you can purchase.", screen);
            Phone.Answer("OK");

            // The text-less button over the Book Bag row removes it after a Yes, leaving only the
            // £5.00 donation.
            TapOver("Book Bag");
            screen = Phone.Answer("Yes");
            Assert.DoesNotContain("Book Bag", screen);
            Assert.Contains("School Fund Donation", screen);
            Assert.Contains("£5.00", screen);
            screen = Phone.Tap("Clear Basket");
            Assert.Contains("No Item Available", screen);
            Assert.Contains("£0.00", screen);

            // A product the school has run out of is not put in the empty basket.
            State.School("100234").Products.First(p => p.ID == 301).Stock = 0;
            Phone.Tap("My Child");
            OpenMenu("School Shop");
            TapOver("Book Bag");
            Assert.Contains("You've reached the maximum amount you can purchase.", Phone.Tap("Add to Basket"));
            Phone.Answer("OK");
            Assert.Contains("No Item Available", Phone.Tap("Basket"));
        }

        [Fact]
        public void BasketStaysWhenTheSwitchToAnotherSchoolsPupilIsNotMade()
        {
            BookBagInBasket();
            Phone.Tap("My Child");
            Phone.Tap("menu");
            Phone.Tap("#btnSwitchChild");
            Phone.Tap("Jack Collins");
            // Switching to a pupil at another school warns that the basket will be cleared, then
            // asks to change the user profile. Answering No cancels the switch and keeps the
            // basket.
            Assert.Contains("Changing school will clear your basket.", Phone.Tap("Select"));
            Assert.Contains("User profile will change to user 'Mrs Sarah Collins'", Phone.Answer("Yes"));
            Phone.Answer("No");
            Phone.Back();
            Assert.Contains("Book Bag", Phone.Tap("Basket"));
        }

        [Fact]
        public void SavedCardIsDeclinedUntilTheProviderPays()
        {
            BookBagInBasket();
            PayBasketWithSavedCard();
            var screen = Phone.WaitUntil(s => s.Contains("Payment Status"), PaymentPage);
            // A declined saved-card payment empties the basket anyway, but the stock stays at 25.
            Assert.Contains("There has been a problem whilst paying for your order", screen);
            screen = Phone.Answer("OK");
            Assert.Contains("No Item Available", screen);
            Assert.Equal(25, BookBags);

            // From here the server accepts card payments, and the same purchase takes one Book Bag
            // from stock.
            State.CardPaymentsSucceed = true;
            Phone.Tap("My Child");
            OpenMenu("School Shop");
            TapOver("Book Bag");
            Phone.Tap("Add to Basket");
            PayBasketWithSavedCard();
            screen = Phone.WaitUntil(s => s.Contains("Order Placed Successfully"), PaymentPage);
            Assert.Contains("6.50", screen);
            Assert.Equal(24, BookBags);
        }

        [Fact]
        public void DinnerMoneyTopUpIsPaidFromPayPoint()
        {
            SignInAsSarah();
            var screen = OpenMenu("Dinner Money");
            Assert.Contains("£47.20", screen);
            // On a phone whose numbers take a decimal comma, the point typed is still the decimal point.
            var culture = Phone.MainLoop.Invoke(() => CultureInfo.CurrentCulture);
            var decimalComma = (CultureInfo)culture.Clone();
            decimalComma.NumberFormat.NumberDecimalSeparator = ",";
            decimalComma.NumberFormat.NumberGroupSeparator = ".";
            Phone.MainLoop.Invoke(() => CultureInfo.CurrentCulture = decimalComma);
            // "10.00" is typed with a point under a decimal-comma culture, and the basket shows
            // "£10,00", i.e. ten pounds, not a thousand.
            Phone.Type("Deposit Amount", "10.00");
            screen = Phone.Tap("Add To Basket");
            Phone.MainLoop.Invoke(() => CultureInfo.CurrentCulture = culture);
            Assert.Contains("Dinner Money Deposit for", screen);
            Assert.Contains("£10,00", screen);
            PayBasketFromPayPoint();

            Phone.Tap("My Child");
            // The balance rises by the deposit: £47.20 + £10.00 = £57.20.
            Assert.Contains("£57.20", OpenMenu("Dinner Money"));
            // The balance shown on the profile falls from its seeded £45.00 by the £10.00 paid:
            // £35.00.
            Assert.Contains("(£35.00)", Phone.Tap("Profile"));
        }

        [Fact]
        public void OutstandingOrderAndInstalmentArePaid()
        {
            SignInAsSarah();
            var screen = OpenMenu("Outstanding Payments");
            // The order row shows its number, pupil and amount due with a space after the pound
            // sign.
            Assert.Contains("ORD-885 | Oliver Collins | £ 5.00", screen);
            Assert.Contains("Yearbook and Class Photo Pack | Next Payment Amount: £ 10.00", screen);
            Assert.Contains("Breakfast Club", screen);
            Phone.Tap("ORD-885");
            screen = Phone.Tap("Pay By Card");
            Assert.Contains("£5.00", screen);
            Phone.Tap("Confirm & Pay");
            // The card confirmation is an alert, and the success page appears once it is answered.
            Assert.Contains("Order Placed Successfully", Phone.Answer("OK"));

            Phone.Tap("My Child");
            screen = OpenMenu("Outstanding Payments");
            Assert.DoesNotContain("ORD-885", screen);
            Phone.Tap("Yearbook and Class Photo Pack");
            screen = Phone.Tap("Add To Basket");
            // Adding the instalment puts exactly one item in the basket, counted in the Basket
            // tab's label.
            Assert.Contains("Basket (1)", screen);
            PayBasketFromPayPoint();

            Phone.Tap("My Child");
            OpenMenu("Outstanding Payments");
            screen = Phone.Tap("Yearbook and Class Photo Pack");
            Assert.Contains("Instalment 2 | Paid", screen);
            // Sums every ledger entry posted to this account key on the server after the
            // instalment payment.
            Assert.Equal(30m, State.Seed.Ledger.Where(l => l.Account == "paypoint:5001").Sum(l => l.Amount));
        }

        [Fact]
        public void OrderHistoryAndPayPointBarcodeOnTheProfile()
        {
            SignInAsSarah();
            var screen = Phone.Tap("Profile");
            Assert.Contains("(£45.00)", screen);
            screen = Phone.Tap("#btnPaypointBalance");
            // The balance popup shows the account's barcode number, and it must be closed before
            // the next tap.
            Assert.Contains("982631002340005001", screen);
            Phone.Tap("Close");

            screen = Phone.Tap("#btnOrderHistory");
            Assert.Contains("Order No: ORD-885 | Awaiting Payment", screen);
            Assert.Contains("Order No: ORD-882 | Completed", screen);
            // The first "View Order Detail" row opens the completed order's lines with price and
            // quantity.
            screen = Phone.Tap("View Order Detail");
            Assert.Contains("Christmas Raffle Ticket | £1.00 | Qty : 5", screen);
        }

        [Fact]
        public void InstalmentPaidOutOfTurnLeavesTheNextPaymentShown()
        {
            SignInAsSarah();
            OpenMenu("Outstanding Payments");
            Phone.Tap("Yearbook and Class Photo Pack");
            // Adds the third instalment through its own row's "Add To Basket" button, found next
            // to its label, while the second is still unpaid.
            TapOver("Instalment 3", "Add To Basket");
            PayBasketFromPayPoint();

            Phone.Tap("My Child");
            var screen = OpenMenu("Outstanding Payments");
            // Paying out of turn leaves the next payment at £10.00, the second instalment's
            // amount.
            Assert.Contains("Yearbook and Class Photo Pack | Next Payment Amount: £ 10.00", screen);
        }

        [Fact]
        public void BasketPaidOfflineOrFromADinnerBalance()
        {
            BookBagInBasket();
            Phone.Tap("Basket");
            Phone.Tap("Checkout");
            // Tapping the balance option first is needed before the other payment methods can be
            // chosen.
            Phone.Tap("Use PayPoint Balance");
            Phone.Tap("Offline Payment (cash, cheque, ect.)");
            var screen = Phone.Tap("Confirm & Pay");
            Assert.Contains("Your order has been placed. Please pay the school office.", screen);
            Assert.Contains("Order Placed Successfully", Phone.Answer("OK"));
            // An offline order is placed and takes stock at once, although it is still unpaid.
            Assert.Equal(24, BookBags);
            // Remembers the new order's number so it can be opened later from Outstanding
            // Payments.
            var offline = State.Seed.Orders.Last().Number;

            Phone.Tap("My Child");
            OpenMenu("School Shop");
            TapOver("School Fund Donation");
            Phone.Tap("Add to Basket");
            Phone.Type("#entryPriceAmount", "5");
            Phone.Tap("Add to Basket");
            Phone.Tap("Basket");
            Phone.Tap("Checkout");
            screen = Phone.Tap("Use PayPoint Balance");
            // The offline option is not offered for this basket.
            Assert.DoesNotContain("Offline Payment", screen);
            Phone.Tap("Use existing dinner balance (£47.20)");
            screen = Phone.Tap("Confirm & Pay");
            Assert.Contains("Thank you, your order has been paid.", screen);
            Phone.Answer("OK");

            Phone.Tap("My Child");
            // Paying £5.00 from the dinner balance leaves £47.20 − £5.00 = £42.20.
            Assert.Contains("£42.20", OpenMenu("Dinner Money"));
            screen = OpenMenu("Outstanding Payments");
            // The unpaid offline order appears under Outstanding Payments and lists the Book Bag.
            Assert.Contains("Book Bag", Phone.Tap(offline));
        }

        [Fact]
        public void NewCardIsSavedAndASavedCardDeleted()
        {
            State.CardPaymentsSucceed = true;
            BookBagInBasket();
            Phone.Tap("Basket");
            Phone.Tap("Checkout");
            Phone.Tap("Use PayPoint Balance");
            Phone.Tap("Use New Card");
            Phone.Type("Card Number", "4000056655665556");
            // The expiry month and year are pickers, so they are set through Choose.
            Choose("Sep");
            Choose("2030");
            Phone.Type("Card Holder Name", "Mrs S Collins");
            Phone.Type("CVC/CVC2", "321");
            // "Save Card" has no button text of its own, so its switch is reached through its
            // label.
            TapOver("Save Card");
            Phone.Type("Address", "1 Mill Lane");
            Phone.Type("City", "Leeds");
            Phone.Type("Post Code", "LS1 4AB");
            Phone.Tap("Confirm & Pay");
            Phone.WaitUntil(s => s.Contains("Order Placed Successfully"), PaymentPage);
            // Saving stores the new card on the server by its last four digits.
            Assert.Contains("5556", string.Join(",", State.Seed.Cards.Select(c => c.Last4)));

            Phone.Tap("My Child");
            OpenMenu("School Shop");
            TapOver("Book Bag");
            Phone.Tap("Add to Basket");
            Phone.Tap("Basket");
            Phone.Tap("Checkout");
            var screen = Phone.Tap("Use PayPoint Balance");
            Assert.Contains("VISA ending in 5556", screen);
            // The delete icon tapped is the first one shown.
            screen = Phone.Tap("cancel.png");
            Assert.Contains("Are you sure you want to delete this card?", screen);
            Assert.Contains("Card has been removed successfully", Phone.Answer("Yes"));
            Phone.Answer("OK");
            // The order is checked too: afterwards this contact's remaining cards are the two
            // shown, and the new card is one of them.
            Assert.Equal(new[] { "4444", "5556" }, State.Seed.Cards.Where(c => c.ContactID == 5001).Select(c => c.Last4));
        }

        [Fact]
        public void AnAppBelowTheMinimumVersionCannotBuy()
        {
            const string Outdated = "You are not currently using the latest version of the MyChildAtSchool App.";
            BookBagInBasket();
            // The current minimum is kept so it can be lowered again partway through the test.
            var current = State.MinimumAppVersion;
            State.MinimumAppVersion = "99.0";

            TapOver("School Fund Donation");
            Phone.Tap("Add to Basket");
            Phone.Type("#entryPriceAmount", "5");
            Assert.Contains(Outdated, Phone.Tap("Add to Basket"));
            Phone.Answer("OK");
            Phone.Tap("My Child");
            OpenMenu("Dinner Money");
            Phone.Type("Deposit Amount", "10");
            Assert.Contains(Outdated, Phone.Tap("Add To Basket"));
            Phone.Answer("OK");

            // With the minimum restored, the basket can reach checkout. It is raised again just
            // before paying, so the check at Confirm & Pay fails on its own.
            State.MinimumAppVersion = current;
            Assert.Contains("Basket (1)", Phone.Tap("Basket"));
            Phone.Tap("Checkout");
            State.MinimumAppVersion = "99.0";
            Assert.Contains(Outdated, Phone.Tap("Confirm & Pay"));
            // The failed version check empties the basket and takes no stock, which stays at 25.
            Assert.Contains("No Item Available", Phone.Answer("OK"));
            Assert.Equal(25, BookBags);
        }

        [Fact]
        public void DepositAndPartPaymentStartPlansThatArePaidOff()
        {
            SignInAsSarah();
            OpenMenu("School Shop");
            TapOver("Yearbook and Class Photo Pack");
            // This product needs consent before it can be added; the chosen answer gives it, and a
            // deposit is added instead of the full price.
            Assert.Contains("Consent Required", Phone.Tap("Add to Basket"));
            Phone.Answer("Yes I give Consent");
            Phone.Tap("Add Deposit");
            Phone.Back();
            TapOver("Guitar Lessons (Spring Term)");
            Phone.Tap("Add to Basket");
            Phone.Tap("Part-Pay");
            Phone.Type("#entryPriceAmount", "20");
            Phone.Tap("Add to Basket");
            var screen = Phone.Tap("Basket");
            Assert.Contains("Yearbook and Class Photo Pack (Deposit)", screen);
            Assert.Contains("Guitar Lessons (Spring Term) (Part Payment)", screen);
            // The basket total is the deposit plus the £20 part payment: £30.00, so the deposit is
            // £10.00.
            Assert.Contains("£30.00", screen);
            PayBasketFromPayPoint();

            Phone.Tap("My Child");
            // After the £20 part payment, £70.00 of the lessons is still outstanding.
            Assert.Contains("Guitar Lessons (Spring Term) | Next Payment Amount: £ 70.00", OpenMenu("Outstanding Payments"));
            Phone.Tap("Guitar Lessons (Spring Term)");
            screen = Phone.Tap("Add To Basket");
            // The amount field is found by its "£0.00" placeholder. A further £15 leaves £70 − £15
            // = £55.
            Phone.Type("£0.00", "15");
            Phone.Tap("OK");
            PayBasketFromPayPoint();
            Phone.Tap("My Child");
            Assert.Contains("Guitar Lessons (Spring Term) | Next Payment Amount: £ 55.00", OpenMenu("Outstanding Payments"));
        }

        [Fact]
        public void RunningBalanceSessionsBookedAfterAQuickCheckoutTopUp()
        {
            var club = State.School("100234").Clubs.First(k => k.ID == 521);
            // The first two club sessions after today that are not yet booked, taken from the
            // server's session list so the calendar days tapped are real sessions.
            var days = SchoolServer.Derived.Sessions(State.School("100234"), club)
                .Where(d => d > DateTime.Today && !Booked(d)).Take(2).ToList();
            SignInAsSarah();
            OpenMenu("Outstanding Payments");
            Phone.Tap("Breakfast Club");
            Phone.Tap("Breakfast session (A)");
            Phone.Tap(days[0].Day.ToString());
            // The calendar pages to the next month only when the second session falls in a
            // different month from the first.
            if (days[1].Month != days[0].Month)
                Phone.Tap(">");
            Phone.Tap(days[1].Day.ToString());
            TopUpByCard();
            Phone.WaitUntil(s => s.Contains("Payment Status"), PaymentPage);
            // The first top-up is declined because card payments still fail, and answering the
            // alert returns to the club's detail page.
            Assert.Contains("Breakfast Club (OutstandingBalanceDetailPage)", Phone.Answer("OK"));

            State.CardPaymentsSucceed = true;
            TopUpByCard();
            Phone.WaitUntil(s => s.Contains("Order Placed Successfully"), PaymentPage);
            // After a successful top-up both picked days are booked, and not merely held.
            Assert.True(Booked(days[0]) && Booked(days[1]));
            Assert.Contains("Breakfast Club (OutstandingBalanceDetailPage)", Phone.Tap("Done"));
            Assert.Contains("Breakfast Club | Number of Sessions: 8 | £6.00", OpenMenu("Outstanding Payments"));
        }

        void TopUpByCard()
        {
            // Booking asks for a top-up of at least £10 first. The current balance is £4.00 on
            // both calls, so the declined top-up changed nothing.
            var screen = Phone.Tap("#SessionButton");
            Assert.Contains("Please top up at least £10", screen);
            screen = Phone.Answer("Top up");
            Assert.Contains("Top Up Breakfast Club", screen);
            Assert.Contains("Current balance: £4.00", screen);
            Phone.Type("CVC/CVC2", "123");
            Phone.Type("Address", "1 Mill Lane");
            Phone.Type("City", "Leeds");
            Phone.Type("Postal Code", "LS1 4AB");
            Phone.Tap("Confirm & Pay");
        }

        [Fact]
        public void WorldPayPageDeclinesUntilTheProviderPays()
        {
            // This school setting sends card payments through a hosted payment page instead of the
            // saved-card flow.
            State.School("100234").Settings["IsWorldPayEnabled"] = "True";
            BookBagInBasket();
            PayBasketWithSavedCard();
            var screen = Phone.WaitUntil(s => s.Contains("Payment Status"), PaymentPage);
            Assert.Contains("Your payment was declined by the card provider.", screen);
            // Unlike the saved-card decline earlier, this decline keeps the Book Bag in the
            // basket, so checkout can be retried at once.
            Assert.Contains("Book Bag", Phone.Answer("OK"));

            State.CardPaymentsSucceed = true;
            Phone.Tap("Checkout");
            Phone.Tap("Use PayPoint Balance");
            Phone.Tap("VISA ending in 4242");
            Phone.Type("Address", "1 Mill Lane");
            Phone.Type("City", "Leeds");
            Phone.Type("Post Code", "LS1 4AB");
            Phone.Tap("Confirm & Pay");
            Phone.WaitUntil(s => s.Contains("Order Placed Successfully"), PaymentPage);
            Assert.Equal(24, BookBags);
        }

        /// <summary>
        /// Asks the server's derived bookings for this club and account. Held bookings are not
        /// counted, and the date is resolved the same way the session days were.
        /// </summary>
        bool Booked(DateTime day) => SchoolServer.Derived.Bookings(State, "100234", 521, 7001).Any(b => !b.Held && SchoolServer.Dates.Resolve(b.Date) == day);

        void PayBasketFromPayPoint()
        {
            Phone.Tap("Basket");
            var screen = Phone.Tap("Checkout");
            // The checkout page offers the balance payment by default, so Confirm & Pay follows
            // without choosing a method.
            Assert.Contains("Use PayPoint Balance", screen);
            screen = Phone.Tap("Confirm & Pay");
            Assert.Contains("Thank you, your order has been paid.", screen);
            Assert.Contains("Order Placed Successfully", Phone.Answer("OK"));
        }

        /// <summary>
        /// Reads the live stock of product 301 on each use; the assertions show 25 before a sale
        /// and 24 after one.
        /// </summary>
        int BookBags => State.School("100234").Products.First(p => p.ID == 301).Stock;

        void PayBasketWithSavedCard()
        {
            Phone.Tap("Basket");
            Phone.Tap("Checkout");
            // Tapping the balance option first is needed before the saved card row can be chosen.
            Phone.Tap("Use PayPoint Balance");
            Phone.Tap("VISA ending in 4242");
            Phone.Type("CVC/CVC2", "123");
            Phone.Type("Address", "1 Mill Lane");
            Phone.Type("City", "Leeds");
            Phone.Type("Post Code", "LS1 4AB");
            Phone.Tap("Confirm & Pay");
        }
    }
}
