/*
 * Builds a smart-banner AdView for a fixed ad unit, requests an ad and sets it as the native
 * control, keeping it in ad for CloseAds and ShowAds. CloseAds destroys and hides that view and
 * clears ad; ShowAds then creates and installs a new one, or reloads and shows the one still held.
 */
using Android.Gms.Ads;
using Android.Util;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace VGamepad.Droid.CustomRenderers
{

	public class AdMobBannerRenderer : ViewRenderer, BannerAd
	{
		AdView ad;
		string adunitId = "ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX";

		public AdMobBannerRenderer(Android.Content.Context context)
			: base(context)
		{
		}

		public AdMobBannerRenderer()
		{

		}

		private int GetSmartBannerDpHeight()
		{

			return 45;
		}

		private int GetSmartBannerDpWidth()
		{

			return 220;
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
		{
            base.OnElementChanged(e);
			// Control is still null only before SetNativeControl has run, so later element changes
			// reuse the existing banner.
			if (Control == null)
			{
				var adview = new AdView(Context);
				adview.AdSize = AdSize.SmartBanner;
				adview.AdUnitId = adunitId;
				adview.LoadAd(new AdRequest.Builder().Build());
				ad = adview;

				SetNativeControl(adview);
			}
		}

		public void CloseAds()
		{
			if (ad != null)
			{
				ad.Destroy();
				ad.Visibility = ViewStates.Gone;
				ad = null;
			}
		}

		public void ShowAds()

		{

			if (ad == null)
			{
				ad = new AdView(Context);
				ad.AdSize = AdSize.SmartBanner;
				ad.AdUnitId = adunitId;
				ad.LoadAd(new AdRequest.Builder().Build());
				SetNativeControl(ad);
			}
			else
			{
				ad.LoadAd(new AdRequest.Builder().Build());
				ad.Visibility = ViewStates.Visible;
			}

		}
	}
}
