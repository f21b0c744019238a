/*
 * Hosts the Xamarin.Forms app on Android in a landscape-only, immersive full-screen window and
 * ties the activity lifecycle to the shared MainPage. OnCreate records the screen size in
 * density-independent units, initialises the plugins, Forms and AdMob, subscribes to the
 * "FullScreen" message and loads App. OnRestart, OnStart and OnResume take a full wake lock and
 * call WakeUp. OnPause, OnStop and OnDestroy call Sleep, release the lock and stamp wentToSleep.
 * When more than 80 seconds pass between a stamp and a later check, MainPage.ShowAds runs. After
 * their base call, the lifecycle overrides that follow OnCreate wrap their work in an empty catch.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Xamarin.Forms.Platform.Android;
using Android.Content.PM;
using Android.Content.Res;
using Xamarin.Forms;
using Android.Gms.Ads;

namespace VGamepad.Droid
{
    /// <summary>
    /// Because ConfigurationChanges lists Orientation and ScreenSize, those changes go to the
    /// running activity instead of recreating it, so the fields below survive them.
    /// </summary>
    [Activity(Label = "VGamepad Free", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ScreenOrientation = ScreenOrientation.Landscape, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        /// <summary>
        /// Taken in the resume-side callbacks and released in the stop-side ones, and created again
        /// whenever it is null or not held.
        /// </summary>
        Android.OS.PowerManager.WakeLock wakeLock;
        MainPage mainPage = null;
        /// <summary>
        /// Null until the first stamp, and while it is null the ad checks are skipped.
        /// </summary>
        DateTime? wentToSleep = null;
        protected override void OnCreate(Bundle savedInstanceState)
        {

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

           // Dividing pixels by density gives dp. For example, a screen 2400 pixels wide at
           // density 3.0 gives a width of 800.
           App.Width= (this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density);
           App.Height= (this.Resources.DisplayMetrics.HeightPixels / this.Resources.DisplayMetrics.Density);
            // These plugin initialisers run before base.OnCreate, and Forms.Init must run before
            // LoadApplication.
            Acr.UserDialogs.UserDialogs.Init(this);
             ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();

            base.OnCreate(savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            MobileAds.Initialize(this.ApplicationContext, "YOUR_ADMOB_APP_ID");
            // Whenever code sends "FullScreen" with the Application as sender, the immersive flags
            // are applied again. This instance is the subscriber.
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "FullScreen", obj => {

                FullScreen();
            }
            );
            // ORing into the current value keeps flags that are already set. With HideNavigation
            // plus ImmersiveSticky, a swipe shows the bars only briefly before they hide again.
            // FullScreen and OnResume repeat this same block.
            var uiOptions = (int)Window.DecorView.SystemUiVisibility;
            uiOptions |= (int)SystemUiFlags.LayoutStable;
            uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
            uiOptions |= (int)SystemUiFlags.LayoutFullscreen;
            uiOptions |= (int)SystemUiFlags.HideNavigation;
            uiOptions |= (int)SystemUiFlags.Fullscreen;
            uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
            Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
     
            LoadApplication(new App());
        }
        /// <summary>
        /// Posts the flag update to the UI thread, where Window must be changed. The try guards
        /// only the posting, because the lambda runs later, outside it.
        /// </summary>
        public void FullScreen()
        {
            try
            {
               
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var uiOptions = (int)Window.DecorView.SystemUiVisibility;
                        uiOptions |= (int)SystemUiFlags.LayoutStable;
                        uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
                        uiOptions |= (int)SystemUiFlags.LayoutFullscreen;
                        uiOptions |= (int)SystemUiFlags.HideNavigation;
                        uiOptions |= (int)SystemUiFlags.Fullscreen;
                        uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
                        Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;
                    });
               
            }
            catch
            { }

        }
        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                // The IsHeld check stops a second acquire when OnStart or OnRestart already holds
                // the lock. WakeLockFlags.Full keeps the screen on at full brightness.
                if (wakeLock == null || !wakeLock.IsHeld)
                {
                    PowerManager pm = (PowerManager)this.GetSystemService(Android.Content.Context.PowerService);
                    wakeLock = pm.NewWakeLock(WakeLockFlags.Full, "My Lock");
                    wakeLock.Acquire();
                }
                // Cached on first use. The as cast yields null if the main page is another type,
                // and the ?. calls then do nothing.
                if (mainPage == null)
                    mainPage = Xamarin.Forms.Application.Current.MainPage as MainPage;
                mainPage?.WakeUp(true);
                // After a pause without a stop, this measures from the OnPause stamp. Resuming 90
                // s after a pause gives 90 > 80 and shows ads, while exactly 80 s does not.
                if (wentToSleep != null)
                {

                    TimeSpan ts = DateTime.Now.Subtract((DateTime)wentToSleep);
                    if (ts.TotalSeconds > 80)
                    {
                        mainPage?.ShowAds();
                    }
                }

                var uiOptions = (int)Window.DecorView.SystemUiVisibility;
                uiOptions |= (int)SystemUiFlags.LayoutStable;
                uiOptions |= (int)SystemUiFlags.LayoutHideNavigation;
                uiOptions |= (int)SystemUiFlags.LayoutFullscreen;
                uiOptions |= (int)SystemUiFlags.HideNavigation;
                uiOptions |= (int)SystemUiFlags.Fullscreen;
                uiOptions |= (int)SystemUiFlags.ImmersiveSticky;
                Window.DecorView.SystemUiVisibility = (StatusBarVisibility)uiOptions;

              
            }
            catch { }

        }
        protected override void OnStart()
        {
            base.OnStart();

            try
            {
                // OnResume, which runs next, measures from this stamp rather than from the earlier
                // stop.
                wentToSleep = DateTime.Now;
                if (mainPage == null)
                    mainPage = Xamarin.Forms.Application.Current.MainPage as MainPage;
                mainPage?.WakeUp(true);
                if (wentToSleep != null)
                {

                    TimeSpan ts = DateTime.Now.Subtract((DateTime)wentToSleep);
                    if (ts.TotalSeconds > 80)
                    {
                        mainPage?.ShowAds();
                    }
                }
                if (wakeLock == null || !wakeLock.IsHeld)
                {
                    PowerManager pm = (PowerManager)this.GetSystemService(Android.Content.Context.PowerService);
                    wakeLock = pm.NewWakeLock(WakeLockFlags.Full, "My Lock");
                    wakeLock.Acquire();
                }
            }
            catch { }
        }

        protected override void OnRestart()
        {
            base.OnRestart();

            try
            {
                if (mainPage == null)
                    mainPage = Xamarin.Forms.Application.Current.MainPage as MainPage;
                mainPage?.WakeUp(true);
                
                // Android calls OnRestart after OnStop and before OnStart, so this is the check
                // that measures the time spent stopped, counted from the OnStop stamp.
                if (wentToSleep != null)
                {

                    TimeSpan ts = DateTime.Now.Subtract((DateTime)wentToSleep);
                    if (ts.TotalSeconds > 80)
                    {
                        mainPage?.ShowAds();
                    }
                }
                if (wakeLock == null || !wakeLock.IsHeld)
                {
                    PowerManager pm = (PowerManager)this.GetSystemService(Android.Content.Context.PowerService);
                    wakeLock = pm.NewWakeLock(WakeLockFlags.Full, "My Lock");
                    wakeLock.Acquire();
                }
            }
            catch { }
        }
        protected override void OnPause()
        {
            base.OnPause();
            try
            {
                wentToSleep = DateTime.Now;
                if (mainPage == null)
                    mainPage = Xamarin.Forms.Application.Current.MainPage as MainPage;
                mainPage?.Sleep(true);
                // Once OnPause has released the lock, OnStop and OnDestroy call Release again, and
                // the empty catch swallows any exception from those calls.
                wakeLock.Release();
            }
            catch { }
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            try
            {
                wentToSleep = DateTime.Now;
                if (mainPage == null)
                    mainPage = Xamarin.Forms.Application.Current.MainPage as MainPage;
                mainPage?.Sleep(true);
                wakeLock.Release();
            }
            catch { }
        }
        protected override void OnStop()
        {
            base.OnStop();
            try
            {
                wentToSleep = DateTime.Now;
                if (mainPage == null)
                    mainPage = Xamarin.Forms.Application.Current.MainPage as MainPage;
                mainPage?.Sleep(true);
                wakeLock.Release();
            }
            catch { }
        }


        /// <summary>
        /// Every read applies a fresh default Configuration, so resource lookups ignore user
        /// settings such as font scale, which SetToDefaults sets to 1.0. This getter also serves
        /// the DisplayMetrics reads in OnCreate.
        /// </summary>
        public override Android.Content.Res.Resources Resources
        {
            get
            {
                Android.Content.Res.Resources res = base.Resources;
                Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                config.SetToDefaults();
                res.UpdateConfiguration(config, res.DisplayMetrics);
                return res;
            }
        }
    }
}
