/*
 * Code-behind for a Xamarin.Forms page; the constructor builds its layout from the compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AudioBookPlayer.Kernel.Banners
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BannerAdPage : ContentPage
    {
        public BannerAdPage()
        {
            InitializeComponent();
        }
    }
}
