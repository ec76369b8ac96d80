using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageListingPage : ContentPage
    {
        /// <summary>
        /// public  flag is used to check whether the page content should be loaded when the page appears
        /// </summary>
        public static bool shouldDisplayPage = true;

        /// <summary>
        /// Parameterless constructor of <see cref="MessageListingPage"/> class.
        /// </summary>
        public MessageListingPage()
        {
            InitializeComponent();
            Global.isComposeMailContentViewOpened = false;
            Global.isComposeMailContentViewComesFromDetailPage = false;
            // Static flag, so it is reset on each new instance; OnAppearing clears it after the
            // first load, so the content is built only once per instance.
            shouldDisplayPage = true;
        }
        /// <summary>
        /// This method is used to overwrite the onAppearing method available in Xamarin forms content page
        /// </summary>
        protected override async void OnAppearing()
        {
            {
                try
                {

                    if (shouldDisplayPage)
                    {
                        base.OnAppearing();
                        shouldDisplayPage = false;
                        await Task.Delay(100);
                        DependencyService.Get<IProgressInterface>().Show("Loading...");
                        var accessToken = await DataAccess.DataAccess.GetToken(false);
                        // Activity is logged only when a token is available; an empty or null
                        // token skips logging but still shows content.
                        if (!string.IsNullOrEmpty(accessToken))
                        {
                            await DataAccess.SaveUserActivityDataAccess.SaveUserActivity(Constant.DATA_REQUEST, Constant.MESSAGES_MESSAGE,
                                  accessToken, null, null);
                        }
                        if (Helpers.Settings.IsNotificationReceived && Device.RuntimePlatform == "iOS")
                        {

                            // Cleared before swapping content so the compose form is not reopened
                            // when the page appears again.
                            Helpers.Settings.IsNotificationReceived = false;
                            Content = new ComposeMailContentView(true,  Global.test.SenderName,Global.test.SenderID, true);
                        }
                        else
                        {
                            Content = new MessageListingContentview();
                        }
                    }
                }
                catch (Exception)
                {
                    shouldDisplayPage = true;
                    DependencyService.Get<IProgressInterface>().Hide();
                    await DisplayAlert("Error", "Unable to load messages. Please try again.", "OK");
                }
                finally
                {
                    // Runs on every path, including errors and appearances that skip loading, so
                    // Hide may be called without a matching Show.
                    DependencyService.Get<IProgressInterface>().Hide();
                }


            }
        }

        /// <summary>
        /// This method is used to handle the back press of the page by replacing the content with the message listing view
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Global.isComposeMailContentViewOpened)
            {
                if (Global.isComposeMailContentViewComesFromDetailPage){
                    Content = new MessageListingContentview(true);
                }
                else{
                    Content = new MessageListingContentview();
                }
            }
            else
            {
                Content = new MessageListingContentview(true,true);
            }
          
            // Returning true consumes the back press, so the page never leaves; only its content
            // changes.
            return true;
        }
    }
}
