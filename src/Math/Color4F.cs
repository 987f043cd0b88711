using System;
using Velletra.Base.Collections;
using Velletra.Base.Net;
using Jint;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Float RGBA colour bound to scripts as r, g, b, a. Channels are not clamped: values outside
    /// 0-1 survive arithmetic and are only clamped when converted to bytes.
    /// </summary>
    [JsBindInterface]
    public struct Color4F : IBinaryStreamSerializable
    {
        [JsBindProperty(JsName = "r")]
        public float R { get => r; set => r = value; }

        [JsBindProperty(JsName = "g")]
        public float G { get => g; set => g = value; }

        [JsBindProperty(JsName = "b")]
        public float B { get => b; set => b = value; }

        /// <summary>
        /// A script object without "a" gets alpha 1.0.
        /// </summary>
        [JsBindProperty(JsName = "a", Optional = true, Default = "1.0f")]
        public float A { get => a; set => a = value; }

        public float r;

        public float g;

        public float b;

        public float a;

        public Color4F(float red, float green, float blue, float alpha)
        {
            r = red;
            g = green;
            b = blue;
            a = alpha;
        }

        public Color4F(Color4 c)
        {
            r = Colors.ByteToFloat(c.R);
            g = Colors.ByteToFloat(c.G);
            b = Colors.ByteToFloat(c.B);
            a = Colors.ByteToFloat(c.A);
        }

        public Color4F(float grey)
        {
            r = grey;
            g = grey;
            b = grey;
            a = 1.0f;
        }

        public Color4F(Color4F rhs)
        {
            r = rhs.r;
            g = rhs.g;
            b = rhs.b;
            a = rhs.a;
        }

        public Color4 ToColor4()
        {
            return new Color4(this);
        }

        public Color4F ToColor4F()
        {
            return this;
        }

        /// <summary>
        /// Packs ARGB with alpha in the top byte, each channel clamped and rounded through
        /// FloatToByte. An alpha of 1 puts 255 in the top byte, so opaque colours give negative
        /// ints. For example, (1, 0.5, 0, 1) gives 0xFFFF8000.
        /// </summary>
        public int ToInt()
        {
            return (Colors.FloatToByte(a) << 24) + (Colors.FloatToByte(r) << 16) +
                   (Colors.FloatToByte(g) << 8) + Colors.FloatToByte(b);
        }

        public Color4F Difference(Color4F color)
        {
            return new Color4F(
                R - color.R,
                G - color.G,
                B - color.B,
                A - color.A);
        }

        /// <summary>
        /// Two decimals per channel, in the current culture's number format.
        /// </summary>
        public override string ToString()
        {
            return r.ToString("n2") + ", " + g.ToString("n2") + ", " + b.ToString("n2") + ", " + a.ToString("n2");
        }

        /// <summary>
        /// Accepts three or four numbers separated by any mix of spaces, tabs, commas and
        /// parentheses, so "1 0.5 0" and "(1, 0.5, 0, 1)" both parse. Blank input, any other count,
        /// or an unreadable r, g or b gives null.
        /// </summary>
        public static Color4F? Parse(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            var split = str.Split(new[] { ' ', '\t' ,',','(',')'}, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length != 3 && split.Length != 4)
                return null;

            var r = Collections.Parse.ParseSingle(split[0]);
            if (r == null)
                return null;

            var g = Collections.Parse.ParseSingle(split[1]);
            if (g == null)
                return null;

            var b = Collections.Parse.ParseSingle(split[2]);
            if (b == null)
                return null;

            // A missing or unreadable fourth value becomes alpha 1.0 rather than failing the
            // parse.
            var a = split.Length >= 4 ? Collections.Parse.ParseSingle(split[3]) : null;

            return new Color4F(r.Value,g.Value,b.Value,a ?? 1.0f);
        }

        /// <summary>
        /// Common linear system colors
        /// </summary>
        public static Color4F Black => new Color4F(0.0f, 0.0f, 0.0f, 1.0f);

        public static Color4F White => new Color4F(1.0f, 1.0f, 1.0f, 1.0f);

        public static Color4F Red => new Color4F(1.0f, 0.0f, 0.0f, 1.0f);

        public static Color4F Green => new Color4F(0.0f, 1.0f, 0.0f, 1.0f);

        public static Color4F Blue => new Color4F(0.0f, 0.0f, 1.0f, 1.0f);

        public static Color4F Yellow => new Color4F(1.0f, 1.0f, 0.0f, 1.0f);

        public static Color4F Cyan => new Color4F(0.0f, 1.0f, 1.0f, 1.0f);

        public static Color4F Purple => new Color4F(1.0f, 0.0f, 1.0f, 1.0f);

        public static Color4F Clear => new Color4F(0.0f, 0.0f, 0.0f, 0f);

        public static Color4F Zero => Clear;

        /// <summary>
        /// Rescales Color4's 0-255 channels to 0-1.
        /// </summary>
        public static Color4F IndexToColor(int input)
        {
            var col = Color4.IndexToColor(input);
            return new Color4F(col.R / 255.0f, col.G / 255.0f, col.B / 255.0f, col.A / 255.0f);
        }

        /// <summary>
        /// This is an exact float comparison; use Matches for a tolerance. A colour with a NaN
        /// channel is never equal, even to itself.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is Color4F) && ((this == (Color4F) obj));
        }

        /// <summary>
        /// Equal colours hash equally. Colours whose channels are permutations of each other
        /// collide.
        /// </summary>
        public override int GetHashCode()
        {
            return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();
        }

        /// <summary>
        /// Addition operator
        /// </summary>
        /// <param name="a">lhs</param>
        /// <param name="b">rhs</param>
        /// <returns></returns>
        public static Color4F Add(Color4F a, Color4F b)
        {
            return new Color4F {r = a.r + b.r, g = a.g + b.g, b = a.b + b.b, a = a.a + b.a};
        }

        /// <summary>
        /// Subtraction operator
        /// </summary>
        /// <param name="a">lhs</param>
        /// <param name="b">rhs</param>
        /// <returns></returns>
        public static Color4F Subtract(Color4F a, Color4F b)
        {
            return new Color4F {r = a.r - b.r, g = a.g - b.g, b = a.b - b.b, a = a.a - b.a};
        }

        /// <summary>
        /// Scales just the RGB values by the float
        /// </summary>
        /// <param name="a"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Color4F ScaleRGB(Color4F a, float m)
        {
            return new Color4F {r = m * a.r, g = m * a.g, b = m * a.b, a = a.a};
        }

        /// <summary>
        /// Scales all values by the float
        /// </summary>
        /// <param name="a"></param>
        /// <param name="m"></param>
        /// <returns></returns>
        public static Color4F ScaleRGBA(Color4F a, float m)
        {
            return new Color4F {r = m * a.r, g = m * a.g, b = m * a.b, a = m * a.a};
        }

        /// <summary>
        /// Negates the RGB color value. Does not effect alpha.
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static Color4F NegateRGB(Color4F a)
        {
            return new Color4F(-a.r, -a.g, -a.b, a.a);
        }

        /// <summary>
        /// Equals operator
        /// </summary>
        /// <param name="c1">left hand side</param>
        /// <param name="c2">right hand side</param>
        /// <returns></returns>
        public static bool operator ==(Color4F c1, Color4F c2)
        {
            return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
        }

        /// <summary>
        /// Not equals operator
        /// </summary>
        /// <param name="c1">left hand side</param>
        /// <param name="c2">right hand side</param>
        /// <returns></returns>
        public static bool operator !=(Color4F c1, Color4F c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Equiv to ScaleRGB(color,scale)
        /// </summary>
        /// <param name="a">lhs</param>
        /// <param name="m">rhs</param>
        /// <returns></returns>
        public static Color4F operator *(Color4F a, float m)
        {
            return ScaleRGB(a, m);
        }

        /// <summary>
        /// The double factor is narrowed to float before scaling.
        /// </summary>
        public static Color4F operator *(Color4F a, double m)
        {
            return ScaleRGB(a, (float)m);
        }

        /// <summary>
        /// Equiv to ScaleRGB(color,1/scale)
        /// </summary>
        /// <param name="a">lhs</param>
        /// <param name="m">rhs</param>
        /// <returns></returns>
        public static Color4F operator /(Color4F a, float m)
        {
            // Alpha is left alone. A divisor of 0 makes the RGB channels infinite, or NaN where a
            // channel is 0.
            return ScaleRGB(a, 1 / m);
        }

        public static Color4F operator /(Color4F a, double m)
        {
            return ScaleRGB(a, 1 / (float)m);
        }

        public static Color4F operator *(float m, Color4F a)
        {
            return ScaleRGB(a, m);
        }

        /// <summary>
        /// Channel-wise product that includes alpha, unlike the scalar multiply, which keeps alpha.
        /// </summary>
        public static Color4F operator *(Color4F a, Color4F b)
        {
            return new Color4F(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        }

        public static Color4F operator -(Color4F a, Color4F b)
        {
            return Subtract(a, b);
        }

        public static Color4F operator -(Color4F a)
        {
            return NegateRGB(a);
        }

        public static Color4F operator +(Color4F a, Color4F b)
        {
            return Add(a, b);
        }

        /// <summary>
        /// Exponentiate all values by a Power.  Does not effect Alpha value.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public Color4F Exponentiate(float p)
        {
            // Math.Pow of a negative channel with a non-integer power yields NaN.
            return new Color4F((float)System.Math.Pow(r, p), (float)System.Math.Pow(g, p), (float)System.Math.Pow(b, p), a);
        }


        public Color4F Add(Color4F t2)
        {
            return this + t2;
        }

        public Color4F Sub(Color4F t2)
        {
            return this - t2;
        }

        public Color4F Mul(Color4F t2)
        {
            return this * t2;
        }

        public Color4F Mul(float scalar)
        {
            return this * scalar;
        }

        /// <summary>
        /// The average of the RGB channels, multiplied by alpha.
        /// </summary>
        /// <returns></returns>
        public float Intensity()
        {
            // Example: (1, 0.5, 0, 0.5) gives (1.5 * 0.5) / 3 = 0.25.
            return ((R + G + B) * A) / 3.0f;
        }

        /// <summary>
        /// Alpha-Blends @front drawn over @back
        /// </summary>
        /// <param name="front"> color to blend top</param>
        /// <param name="back"> color to put at back</param>
        /// <returns></returns>
        public static Color4F AlphaBlend(Color4F front, Color4F back)
        {
            // The scalar multiplies leave alpha untouched, so this sum holds back.a + front.a. The
            // next line replaces it with front's alpha. Example: front (1, 0, 0, 0.25) over back
            // (0, 0, 1, 1) gives (0.25, 0, 0.75, 0.25).
            var ret = (back * (1.0f - front.a)) + (front * front.a);
            ret.a = front.a;
            return ret;
        }

        public static Color4F IntToColor(int colVal)
        {
            return Color4.IntToColor(colVal).ToColor4F();
        }

        /// <summary>
        /// Generates a color from HSV values.
        /// </summary>
        /// <param name="hue360">The 360 angle of the HSV color.</param>
        /// <param name="sat">Saturation (0-1)</param>
        /// <param name="val">Value/Brightness (0-1)</param>
        /// <param name="alpha">The alpha of the output color.</param>
        /// <returns></returns>
        public static Color4F HSV(float hue360, float sat, float val, float alpha = 1.0f)
        {
            // C# % keeps the sign of the dividend, so a hue of -30 stays -30 here and is then
            // shifted to 330.
            float hue = hue360 % 360.0f;
            if (hue < 0) hue += 360.0f;
            // Example: hue 90, sat 1, val 1 gives C = 1, X = 1 * (1 - |1.5 - 1|) = 0.5 and m = 0,
            // so the hue < 120 branch returns (0.5, 1, 0).
            float C = val * sat;
            float X = C * (1 - System.Math.Abs((hue / 60.0f) % 2.0f - 1));
            float m = val - C;

            if (hue < 60)
                return new Color4F(m + C, m + X, m + 0.0f, alpha);
            if (hue < 120)
                return new Color4F(m + X, m + C, m + 0.0f, alpha);
            if (hue < 180)
                return new Color4F(m + 0.0f, m + C, m + X, alpha);
            if (hue < 240)
                return new Color4F(m + 0.0f, m + X, m + C, alpha);
            if (hue < 300)
                return new Color4F(m + X, m + 0.0f, m + C, alpha);
            return new Color4F(m + C, m + 0.0f, m + X, alpha);
        }

        /// <summary>
        /// A simple color desaturation operation that lerps the values with its grey (intensity) value by a factor. Does
        /// not effect alpha
        /// </summary>
        /// <param name="amt">0-1 lerp factor</param>
        /// <returns></returns>
        public Color4F Desaturate(float amt)
        {
            // Intensity already includes alpha, so a translucent colour desaturates toward a
            // darker grey than its RGB average.
            var it = Intensity();
            return Interp.Lerp(this, new Color4F(it,it,it,A), amt);
        }

        /// <summary>
        /// Returns a copy with the R and B values switched
        /// </summary>
        /// <returns></returns>
        public Color4F FlipRB()
        {
            return new Color4F(b,g,r,a);
        }

        public string ToWebColor()
        {
            return ToColor4().ToWebColor();
        }

        /// <summary>
        /// Writes four floats in r, g, b, a order; Read consumes the same order.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(r);
            writer.Write(g);
            writer.Write(b);
            writer.Write(a);
        }

        public void Read(IBinaryReader reader)
        {
            r = reader.ReadSingle();
            g = reader.ReadSingle();
            b = reader.ReadSingle();
            a = reader.ReadSingle();
        }

        /// <summary>
        /// Starts from an all-zero colour, which Read overwrites entirely.
        /// </summary>
        public static Color4F ReadStatic(IBinaryReader reader)
        {
            var ret = new Color4F();
            ret.Read(reader);
            return ret;
        }

        /// <summary>
        /// Gets a value indicatig whether this color is Black (not including alpha)
        /// </summary>
        /// <returns></returns>
        public bool IsBlack()
        {
            // Only positive channels count, so negative channels are treated as black. Alpha is
            // ignored.
            if (r > 0)
                return false;
            if (g > 0)
                return false;
            if (b > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Creates a new color with the provided alpha
        /// </summary>
        /// <param name="alpha"></param>
        /// <returns></returns>
        public Color4F WithAlpha(float alpha)
        {
            return new Color4F(r, g, b, alpha);
        }

        /// <summary>
        /// Gets a value indicating whether the colors roughly match within an epsilon
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="epsilon"></param>
        /// <returns></returns>
        public static bool Matches(Color4F a, Color4F b, float epsilon = 0.0001f)
        {
            // The comparison is strict, so an epsilon of 0 never matches, even for identical
            // colours.
            return System.Math.Abs(a.R-b.R) < epsilon && System.Math.Abs(a.G-b.G) < epsilon && System.Math.Abs(a.B-b.B) < epsilon && System.Math.Abs(a.A-b.A) < epsilon;
        }
    }
}
