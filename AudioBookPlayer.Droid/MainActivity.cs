/*
 * Starts the app on the device: it stores this activity in Directory_Android.aActivity,
 * initialises Xamarin.Forms with it, and then loads App.
 */
using Android.App;
using Android.OS;
using AudioBookPlayer.Droid.Kernel.IO;

namespace AudioBookPlayer.Droid
{
    [Activity(MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            Directory_Android.aActivity = this;
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            LoadApplication(new App());
        }
    }
}
