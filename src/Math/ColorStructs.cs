/*
 * Defines three four-field value types: Byte4 and Short4 hold byte and short quadruples, and
 * Color4 holds an RGBA color with 8 bits per channel. Each type writes to the binary writer and
 * reads from the binary reader one field at a time in a fixed order, so Read must consume exactly
 * what Write produced. Byte4 and Color4 convert to and from float forms through the Colors helpers
 * and pack into a 32-bit int. Color4 also provides equality, colors built from an index or at
 * random, and formatting and parsing of hex web strings. For parsing, TryParseWebColor validates
 * the string before FromWebColor converts it.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Math
{
    /// <summary>
    /// Byte4 is a simple class for holding 4 byte values.
    /// </summary>
    [Serializable]
    public struct Byte4 : Velletra.Base.Net.IBinaryStreamSerializable
    {
        public byte a;
        public byte b;
        public byte c;
        public byte d;

        public byte A { get { return a; } set { a = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte C { get { return c; } set { c = value; } }
        public byte D { get { return d; } set { d = value; } }

        /// <summary>
        /// Index 0 to 3 maps to a, b, c and d. Any other index throws IndexOutOfRangeException, for
        /// get and set alike.
        /// </summary>
        public byte this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return a;
                    case 1:
                        return b;
                    case 2:
                        return c;
                    case 3:
                        return d;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        a = value;
                        break;
                    case 1:
                        b = value;
                        break;
                    case 2:
                        c = value;
                        break;
                    case 3:
                        d = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }

        public Byte4(byte a, byte b, byte c, byte d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        /// <summary>
        /// Unpacks the int most significant byte first: a gets the top byte and d the low byte, so
        /// 0x11223344 gives 17, 34, 51, 68.
        /// </summary>
        public Byte4(int fromInt)
        {
            // Shifting a negative int right fills in sign bits, and the 0xFF mask drops them.
            a = (byte)((fromInt >> 24) & 0xFF);
            b = (byte)((fromInt >> 16) & 0xFF);
            c = (byte)((fromInt >> 8) & 0xFF);
            d = (byte)(fromInt & 0xFF);
        }

        /// <summary>
        /// Each component goes through Colors.FloatToByte on its own; x becomes a and w becomes d.
        /// </summary>
        public Byte4(Float4 v)
        {
            a = Colors.FloatToByte(v.x);
            b = Colors.FloatToByte(v.y);
            c = Colors.FloatToByte(v.z);
            d = Colors.FloatToByte(v.w);
        }


        public override string ToString()
        {
            return a + ", " + b + ", " + c + ", " + d;
        }

        /// <summary>
        /// Packs in the same layout the int constructor reads, with a back in the top byte. An a of
        /// 128 or more makes the result negative.
        /// </summary>
        public int ToInt()
        {
            return (d) | (c << 8) | (b << 16) | (a << 24);
        }

        public Float4 ToFloat4()
        {
            return new Float4(Colors.ByteToFloat(a), Colors.ByteToFloat(b), Colors.ByteToFloat(c), Colors.ByteToFloat(d));
        }

        /// <summary>
        /// Yields a, b, c, d in that order. Because this iterator belongs to a struct, it works on
        /// a copy of the value taken when the iterator is created.
        /// </summary>
        public IEnumerable<byte> Each
        {
            get
            {
                yield return a;
                yield return b;
                yield return c;
                yield return d;
            }
        }

        /// <summary>
        /// Yields the fields that differ from val, keeping their order. For example, (0,5,0,7) with
        /// val 0 gives 5 then 7, and if all four equal val it yields nothing.
        /// </summary>
        public IEnumerable<byte> EachThatIsnt(byte val)
        {
            if (a != val)
                yield return a;
            if (b != val)
                yield return b;
            if (c != val)
                yield return c;
            if (d != val)
                yield return d;
            yield break;
        }

        public void Set(byte a, byte b, byte c, byte d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        /// <summary>
        /// Writes a, b, c, d in that order, which is the order Read consumes them in.
        /// </summary>
        public void Write(Velletra.Base.Net.IBinaryWriter writer)
        {
            writer.Write(a);
            writer.Write(b);
            writer.Write(c);
            writer.Write(d);
        }

        public void Read(Velletra.Base.Net.IBinaryReader reader)
        {
            a = reader.ReadByte();
            b = reader.ReadByte();
            c = reader.ReadByte();
            d = reader.ReadByte();
        }
    }

    /// <summary>
    /// Short4 is a simple class for holding 4 short values.
    /// </summary>
    [Serializable]
    public struct Short4 : Velletra.Base.Net.IBinaryStreamSerializable
    {
        public short a;
        public short b;
        public short c;
        public short d;

        public short A { get { return a; } set { a = value; } }
        public short B { get { return b; } set { b = value; } }
        public short C { get { return c; } set { c = value; } }
        public short D { get { return d; } set { d = value; } }

        /// <summary>
        /// Index 0 to 3 maps to a, b, c and d. Any other index throws IndexOutOfRangeException for
        /// both get and set.
        /// </summary>
        public short this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return a;
                    case 1:
                        return b;
                    case 2:
                        return c;
                    case 3:
                        return d;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        a = value;
                        break;
                    case 1:
                        b = value;
                        break;
                    case 2:
                        c = value;
                        break;
                    case 3:
                        d = value;
                        break;
                    default:
                        throw new IndexOutOfRangeException();
                }
            }
        }

        public Short4(short a, short b, short c, short d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public override string ToString()
        {
            return a + ", " + b + ", " + c + ", " + d;
        }

        public IEnumerable<short> Each
        {
            get
            {
                yield return a;
                yield return b;
                yield return c;
                yield return d;
            }
        }

        public IEnumerable<short> EachThatIsnt(short val)
        {
            if (a != val)
                yield return a;
            if (b != val)
                yield return b;
            if (c != val)
                yield return c;
            if (d != val)
                yield return d;
            yield break;
        }

        public void Set(short a, short b, short c, short d)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.d = d;
        }

        public void Write(Velletra.Base.Net.IBinaryWriter writer)
        {
            writer.Write(a);
            writer.Write(b);
            writer.Write(c);
            writer.Write(d);
        }

        /// <summary>
        /// Reads the four values back with ReadInt16 in the same a-to-d order that Write uses.
        /// </summary>
        public void Read(Velletra.Base.Net.IBinaryReader reader)
        {
            a = reader.ReadInt16();
            b = reader.ReadInt16();
            c = reader.ReadInt16();
            d = reader.ReadInt16();
        }
    }

    /// <summary>
    /// Color4 is a 32 bit color structure (8 bits per channel).
    /// </summary>
    public struct Color4 : Velletra.Base.Net.IBinaryStreamSerializable
    {
        /// <summary>
        /// Red component of the color.
        /// </summary>
        public byte r;
        /// <summary>
        /// Green component of the color.
        /// </summary>
        public byte g;
        /// <summary>
        /// Blue component of the color.
        /// </summary>
        public byte b;
        /// <summary>
        /// Alpha component of the color.
        /// </summary>
        public byte a;

        public byte R { get { return r; } set { r = value; } }
        public byte G { get { return g; } set { g = value; } }
        public byte B { get { return b; } set { b = value; } }
        public byte A { get { return a; } set { a = value; } }

        public Color4(byte red, byte green, byte blue, byte alpha)
        {
            r = red;
            g = green;
            b = blue;
            a = alpha;
        }

        /// <summary>
        /// Each float goes through Colors.FloatToByte on its own.
        /// </summary>
        public Color4(float red, float green, float blue, float alpha)
        {
            r = Colors.FloatToByte(red);
            g = Colors.FloatToByte(green);
            b = Colors.FloatToByte(blue);
            a = Colors.FloatToByte(alpha);
        }

        public Color4(Color4F color4f)
        {
            r = Colors.FloatToByte(color4f.R);
            g = Colors.FloatToByte(color4f.G);
            b = Colors.FloatToByte(color4f.B);
            a = Colors.FloatToByte(color4f.A);
        }

        public Color4F ToColor4F()
        {
            return new Color4F(Colors.ByteToFloat(r), Colors.ByteToFloat(g), Colors.ByteToFloat(b), Colors.ByteToFloat(a));
        }

        /// <summary>
        /// Packs alpha into the top byte, then red and green, with blue in the low byte. Opaque red
        /// (255,0,0,255) gives 0xFFFF0000, which is negative as an int.
        /// </summary>
        public int ToInt()
        {
            return (r << 16) | (g << 8) | b | (a << 24);
        }

        /// <summary>
        /// Takes alpha from the top byte, blue from bits 16 to 23, green from bits 8 to 15 and red
        /// from the low byte. It starts from Black, but all four fields are overwritten.
        /// </summary>
        public static Color4 IntToColor(int color)
        {
            Color4 toColor = Color4.Black;
            toColor.a = (byte)((color >> 24) & 0xFF);
            toColor.b = (byte)((color >> 16) & 0xFF);
            toColor.g = (byte)((color >> 8) & 0xFF);
            toColor.r = (byte)(color & 0xFF);
            return toColor;
        }

        /// <summary>
        /// Format the color as a string
        /// </summary>
        /// <returns>A string representation of the color</returns>
        public override string ToString()
        {
            return r + ", " + g + ", " + b + ", " + a;
        }

        /// <summary>
        /// Returns a black color. (alpha = 255. R, G, B = 0)
        /// </summary>
        public static Color4 Black { get { return new Color4(0, 0, 0, 255); } }
        /// <summary>
        /// Returns a white color (255, 255, 255, 255)
        /// </summary>
        public static Color4 White { get { return new Color4(255, 255, 255, 255); } }
        /// <summary>
        /// Returns a "clear" color (0, 0, 0, 0).
        /// </summary>
        public static Color4 Clear { get { return new Color4(0, 0, 0, 0); } }

        /// <summary>
        /// Check if the colors are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // Only a boxed Color4 can compare equal; any other type, or null, returns false.
            if (!(obj is Color4)) return false;
            return this == (Color4)obj;
        }

        /// <summary>
        /// Return the color hashcode.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR ignores order, so colors with swapped channels, such as (1,2,0,0) and (2,1,0,0),
            // share a hash. Equals still tells them apart.
            return r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();
        }

        /// <summary>
        /// Are these two colors equal?
        /// </summary>
        public static bool operator ==(Color4 c1, Color4 c2)
        {
            return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
        }

        /// <summary>
        /// Are these two colors not equal?
        /// </summary>
        public static bool operator !=(Color4 c1, Color4 c2)
        {
            return !(c1 == c2);
        }

        /// <summary>
        /// Returns bit number bit of input as 0 or 1.
        /// </summary>
        private static uint bit(uint input, int bit)
        {
            return (input & (uint)(1 << bit)) >> bit;
        }

        /// <summary>
        /// Get a color based on a index. Next three lines assign rgba bits to index bits determined by
        /// "Evenly Distributing Colors ID routine". Please see https://wiki.scinet.utoronto.ca/wiki/images/e/ed/Visit_colors_ids.pdf
        /// </summary>
        public static Color4 IndexToColor(int input)
        {

            // An index of -1 is handled separately and gives opaque white.
            if (input == -1) return new Color4(255, 255, 255, 255);

            // Adding one keeps index 0 from mapping to all-zero bits, which would be black.
            uint i = (uint)(input + 1);

            // Bits 0, 3, 6 and so on of i go to red, bits 1, 4, 7 to green and bits 2, 5, 8 to
            // blue. The lowest bits land in each channel's highest bit, so neighbouring indices
            // differ strongly: index 0 gives (128,0,0), index 1 gives (0,128,0) and index 2 gives
            // (128,128,0). Only bits 0 to 23 are read, so indices whose i differ by a multiple of
            // 2^24 share a color.
            uint r = bit(i, 0) << 7 | bit(i, 3) << 6 | bit(i, 6) << 5 | bit(i, 9) << 4 | bit(i, 12) << 3 | bit(i, 15) << 2 | bit(i, 18) << 1 | bit(i, 21);
            uint g = bit(i, 1) << 7 | bit(i, 4) << 6 | bit(i, 7) << 5 | bit(i, 10) << 4 | bit(i, 13) << 3 | bit(i, 16) << 2 | bit(i, 19) << 1 | bit(i, 22);
            uint b = bit(i, 2) << 7 | bit(i, 5) << 6 | bit(i, 8) << 5 | bit(i, 11) << 4 | bit(i, 14) << 3 | bit(i, 17) << 2 | bit(i, 20) << 1 | bit(i, 23);

            //index colors are opaque by default, set alpha accordingly

            return new Color4((byte)r, (byte)g, (byte)b, 255);
        }

        public static Color4 Random(Random random)
        {
            // NextDouble lies in [0, 1), so scaling by 256 and truncating gives 0 to 255 for each
            // of red, green and blue. Alpha is always 255.
            return new Color4((byte)((random.NextDouble() * 256)), (byte)((random.NextDouble() * 256)), (byte)((random.NextDouble() * 256)), 255);
        }



        /// <summary>
        /// Converts the color to a web formatted color (takes alpha into account)
        /// </summary>
        /// <returns>Color as web color</returns>
        public string ToWebColor()
        {
            // Alpha comes first, as FromWebColor reads it, and only when below 255: (255,0,0,128)
            // gives "#80FF0000", while opaque red gives "#FF0000".
            if (a < 255)
            {
                return "#" + a.ToString("X2") + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
            }

            // X2 gives two uppercase hex digits per byte, padded with a leading zero, so 5 becomes
            // 05.
            return "#" + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        /// <summary>
        /// Returns a Color4 from a web formatted string (in the #rgb, #rrggbb or #aarrggbb format)
        /// </summary>
        /// <param name="color">A color as a web formatted string</param>
        /// <returns>Color4 of 'color'</returns>
        public static Color4 FromWebColor(string color)
        {
            // We're going to trim off the "#" and "0x" parts
            color = TrimWebColor(color);

            // After trimming, the string must hold 3, 6 or 8 hex digits. A null string fails
            // inside TrimWebColor, and a non-hex digit makes Convert.ToInt32 throw
            // FormatException.
            if (color.Length == 8) // RGBA - with Alpha First.
            {
                int a = Convert.ToInt32(color.Substring(0, 2), 16);
                int r = Convert.ToInt32(color.Substring(2, 2), 16);
                int g = Convert.ToInt32(color.Substring(4, 2), 16);
                int b = Convert.ToInt32(color.Substring(6, 2), 16);

                return new Color4((byte)r, (byte)g, (byte)b, (byte)a);
            }
            else if (color.Length == 6) // RGB
            {
                int r = Convert.ToInt32(color.Substring(0, 2), 16);
                int g = Convert.ToInt32(color.Substring(2, 2), 16);
                int b = Convert.ToInt32(color.Substring(4, 2), 16);

                return new Color4((byte)r, (byte)g, (byte)b, 255);
            }
            else if (color.Length == 3) // RGB shortform
            {
                // Multiplying by 17 repeats each short-form digit, so "f80" gives 255, 136, 0 with
                // alpha 255.
                int r = Convert.ToInt32(color.Substring(0, 1), 16) * 17;
                int g = Convert.ToInt32(color.Substring(1, 1), 16) * 17;
                int b = Convert.ToInt32(color.Substring(2, 1), 16) * 17;

                return new Color4((byte)r, (byte)g, (byte)b, 255);
            }

            throw new FormatException("Invalid format. Make sure that the string contains 3, 6, or 8 numbers.");
        }

        /// <summary>
        /// Returns null instead of throwing in three cases: null or empty input, a trimmed length
        /// other than 3, 6 or 8, and any character outside 0-9, a-f and A-F. A string of only
        /// whitespace trims to length 0 and returns null.
        /// </summary>
        public static Color4? TryParseWebColor(string color)
        {
            if (string.IsNullOrEmpty(color))
                return null;

            // We're going to trim off the "#" and "0x" parts
            color = TrimWebColor(color);

            if (color.Length != 3 && color.Length != 6 && color.Length != 8)
                return null;
            foreach (var c in color)
                if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')))
                    return null;
            // The string passed on holds only hex digits, so the second trim inside FromWebColor
            // leaves it unchanged.
            return FromWebColor(color);
        }
        /// <summary>
        /// Throws a plain System.Exception for any input that TryParseWebColor rejects, including
        /// null, rather than the FormatException that FromWebColor throws.
        /// </summary>
        public static Color4 ParseWebColor(string color)
        {
            var result = TryParseWebColor(color);
            if (!result.HasValue)
                throw new System.Exception("Returned color is null");
            return result.Value;
        }

        /// <summary>
        /// Strips outer whitespace, then at most one prefix, testing "#" first, so "#0xFF0000"
        /// keeps its "0x". A null color throws NullReferenceException at Trim.
        /// </summary>
        private static string TrimWebColor(string color)
        {
            // Get rid of outside whitespace.
            color = color.Trim();

            if (color.StartsWith("#"))
            {
                color = color.Substring(1);
            }
            else if (color.StartsWith("0x"))
            {
                color = color.Substring(2);
            }
            
            return color;
        }

        /// <summary>
        /// Writes r, g, b, a in that order, and Read consumes the same order, so the two must
        /// change together.
        /// </summary>
        public void Write(Velletra.Base.Net.IBinaryWriter writer)
        {
            writer.Write(r);
            writer.Write(g);
            writer.Write(b);
            writer.Write(a);
        }
        public void Read(Velletra.Base.Net.IBinaryReader reader)
        {
            r = reader.ReadByte();
            g = reader.ReadByte();
            b = reader.ReadByte();
            a = reader.ReadByte();
        }
    }

}
