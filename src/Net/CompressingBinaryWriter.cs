/*
 * Wraps another IBinaryWriter and shrinks integers and short strings before they reach it. The
 * integer overloads write variable-length groups of 7 bits. A string of up to 64 characters that
 * has already been sent is replaced by a one-byte index into an LRU string cache. Every other
 * overload, and Seek, Flush and BaseStream, go straight to the wrapped writer unchanged. The cache
 * is the only state besides the wrapped writer, and each string marker depends on the strings
 * written before it, so a reader must see the same strings in the same order to decode the
 * indexes.
 */
using Velletra.Base.Collections;
using System;
using System.IO;

namespace Velletra.Base.Net
{
    public class CompressingBinaryWriter : IBinaryWriter, IBinaryWriterWrapper
    {
        /// <summary>
        /// Receives every byte this class produces. Dispose sets it to null, after which any call
        /// dereferences null.
        /// </summary>
        IBinaryWriter internalWriter;
        /// <summary>
        /// Holds recently written short strings. The second constructor can share it with another
        /// writer.
        /// </summary>
        LRUCache<string> lruStrings;

        public CompressingBinaryWriter(IBinaryWriter internalWriter)
        {
            this.internalWriter = internalWriter;
            // A capacity of 255 leaves room for index + 1 to fit in one byte, provided cache
            // indexes stay below it. Byte 0 stays free as the inline-string marker.
            this.lruStrings = new LRUCache<string>(255);
        }

        /// <summary>
        /// Passing one cache to several writers gives them one shared history, so an index written
        /// by one writer can refer to a string stored by another. A null cache falls back to a
        /// private one, as in the first constructor.
        /// </summary>
        public CompressingBinaryWriter(IBinaryWriter internalWriter, LRUCache<string> sharedCache)
        {
            this.internalWriter = internalWriter;
            if (sharedCache != null)
                this.lruStrings = sharedCache;
            else
                this.lruStrings = new LRUCache<string>(255);
        }

        /// <summary>
        /// Disposes the wrapped writer as well, so this wrapper owns it. Dispose can run only once,
        /// because it clears internalWriter.
        /// </summary>
        public void Dispose()
        {
            internalWriter.Dispose();
            internalWriter = null;
        }

        public System.IO.Stream BaseStream
        {
            get { return internalWriter.BaseStream; }
        }

        public void Flush()
        {
            internalWriter.Flush();
        }

        public long Seek(int offset, SeekOrigin origin)
        {
            return internalWriter.Seek(offset, origin);
        }

        public void Write(char[] chars)
        {
            internalWriter.Write(chars);
        }

        /// <summary>
        /// Variable write versions!
        /// </summary>
        public void Write(ulong v)
        {
            // Unsigned varint: seven bits per byte, lowest group first, with bit 7 set on every
            // byte except the last. For 300, the first byte is (300 & 127) | 128 = 172, then 300
            // >> 7 = 2 is written as is, giving 172, 2. Values 0 to 127 take one byte, and
            // ulong.MaxValue takes ten.
            if (v <= 127)
            {
                internalWriter.Write((byte)(v & 127));
            }
            else
            {
                internalWriter.Write((byte)((v & 127) | 128));
                v >>= 7;
                while (true)
                {
                    if (v <= 127)
                    {
                        internalWriter.Write((byte)(v & 127));
                        return;
                    }
                    else
                    {
                        internalWriter.Write((byte)((v & 127) | 128));
                        v >>= 7;
                    }
                }
            }
        }

        /// <summary>
        /// Signed values use sign and magnitude rather than two's complement. The first byte holds
        /// the sign in bit 0, the low six magnitude bits in bits 1 to 6, and a continuation flag in
        /// bit 7; later bytes follow the unsigned 7-bit scheme. For -100, 100 &amp; 63 = 36, so the
        /// first byte is 1 | 72 | 128 = 201, and 100 &gt;&gt; 6 = 1 follows, giving 201, 1.
        /// </summary>
        public void Write(long value)
        {
            bool sign = value < 0;
            // System.Math.Abs throws OverflowException for long.MinValue, so that one value cannot be
            // written.
            ulong valueUL = (ulong)System.Math.Abs(value);
            if (valueUL <= 63)
            {
                internalWriter.Write((byte)((sign ? 1 : 0) | ((byte)(valueUL & 63) << 1)));
            }
            else
            {
                internalWriter.Write((byte)((sign ? 1 : 0) | ((byte)(valueUL & 63) << 1) | 128));
                // The first byte took six bits, so the remaining groups start at bit 6 of the
                // magnitude.
                valueUL >>= 6;
                while (true)
                {
                    if (valueUL <= 127)
                    {
                        internalWriter.Write((byte)(valueUL & 127));
                        return;
                    }
                    else
                    {
                        internalWriter.Write((byte)((valueUL & 127) | 128));
                        valueUL >>= 7;
                    }
                }
            }
        }

        /// <summary>
        /// Same unsigned format as the ulong overload; uint.MaxValue needs five bytes.
        /// </summary>
        public void Write(uint v)
        {
            if (v <= 127)
            {
                internalWriter.Write((byte)(v & 127));
            }
            else
            {
                internalWriter.Write((byte)((v & 127) | 128));
                v >>= 7;
                while (true)
                {
                    if (v <= 127)
                    {
                        internalWriter.Write((byte)(v & 127));
                        return;
                    }
                    else
                    {
                        internalWriter.Write((byte)((v & 127) | 128));
                        v >>= 7;
                    }
                }
            }
        }
        /// <summary>
        /// Same sign-and-magnitude format as the long overload; System.Math.Abs throws for int.MinValue.
        /// </summary>
        public void Write(int value)
        {
            bool sign = value < 0;
            ulong valueUL = (ulong)System.Math.Abs(value);
            // An int magnitude needs at most 31 bits, so the encoding is one to five bytes.
            if (valueUL <= 63)
            {
                internalWriter.Write((byte)((sign ? 1 : 0) | ((byte)(valueUL & 63) << 1)));
            }
            else
            {
                internalWriter.Write((byte)((sign ? 1 : 0) | ((byte)(valueUL & 63) << 1) | 128));
                valueUL >>= 6;
                while (true)
                {
                    if (valueUL <= 127)
                    {
                        internalWriter.Write((byte)(valueUL & 127));
                        return;
                    }
                    else
                    {
                        internalWriter.Write((byte)((valueUL & 127) | 128));
                        valueUL >>= 7;
                    }
                }
            }
        }

        /// <summary>
        /// Same unsigned format; a ushort never needs more than three bytes.
        /// </summary>
        public void Write(ushort v)
        {
            if (v <= 127)
            {
                internalWriter.Write((byte)(v & 127));
            }
            else
            {
                internalWriter.Write((byte)((v & 127) | 128));
                v >>= 7;
                while (true)
                {
                    if (v <= 127)
                    {
                        internalWriter.Write((byte)(v & 127));
                        return;
                    }
                    else
                    {
                        internalWriter.Write((byte)((v & 127) | 128));
                        v >>= 7;
                    }
                }
            }
        }

        /// <summary>
        /// Same sign-and-magnitude format as the long overload; System.Math.Abs throws for short.MinValue.
        /// </summary>
        public void Write(short value)
        {
            bool sign = value < 0;
            ulong valueUL = (ulong)System.Math.Abs(value);
            // Magnitudes up to 63 take one byte and up to 8191 take two; a short never needs more
            // than three.
            if (valueUL <= 63)
            {
                internalWriter.Write((byte)((sign ? 1 : 0) | ((byte)(valueUL & 63) << 1)));
            }
            else
            {
                internalWriter.Write((byte)((sign ? 1 : 0) | ((byte)(valueUL & 63) << 1) | 128));
                valueUL >>= 6;
                while (true)
                {
                    if (valueUL <= 127)
                    {
                        internalWriter.Write((byte)(valueUL & 127));
                        return;
                    }
                    else
                    {
                        internalWriter.Write((byte)((valueUL & 127) | 128));
                        valueUL >>= 7;
                    }
                }
            }
        }

        /// <summary>
        /// The wire form starts with one marker byte. A 0 means the string follows in the wrapped
        /// writer's own string format; n &gt; 0 means the string at cache index n - 1.
        /// </summary>
        public void Write(string value)
        {
            value = value == null ? "" : value; //never write a null string

            // Strings longer than 64 characters bypass the cache entirely, neither looked up nor
            // stored, so long text does not displace the short repeated strings.
            if (value.Length > 64 )
            {
                internalWriter.Write((byte)0);
                internalWriter.Write(value);
                return;
            }

            int? index = this.lruStrings.Find(value);

            if (index != null)
            {
                // A cached string costs this single byte. MoveToLast is called after the byte is
                // written, so the byte refers to the position the string had before the move, and
                // a reader has to apply the same move to stay in step.
                internalWriter.Write((byte)(index + 1));
                lruStrings.MoveToLast((int)index);
            } 
            else
            {
                internalWriter.Write((byte)0);
                internalWriter.Write(value);
                // Stored only after the full text is written, so the next identical write can use
                // an index.
                lruStrings.Store(value);
            }
        }

        /// <summary>
        /// This and the following overloads pass values through in the wrapped writer's own format,
        /// without packing.
        /// </summary>
        public void Write(decimal value)
        {
            internalWriter.Write(value);
        }

        public void Write(double value)
        {
            internalWriter.Write(value);
        }

        public void Write(float value)
        {
            internalWriter.Write(value);
        }

        public void Write(char ch)
        {
            internalWriter.Write(ch);
        }

        public void Write(byte[] buffer)
        {
            internalWriter.Write(buffer);
        }

        public void Write(sbyte value)
        {
            internalWriter.Write(value);
        }

        public void Write(byte value)
        {
            internalWriter.Write(value);
        }

        public void Write(bool value)
        {
            internalWriter.Write(value);
        }

        public void Write(char[] chars, int index, int count)
        {
            internalWriter.Write(chars, index, count);
        }

        public void Write(byte[] buffer, int index, int count)
        {
            internalWriter.Write(buffer, index, count);
        }

        /// <summary>
        /// Writing through the wrapped writer skips both the integer packing and the string cache.
        /// This is how fixed-width fields can sit beside packed ones in one stream.
        /// </summary>
        public IBinaryWriter Internal
        {
            get { return internalWriter; }
        }
    }
}
