// Stand-in for the platform's navigation root (what Application.NavigationProxy.Inner is on a phone):
// it holds the modal pages shown over MainPage. Page-to-page navigation needs a NavigationPage, as on Android.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PhoneHost
{
    sealed class ModalNavigation : INavigation
    {
        const string NeedsNavigationPage = "PushAsync is not supported globally on Android, please use a NavigationPage.";
        readonly List<Page> modals = new List<Page>();

        public IReadOnlyList<Page> ModalStack => modals.ToArray();

        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public Page Top => modals.Count == 0 ? null : modals[modals.Count - 1];

        public void Clear() => modals.Clear();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// Here animated is ignored and the page is added with the task already complete; on a
        /// phone the task ends after the native transition.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            var page = Top ?? throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            modals.Remove(page);
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException(NeedsNavigationPage);

        public Task<Page> PopAsync() => throw new InvalidOperationException(NeedsNavigationPage);

        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException(NeedsNavigationPage);

        public Task PopToRootAsync() => throw new InvalidOperationException(NeedsNavigationPage);

        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException(NeedsNavigationPage);

        public Task PushAsync(Page page) => throw new InvalidOperationException(NeedsNavigationPage);

        public Task PushAsync(Page page, bool animated) => throw new InvalidOperationException(NeedsNavigationPage);

        public void RemovePage(Page page) => throw new InvalidOperationException(NeedsNavigationPage);
    }
}
