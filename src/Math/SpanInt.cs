/*
 * Integer interval with inclusive Min and Max, supporting overlap tests, growth by single values,
 * iteration and binary serialization. Any span with Max < Min counts as empty. IntersectSpans
 * returns (1, -1) when there is no overlap. FromInvalid and SetInvalid use (int.MaxValue,
 * int.MinValue), so the first ExpandToInclude call sets both ends to the given value.
 */
using System;
using System.Collections.Generic;
using Velletra.Base.Net;

namespace Velletra.Base.Math
{
    public struct SpanInt : IBinaryStreamSerializable
    {
        public int Min;
        public int Max;

        public SpanInt(int mn, int mx)
        {
            Min = mn;
            Max = mx;
        }

        /// <summary>
        /// Size is the distance Max - Min, while Count includes both ends: [3, 7] has Size 4 and
        /// Count 5. Mid uses integer division, so [3, 6] gives 4.
        /// </summary>
        public bool IsEmpty => Max < Min;
        public int Mid => (Max + Min) / 2;
        public int Size => Max - Min;
        public int Count => Max - Min + 1;

        /// Result is canonical empty if does not intersect - test with IsEmpty
        public static SpanInt IntersectSpans(SpanInt s1, SpanInt s2)
        {
            // check if interval exclusive
            if (s2.Min <= s1.Min)
            {
                // In this branch s2 starts at or before s1. It misses when it ends before s1.Min;
                // otherwise the overlap runs from s1.Min to the smaller Max, so s1 = [5, 10] and
                // s2 = [2, 7] give [5, 7].
                if (s2.Max < s1.Min)
                    return new SpanInt(1, -1);
                if (s2.Max <= s1.Max)
                    return new SpanInt(s1.Min, s2.Max);
                return new SpanInt(s1.Min, s1.Max); // s1 contained
            }
            else
            {
                // In this branch s2 starts after s1.Min. A start past s1.Max yields the empty
                // span; otherwise [5, 10] and [7, 12] give [7, 10].
                if (s2.Min > s1.Max) return new SpanInt(1, -1);
                if (s2.Max < s1.Max)
                    return new SpanInt(s2.Min, s2.Max); // s1 contains s2
                return new SpanInt(s2.Min, s1.Max);
            }
        }

        public static SpanInt UnionSpans(SpanInt s1, SpanInt s2)
        {
            // Returns the smallest span covering both, including any gap between them: [1, 2] and
            // [5, 6] give [1, 6].
            return new SpanInt(System.Math.Min(s1.Min, s2.Min), System.Math.Max(s1.Max, s2.Max));
        }

        public bool ContainsSpan(SpanInt targetRange)
        {
            return Min <= targetRange.Min && Max >= targetRange.Max;
        }



        //// Get separation between these spans (negative if overlapping)
        public static int CalculateSpanningSeparation(SpanInt from, SpanInt to)
        {
            // When to lies after from, the gap is positive: [1, 3] to [6, 8] gives 3. When to lies
            // before, it is negative: [6, 8] to [1, 3] gives 3 - 6 = -3. Overlapping spans give 0.
            if (from.Max < to.Min)
                return to.Min - from.Max;
            else if (from.Min > to.Max)
                return to.Max - from.Min;    // can be negative
            else return 0;      // intervals overlap...
        }

        public static SpanInt FromCenterAndSize(int v, int size)
        {
            // Half the size is floored by integer division, so the odd unit goes above the center:
            // center 5 and size 3 give [4, 7].
            var halfSize = size/2;
            return new SpanInt(v - halfSize, v - halfSize + size)       ;
        }

        public static SpanInt FromInvalid()
        {
            var invalidInterval = new SpanInt();
            invalidInterval.SetInvalid();
            return invalidInterval;
        }
        public void SetInvalid()
        {
            Max = int.MinValue;
            Min = int.MaxValue;
        }

        public bool IsInvalid()
        {
            return Max < Min;
        }

        /// <summary>
        /// Starting from the invalid span, the first value becomes both Min and Max, since every
        /// int is at most int.MaxValue and at least int.MinValue.
        /// </summary>
        public void ExpandToInclude(int val)
        {
            Max = System.Math.Max(Max, val);
            Min = System.Math.Min(Min, val);
        }

        /// <summary>
        /// Both enumerators yield nothing for an empty span, because the loop condition fails at
        /// once.
        /// </summary>
        public IEnumerable<int> EnumerateForward()
        {
            for (int i = Min; i <= Max; i++)
                yield return i;
        }

        public IEnumerable<int> EnumerateReverse()
        {
            for (int i = Max; i >= Min; --i)
                yield return i;
        }

        public override string ToString()
        {
            return "[" + Min + "," + Max + "]";
        }

        /// <summary>
        /// Write and Read use the same order, Min then Max as two Int32 values, and must change
        /// together.
        /// </summary>
        public void Write(IBinaryWriter writer)
        {
            writer.Write(Min);
            writer.Write(Max);
        }

        public void Read(IBinaryReader reader)
        {
            Min = reader.ReadInt32();
            Max = reader.ReadInt32();
        }
    }
}
