/*
 * Round-trips an Item through each binary route: raw bytes, Base64 with and without a version
 * header, and files with and without one. It also covers clone and duplicate, lists of objects and
 * of value types, nullable slots and BinaryStreamableList. Finally it checks the byte hash and the
 * shallow ADuplicatable copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Xunit;

namespace Velletra.Base.Tests.Serialization
{
    /// <summary>The test object: an int, a string and a float.</summary>
    public class Item : ABinaryStreamBasedDuplicatable<Item>
    {
        public int I; public string S = ""; public float F;
        public Item() { }
        public Item(int i, string s, float f) { I = i; S = s; F = f; }
        /// <summary>
        /// Read must take the fields in the same order Write put them, since the stream holds only
        /// the values.
        /// </summary>
        public override void Write(IBinaryWriter w) { w.Write(I); w.Write(S); w.Write(F); }
        public override void Read(IBinaryReader r) { I = r.ReadInt32(); S = r.ReadString(); F = r.ReadSingle(); }
        /// <summary>
        /// Compares all three fields as one tuple, so a failure shows both objects whole.
        /// </summary>
        public static void Same(Item a, Item b) { Assert.Equal((a.I, a.S, a.F), (b.I, b.S, b.F)); }
    }

    /// <summary>
    /// Has no serialization code; its Duplicate copies fields, so the array reference ends up
    /// shared.
    /// </summary>
    class Shallow : ADuplicatable<Shallow> { public int N; public int[] Arr; }

    public class BinaryStreamHelpersTests
    {
        static readonly Item A = new Item(7, "seven", 7.5f);

        [Fact]
        public void ObjectSurvivesEveryRoute()
        {
            Item.Same(A, new RawBinaryReader(new MemoryStream(A.ToBytes())).Read<Item>());
            Item.Same(A, BinaryStreamHelpers.ReadFromBase64String<Item>(A.WriteToBase64String()));
            Item.Same(A, BinaryStreamHelpers.ReadFromBase64StringVersioned<Item>(A.WriteToBase64StringVersioned(new Version(3, 1))));
            Item.Same(A, A.CloneViaBinaryStream());
            Item.Same(A, A.Duplicate());
            Assert.NotSame(A, A.Duplicate());

            string fn = Path.GetTempFileName();
            try
            {
                BinaryStreamHelpers.WriteToFile(fn, A, new Version(1, 2));
                Item.Same(A, BinaryStreamHelpers.ReadFromFile<Item>(fn));
                // ReadFromFile reads back both the versioned file written above and this
                // unversioned one.
                BinaryStreamHelpers.WriteToFile(fn, A); // no version header
                Item.Same(A, BinaryStreamHelpers.ReadFromFile<Item>(fn));
            }
            finally { File.Delete(fn); }
            // After the delete, a missing file gives null rather than an exception, and so does
            // text that is not valid Base64.
            Assert.Null(BinaryStreamHelpers.ReadFromFile<Item>(fn)); // missing file
            Assert.Null(BinaryStreamHelpers.ReadFromBase64String<Item>("not base64!"));
        }

        [Fact]
        public void ListsNullsAndStreamableListRoundTrip()
        {
            var ms = new MemoryStream();
            var w = new RawBinaryWriter(ms);
            // The reads below follow the exact order of these writes, because all the values sit
            // back to back in one stream.
            BinaryStreamHelpers.WriteList(new List<Item> { A, new Item(2, "b", 2f) }, w);
            BinaryStreamHelpers.WriteList(new List<Int3> { new Int3(1, 2, 3) }, w);
            BinaryStreamHelpers.WriteList(new List<Item>(), w);
            w.WriteAllowNull(A);
            w.WriteAllowNull<Item>(null);
            new BinaryStreamableList<Item>(new[] { A, A }).Write(w);
            ms.Position = 0;

            var r = new RawBinaryReader(ms);
            var items = BinaryStreamHelpers.ReadList<Item>(r);
            Assert.Equal(2, items.Count);
            Item.Same(A, items[0]);
            Assert.Equal("b", items[1].S);
            Assert.Equal(new Int3(1, 2, 3), BinaryStreamHelpers.ReadListValueType<Int3>(r)[0]);
            Assert.Null(BinaryStreamHelpers.ReadList<Item>(r)); // an empty list reads back as null
            Item.Same(A, r.ReadAllowNull<Item>());
            Assert.Null(r.ReadAllowNull<Item>());
            var list = new BinaryStreamableList<Item> { new Item() }; // Read replaces old contents
            list.Read(r);
            Assert.Equal(2, list.Count);
            Item.Same(A, list[1]);
            // Position equal to Length shows each read consumed exactly what its write produced.
            Assert.Equal(ms.Length, ms.Position);

            // Clone gives a new list holding new items with equal values.
            var clone = (BinaryStreamableList<Item>)list.Clone();
            Assert.NotSame(list, clone);
            Assert.NotSame(list[0], clone[0]);
            Item.Same(list[0], clone[0]);
        }

        [Fact]
        public void HashAndShallowDuplicate()
        {
            Assert.Equal(29, new byte[] { 1, 2 }.ComputeBytesHash());
            Assert.Equal(0, new byte[0].ComputeBytesHash());
            // The hash depends on byte order. The expected values are fixed, so any change to the
            // hash computation fails here.
            Assert.NotEqual(new byte[] { 2, 1 }.ComputeBytesHash(), new byte[] { 1, 2 }.ComputeBytesHash());

            var s = new Shallow { N = 4, Arr = new[] { 1 } };
            var d = s.Duplicate();
            Assert.NotSame(s, d);
            Assert.Equal(4, d.N);
            Assert.Same(s.Arr, d.Arr);
        }
    }
}
