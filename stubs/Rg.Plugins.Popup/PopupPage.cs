// Stand-in for Rg.Plugins.Popup's PopupPage: a ContentPage shown over the current page by
// PopupNavigation. No native renderer exists, so the host draws the top of PopupNavigation's stack.
using System;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public event EventHandler BackgroundClicked;

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>A tap outside the popup's content: raises BackgroundClicked, then closes the popup when OnBackgroundClicked says so.</summary>
        public void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            if (OnBackgroundClicked())
                _ = PopupNavigation.Current.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
    }
}
