// Stand-in for Android's Context, Intent, resources and settings (replacement written for this project): a plain stand-in device, opening an address prints it.
using System;
using Android.Content.Res;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public class Context
    {
        public const string LayoutInflaterService = "layout_inflater";
        public const string PowerService = "power";
        public const string AudioService = "audio";

        static readonly PowerManager powerManager = new PowerManager();
        static readonly AudioManager audioManager = new AudioManager();
        static readonly ContentResolver contentResolver = new ContentResolver();

        public virtual Resources Resources => Resources.System;

        public virtual Context ApplicationContext => Android.App.Application.Instance;

        public ContentResolver ContentResolver => contentResolver;

        /// <summary>
        /// Only the layout inflater, power and audio services are known here, and any other name
        /// gives null, while Android also serves many other names; each call makes a new inflater.
        /// </summary>
        public object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService:
                    return new LayoutInflater(this);
                case PowerService:
                    return powerManager;
                case AudioService:
                    return audioManager;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Nothing is started and Flags is ignored: the address and package are only printed, where
        /// Android opens the matching activity or throws ActivityNotFoundException when none
        /// handles the intent.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            Console.WriteLine("[open] " + intent.Data + " (" + intent.Package + ")");
        }
    }

    public class ContentResolver
    {
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; }

        public Android.Net.Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        public string Package { get; private set; }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Landscape = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        // The stand-in device's display: 2340 x 1080 px at density 2.75.
        public static Resources System { get; } = new Resources();

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 2340, HeightPixels = 1080, Density = 2.75f };

        public Configuration Configuration { get; private set; } = new Configuration();

        // The stand-in display does not change: only the configuration is taken.
        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            Configuration = config;
        }
    }

    public class Configuration
    {
        public float FontScale { get; set; }

        /// <summary>
        /// Only FontScale is reset here, whereas Android's SetToDefaults resets every field of the
        /// configuration.
        /// </summary>
        public void SetToDefaults()
        {
            FontScale = 1f;
        }
    }
}

namespace Android.Net
{
    public sealed class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            // The device id: a 64-bit hash of the machine and device names, in hex like Android's.
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    return null;
                }
                ulong hash = 14695981039346656037;
                foreach (char c in Environment.MachineName + "/" + Android.OS.Build.Model)
                {
                    hash = (hash ^ c) * 1099511628211;
                }
                return hash.ToString("x16");
            }
        }
    }
}
