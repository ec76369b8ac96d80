/*
 * Code-behind for a conversation list view that loads conversations through MessageDataAccess into
 * listViewMessages when constructed and on pull-to-refresh, or shows an empty label when none come
 * back. Tapping a row pushes a detail page for that conversation. A busy indicator from
 * DependencyService is shown for each load and hidden in a finally block.
 */
using System;
using System.Linq;
using BrabeBex.DataAccess;
using BrabeBex.Models;
using BrabeBex.Presentation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation.DashBoardPages.Messgaes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardConversationListContentView : ContentView
    {
        private ConversationsModel _conversationsModel = new ConversationsModel();
        public DashboardConversationListContentView()
        {
            InitializeComponent();
            _conversationsModel = new ConversationsModel();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS only, the app's main page is replaced with the shared bottom bar page.
                Application.Current.MainPage = (Page) Global.bottomBarPage;
            }

            listViewMessages.RefreshCommand = new Command(() =>
            {
                listViewMessages.IsRefreshing = true;
                // GetConversations is async void and returns at its first await, so IsRefreshing
                // is reset before loading finishes.
                GetConversations();
                listViewMessages.IsRefreshing = false;
            });

            GetConversations();
        }

        private async void GetConversations()
        {
            try
            {

                DependencyService.Get<IProgressInterface>().Show("Loading...");



                _conversationsModel = await new MessageDataAccess().GetConversationsForListPage();
                if (_conversationsModel != null)
                {
                    // With more than seven conversations, e.g. eight, only the last one is flagged
                    // to show a blank label; seven or fewer flag none.
                    if (_conversationsModel.Conversations.Count > 7)
                    {
                        _conversationsModel.Conversations.Last().ShouldShowBlankLabel = true;
                    }

                    listViewMessages.ItemsSource = _conversationsModel.Conversations;
                    listViewMessages.IsVisible = true;
                }
                else
                {
                    // A null result hides nothing but shows the empty label and centres the main
                    // stack.
                    lblEmpty.IsVisible = true;
                    stackMain.VerticalOptions = LayoutOptions.CenterAndExpand;

                }


            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                // Runs after success or a caught exception, so the indicator is always hidden.
                DependencyService.Get<IProgressInterface>().Hide();
            }


        }

  
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }


        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            try
            {
                if (e.Item == null)
                    return;

                // The selection is cleared so the tapped row is not left highlighted.
                Conversation message = e.Item as Conversation;
                ((ListView)sender).SelectedItem = null;
                (sender as ListView).IsEnabled = false;

                // PushAsync is not awaited, so the list is re-enabled as soon as the push starts.
                Navigation.PushAsync(new DashboardMessageDetailPage(message));
                (sender as ListView).IsEnabled = true;
            }
            catch(Exception) 
            {
                
            }

        }
    }
}
