// Stand-in for Google Play services ads (Android.Gms.Ads; replacement written for this project): a plain stand-in ad network that prints the ads it loads and shows.
using System;
using Android.Content;
using Android.Gms.Ads.Reward;
using Xamarin.Forms;

namespace Android.Gms.Ads
{
    // The stand-in network: a load completes on the UI thread just after the request; a shown ad closes after about a second.
    static class AdNetwork
    {
        /// <summary>
        /// Loading never fails here, so OnAdFailedToLoad and OnRewardedVideoAdFailedToLoad are
        /// never called, unlike Google's SDK, which reports failed loads through them.
        /// </summary>
        internal static void Load(string kind, string adUnitId, Action loaded)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Console.WriteLine("[ad] " + kind + " ad loaded (" + adUnitId + ")");
                loaded();
            });
        }

        internal static void Show(string kind, string adUnitId, Action opened, Action closed)
        {
            Console.WriteLine("[ad] showing " + kind + " ad (" + adUnitId + ")");
            opened();
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                Console.WriteLine("[ad] " + kind + " ad closed");
                closed();
                return false;
            });
        }
    }

    public static class MobileAds
    {
        static IRewardedVideoAd rewardedVideoAd;

        public static void Initialize(Context context, string applicationCode)
        {
            Console.WriteLine("[ad] initialized " + applicationCode);
        }

        // One rewarded video ad per app, as Google's.
        public static IRewardedVideoAd GetRewardedVideoAdInstance(Context context)
        {
            return rewardedVideoAd ?? (rewardedVideoAd = new RewardedVideoAd());
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public sealed class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdLoaded()
        {
        }

        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }
    }

    public class InterstitialAd
    {
        public InterstitialAd(Context context)
        {
        }

        public string AdUnitId { get; set; }

        public AdListener AdListener { get; set; }

        public bool IsLoaded { get; private set; }

        public void LoadAd(AdRequest request)
        {
            AdNetwork.Load("interstitial", AdUnitId, () =>
            {
                IsLoaded = true;
                AdListener?.OnAdLoaded();
            });
        }

        public void Show()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            AdNetwork.Show("interstitial", AdUnitId, () => { }, () => AdListener?.OnAdClosed());
        }
    }

    public class AdView : Android.Views.View
    {
        public AdView(Context context) : base(context)
        {
        }

        public AdSize AdSize { get; set; }

        public string AdUnitId { get; set; }

        public void LoadAd(AdRequest request)
        {
            AdNetwork.Load("banner", AdUnitId, () => { });
        }

        /// <summary>
        /// Empty here, whereas Google's SDK destroys the ad view and releases what it holds.
        /// </summary>
        public void Destroy()
        {
        }
    }

    class RewardedVideoAd : IRewardedVideoAd
    {
        string adUnitId;

        public bool IsLoaded { get; private set; }

        public IRewardedVideoAdListener RewardedVideoAdListener { get; set; }

        public void LoadAd(string adUnitId, AdRequest request)
        {
            this.adUnitId = adUnitId;
            AdNetwork.Load("rewarded video", adUnitId, () =>
            {
                IsLoaded = true;
                RewardedVideoAdListener?.OnRewardedVideoAdLoaded();
            });
        }

        // The video is watched to its end: opened, started, rewarded, then closed.
        public void Show()
        {
            if (!IsLoaded)
            {
                return;
            }
            IsLoaded = false;
            IRewardedVideoAdListener listener = RewardedVideoAdListener;
            AdNetwork.Show("rewarded video", adUnitId, () =>
            {
                listener?.OnRewardedVideoAdOpened();
                listener?.OnRewardedVideoStarted();
            }, () =>
            {
                listener?.OnRewarded(new RewardItem());
                listener?.OnRewardedVideoAdClosed();
            });
        }

        /// <summary>
        /// A fixed reward of one "reward" here, unlike Google's SDK, where the amount and type come
        /// from the ad unit's settings.
        /// </summary>
        class RewardItem : IRewardItem
        {
            public int Amount => 1;

            public string Type => "reward";
        }
    }
}

namespace Android.Gms.Ads.Reward
{
    public interface IRewardedVideoAd
    {
        bool IsLoaded { get; }

        IRewardedVideoAdListener RewardedVideoAdListener { get; set; }

        void LoadAd(string adUnitId, AdRequest request);

        void Show();
    }

    public interface IRewardedVideoAdListener
    {
        void OnRewarded(IRewardItem reward);

        void OnRewardedVideoAdClosed();

        void OnRewardedVideoAdFailedToLoad(int errorCode);

        void OnRewardedVideoAdLeftApplication();

        void OnRewardedVideoAdLoaded();

        void OnRewardedVideoAdOpened();

        void OnRewardedVideoStarted();
    }

    public interface IRewardItem
    {
        int Amount { get; }

        string Type { get; }
    }
}
