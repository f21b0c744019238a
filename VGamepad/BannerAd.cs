/*
 * Lets shared code show or close the platform's banner ads.
 */
namespace VGamepad
{
    public interface BannerAd
    {
        void CloseAds();

        void ShowAds();
    }
}
