/*
 * Turns either a finger on the layout or a "pitch,roll" string into the stick's offset from the
 * layout's centre, and passes it to the callback stored by AddTouchListener. OnTouch and MoveStick
 * both feed Report. Report clamps the offset to the circle inscribed in the layout, works out the
 * angle and force, and adds the current stickName. Nothing is reported until AddTouchListener has
 * stored a callback, and touches only arrive after that call. RemoveTouchListener stops both.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace VGamepad.Droid.JoystickAndroidCustomControl
{
    // The native joystick: reports the stick's offset from its centre (finger or motion control).
    class JoystickMainLayout : LinearLayout, View.IOnTouchListener
    {
        public string stickName = "";
        public string stickPosition = "center";

        /// <summary>
        /// Receives dx, dy, the clamped distance, the angle in degrees, the force and the stick
        /// name; while it is null, reports are dropped.
        /// </summary>
        private Action<int, int, int, int, double, string> _updateValues;

        public JoystickMainLayout(Context context) : base(context)
        {
        }

        public void AddTouchListener(Action<int, int, int, int, double, string> updateValues)
        {
            _updateValues = updateValues;
            SetOnTouchListener(this);
        }

        public void RemoveTouchListener()
        {
            SetOnTouchListener(null);
            _updateValues = null;
        }

        public void ChangeStick(string stickName)
        {
            this.stickName = stickName;
        }

        // "center" or "pitch,roll" (pixel offsets from the centre) from the motion control.
        public void MoveStick(string stickPosition)
        {
            this.stickPosition = stickPosition;
            if (string.IsNullOrEmpty(stickPosition) || stickPosition == "center")
            {
                Report(0, 0);
                return;
            }
            var parts = stickPosition.Split(',');
            // Input that is not exactly two integers is ignored: stickPosition keeps the string,
            // but nothing is reported.
            if (parts.Length == 2
                && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int pitch)
                && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int roll))
            {
                Report(pitch, roll);
            }
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    // Offsets are in pixels from the layout's centre, with y growing downwards;
                    // for example, a touch at (150, 50) in a 200×200 layout gives (50, -50).
                    Report(e.GetX() - Width / 2f, e.GetY() - Height / 2f);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    Report(0, 0);
                    break;
            }
            // Returning true claims the gesture, so the Move and Up events that follow a Down keep
            // arriving here.
            return true;
        }

        private void Report(double dx, double dy)
        {
            double radius = Math.Min(Width, Height) / 2.0;
            double length = Math.Sqrt(dx * dx + dy * dy);
            // An offset beyond the inscribed circle is scaled back onto it: in a 200×200 layout
            // the radius is 100, so (300, 400), whose length is 500, becomes (60, 80) with length
            // 100.
            if (length > radius)
            {
                if (length > 0)
                {
                    dx = dx * radius / length;
                    dy = dy * radius / length;
                }
                length = radius;
            }
            // dy is negated so that angles count anticlockwise from the right, with up at 90; (50,
            // -50) gives 45, and (0, 50) gives -90, which becomes 270.
            double degrees = Math.Atan2(-dy, dx) * 180 / Math.PI;
            if (degrees < 0)
            {
                degrees += 360;
            }
            // The % 360 catches a tiny negative angle that reaches exactly 360 after the addition
            // and turns it into 0.
            int angle = (int)degrees % 360;
            // Force is the offset as a fraction of the radius, 0 to 1 in hundredths; a zero-size
            // layout reports 0 instead of dividing by zero.
            double force = radius > 0 ? Math.Round(length / radius, 2) : 0;
            _updateValues?.Invoke((int)dx, (int)dy, (int)length, angle, force, stickName);
        }
    }
}
