using Newtonsoft.Json;
using BrabeBex.Business;
using BrabeBex.Interface;
using BrabeBex.Presentation.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentMedicalDetails : ContentPage
    {
    }
}
