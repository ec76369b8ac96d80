/*
 * Shows a student's exam timetable in a list that loads once, when the view is constructed. The
 * constructor sets a handler that clears every selection, then starts an async load. The load
 * checks connectivity, shows a progress indicator, fetches the list, and either binds it or
 * replaces the list with an empty-state label.
 */
using BrabeBex.DataAccess;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BrabeBex.Presentation
{
    /// <summary>
    /// Content view for Exam Time Table
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StudentExamsTimeTableContentView : ContentView
    {
        public StudentExamsTimeTableContentView()
        {
            InitializeComponent();
            this.listViewStudentExamsTimeTable.IsVisible = true;
            this.listViewStudentExamsTimeTable.ItemSelected += ListViewStudentExamsTimeTable_ItemSelected;      
            this.emptyLabel.IsVisible = false;
            // This async void call is not awaited, so the constructor returns first and the list
            // stays visible but empty until the data arrives.
            AssignExamsTimeTableList();      
        }
        //This event is for disabling the selection hightlight in list view.
        void ListViewStudentExamsTimeTable_ItemSelected(object sender, SelectedItemChangedEventArgs e) => listViewStudentExamsTimeTable.SelectedItem = null;
        
        //This method is for assign  ExamsTimeTable list.
        private async void AssignExamsTimeTableList()
        {
            try
            {
                if (DataAccess.DataAccess.CheckConnection())
                {
                 
                    DependencyService.Get<IProgressInterface>().Show("Loading...");
                    var examsTimeTableList = await new StudentExamsTimeTableDataAccess().FetchStudentTimeTableList();
                    // An empty result hides the list and shows the label instead, so the user
                    // never sees a blank list.
                    if (examsTimeTableList.Count == 0)
                        {
                        this.listViewStudentExamsTimeTable.IsVisible = false;
                        this.emptyLabel.IsVisible = true;
                    }
                    else
                    {
                        listViewStudentExamsTimeTable.ItemsSource = examsTimeTableList;
                    }
                    DependencyService.Get<IProgressInterface>().Hide();
                }
                else
                {
                    // Hide is called here even though Show was not called on this path.
                    DependencyService.Get<IProgressInterface>().Hide();
                    await Application.Current.MainPage.DisplayAlert(" ", Constant.LOST_CONNECTIVITY, Constant.OK_Message);
                }

            }
            catch (System.Exception)
            {               
                // The exception is swallowed, so the view keeps its current visibility and shows
                // no message.
                DependencyService.Get<IProgressInterface>().Hide();
            }
        }
    }
}
