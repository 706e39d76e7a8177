/*
 * Sets up ads and media playback, opens MainPage inside a NavigationPage, and on sleep saves the
 * selected file name into the application properties.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;

namespace AudioBookPlayer
{
    public partial class App : Application
    {

        public App()
        {
            InitializeComponent();

            CrossMTAdmob.Current.UserPersonalizedAds = true;

            CrossMTAdmob.Current.AdsId = "ca-app-pub-0000000000000000/0000000000";

            // The media manager is initialised before MainPage is created.
            MediaManager.CrossMediaManager.Current.Init();

            // OnSleep depends on this wrapping, casting back to NavigationPage and its RootPage.
            MainPage = new NavigationPage(new MainPage());
        }

        void Current_OnRewardedVideoAdFailedToLoad(object sender, MTEventArgs e)
        {
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps

            MainPage mp = (MainPage)((NavigationPage)Application.Current.MainPage).RootPage;
            if (mp.Navigation != null)
            {
                // Stored under "mp3FileSelected" so the name outlasts suspension.
                this.Properties["mp3FileSelected"] = mp._dataMp3.Mp3FullFileName;
            }
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

    }
}
