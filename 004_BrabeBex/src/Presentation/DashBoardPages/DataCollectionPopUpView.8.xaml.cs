using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Framework.Business;
using BrabeBex.Controls;
using BrabeBex.Infrastructure;
using Framework.WebServices.Types.Child;
using Framework.WebServices.Types.Shared;
using BrabeBex.Business;
using BrabeBex.Infrastructure.Globals;
using BrabeBex.Core.Classes;
using Autofac;
using BrabeBex.Network;
using Framework.Persistence;

#pragma warning disable XAML0001

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataCollectionPopUpView : PopupPage
    {
        /// <summary>
        /// Raised by the remove icon, which shows only when AddressEditable is true; the XAML names
        /// this handler, so it must keep this signature.
        /// </summary>
        void Tapped_Gesture(System.Object sender,System.EventArgs e)
        {
        }
        /// <summary>
        /// The picker is disabled, so this fires only when the bound AddressTypeID sets
        /// SelectedIndex; it must exist because the XAML names it.
        /// </summary>
        void Picker_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
        }
    }
}
