/*
 * Reads bytes up to a terminator byte, which is consumed but not returned; ReadByte throws
 * EndOfStreamException if the terminator never appears.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Velletra.Base.Collections;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    public static class ReaderExtensions
	{
		public static byte[] ReadBytesUntil(this BinaryReader reader, byte until)
		{
			List<byte> strBytes = new List<byte>();
			byte b = 0;
			while ((b = reader.ReadByte()) != until)
				strBytes.Add(b);

			return strBytes.ToArray();
		}

		public static string ReadBytesUntilAsAscii(this BinaryReader reader, byte until)
		{
			return Encoding.ASCII.GetString(ReadBytesUntil(reader, until));
		}
    }
}
