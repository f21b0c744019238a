/*
 * Moves a glow between eight fixed positions as the finger drags and reports which position is
 * pressed. Touches on the TouchULayout container reach OnTouch, which turns the finger position
 * into a glow-sized rectangle in the parent's coordinates. InRange then picks the first table
 * entry whose four edges are each within tolerance, moves the glow there and reports ("pressed",
 * key). Lifting the finger restores the rest rectangle and reports ("released", "all").
 * ChangeTouchButton swaps the active glow, or places it on a named entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;

namespace VGamepad.Droid.CustomRenderers
{
    internal class TouchMainLayout : LinearLayout, Android.Views.View.IOnTouchListener
    {
        private Action<string, string> _updateValues;
        /// <summary>
        /// Rectangles stored as left, top, right, bottom in the parent's coordinates; InRange
        /// matches against them, and ChangeTouchButton lays the glow out on them directly.
        /// </summary>
        private Dictionary<string, Tuple<int, int, int, int>> coordinates = new Dictionary<string, Tuple<int, int, int, int>>(); //LTRB
        /// <summary>
        /// Largest per-edge distance between a candidate rectangle and an entry that still counts
        /// as a match; the test is inclusive, so exactly 95 matches.
        /// </summary>
        private int acceptableDifference = 95;
        /// <summary>
        /// Added to a matched entry's left and right (differenceX) or top and bottom (differenceY)
        /// before OnTouch lays the glow out there.
        /// </summary>
        private int differenceX = 15;
        private int differenceY = -10;
        public string touchButtonTrigger = "";
        /// <summary>
        /// Only the first ChangeTouchButton call given a position key or "all" can apply the
        /// 25-pixel shift.
        /// </summary>
        private bool firstUse = true;

        /// <summary>
        /// The glow's offset in its parent is captured on Down and reused on every Move of the same
        /// gesture.
        /// </summary>
        float _xInView;
        float _yInView;

        /// <summary>
        /// Rest rectangle of the glow. All four at zero means it is not yet recorded, and the next
        /// touch or ChangeTouchButton call reads it from a glow.
        /// </summary>
        private int left;
        private int right;
        private int top;
        private int bottom;
        private LinearLayout yellowGlow;
        private LinearLayout redGlow;
        private LinearLayout glow;
        private LinearLayout _myTouch;

        private Tuple<int, int, int, int> coordinate;
        private KeyValuePair<string, Tuple<int, int, int, int>> result;

        public TouchMainLayout(Context context) : base(context)
        {
            SetContent(context);
        }

        public TouchMainLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetContent(context);
        }

        public TouchMainLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetContent(context);
        }

        public TouchMainLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetContent(context);
        }

        /// <summary>
        /// Every constructor calls this, so the table and both glow references exist before any
        /// touch arrives.
        /// </summary>
        private void SetContent(Context context)
        {
            var inflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            inflater.Inflate(Resource.Xml.touch_layout, this);

            this.SetMinimumWidth(100);
            this.SetMinimumHeight(100);

            coordinates.Add("NU", new Tuple<int, int, int, int>(55, -65, 229, 116));
            coordinates.Add("NUR", new Tuple<int, int, int, int>(133, -35, 280, 125));
            coordinates.Add("NR", new Tuple<int, int, int, int>(155, 45, 325, 215));
            coordinates.Add("NDR", new Tuple<int, int, int, int>(133, 133, 280, 303));
            coordinates.Add("ND", new Tuple<int, int, int, int>(74, 181, 224, 331));
            coordinates.Add("NDL", new Tuple<int, int, int, int>(-5, 142, 144, 292));
            coordinates.Add("NL", new Tuple<int, int, int, int>(-25, 62, 125, 212));
            coordinates.Add("NUL", new Tuple<int, int, int, int>(-5, -20, 145, 130));

            this.SetGravity(GravityFlags.Center);

            yellowGlow = FindViewById<LinearLayout>(Resource.Id.yellowGlow);
            redGlow = FindViewById<LinearLayout>(Resource.Id.redGlow);
        }

        #region ontouch

        /// <summary>
        /// Always returns true, so the gesture's later events keep arriving; an exception thrown
        /// anywhere here is swallowed with the same result.
        /// </summary>
        public bool OnTouch(View v, MotionEvent e)
        {
            try
            {
                if (touchButtonTrigger == "" || touchButtonTrigger == "yellowGlow")
                {
                    glow = yellowGlow;
                }
                else
                {
                    glow = redGlow;
                }

                if (left == 0 && right == 0 && top == 0 && bottom == 0)
                {
                    //record original coordinates
                    left = glow.Left;
                    right = glow.Right;
                    top = glow.Top;
                    bottom = glow.Bottom;
                }

                switch (e.Action)
                {
                    // Up, Cancel and Outside all put the glow back at its rest rectangle and
                    // report key "all" as released.
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                    case MotionEventActions.Outside:
                        //release the button and return it to its original position
                        glow.Layout(left, top, right, bottom);
                        TriggerButton("all", "released");
                        break;

                    // The new left is the raw touch X minus the glow's offset minus the parent's
                    // screen X, with the glow's size kept. For example, RawX 500, GetX 100 and
                    // parent at x 300 give a left of 100.
                    case MotionEventActions.Down:
                        //find out what position the button using y,x,width,height
                        Vibration.Vibrate(30);
                        _xInView = glow.GetX();
                        _yInView = glow.GetY();

                        var parent = glow.Parent as View;
                        if (parent != null)
                        {
                            int[] location = new int[2];
                            parent.GetLocationOnScreen(location);
                            int newLeft = (int)(e.RawX - (_xInView)) - location[0];
                            int newRight = newLeft + glow.Width;
                            int newTop = (int)(e.RawY - (_yInView)) - location[1];
                            int newBottom = newTop + glow.Height;
                            coordinate = InRange("pressed", newLeft, newTop, newRight, newBottom);
                            if (coordinate != null) glow.Layout(coordinate.Item1, coordinate.Item2, coordinate.Item3, coordinate.Item4);
                        }
                        break;

                    // Each matching Move fires another "pressed" callback, even when the key is
                    // the same as the previous one.
                    case MotionEventActions.Move:
                        parent = glow.Parent as View;
                        if (parent != null)
                        {
                            int[] location = new int[2];
                            parent.GetLocationOnScreen(location);
                            int newLeft = (int)(e.RawX - (_xInView)) - location[0];
                            int newRight = newLeft + glow.Width;
                            int newTop = (int)(e.RawY - (_yInView)) - location[1];
                            int newBottom = newTop + glow.Height;
                            coordinate = InRange("pressed", newLeft, newTop, newRight, newBottom);
                            if (coordinate != null) glow.Layout(coordinate.Item1, coordinate.Item2, coordinate.Item3, coordinate.Item4);
                        }

                        break;
                }
                return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Entries are scanned in the dictionary's enumeration order, and the first whose four
        /// edges all lie within acceptableDifference wins, so an earlier entry can shadow a later
        /// one. The callback runs before the shifted rectangle is returned; a match on "NU" returns
        /// (70, -75, 244, 106).
        /// </summary>
        private Tuple<int, int, int, int> InRange(string state, int newLeft, int newTop, int newRight, int newBottom)
        {
            coordinate = new Tuple<int, int, int, int>(newLeft, newTop, newRight, newBottom);
            result = coordinates.FirstOrDefault(i => NumberInRange(i.Value.Item1, newLeft) && NumberInRange(i.Value.Item2, newTop) && NumberInRange(i.Value.Item3, newRight) && NumberInRange(i.Value.Item4, newBottom));

            // When nothing matches, FirstOrDefault yields a default pair whose key is null.
            if (result.Key != null && result.Value != null)
            {
                TriggerButton(result.Key, state);
                return new Tuple<int, int, int, int>(result.Value.Item1 + differenceX, result.Value.Item2 + differenceY, result.Value.Item3 + differenceX, result.Value.Item4 + differenceY);
            }
            else
                return null;
        }

        #endregion ontouch

        /// <summary>
        /// The state comes first and the key second; with no callback set, as after
        /// RemoveTouchListener, this does nothing.
        /// </summary>
        private void TriggerButton(string key, string state)
        {
            _updateValues?.Invoke(state, key);
        }

        private bool NumberInRange(int expected, int actual)
        {
            return (CloseEnoughForMe(expected, actual));
        }

        private bool CloseEnoughForMe(int expected, int actual)
        {
            return (Math.Abs((expected - actual)) <= acceptableDifference);
        }

        /// <summary>
        /// Listens on the TouchULayout container rather than on the glows; InRange and the release
        /// path invoke the callback stored here.
        /// </summary>
        public void AddTouchListener(Action<string, string> updateValues)
        {
            _myTouch = FindViewById<LinearLayout>(Resource.Id.TouchULayout);
            _myTouch.SetOnTouchListener(this);
            _updateValues = updateValues;
        }

        public void RemoveTouchListener()
        {
            _myTouch = FindViewById<LinearLayout>(Resource.Id.TouchULayout);
            _myTouch.SetOnTouchListener(null);
            _updateValues = null;
        }

        /// <summary>
        /// "redGlow" or "yellowGlow" makes that glow active and visible and zeroes the rest
        /// rectangle so it is read again. Any other value moves the current glow to rest ("all") or
        /// to the named entry. Because glow is assigned only here or in OnTouch, one of those must
        /// run first, and an unknown key yields a null tuple, so Layout throws.
        /// </summary>
        public void ChangeTouchButton(string touchButton)
        {
            if (touchButton == "redGlow")
            {
                glow = redGlow;
                touchButtonTrigger = touchButton;
                yellowGlow.Visibility = ViewStates.Gone;
                redGlow.Visibility = ViewStates.Visible;
                yellowGlow.SetOnTouchListener(this);
                glow.SetOnTouchListener(this);
                left = 0;
                right = 0;
                top = 0;
                bottom = 0;
            }
            else if (touchButton == "yellowGlow")
            {
                glow = yellowGlow;
                touchButtonTrigger = touchButton;
                redGlow.Visibility = ViewStates.Gone;
                yellowGlow.Visibility = ViewStates.Visible;
                redGlow.SetOnTouchListener(null);
                glow.SetOnTouchListener(this);
                left = 0;
                right = 0;
                top = 0;
                bottom = 0;
            }
            else
            {
                //record original coordinates
                if (left == 0 && right == 0 && top == 0 && bottom == 0)
                {
                    // The rest rectangle is always read from the yellow glow here. On the first
                    // such call, a left above 99 or a right above 250 moves every edge up and left
                    // by 25.
                    if (firstUse && (yellowGlow.Left > 99 || yellowGlow.Right > 250))
                    {
                        left = yellowGlow.Left - 25;
                        right = yellowGlow.Right - 25;
                        top = yellowGlow.Top - 25;
                        bottom = yellowGlow.Bottom - 25;
                    }
                    else
                    {
                        left = yellowGlow.Left;
                        right = yellowGlow.Right;
                        top = yellowGlow.Top;
                        bottom = yellowGlow.Bottom;
                    }
                }

                if (touchButton == "all")
                {
                    glow.Layout(left, top, right, bottom);
                }
                else
                {
                    var touchCoordinates = coordinates.FirstOrDefault(i => i.Key == touchButton).Value;
                    glow.Layout(touchCoordinates.Item1, touchCoordinates.Item2, touchCoordinates.Item3, touchCoordinates.Item4);
                }
                firstUse = false;
            }
        }
    }
}
