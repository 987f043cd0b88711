// A small stand-in for the outside library SharpEXR, which no package registry here serves.
using System.IO;
using System.Text;

namespace SharpEXR
{
  /// <summary>
  /// Wraps the BinaryReader an OpenEXR file is read with (OpenEXR stores its values little-endian).
  /// </summary>
  public class EXRReader
  {
    internal readonly BinaryReader Reader;

    public EXRReader(BinaryReader reader)
    {
      Reader = reader;
    }

    /// <summary>
    /// Reads a null-terminated string.
    /// </summary>
    internal static string ReadString(BinaryReader r)
    {
      StringBuilder sb = new StringBuilder();
      for (byte b; (b = r.ReadByte()) != 0;)
        sb.Append((char)b);
      return sb.ToString();
    }
  }
}
