/*
 * Checks the inclusive integer boxes and volumes DiscreteRegionBox and DiscreteRegionVolume:
 * building from center and radius, counting and listing interior points, growing an empty or
 * inverted region by expand and union, and IncludesRegion.
 */
using System.Linq;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class DiscreteRegionTests
    {
        [Fact]
        public void BoxFromCenterAndVolumeCount()
        {
            var box = DiscreteRegionBox.FromCenterAndRadius(new Int2(5, 5), new Int2(2, 1));
            // Center (5,5) with radius (2,1) spans x 3..7 and y 4..6.
            Assert.Equal(new DiscreteRegionBox(3, 4, 7, 6), box);
            // Both ends are included: 5 × 3 = 15 points.
            Assert.Equal(15, box.AllInternalPointsCount);
            Assert.Equal(15, box.AllInternalPoints.Distinct().Count(box.IncludesPoint));
            var vol = new DiscreteRegionVolume(0, 0, 0, 1, 2, 3);
            // Spans 0..1, 0..2 and 0..3 with both ends included: 2·3·4 = 24 points.
            Assert.Equal(24, vol.AllInternalPointsCount);
            Assert.Equal(24, vol.AllInternalPoints.Distinct().Count(vol.IncludesPoint));
        }

        [Fact]
        public void InvertedAccumulationAndOverlapRules()
        {
            var box = new DiscreteRegionBox();
            Assert.Empty(box.AllInternalPoints);
            box.ExpandToInclude(DiscreteRegionBox.Empty);
            // Expanding by Empty leaves the box inverted, so the next include sets the box instead
            // of merging with zeros.
            Assert.True(box.IsInverted());
            box.ExpandToInclude(new Int2(2, 2), 1);
            box.Union(new DiscreteRegionBox(0, 0, 0, 0));
            // (2,2) with radius 1 gives 1..3, and the union with the single point (0,0) stretches
            // it to 0..3, a size of 4 in each axis.
            Assert.Equal(new DiscreteRegionBox(0, 0, 3, 3), box);
            Assert.Equal(new Int2(4, 4), box.Size);
            Assert.False(new DiscreteRegionBox(0, 0, 10, 10).IncludesRegion(new DiscreteRegionBox(10, 0, 20, 10), 0));
            // A box starting at column 10 is not included by 0..10, but one starting at 9 is.
            Assert.True(new DiscreteRegionBox(0, 0, 10, 10).IncludesRegion(new DiscreteRegionBox(9, 0, 20, 10), 0));

            var vol = new DiscreteRegionVolume();
            Assert.Empty(vol.AllInternalPoints);
            vol.Union(DiscreteRegionVolume.FromCenterAndRadius(new Int3(0, 0, 0), new Int3(1, 2, 0)));
            // Radius (1,2,0) spans -1..1, -2..2 and 0..0, giving sizes 3, 5 and 1.
            Assert.Equal(new Int3(3, 5, 1), vol.Size);
            Assert.True(vol.IncludesRegion(new DiscreteRegionVolume(1, 0, 0, 9, 5, 5)));
            // A volume starting at x 1 is included and one starting at x 2 is not, since the union
            // ends at x 1.
            Assert.False(vol.IncludesRegion(new DiscreteRegionVolume(2, 0, 0, 9, 5, 5)));
        }
    }
}
