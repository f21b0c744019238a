// Stand-in for Acr.UserDialogs' Android entry point (replacement written for this project): Init remembers the activity.
using Android.App;

namespace Acr.UserDialogs
{
    public static partial class UserDialogs
    {
        internal static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity)
        {
            CurrentActivity = activity;
        }
    }
}
