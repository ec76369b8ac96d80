/*
 * Xamarin.Forms view that loads its XAML layout, then runs its list-binding step when constructed.
 */
using Framework.Business.Parent;
using Framework.Business;

using Xamarin.Forms;

namespace BrabeBex.Presentation
{
    public partial class ChildBehaviourList : ContentView
    {
        public ChildBehaviourList()
        {
            InitializeComponent();

            // Runs after InitializeComponent so that any XAML-defined elements exist before
            // binding.
            BindAnnouncementList();
        }
        public void BindAnnouncementList()
        {

        }
    }
}
