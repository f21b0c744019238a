/*
 * Platform service that displays an ad, given its id and type, asynchronously.
 */
using System.Threading.Tasks;

namespace VGamepad
{
    public interface IAdmobInterstitialAds
    {
        Task Display(string adId, string adType);
    }
}
