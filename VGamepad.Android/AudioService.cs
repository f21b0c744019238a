/*
 * Implements the shared IAudio service on Android and registers it through the Forms dependency
 * attribute, so shared code can resolve it. The constructor fetches one AudioManager, which backs
 * the click sound. Haptics fall back to plain vibration, the guide opens a document in one of
 * three browser packages tried in turn, and the device ID falls back to the device name.
 */
using Android.Media;
using Android.Media.Audiofx;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(AudioPlayEx.Droid.AudioService))]
// provide sound for all controls
namespace AudioPlayEx.Droid
{
    public class AudioService : IAudio
    {
        private AudioManager audioManager;

        public AudioService()
        {
            audioManager = (AudioManager)Forms.Context.GetSystemService(Android.Content.Context.AudioService);
        }

        /// <summary>
        /// Uses the haptic generator's click when the device has one; otherwise, or if that call
        /// throws, it vibrates for v times ten milliseconds, so v = 5 gives 50 ms.
        /// </summary>
        public void GiveHaptic(int v)
        {
            try
            {
                if (HapticGenerator.IsAvailable)
                    HapticFeedback.Perform(HapticFeedbackType.Click);
                else
                {
                    Vibration.Vibrate(v * 10);
                }
            }
            catch
            {
                Vibration.Vibrate(v * 10);
            }
        }

        /// <summary>
        /// The file name is ignored; every call plays the system click effect through the
        /// AudioManager from the constructor.
        /// </summary>
        public void PlayAudioFile(string fileName)
        {
            audioManager.PlaySoundEffect(SoundEffect.Click);
        }

        public void Vibrate(int v)
        {
        }

        public bool ForceEnabled()
        {
            return false;
        }

        public void FullScreen()
        {
            // Has an effect only if something has subscribed to the "FullScreen" message with the
            // Application as sender.
            MessagingCenter.Send(Application.Current, "FullScreen");
        }

        public void GuideUser()
        {
            string uri = "https://help.example/gamepad/instruction.pdf";
            Android.Content.Intent browserIntent = new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri));
            // NewTask is required because the activity is started from the application context
            // rather than from an Activity.
            browserIntent.SetFlags(Android.Content.ActivityFlags.NewTask);
            //launch chrome
            browserIntent.SetPackage("com.android.chrome");
            try
            {
                Android.App.Application.Context.StartActivity(browserIntent);
            }
            catch
            {
                //launch samsung browser
                browserIntent.SetPackage("com.sec.android.app.sbrowser");
                try
                {
                    Android.App.Application.Context.StartActivity(browserIntent);
                }
                catch
                {
                    //launch huawei browser
                    browserIntent.SetPackage("com.huawei.browser");
                    try
                    {
                        Android.App.Application.Context.StartActivity(browserIntent);
                    }
                    catch
                    {
                        throw new Exception();
                    }
                }
            }
        }

        public String GetDeviceID()
        {
            try
            {
                var context = Android.App.Application.Context;
                // Reads the Android ID from secure settings; if that throws, the device name is
                // returned instead.
                return Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
            catch (Exception)
            {
                return DeviceInfo.Name;
            }
        }
    }
}
