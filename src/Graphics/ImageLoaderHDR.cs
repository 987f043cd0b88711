using Velletra.Base.Collections;
using Velletra.Base.Core;
using Velletra.Base.Math;
using Velletra.Base.ProcessSys;
using Velletra.Base.Serialization;
using System;
using System.IO;
using System.Text;

namespace Velletra.Base.Graphics
{
  public class ImageHDRInfo
  {
    public Int2 resolution;
    public byte[] rgbeBytes; //4 bytes per pixel.  Unfortunately, since format is encoded with an exponent, we cannot convert to float without losing precision.
  }

  // Will load uncompressed RGBE HDR files, like
  // 454: http://radsite.lbl.gov/radiance/refer/Notes/picture_format.html
  // 454: https://www.cg.tuwien.ac.at/research/publications/2002/EGGH-2002-PostHDR/
  // There does not exist a huge amount of information on the HDR file format.
  // The assumption here is that this was the "original" HDR format, Radiance.

  public static class ImageLoaderHDR
  {
    // RLE Parameters
    private enum HdrFormat
    {
      RGBE_RLE_32, //RGBE
      XYZE_RLE_32, //CIE (x,y,z)
    }
    /// <summary>
    /// Scanlines narrower than 8 or wider than 32767 pixels are always read old-style.
    /// </summary>
    private const int MINELEN = 8; // minimum scanline length for encoding
    private const int MAXELEN = 0x7FFF; // maximum scanline length for encoding
    private const int MINRUN = 4;	// minimum run length

    public static ImageHDRInfo LoadHDRFromFile(string filename)
    {
      DebugOutput.Warning(filename);

      try
      {
        using (FileStream FS = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          return LoadHDRFromStream(FS);
        }
      }
      catch (IOException)
      {
        // Returns null only on IOException. FormatException and NotImplementedException propagate.
        return null;
      }
    }

    public static ImageHDRInfo LoadHDRFromStream(Stream s, IProcessFeedback pf = null)
    {
      // --- Parse the whole stream ---
      BinaryReader rdr = new BinaryReader(s, Encoding.ASCII);

      // #?RADIANCE (does in fact read #?RGBE)
      string filetype = rdr.ReadBytesUntilAsAscii(10);
      if (filetype != "#?RADIANCE" && filetype != "#?RGBE")
        throw new FormatException("HDR: Wrong magic number (was '" + filetype + "', expected '#?RADIANCE' or '#?RGBE'.");

      // Read file attributes until we get a blank line
      HdrFormat format = HdrFormat.RGBE_RLE_32;
      string ioLine;
      // The header ends at the first empty line.
      while ((ioLine = rdr.ReadBytesUntilAsAscii(10)) != "")
      {
        if (ioLine == "FORMAT=32-bit_rle_rgbe")
          format = HdrFormat.RGBE_RLE_32;
        else if (ioLine == "FORMAT=32-bit_rle_xyze")
          format = HdrFormat.XYZE_RLE_32; //CIE
        else if (ioLine.StartsWith("EXPOSURE="))
        {
          // parse out its single float, for "multiply every float by this to increase exposure", on a per-file basis.
          // Exposure is the 'shutter speed' on the camera, which is the inverse of the F-stop.
          // Increasing exposure therefore goes from... F8 -> F4, kinda, for simplicity's sake.
          Collections.Parse.ParseSingle(ioLine.Substring("EXPOSURE=".Length));
        }
        // There might be other string/key/value attributes on this bit, but we don't cae
      }

      if (format == HdrFormat.XYZE_RLE_32)
        throw new NotImplementedException("XYZE HDR images not supported.");

      // For example, "-Y 512 +X 768" gives height ss[1] = 512 and width ss[3] = 768, so resolution
      // is (768, 512).
      ioLine = rdr.ReadBytesUntilAsAscii(10);
      String[] ss = ioLine.Split(' ');
      if (ss.Length != 4)
        throw new FormatException($"HDR: Unexpected resolution string '{ioLine}'.");

      if (ss[0][1] != 'Y')
        throw new NotImplementedException($"HDR: Rotated HDRs not yet supported (res string first is {ss[0]}, expecting '+Y or -Y'.");

      if (ss[2][1] != 'X')
        throw new NotImplementedException($"HDR: Rotated HDRs not yet supported (res string first is {ss[2]}, expecting '+X or -X'.");

      bool flippedY = ss[0][0] == '-';
      if (ss[2][0] == '-')
        throw new NotImplementedException($"HDR: -X formatting not implemented.");

      // A value that fails to parse becomes 0 and is rejected by the zero check below.
      Int2 resolution = new Int2(Collections.Parse.ParseInt(ss[3]) ?? 0, Collections.Parse.ParseInt(ss[1]) ?? 0);
      if (resolution.x * resolution.y == 0)
        throw new FormatException($"HDR: 0-resolution image. Failed to parse resolution string '{ioLine}'?");

      // Done reading the header.  

      // --- Now that we have the header data, we can load the actual image data fairly straightforwardly. ---
      ImageHDRInfo oImg = new ImageHDRInfo();
      oImg.resolution = resolution;
      oImg.rgbeBytes = new byte[resolution.x * resolution.y * 4];

      // Read forwards for bottom-up, backwards for top-down
      for (int y = 0; y < resolution.y; y++)
      {
        // With -Y, the first scanline read goes to the last row, so the buffer always ends up
        // bottom row first. For example, width 768, height 512 and y = 0 gives 511 * 4 * 768 =
        // 1569792.
        int scanlineByteStart = (flippedY ? resolution.y - 1 - y : y) * 4 * resolution.x;

        if (resolution.x < MINELEN || resolution.x > MAXELEN)
          ReadOldStyleColorBytes(oImg, scanlineByteStart, rdr, 0, rdr.ReadByte());
        else
        {
          //New RLE style scanline. 
          var red = rdr.ReadByte(); //Actual red, also specifies incoming type.
          // A new-style scanline starts with 2, 2, then the width's high byte with bit 7 clear,
          // then its low byte. Otherwise the bytes already read are an ordinary first pixel.
          if (red != 2)
            ReadOldStyleColorBytes(oImg, scanlineByteStart, rdr, 0, red);
          else
          {
            oImg.rgbeBytes[scanlineByteStart] = red;
            oImg.rgbeBytes[scanlineByteStart + 1] = rdr.ReadByte();
            oImg.rgbeBytes[scanlineByteStart + 2] = rdr.ReadByte();
            oImg.rgbeBytes[scanlineByteStart + 3] = rdr.ReadByte();
            if ((oImg.rgbeBytes[scanlineByteStart + 1] != 2) || ((oImg.rgbeBytes[scanlineByteStart + 2] & 128) != 0))
              ReadOldStyleColorBytes(oImg, scanlineByteStart, rdr, 1, rdr.ReadByte());
            else
            {
              // For example, width 768 = 0x0300 must appear as the bytes 3, 0.
              if (((oImg.rgbeBytes[scanlineByteStart + 2] << 8) | oImg.rgbeBytes[scanlineByteStart + 3]) !=
                  oImg.resolution.x)
                throw new FormatException("HDR: RLE Length Mismatch");
              ReadNewStyleColorBytes(oImg, scanlineByteStart, rdr);
            }
          }
        }
      }

      return oImg;
    }

    /// <summary>
    /// Each of the four components is stored separately for the whole scanline, and component k
    /// goes to byte k of every pixel. A count byte above 128 repeats the next byte (count &amp;
    /// 127) times. Otherwise count literal bytes follow. For example, 0x83 0x40 writes 0x40 into
    /// three pixels.
    /// </summary>
    private static void ReadNewStyleColorBytes(ImageHDRInfo im, int byteStart, BinaryReader r)
    {
      //New RLE style scanline.
      for (int k = 0; k < 4; k++)
      {
        for (int i = 0; i < im.resolution.x;)
        {
          int j = r.ReadByte();
          if (j > 128)
          {
            j = j & 127;
            byte v = r.ReadByte();
            // The overrun is checked before writing, so a run never spills into the next scanline.
            if (i + j > im.resolution.x) throw new FormatException("HDR: RLE Overrun");
            while (j-- > 0)
            {
              im.rgbeBytes[byteStart + i * 4 + k] = v;
              i++;
            }
          }
          else
          {
            if (i + j > im.resolution.x) throw new FormatException("HDR: RLE Overrun");
            while (j-- > 0)
            {
              im.rgbeBytes[byteStart + i * 4 + k] = r.ReadByte();
              i++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Pixels are 4 bytes each. A pixel 1,1,1,n repeats the previous pixel n &lt;&lt; shift times.
    /// Each consecutive marker adds 8 to the shift, so 1,1,1,2 followed by 1,1,1,1 gives 2 + 256
    /// repeats. A shift of 24 or more is rejected.
    /// </summary>
    private static void ReadOldStyleColorBytes(ImageHDRInfo im, int byteStart, BinaryReader r, int startAtX, byte nextByte)
    {
      //old read style scanline.

      int numPixelsLeft = im.resolution.x - startAtX;
      int nextShift = 0;
      bool first = true;
      int scaleRepeat = 0;
      int x = startAtX;
      while (numPixelsLeft > 0)
      {
        // The caller has already consumed the first pixel's leading byte, so it is passed in.
        im.rgbeBytes[byteStart + x * 4] = first ? nextByte : r.ReadByte();
        first = false;
        im.rgbeBytes[byteStart + x * 4 + 1] = r.ReadByte();
        im.rgbeBytes[byteStart + x * 4 + 2] = r.ReadByte();
        im.rgbeBytes[byteStart + x * 4 + 3] = r.ReadByte();
        if ((im.rgbeBytes[byteStart + x * 4] == 1)
            && (im.rgbeBytes[byteStart + x* 4 + 1] == 1)
            && (im.rgbeBytes[byteStart + x * 4 + 2] == 1))
        {
          // A run must copy an earlier pixel from this scanline, so it cannot start at x = 0.
          if (x == 0)
            throw new FormatException("HDR: RLE run without preceding pixel");
          if (nextShift >= 24)
            throw new FormatException("HDR: RLE Overrun");
          scaleRepeat = im.rgbeBytes[byteStart+ x * 4 + 3] << nextShift;
          if (scaleRepeat > numPixelsLeft)
            throw new FormatException("HDR: RLE Overrun");
          while (scaleRepeat > 0)
          {
            im.rgbeBytes[byteStart + x * 4] = im.rgbeBytes[byteStart + (x - 1) * 4];
            im.rgbeBytes[byteStart + x * 4 + 1] = im.rgbeBytes[byteStart + (x - 1) * 4 + 1];
            im.rgbeBytes[byteStart + x * 4 + 2] = im.rgbeBytes[byteStart + (x - 1) * 4 + 2];
            im.rgbeBytes[byteStart + x * 4 + 3] = im.rgbeBytes[byteStart + (x - 1) * 4 + 3];
            x++;
            numPixelsLeft--;
            scaleRepeat--;
          }
          nextShift += 8;
        }

        else //Another non-run pixel.
        {
          numPixelsLeft--;
          scaleRepeat = 0;
          // An ordinary pixel ends any run sequence, so the shift starts again at 0.
          nextShift = 0;
          x++;
        }
      }
    }

    // Note that for realtime rendering, you might actually want to keep HDR
    // textures as 16 bit floats instead of 32 bits;

    public static ImageEXRInfo ConvertHDRRGBEBytesToFloats(ImageHDRInfo i)
    {
      // Keeps four values per pixel and the loaded row order, bottom row first.
      ImageEXRInfo u = new ImageEXRInfo();
      u.resolution = i.resolution;
      u.rgbafloats = new float[u.resolution.x * u.resolution.y * 4];
      for (int j = 0; j < i.resolution.x * i.resolution.y; j++)
			{
        Color4F c = Colors.FromRGBE(i.rgbeBytes[j * 4 + 0], i.rgbeBytes[j * 4 + 1], i.rgbeBytes[j * 4 + 2], i.rgbeBytes[j * 4 + 3]);
				u.rgbafloats[j * 4 + 0] = c.r;
                u.rgbafloats[j * 4 + 1] = c.g;
                u.rgbafloats[j * 4 + 2] = c.b;
                u.rgbafloats[j * 4 + 3] = c.a;
			}
      return u;
    }


    public static ImageEXRHalfsInfo ConvertHDRRGBEBytesToHalfs(ImageHDRInfo i)
    {
      ImageEXRHalfsInfo u = new ImageEXRHalfsInfo();
      u.resolution = i.resolution;
      u.rgbahalfs = new UInt16[u.resolution.x * u.resolution.y * 4];
      for (int j = 0; j < i.resolution.x * i.resolution.y; j++)
      {
        Color4F c = Colors.FromRGBE(i.rgbeBytes[j * 4 + 0], i.rgbeBytes[j * 4 + 1], i.rgbeBytes[j * 4 + 2], i.rgbeBytes[j * 4 + 3]);
        // Half tops out at 65504, so larger components become infinity.
        u.rgbahalfs[j * 4 + 0] = BitConverter.HalfToUInt16Bits((Half)c.r); //c.r is 0-1, with enough bits to represent nonnormalized max value
        u.rgbahalfs[j * 4 + 1] = BitConverter.HalfToUInt16Bits((Half)c.g);
        u.rgbahalfs[j * 4 + 2] = BitConverter.HalfToUInt16Bits((Half)c.b);
        u.rgbahalfs[j * 4 + 3] = BitConverter.HalfToUInt16Bits((Half)c.a);
      }
      return u;
    }
  }
}
