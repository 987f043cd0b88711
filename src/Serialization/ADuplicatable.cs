/*
 * Two base classes give a type a typed Duplicate plus ICloneable.Clone. The first makes a shallow
 * copy with MemberwiseClone. The second makes a deep copy by writing the object to a memory stream
 * and reading it back into a fresh T.
 */
using System;
using System.IO;
using Velletra.Base.Net;
using System.Text;

namespace Velletra.Base.Serialization
{
    public abstract class ADuplicatable<T> : IDuplicatable<T>, ICloneable
        where T : class
    {
        public T Duplicate()
        {
            // The as cast yields null when the runtime type is not T.
            return MemberwiseClone() as T;
        }

        public object Clone()
        {
            return Duplicate();
        }
    }

    public abstract class ABinaryStreamBasedDuplicatable<T> : IDuplicatable<T>, ICloneable, IBinaryStreamSerializable
        where T : class, IBinaryStreamSerializable, new()
    {
        public abstract void Write(IBinaryWriter writer);

        public abstract void Read(IBinaryReader reader);

        public T Duplicate()
        {
            MemoryStream ms = new MemoryStream();
            // Writer and reader both use UTF-8, so strings read back the same way they were
            // written.
            Write(new RawBinaryWriter(ms, Encoding.UTF8));

            //Reset memory stream
            ms.Seek(0, SeekOrigin.Begin);

            //Read into new object via the binary reader
            T t = new T();
            t.Read(new RawBinaryReader(ms, Encoding.UTF8));
            return t;
        }

        public object Clone()
        {
            return Duplicate();
        }
    }
}
