/*
 * Writes eighteen math values through RawBinaryWriter into one MemoryStream and reads them back
 * with RawBinaryReader in the same order. Reads must follow the write order, because the stream
 * holds only raw bytes with no type tags. The first fifteen are compared by equality, OrientedBox
 * and Sphere field by field, and RegionBox through Matches.
 */
using System.IO;
using Velletra.Base.Math;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class BinaryRoundTripTests
    {
        [Fact]
        public void MathTypesComeBackEqual()
        {
            var m = Matrix34.RotationX(.3f) * Matrix34.Translation(1, 2, 3);
            var aabb = new AxisAlignedBoundingBox(new Float3(-1, -2, -3), new Float3(4, 5, 6));
            var values = new IBinaryStreamSerializable[]
            {
                new Float2(1.5f, -2), new Float3(1, 2, 3), new Float4(4, 5, 6, 7), new Int2(-1, 2), new Int3(3, -4, 5), m, aabb,
                new Span(-1, 2.5f), new SpanInt(-3, 9), new Color4F(.1f, .2f, .3f, .4f), new Color4(1, 2, 3, 4), new Byte4(5, 6, 7, 8),
                new Short4(-1, 2, -3, 4), new DiscreteRegionBox(-1, -2, 3, 4), new DiscreteRegionVolume(-1, -2, -3, 4, 5, 6),
                new OrientedBox(aabb, m), new Sphere(new Float3(7, 8, 9), 2.5f), new RegionBox(-1, -2, 3, 4),
            };

            using var ms = new MemoryStream();
            var w = new RawBinaryWriter(ms);
            foreach (var v in values)
                v.Write(w);
            // Flushes before rewinding so that buffered bytes reach the stream.
            w.Flush();
            ms.Position = 0;
            var r = new RawBinaryReader(ms);

            Assert.Equal(values[..15], new IBinaryStreamSerializable[]
            {
                r.Read<Float2>(), r.Read<Float3>(), r.Read<Float4>(), r.Read<Int2>(), r.Read<Int3>(), r.Read<Matrix34>(), r.Read<AxisAlignedBoundingBox>(),
                r.Read<Span>(), r.Read<SpanInt>(), r.Read<Color4F>(), r.Read<Color4>(), r.Read<Byte4>(),
                r.Read<Short4>(), r.Read<DiscreteRegionBox>(), r.Read<DiscreteRegionVolume>(),
            });
            var obb = r.Read<OrientedBox>();
            Assert.Equal((aabb, m), (obb.aabb, obb.matrix));
            var sphere = r.Read<Sphere>();
            Assert.Equal((new Float3(7, 8, 9), 2.5f), (sphere.Center, sphere.Radius));
            Assert.True(((RegionBox)values[17]).Matches(r.Read<RegionBox>()));
            // The reads end exactly at the stream's length, so they used no more and no fewer
            // bytes than were written.
            Assert.Equal(ms.Length, ms.Position);
        }
    }
}
