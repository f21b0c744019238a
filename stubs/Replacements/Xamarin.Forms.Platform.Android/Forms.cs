// Stand-in for Xamarin.Forms.Forms of Xamarin.Forms.Platform.Android (replacement written for this project): Init ties Forms to the stand-in Android activity.
using System;

namespace Xamarin.Forms
{
    public static class Forms
    {
        static global::Android.Content.Context context;

        [Obsolete("Context is obsolete as of version 2.5. Please use a local context instead.")]
        public static global::Android.Content.Context Context => context;

        public static void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle)
        {
            context = activity;
            global::Android.App.Application.Context = activity.ApplicationContext;
            Device.RuntimePlatform = Device.Android;
        }
    }
}
