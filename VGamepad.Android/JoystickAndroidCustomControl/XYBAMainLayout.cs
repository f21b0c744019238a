/*
 * Inflates a four-button pad layout and turns touches on its glow ring view into button events for
 * the Y, B, A and X keys. A caller supplies the button sizes through GiveCoordinates and a
 * callback through AddTouchListener; OnTouch then hit-tests each down or move point against bands
 * at the top, bottom, left and right edges of the ring, reporting the hit button as pressed while
 * unhighlighting and releasing the others. Lifting or cancelling the touch reports all buttons
 * released shortly after.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VGamepad.Droid.JoystickAndroidCustomControl
{
    class XYBAMainLayout : LinearLayout, View.IOnTouchListener
    {

        public XYBAMainLayout(Context context) : base(context)
        {
            SetContent(context);
        }

        public XYBAMainLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            SetContent(context);
        }

        public XYBAMainLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            SetContent(context);
        }

        public XYBAMainLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            SetContent(context);
        }

        /// <summary>
        /// Callback receiving (state, key); null until AddTouchListener runs and again after
        /// RemoveTouchListener, in which case events are dropped.
        /// </summary>
        private Action<string, string> _updateValues;
        LinearLayout glow;
        /// <summary>
        /// Slack added around each button's hit band in InRange.
        /// </summary>
        readonly int acceptableDifference = 80;

        /// <summary>
        /// Centre of the glow ring, set only in GiveCoordinates; both stay zero before it runs.
        /// </summary>
        int midWidth, midHeight;

        private void SetContent(Context context)
        {
            LayoutInflater layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            layoutInflater.Inflate(Resource.Layout.customcontrol_xybadefault, this);
            this.SetMinimumWidth(150);
            this.SetMinimumHeight(150);

            // Default entries so the lookups in InRange find all four keys even if GiveCoordinates
            // is never called.
            coordinates.Add("Y", new Tuple<int, int, int, int>(201, 30, 595, 424));
            coordinates.Add("B", new Tuple<int, int, int, int>(358, 195, 752, 589));
            coordinates.Add("A", new Tuple<int, int, int, int>(196, 341, 590, 735));
            coordinates.Add("X", new Tuple<int, int, int, int>(36, 189, 430, 583));
            SetGravity(GravityFlags.Center);

            glow = FindViewById<LinearLayout>(Resource.Id.glowRing);
        }

        // Get coordinates of buttons of sprite because can change in size with different devices 
        internal void GiveCoordinates(List<Xamarin.Forms.Rectangle> inCoordinates)
        {
            // Cleared first because Dictionary.Add throws on a key that already exists. The list
            // must hold at least four rectangles in the order Y, B, A, X; InRange reads only their
            // Width and Height.
            coordinates.Clear();

            coordinates.Add("Y", new Tuple<int, int, int, int>(
                (int)inCoordinates[0].Left, (int)inCoordinates[0].Top,
                (int)inCoordinates[0].Width, (int)inCoordinates[0].Height));
            coordinates.Add("B", new Tuple<int, int, int, int>(
                (int)inCoordinates[1].Left, (int)inCoordinates[1].Top,
                (int)inCoordinates[1].Width, (int)inCoordinates[1].Height));
            coordinates.Add("A", new Tuple<int, int, int, int>(
                (int)inCoordinates[2].Left, (int)inCoordinates[2].Top,
                (int)inCoordinates[2].Width, (int)inCoordinates[2].Height));
            coordinates.Add("X", new Tuple<int, int, int, int>(
                (int)inCoordinates[3].Left, (int)inCoordinates[3].Top,
                (int)inCoordinates[3].Width, (int)inCoordinates[3].Height));


            // Reads the ring's laid-out size, which is zero if the view has not been measured yet.
            midWidth = glow.Width / 2;
            midHeight = glow.Height / 2;
        }

        Dictionary<string, Tuple<int, int, int, int>> coordinates = new Dictionary<string, Tuple<int, int, int, int>>();

        public bool OnTouch(View v, MotionEvent e)
        {

            try
            {
                switch (e.Action)
                {
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                    case MotionEventActions.Outside:

                        // Release is delayed 20 ms and sent once for "all"; returning false stops
                        // the timer from repeating.
                        Xamarin.Forms.Device.StartTimer(new TimeSpan(0, 0, 0, 0, 20), () =>
                        {
                            TriggerButton("all", "released");

                            return false;
                        });
                        break;
                    // Down and Move are handled alike, so sliding a finger onto another button
                    // presses it and releases the rest.
                    case MotionEventActions.Down:

                        x = e.GetX();
                        y = e.GetY();
                        InRange("pressed", x, y);
                        break;
                    case MotionEventActions.Move:

                        x = e.GetX();
                        y = e.GetY();
                        InRange("pressed", x, y);
                        break;
                }
                // Returning true, also from the catch, keeps the rest of the gesture coming to
                // this listener after Down.
                return true;
            }
            catch
            {
                return true;
            }


        }

        float x, y;
        KeyValuePair<string, Tuple<int, int, int, int>> result;
        string resultString;

        void InRange(string state, float x, float y)
        {

            // Buttons are tested in the order Y, A, X, B and the first match wins. For Y, with a
            // ring 600 wide (midWidth 300) and Y 200 wide, x must lie between 120 and 480 and y be
            // less than Y's height plus 80.
            if (x > midWidth - coordinates["Y"].Item3 / 2 - acceptableDifference
                   && x < midWidth + coordinates["Y"].Item3 / 2 + acceptableDifference
                   && y < coordinates["Y"].Item4 + acceptableDifference)
            {

                // Choose "Y" button because it is pressed
                result = coordinates.FirstOrDefault(i => i.Key == "Y");
                // FirstOrDefault returns a pair with null key and value when nothing matches,
                // which this check screens out.
                if (result.Key != null && result.Value != null)
                {
                    TriggerButton(result.Key, state);
                    UnselectRest(coordinates.Where(i => i.Key != result.Key).ToDictionary(j => j.Key, j => j.Value));
                }
            }
            else if (x > midWidth - coordinates["A"].Item3 / 2 - acceptableDifference
               && x < midWidth + coordinates["A"].Item3 / 2 + acceptableDifference
               && y > glow.Height - coordinates["A"].Item4 - acceptableDifference)
            {

                // Bottom band: the same horizontal range as Y, but measured up from the ring's
                // bottom edge.
                result = coordinates.FirstOrDefault(i => i.Key == "A");
                if (result.Key != null && result.Value != null)
                {
                    TriggerButton(result.Key, state);
                    UnselectRest(coordinates.Where(i => i.Key != result.Key).ToDictionary(j => j.Key, j => j.Value));
                }
            }
            else if (x < coordinates["X"].Item3 + acceptableDifference
               && y > midHeight - coordinates["X"].Item4 / 2 - acceptableDifference
               && y < midHeight + coordinates["X"].Item4 / 2 + acceptableDifference)
            {

                // Left band: within X's width plus slack from the left edge, centred vertically on
                // midHeight.
                result = coordinates.FirstOrDefault(i => i.Key == "X");
                if (result.Key != null && result.Value != null)
                {
                    TriggerButton(result.Key, state);
                    UnselectRest(coordinates.Where(i => i.Key != result.Key).ToDictionary(j => j.Key, j => j.Value));
                }
            }
            else if (x > glow.Width - coordinates["B"].Item3 - acceptableDifference
              && y > midHeight - coordinates["B"].Item4 / 2 - acceptableDifference
              && y < midHeight + coordinates["B"].Item4 / 2 + acceptableDifference)
            {

                // Right band: within B's width plus slack of the right edge. A point in none of
                // the four bands sends nothing.
                result = coordinates.FirstOrDefault(i => i.Key == "B");
                if (result.Key != null && result.Value != null)
                {
                    TriggerButton(result.Key, state);
                    UnselectRest(coordinates.Where(i => i.Key != result.Key).ToDictionary(j => j.Key, j => j.Value));
                }
            }

        }


        // Get what buttons were not pressed on multitouch press
        void UnselectRest(Dictionary<string, Tuple<int, int, int, int>> dictionary)
        {
            // Each other button gets "unhighlight", then their keys joined in enumeration order
            // are sent once as released, e.g. "BAX" when Y was pressed.
            resultString = string.Empty;

            foreach (var i in dictionary)
            {
                TriggerButton(i.Key, "unhighlight");
                resultString += i.Key;
            }

            TriggerButton(resultString, "released");
        }


        void TriggerButton(string key, string state)
        {
            // Arguments reach the callback as state first, then key.
            _updateValues?.Invoke(state, key);
        }

        LinearLayout _myTouch;


        public void AddTouchListener(Action<string, string> updateValues)
        {

            // Looks up the same glowRing view as glow, so touch coordinates are relative to it,
            // matching the ring-based bands in InRange.
            _myTouch = FindViewById<LinearLayout>(Resource.Id.glowRing);
            _myTouch.SetOnTouchListener(this);
            _updateValues = updateValues;
        }

        public void RemoveTouchListener()
        {

            _myTouch = FindViewById<LinearLayout>(Resource.Id.glowRing);

            _myTouch.SetOnTouchListener(null);
            _updateValues = null;

        }
    }
}
