/*
 * A dashboard page that, each time it appears, asks its view model to load data and passes it the
 * type name of the page on top of the navigation stack.
 */
namespace BrabeBex.Presentation.Views
{
    using BrabeBex.Core.Framework.Settings;
    using BrabeBex.Core.Framework.Extensions;
    using BrabeBex.Core.Framework.ViewModels;
    using BrabeBex.Presentation.ViewModels;
    using System;
    using System.Linq;
    using System.Web;
    using Xamarin.Forms;

    public partial class TicketsDashboardView : BasePage, IReloadable
    {
        public TicketsDashboardView()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The cast throws if BindingContext holds another type.
            var schoolCalendarViewModel = (TicketsDashboardViewModel)BindingContext;

            // The argument is null when the navigation stack is empty.
            await schoolCalendarViewModel.LoadViewDataAsync(Navigation.NavigationStack.LastOrDefault()?.GetType().Name);
        }
    }
}
