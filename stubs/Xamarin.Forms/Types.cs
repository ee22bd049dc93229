// Stand-in for Xamarin.Forms (the package is not served here): value types (Color, Thickness, LayoutOptions, Rectangle), Keyboard, Easing and OnPlatform.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    public struct Color
    {
        Color(double r, double g, double b, double a, bool clamp)
        {
            R = clamp ? Math.Clamp(r, 0, 1) : r; G = clamp ? Math.Clamp(g, 0, 1) : g; B = clamp ? Math.Clamp(b, 0, 1) : b; A = clamp ? Math.Clamp(a, 0, 1) : a;
        }
        public Color(double r, double g, double b, double a) : this(r, g, b, a, true) { }
        public Color(double r, double g, double b) : this(r, g, b, 1, true) { }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }
        public bool IsDefault => this == Default;

        public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override bool Equals(object obj) => obj is Color c && c == this;
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        // #rgb, #argb, #rrggbb, #aarrggbb
        public static Color FromHex(string hex)
        {
            var h = hex.TrimStart('#');
            // Any digit count is accepted here: 1 to 4 digits are doubled, 5 or 7 are parsed as
            // they stand, and non-hex text throws from uint.Parse. Xamarin.Forms instead returns
            // Color.Default for a length other than 3, 4, 6 or 8.
            if (h.Length <= 4) h = string.Concat(h.Select(c => new string(c, 2)));
            var v = uint.Parse(h.Length == 6 ? "FF" + h : h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color(((v >> 16) & 255) / 255.0, ((v >> 8) & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
        }

        public static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0);

        public static readonly Color Default = new Color(-1, -1, -1, -1, false);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Silver = FromRgb(192, 192, 192);
        public static readonly Color Red = FromRgb(255, 0, 0);
        public static readonly Color Green = FromRgb(0, 128, 0);
        public static readonly Color Blue = FromRgb(0, 0, 255);
        public static readonly Color Yellow = FromRgb(255, 255, 0);
        public static readonly Color Orange = FromRgb(255, 165, 0);
    }

    public struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class Keyboard
    {
        /// <summary>
        /// Every keyboard here is a bare Keyboard told apart only by reference, whereas
        /// Xamarin.Forms gives most of them their own internal subclass.
        /// </summary>
        internal Keyboard() { }
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Plain { get; } = new Keyboard();
        public static Keyboard Chat { get; } = new Keyboard();
        public static Keyboard Email { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
        public static Keyboard Telephone { get; } = new Keyboard();
        public static Keyboard Text { get; } = new Keyboard();
        public static Keyboard Url { get; } = new Keyboard();
    }

    public class Easing
    {
        readonly Func<double, double> easingFunc;
        /// <summary>
        /// A null function is accepted here and fails only when Ease runs, whereas Xamarin.Forms
        /// throws ArgumentNullException from this constructor.
        /// </summary>
        public Easing(Func<double, double> easingFunc) => this.easingFunc = easingFunc;
        public double Ease(double v) => easingFunc(v);

        public static readonly Easing Linear = new Easing(x => x);
        public static readonly Easing SinIn = new Easing(x => 1 - Math.Cos(x * Math.PI / 2));
        public static readonly Easing SinOut = new Easing(x => Math.Sin(x * Math.PI / 2));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2 + 0.5);
        public static readonly Easing CubicIn = new Easing(x => x * x * x);
        public static readonly Easing CubicOut = new Easing(x => Math.Pow(x - 1, 3) + 1);
        public static readonly Easing CubicInOut = new Easing(x => x < 0.5 ? Math.Pow(x * 2, 3) / 2 : (Math.Pow((x - 1) * 2, 3) + 2) / 2);
        public static readonly Easing SpringIn = new Easing(x => x * x * (2.70158 * x - 1.70158));
        public static readonly Easing SpringOut = new Easing(x => (x - 1) * (x - 1) * (2.70158 * (x - 1) + 1.70158) + 1);
    }

    public enum TargetPlatform { Other, iOS, Android, WinPhone, Windows }

    public class OnPlatform<T>
    {
        public T iOS { get; set; }
        public T Android { get; set; }
        public T Default { get; set; }
        public static implicit operator T(OnPlatform<T> onPlatform) =>
            Device.RuntimePlatform == Device.iOS ? onPlatform.iOS : Device.RuntimePlatform == Device.Android ? onPlatform.Android : onPlatform.Default;
    }
}
