/*
 * Fills the list control declared in this view's markup as childBehaviorDetailList with six fixed
 * title and description entries; the constructor loads the markup first, then binds the list.
 */
using System.Collections.Generic;
using BrabeBex.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChildBehaviorDetailContentView : ContentView
    {
        List<CustomListModel> ChildBehaviorList;
        public ChildBehaviorDetailContentView()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because childBehaviorDetailList is created by
            // the loaded markup and is still null before then.
            BindChildBehaviorList();
        }
        public void BindChildBehaviorList()
        {
            ChildBehaviorList = new List<CustomListModel>
            {
                new CustomListModel{MyTitle="Title",Discription="Kavyanjali"},
                new CustomListModel{MyTitle="Title",Discription="Kavyanjali is most popular book published by IIT Delhi. Please visit ion it. "},
                new CustomListModel{MyTitle="Title",Discription="Kavyanjali"},
                new CustomListModel{MyTitle="Title",Discription="Kavyanjali"},
                new CustomListModel{MyTitle="Title",Discription="Kavyanjali"},
                new CustomListModel{MyTitle="Title",Discription="Kavyanjali"}


            };
            // A plain List raises no change notifications, so later edits to ChildBehaviorList
            // won't show until ItemsSource is assigned again.
            childBehaviorDetailList.ItemsSource = ChildBehaviorList;
        }
    }
}
