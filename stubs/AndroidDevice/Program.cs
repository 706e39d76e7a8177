// Stand-in for the phone: makes the app's data folder (Android makes it at install), starts the
// activity that the app marks as its launcher, and hands the screen the standard input.
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Xamarin.Forms.Platform.Android;

namespace AndroidDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            Type launcher = Assembly.Load("AudioBookPlayer.Droid").GetTypes()
                .First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            var activity = (FormsAppCompatActivity)Activator.CreateInstance(launcher);
            activity.Create(null);
            activity.Screen.Run(Console.In);
        }
    }
}
