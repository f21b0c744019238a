// Replacement for Xamarin.Forms (not served here): pages and layouts. The layout pass is synchronous: a change of
// a child's layout bounds, flags, size request or visibility lays that child out again at once, so Bounds are current.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout));

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }

        internal bool HasSize => Width >= 0 && Height >= 0;

        internal virtual void OnChildChanged(VisualElement child)
        {
            if (HasSize)
                LayoutChildren();
        }

        internal Rectangle Inner => new Rectangle(Padding.Left, Padding.Top, Math.Max(0, Width - Padding.Left - Padding.Right), Math.Max(0, Height - Padding.Top - Padding.Bottom));
    }

    public class Layout<T> : Layout where T : View
    {
        public Layout()
        {
            Children = new ChildList(this);
        }

        public IList<T> Children { get; }

        public void LowerChild(View view)
        {
            if (LogicalChildren.Remove(view))
                LogicalChildren.Insert(0, view);
        }

        internal IEnumerable<View> Views => LogicalChildren.OfType<View>().ToArray();

        sealed class ChildList : IList<T>
        {
            readonly Layout<T> owner;

            public ChildList(Layout<T> owner)
            {
                this.owner = owner;
            }

            IEnumerable<T> Items => owner.LogicalChildren.OfType<T>().ToArray();
            /// <summary>
            /// Setting an item by index throws in this stub, unlike the Children list of
            /// Xamarin.Forms.
            /// </summary>
            public T this[int index] { get => Items.ElementAt(index); set => throw new NotSupportedException(); }
            public int Count => Items.Count();
            public bool IsReadOnly => false;

            public void Add(T item)
            {
                owner.AddLogicalChild(item);
                owner.OnChildChanged(item);
            }

            /// <summary>
            /// Removing children here does not lay out the remaining ones again, whereas
            /// Xamarin.Forms redoes the layout after a child is removed.
            /// </summary>
            public void Clear()
            {
                foreach (var item in Items)
                    owner.RemoveLogicalChild(item);
            }

            public bool Contains(T item) => owner.LogicalChildren.Contains(item);
            public void CopyTo(T[] array, int arrayIndex) => Items.ToArray().CopyTo(array, arrayIndex);
            public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
            public int IndexOf(T item) => Items.ToList().IndexOf(item);
            /// <summary>
            /// The index is ignored and the item is appended at the end, unlike Xamarin.Forms,
            /// which inserts it at that position.
            /// </summary>
            public void Insert(int index, T item) => Add(item);

            public bool Remove(T item)
            {
                if (!Contains(item))
                    return false;
                owner.RemoveLogicalChild(item);
                return true;
            }

            public void RemoveAt(int index) => Remove(this[index]);
        }
    }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = 15
    }

    public class AbsoluteLayout : Layout<View>
    {
        public const double AutoSize = -1;
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, AutoSize, AutoSize));
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None);

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);

        internal override void LayoutChildren()
        {
            foreach (var child in Views)
                LayoutChild(child);
        }

        internal override void OnChildChanged(VisualElement child)
        {
            if (HasSize)
                LayoutChild(child);
        }

        void LayoutChild(VisualElement child)
        {
            var b = GetLayoutBounds(child);
            var flags = GetLayoutFlags(child);
            var size = child.Measure();
            double w = flags.HasFlag(AbsoluteLayoutFlags.WidthProportional) ? b.Width * Width : b.Width == AutoSize ? size.Width : b.Width;
            double h = flags.HasFlag(AbsoluteLayoutFlags.HeightProportional) ? b.Height * Height : b.Height == AutoSize ? size.Height : b.Height;
            double x = flags.HasFlag(AbsoluteLayoutFlags.XProportional) ? (Width - w) * b.X : b.X;
            double y = flags.HasFlag(AbsoluteLayoutFlags.YProportional) ? (Height - h) * b.Y : b.Y;
            child.Layout(new Rectangle(x, y, w, h));
        }
    }

    public enum StackOrientation
    {
        Vertical,
        Horizontal
    }

    public class StackLayout : Layout<View>
    {
        /// <summary>
        /// Orientation and Spacing are plain properties in this stub. Setting them raises no
        /// PropertyChanged and triggers no new layout, unlike the bindable properties of
        /// Xamarin.Forms.
        /// </summary>
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;

        internal override void LayoutChildren()
        {
            var inner = Inner;
            double offset = 0;
            foreach (var child in Views.Where(v => v.IsVisible))
            {
                var size = child.Measure();
                if (Orientation == StackOrientation.Vertical)
                {
                    child.Layout(new Rectangle(inner.X, inner.Y + offset, inner.Width, size.Height));
                    offset += size.Height + Spacing;
                }
                else
                {
                    child.Layout(new Rectangle(inner.X + offset, inner.Y, size.Width, inner.Height));
                    offset += size.Width + Spacing;
                }
            }
        }

        internal override Size NaturalSize()
        {
            var sizes = Views.Where(v => v.IsVisible).Select(v => v.Measure()).ToArray();
            double along = Orientation == StackOrientation.Vertical ? sizes.Sum(s => s.Height) : sizes.Sum(s => s.Width);
            double across = sizes.Length == 0 ? 0 : Orientation == StackOrientation.Vertical ? sizes.Max(s => s.Width) : sizes.Max(s => s.Height);
            along += Math.Max(0, sizes.Length - 1) * Spacing;
            return Orientation == StackOrientation.Vertical
                ? new Size(across + Padding.Left + Padding.Right, along + Padding.Top + Padding.Bottom)
                : new Size(along + Padding.Left + Padding.Right, across + Padding.Top + Padding.Bottom);
        }
    }

    public class ContentView : Layout
    {
        View content;

        public View Content
        {
            get => content;
            set
            {
                content = ReplaceLogicalChild(content, value);
                OnPropertyChanged();
                OnChildChanged(value);
            }
        }

        internal override void LayoutChildren() => content?.Layout(Inner);

        internal override Size NaturalSize()
        {
            var size = content?.Measure() ?? new Size(0, 0);
            return new Size(size.Width + Padding.Left + Padding.Right, size.Height + Padding.Top + Padding.Bottom);
        }
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public Frame()
        {
            Padding = 20;
        }

        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        public bool HasShadow { get; set; } = true;
    }

    public class Page : VisualElement
    {
        protected virtual void OnAppearing()
        {
        }

        /// <summary>
        /// Only the OnAppearing override runs; this stub has no Appearing event for handlers to
        /// attach to, as Xamarin.Forms does.
        /// </summary>
        public void SendAppearing() => OnAppearing();
    }

    public class ContentPage : Page
    {
        View content;

        public View Content
        {
            get => content;
            set
            {
                content = ReplaceLogicalChild(content, value);
                OnPropertyChanged();
                LayoutChildren();
            }
        }

        internal override void LayoutChildren()
        {
            if (Width >= 0 && Height >= 0)
                content?.Layout(new Rectangle(0, 0, Width, Height));
        }
    }
}
