/*
 * Builds a ProfilePage as this page's content on its first appearance after construction, and
 * resets Global's back-button and animation flags whenever an instance is created.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrabeBex.Presentation
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfileHomepage : ContentPage
    {
        /// <summary>
        /// Static, so shared by every instance; the constructor sets it and OnAppearing clears it.
        /// </summary>
        public static bool shouldDisplayPage = true;
        public bool isBusy = false;


        public ProfileHomepage ()
		{
			InitializeComponent ();

            // Setting the flag to re-render the ProfilePage content only once
            shouldDisplayPage = true;

            Global.IsBackbuttonenabledforTermsAndConditionPage = false;
            Global.IsBackbuttonenabledforContactinfoPage = false;
            Global.shouldProfilePageAnimate = true;
		}

        protected override void OnAppearing()
        {
            // Later appearances keep the existing content and skip base.OnAppearing.
            if (shouldDisplayPage)
            {
                base.OnAppearing();
                shouldDisplayPage = false;
                ProfilePage profilePage = new ProfilePage();
                this.Content = profilePage;
            }
        }


        /// <summary>
        /// Returning true consumes the hardware back press, so it never navigates back from here.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

    }
}
