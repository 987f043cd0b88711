/*
 * Feeds the Radiance HDR loader in-memory and temp-file images to check row order, RGBE conversion
 * to floats and halves, and run-length scanlines. Hdr prefixes raw pixel bytes with a fixed header
 * and a resolution line, so each test only supplies the pixel data.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Velletra.Base.Graphics;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ImageLoaderHDRTests
    {
        static readonly byte[] Red = { 128, 0, 0, 129 }, Green = { 0, 128, 0, 129 }, Blue = { 0, 0, 128, 129 }, White10 = { 160, 160, 160, 132 };

        static MemoryStream Hdr(string res, params byte[][] data) =>
            new MemoryStream(Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\nEXPOSURE=1.0\n\n" + res + "\n").Concat(data.SelectMany(d => d)).ToArray());

        [Fact]
        public void LoadsFlatFileBottomRowFirst()
        {
            using var f = new TempFile();
            // The file is top row first, Red, Green then Blue, White10; the loader stores bottom
            // row first, so expected floats run Blue, White10, Red, Green.
            File.WriteAllBytes(f.Path, Hdr("-Y 2 +X 2", Red, Green, Blue, White10).ToArray());
            var img = ImageLoaderHDR.LoadHDRFromFile(f.Path);
            Assert.Equal((2, 2), (img.resolution.x, img.resolution.y));
            var fl = ImageLoaderHDR.ConvertHDRRGBEBytesToFloats(img).rgbafloats;
            float[] expected = { 0, 0, 1, 1, 10, 10, 10, 1, 1, 0, 0, 1, 0, 1, 0, 1 };
            // RGBE keeps one shared exponent per pixel, so a small tolerance is allowed against
            // exact values.
            for (int i = 0; i < 16; i++) Assert.True(System.Math.Abs(expected[i] - fl[i]) < 0.04f, $"{i}: {fl[i]}");
            var halfs = ImageLoaderHDR.ConvertHDRRGBEBytesToHalfs(img).rgbahalfs;
            for (int i = 0; i < 16; i++) Assert.Equal(fl[i], (float)BitConverter.UInt16BitsToHalf(halfs[i]), 0.01f);
        }

        [Fact]
        public void RunLengthScanlinesDecodeLikeFlatOnes()
        {
            byte[][] px = { Red, Red, Red, Red, Red, Green, Blue, White10 };
            // New-style scanline: marker 2 2 0 8, then per channel a run of 4 and 4 literal bytes.
            var rle = new[] { new byte[] { 2, 2, 0, 8 } }.Concat(Enumerable.Range(0, 4).Select(k =>
                new byte[] { 128 + 4, px[0][k], 4 }.Concat(px.Skip(4).Select(p => p[k])).ToArray())).ToArray();
            var flat = ImageLoaderHDR.LoadHDRFromStream(Hdr("-Y 1 +X 8", px));
            Assert.Equal(px.SelectMany(p => p), flat.rgbeBytes);
            Assert.Equal(flat.rgbeBytes, ImageLoaderHDR.LoadHDRFromStream(Hdr("-Y 1 +X 8", rle)).rgbeBytes);
        }

        [Fact]
        public void RejectsBadFilesAndGivesNullForMissingOnes()
        {
            // A header without the Radiance signature is a format error.
            Assert.Throws<FormatException>(() => ImageLoaderHDR.LoadHDRFromStream(new MemoryStream(Encoding.ASCII.GetBytes("#?JPEG\n\n"))));
            // A resolution line with X before Y is refused as not implemented, not as bad input.
            Assert.Throws<NotImplementedException>(() => ImageLoaderHDR.LoadHDRFromStream(Hdr("+X 2 -Y 2", Red)));
            Assert.Null(ImageLoaderHDR.LoadHDRFromFile(Path.Combine(Path.GetTempPath(), "no-such-velletra.hdr")));
        }
    }
}
