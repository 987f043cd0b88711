// A small stand-in for the outside library SharpEXR, which no package registry here serves.
using System;
using System.Collections.Generic;
using System.IO;

namespace SharpEXR
{
  /// <summary>
  /// The header of a single-part scanline OpenEXR file.
  /// </summary>
  public class EXRFile
  {
    static readonly string[] CompressionNames = { "NONE", "RLE", "ZIPS", "ZIP", "PIZ", "PXR24", "B44", "B44A", "DWAA", "DWAB" };

    public readonly List<EXRPart> Parts = new List<EXRPart>();

    /// <summary>
    /// Reads the magic number, version field, header attributes and line offset table.
    /// </summary>
    public static EXRFile FromReader(EXRReader reader)
    {
      BinaryReader r = reader.Reader;
      EXRPart part = new EXRPart();
      part.Start = r.BaseStream.CanSeek ? r.BaseStream.Position : 0;
      if (r.ReadInt32() != 20000630)
        throw new InvalidDataException("Not an OpenEXR file: wrong magic number.");
      int version = r.ReadInt32();
      if ((version & 0x200) != 0) throw new NotSupportedException("Tiled OpenEXR files are not supported.");
      if ((version & 0x800) != 0) throw new NotSupportedException("Deep OpenEXR files are not supported.");
      if ((version & 0x1000) != 0) throw new NotSupportedException("Multi-part OpenEXR files are not supported.");

      // Attributes: name\0 type\0 int32 size, value; an empty name ends the header.
      for (string name; (name = EXRReader.ReadString(r)) != "";)
      {
        EXRReader.ReadString(r);
        BinaryReader v = new BinaryReader(new MemoryStream(r.ReadBytes(r.ReadInt32())));
        if (name == "channels")
        {
          for (string c; (c = EXRReader.ReadString(v)) != "";)
          {
            int type = v.ReadInt32();
            v.ReadBytes(4); // pLinear, reserved
            int xs = v.ReadInt32(), ys = v.ReadInt32();
            if ((type != 1 && type != 2) || xs != 1 || ys != 1)
              throw new NotSupportedException($"OpenEXR channel {c}: pixel type {type} with sampling {xs}x{ys} is not supported.");
            part.Channels.Add((c, type == 1 ? 2 : 4));
          }
        }
        else if (name == "compression")
          part.Compression = v.ReadByte();
        else if (name == "dataWindow")
          part.DataWindow = new Box2I(v.ReadInt32(), v.ReadInt32(), v.ReadInt32(), v.ReadInt32());
      }
      // Pixel data holds the channels sorted by name.
      part.Channels.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

      part.LinesPerChunk = part.Compression switch
      {
        0 or 1 or 2 => 1,
        3 => 16,
        _ => throw new NotSupportedException("OpenEXR compression " +
          (part.Compression < CompressionNames.Length ? CompressionNames[part.Compression] : part.Compression.ToString()) + " is not supported."),
      };
      part.Offsets = new long[(part.DataWindow.Height + part.LinesPerChunk - 1) / part.LinesPerChunk];
      for (int i = 0; i < part.Offsets.Length; i++)
        part.Offsets[i] = r.ReadInt64();

      EXRFile file = new EXRFile();
      file.Parts.Add(part);
      return file;
    }
  }
}
