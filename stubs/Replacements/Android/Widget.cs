// Stand-in for Android.Widget (replacement written for this project): the layouts and image view the head's views are built from; nothing is drawn.
using Android.Content;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        /// <summary>
        /// The attribute set and style arguments are ignored here, unlike Android, which applies
        /// them to the new layout.
        /// </summary>
        public LinearLayout(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context)
        {
        }

        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public void SetGravity(GravityFlags gravity)
        {
            Gravity = gravity;
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        protected override LayoutParams GenerateDefaultLayoutParams()
        {
            return new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }
}
