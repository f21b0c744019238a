// Stand-in for Android's part in running VGamepad (not a rebuild of Android): it starts MainActivity as the
// launcher would, then reads lines: taps, presses, switches, sliders, finger touches on the custom controls'
// native views, accelerometer readings, pause/resume, and `screen` to print what is on the screen.
// While a dialog is open, the line typed answers it.
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Acr.UserDialogs;
using Android.Hardware;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using VGamepad;
using VGamepad.Droid;
using Xamarin.Forms;

namespace Launcher
{
    public static class Program
    {
        static MainActivity activity;

        public static void Main()
        {
            activity = new MainActivity();
            OnUiThread(() =>
            {
                activity.PerformCreate(null);
                activity.PerformStart();
                activity.PerformResume();
            });
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (UserDialogs.Answer(line))
                    continue;
                try
                {
                    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (words.FirstOrDefault() == "tap")
                        Tap(words[1]);
                    else
                        OnUiThread(() => Run(words));
                }
                catch (Exception e)
                {
                    Console.WriteLine("[launcher] " + (e.InnerException ?? e).Message);
                }
            }
            OnUiThread(() =>
            {
                activity.PerformPause();
                activity.PerformStop();
                activity.PerformDestroy();
            });
            Thread.Sleep(500);
        }

        static void OnUiThread(Action action) => Device.InvokeOnMainThreadAsync(action).Wait();

        static MainPage Page => (MainPage)Xamarin.Forms.Application.Current.MainPage;

        // The x:Name fields of the page, as Xamarin's build generates them.
        static FieldInfo[] NamedFields => typeof(MainPage).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(f => f.IsDefined(typeof(GeneratedCodeAttribute))).ToArray();

        // A finger reaches only what is on the screen.
        static T Find<T>(string name) where T : Element
        {
            var element = NamedFields.FirstOrDefault(f => f.Name == name)?.GetValue(Page) as T ?? throw new ArgumentException("no " + typeof(T).Name + " named " + name);
            return Shown(element) ? element : throw new ArgumentException(name + " is not on the screen");
        }

        // A finger holds a tap for about 100 ms: the press, then the release and the click (or the tap of a gesture recognizer).
        static void Tap(string name)
        {
            View view = null;
            OnUiThread(() => ((view = Find<View>(name)) as Button)?.SendPressed());
            Thread.Sleep(100);
            OnUiThread(() =>
            {
                if (view is Button button)
                {
                    button.SendReleased();
                    button.SendClicked();
                }
                foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                    tap.SendTapped(view);
            });
        }

        static void Run(string[] words)
        {
            if (words.Length == 0)
                return;
            switch (words[0])
            {
                case "press":
                    Find<Button>(words[1]).SendPressed();
                    break;
                case "release":
                    Find<Button>(words[1]).SendReleased();
                    break;
                case "toggle":
                    var toggle = Find<Switch>(words[1]);
                    toggle.IsToggled = !toggle.IsToggled;
                    break;
                case "slide":
                    Find<Slider>(words[1]).Value = Number(words[2]);
                    break;
                case "touch":
                    var actions = new[] { ("down", MotionEventActions.Down), ("move", MotionEventActions.Move), ("up", MotionEventActions.Up) };
                    var native = Xamarin.Forms.Platform.Android.Platform.GetRenderer(Find<VisualElement>(words[1])).View;
                    var time = Environment.TickCount64;
                    // Both the down time and the event time are the current tick count, so a move
                    // or up does not carry the down time of its gesture as it would on Android;
                    // this stub's Obtain drops both times anyway.
                    native.DispatchTouchEvent(MotionEvent.Obtain(time, time, actions.First(a => a.Item1 == words[2]).Item2, (float)Number(words[3]), (float)Number(words[4]), 0));
                    break;
                case "tilt":
                    AccelerometerSensor.Report((float)Number(words[1]), (float)Number(words[2]), (float)Number(words[3]));
                    break;
                case "pause":
                    activity.PerformPause();
                    activity.PerformStop();
                    break;
                case "resume":
                    activity.PerformRestart();
                    activity.PerformStart();
                    activity.PerformResume();
                    break;
                case "screen":
                    Screen();
                    break;
                default:
                    Console.WriteLine("[launcher] commands: tap|press|release|toggle NAME, slide NAME VALUE, touch NAME down|move|up X Y, tilt X Y Z, pause, resume, screen, quit");
                    break;
            }
        }

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        // Each element on the screen: name, type, bounds on the screen, text, colour, image.
        static void Screen()
        {
            var names = NamedFields.ToDictionary(f => f.GetValue(Page), f => f.Name);
            foreach (var element in Page.Descendants().OfType<VisualElement>().Where(Shown))
            {
                var line = (names.TryGetValue(element, out var name) ? name : element.ClassId ?? "-") + " " + element.GetType().Name + " " + OnScreen(element);
                if (element is Button button)
                    line += " text=" + button.Text + (button.ImageSource != null ? " image=" + button.ImageSource : "");
                if (element is Label label)
                    line += " text=" + label.Text;
                if (element is Image image)
                    line += " image=" + image.Source;
                if (element is Switch toggle)
                    line += toggle.IsToggled ? " on" : " off";
                if (element is VGamepad.CustomControls.JoystickControl stick)
                    line += " stick=" + stick.StickName;
                if (element is Slider slider)
                    line += " value=" + slider.Value.ToString(CultureInfo.InvariantCulture);
                if (element.BackgroundColor != Color.Default)
                    line += " colour=" + element.BackgroundColor;
                if (element.Opacity != 1)
                    line += " opacity=" + element.Opacity.ToString("0.##", CultureInfo.InvariantCulture);
                Console.WriteLine(line);
            }
        }

        // Visible, and its bounds on the screen overlap the screen.
        static bool Shown(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e is VisualElement visual && !visual.IsVisible)
                    return false;
            var bounds = OnScreen((VisualElement)element);
            return bounds.X < Page.Width && bounds.Right > 0 && bounds.Y < Page.Height && bounds.Bottom > 0;
        }

        // The element's bounds offset by its parents'.
        static Rectangle OnScreen(VisualElement element)
        {
            var bounds = element.Bounds;
            for (var e = element.Parent; e is VisualElement parent; e = e.Parent)
                bounds = new Rectangle(bounds.X + parent.X, bounds.Y + parent.Y, bounds.Width, bounds.Height);
            return bounds;
        }
    }
}
