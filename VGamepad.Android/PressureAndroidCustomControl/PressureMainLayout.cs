/*
 * Passes the finger's pressure from touches on the layout to the callback given to
 * AddTouchListener, and 0 when the touch lifts, is cancelled or goes outside; RemoveTouchListener
 * detaches both.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace VGamepad.Droid.PressureAndroidCustomControl
{
    // The native pressure surface: reports the finger's pressure, 0 when it lifts.
    class PressureMainLayout : LinearLayout, View.IOnTouchListener
    {
        private Action<double> _updateValues;

        public PressureMainLayout(Context context) : base(context)
        {
        }

        public void AddTouchListener(Action<double> updateValues)
        {
            _updateValues = updateValues;
            SetOnTouchListener(this);
        }

        public void RemoveTouchListener()
        {
            SetOnTouchListener(null);
            _updateValues = null;
        }

        public bool OnTouch(View v, MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                case MotionEventActions.Move:
                    // The MotionEvent's pressure is passed on as it is, without scaling.
                    _updateValues?.Invoke(e.Pressure);
                    break;
                case MotionEventActions.Up:
                case MotionEventActions.Cancel:
                case MotionEventActions.Outside:
                    _updateValues?.Invoke(0);
                    break;
            }
            // Returning true keeps the Move and Up events coming after a Down.
            return true;
        }
    }
}
