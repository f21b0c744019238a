// Stand-in for Android.App (replacement written for this project): the activity with its lifecycle, driven by the launcher through the Perform* hooks.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool MainLauncher { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        static Context context;

        internal static Application Instance { get; } = new Application();

        // The application's context (set by Forms.Init; the process's Application before that).
        public static Context Context
        {
            get => context ?? Instance;
            internal set => context = value;
        }

        public override Context ApplicationContext => this;
    }

    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window(this);
            DisplayMetrics metrics = Android.Content.Res.Resources.System.DisplayMetrics;
            Window.DecorView.Layout(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        // Window.DecorView is the root view (a FrameLayout the size of the display, px).
        public Window Window { get; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        // Android's part: the launcher calls these in the order Android would.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        public void PerformStart() => OnStart();

        public void PerformRestart() => OnRestart();

        public void PerformResume() => OnResume();

        public void PerformPause() => OnPause();

        public void PerformStop() => OnStop();

        public void PerformDestroy() => OnDestroy();
    }
}
