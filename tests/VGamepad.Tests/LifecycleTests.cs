/*
 * End-to-end tests of the phone app across pauses, lost servers, restarts, ads and one-time
 * notices, each against a PcServer on its own loopback address, so tests running side by side
 * never share a server. A test seeds settings as tab-separated name, type and value lines, drives
 * the phone with text commands, and checks what the phone printed (Output), what the server saw
 * (Seen) and what the app saved. Launching a new Phone on the same DataDir is how a test checks
 * what survives a restart; the helpers lock Output and Seen before every read.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace VGamepad.Tests
{
    public class LifecycleTests
    {
        /// <summary>
        /// Substring match over every line printed so far, so a prefix such as "[store]" finds any
        /// line carrying it.
        /// </summary>
        static bool Printed(Phone phone, string text)
        {
            lock (phone.Output)
                return phone.Output.Any(l => l.Contains(text));
        }

        /// <summary>
        /// Counts rather than finds, so a test can tell one occurrence from a repeat.
        /// </summary>
        static int Count(Phone phone, string text)
        {
            lock (phone.Output)
                return phone.Output.Count(l => l.Contains(text));
        }

        /// <summary>
        /// Same count over the server's Seen list; asserting 1 here is how a test proves an event
        /// was not sent a second time.
        /// </summary>
        static int Count(PcServer server, string text)
        {
            lock (server.Seen)
                return server.Seen.Count(m => m.Contains(text));
        }

        /// <summary>
        /// With first-stick motion seeded on, the forward tilt moves the stick; pausing must send
        /// one zeroed stick and the full release, and a tilt while paused must send nothing;
        /// resuming sends the release again and tilting moves the stick again, all over one
        /// connection.
        /// </summary>
        [Fact]
        public void PausingReleasesEverythingAndStopsMotionResumingBringsBothBack()
        {
            using (var server = new PcServer("127.0.0.40"))
            using (var phone = Phone.Connected("127.0.0.40", "Joy1MotionSwitch\tbool\tTrue"))
            {
                server.WaitFor("id=Pixel 7");
                // A recent touch: waking after more than 50 s idle would send releases of its own (DisableBodyTracker).
                phone.Send("tap A");
                phone.WaitFor("[ad] interstitial ad closed");
                phone.Send("tilt 3 0 9");
                server.WaitFor("Pixel 7@JoystickControl,0,38,");
                server.Drain();
                phone.Send("pause");
                phone.Send("tilt 3 0 9");
                // Time for the paused tilt to send anything; the two counts then show the pause
                // sent exactly one zeroed stick and the tilt no second stick value.
                Thread.Sleep(500);
                Assert.Equal(1, Count(server, "JoystickControl,0,0,0,0,0~"));
                Assert.Equal(1, Count(server, "JoystickControl,0,38,"));
                server.WaitFor("Pixel 7@released:allall~", 1);
                server.Drain();
                phone.Drain();
                phone.Send("resume");
                server.WaitFor("Pixel 7@released:allall~", 5);
                Thread.Sleep(1500);
                phone.Send("tilt 3 0 9");
                server.WaitFor("Pixel 7@JoystickControl,0,38,", 5);
                // The count covers the whole test, the stick value from before the pause included,
                // so 2 means exactly one more came after resuming.
                Assert.Equal(2, Count(server, "JoystickControl,0,38,"));
                // One connection in all: resuming carried on over the same socket instead of
                // reconnecting.
                Assert.Equal(1, Count(server, "# phone connected"));
                // Ads come again only after more than 80 s asleep.
                phone.Send("tap B");
                server.WaitFor("Pixel 7@released:B~");
                // Time for a second ad to print; a single "showing" line means the pause did not
                // bring ads back.
                Thread.Sleep(1000);
                Assert.Equal(1, Count(phone, "[ad] showing"));
            }
        }

        /// <summary>
        /// The phone outlives its first server: paused while that server ran, it must, on resuming,
        /// connect to a new server at the same address and send the full release there.
        /// </summary>
        [Fact]
        public void WakingAfterTheServerWasLostConnectsAgainAndSendsTheReleases()
        {
            using (var phone = Phone.Connected("127.0.0.47", "MotionControl\tbool\tTrue"))
            {
                using (var server = new PcServer("127.0.0.47"))
                {
                    server.WaitFor("id=Pixel 7");
                    phone.Send("tap A");
                    phone.WaitFor("[ad] interstitial ad closed");
                    phone.Send("pause");
                    server.WaitFor("Pixel 7@released:allall~");
                }
                // A second server at the same address; the "# phone connected" wait shows the
                // phone made a new connection to it before the release arrived.
                using (var server = new PcServer("127.0.0.47"))
                {
                    phone.Send("resume");
                    server.WaitFor("# phone connected", 5);
                    server.WaitFor("Pixel 7@released:allall~", 5);
                }
            }
        }

        /// <summary>
        /// The first tap sends its key and also loads and shows an interstitial; a second tap
        /// inside the ad interval shows none, and choosing the green theme from settings brings one
        /// anyway.
        /// </summary>
        [Fact]
        public void TheFirstPressShowsAnInterstitialAThemeForcesAnotherAndTheBannerIsLoaded()
        {
            using (var server = new PcServer("127.0.0.41"))
            using (var phone = Phone.Connected("127.0.0.41"))
            {
                phone.WaitFor("[ad] banner ad loaded");
                server.WaitFor("id=Pixel 7");
                phone.Send("tap A");
                server.WaitFor("Pixel 7@released:A~");
                phone.WaitFor("[ad] interstitial ad loaded (YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID)");
                phone.WaitFor("[ad] showing interstitial ad");
                phone.WaitFor("[ad] interstitial ad closed");
                server.WaitFor("Pixel 7@released:A~", 2);
                // The next ad waits adIntervalTime (120 s), unless a theme forces one.
                phone.Send("tap B");
                server.WaitFor("Pixel 7@released:B~");
                // A second ad would have shown by now; the count stays at the first ad's 1.
                Thread.Sleep(1000);
                Assert.Equal(1, Count(phone, "[ad] showing"));
                phone.Send("tap SettingButton");
                phone.Send("tap GreenTheme");
                phone.WaitFor("[ad] showing interstitial ad", 5);
            }
        }

        /// <summary>
        /// Worked numbers: the first phone starts at 10 successes, connects, reaches 11 (more than
        /// ten), opens the store page and saves Reviewed; the second starts at 9, reaches only 10
        /// and does neither. Relaunching the first makes 12 without opening the store again, with
        /// Reviewed already saved.
        /// </summary>
        [Fact]
        public void MoreThanTenSuccessfulConnectionsOpenTheStorePageOnce()
        {
            using (var server = new PcServer("127.0.0.42"))
            using (var server2 = new PcServer("127.0.0.43"))
            using (var phone = Phone.Connected("127.0.0.42", "NumberOfSuccess\tint\t10"))
            using (var phone2 = Phone.Connected("127.0.0.43", "NumberOfSuccess\tint\t9"))
            {
                phone.WaitFor("[store] market://details?id=com.BrateVanCo.VGamepadFree");
                server2.WaitFor("id=Pixel 7");
                // Settings are read back only after both phones quit and a second has passed.
                phone.Send("quit");
                phone2.Send("quit");
                Thread.Sleep(1000);
                Assert.False(Printed(phone2, "[store]"));
                Assert.Equal("10", Phone.SavedSettings(phone2.DataDir)["NumberOfSuccess"]);
                Assert.False(Phone.SavedSettings(phone2.DataDir).ContainsKey("Reviewed"));
                var saved = Phone.SavedSettings(phone.DataDir);
                Assert.Equal("11", saved["NumberOfSuccess"]);
                Assert.Equal("true", saved["Reviewed"]);
                server.Drain();
                // A new launcher on the same data directory stands for restarting the app; the
                // server's new registration line shows it connected without Phone.Connected.
                using (var again = new Phone(phone.DataDir))
                {
                    server.WaitFor("id=Pixel 7");
                    Thread.Sleep(1500);
                    Assert.False(Printed(again, "[store]"));
                }
                Assert.Equal("12", Phone.SavedSettings(phone.DataDir)["NumberOfSuccess"]);
            }
        }

        /// <summary>
        /// The first toggle of the body tracker opens its guide and warns that the device is
        /// unsupported; the switch then shows off and BodyTrackerFirstTimeUse is saved False, so a
        /// second launch on the same directory warns again but opens no guide.
        /// </summary>
        [Fact]
        public void TheBodyTrackerIsNotSupportedSwitchesItselfOffAndOpensItsGuideOnlyOnce()
        {
            using (var server = new PcServer("127.0.0.44"))
            {
                string dir;
                using (var phone = Phone.Connected("127.0.0.44"))
                {
                    dir = phone.DataDir;
                    server.WaitFor("id=Pixel 7");
                    phone.Send("tap SettingButton");
                    phone.Send("toggle BodyTrackerSwitch");
                    phone.WaitFor("[open] https://docs.example/gamepad/BodyTracker-Instruction.pdf");
                    phone.WaitFor("[alert] Warning: error:This feature is not supported on your device.");
                    // An empty line answers the alert, as it answers every alert and prompt in
                    // this file.
                    phone.Send("");
                    Assert.Contains(" off", phone.ScreenUntil("BodyTrackerSwitch"));
                    Assert.Equal("False", Phone.SavedSettings(dir)["BodyTrackerFirstTimeUse"]);
                }
                // Drained before each relaunch in this file, so the next registration wait is
                // meant for the new launch.
                server.Drain();
                using (var phone = new Phone(dir))
                {
                    server.WaitFor("id=Pixel 7");
                    phone.Send("tap SettingButton");
                    phone.Send("toggle BodyTrackerSwitch");
                    phone.WaitFor("[alert] Warning: error:This feature is not supported on your device.");
                    phone.Send("");
                    Assert.Contains(" off", phone.ScreenUntil("BodyTrackerSwitch"));
                    Assert.False(Printed(phone, "BodyTracker-Instruction.pdf"));
                }
            }
        }

        /// <summary>
        /// Two phones: guided has no address or password, phone has both. Both get the
        /// continuous-touch notice; phone also gets the upgrade and latest-version notices, and the
        /// flags saved after them keep them away at its next start. Guided, left unconnected, gets
        /// the welcome alert and its guide, and after more than 50 idle seconds its next press
        /// shows the rewarded ad.
        /// </summary>
        [Fact]
        public void HelpOpensItsPageTheNoticesShowOnceAndAfterFiftyIdleSecondsTheGuideAndTheRewardAdCome()
        {
            var guideDir = Phone.NewDataDir();
            Phone.Settings(guideDir, new[] { "Joy1MotionSwitch\tbool\tFalse", "ControllerTheme\tstring\tXboxOneSBlack.png" });
            var dir = Phone.NewDataDir();
            Phone.Settings(dir, new[] { "ServerIPAddress\tstring\t127.0.0.45", "ServerPass\tstring\tsecret", "Joy1MotionSwitch\tbool\tFalse",
                "ControllerTheme\tstring\tXboxOneSBlack.png" });
            using (var server = new PcServer("127.0.0.45"))
            using (var guided = new Phone(guideDir))
            {
                // No IP and no password: the IP prompt is cancelled.
                guided.WaitFor("[prompt] Please enter the IP");
                guided.Send("");
                guided.Send("tap A");
                // Idle time is counted from this press, the guided phone's last touch before it
                // waits.
                var pressed = DateTime.Now;
                guided.WaitFor("[ad] showing interstitial ad");
                using (var phone = new Phone(dir))
                {
                    guided.WaitFor("[alert] Continuous Touch: You can now continuously touch 'A B X Y'");
                    guided.Send("");
                    phone.WaitFor("[alert] Continuous Touch: You can now continuously touch 'A B X Y'");
                    phone.Send("");
                    phone.WaitFor("[alert] Continuous Touch: This feature requires server-side software upgrade.");
                    phone.Send("");
                    phone.WaitFor("[alert] ATTENTION: New VGamepad ONLY works with the LATEST version of the Server-Side software.");
                    phone.Send("");
                    Thread.Sleep(500);
                }
                var saved = Phone.SavedSettings(dir);
                // Flags saved True after the notices; the relaunch below checks that none of them
                // shows again.
                Assert.Equal("True", saved["AdvertizeContiousTouch"]);
                Assert.Equal("True", saved["WarnLatestUpdate"]);
                Assert.Equal("True", Phone.SavedSettings(guideDir)["WarnLatestUpdate"]);
                server.Drain();
                using (var phone = new Phone(dir))
                {
                    server.WaitFor("id=Pixel 7");
                    phone.Send("tap SettingButton");
                    phone.Send("tap Help");
                    phone.WaitFor("[open] https://gamepad-help.example/");
                    // This alert comes from nothing the test does, only from time passing, so it
                    // gets the longest wait in the file.
                    guided.WaitFor("[alert] Welcome!: Seems like you have problem connecting.", 45);
                    guided.Send("");
                    guided.WaitFor("[open] https://help.example/gamepad/instruction.pdf (com.android.chrome)", 5);
                    // 50 s without a touch: the keep-alive loop calls ShowAds, the next press shows the reward ad
                    // (once the IP prompt, back since it was cancelled, is cancelled again).
                    Thread.Sleep(TimeSpan.FromTicks(Math.Max(0, (pressed.AddSeconds(55) - DateTime.Now).Ticks)));
                    // The sleep above ends 55 s after the first press whatever the steps in
                    // between took; Math.Max keeps out a negative span, which Thread.Sleep
                    // rejects, when they already took longer. This empty line cancels the
                    // returning IP prompt.
                    guided.Send("");
                    guided.Send("tap A");
                    guided.WaitFor("[ad] showing rewarded video ad (YOUR_ANDROID_REWARD_AD_UNIT_ID)", 5);
                    Assert.False(Printed(phone, "[alert]"), "a notice came again at the next start");
                }
            }
        }
    }
}
