/*
 * End-to-end tests for the Android gamepad app. Each test first writes tab-separated name, type
 * and value settings into a fresh data directory. It then starts the app, either by creating
 * MainActivity directly or through the Phone helper, and checks the prompts, the screen and what a
 * PcServer on a loopback address receives. Every test uses its own 127.0.0.x address, so a server
 * started by one test is never the one another test reaches.
 */
using System;
using System.Linq;
using System.Threading;
using View = Android.Views.View;
using AudioPlayEx.Droid;
using VGamepad.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Button = Xamarin.Forms.Button;
using Image = Xamarin.Forms.Image;

namespace VGamepad.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartingMainActivityLoadsTheAppItsPageAndTheNativeControls()
        {
            var dir = Phone.NewDataDir();
            Phone.Settings(dir, new[] { "ServerIPAddress\tstring\t127.0.0.5", "ServerPass\tstring\tsecret", "Joy1MotionSwitch\tbool\tFalse",
                "AdvertizeContiousTouch\tbool\tTrue", "WarnLatestUpdate\tbool\tTrue" });
            // This is set before MainActivity is created, so that creation already sees the
            // directory holding the settings just written.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            var activity = new MainActivity();
            // A null bundle makes this a fresh create. It runs on the UI thread, and Wait blocks
            // until it has finished.
            Device.InvokeOnMainThreadAsync(() => activity.PerformCreate(null)).Wait();
            // Polls at most 50 times with 200 ms between tries, about 10 seconds, until the
            // background shows XBOXnone.png. Source can still be null, hence the ?. operator. If
            // the image never appears, the loop simply ends and the assertion below fails.
            for (int i = 0; i < 50 && Device.InvokeOnMainThreadAsync(() => ((MainPage)Application.Current.MainPage).FindByName<Image>("Background").Source?.ToString()).Result != "XBOXnone.png"; i++)
                Thread.Sleep(200);
            Device.InvokeOnMainThreadAsync(() =>
            {
                var page = Assert.IsType<MainPage>(Assert.IsType<App>(Application.Current).MainPage);
                Assert.IsType<AudioService>(DependencyService.Get<AudioPlayEx.IAudio>());
                // Maps a named Forms element to the Android view its renderer created.
                View Native(string name) => Platform.GetRenderer(page.FindByName<VisualElement>(name)).View;
                Assert.NotNull(Native("Navigation").FindViewById<View>(Resource.Id.yellowGlow));
                Assert.NotNull(Native("Navigation").FindViewById<View>(Resource.Id.redGlow));
                Assert.NotNull(Native("_XYBAButton").FindViewById<View>(Resource.Id.glowRing));
                Assert.NotNull(Native("JoystickControl"));
                Assert.NotNull(Native("JoystickControl2"));
                var a = page.FindByName<Button>("A");
                var bounds = AbsoluteLayout.GetLayoutBounds(a);
                // A proportional AbsoluteLayout position places a child at (parent size minus
                // child size) times the factor. For example, a page width of 850.909, a button
                // width of 60 and X = 0.5 give 395.45. The check uses 6 decimal places.
                Assert.Equal((page.Width - a.Width) * bounds.X, a.Bounds.X, 6);
                Assert.Equal((page.Height - a.Height) * bounds.Y, a.Bounds.Y, 6);
                // 2340 / 2.75 is about 850.909, compared to 3 decimal places.
                Assert.Equal(2340 / 2.75, page.Width, 3);
                Assert.Equal("XBOXnone.png", page.FindByName<Image>("Background").Source.ToString());
                // With no server reachable yet, only the red LED is shown.
                Assert.True(page.FindByName<Image>("RedLED").IsVisible);
                Assert.False(page.FindByName<Image>("GreenLED").IsVisible);
            }).Wait();

            // Once the server is there and knows the password, the LED glows: its opacity changes on the UI thread only.
            int changes = 0, offUiThread = 0;
            // The LED frame is fetched on the UI thread, and the handler is attached before the
            // server starts, so every counted change follows the server's arrival.
            var led = Device.InvokeOnMainThreadAsync(() => ((MainPage)Application.Current.MainPage).FindByName<Frame>("LED")).Result;
            led.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(VisualElement.Opacity))
                    return;
                Interlocked.Increment(ref changes);
                // IsInvokeRequired is true when the event was raised off the UI thread.
                if (Device.IsInvokeRequired)
                    Interlocked.Increment(ref offUiThread);
            };
            using (new PcServer("127.0.0.5"))
            {
                // Waits up to 150 × 200 ms, 30 seconds, for five opacity changes. The server is
                // disposed when the using block ends.
                for (int i = 0; i < 150 && changes < 5; i++)
                    Thread.Sleep(200);
            }
            Assert.True(changes >= 5, "the LED never glowed");
            Assert.Equal(0, offUiThread);
        }

        [Fact]
        public void FirstStartAsksForTheIpThenThePasswordAndThePadReachesTheServer()
        {
            var dir = Phone.NewDataDir();
            // No IP or password is stored, so the first start must ask for both.
            Phone.Settings(dir, new[] { "Joy1MotionSwitch\tbool\tFalse", "AdvertizeContiousTouch\tbool\tTrue" });
            using (var server = new PcServer("127.0.0.2"))
            using (var phone = new Phone(dir))
            {
                phone.WaitFor("[prompt] Please enter the IP");
                // An empty answer only brings the IP prompt back.
                phone.Send("");
                phone.WaitFor("[prompt] Please enter the IP");
                // "1.2.3" has three parts, so it raises the format alert. The empty send then
                // dismisses it and the IP prompt returns.
                phone.Send("1.2.3");
                phone.WaitFor("[alert] Warning: Wrong IP Format!");
                phone.Send("");
                phone.WaitFor("[prompt] Please enter the IP");
                phone.Send("127.0.0.2");
                server.WaitFor("# phone connected");
                phone.WaitFor("[prompt] Please Set A Password");
                phone.Send("secret");
                server.WaitFor("id=Pixel 7,xbox,android");
                // ScreenUntil waits for the element to appear; with false, it waits for it to be
                // gone.
                phone.ScreenUntil("GreenLED");
                phone.ScreenUntil("RedLED", false);
                phone.Send("tap A");
                server.WaitFor("Pixel 7@pressed:A~");
                server.WaitFor("Pixel 7@released:A~");
                phone.Send("tap SettingButton");
                Assert.Contains("text=127.0.0.2", phone.Screen("ServerIPValue"));
                // Both answers must have been written back to the data directory.
                var saved = Phone.SavedSettings(phone.DataDir);
                Assert.Equal("127.0.0.2", saved["ServerIPAddress"]);
                Assert.Equal("secret", saved["ServerPass"]);
            }
        }

        [Fact]
        public void AnotherPasswordThanTheServersKeepsTheLedRedUntilItIsChanged()
        {
            var dir = Phone.NewDataDir();
            // The IP is stored but the password is not, so only the password prompt appears.
            Phone.Settings(dir, new[] { "ServerIPAddress\tstring\t127.0.0.3", "Joy1MotionSwitch\tbool\tFalse", "AdvertizeContiousTouch\tbool\tTrue" });
            using (var server = new PcServer("127.0.0.3"))
            using (var phone = new Phone(dir))
            {
                phone.WaitFor("[prompt] Please Set A Password");
                phone.Send("");
                phone.WaitFor("[prompt] Please Set A Password");
                phone.Send("wrong");
                server.WaitFor("# phone connected");
                // This gives the LED two seconds in which it could wrongly turn green.
                Thread.Sleep(2000);
                Assert.NotNull(phone.Screen("RedLED"));
                Assert.Null(phone.Screen("GreenLED"));
                phone.Send("tap SettingButton");
                phone.Send("tap ChangePass");
                phone.WaitFor("[prompt] Please Set A Password");
                phone.Send("secret");
                // Only after the stored password is changed does the registration reach the
                // server.
                server.WaitFor("id=Pixel 7");
                phone.ScreenUntil("GreenLED");
                phone.ScreenUntil("RedLED", false);
                Assert.Equal("secret", Phone.SavedSettings(dir)["ServerPass"]);
            }
        }

        [Fact]
        public void TheAcceptedRegistrationIsNotSentAgainAndChangingTheIpConnectsAgain()
        {
            using (var server = new PcServer("127.0.0.4"))
            using (var phone = Phone.Connected("127.0.0.4"))
            {
                server.WaitFor("id=Pixel 7,xbox,android");
                Thread.Sleep(2000);
                // The registration count is taken after a two-second settle. It must stay the same
                // over the next seven seconds.
                int registrations = server.Seen.Count(m => m.StartsWith("id="));
                Thread.Sleep(7000);
                Assert.Equal(registrations, server.Seen.Count(m => m.StartsWith("id=")));
                phone.Send("tap SettingButton");
                phone.Send("tap ChangeIP");
                phone.WaitFor("[prompt] Please enter the IP");
                // Drain runs before the IP is sent, so that earlier messages are not what
                // satisfies the next WaitFor.
                server.Drain();
                phone.Send("127.0.0.4");
                server.WaitFor("# phone connected");
                // Then to an IP where no server is, and back once the keep-alive has tried it again: the socket that never connected is let go.
                phone.Send("tap ChangeIP");
                phone.WaitFor("[prompt] Please enter the IP");
                phone.Send("127.0.0.99");
                // Five seconds at an address with no server.
                Thread.Sleep(5000);
                phone.Send("tap ChangeIP");
                phone.WaitFor("[prompt] Please enter the IP");
                server.Drain();
                phone.Send("127.0.0.4");
                // Returning to the working address must register again.
                server.WaitFor("id=Pixel 7");
            }
        }
    }
}
