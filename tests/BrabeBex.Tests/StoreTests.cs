using System;
using System.Collections.Generic;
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
        static readonly TimeSpan PaymentPage = TimeSpan.FromSeconds(20);

        string SignInAsSarah()
        {
            SignIn(Sarah, SarahPassword);
            Phone.Tap("Brookfield Primary School");
            return Phone.Tap("Add");
        }

        /// <summary>Taps the area a text-less button lays over the text (a product's picture, a popup's row).</summary>
        string TapOver(string text)
        {
            Phone.MainLoop.Invoke(() =>
            {
                var pages = PopupNavigation.Instance.PopupStack.Cast<Element>().Reverse().Append(Phone.App.MainPage);
                var label = pages.SelectMany(All).OfType<Label>().First(l => l.IsVisible && l.Text?.StartsWith(text) == true);
                for (Element e = label; e != null; e = e.Parent)
                    if (All(e).OfType<Button>().FirstOrDefault(b => string.IsNullOrEmpty(b.Text)) is { } button)
                    {
                        button.SendClicked();
                        return;
                    }
            });
            Phone.WaitIdle();
            return Phone.Screen();
        }

        /// <summary>The element and what it shows, list rows included.</summary>
        static IEnumerable<Element> All(Element e) => e.LogicalChildren.SelectMany(All).Prepend(e)
            .Concat(e is ListView list ? ((IEnumerable<Cell>)list.TemplatedItems).OfType<ViewCell>().SelectMany(c => All(c.View)) : Enumerable.Empty<Element>());

        [Fact]
        public void ShopFiltersByCategoryAndAddsAVariationToTheBasket()
        {
            SignInAsSarah();
            var screen = OpenMenu("School Shop");
            Assert.Contains("Book Bag", screen);
            Phone.Tap("Filter2.png");
            Phone.Tap("Donations");
            screen = Phone.Tap("Apply");
            Assert.Contains("School Fund Donation", screen);
            Assert.DoesNotContain("Book Bag", screen);
            Phone.Tap("Filter2.png");
            Phone.Tap("Clear All");

            screen = TapOver("PE Kit");
            Assert.Contains("House T-shirt and navy shorts.", screen);
            screen = Phone.Tap("Add to Basket");
            Assert.Contains("Age 9-10", screen);
            Assert.DoesNotContain("Age 7-8", screen);
            TapOver("Age 9-10");
            Phone.Tap("Add");
            screen = Phone.Tap("Basket");
            Assert.Contains("PE Kit (Age 9-10)", screen);
            Assert.Contains("£13.50", screen);
        }
    }
}
