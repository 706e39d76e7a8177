/*
 * Code-behind for a test page whose button handler asks the platform's Imp3File service to play a
 * fixed file name.
 */
using System;
using AudioBookPlayer.Kernel.Sound;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AudioBookPlayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestingPage : ContentPage
    {
        public TestingPage()
        {
            InitializeComponent();
        }

        // Button Code

        private void onbttnLoadMp3(object sender, EventArgs e)
        {
            var path = "Pace.mp3";
            // DependencyService.Get returns null if no platform registered an implementation, so
            // this call would then throw.
            DependencyService.Get<AudioBookPlayer.Kernel.Sound.Imp3File>().Play(path);
        }
    }
}
