/*
 * Motion and rumble tests: a "tilt x y z" command feeds the phone an accelerometer reading, and
 * the server must receive D-pad presses or JoystickControl values from it depending on which
 * motion switch is on, while "Shock:" lines sent by the server must vibrate the phone or set its
 * LED. Each test first goes through Start or Ready, so the phone is registered and its early
 * replies drained; then Next takes the next event line the server saw and Sent collects several in
 * any order. Switches and the slider are set by text commands and results read off the phone's
 * Screen lines.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace VGamepad.Tests
{
    public class MotionTests
    {
        // An accelerometer reading (m/s²) for which NaviAndroid finds this roll and pitch (degrees):
        // roll = atan2(-x, sqrt(y² + z²)), pitch = atan2(y, z).
        static string Tilt(double roll, double pitch)
        {
            // Tilt(-45, 0) gives x = -sin(-45°) * g = 6.9343, y = 0 and z = cos(-45°) * g =
            // 6.9343, printed "tilt 6.9343 0 6.9343"; invariant culture keeps the decimal point
            // whatever the machine's locale.
            double r = roll * Math.PI / 180, p = pitch * Math.PI / 180, g = 9.80665;
            return string.Format(CultureInfo.InvariantCulture, "tilt {0:0.####} {1:0.####} {2:0.####}",
                -Math.Sin(r) * g, Math.Cos(r) * Math.Sin(p) * g, Math.Cos(r) * Math.Cos(p) * g);
        }

        // For JoyMotionAndroid: atan2(y, sqrt(x² + z²)) = 30° and atan2(-x, sqrt(y² + z²)) = 0°; at sensitivity 0 the stick
        // goes to pitch 30° * 340 / 180 = 57 and roll (0 + 65) * magic number.
        const string TiltForward = "tilt 0 4.9033 8.4928";

        // The phone registers more than once at first and takes any data arriving meanwhile for a lost connection
        // (dropping what it sends then): let the "registered:" replies pass (the app checks them 2 s later).
        static void Ready(Phone phone, PcServer server)
        {
            server.WaitFor("id=Pixel 7");
            phone.Send("tap SettingButton");
            phone.ScreenUntil("MotionControlSwitch");
            // Both sides are drained only after the wait, so the first Next of a test returns an
            // event the test itself caused.
            Thread.Sleep(2000);
            phone.Drain();
            server.Drain();
        }

        static Phone Start(PcServer server, string ip)
        {
            var phone = Phone.Connected(ip);
            Ready(phone, server);
            return phone;
        }

        /// <summary>
        /// Relies on event lines being the ones holding "@" (the phone's name, @, the event, then
        /// ~); registration and connection lines have none.
        /// </summary>
        static string Next(PcServer server) => server.WaitFor("@");

        // Waits for all these events, in any order (the app sends each from its own task).
        static void Sent(PcServer server, params string[] keys)
        {
            // Each key is expected as a full line; Remove takes out one copy per arrival, and
            // events not in the list are read and dropped. There is no deadline here beyond
            // whatever Next's wait has.
            var missing = keys.Select(k => "Pixel 7@" + k + "~").ToList();
            while (missing.Count > 0)
                missing.Remove(Next(server));
        }

        // Turning a motion mode on switches the body tracker off, which releases everything.
        static void MotionOn(Phone phone, PcServer server, string name, params string[] alsoSent)
        {
            // The release arrives in the same unordered set as alsoSent, which carries the zeroing
            // of the mode being switched off.
            phone.Send("toggle " + name);
            Sent(server, alsoSent.Append("released:allall").ToArray());
        }

        static void ScreenUntilContains(Phone phone, string name, string text)
        {
            // Polls every 200 ms for up to 10 s; a missing line counts as empty so the loop keeps
            // waiting, and the last line read is what the assertion reports.
            var end = DateTime.Now.AddSeconds(10);
            string line;
            while (!(line = phone.Screen(name) ?? "").Contains(text) && DateTime.Now < end)
                Thread.Sleep(200);
            Assert.Contains(text, line);
        }

        /// <summary>
        /// At sensitivity 0, roll -45 with pitch 0 is inside the still window, so the first tilt
        /// releases; pitch -40 is past the sideways edge and presses NL; pitch 5 is back inside and
        /// releases.
        /// </summary>
        [Fact]
        public void TiltingWithDpadMotionOnPressesTheDirectionAndHoldingStillReleasesIt()
        {
            using (var server = new PcServer("127.0.0.20"))
            using (var phone = Start(server, "127.0.0.20"))
            {
                MotionOn(phone, server, "MotionControlSwitch");
                phone.Send(Tilt(-45, 0));
                Assert.Equal("Pixel 7@released:all~", Next(server));
                phone.Send(Tilt(-45, -40));
                Assert.Equal("Pixel 7@pressed:NL~", Next(server));
                phone.Send(Tilt(-45, 5));
                Assert.Equal("Pixel 7@released:all~", Next(server));
            }
        }

        [Fact]
        public void TheTiltRangesReverseXAxisOnlyAndSensitivityDecideTheDirection()
        {
            using (var server = new PcServer("127.0.0.21"))
            using (var phone = Start(server, "127.0.0.21"))
            {
                MotionOn(phone, server, "MotionControlSwitch");
                void Expect(double roll, double pitch, string key)
                {
                    phone.Send(Tilt(roll, pitch));
                    Assert.Equal("Pixel 7@" + key + "~", Next(server));
                }

                // Sensitivity 0: still within roll -57..-27 and pitch (plus (90 - |roll|) / 5) within ±20; sideways beyond ±35.
                Expect(-45, 0, "released:all");
                // At roll -45 the added term is (90 - 45) / 5 = 9, so pitch -27 gives 36, beyond
                // 35, and presses NL, while on the way back 10 gives 19, within 20, and releases;
                // the sends of -26 (35) and 11 (20) sit one degree short of those edges.
                phone.Send(Tilt(-45, -26));
                Expect(-45, -27, "pressed:NL");
                phone.Send(Tilt(-45, -50));
                Expect(-45, 40, "pressed:NR");
                // Roll alone: -70 lies below the still range -57..-27 and gives down, -10 above it
                // gives up; with a pitch of ±40 the two combine into the diagonals.
                Expect(-70, 0, "pressed:ND");
                Expect(-10, 0, "pressed:NU");
                Expect(-70, 40, "pressed:NDR");
                Expect(-10, 40, "pressed:NUR");
                Expect(-70, -40, "pressed:NDL");
                Expect(-10, -40, "pressed:NUL");
                phone.Send(Tilt(-45, 11));
                Expect(-45, 10, "released:all");

                // Reverse swaps only up and down: -70 now gives up, and the right part of a
                // diagonal stays right.
                phone.Send("toggle ReverseSwitch");
                Expect(-70, 0, "pressed:NU");
                Expect(-10, 0, "pressed:ND");
                Expect(-70, 40, "pressed:NUR");

                // With X-axis only on as well, the next event the server sees is the left press,
                // so the three tilts before it sent nothing.
                phone.Send("toggle XaxisSwitch");
                phone.Send(Tilt(-70, 0));
                phone.Send(Tilt(-70, 40));
                phone.Send(Tilt(-10, -40));
                Expect(-45, -40, "pressed:NL");
                phone.Send("toggle XaxisSwitch");
                phone.Send("toggle ReverseSwitch");

                // Sensitivity 6: still within roll -63..-21 and pitch ±26; sideways beyond ±41.
                phone.Send("slide SensitivitySlider 6");
                Expect(-24, 0, "released:all");
                // Pitch -30 at roll -45 gives 30 + 9 = 39, short of 41, so the next event is roll
                // -64's press downwards.
                phone.Send(Tilt(-45, -30));
                Expect(-64, 0, "pressed:ND");
            }
        }

        /// <summary>
        /// Values read as x, y, distance, angle in degrees and distance over a 206 radius: 57 and
        /// 65 give sqrt(57² + 65²) = 86.45, shown 86, and an angle of 360 - 48.75 = 311, y growing
        /// downwards; 86 / 206 = 0.42. Turning one stick's motion on turns the D-pad mode and the
        /// other stick's motion off.
        /// </summary>
        [Fact]
        public void TiltingWithStickMotionOnMovesThatStickAndTurnsTheOtherModesOff()
        {
            using (var server = new PcServer("127.0.0.22"))
            using (var phone = Start(server, "127.0.0.22"))
            {
                MotionOn(phone, server, "MotionControlSwitch");
                MotionOn(phone, server, "Joy1MotionSwitch");
                phone.Send(TiltForward);
                Assert.Equal("Pixel 7@JoystickControl,57,65,86,311,0.42~", Next(server));
                Assert.Contains(" off", phone.Screen("MotionControlSwitch"));
                phone.Send(Tilt(-45, 0));
                // The D-pad tests' still pose centres the stick, sending all zeros.
                Assert.Equal("Pixel 7@JoystickControl,0,0,0,0,0~", Next(server));

                // Switching to the second stick also zeroes the first one.
                MotionOn(phone, server, "Joy2MotionSwitch", "JoystickControl,0,0,0,0,0");
                phone.Send(TiltForward);
                Assert.Equal("Pixel 7@JoystickControl2,57,65,86,311,0.42~", Next(server));
                Assert.Contains(" off", phone.Screen("Joy1MotionSwitch"));

                // Switching back to the D-pad mode zeroes the second stick in turn.
                MotionOn(phone, server, "MotionControlSwitch", "JoystickControl2,0,0,0,0,0");
                phone.Send(Tilt(-45, -40));
                Assert.Equal("Pixel 7@pressed:NL~", Next(server));
                Assert.Contains(" off", phone.Screen("Joy2MotionSwitch"));
            }
        }

        /// <summary>
        /// Reverse negates y (65 becomes -65, the angle 311 becomes 48); X-axis only drops y,
        /// leaving x 57, distance 57 and 57 / 206 = 0.28.
        /// </summary>
        [Fact]
        public void ReverseXAxisOnlyAndSensitivityChangeTheStickMotion()
        {
            using (var server = new PcServer("127.0.0.23"))
            using (var phone = Start(server, "127.0.0.23"))
            {
                MotionOn(phone, server, "Joy1MotionSwitch");
                void Expect(string values)
                {
                    phone.Send(TiltForward);
                    Assert.Equal("Pixel 7@JoystickControl," + values + "~", Next(server));
                }

                phone.Send("toggle ReverseSwitch");
                Expect("57,-65,86,48,0.42");
                phone.Send("toggle XaxisSwitch");
                Expect("57,0,57,0,0.28");
                // Reverse turned on while X-axis only is on: the stick stays on the x axis (level, then forward).
                phone.Send("toggle ReverseSwitch");
                phone.Send("toggle ReverseSwitch");
                // A flat phone, all of g on z, brings the stick back to zero between the two
                // forward tilts.
                phone.Send("tilt 0 0 9.80665");
                Assert.Equal("Pixel 7@JoystickControl,0,0,0,0,0~", Next(server));
                Expect("57,0,57,0,0.28");
                phone.Send("toggle XaxisSwitch");
                Expect("57,-65,86,48,0.42");
                phone.Send("toggle ReverseSwitch");
                phone.Send("slide SensitivitySlider 6");
                // Sensitivity 6 with reverse off gives 49 and 53: sqrt(49² + 53²) = 72.2 and 360 -
                // 47.24 = 312.76, shown 312, so the angle drops its fraction.
                Expect("49,53,72,312,0.35");
            }
        }

        /// <summary>
        /// These settings hold no Joy1MotionSwitch and have both notice flags already True; the
        /// first start asks about motion control, and answering y turns first-stick motion on, lets
        /// the forward tilt move the stick and saves the switch.
        /// </summary>
        [Fact]
        public void AnsweringYesToTheFirstStartQuestionTurnsLeftStickMotionOn()
        {
            var dir = Phone.NewDataDir();
            Phone.Settings(dir, new[] { "ServerIPAddress\tstring\t127.0.0.24", "ServerPass\tstring\tsecret", "AdvertizeContiousTouch\tbool\tTrue",
                "WarnLatestUpdate\tbool\tTrue", "ControllerTheme\tstring\tXboxOneSBlack.png" });
            using (var server = new PcServer("127.0.0.24"))
            using (var phone = new Phone(dir))
            {
                phone.WaitFor("[confirm] Do you want to enable Motion Control?");
                phone.Send("y");
                Ready(phone, server);
                ScreenUntilContains(phone, "Joy1MotionSwitch", " on");
                phone.Send(TiltForward);
                Assert.Equal("Pixel 7@JoystickControl,57,65,86,311,0.42~", Next(server));
                Assert.Equal("True", Phone.SavedSettings(dir)["Joy1MotionSwitch"]);
            }
        }

        /// <summary>
        /// "Shock:large:100:" plus the phone's name vibrates 300 ms; "Shock:led:2:" picks the third
        /// colour of the table in the next test.
        /// </summary>
        [Fact]
        public void RumbleFromTheServerVibratesThePhoneAndTheLedTakesTheColourSent()
        {
            using (var server = new PcServer("127.0.0.25"))
            using (var phone = Start(server, "127.0.0.25"))
            {
                server.Send("Shock:large:100:Pixel 7");
                Assert.Equal("[vibrate] 300 ms", phone.WaitFor("[vibrate]"));
                server.Send("Shock:led:2:Pixel 7");
                ScreenUntilContains(phone, "LED", "colour=#FF0000FF");
            }
        }

        /// <summary>
        /// Motor and amount set the vibration: small with 100 gives 200 ms, largeSmall with 100
        /// gives 400 ms, small with 10 gives 20 ms.
        /// </summary>
        [Fact]
        public void EachMotorLedNumberAndRgbHasItsEffectUnlessTheSwitchIsOffOrTheNameIsAnothers()
        {
            using (var server = new PcServer("127.0.0.26"))
            using (var phone = Start(server, "127.0.0.26"))
            {
                server.Send("Shock:small:100:Pixel 7");
                Assert.Equal("[vibrate] 200 ms", phone.WaitFor("[vibrate]"));
                server.Send("Shock:largeSmall:100:Pixel 7");
                Assert.Equal("[vibrate] 400 ms", phone.WaitFor("[vibrate]"));
                var table = new[] { "#FFF8F8FF", "#FFFF0000", "#FF0000FF", "#FFFFFF00", "#FF008000", "#FF800080" };
                // From the last index down to 0, every message names a colour different from the
                // one before, so each wait must see a real change.
                for (int n = table.Length - 1; n >= 0; n--)
                {
                    server.Send("Shock:led:" + n + ":Pixel 7");
                    ScreenUntilContains(phone, "LED", "colour=" + table[n]);
                }
                // Three numbers are read as red, green and blue: 10, 20 and 30 are 0A, 14 and 1E
                // in hex, behind an opaque FF alpha.
                server.Send("Shock:led:10:20:30:Pixel 7");
                ScreenUntilContains(phone, "LED", "colour=#FF0A141E");

                // Nothing shows that a message was ignored; the phone reads one message per receive: let each arrive alone.
                void Ignored(string message)
                {
                    server.Send(message);
                    Thread.Sleep(300);
                }

                // Messages for another name, then for this phone with ShockSwitch off: the LED
                // still showing the RGB colour, and the 20 ms vibration being the next one
                // printed, show all four were ignored.
                Ignored("Shock:large:100:Pixel 8");
                Ignored("Shock:led:1:Pixel 8");
                phone.Send("toggle ShockSwitch");
                Assert.Contains(" off", phone.Screen("ShockSwitch"));
                Ignored("Shock:large:50:Pixel 7");
                Ignored("Shock:led:1:Pixel 7");
                Assert.Contains("colour=#FF0A141E", phone.Screen("LED"));
                phone.Send("toggle ShockSwitch");
                Assert.Contains(" on", phone.Screen("ShockSwitch"));
                server.Send("Shock:small:10:Pixel 7");
                Assert.Equal("[vibrate] 20 ms", phone.WaitFor("[vibrate]"));
            }
        }
    }
}
