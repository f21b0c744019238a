/*
 * Pad tests through the launcher: tap, press, release, touch and toggle commands act on named
 * controls, and each check looks at the events the server saw after a Mark (Since, Sent) or at the
 * lines the launcher printed while one command ran (Printed). Every test starts from Ready, which
 * registers the phone and gets its first press and interstitial ad done. Touch positions are in
 * native pixels of each control, worked out from the sizes given above the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace VGamepad.Tests
{
    // The pad through the launcher: buttons, D-pad, continuous touch (XYBA) and the joysticks, read by the server.
    // Native sizes (px, density 2.75): Navigation and the joysticks 150 dp = 412 px; the XYBA area as AdjustXYBAButton
    // sizes it for the Xbox theme, 188 x 206 dp = 517 x 566 px.
    public class PadTests
    {
        // D-pad: the glow (60 dp = 165 px) is centred in the 412 px pad, at 123 px; a finger at (x, y) puts the glow's
        // left/top at (x - 123, y - 123), and the first entry of TouchMainLayout's table within 95 px on all four sides wins.
        static readonly (string Key, int X, int Y)[] Directions =
        {
            ("NU", 178, 76), ("NUR", 303, 50), ("NR", 238, 221), ("NDR", 208, 308),
            ("ND", 131, 248), ("NDL", 62, 225), ("NL", 40, 131), ("NUL", 55, 48)
        };

        // XYBA.InRange with 48 dp buttons, the area's middle (258, 283) px and 80 px of tolerance.
        const string OnY = "258 60", OnB = "450 283", OnA = "258 500", OnX = "60 283", Middle = "258 283";

        /// <summary>
        /// Every button but A, which Ready already pressed and released, must send press then
        /// release with a click and a 30 ms vibration per tap; the triggers instead press on press,
        /// without a click, lighting up, and on release send the release, click, vibrate and go
        /// clear.
        /// </summary>
        [Fact]
        public void EveryPadButtonSendsItsPressAndReleaseWithClickAndVibration()
        {
            using (var server = new PcServer("127.0.0.10"))
            using (var phone = Ready(server, "127.0.0.10"))
            {
                foreach (var key in new[] { "B", "X", "Y", "LB", "RB", "Menu", "View", "Talk", "LeftCenter", "RightCenter" })
                {
                    // A mark per key, so only this tap's events satisfy Sent, not those of an
                    // earlier key.
                    int mark = Mark(server);
                    var printed = Printed(phone, "tap " + key);
                    Sent(server, mark, "pressed:" + key, "released:" + key);
                    Assert.Contains("[sound] click", printed);
                    Assert.Contains("[vibrate] 30 ms", printed);
                }
                foreach (var key in new[] { "LT", "RT" })
                {
                    int mark = Mark(server);
                    // The click belongs to letting go: none while the trigger is held.
                    Assert.DoesNotContain("[sound] click", Printed(phone, "press " + key));
                    Sent(server, mark, "pressed:" + key);
                    Assert.Contains("colour=#FFFFFFE0", phone.Screen(key));
                    var printed = Printed(phone, "release " + key);
                    Sent(server, mark, "released:" + key);
                    Assert.Contains("[sound] click", printed);
                    Assert.Contains("[vibrate] 30 ms", printed);
                    Assert.Contains("colour=#00FFFFFF", phone.Screen(key));
                }
            }
        }

        /// <summary>
        /// A press with no release keeps the button held and lit for as long as the test waits;
        /// then, with SoundSwitch off taps still vibrate, and with HapticSwitch off as well no
        /// sound, vibration or haptic line comes for a tap, a trigger or the XYBA area, while their
        /// events still reach the server.
        /// </summary>
        [Fact]
        public void HalfTapsHoldTheButtonAndTheSoundAndHapticSwitchesSilenceIt()
        {
            using (var server = new PcServer("127.0.0.11"))
            using (var phone = Ready(server, "127.0.0.11"))
            {
                int mark = Mark(server);
                Printed(phone, "press X");
                Sent(server, mark, "pressed:X");
                Thread.Sleep(500);
                Assert.DoesNotContain("Pixel 7@released:X~", Since(server, mark));
                Assert.Contains("colour=#FFFFFFE0", phone.Screen("X"));
                Printed(phone, "release X");
                Sent(server, mark, "released:X");
                Assert.Contains("colour=#00FFFFFF", phone.Screen("X"));

                phone.Send("tap SettingButton");
                phone.Send("toggle SoundSwitch");
                var printed = Printed(phone, "tap A");
                Assert.DoesNotContain("[sound] click", printed);
                Assert.Contains("[vibrate] 30 ms", printed);
                phone.Send("toggle HapticSwitch");
                phone.Send("tap SettingButton");
                mark = Mark(server);
                // One list over five commands; the events they cause are checked together below,
                // in any order.
                printed = Printed(phone, "tap A").Concat(Printed(phone, "press RT")).Concat(Printed(phone, "release RT"))
                    .Concat(Printed(phone, "touch _XYBAButton down " + OnB)).Concat(Printed(phone, "touch _XYBAButton up " + OnB)).ToList();
                Sent(server, mark, "pressed:A", "released:A", "pressed:RT", "released:RT", "pressed:B", "released:allXYBA");
                Assert.DoesNotContain(printed, l => l.StartsWith("[sound]") || l.StartsWith("[vibrate]") || l.StartsWith("[haptic]"));
                var saved = Phone.SavedSettings(phone.DataDir);
                Assert.Equal("False", saved["HasSound"]);
                Assert.Equal("False", saved["HasHaptic"]);
            }
        }

        /// <summary>
        /// With the theme set here, Rec, Guide and Touchpad send only a press, never a release;
        /// each tap of Rec flips its dimmed look (the second gives 0.3 opacity), while Guide and
        /// Touchpad dim to 0.2 and clear again within 400 ms.
        /// </summary>
        [Fact]
        public void RecGuideAndTouchpadSendOnlyTheirPressRecTogglesGuideAndTouchpadBlink()
        {
            using (var server = new PcServer("127.0.0.12"))
            using (var phone = Ready(server, "127.0.0.12", "ControllerTheme\tstring\tPSGold.png"))
            {
                // Waits for Touchpad to be on screen before any touch.
                Assert.NotNull(phone.ScreenUntil("Touchpad"));
                int mark = Mark(server);
                Assert.Contains("[sound] click", Printed(phone, "tap Rec"));
                Sent(server, mark, "pressed:Rec");
                Assert.DoesNotContain("opacity=", phone.Screen("Rec"));
                phone.Send("tap Rec");
                Assert.Contains("opacity=0.3", phone.Screen("Rec"));
                foreach (var key in new[] { "Guide", "Touchpad" })
                {
                    phone.Send("tap " + key);
                    Assert.Contains("opacity=0.2", phone.Screen(key));
                    Sent(server, mark, "pressed:" + key);
                    Thread.Sleep(400);
                    Assert.DoesNotContain("opacity=", phone.Screen(key));
                }
                Assert.DoesNotContain(Since(server, mark), m => m.Contains("@released:"));
                // One press of Rec per tap, the second not swallowed.
                Assert.Equal(2, Since(server, mark).Count(m => m == "Pixel 7@pressed:Rec~"));
            }
        }

        [Fact]
        public void AFingerOnTheDpadSendsTheDirectionUnderItAndLiftingItReleasesAll()
        {
            using (var server = new PcServer("127.0.0.13"))
            using (var phone = Ready(server, "127.0.0.13"))
            {
                int mark = Mark(server);
                phone.Send("touch Navigation down 178 76");
                // (178, 76) is NU's spot in Directions.
                Sent(server, mark, "pressed:NU");
                // The glow now has NU's entry size (174 x 181 px), which the next position is matched with: at (193, 223)
                // that is NR (a glow 25 px narrower would match NDR), and so it is at (323, 213).
                phone.Send("touch Navigation move 193 223");
                Sent(server, mark, "pressed:NR");
                // A fresh mark: NR was already sent, so without it the earlier one would satisfy
                // Sent.
                int moved = Mark(server);
                phone.Send("touch Navigation move 323 213");
                Sent(server, moved, "pressed:NR");
                phone.Send("touch Navigation up 323 213");
                // Lifting releases every direction at once.
                Sent(server, mark, "released:all");
            }
        }

        /// <summary>
        /// Each spot of Directions presses its key and only that one; Assert.Single rules out a
        /// second entry matching as well. The spot (390, 206) puts the glow's left/top at (267,
        /// 83), and the test requires that it presses nothing, so only the release of lifting
        /// comes.
        /// </summary>
        [Fact]
        public void EachOfTheEightDirectionsOfTheTableIsSentAndAFingerOutsideThemSendsNone()
        {
            using (var server = new PcServer("127.0.0.14"))
            using (var phone = Ready(server, "127.0.0.14"))
            {
                foreach (var (key, x, y) in Directions)
                {
                    int mark = Mark(server);
                    phone.Send("touch Navigation down " + x + " " + y);
                    phone.Send("touch Navigation up " + x + " " + y);
                    Sent(server, mark, "pressed:" + key, "released:all");
                    Assert.Single(Since(server, mark), m => m.Contains("@pressed:"));
                }
                int outside = Mark(server);
                phone.Send("touch Navigation down 390 206");
                phone.Send("touch Navigation up 390 206");
                Sent(server, outside, "released:all");
                Assert.DoesNotContain(Since(server, outside), m => m.Contains("@pressed:"));
            }
        }

        /// <summary>
        /// A finger going from Y to B presses the button under it and releases the other three in
        /// one event named by their letters; lifting sends released:allXYBA.
        /// </summary>
        [Fact]
        public void SlidingOverTheXybaAreaPressesTheButtonUnderTheFingerAndReleasesTheOthers()
        {
            using (var server = new PcServer("127.0.0.15"))
            using (var phone = Ready(server, "127.0.0.15"))
            {
                int mark = Mark(server);
                phone.Send("touch _XYBAButton down " + OnY);
                Sent(server, mark, "pressed:Y", "released:BAX");
                phone.Send("touch _XYBAButton move " + OnB);
                Sent(server, mark, "pressed:B", "released:YAX");
                phone.Send("touch _XYBAButton up " + OnB);
                Sent(server, mark, "released:allXYBA");
            }
        }

        /// <summary>
        /// Same for A and X, with the lit button following the finger; then XYBASwitch hides the
        /// area and saves ContinuousTouch False so touches there send nothing, and switching it
        /// back on, after its alert, brings presses back.
        /// </summary>
        [Fact]
        public void EachXybaRegionReleasesAndUnhighlightsTheOtherThreeAndTheSwitchTurnsTheAreaOffAndOn()
        {
            using (var server = new PcServer("127.0.0.16"))
            using (var phone = Ready(server, "127.0.0.16"))
            {
                int mark = Mark(server);
                phone.Send("touch _XYBAButton down " + OnA);
                Sent(server, mark, "pressed:A", "released:YBX");
                Assert.Contains("colour=#FFFFFFE0", phone.Screen("A"));
                phone.Send("touch _XYBAButton move " + OnX);
                Sent(server, mark, "pressed:X", "released:YBA");
                Assert.Contains("colour=#00FFFFFF", phone.Screen("A"));
                Assert.Contains("colour=#FFFFFFE0", phone.Screen("X"));
                mark = Mark(server);
                // (70, 290) is still within 80 px of X's point and the middle is within reach of
                // none, so the move onto Y is the only change: the sorted list since the mark
                // holds exactly Y's press and the release of the others.
                phone.Send("touch _XYBAButton move 70 290");
                phone.Send("touch _XYBAButton move " + Middle);
                phone.Send("touch _XYBAButton move " + OnY);
                Sent(server, mark, "pressed:Y", "released:BAX");
                Assert.Equal(new[] { "Pixel 7@pressed:Y~", "Pixel 7@released:BAX~" }, Since(server, mark).Where(m => m.Contains("@")).OrderBy(m => m));
                Assert.Contains("colour=#00FFFFFF", phone.Screen("X"));
                phone.Send("touch _XYBAButton up " + OnY);
                Sent(server, mark, "released:allXYBA");
                Assert.Contains("colour=#00FFFFFF", phone.Screen("Y"));

                phone.Send("tap SettingButton");
                phone.Send("toggle XYBASwitch");
                phone.Send("tap SettingButton");
                phone.ScreenUntil("_XYBAButton", false);
                Assert.Equal("False", Phone.SavedSettings(phone.DataDir)["ContinuousTouch"]);
                // This mark also serves the last Sent of the test; the assertion after the wait
                // proves nothing arrived in between.
                mark = Mark(server);
                Printed(phone, "touch _XYBAButton down " + OnY);
                Printed(phone, "touch _XYBAButton up " + OnY);
                Thread.Sleep(1000);
                Assert.DoesNotContain(Since(server, mark), m => m.Contains("@pressed:") || m.Contains("XYBA"));

                phone.Send("tap SettingButton");
                phone.Send("toggle XYBASwitch");
                phone.WaitFor("[alert] Continuous Touch");
                phone.Send("ok");
                phone.Send("tap SettingButton");
                phone.ScreenUntil("_XYBAButton");
                phone.Send("touch _XYBAButton down " + OnY);
                phone.Send("touch _XYBAButton up " + OnY);
                Sent(server, mark, "pressed:Y", "released:allXYBA");
            }
        }

        /// <summary>
        /// Worked numbers: the stick is 412 px with its centre at (206, 206), so a finger at (306,
        /// 206) is 100 px right: x 100, y 0, distance 100, angle 0 and 100 / 206 = 0.49; lifting
        /// sends all zeros.
        /// </summary>
        [Fact]
        public void DraggingAStickSendsItsValuesAndLettingGoRecentresIt()
        {
            using (var server = new PcServer("127.0.0.17"))
            using (var phone = Ready(server, "127.0.0.17"))
            {
                int mark = Mark(server);
                phone.Send("touch JoystickControl down 306 206");
                Sent(server, mark, "JoystickControl,100,0,100,0,0.49");
                phone.Send("touch JoystickControl up 306 206");
                Sent(server, mark, "JoystickControl,0,0,0,0,0");
            }
        }

        [Fact]
        public void StickValuesFollowTheFingerAreClampedToTheRadiusAndEachStickSendsUnderItsName()
        {
            using (var server = new PcServer("127.0.0.18"))
            using (var phone = Ready(server, "127.0.0.18"))
            {
                // Centre (206, 206), radius 206 px; Y grows downwards, the angle counter-clockwise from the right.
                var steps = new[]
                {
                    ("JoystickControl move 206 106", "JoystickControl,0,-100,100,90,0.49"),
                    ("JoystickControl move 0 412", "JoystickControl,-145,145,206,225,1"),
                    ("JoystickControl move 900 206", "JoystickControl,206,0,206,0,1"),
                    ("JoystickControl2 down 100 100", "JoystickControl2,-106,-106,149,135,0.73"),
                    ("JoystickControl2 move 206 371", "JoystickControl2,0,165,165,270,0.8"),
                    ("JoystickControl2 up 206 371", "JoystickControl2,0,0,0,0,0")
                };
                // Traces of the table: (0, 412) is 206 left and 206 down, 291 px away, so it is
                // clamped to the 206 radius: 206 / √2 = 145.7, shown 145, at 225° with 1 as the
                // fraction. The second stick at (100, 100) is 106 left and 106 up: distance 149.9,
                // shown 149, at 135° and 149.9 / 206 = 0.73.
                int start = Mark(server);
                // A touch down on the centre sends all zeros, so every step after it starts from a
                // known value.
                phone.Send("touch JoystickControl down 206 206");
                Sent(server, start, "JoystickControl,0,0,0,0,0");
                foreach (var (touch, values) in steps)
                {
                    int mark = Mark(server);
                    phone.Send("touch " + touch);
                    Sent(server, mark, values);
                    // Only the expected line may come per step: the other stick never moves and no
                    // extra value is sent in between.
                    Assert.DoesNotContain(Since(server, mark), m => m.Contains("Joystick") && m != "Pixel 7@" + values + "~");
                }
            }
        }

        // A phone with the server's IP and password, registered, whose first press (and its interstitial ad) is done.
        static Phone Ready(PcServer server, string ip, params string[] settings)
        {
            // Sent with mark 0 searches everything the server has seen since it started.
            var phone = Phone.Connected(ip, settings);
            server.WaitFor("id=Pixel 7");
            phone.Send("tap A");
            phone.WaitFor("[ad] interstitial ad closed");
            Sent(server, 0, "pressed:A", "released:A");
            Thread.Sleep(300);
            return phone;
        }

        // What the launcher printed while it ran the command.
        static List<string> Printed(Phone phone, string command)
        {
            // Drained first, so the read below starts with this command's output.
            phone.Drain();
            phone.Send(command);
            // A second command after the one being read: the launcher's answer to it, a line
            // starting with "[launcher]", marks where the first command's output ends, and that
            // line is not returned.
            phone.Send("tap -");
            var printed = new List<string>();
            string line;
            // WaitFor with an empty text takes whatever line comes next, since every string
            // contains "".
            while (!(line = phone.WaitFor("")).StartsWith("[launcher]"))
                printed.Add(line);
            return printed;
        }

        /// <summary>
        /// The number of events seen so far, handed to Since or Sent as a starting point.
        /// </summary>
        static int Mark(PcServer server)
        {
            lock (server.Seen)
                return server.Seen.Count;
        }

        /// <summary>
        /// Copied under the lock, so callers work on a snapshot.
        /// </summary>
        static List<string> Since(PcServer server, int mark)
        {
            lock (server.Seen)
                return server.Seen.Skip(mark).ToList();
        }

        // Waits until the server has received every event since the mark (the phone sends each on its own task, in any order).
        static void Sent(PcServer server, int mark, params string[] events)
        {
            // Polls every 50 ms for up to 10 s. Order and extra events don't matter, and one
            // matching line satisfies any repeat of the same event in the list; on timeout the
            // message names the missing events and everything seen since the mark.
            var end = DateTime.Now.AddSeconds(10);
            string[] missing;
            while ((missing = events.Where(e => !Since(server, mark).Contains("Pixel 7@" + e + "~")).ToArray()).Length > 0 && DateTime.Now < end)
                Thread.Sleep(50);
            Assert.True(missing.Length == 0, "server never received " + string.Join(", ", missing) + "; it received:\n" + string.Join("\n", Since(server, mark)));
        }
    }
}
