/*
 * Helpers for the binary stream format: a self-serializing list, count-prefixed list and
 * dictionary readers and writers, file and Base64 entry points, null-flag wrappers, and clones
 * made by writing to a MemoryStream and reading back. Each collection is written as an Int32 count
 * followed by its items, and the readers expect that same layout, so writer and reader calls must
 * be paired. The generic overloads call IBinaryStreamSerializable.Write and Read on each item,
 * while the delegate overloads let callers serialize types that do not implement it. The file and
 * Base64 readers catch any failure, log it and return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using Velletra.Base.Core;
using Velletra.Base.Net;

namespace Velletra.Base.Serialization
{
    /// <summary>
    /// Serializes as an Int32 count followed by each item in list order.
    /// </summary>
    public class BinaryStreamableList<T> : List<T>, IBinaryStreamSerializable, ICloneable
        where T : IBinaryStreamSerializable, new()
    {
        public BinaryStreamableList()
        {
        }

        public BinaryStreamableList(IEnumerable<T> initial)
        {
            AddRange(initial);
        }

        public void Write(IBinaryWriter writer)
        {
            writer.Write(Count);
            foreach (T t in this)
                t.Write(writer);
        }

        public void Read(IBinaryReader reader)
        {
            // Clearing first makes Read replace the contents instead of appending; a count of zero
            // or less leaves the list empty.
            this.Clear();

            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                T item = new T();
                item.Read(reader);
                Add(item);
            }
        }

        public object Clone()
        {
            BinaryStreamableList<T> clone = new BinaryStreamableList<T>();
            foreach (T t in this)
            {
                // Items that implement ICloneable are cloned; other reference-type items are added
                // as they are and so are shared with the source list.
                if (t is ICloneable)
                    clone.Add((T) ((t as ICloneable)?.Clone()));
                else
                    clone.Add(t);
            }

            return clone;
        }
    }

    public static class BinaryStreamHelpers
    {
        public delegate T ReadListItemDelegate<T>(IBinaryReader reader);

        public delegate void ReadListValueTypeItemDelegate<T>(ref T t, IBinaryReader reader);

        public delegate void WriteListItemDelegate<T>(T ob, IBinaryWriter writer);

        public static List<T> ReadList<T>(IBinaryReader reader)
            where T : IBinaryStreamSerializable, new()
        {
            ReadList(out List<T> ret, reader);
            return ret;
        }

        public static void ReadList<T>(out List<T> outList, IBinaryReader reader)
            where T : IBinaryStreamSerializable, new()
        {
            int count = reader.ReadInt32();

            // A count of zero or less yields null, not an empty list, so an empty list written by
            // WriteList reads back as null and callers must handle null.
            if (count <= 0)
            {
                outList = null;
                return;
            }

            outList = new List<T>();
            for (int i = 0; i < count; ++i)
            {
                T item = new T();
                item.Read(reader);
                outList.Add(item);
            }
        }

        public static List<T> ReadListValueType<T>(IBinaryReader reader)
            where T : struct, IBinaryStreamSerializable
        {
            ReadListValueType(out List<T> ret, reader);
            return ret;
        }

        public static void ReadListValueType<T>(out List<T> outList, IBinaryReader reader)
            where T : struct, IBinaryStreamSerializable
        {
            int count = reader.ReadInt32();
            if (count <= 0)
            {
                outList = null;
                return;
            }

            outList = new List<T>();
            for (int i = 0; i < count; ++i)
            {
                // Calling Read on the local struct mutates that local, which is then copied into
                // the list.
                T item = default(T);
                item.Read(reader);
                outList.Add(item);
            }
        }

        public static void WriteList<T>(List<T> list, IBinaryWriter writer)
            where T : IBinaryStreamSerializable
        {
            // Null is written as count 0, which is the same bytes as an empty list.
            if (list == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(list.Count);
            foreach (T t in list)
                t.Write(writer);
        }

        /// <summary>
        /// Same count-prefixed layout as the generic overload, but each item comes from deleg,
        /// which must consume exactly the bytes its matching writer produced.
        /// </summary>
        public static void ReadList<T>(out List<T> outList, IBinaryReader reader, ReadListItemDelegate<T> deleg)
        {
            int count = reader.ReadInt32();
            if (count <= 0)
            {
                outList = null;
                return;
            }

            outList = new List<T>();

            for (int i = 0; i < count; ++i)
                outList.Add(deleg(reader));
        }

        public static void ReadListValueType<T>(out List<T> outList, IBinaryReader reader,
            ReadListValueTypeItemDelegate<T> deleg)
        {
            int count = reader.ReadInt32();
            if (count <= 0)
            {
                outList = null;
                return;
            }

            outList = new List<T>();
            for (int i = 0; i < count; ++i)
            {
                T item = default(T);
                // The delegate fills the item through ref, so struct fields are set in place
                // before the item is added.
                deleg(ref item, reader);
                outList.Add(item);
            }
        }

        public static void WriteList<T>(List<T> list, IBinaryWriter writer, WriteListItemDelegate<T> deleg)
        {
            if (list == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(list.Count);
            foreach (T t in list)
                deleg(t, writer);
        }

        public static void ReadDictionary<K, V>(out Dictionary<K, V> outDict, IBinaryReader reader,
            ReadListItemDelegate<K> keyRead, ReadListItemDelegate<V> valueRead)
        {
            int count = reader.ReadInt32();

            if (count <= 0)
            {
                outDict = null;
                return;
            }

            outDict = new Dictionary<K, V>();
            for (int i = 0; i < count; ++i)
            {
                // The key is read before the value, matching WriteDictionary. Dictionary.Add
                // throws ArgumentException on a duplicate key, and that exception is not caught
                // here.
                outDict.Add(keyRead(reader), valueRead(reader));
            }
        }

        public static void WriteDictionary<K, V>(IDictionary<K, V> dict, IBinaryWriter writer,
            WriteListItemDelegate<K> keyWrite, WriteListItemDelegate<V> valueWrite)
        {
            if (dict == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(dict.Count);
            // Pairs are written in the dictionary's enumeration order, key then value;
            // ReadDictionary rebuilds them by key.
            foreach (var pair in dict)
            {
                keyWrite(pair.Key, writer);
                valueWrite(pair.Value, writer);
            }
        }

        public static T ReadFromFile<T>(string filename)
            where T : class, IBinaryStreamSerializable, new()
        {
            try
            {
                using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Reads through VersionedBinaryReader. Any exception, whether from opening the
                    // file or from T.Read, is logged and turned into a null result.
                    VersionedBinaryReader reader = new VersionedBinaryReader(fs);
                    T ret = new T();
                    ret.Read(reader);
                    return ret;
                }
            }
            catch (Exception)
            {
                DebugOutput.Error("Failed to read binary data of type '" + typeof(T) + "' from file '" + filename +
                                  "'.");
                return null;
            }
        }

        public static void WriteToFile<T>(string filename, T data, Version version = null)
            where T : class, IBinaryStreamSerializable
        {
            try
            {
                // FileMode.Create truncates an existing file. Without a version the data is
                // written raw, otherwise through VersionedBinaryWriter. Failures are logged but
                // not rethrown, so the caller gets no signal.
                using (FileStream fs = File.Open(filename, FileMode.Create))
                {
                    IBinaryWriter writer;
                    if (version == null)
                        writer = new RawBinaryWriter(fs);
                    else
                        writer = new VersionedBinaryWriter(fs, version);

                    data.Write(writer);
                }
            }
            catch (Exception)
            {
                DebugOutput.Error("Failed to write binary data of type '" + typeof(T) + "' to file '" + filename +
                                  "'.");
            }
        }

        #region Extension Methods

        public static T Read<T>(this IBinaryReader reader)
            where T : IBinaryStreamSerializable, new()
        {
            T ret = new T();
            ret.Read(reader);
            return ret;
        }

        public static T ReadAllowNull<T>(this IBinaryReader reader)
            where T : class, IBinaryStreamSerializable, new()
        {
            // Expects the Boolean presence flag written by WriteAllowNull; false means null and no
            // object bytes follow.
            if (!reader.ReadBoolean())
                return null;
            T ret = new T();
            ret.Read(reader);
            return ret;
        }

        public static T? ReadAllowNullable<T>(this IBinaryReader reader)
            where T : struct, IBinaryStreamSerializable
        {
            if (!reader.ReadBoolean())
                return null;
            T ret = new T();
            ret.Read(reader);
            return ret;
        }

        public static void Write<T>(this IBinaryWriter writer, T t)
            where T : IBinaryStreamSerializable
        {
            t.Write(writer);
        }

        public static void WriteAllowNull<T>(this IBinaryWriter writer, T t)
            where T : class, IBinaryStreamSerializable
        {
            if (t == null)
            {
                writer.Write(false);
                return;
            }

            writer.Write(true);
            t.Write(writer);
        }

        public static void WriteAllowNull<T>(this IBinaryWriter writer, T? t)
            where T : struct, IBinaryStreamSerializable
        {
            // For a Nullable without a value only the false flag is written.
            if (t == null)
            {
                writer.Write(false);
                return;
            }

            writer.Write(true);
            t.Value.Write(writer);
        }

        /// <summary>
        /// The copy is constructed as T itself, whereas CloneViaBinaryStreamAndReflection builds
        /// the instance's runtime type.
        /// </summary>
        public static T CloneViaBinaryStream<T>(this T t)
            where T : class, IBinaryStreamSerializable, new()
        {
            if (t == null)
                return null;

            T t2 = new T();

            MemoryStream ms = new MemoryStream();
            t.Write(new RawBinaryWriter(ms));

            //Reset memory stream
            ms.Seek(0, SeekOrigin.Begin);

            //Read into new object via the binary reader
            t2.Read(new RawBinaryReader(ms));

            return t2;
        }

        public static T CloneViaBinaryStreamAndReflection<T>(this T t)
            where T : IBinaryStreamSerializable
        {
            // For value types this comparison is never true, so it only short-circuits null
            // references.
            if (t == null)
                return default(T);

            var ms = new MemoryStream();
            t.Write(new RawBinaryWriter(ms));

            //Reset memory stream
            ms.Seek(0, SeekOrigin.Begin);

            //Get a new object via reflection
            var constructor = t.GetType().GetConstructor(new Type[] { });
            // GetConstructor with an empty type array finds only a public parameterless
            // constructor of the runtime type; a type without one throws ArgumentException here
            // after it has already been serialized.
            if (constructor == null)
                throw new ArgumentException(
                    "CloneViaBinaryStreamAndReflection requires a type with a default constructor.");

            T t2 = (T) constructor.Invoke(new object[] { });

            //Read into new object via the binary reader
            t2.Read(new RawBinaryReader(ms));

            return t2;
        }

        public static byte[] ToBytes(this IBinaryStreamSerializable bss)
        {
            MemoryStream ms = new MemoryStream();
            RawBinaryWriter rbw = new RawBinaryWriter(ms, Encoding.UTF8);

            bss.Write(rbw);

            // Flushes so that anything the writer holds reaches the stream before ToArray copies
            // it.
            rbw.Flush();
            return ms.ToArray();
        }

        public static T ReadFromBase64String<T>(string str)
            where T : class, IBinaryStreamSerializable, new()
        {
            T ret = new T();

            try
            {
                // Invalid Base64 throws FormatException, which is caught together with any failure
                // in Read, logged, and turned into null.
                RawBinaryReader rbr = new RawBinaryReader(new MemoryStream(Convert.FromBase64String(str)));
                ret.Read(rbr);
            }
            catch (Exception)
            {
                DebugOutput.Log("Failed to load Base64 encoded data of type " + typeof(T).Name +
                                ". Data will remain default.");
                return null;
            }

            return ret;
        }

        public static T ReadFromBase64StringVersioned<T>(string str)
            where T : class, IBinaryStreamSerializable, new()
        {
            T ret = new T();

            try
            {
                // Same flow as ReadFromBase64String, but the bytes are read through
                // VersionedBinaryReader.
                VersionedBinaryReader rbr = new VersionedBinaryReader(new MemoryStream(Convert.FromBase64String(str)));
                ret.Read(rbr);
            }
            catch (Exception)
            {
                DebugOutput.Log("Failed to load Base64 encoded data of type " + typeof(T).Name +
                                ". Data will remain default.");
                return null;
            }

            return ret;
        }

        public static string WriteToBase64String(this IBinaryStreamSerializable ob)
        {
            MemoryStream ms = new MemoryStream();
            RawBinaryWriter rbw = new RawBinaryWriter(ms);

            // A null object writes nothing, so the result is an empty string.
            if (ob != null)
                ob.Write(rbw);

            return Convert.ToBase64String(ms.ToArray());
        }

        public static string WriteToBase64StringVersioned(this IBinaryStreamSerializable ob,
            Version v = null)
        {
            MemoryStream ms = new MemoryStream();
            // The version defaults to 1.0 when none is given.
            var rbw = new VersionedBinaryWriter(ms, v ?? new Version(1, 0));

            if (ob != null)
                ob.Write(rbw);

            return Convert.ToBase64String(ms.ToArray());
        }


        public static int ComputeBytesHash(this byte[] bytes)
        {
            int hash = 0;

            foreach (byte b in bytes)
            {
                // Multiply by 31, then XOR with the byte, wrapping on overflow in the default
                // unchecked context. Example for {1, 2}: 0*31^1 = 1, then 1*31^2 = 29. An empty
                // array gives 0.
                hash = (hash * 31) ^ b;
            }

            return hash;
        }

        #endregion Extension Methods
    }
}
