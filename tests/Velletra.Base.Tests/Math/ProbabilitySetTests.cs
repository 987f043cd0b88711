/*
 * Checks a weighted set where a sample value in the range 0 to the total weight selects the entry
 * whose band of cumulative weight holds it. Zero and negative weights are left out of the total,
 * and out-of-range or NaN samples throw. The parameterless Sample draws from the global Rand, so
 * reseeding Rand reproduces the same mixed sequence of draws.
 */
using System;
using System.Linq;
using Velletra.Base.Collections;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class ProbabilitySetTests
    {
        /// <summary>
        /// Builds the set through Initialize with Pair values. The second test relies on a later
        /// Initialize call replacing the earlier entries.
        /// </summary>
        static ProbabilitySet<string> Weights(params (string name, float w)[] ws)
        {
            var set = new ProbabilitySet<string>();
            set.Initialize(ws.Select(p => Pair.Make(p.name, p.w)));
            return set;
        }

        [Fact]
        public void WeightedSampleAndSeededSequence()
        {
            var set = Weights(("a", 2), ("b", 3), ("c", 5));
            // Weights 2, 3 and 5 give bands a [0,2], b [2,5] and c [5,10], so 1 picks a, 3 picks b
            // and 5.5 picks c.
            Assert.Equal(new[] { "a", "b", "c" }, new[] { set.Sample(1), set.Sample(3), set.Sample(5.5f) });

            Rand.SetSeed(1234);
            // Sample() and the RandomF/RandomI calls share one random stream, so the interleaving
            // must match on replay as well as the values.
            var first = Enumerable.Range(0, 8).Select(_ => (Rand.RandomF(), set.Sample(), Rand.RandomI(1, 6))).ToList();
            Rand.SetSeed(1234);
            Assert.Equal(first, Enumerable.Range(0, 8).Select(_ => (Rand.RandomF(), set.Sample(), Rand.RandomI(1, 6))).ToList());
        }

        [Fact]
        public void BoundariesDroppedWeightsAndOutOfRange()
        {
            var set = Weights(("a", 1), ("zero", 0), ("b", 1), ("neg", -2), ("c", 1), ("d", 1), ("e", 1));
            Assert.Equal(5f, set.TotalProbability);
            // With only the five weights of 1 counted, each entry owns one unit. A value exactly
            // on a boundary goes to the lower entry (1→a, 2→b, 4→d), and the total 5 itself is
            // accepted and gives e.
            Assert.Equal("a,a,b,b,c,d,d,e,e", string.Join(",", new[] { 0, 1, 1.5f, 2, 2.5f, 3.5f, 4, 4.5f, 5 }.Select(set.Sample)));
            Assert.Throws<ArgumentOutOfRangeException>(() => set.Sample(-0.1f));
            Assert.Throws<ArgumentOutOfRangeException>(() => set.Sample(5.1f));
            Assert.Throws<ArgumentOutOfRangeException>(() => set.Sample(float.NaN));
            // A single entry owns the whole range, so any valid sample returns it.
            set.Initialize(new[] { Pair.Make("only", 2f) });
            Assert.Equal(("only", 2f), (set.Sample(0.5f), set.TotalProbability));
        }
    }
}
