/*
 * As soon as it is constructed, the page pushes a CalenderContentPage as a popup onto the
 * Rg.Plugins.Popup navigation stack.
 */
using System;
using Syncfusion.SfChart.XForms;

using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Calenderpractice : ContentPage
    {
        public Calenderpractice()
        {
            InitializeComponent();
            // ShowCalender is async void and not awaited, so the constructor returns before the
            // popup push finishes.
            ShowCalender();
        }


        async void ShowCalender()
        {
            var page = new CalenderContentPage();
            await PopupNavigation.PushAsync(page);
        }
    }
}
