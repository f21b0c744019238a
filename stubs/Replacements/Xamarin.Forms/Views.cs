// Replacement for Xamarin.Forms (not served here): the visual elements the app's page is made of. Nothing is painted:
// the screen is this element tree.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);
        /// <summary>
        /// Xamarin.Forms clamps Opacity to the range 0 to 1; this stub stores any value that is
        /// set.
        /// </summary>
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty ScaleXProperty = BindableProperty.Create(nameof(ScaleX), typeof(double), typeof(VisualElement), 1.0);
        public static readonly BindableProperty ScaleYProperty = BindableProperty.Create(nameof(ScaleY), typeof(double), typeof(VisualElement), 1.0);

        Rectangle bounds = new Rectangle(0, 0, -1, -1);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }
        public double ScaleX { get => (double)GetValue(ScaleXProperty); set => SetValue(ScaleXProperty, value); }
        public double ScaleY { get => (double)GetValue(ScaleYProperty); set => SetValue(ScaleYProperty, value); }

        public Rectangle Bounds => bounds;
        public double X => bounds.X;
        public double Y => bounds.Y;
        public double Width => bounds.Width;
        public double Height => bounds.Height;

        public void Layout(Rectangle newBounds)
        {
            var old = bounds;
            bounds = newBounds;
            if (old.X != newBounds.X)
                OnPropertyChanged(nameof(X));
            if (old.Y != newBounds.Y)
                OnPropertyChanged(nameof(Y));
            if (old.Width != newBounds.Width)
                OnPropertyChanged(nameof(Width));
            if (old.Height != newBounds.Height)
                OnPropertyChanged(nameof(Height));
            LayoutChildren();
        }

        internal virtual void LayoutChildren()
        {
        }

        // The size the element asks for: its WidthRequest/HeightRequest, else a rough size of its content.
        internal Size Measure()
        {
            var natural = NaturalSize();
            return new Size(WidthRequest >= 0 ? WidthRequest : natural.Width, HeightRequest >= 0 ? HeightRequest : natural.Height);
        }

        internal virtual Size NaturalSize() => new Size(40, 40);

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (Parent is Layout layout && (propertyName == nameof(WidthRequest) || propertyName == nameof(HeightRequest) || propertyName == nameof(IsVisible)
                || propertyName == "LayoutBounds" || propertyName == "LayoutFlags" || propertyName == "Text"))
                layout.OnChildChanged(this);
        }
    }

    public interface IGestureRecognizer
    {
    }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View));

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    static class TextSize
    {
        /// <summary>
        /// Text is sized by a fixed estimate, not by any font: 0.6 × font size per character wide
        /// and 1.4 × font size tall, plus padding. For example, "Hello" at size 14 with no padding
        /// gives 42 × 19.6. Xamarin.Forms measures text through the platform.
        /// </summary>
        public static Size Of(string text, double fontSize, double padding) => new Size((text ?? "").Length * fontSize * 0.6 + padding, fontSize * 1.4 + padding);
    }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Label));
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Label), 14.0);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Label), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        internal override Size NaturalSize() => TextSize.Of(Text, FontSize, 0);
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(Button));
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(Button), -1);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Button), 14.0);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Button));
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Button), Color.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public int CornerRadius { get => (int)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
        [Obsolete("BorderRadius is obsolete; use CornerRadius.")]
        public int BorderRadius { get => CornerRadius; set => CornerRadius = value; }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public ImageSource ImageSource { get => (ImageSource)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }

        public event EventHandler Clicked;
        public event EventHandler Pressed;
        public event EventHandler Released;

        public void SendClicked()
        {
            if (IsEnabled)
                Clicked?.Invoke(this, EventArgs.Empty);
        }

        public void SendPressed()
        {
            if (IsEnabled)
                Pressed?.Invoke(this, EventArgs.Empty);
        }

        public void SendReleased()
        {
            if (IsEnabled)
                Released?.Invoke(this, EventArgs.Empty);
        }

        internal override Size NaturalSize() => TextSize.Of(Text, FontSize, 24);
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(Switch), false);

        public event EventHandler<ToggledEventArgs> Toggled;

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set
            {
                if (value == IsToggled)
                    return;
                SetValue(IsToggledProperty, value);
                Toggled?.Invoke(this, new ToggledEventArgs(value));
            }
        }

        internal override Size NaturalSize() => new Size(51, 31);
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public ValueChangedEventArgs(double oldValue, double newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public double OldValue { get; }
        public double NewValue { get; }
    }

    public class Slider : View
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(Slider), 0.0);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(Slider), 1.0);
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Slider), 0.0);

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        /// <summary>
        /// Xamarin.Forms requires Minimum below Maximum and clamps Value again when either bound
        /// changes. This stub does neither; it clamps only inside the Value setter.
        /// </summary>
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set
            {
                var old = Value;
                var clamped = Math.Min(Maximum, Math.Max(Minimum, value));
                if (clamped == old)
                    return;
                SetValue(ValueProperty, clamped);
                ValueChanged?.Invoke(this, new ValueChangedEventArgs(old, clamped));
            }
        }

        internal override Size NaturalSize() => new Size(200, 40);
    }

    public enum Aspect
    {
        AspectFit,
        AspectFill,
        Fill
    }

    public abstract class ImageSource
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>
        /// Every string becomes a file source here, whereas Xamarin.Forms turns an absolute URI
        /// that is not a file URI into a URI image source.
        /// </summary>
        public static implicit operator ImageSource(string file) => FromFile(file);
    }

    public sealed class FileImageSource : ImageSource
    {
        public string File { get; set; }

        public override string ToString() => File;
        public override bool Equals(object obj) => obj is FileImageSource other && other.File == File;
        public override int GetHashCode() => (File ?? "").GetHashCode();
    }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Image));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(Image), Aspect.AspectFit);

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
    }
}
