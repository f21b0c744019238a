/*
 * End-to-end tests of the settings panel. Each test starts a `PcServer` on its own loopback
 * address and a `Phone`, waits for registration and the banner line, then drives taps, toggles,
 * slides and touches. It checks the screen listing, the server's messages and the saved settings
 * file. Several tests dispose the phone and start a new one on the same data folder, to check that
 * saved values come back. The helpers poll the listing, because a change may not appear in the
 * first listing after a command, and parse listing lines into x, y, width and height.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using Xunit;

namespace VGamepad.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void TheSettingButtonOpensAndClosesTheSettingsPanelAndSticksOpensTheGallery()
        {
            using (var server = new PcServer("127.0.0.30"))
            using (var phone = Phone.Connected("127.0.0.30"))
            {
                Started(server, phone);
                // The first tap shows the panel's contents and the second hides them again.
                // `MyLayout` serves as the marker that the panel is closed.
                Assert.Null(phone.Screen("MyLayout"));
                phone.Send("tap SettingButton");
                phone.ScreenUntil("SoundSwitch");
                phone.Send("tap SettingButton");
                phone.ScreenUntil("MyLayout", false);
                phone.Send("tap SettingButton");
                // The panel is opened again and `Sticks` is tapped, so the gallery items must
                // appear.
                phone.Send("tap Sticks");
                phone.ScreenUntil("Stick4");
                Assert.NotNull(phone.Screen("StickGallery"));
            }
        }

        [Fact]
        public void SwitchesAndTheSliderKeepTheirValuesAcrossARestart()
        {
            string dir;
            using (var server = new PcServer("127.0.0.31"))
            {
                using (var phone = Phone.Connected("127.0.0.31"))
                {
                    // The data folder is kept so the second phone starts from the settings the
                    // first one saved.
                    dir = phone.DataDir;
                    Started(server, phone);
                    phone.Send("tap A");
                    // Confirms that sound and vibration are on by default before the switches
                    // below flip them.
                    phone.WaitFor("[sound] click");
                    phone.WaitFor("[vibrate] 30 ms");
                    phone.Send("tap SettingButton");
                    foreach (var name in new[] { "SoundSwitch", "HapticSwitch", "ReverseSwitch", "XaxisSwitch", "ShockSwitch", "XYBASwitch", "Joy2MotionSwitch" })
                        phone.Send("toggle " + name);
                    phone.Send("slide SensitivitySlider 4");
                    // Waits until the last toggled switch shows on before the phone is disposed.
                    Shows(phone, "Joy2MotionSwitch", " on");
                }
                // Clears the first phone's messages so `Started` waits for the new phone's
                // registration.
                server.Drain();
                using (var phone = new Phone(dir))
                {
                    Started(server, phone);
                    phone.Send("tap SettingButton");
                    Shows(phone, "Joy2MotionSwitch", " on");
                    // The toggled sound, haptic, shock and XYBA switches must come back off, and
                    // the untouched motion switches must stay off.
                    foreach (var name in new[] { "SoundSwitch", "HapticSwitch", "ShockSwitch", "XYBASwitch", "MotionControlSwitch", "Joy1MotionSwitch" })
                        Assert.EndsWith(" off", phone.Screen(name));
                    Assert.EndsWith(" on", phone.Screen("ReverseSwitch"));
                    Assert.EndsWith(" on", phone.Screen("XaxisSwitch"));
                    Assert.EndsWith("value=4", phone.Screen("SensitivitySlider"));
                    Assert.Null(phone.Screen("_XYBAButton"));
                    phone.Send("tap SettingButton");
                    phone.Send("tap A");
                    server.WaitFor("Pixel 7@pressed:A~");
                    // One more listing round trip, so any output the tap causes is in `Output`
                    // before it is checked.
                    phone.Screen("A");
                    // Locked because the output handlers may still be appending.
                    lock (phone.Output)
                        Assert.DoesNotContain(phone.Output, l => l.StartsWith("[sound]") || l.StartsWith("[vibrate]"));
                }
            }
        }

        [Fact]
        public void EachThemeButtonChangesThePadReRegistersItsKindAndIsRestoredAtTheNextStart()
        {
            // button, background, saved theme, PS?, no background?
            var themes = new[]
            {
                ("GreenTheme", "XboxOneSGreen.png", "XboxOneSGreen.png", false, false),
                ("PSNoneTheme", "psnone", "PSnone.png", true, true),
                ("BlackTheme", "XboxOneSBlack.png", "XboxOneSBlack.png", false, false),
                ("XboxNoneTheme", "xboxnone", "XBOXnone.png", false, true),
                ("WhiteTheme", "XboxOneSWhite.png", "XboxOneSWhite.png", false, false),
                ("PSGoldTheme", "PSGold.png", "PSGold.png", true, false)
            };
            using (var server = new PcServer("127.0.0.32"))
            {
                var phone = Phone.Connected("127.0.0.32");
                try
                {
                    // Waits for the first registration, made with the default black theme's kind.
                    server.WaitFor("id=Pixel 7,xbox,android");
                    Thread.Sleep(2000); // the app re-registers only once the server has accepted its registration
                    // The default black theme is not a PS theme, so the first change of kind is
                    // measured from false.
                    var wasPs = false;
                    phone.Send("tap SettingButton");
                    foreach (var (button, background, saved, ps, none) in themes)
                    {
                        // Clears older messages so `WaitFor("id=")` below sees only a
                        // re-registration caused by this theme.
                        server.Drain();
                        phone.Send("tap " + button);
                        Shows(phone, "Background", "image=" + background);
                        AssertPad(phone, ps, none);
                        Assert.Equal(saved, Phone.SavedSettings(phone.DataDir)["ControllerTheme"]);
                        // A re-registration is expected only when the kind changes. The second row
                        // flips ps from false to true, the third flips it back, and the fifth
                        // follows the fourth without a change.
                        if (ps != wasPs)
                            Assert.Equal("id=Pixel 7," + (ps ? "ps" : "xbox") + ",android", server.WaitFor("id="));
                        wasPs = ps;
                    }
                    // Disposed inside the try block. The `finally` disposes again, which `Dispose`
                    // tolerates.
                    phone.Dispose();
                    server.Drain();
                    phone = new Phone(phone.DataDir);
                    // The last theme in the table is the PS gold one, so the new phone registers
                    // with the ps kind and shows that background.
                    Assert.Equal("id=Pixel 7,ps,android", server.WaitFor("id="));
                    Shows(phone, "Background", "image=PSGold.png");
                    AssertPad(phone, true, false);
                }
                finally
                {
                    phone.Dispose();
                }
            }
        }

        [Fact]
        public void AMovedButtonIsSavedForTheThemeComesBackAtTheNextStartAndResetPutsItBack()
        {
            // A phone whose numbers have a decimal comma saves and reads its places as any other.
            const string culture = "de_DE.UTF-8";
            using (var server = new PcServer("127.0.0.33"))
            {
                var phone = new Phone(Phone.ConnectedSettings("127.0.0.33"), culture);
                try
                {
                    Started(server, phone);
                    var start = Bounds(phone.Screen("A"));
                    phone.Send("tap SettingButton");
                    phone.Send("toggle RearrangeSwitch");
                    phone.ScreenUntil("UP");
                    phone.Send("tap A");
                    Hold(phone, "UP");
                    var moved = Bounds(phone.Screen("A"));
                    // The x coordinate must be unchanged to one decimal place, because pressing
                    // `UP` should change only y.
                    Assert.Equal(start[0], moved[0], 1);
                    Assert.True(moved[1] < start[1] - 5, "A did not move up");
                    phone.Send("tap Save");
                    phone.ScreenUntil("UP", false);
                    // Saved as width, height, x, y and corner radius under the theme's file name
                    // plus `_A`. The values parse with an invariant decimal point even under the
                    // comma locale.
                    AssertSaved(Phone.SavedSettings(phone.DataDir)["XboxOneSBlack.png_A"], 48, 48, moved[0], moved[1], 29);

                    phone.Dispose();
                    phone = new Phone(phone.DataDir, culture);
                    Started(server, phone);
                    ShowsAt(phone, "A", moved[0], moved[1]);
                    phone.Send("tap SettingButton");
                    phone.Send("tap ResetButton");
                    phone.WaitFor("[alert] Info: Buttons moved back to default locations");
                    // An empty line is sent to answer the alert.
                    phone.Send("");
                    ShowsAt(phone, "A", start[0], start[1]);
                    // The reset removes the saved place instead of writing the default one.
                    Assert.False(Phone.SavedSettings(phone.DataDir).ContainsKey("XboxOneSBlack.png_A"));
                }
                finally
                {
                    phone.Dispose();
                }
            }
        }

        [Fact]
        public void AChosenStickSkinsBothSticksIsSavedForTheThemeAndComesBackAtTheNextStart()
        {
            using (var server = new PcServer("127.0.0.34"))
            {
                var phone = Phone.Connected("127.0.0.34");
                try
                {
                    Started(server, phone);
                    // `stick2` is the skin shown when the theme has no saved stick.
                    Shows(phone, "JoystickControl", "stick=stick2");
                    phone.Send("tap SettingButton");
                    phone.Send("tap Sticks");
                    phone.ScreenUntil("Stick3");
                    phone.Send("tap Stick3");
                    phone.ScreenUntil("StickGallery", false);
                    Assert.Null(phone.Screen("MyLayout"));
                    Assert.Contains("stick=stick3", phone.Screen("JoystickControl"));
                    Assert.Contains("stick=stick3", phone.Screen("JoystickControl2"));
                    // The skin is saved under the theme's file name plus `_Stick`, so one choice
                    // covers both sticks.
                    Assert.Equal("stick3", Phone.SavedSettings(phone.DataDir)["XboxOneSBlack.png_Stick"]);

                    phone.Dispose();
                    phone = new Phone(phone.DataDir);
                    Started(server, phone);
                    Shows(phone, "JoystickControl", "stick=stick3");
                    Assert.Contains("stick=stick3", phone.Screen("JoystickControl2"));
                }
                finally
                {
                    phone.Dispose();
                }
            }
        }

        [Fact]
        public void MovingNeedsASelectionAndSticksTheDpadAndSizesAreSavedInTheirFormat()
        {
            using (var server = new PcServer("127.0.0.35"))
            using (var phone = Phone.Connected("127.0.0.35"))
            {
                Started(server, phone);
                var stick = Bounds(phone.Screen("JoystickControl"));
                var pad = Bounds(phone.Screen("Navigation"));
                phone.Send("tap SettingButton");
                phone.Send("toggle RearrangeSwitch");
                phone.ScreenUntil("UP");
                phone.Send("press UP");
                // With nothing selected, pressing a direction brings a warning instead of moving
                // anything.
                phone.WaitFor("[alert] Warning: Select a button to move");
                phone.Send("");
                phone.Send("release UP");
                // The touch down and up select the stick, so the following `Hold` moves it; the
                // D-pad is selected the same way.
                phone.Send("touch JoystickControl down 200 200");
                phone.Send("touch JoystickControl up 200 200");
                Hold(phone, "Right");
                phone.Send("touch Navigation down 200 100");
                phone.Send("touch Navigation up 200 100");
                Hold(phone, "Down");
                phone.Send("tap B");
                Hold(phone, "Enlarge");
                var movedStick = Bounds(phone.Screen("JoystickControl"));
                var movedPad = Bounds(phone.Screen("Navigation"));
                var b = Bounds(phone.Screen("B"));
                // Each move must change only one axis, so the other coordinate is compared
                // exactly.
                Assert.True(movedStick[0] > stick[0] + 5 && movedStick[1] == stick[1], "the stick did not move right");
                Assert.True(movedPad[1] > pad[1] + 5 && movedPad[0] == pad[0], "the D-pad did not move down");
                // B starts at 48x48, so it must be larger than 55 and still square after
                // `Enlarge`.
                Assert.True(b[2] > 55 && b[3] == b[2], "B was not enlarged");
                phone.Send("tap Save");
                phone.ScreenUntil("UP", false);
                var saved = Phone.SavedSettings(phone.DataDir);
                // Sticks and the D-pad are saved with four fields, without a corner radius.
                AssertSaved(saved["XboxOneSBlack.png_JoystickControl"], 150, 150, movedStick[0], movedStick[1]);
                AssertSaved(saved["XboxOneSBlack.png_Navigation"], 150, 150, movedPad[0], movedPad[1]);
                // The radius grows with the size: for example, a width of 60 gives 29 + 60 − 48 =
                // 41.
                AssertSaved(saved["XboxOneSBlack.png_B"], b[2], b[2], b[0], b[1], 29 + b[2] - 48);
            }
        }

        [Fact]
        public void SavedPlacesAndSticksApplyOnlyToTheirTheme()
        {
            using (var server = new PcServer("127.0.0.36"))
            using (var phone = Phone.Connected("127.0.0.36", "PSGold.png_B\tstring\t60,60,100,120,30", "PSGold.png_JoystickControl2\tstring\t150,150,300,50", "PSGold.png_Stick\tstring\tstick4"))
            {
                Started(server, phone);
                var stick = phone.Screen("JoystickControl2");
                Assert.Contains("stick=stick2", stick);
                Assert.Contains(" 48x48 ", phone.Screen("B"));
                phone.Send("tap SettingButton");
                phone.Send("tap PSGoldTheme");
                // The saved `150,150,300,50` (width, height, x, y) is listed as `300,50 150x150`,
                // after the element's name and type.
                Shows(phone, "JoystickControl2", "JoystickControl2 JoystickControl 300,50 150x150 stick=stick4");
                Assert.StartsWith("B Button 100,120 60x60 ", phone.Screen("B"));
                phone.Send("tap BlackTheme");
                // After returning to the black theme, the stick's line must be exactly what it was
                // at start.
                Shows(phone, "JoystickControl2", stick);
            }
        }

        // The pad as the theme shows it: guide, touchpad, Menu/View layout, the images standing in for a missing background.
        static void AssertPad(Phone phone, bool ps, bool none)
        {
            Assert.Contains(ps ? "image=PS.png" : "image=xbox.png", phone.Screen("Guide"));
            Assert.Equal(ps, phone.Screen("Touchpad") != null);
            // The View button is 35 px wide with no background, 40 px on a PS theme and 45 px
            // otherwise.
            Assert.Contains(none ? " 35x35 " : ps ? " 40x40 " : " 45x45 ", phone.Screen("View"));
            var image = phone.Screen(ps ? "A_PSimage" : "A_image");
            Assert.Equal(none, image != null);
            if (none)
                Assert.Equal(Bounds(phone.Screen("A")), Bounds(image));
            Assert.Null(phone.Screen(ps ? "A_image" : "A_PSimage"));
        }

        // The phone is connected and its page laid out for the theme (the banner loads just before).
        static void Started(PcServer server, Phone phone)
        {
            // Waits for the server to receive the registration message that begins with this id.
            server.WaitFor("id=Pixel 7");
            phone.WaitFor("[ad] banner ad loaded");
        }

        static void Hold(Phone phone, string button)
        {
            phone.Send("press " + button);
            // Keeps the button pressed for 300 ms, which the move and enlarge checks rely on to
            // see a change.
            Thread.Sleep(300);
            phone.Send("release " + button);
        }

        // Polls the screen until the element's line holds the text.
        static string Shows(Phone phone, string name, string text)
        {
            var end = DateTime.Now.AddSeconds(10);
            string line;
            // A missing element counts as empty text until the deadline, and the assertion then
            // reports that it was never shown.
            while (!((line = phone.Screen(name)) ?? "").Contains(text) && DateTime.Now < end)
                Thread.Sleep(300);
            Assert.Contains(text, line ?? name + " not shown");
            return line;
        }

        // x, y, width, height of a `screen` line.
        static double[] Bounds(string line)
        {
            var parts = line.Split(' ');
            // A listing line reads name, type, `x,y`, `WxH`, so `B Button 100,120 60x60` gives
            // [100, 120, 60, 60].
            return parts[2].Split(',').Concat(parts[3].Split('x')).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        // Polls the screen until the element is at the place (the screen shows one decimal).
        static void ShowsAt(Phone phone, string name, double x, double y)
        {
            var end = DateTime.Now.AddSeconds(10);
            double[] bounds;
            // A tolerance of 0.1 allows for the listing's single decimal place.
            while (!(Math.Abs((bounds = Bounds(phone.Screen(name)))[0] - x) < 0.1 && Math.Abs(bounds[1] - y) < 0.1) && DateTime.Now < end)
                Thread.Sleep(300);
            Assert.Equal(new[] { x, y }, bounds.Take(2), (a, b) => Math.Abs(a - b) < 0.1);
        }

        // A saved place: "width,height,x,y[,cornerRadius]".
        static void AssertSaved(string saved, params double[] expected)
        {
            var values = saved.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture));
            // The field count must match too, so an extra or a missing corner radius fails.
            Assert.Equal(expected, values, (a, b) => Math.Abs(a - b) < 0.1);
        }
    }
}
