// Stand-in for Rg.Plugins.Popup's PopupNavigation: a stack of popup pages shown over
// Application.Current.MainPage. The phone stand-in reads PopupStack (and Pushed/Popped) to draw
// the top popup; the pages get the appearing/disappearing calls a real popup gets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        event EventHandler<PopupPage> Pushed;
        event EventHandler<PopupPage> Popped;

        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);
    }

    public static class PopupNavigation
    {
        internal static readonly PopupNavigationImpl Current = new PopupNavigationImpl();

        public static IPopupNavigation Instance => Current;

        public static IReadOnlyList<PopupPage> PopupStack => Current.PopupStack;

        public static Task PushAsync(PopupPage page, bool animate = true) => Current.PushAsync(page, animate);

        public static Task PopAsync(bool animate = true) => Current.PopAsync(animate);

        public static Task PopAllAsync(bool animate = true) => Current.PopAllAsync(animate);
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();
        readonly object _lock = new object();

        public event EventHandler<PopupPage> Pushed;
        public event EventHandler<PopupPage> Popped;

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_lock) return _stack.ToList(); }
        }

        /// <summary>
        /// The animate argument is ignored and the returned task is already complete, because the
        /// page is added, told it is appearing and announced through Pushed before the method
        /// returns. Rg.Plugins.Popup differs: it shows the page through the platform and can
        /// animate it before its task ends.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (_lock)
            {
                if (_stack.Contains(page))
                    throw new InvalidOperationException("The page has already been pushed to PopupStack.");
                _stack.Add(page);
            }
            page.Parent = Application.Current;
            page.SendAppearing();
            Pushed?.Invoke(this, page);
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_lock)
            {
                if (_stack.Count == 0)
                    throw new InvalidOperationException("No page in PopupStack.");
                page = _stack[_stack.Count - 1];
            }
            return RemovePageAsync(page);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            PopupPage[] pages;
            lock (_lock)
            {
                if (_stack.Count == 0)
                    throw new InvalidOperationException("No page in PopupStack.");
                pages = _stack.ToArray();
            }
            for (var i = pages.Length - 1; i >= 0; i--)
                await RemovePageAsync(pages[i]);
        }

        internal Task RemovePageAsync(PopupPage page)
        {
            lock (_lock)
            {
                if (!_stack.Remove(page))
                    return Task.CompletedTask;
            }
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, page);
            return Task.CompletedTask;
        }
    }
}
