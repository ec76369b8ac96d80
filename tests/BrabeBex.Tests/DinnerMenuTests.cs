using System;
using System.Linq;
using SchoolServer;
using Xunit;

namespace BrabeBex.Tests
{
    /// <summary>
    /// Dinner menu (Oliver at Brookfield): the week's menu with his choices, choosing, changing and
    /// clearing a day's meal, a dish's detail, and the dinner history with payments.
    /// </summary>
    public class DinnerMenuTests : AppTestBase
    {
        static readonly DateTime Monday = Dates.Monday(DateTime.Today);
        // Next week's Thursday: always bookable, and Oliver has no meal chosen for it.
        static readonly DateTime Thursday = Monday.AddDays(10);
        /// <summary>
        /// Row label in the form the week view uses, weekday name, then day number, then month
        /// name; the tests tap rows and match screen lines by this text.
        /// </summary>
        static readonly string ThursdayRow = Thursday.ToString("dddd, d MMMM");

        /// <summary>
        /// Signs in, adds Brookfield, opens the module, asserts the "no longer available" alert
        /// that appears on opening and dismisses it, returning the week view behind it.
        /// </summary>
        string OpenDinnerMenu()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");
            var screen = OpenMenu("Dinner Menu");
            Assert.Contains("no longer available", screen);
            return Phone.Answer("OK");
        }

        /// <summary>
        /// Expects the current week's view: Next moves to the week holding Thursday. A test that
        /// has moved weeks must come back first, as the locked-day test does with its Next.
        /// </summary>
        string OpenThursdayMenu1()
        {
            Phone.Tap("Next");
            Phone.Tap(ThursdayRow);
            return Phone.Tap("Menu 1");
        }

        /// <summary>
        /// Dates.Resolve turns each register's stored Date into a DateTime so it can be compared
        /// with Thursday; callers use Single and Empty to check how many rows exist.
        /// </summary>
        DinnerRegister[] ThursdayMeals() =>
            State.Seed.DinnerRegisters.Where(r => r.PupilID == 7001 && Dates.Resolve(r.Date) == Thursday).ToArray();

        [Fact]
        public void WeekMenuShowsTheChoicesAndMovesBetweenWeeks()
        {
            var screen = OpenDinnerMenu();
            Assert.Contains("Week Commencing\n" + Monday.ToString("dd/MM/yyyy"), screen);

            screen = Phone.Tap("Next");
            // Monday plus 9 is next week's Wednesday; a row joins its day label and the chosen
            // dishes with " | ", one dish per line.
            Assert.Contains(Monday.AddDays(9).ToString("dddd, d MMMM") + " | Vegetable lasagne\nApple crumble and custard\nSalad bar and bread", screen);
            Assert.Contains(ThursdayRow + " | Please select a meal from menu.", screen);

            // From next week, two taps of Prev land on the previous week, whose Monday is Monday
            // minus 7.
            Phone.Tap("Prev");
            screen = Phone.Tap("Prev");
            Assert.Contains("Week Commencing\n" + Monday.AddDays(-7).ToString("dd/MM/yyyy"), screen);
            Assert.Contains(Monday.AddDays(-5).ToString("dddd, d MMMM") + " | Cheese sandwich\nFruit, flapjack and water", screen);
        }

        [Fact]
        public void MealIsChosenChangedAndClearedForADay()
        {
            OpenDinnerMenu();
            OpenThursdayMenu1();
            Phone.Tap("Beef bolognese");
            Phone.Tap("Yoghurt");
            var screen = Phone.Tap("Submit");
            Assert.Contains(ThursdayRow + " | Beef bolognese\nYoghurt\nSalad bar and bread", screen);
            // Swapping only the main dish changes only the first ID, and Single proves the change
            // updates the day's one register instead of adding a second.
            Assert.Equal(new[] { 1104, 1112, 1121 }, ThursdayMeals().Single().Items);

            Phone.Tap(ThursdayRow);
            Phone.Tap("Jacket potato with beans");
            screen = Phone.Tap("Submit");
            Assert.Contains(ThursdayRow + " | Jacket potato with beans\nYoghurt\nSalad bar and bread", screen);
            Assert.Equal(new[] { 1106, 1112, 1121 }, ThursdayMeals().Single().Items);

            Phone.Tap(ThursdayRow);
            // Clear asks for confirmation; Yes removes the day's register completely rather than
            // leaving an empty one.
            Phone.Tap("Clear");
            screen = Phone.Answer("Yes");
            Assert.Contains(ThursdayRow + " | Please select a meal from menu.", screen);
            Assert.Empty(ThursdayMeals());
        }

        [Fact]
        public void DishDetailShowsItsDescriptionAndNutrition()
        {
            OpenDinnerMenu();
            OpenThursdayMenu1();

            // The info icon is tapped by its image name and opens the detail of Beef bolognese,
            // the first dish shown.
            var screen = Phone.Tap("ic_dinner_info.png");
            Assert.Contains("DinnerItemDetialPopupPagePage", screen);
            Assert.Contains("Beef bolognese with pasta.\nNutritional Information\nEnergy 500 kcal; contains gluten.\nBeef bolognese", screen);
            screen = Phone.Tap("ic_dinnerpopup_cancel");
            Assert.Contains("DashboardDinnerMenuDetailPage", screen);
        }

        [Fact]
        public void DinnersShowsTheMealsTakenAndThePaymentsOfTheLastFortnight()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            Phone.Tap("Add");

            var screen = OpenMenu("Dinners");
            // The From filter defaults to today minus 15 days, shown both as a labelled value and
            // as the picker's text.
            var from = DateTime.Today.AddDays(-15).ToString("dd/MM/yyyy");
            Assert.Contains($"From\ndate = {from}\n{from}", screen);
            Assert.Contains(Monday.AddDays(-5).ToString("dd/MM/yyyy") + " | Meal Detail | Packed lunch: Cheese sandwich, Fruit, flapjack and water | Cost | £2.40", screen);
            // Five dinner rows are counted by their indented "Dinner Date" lines.
            Assert.Equal(5, screen.Split('\n').Count(l => l.StartsWith("  - Dinner Date")));

            screen = Phone.Tap("Payments");
            Assert.Contains("Cash paid at the school office | Amount | £20.00", screen);
            Assert.DoesNotContain("Card payment", screen);
        }

        [Fact]
        public void MenuRulesRefuseLockedDaysAndIncompleteMeals()
        {
            OpenDinnerMenu();
            Phone.Tap("Prev");
            // Monday minus 5 is last week's Wednesday, a day the menu refuses to edit.
            var screen = Phone.Tap(Monday.AddDays(-5).ToString("dddd, d MMMM"));
            Assert.Contains("Dinner selections are restricted for this date.", screen);
            Phone.Answer("OK");
            Phone.Tap("Next");

            OpenThursdayMenu1();
            Phone.Tap("Beef bolognese");
            // Only the main is chosen, so Menu 1's rule of one item from each option refuses the
            // submit and nothing reaches the server.
            screen = Phone.Tap("Submit");
            Assert.Contains("Please select one item from each option of Menu 1.", screen);
            Phone.Answer("OK");
            Assert.Empty(ThursdayMeals());

            // The school locks the day while the menu is open: the refused save is reported.
            State.School("100234").Dinner.CutOffDaysCount = 30;
            // The cut-off changes on the server only while the page is open, so the refusal comes
            // from the save itself and the page stays open with nothing stored.
            Phone.Tap("Yoghurt");
            screen = Phone.Tap("Submit");
            Assert.Contains("Your order could not be saved. Please try again.", screen);
            Phone.Answer("OK");
            Assert.Contains("DashboardDinnerMenuDetailPage", Phone.Screen());
            Assert.Empty(ThursdayMeals());
        }

        [Fact]
        public void MealBeyondTheDinnerBalanceIsSavedOnlyAfterATopUp()
        {
            // £60 paid in, £18.00 of meals chosen, £41 taken out: £1.00 left for a £2.60 meal.
            State.Seed.Ledger.Add(new LedgerEntry { SchoolID = "100234", Account = "dinner:7001", Date = "-1", Amount = -41m, Detail = "Transfer" });
            OpenDinnerMenu();
            OpenThursdayMenu1();
            Phone.Tap("Beef bolognese");
            Phone.Tap("Yoghurt");
            var screen = Phone.Tap("Submit");
            // £1.60 short; the school's minimum top-up is £5.00.
            Assert.Contains("You do not have enough money in your dinner balance for this meal. Please top up at least £5.00.", screen);
            // Cancel leaves the meal unsaved; submitting again brings back the same prompt, whose
            // Top up leads to a page prefilled with the £5.00 minimum.
            Phone.Answer("Cancel");
            Assert.Empty(ThursdayMeals());

            Phone.Tap("Submit");
            screen = Phone.Answer("Top up");
            Assert.Contains("Dinner Money Top Up\n£5.00", screen);
            Phone.Pick("Select Payment Options", "Use PayPoint Balance");
            // Paying from the PayPoint balance and tapping Done returns to the week, where the
            // meal is now saved with the same three IDs as a normal choice.
            Phone.Tap("Confirm & Pay");
            Phone.Answer("OK");
            screen = Phone.Tap("Done");
            Assert.Contains(ThursdayRow + " | Beef bolognese\nYoghurt\nSalad bar and bread", screen);
            Assert.Equal(new[] { 1104, 1112, 1121 }, ThursdayMeals().Single().Items);
        }
    }
}
