/*
 * Builds small OpenEXR scanline files byte by byte and checks that the loader decodes them bottom
 * row first, across uncompressed float data and RLE or ZIP half data. WriteFile writes the header
 * attributes, reserves the chunk offset table, writes each chunk and then patches the table.
 * Compress applies the byte split and delta step before RLE or zlib, and a chunk that does not
 * shrink is stored raw. A PIZ header must be rejected, and a missing file gives null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Velletra.Base.Graphics;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ImageLoaderEXRTests
    {
        // 3x2, top row (y = 0) red, red, (12.5, 0.25, 0); bottom row blue x3; channels B, G, R, no A.
        static readonly float[][] Rows = { new[] { 1f, 0, 0, 1, 0, 0, 12.5f, 0.25f, 0 }, new[] { 0f, 0, 1, 0, 0, 1, 0, 0, 1 } };

        [Theory]
        [InlineData(0, false)] // NONE, FLOAT
        [InlineData(1, true)]  // RLE, HALF
        [InlineData(3, true)]  // ZIP, HALF
        public void LoadsScanlineFileBottomRowFirst(int compression, bool half)
        {
            ImageEXRInfo img = ImageLoaderEXR.LoadEXRFromFile(WriteFile(compression, half));
            Assert.Equal(3, img.resolution.X);
            Assert.Equal(2, img.resolution.Y);
            // The first four floats are the bottom row's first pixel, blue, with alpha 1 added
            // because the file has no A channel; the last four are the top row's third pixel. 12.5
            // and 0.25 are exact in half precision, so exact equality holds for every case.
            Assert.Equal(new[] { 0f, 0, 1, 1 }, img.rgbafloats[..4]);
            Assert.Equal(new[] { 12.5f, 0.25f, 0, 1 }, img.rgbafloats[^4..]);
        }

        [Fact]
        public void RejectsPizAndGivesNullForMissingFile()
        {
            Assert.Throws<NotSupportedException>(() => ImageLoaderEXR.LoadEXRFromFile(WriteFile(4, true)));
            Assert.Null(ImageLoaderEXR.LoadEXRFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exr")));
        }

        static string WriteFile(int compression, bool half)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            // Magic number, then the version field.
            w.Write(20000630); w.Write(2);
            void Attr(string name, string type, Action<BinaryWriter> value)
            {
                MemoryStream v = new MemoryStream();
                value(new BinaryWriter(v));
                w.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0")); w.Write((int)v.Length); w.Write(v.ToArray());
            }
            // Per channel: name and terminator, pixel type 1 for half or 2 for float, a zero word,
            // then x and y sampling of 1; a final zero byte ends the list. The letters are in B,
            // G, R order, which is also the order channel data is written below.
            Attr("channels", "chlist", v => { foreach (char c in "BGR") { v.Write((byte)c); v.Write((byte)0); v.Write(half ? 1 : 2); v.Write(0); v.Write(1); v.Write(1); } v.Write((byte)0); });
            Attr("compression", "compression", v => v.Write((byte)compression));
            // The box is inclusive: 0..2 by 0..1 is 3 by 2 pixels.
            Attr("dataWindow", "box2i", v => { v.Write(0); v.Write(0); v.Write(2); v.Write(1); });
            Attr("lineOrder", "lineOrder", v => v.Write((byte)0));
            w.Write((byte)0);
            // ZIP packs 16 scanlines per chunk, the others one, so ZIP writes one chunk and NONE
            // or RLE write two.
            int lines = compression == 3 ? 16 : 1, chunks = (2 + lines - 1) / lines;
            long table = ms.Position;
            // Eight zero bytes per chunk hold the offset table until the real offsets are known.
            w.Write(new byte[8 * chunks]);
            List<long> offsets = new List<long>();
            for (int y0 = 0; y0 < 2; y0 += lines)
            {
                BinaryWriter raw = new BinaryWriter(new MemoryStream());
                // Within a chunk each scanline lays out channel planes in B, G, R order, each
                // holding all three x values.
                for (int y = y0; y < System.Math.Min(y0 + lines, 2); y++)
                    for (int c = 2; c >= 0; c--)
                        for (int x = 0; x < 3; x++)
                            if (half) raw.Write((Half)Rows[y][x * 3 + c]); else raw.Write(Rows[y][x * 3 + c]);
                byte[] data = ((MemoryStream)raw.BaseStream).ToArray();
                byte[] packed = compression == 1 || compression == 3 ? Compress(data, compression) : data;
                if (packed.Length >= data.Length) packed = data; // a chunk that would not shrink is stored as it is
                offsets.Add(ms.Position);
                // Each chunk is its first y, its byte length and the data.
                w.Write(y0); w.Write(packed.Length); w.Write(packed);
            }
            ms.Position = table;
            offsets.ForEach(w.Write);
            string path = Path.Combine(Path.GetTempPath(), $"velletra-exr-{compression}-{half}.exr");
            File.WriteAllBytes(path, ms.ToArray());
            return path;
        }

        // Even bytes to the first half, odd to the second, byte deltas + 128, then RLE or zlib.
        static byte[] Compress(byte[] raw, int compression)
        {
            int n = raw.Length, h = (n + 1) / 2;
            byte[] t = new byte[n];
            // With n bytes, even indices fill the first (n + 1) / 2 slots and odd ones the rest.
            for (int i = 0; i < n; i++) t[i % 2 == 0 ? i / 2 : h + i / 2] = raw[i];
            // Walking backwards keeps t[i - 1] unchanged when each delta is taken.
            for (int i = n - 1; i > 0; i--) t[i] = (byte)(t[i] - t[i - 1] + 128);
            MemoryStream o = new MemoryStream();
            if (compression == 3)
                using (ZLibStream z = new ZLibStream(o, CompressionLevel.Optimal, true)) z.Write(t);
            else
                for (int i = 0, r; i < n; i += r)
                {
                    // A run stops at a different byte, the buffer end or 128 bytes. A run of r > 1
                    // is written as r - 1 then the byte; a single byte is written as 255, a
                    // literal count of one, then the byte.
                    for (r = 1; i + r < n && r < 128 && t[i + r] == t[i]; r++) { }
                    o.WriteByte((byte)(r > 1 ? r - 1 : 255)); o.WriteByte(t[i]);
                }
            return o.ToArray();
        }
    }
}
