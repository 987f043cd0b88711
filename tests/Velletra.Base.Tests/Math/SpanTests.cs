/*
 * Checks float Span and integer SpanInt: intersection in every argument order, an empty or invalid
 * result for disjoint spans, inclusive integer counts, signed separation, building a span from
 * values or growing it from an invalid start, and reverse enumeration.
 */
using System.Linq;
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class SpanTests
    {
        [Fact]
        public void IntersectsSpansAndCountsIntegers()
        {
            Assert.Equal(new Span(3, 5), Span.IntersectSpans(new Span(0, 5), new Span(3, 8)));
            // Both ends count, so 2 to 5 holds 2, 3, 4 and 5.
            Assert.Equal(4, new SpanInt(2, 5).Count);
        }

        [Fact]
        public void IntersectionCoversEveryOrderingAndDisjointIsEmpty()
        {
            var s = new Span(0, 5);
            Assert.Equal(new Span(3, 5), Span.IntersectSpans(new Span(3, 8), s));
            Assert.Equal(new Span(1, 2), Span.IntersectSpans(s, new Span(1, 2)));
            Assert.Equal(s, Span.IntersectSpans(s, new Span(-1, 9)));
            // Disjoint spans give an empty, invalid result in either argument order.
            Assert.True(Span.IntersectSpans(s, new Span(6, 8)).IsEmpty);
            Assert.True(Span.IntersectSpans(new Span(6, 8), s).IsInvalid());

            var si = new SpanInt(0, 5);
            Assert.Equal(new SpanInt(0, 2), SpanInt.IntersectSpans(si, new SpanInt(-3, 2)));
            Assert.Equal(new SpanInt(1, 2), SpanInt.IntersectSpans(si, new SpanInt(1, 2)));
            Assert.True(SpanInt.IntersectSpans(si, new SpanInt(6, 8)).IsEmpty);
            // Spans touching only at 5 share exactly one integer.
            Assert.Equal(1, SpanInt.IntersectSpans(si, new SpanInt(5, 8)).Count);
        }

        [Fact]
        public void SeparationAccumulationAndEnumeration()
        {
            // The gap from the end of the first span to the start of the second is 3 - 1 = 2. When
            // the second span lies below the first, the gap 2 - 5 = -3 is negative.
            Assert.Equal(2f, Span.CalculateSpanningSeparation(new Span(0, 1), new Span(3, 4)));
            Assert.Equal(-3f, Span.CalculateSpanningSeparation(new Span(5, 6), new Span(1, 2)));
            Assert.Equal(new Span(-2, 7), Span.FromValues(new[] { 3f, -2, 7 }));
            // No values leave the span invalid rather than producing a zero-width span.
            Assert.True(Span.FromValues(new float[0]).IsInvalid());
            // Starting invalid and then including 4 and 2 gives [2,4], which enumerates backwards
            // as 4, 3, 2.
            var grow = SpanInt.FromInvalid();
            grow.ExpandToInclude(4);
            grow.ExpandToInclude(2);
            Assert.Equal(new[] { 4, 3, 2 }, grow.EnumerateReverse().ToArray());
        }
    }
}
