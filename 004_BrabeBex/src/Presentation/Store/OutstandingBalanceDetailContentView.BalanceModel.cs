/*
 * Adds a balance model field to the content view's partial class.
 */
using BrabeBex.Models.Store;
using Xamarin.Forms;

namespace BrabeBex.Presentation.Store
{
    public partial class OutstandingBalanceDetailContentView : ContentView
    {
        /// <summary>
        /// Static, so it is created once and every instance of the view shares this one model.
        /// </summary>
        private static OutstandingBalanceModel outstandingBalance = new OutstandingBalanceModel();
    }
}
