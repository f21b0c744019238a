// Stand-in for Android.Views (replacement written for this project): views with geometry, ids, visibility, a small layout engine and touch dispatch; nothing is drawn.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        Center = 0x11
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000
    }

    public enum StatusBarVisibility
    {
        Visible = 0
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        Outside = 4
    }

    public interface IViewParent
    {
    }

    public class Window
    {
        internal Window(Context context)
        {
            DecorView = new FrameLayout(context);
        }

        public View DecorView { get; }
    }

    /// <summary>
    /// Holds a single pointer and no times: Android's events also carry a pointer count,
    /// per-pointer data, and down and event times, which Obtain here drops along with the meta
    /// state.
    /// </summary>
    public sealed class MotionEvent
    {
        float x, y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = RawX = x;
            this.y = RawY = y;
        }

        public MotionEventActions Action { get; }

        // A finger on the stand-in screen presses with the normal pressure.
        public float Pressure => 1f;

        // Screen coordinates (px), set when the event enters the view tree.
        public float RawX { get; private set; }

        public float RawY { get; private set; }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(action, x, y);
        }

        // Coordinates in the view receiving the event (px).
        public float GetX() => x;

        public float GetY() => y;

        public void OffsetLocation(float deltaX, float deltaY)
        {
            x += deltaX;
            y += deltaY;
        }

        internal void SetRaw(float rawX, float rawY)
        {
            RawX = rawX;
            RawY = rawY;
        }
    }

    public class View
    {
        ViewStates visibility = ViewStates.Visible;
        IOnTouchListener touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; internal set; }

        public Resources Resources => Context != null ? Context.Resources : Android.Content.Res.Resources.System;

        public int Id { get; set; } = -1;

        public IViewParent Parent { get; internal set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public int MinimumWidth { get; private set; }

        public int MinimumHeight { get; private set; }

        public StatusBarVisibility SystemUiVisibility { get; set; }

        // Showing a view that was gone lays it out again in its parent, as Android's requestLayout does.
        public ViewStates Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value)
                {
                    return;
                }
                bool wasGone = visibility == ViewStates.Gone;
                visibility = value;
                if (wasGone && Parent is ViewGroup parent && (parent.Width > 0 || parent.Height > 0))
                {
                    parent.LayoutChild(this);
                }
            }
        }

        public void SetMinimumWidth(int minWidth)
        {
            MinimumWidth = minWidth;
        }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public float GetX() => Left;

        public float GetY() => Top;

        public void GetLocationOnScreen(int[] location)
        {
            int x = 0, y = 0;
            for (View v = this; v != null; v = v.Parent as View)
            {
                x += v.Left;
                y += v.Top;
            }
            location[0] = x;
            location[1] = y;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewTraversal(id) as T;
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        public void SetOnTouchListener(IOnTouchListener l)
        {
            touchListener = l;
        }

        // An event coming from outside the tree: its coordinates are in this view; RawX/RawY become screen coordinates.
        public bool DispatchTouchEvent(MotionEvent e)
        {
            int[] location = new int[2];
            GetLocationOnScreen(location);
            e.SetRaw(e.GetX() + location[0], e.GetY() + location[1]);
            return Dispatch(e);
        }

        internal virtual bool Dispatch(MotionEvent e)
        {
            // The listener is skipped unless the view is Visible; Android instead skips it when
            // the view is disabled and does not check visibility at this point.
            if (touchListener != null && visibility == ViewStates.Visible && touchListener.OnTouch(this, e))
            {
                return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Always false, so a view without a touch listener never takes an event; Android's returns
        /// true for clickable views.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> children = new List<View>();
        View touchTarget;

        public ViewGroup(Context context) : base(context)
        {
        }

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        internal GravityFlags Gravity { get; set; }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        /// <summary>
        /// There is no check for a child that already has a parent, where Android throws
        /// IllegalStateException, and a group that already has a size lays the child out at once
        /// rather than requesting a later layout pass.
        /// </summary>
        public void AddView(View child)
        {
            if (child.LayoutParameters == null)
            {
                child.LayoutParameters = GenerateDefaultLayoutParams();
            }
            children.Add(child);
            child.Parent = this;
            if (Width > 0 || Height > 0)
            {
                LayoutChild(child);
            }
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            foreach (View child in children.ToArray())
            {
                LayoutChild(child);
            }
        }

        // Size from the layout params (match parent, wrap content = minimum size, or px); centred when the gravity says so.
        internal virtual void LayoutChild(View child)
        {
            if (child.Visibility == ViewStates.Gone)
            {
                return;
            }
            // wrap_content takes the minimum size rather than measuring the contents as Android
            // does; centred in a 2340 px wide group, a 132 px child gets left (2340 - 132) / 2 =
            // 1104.
            int width = Measure(child.LayoutParameters.Width, Width, child.MinimumWidth);
            int height = Measure(child.LayoutParameters.Height, Height, child.MinimumHeight);
            int left = 0, top = 0;
            if ((Gravity & GravityFlags.Center) == GravityFlags.Center)
            {
                left = (Width - width) / 2;
                top = (Height - height) / 2;
            }
            child.Layout(left, top, left + width, top + height);
        }

        static int Measure(int spec, int parentSize, int minimum)
        {
            if (spec == LayoutParams.MatchParent)
            {
                return parentSize;
            }
            return spec == LayoutParams.WrapContent ? minimum : spec;
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (View child in children)
            {
                View found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // As Android: Down goes to the topmost visible child under the point that takes it, else to this view;
        // the rest of the gesture goes to whoever took the Down.
        internal override bool Dispatch(MotionEvent e)
        {
            // There is no onInterceptTouchEvent step, so a group never takes a gesture away from
            // the child that took its Down.
            if (e.Action == MotionEventActions.Down)
            {
                touchTarget = null;
                for (int i = children.Count - 1; i >= 0; i--)
                {
                    View child = children[i];
                    if (child.Visibility == ViewStates.Visible
                        && e.GetX() >= child.Left && e.GetX() < child.Right
                        && e.GetY() >= child.Top && e.GetY() < child.Bottom
                        && DispatchToChild(child, e))
                    {
                        touchTarget = child;
                        return true;
                    }
                }
                return base.Dispatch(e);
            }
            bool handled = touchTarget != null ? DispatchToChild(touchTarget, e) : base.Dispatch(e);
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                touchTarget = null;
            }
            return handled;
        }

        static bool DispatchToChild(View child, MotionEvent e)
        {
            int dx = child.Left, dy = child.Top;
            e.OffsetLocation(-dx, -dy);
            try
            {
                return child.Dispatch(e);
            }
            finally
            {
                e.OffsetLocation(dx, dy);
            }
        }
    }
}
