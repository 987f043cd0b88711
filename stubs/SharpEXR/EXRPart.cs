// A small stand-in for the outside library SharpEXR, which no package registry here serves.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SharpEXR
{
  /// <summary>
  /// The image of a single-part scanline OpenEXR file: HALF or FLOAT channels, compression NONE, RLE, ZIPS or ZIP.
  /// </summary>
  public class EXRPart
  {
    public Box2I DataWindow { get; internal set; }

    internal readonly List<(string Name, int Size)> Channels = new List<(string Name, int Size)>();
    internal int Compression, LinesPerChunk;
    internal long Start;
    internal long[] Offsets;
    float[][] planes; // per channel, Width * Height values, rows in file order

    /// <summary>
    /// Reads and decodes the pixel chunks, one after another, with the reader getReader gives.
    /// </summary>
    public void OpenParallel(Func<EXRReader> getReader)
    {
      BinaryReader r = getReader().Reader;
      int w = DataWindow.Width, h = DataWindow.Height, lineBytes = 0;
      planes = new float[Channels.Count][];
      for (int c = 0; c < Channels.Count; c++)
      {
        planes[c] = new float[w * h];
        lineBytes += Channels[c].Size * w;
      }
      foreach (long offset in Offsets)
      {
        if (r.BaseStream.CanSeek)
          r.BaseStream.Position = Start + offset;
        // Chunk: int32 y, int32 data size, data; each line holds each channel's row in turn.
        int y0 = r.ReadInt32() - DataWindow.YMin;
        int size = r.ReadInt32();
        int lines = Math.Min(LinesPerChunk, h - y0);
        byte[] data = r.ReadBytes(size);
        if (data.Length != size)
          throw new EndOfStreamException("OpenEXR chunk is cut short.");
        if (size < lines * lineBytes) // a chunk that would not shrink is stored uncompressed
          data = Decompress(data, lines * lineBytes);
        int p = 0;
        for (int y = y0; y < y0 + lines; y++)
          for (int c = 0; c < Channels.Count; c++)
            for (int x = 0; x < w; x++, p += Channels[c].Size)
              planes[c][y * w + x] = Channels[c].Size == 2
                ? (float)BinaryPrimitives.ReadHalfLittleEndian(data.AsSpan(p))
                : BinaryPrimitives.ReadSingleLittleEndian(data.AsSpan(p));
      }
    }

    /// <summary>
    /// RLE or zlib, then undoes the predictor (byte deltas + 128) and the split into even and odd bytes.
    /// </summary>
    byte[] Decompress(byte[] data, int rawSize)
    {
      byte[] t = new byte[rawSize];
      int n = 0;
      if (Compression == 1)
      {
        for (int i = 0; i < data.Length;)
        {
          int count = (sbyte)data[i++];
          if (count < 0)
          {
            Array.Copy(data, i, t, n, -count);
            i -= count;
            n -= count;
          }
          else
          {
            t.AsSpan(n, count + 1).Fill(data[i++]);
            n += count + 1;
          }
        }
      }
      else
      {
        using (ZLibStream z = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
          n = z.ReadAtLeast(t, rawSize, false);
      }
      if (n != rawSize)
        throw new InvalidDataException($"OpenEXR chunk decompressed to {n} bytes, expected {rawSize}.");

      for (int i = 1; i < rawSize; i++)
        t[i] = (byte)(t[i - 1] + t[i] - 128);
      byte[] o = new byte[rawSize];
      int half = (rawSize + 1) / 2;
      for (int i = 0; i < rawSize; i++)
        o[i] = i % 2 == 0 ? t[i / 2] : t[half + i / 2];
      return o;
    }

    /// <summary>
    /// Gives R, G, B (from Y in a grey file) and, with includeAlpha, A (1 where missing) for each pixel,
    /// rows in file order. Values are given linear and as stored; premultiplied changes nothing here.
    /// </summary>
    public float[] GetFloats(ChannelConfiguration channels, bool premultiplied, GammaEncoding gamma, bool includeAlpha)
    {
      int n = DataWindow.Width * DataWindow.Height, stride = includeAlpha ? 4 : 3;
      float[] grey = Plane("Y");
      float[][] src = { Plane("R") ?? grey, Plane("G") ?? grey, Plane("B") ?? grey, Plane("A") };
      float[] o = new float[n * stride];
      for (int i = 0; i < n; i++)
        for (int c = 0; c < stride; c++)
          o[i * stride + c] = src[c] != null ? src[c][i] : c == 3 ? 1 : 0;
      return o;
    }

    float[] Plane(string name)
    {
      int i = Channels.FindIndex(c => c.Name == name);
      return i < 0 ? null : planes[i];
    }
  }
}
