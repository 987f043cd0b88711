/*
 * Holds an RGBA image as a flat byte array of four bytes per pixel, stored row after row, so pixel
 * (x, y) starts at offset (y * width + x) * 4. Reads outside the image return black, while writes
 * and Fill assume in-range coordinates and a buffer of at least width * height * 4 bytes. Bilinear
 * sampling and the 2x2 average are built on those bounds-checked reads. Write and Read store the
 * resolution, the description and a counted byte block in a fixed order, and ReadFrom rebuilds an
 * instance from that. Static helpers classify texture kinds, and two scans report how alpha is
 * used and guess whether the pixels encode a normal map.
 */
using Velletra.Base.Math;
using Velletra.Base.Net;
using System;

namespace Velletra.Base.Graphics
{
    [Serializable]
    public class Image2D : IImage2D, IBinaryStreamSerializable
    {
        /// <summary>
        /// The numeric values are explicit. GetIsLinear and GetCanCompress throw for any value they
        /// do not list, so a new member needs a case in both.
        /// </summary>
        public enum ImageTextureTypeEnum
        {
            Unknown = 0,
            Colormap = 1,
            Normalmap = 2,
            Smoothnessmap = 3,
            Metallicmap = 4,
            AmbientOcclusionmap = 5,
            Lightmap = 6,
            DetailAlbedoMap = 7,
            DetailAOMap = 8,
            DetailNormalMap = 9,
            OpacityMap = 10,
            LinearMultiMap = 11,
        }

        /// <summary>
        /// Result of CalculateAlphaUsage, ordered from the narrowest alpha use to the widest.
        /// </summary>
        public enum ImageAlphaUsageEnum
        {
            AllOpaque,
            ZeroOrOneOnly,
            AllValues
        }

        public Int2 Resolution { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Bytes are in r, g, b, a order per pixel. The field is null after the parameterless
        /// constructor until Read or a caller assigns it.
        /// </summary>
        public byte[] ImageData;

        /// <summary>
        /// Leaves ImageData null, so pixel access and Fill cannot work until Read or a caller
        /// supplies a buffer.
        /// </summary>
        public Image2D()
        {
            Resolution = new Int2(0, 0);
            ImageData = null;
        }

        // Do NOT invoke this constructor after the Image2D is deserialized
        public Image2D(Int2 res)
        {
            Resolution = res;
            // A new array is zero-filled, so every channel of every pixel starts at 0. For
            // example, res (2, 3) gives 24 bytes.
            ImageData = new byte[res.x * res.y * 4];
        }

        /// <summary>
        /// Keeps buf as given, without copying it or checking that its length is res.x * res.y * 4.
        /// </summary>
        public Image2D(Int2 res, byte[] buf)
        {
            Resolution = res;
            ImageData = buf;
        }

        public void ResolveToImage2D(ref Image2D im)
        {
            // This is already an Image2D, so the caller's reference now points at this instance
            // and shares its buffer. Edits made through im change this image.
            im = this; //yes.
        }

        /// <summary>
        /// Out-of-range coordinates return Color4.Black instead of throwing. GetBilinearSample and
        /// GetQuadPixelAverage rely on this when they read one pixel past the right or bottom edge.
        /// </summary>
        public Color4 GetPixel(int x, int y)
        {
            if (x >= 0 && x < Resolution.x &&
                y >= 0 && y < Resolution.y)
            {
                // Row-major offset: in a 4-pixel-wide image, (1, 2) gives (2 * 4 + 1) * 4 = 36.
                int i = (y * Resolution.x + x) * 4;
                return new Color4(ImageData[i + 0],
                    ImageData[i + 1],
                    ImageData[i + 2],
                    ImageData[i + 3]);
            }
            else
                return Color4.Black;
        }

        public Color4F GetPixelF(int x, int y)
        {
            if (x >= 0 && x < Resolution.x &&
                y >= 0 && y < Resolution.y)
            {
                int i = (y * Resolution.x + x) * 4;
                return new Color4(ImageData[i + 0],
                    ImageData[i + 1],
                    ImageData[i + 2],
                    ImageData[i + 3]).ToColor4F();
            }
            else
                return Color4F.Black;
        }

        /// <summary>
        /// Unlike GetPixel, the coordinates are not checked, so callers must pass values inside
        /// Resolution.
        /// </summary>
        public void SetPixel(int x, int y, Color4 c)
        {
            int i = (y * Resolution.x + x) * 4;
            ImageData[i + 0] = c.r;
            ImageData[i + 1] = c.g;
            ImageData[i + 2] = c.b;
            ImageData[i + 3] = c.a;
        }

        public void SetPixel(int x, int y, Color4F c)
        {
            int i = (y * Resolution.x + x) * 4;
            // Each channel goes through Helpers.Saturate, is scaled by 255 and is truncated by the
            // cast, so 0.5 becomes 127, not 128.
            ImageData[i + 0] = (byte)(Helpers.Saturate(c.r) * 255.0f);
            ImageData[i + 1] = (byte)(Helpers.Saturate(c.g) * 255.0f);
            ImageData[i + 2] = (byte)(Helpers.Saturate(c.b) * 255.0f);
            ImageData[i + 3] = (byte)(Helpers.Saturate(c.a) * 255.0f);
        }

        public void Fill(Color4F c)
        {
            // The colour is converted once, outside the loop, with the same truncation as
            // SetPixel(Color4F).
            byte r = (byte)(Helpers.Saturate(c.r) * 255.0f);
            byte g = (byte)(Helpers.Saturate(c.g) * 255.0f);
            byte b = (byte)(Helpers.Saturate(c.b) * 255.0f);
            byte a = (byte)(Helpers.Saturate(c.a) * 255.0f);
            // The loop runs over width * height pixels, not over ImageData.Length, so only that
            // many four-byte groups are written.
            for (int i = 0; i < (Resolution.x * Resolution.y); ++i)
            {
                ImageData[i * 4 + 0] = r;
                ImageData[i * 4 + 1] = g;
                ImageData[i * 4 + 2] = b;
                ImageData[i * 4 + 3] = a;
            }
        }

        /// <summary>
        /// u and v span 0 to 1 across the whole image. The result is a weighted sum of up to four
        /// neighbouring pixels, whose weights come from the fractional parts of the pixel position.
        /// </summary>
        public Color4F GetBilinearSample(float u, float v)
        {
            // Clamp to image
            if (u < 0.0f) u = 0.0f;
            if (u > 1.0f) u = 1.0f;
            if (v < 0.0f) v = 0.0f;
            if (v > 1.0f) v = 1.0f;

            // Convert from texture space to per-pixel space
            float fx = u * Resolution.x;
            float fy = v * Resolution.y;

            // Clamp to last-pixel
            if (fx > (Resolution.x - 1.0f)) fx = (Resolution.x - 1.0f);
            // Without this clamp, u = 1 would give fx = width, one column past the last pixel.
            // After the clamp, x0 stays inside the image.
            if (fy > (Resolution.y - 1.0f)) fy = (Resolution.y - 1.0f);

            int x0 = (int)fx;
            // The fractional part is the weight toward the next column or row. For example, fx =
            // 2.25 gives x0 = 2 and f0 = 0.25, so column 2 gets 0.75 and column 3 gets 0.25.
            float f0 = fx - x0;
            int y0 = (int)fy;
            float f1 = fy - y0;

            Color4F result = Color4F.Black;
            // Alpha is zeroed as well, so every channel of the sum comes only from the weighted
            // samples.
            result.A = 0.0f;

            // This expansion also guards against out-of-bounds memory fetches, that could otherwise happen,
            // if we don't have a 1-pixel border to the right and down of the original texture.
            if (f0 < 1.0f)
            {
                // At the clamped last column f0 is 0, so only this branch runs and x0 + 1 is never
                // read.
                if (f1 < 1.0f)
                    result += GetPixelF(x0 + 0, y0 + 0) * (1.0f - f0) * (1.0f - f1);

                if (f1 > 0.0f)
                    result += GetPixelF(x0 + 0, y0 + 1) * (1.0f - f0) * f1;
            }

            if (f0 > 0.0f)
            {
                if (f1 < 1.0f)
                    result += GetPixelF(x0 + 1, y0 + 0) * f0 * (1.0f - f1);

                if (f1 > 0.0f)
                    result += GetPixelF(x0 + 1, y0 + 1) * f0 * f1;
            }

            return result;
        }

        /// <summary>
        /// A new 1x1 white image with alpha 255 is built on every access, so each caller gets its
        /// own buffer.
        /// </summary>
        public static Image2D DefaultWhite => new Image2D(new Int2(1, 1), new byte[] { 255, 255, 255, 255 });

        /// <summary>
        /// Averages the 2x2 block whose top-left pixel is (x, y). Neighbours outside the image come
        /// back as Color4.Black and are counted in the average.
        /// </summary>
        public Color4 GetQuadPixelAverage(int x, int y)
        {
            Color4 p00 = GetPixel(x + 0, y + 0);
            Color4 p10 = GetPixel(x + 1, y + 0);
            Color4 p01 = GetPixel(x + 0, y + 1);
            Color4 p11 = GetPixel(x + 1, y + 1);

            int r, g, b, a;
            // The sums are ints, so four 255s (1020) fit. Integer division then truncates: 10 + 10
            // + 10 + 11 = 41 gives 10.
            r = p00.r + p10.r + p01.r + p11.r;
            g = p00.g + p10.g + p01.g + p11.g;
            b = p00.b + p10.b + p01.b + p11.b;
            a = p00.a + p10.a + p01.a + p11.a;

            return new Color4(
                  (byte)(Helpers.Clamp(r / 4, 0, 255)),
                  (byte)(Helpers.Clamp(g / 4, 0, 255)),
                  (byte)(Helpers.Clamp(b / 4, 0, 255)),
                  (byte)(Helpers.Clamp(a / 4, 0, 255))
                );
        }

        /// <summary>
        /// Stream layout: resolution, description (an empty string when null), a byte count, then
        /// the bytes. A null buffer writes a count of 0 and nothing after it. Read must consume the
        /// fields in this same order.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            Resolution.Write(writer);
            writer.Write(Description ?? "");

            if (ImageData == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(ImageData.Length);
            writer.Write(ImageData);
        }
        
        /// <summary>
        /// Reverses Write field by field. A count of zero or less produces an empty array rather
        /// than null, so an image saved with a null buffer comes back with an empty one.
        /// </summary>
        public void Read(IBinaryReader reader)
        {
            Int2 resolution = new Int2(0, 0);
            resolution.Read(reader);
            Resolution = resolution;

            Description = reader.ReadString();
            int cnt = reader.ReadInt32();
            if(cnt <= 0)
                ImageData = new byte[0];
            else
                ImageData = reader.ReadBytes(cnt);
        }

        /// <summary>
        /// Starts from the parameterless constructor and lets Read set every field from the stream.
        /// </summary>
        public static Image2D ReadFrom(IBinaryReader reader)
        {
            Image2D img = new Image2D();
            img.Read(reader);
            return img;
        }

        /// <summary>
        /// Unknown counts as linear here. Any integer cast to the enum that matches no member
        /// throws NotImplementedException.
        /// </summary>
        public static bool GetIsLinear(ImageTextureTypeEnum t)
        {
            switch(t)
            {
                case ImageTextureTypeEnum.Colormap:
                case ImageTextureTypeEnum.DetailAlbedoMap:
                case ImageTextureTypeEnum.AmbientOcclusionmap:
                case ImageTextureTypeEnum.DetailAOMap:
                case ImageTextureTypeEnum.Lightmap:
                case ImageTextureTypeEnum.OpacityMap:
                    return false;

                case ImageTextureTypeEnum.Unknown:
                case ImageTextureTypeEnum.Normalmap:
                case ImageTextureTypeEnum.Smoothnessmap:
                case ImageTextureTypeEnum.Metallicmap:
                case ImageTextureTypeEnum.DetailNormalMap:
                case ImageTextureTypeEnum.LinearMultiMap:
                    return true;

                default:
                    throw new NotImplementedException($"Unexpected ImageTextureTypeEnum at GetIsLinear: {t}, {t.ToString()}");
            }
        }

        /// <summary>
        /// Only the two normal-map kinds return false. As in GetIsLinear, an unlisted value throws.
        /// </summary>
        public static bool GetCanCompress(ImageTextureTypeEnum t)
        {
            switch (t)
            {
                case ImageTextureTypeEnum.Unknown:
                case ImageTextureTypeEnum.Colormap:
                case ImageTextureTypeEnum.Smoothnessmap:
                case ImageTextureTypeEnum.Metallicmap:
                case ImageTextureTypeEnum.AmbientOcclusionmap:
                case ImageTextureTypeEnum.Lightmap:
                case ImageTextureTypeEnum.DetailAlbedoMap:
                case ImageTextureTypeEnum.DetailAOMap:
                case ImageTextureTypeEnum.OpacityMap:
                case ImageTextureTypeEnum.LinearMultiMap:
                    return true;

                case ImageTextureTypeEnum.Normalmap:
                case ImageTextureTypeEnum.DetailNormalMap:
                    return false;

                default:
                    throw new NotImplementedException($"Unexpected ImageTextureTypeEnum at GetCanCompress: {t}, {t.ToString()}");
            }
        }

        /// <summary>
        /// Detail variants share the name of their base kind. Unlike the two helpers above, an
        /// unlisted value falls back to "Textures" instead of throwing.
        /// </summary>
        public static string GetDisplayName(ImageTextureTypeEnum t)
        {
            switch (t)
            {
                case ImageTextureTypeEnum.Unknown:
                    return "Textures";

                case ImageTextureTypeEnum.Colormap:
                case ImageTextureTypeEnum.DetailAlbedoMap:
                    return "Color Map";

                case ImageTextureTypeEnum.Normalmap:
                case ImageTextureTypeEnum.DetailNormalMap:
                    return "Normal Map";

                case ImageTextureTypeEnum.Smoothnessmap:
                    return "Smoothness Map";

                case ImageTextureTypeEnum.Metallicmap:
                    return "Metallic Map";

                case ImageTextureTypeEnum.AmbientOcclusionmap:
                case ImageTextureTypeEnum.DetailAOMap:
                    return "Ambient Occlusion Map";

                case ImageTextureTypeEnum.Lightmap:
                    return "Light Map";

                case ImageTextureTypeEnum.OpacityMap:
                    return "Opacity Map";

                case ImageTextureTypeEnum.LinearMultiMap:
                    return "Linear Multi Map";

                default:
                    return "Textures";
            }
        }

        /// <summary>
        /// Scans every pixel row by row. An alpha below 1 moves AllOpaque to ZeroOrOneOnly, and an
        /// alpha of 254 or more leaves the state unchanged. The first alpha in between returns
        /// AllValues at once. An image with no pixels returns AllOpaque.
        /// </summary>
        public ImageAlphaUsageEnum CalculateAlphaUsage()
        {
            ImageAlphaUsageEnum imageAlphaStatus = ImageAlphaUsageEnum.AllOpaque;
            for (int y = 0; y < Resolution.y; ++y)
                for (int x = 0; x < Resolution.x; ++x)
                {
                    Color4 c = GetPixel(x, y);
                    if (c.A < 1)
                    {
                        if (imageAlphaStatus == ImageAlphaUsageEnum.AllOpaque)
                            imageAlphaStatus = ImageAlphaUsageEnum.ZeroOrOneOnly;
                    }
                    else if (c.A < 254)
                        return ImageAlphaUsageEnum.AllValues;
                }
            return imageAlphaStatus;
        }

        /// <summary>
        /// Takes 64 samples at positions from Rand.RandomI, so repeated calls on the same image may
        /// disagree. A single sample whose alpha is not within 0.02 of 1 decides Colormap at once.
        /// </summary>
        public ImageTextureTypeEnum CalculateIsNormalMapOrColorMap()
        {
            // Is it a colormap?  RGB colormaps never have (s-z)/2 + x components. Check alpha after this. 
            // If all of the sampled spots have a reasonable encoding, then treat them as a normal map.

            const int requiredSpots = 7;
            const int totalSpots = 64;

            int fudge = requiredSpots;

            for (int i = 0; i < totalSpots; i++)
            {
                Color4F pixel = GetPixel(Rand.RandomI(0, Resolution.x - 1), Rand.RandomI(0, Resolution.y - 1)).ToColor4F();

                if (!Helpers.EqualsEpsilon(pixel.A, 1.0f, 0.02f))
                    return ImageTextureTypeEnum.Colormap;

                //Decoding a normal map from 0-1 space to a -1 - 1 space...
                Float3 vector = new Float3((2.0f * pixel.r) - 1.0f,
                  (2.0f * pixel.g) - 1.0f,
                  pixel.b);

                // Red and green are mapped from 0..1 to -1..1, but blue is kept as is. For
                // example, pixel (0.5, 0.5, 1.0) gives (0, 0, 1), whose length is 1, so it passes.
                if (!Helpers.EqualsEpsilon(vector.Magnitude(), 1.0f, 0.15f))
                {
                    fudge--;
                    // Seven misses out of the 64 samples rule out a normal map.
                    if (fudge == 0)
                        return ImageTextureTypeEnum.Colormap;
                }
            }

            // One to six misses give Unknown, and no misses give Normalmap.
            if (fudge != requiredSpots)
                return ImageTextureTypeEnum.Unknown;

            return ImageTextureTypeEnum.Normalmap;
        }
    }
}
