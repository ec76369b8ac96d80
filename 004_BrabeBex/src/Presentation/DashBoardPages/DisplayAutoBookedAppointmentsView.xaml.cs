/*
 * A Xamarin.Forms page whose content comes entirely from its XAML markup.
 */
using BrabeBex.Presentation.DashBoardPages;
using Xamarin.Forms;

namespace BrabeBex.Presentation.DashBoardPages
{
  public partial class DisplayAutoBookedAppointmentsView : ContentPage
  {
    public DisplayAutoBookedAppointmentsView()
    {
      // Builds the controls declared in XAML; named elements are null until this runs.
      InitializeComponent();
    }

  }
}
