/*
 * Loads and shows one AdMob ad per request, either a rewarded video or an interstitial, and
 * returns a task that finishes when the ad closes or fails to load. Display builds the ad and a
 * listener whose Action properties are lambdas over the shared displayTask field. The nested
 * listener classes show the ad as soon as it loads and forward load, close and failure to those
 * lambdas. mainPage is fetched lazily and told through HandleFinishedAd after each load and each
 * close.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Ads;
using Android.Gms.Ads.Reward;
using Xamarin.Forms;

[assembly: Dependency(typeof(VGamepad.Droid.InterstitialAdsImplementation))]
namespace VGamepad.Droid
{

    /// <summary>
    /// The assembly attribute registers this class with the Xamarin.Forms DependencyService, so
    /// shared code that resolves IAdmobInterstitialAds gets this implementation.
    /// </summary>
    public class InterstitialAdsImplementation : IAdmobInterstitialAds
    {
        /// <summary>
        /// Non-null only while a request is in flight, which makes it the guard that keeps two ads
        /// from loading at once.
        /// </summary>
        private TaskCompletionSource<bool> displayTask = null;
        MainPage mainPage = null;
        /// <summary>
        /// A call made while a request is pending loads nothing and gets the same task back, so
        /// both callers finish together. An adType of "reward" picks a rewarded video; any other
        /// value, null included, picks an interstitial.
        /// </summary>
        public Task Display(string adId, string adType)
        {
            if (displayTask is null)
            {
                if (adType == "reward")
                {
                    displayTask = new TaskCompletionSource<bool>();
                    var rewardedVideoAd = MobileAds.GetRewardedVideoAdInstance(Forms.Context);
                    var eventListener = new AdVideoListener(rewardedVideoAd)
                    {
                        AdClosed = () =>
                        {
                            if (mainPage == null)
                                mainPage = Application.Current.MainPage as MainPage;
                            mainPage.HandleFinishedAd();
                            if (displayTask is not null)
                            {

                                // TrySetResult does not throw if the task is already complete. The
                                // bool passed is IsLoaded at close time, and clearing the field
                                // lets the next Display start a new load.
                                displayTask.TrySetResult(rewardedVideoAd.IsLoaded);
                                displayTask = null;
                            }
                        },
                        AdFailed = () =>
                        {
                            if (displayTask is not null)
                            {
                                // Failure completes the task without calling HandleFinishedAd,
                                // unlike the close and load callbacks.
                                displayTask.TrySetResult(rewardedVideoAd.IsLoaded);
                                displayTask = null;
                            }
                        },
                        AdLoaded = () =>
                        {
                            // Runs right after the listener's Show attempt, so the page is
                            // notified when the ad loads as well as when it closes.
                            if (mainPage == null)
                                mainPage = Application.Current.MainPage as MainPage;
                            mainPage.HandleFinishedAd();
                        }
                    };
                    AdRequest.Builder adRequestBuilder = new AdRequest.Builder();
                    // The listener is attached before LoadAd so that the load, close and failure
                    // callbacks all reach it.
                    rewardedVideoAd.RewardedVideoAdListener = eventListener;
                    rewardedVideoAd.LoadAd(adId, adRequestBuilder.Build());
                    // Task.WhenAny over the single task returns a wrapper that completes exactly
                    // when displayTask.Task does; awaiting it ends the caller's wait but does not
                    // pass the bool on.
                    return Task.WhenAny(displayTask.Task);
                    
                }
                else
                {
                    // This path mirrors the rewarded one, except that the ad unit id is set on the
                    // ad object and LoadAd takes only the request.
                    displayTask = new TaskCompletionSource<bool>();
                    var interstitialAd = new InterstitialAd(Forms.Context)
                    {
                        AdUnitId = adId
                    };
                    var adListener = new AdInterstitialListener(interstitialAd)
                    {
                        AdClosed = () =>
                        {
                            if (mainPage == null)
                                mainPage = Application.Current.MainPage as MainPage;
                            mainPage.HandleFinishedAd();
                            if (displayTask is not null)
                            {

                                displayTask.TrySetResult(interstitialAd.IsLoaded);
                                displayTask = null;
                            }
                        },
                        AdFailed = () =>
                        {
                            if (displayTask is not null)
                            {
                                displayTask.TrySetResult(interstitialAd.IsLoaded);
                                displayTask = null;
                            }
                        },
                        AdLoaded = () =>
                        {
                            if (mainPage == null)
                                mainPage = Application.Current.MainPage as MainPage;
                            mainPage.HandleFinishedAd();
                        }
                    };
                    AdRequest.Builder adRequestBuilder = new AdRequest.Builder();
                    interstitialAd.AdListener = adListener;
                    interstitialAd.LoadAd(adRequestBuilder.Build());
                    return Task.WhenAny(displayTask.Task);
                    
                }
            }
            // Reached only when an earlier request is still pending.
            return displayTask.Task;
        }


        /// <summary>
        /// Adapts the rewarded-video callback interface to three Action properties; OnRewarded and
        /// the other notifications have empty bodies.
        /// </summary>
        public class AdVideoListener : Java.Lang.Object, IRewardedVideoAdListener
        {
            private readonly IRewardedVideoAd _rewardedVideoAd;

            public AdVideoListener(IRewardedVideoAd rewardedVideoAd)
            {
                _rewardedVideoAd = rewardedVideoAd;
            }

            public Action AdLoaded { get; set; }

            public Action AdClosed { get; set; }

            public Action AdFailed { get; set; }

            /// <summary>
            /// Shows the ad as soon as it loads, guarded by IsLoaded, then raises AdLoaded whether
            /// or not Show ran.
            /// </summary>
            public void OnRewardedVideoAdLoaded()
            {
                if (_rewardedVideoAd.IsLoaded)
                {
                    _rewardedVideoAd.Show();
                }

                AdLoaded?.Invoke();
            }

            public void OnRewardedVideoAdClosed()
            {
                 AdClosed?.Invoke();
            }

            /// <summary>
            /// errorCode is dropped, so callers learn only that loading failed.
            /// </summary>
            public void OnRewardedVideoAdFailedToLoad(int errorCode)
            {
                AdFailed?.Invoke();
            }

            public void OnRewarded(IRewardItem reward)
            {
            }

            public void OnRewardedVideoAdLeftApplication()
            {
            }

            public void OnRewardedVideoAdOpened()
            {
            }

            public void OnRewardedVideoStarted()
            {
            }
            public void Dispose()
            {
            }

        }


        /// <summary>
        /// Plays the same role for interstitials on top of the SDK's AdListener base class; each
        /// override calls the base method first.
        /// </summary>
        public class AdInterstitialListener : AdListener
        {
            private readonly InterstitialAd _interstitialAd;
            public AdInterstitialListener(InterstitialAd interstitialAd)
            {
                _interstitialAd = interstitialAd;
            }

            public Action AdLoaded { get; set; }
            public Action AdClosed { get; set; }
            public Action AdFailed { get; set; }


            public override void OnAdLoaded()
            {
                base.OnAdLoaded();

                if (_interstitialAd.IsLoaded)
                {
                    _interstitialAd.Show();
                }

                AdLoaded?.Invoke();
            }

            public override void OnAdClosed()
            {
                base.OnAdClosed();
                
                    AdClosed?.Invoke();
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                base.OnAdFailedToLoad(errorCode);
                AdFailed?.Invoke();
            }
            
        }

    }
}
