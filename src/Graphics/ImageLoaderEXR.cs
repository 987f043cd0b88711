using Velletra.Base.Math;
using Velletra.Base.ProcessSys;
using System;
using System.IO;
using System.Text;
using SharpEXR;
using Velletra.Base.Core;

namespace Velletra.Base.Graphics
{
  public class ImageEXRInfo
  {
    public Int2 resolution;
    public float[] rgbafloats;
  }

  public class ImageEXRHalfsInfo
  {
    public Int2 resolution;
    public UInt16[] rgbahalfs;
  }

  public static class ImageLoaderEXR
  {
          
    /// <summary>
    /// Returns null only on IOException. Parse and format errors propagate.
    /// </summary>
    public static ImageEXRInfo LoadEXRFromFile(string filename)
    {
      try
      {
        using (FileStream FS = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
          return LoadEXRFromStream(FS);
        }
      }
      catch (IOException)
      {
        return null;
      }
    }

    public static ImageEXRInfo LoadEXRFromStream(Stream s, IProcessFeedback pf = null)
    {
      ImageEXRInfo oImg = null;
      using (pf?.Progress?.Push(new ProgressStep("Load EXR Data File", "Load EXR Data from Stream",
          new Span(0, 0.5f)))) {

        // leaveOpen is true, so the caller's stream stays open afterwards.
        SharpEXR.EXRReader r = new SharpEXR.EXRReader(new BinaryReader(s, System.Text.Encoding.UTF8, true));

        //These should all follow in sequence. Thus ReadPartsFromFile assumes a header has been read into EXRFile::Parts.
        EXRPart part = EXRFile.FromReader(r).Parts[0];

        part.OpenParallel(() => r);

        oImg = new ImageEXRInfo();
        oImg.resolution = new Int2(part.DataWindow.Width, part.DataWindow.Height);

        oImg.rgbafloats = part.GetFloats(ChannelConfiguration.RGB, false, GammaEncoding.Linear, true); // (must be a copy...)  It does not look like we have to invoke the nvidia channel order fix here.
      }

      using (pf?.Progress?.Push(new ProgressStep("Vertical flip EXR data", "Flip and Copy EXR data.",
          new Span(0.5f, 1))))
      {
        // An EXR file with increasing y stores its top row first.  Flip it so the bottom row
        // comes first, as ImageLoaderHDR gives it.

        int cSize = oImg.resolution.X * 4;

        // The check runs before the flip, so a short array cannot make the row copies run out of
        // range.
        if (oImg.resolution.Y * cSize != oImg.rgbafloats.Length)
          throw new FormatException(
            $"EXR Load did not produce enough bytes.  Expected {oImg.resolution.Y * cSize}, got {oImg.rgbafloats.Length}");

        float[] tmp = new float[cSize];
        // Swaps rows i and Y - 1 - i. With Y = 5 it swaps 0 with 4 and 1 with 3, and the middle
        // row 2 stays put.
        for (int i = 0; i < oImg.resolution.Y / 2; i++)
        {
          Array.Copy(oImg.rgbafloats, (i * cSize), tmp, 0, cSize);
          Array.Copy(oImg.rgbafloats, ((oImg.resolution.Y - 1 - i) * cSize), oImg.rgbafloats, (i * cSize), cSize);
          Array.Copy(tmp, 0, oImg.rgbafloats, ((oImg.resolution.Y - 1 - i) * cSize), cSize);
        }
      }
      return oImg;
    }
  }
}
