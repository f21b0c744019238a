/*
 * Renders AdControlView as a smart-banner AdView that requests an ad on creation and sets the
 * Forms element's HeightRequest from the screen height in dp, so the layout reserves room for the
 * banner.
 */
using Android.Content;
using Android.Gms.Ads;
using Android.Views;
using VGamepad;
using VGamepad.CustomControls;
using VGamepad.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(AdControlView), typeof(AdViewRenderer))]
namespace VGamepad.Droid.CustomRenderers
{

	public class AdViewRenderer : ViewRenderer<AdControlView, AdView>
	{
		public AdViewRenderer(Context context) : base(context)
		{

		}

		private int GetSmartBannerDpHeight()
		{
			// Pixels divided by density gives dp; e.g. 1920 px at density 3 is 640 dp, which falls
			// in the second band and yields 62.
			var dpHeight = Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density;

			if (dpHeight <= 400)
				return 40;
			else if (dpHeight <= 720)
				return 62;
			else
				return 102;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<AdControlView> e)
		{
			base.OnElementChanged(e);
			if (Control == null)
			{
				var adview = new AdView(Context);
				adview.AdSize = AdSize.SmartBanner;
				adview.AdUnitId = "ca-app-pub-XXXXXXXXXXXXXXXX/YYYYYYYYYY";

				adview.LoadAd(new AdRequest.Builder().Build());
				e.NewElement.HeightRequest = GetSmartBannerDpHeight();
				SetNativeControl(adview);
			}
		}

	}
}
