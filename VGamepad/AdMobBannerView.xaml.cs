/*
 * Code-behind for a XAML-compiled Xamarin.Forms ContentView that adds no behavior of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace VGamepad
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AdMobBannerView : ContentView
	{
		public AdMobBannerView ()
		{
		}
	}
}
