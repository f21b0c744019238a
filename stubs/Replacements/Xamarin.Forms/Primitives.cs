// Replacement for Xamarin.Forms (not served here): colours, rectangles and thicknesses as the app uses them.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a = 1)
        {
            R = r;
            G = g;
            B = b;
            A = a;
            IsDefault = false;
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        bool IsDefault;

        public static Color Default => new Color(-1, -1, -1, -1) { IsDefault = true };
        public static Color Transparent => new Color(1, 1, 1, 0);
        public static Color Red => FromRgb(255, 0, 0);
        public static Color Green => FromRgb(0, 128, 0);
        public static Color Blue => FromRgb(0, 0, 255);
        public static Color Yellow => FromRgb(255, 255, 0);
        public static Color Purple => FromRgb(128, 0, 128);
        public static Color GhostWhite => FromRgb(248, 248, 255);
        public static Color LightYellow => FromRgb(255, 255, 224);
        public static Color White => FromRgb(255, 255, 255);
        public static Color Black => FromRgb(0, 0, 0);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        /// <summary>
        /// This stub reads only six or eight hex digits, with alpha first in the eight-digit form,
        /// and lets int.Parse throw on bad input. Xamarin.Forms also accepts the three- and
        /// four-digit short forms.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length == 6)
                hex = "FF" + hex;
            int v = int.Parse(hex, NumberStyles.HexNumber);
            return FromRgba((v >> 16) & 255, (v >> 8) & 255, v & 255, (v >> 24) & 255);
        }

        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is Color c && c.R == R && c.G == G && c.B == B && c.A == A && c.IsDefault == IsDefault;
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        public string ToHex()
        {
            if (IsDefault)
                return "Default";
            int Byte(double v) => (int)Math.Round(v * 255);
            return $"#{Byte(A):X2}{Byte(R):X2}{Byte(G):X2}{Byte(B):X2}";
        }

        public override string ToString() => ToHex();
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left => X;
        public double Top => Y;
        public double Right => X + Width;
        public double Bottom => Y + Height;

        public static Rectangle Parse(string text)
        {
            var v = Array.ConvertAll(text.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            return new Rectangle(v[0], v[1], v[2], v[3]);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0:0.#},{1:0.#} {2:0.#}x{3:0.#}", X, Y, Width, Height);
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public static implicit operator Thickness(double uniform) => new Thickness(uniform);

        public static Thickness Parse(string text)
        {
            var v = Array.ConvertAll(text.Split(','), s => double.Parse(s, CultureInfo.InvariantCulture));
            return v.Length == 1 ? new Thickness(v[0]) : v.Length == 2 ? new Thickness(v[0], v[1]) : new Thickness(v[0], v[1], v[2], v[3]);
        }
    }
}
