/*
 * Forms-side joystick that the platform renderer fills: it writes the stick's offset, distance,
 * angle, force and name into the bindable properties, then calls InterpretJoystick so that the
 * MainPage reads them. The ClassId passed in picks which of the page's two sticks handles the
 * update. StickPosition starts as "center" and StickName as empty, the same starting values as the
 * native layout's fields.
 */
using Xamarin.Forms;

namespace VGamepad.CustomControls
{
    public class JoystickControl : View
    {
        public static readonly BindableProperty XpositionProperty = BindableProperty.Create(nameof(Xposition), typeof(int), typeof(JoystickControl), 0);
        public static readonly BindableProperty YpositionProperty = BindableProperty.Create(nameof(Yposition), typeof(int), typeof(JoystickControl), 0);
        public static readonly BindableProperty DistanceProperty = BindableProperty.Create(nameof(Distance), typeof(int), typeof(JoystickControl), 0);
        public static readonly BindableProperty AngleProperty = BindableProperty.Create(nameof(Angle), typeof(int), typeof(JoystickControl), 0);
        public static readonly BindableProperty ForceProperty = BindableProperty.Create(nameof(Force), typeof(double), typeof(JoystickControl), 0.0);
        public static readonly BindableProperty StickNameProperty = BindableProperty.Create(nameof(StickName), typeof(string), typeof(JoystickControl), "");
        public static readonly BindableProperty StickPositionProperty = BindableProperty.Create(nameof(StickPosition), typeof(string), typeof(JoystickControl), "center");

        public int Xposition
        {
            get { return (int)GetValue(XpositionProperty); }
            set { SetValue(XpositionProperty, value); }
        }

        public int Yposition
        {
            get { return (int)GetValue(YpositionProperty); }
            set { SetValue(YpositionProperty, value); }
        }

        public int Distance
        {
            get { return (int)GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        public int Angle
        {
            get { return (int)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public double Force
        {
            get { return (double)GetValue(ForceProperty); }
            set { SetValue(ForceProperty, value); }
        }

        public string StickName
        {
            get { return (string)GetValue(StickNameProperty); }
            set { SetValue(StickNameProperty, value); }
        }

        public string StickPosition
        {
            get { return (string)GetValue(StickPositionProperty); }
            set { SetValue(StickPositionProperty, value); }
        }

        // Called by the platform renderer after it has put the stick's values on the control.
        public static void InterpretJoystick(string classId)
        {
            // Nothing happens while the main page is not a MainPage, including when it has not
            // been set.
            var page = Application.Current.MainPage as MainPage;
            if (page == null)
            {
                return;
            }
            // Only the exact id "JoystickControl2" goes to the second stick; any other id, null
            // included, goes to the first.
            if (classId == "JoystickControl2")
            {
                page.GetJoystickData2();
            }
            else
            {
                page.GetJoystickData();
            }
        }
    }
}
