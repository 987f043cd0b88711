using Velletra.Base.Net;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Math
{
    // Useful mathematical operations focused around single floating point spans (e.g. time spans or float1 ranges)
    public struct Span : IBinaryStreamSerializable
    {
        public float Min;
        public float Max;

        public Span(float mn, float mx) { Min = mn; Max = mx; }

        // Return whether the span describes no area. (Max <= Min means empty)
        public bool IsEmpty { get { return Max <= Min; } }

        public float Mid { get { return (Max + Min) * 0.5f; } }
        public float Size { get { return Max - Min; } }

        // Return the span of the two spans which overlap
        public static Span IntersectSpans(Span s1, Span s2)
        {
            // The (1, -1) result is an inverted span, so IsEmpty and IsInvalid both report true
            // for it.
            if (s2.Min <= s1.Min)
            {
                if (s2.Max < s1.Min)
                    return new Span(1, -1);
                if (s2.Max <= s1.Max)
                    return new Span(s1.Min, s2.Max);
                return new Span(s1.Min, s1.Max);
            }

            if (s2.Min <= s1.Max)
            {
                if (s2.Max < s1.Max)
                    return new Span(s2.Min, s2.Max);
                return new Span(s2.Min, s1.Max);
            }
            return new Span(1, -1);
        }

        // Returns the span which covers both spans
        public static Span UnionSpans(Span s1, Span s2)
        {
            return new Span(System.Math.Min(s1.Min, s2.Min), System.Math.Max(s1.Max, s2.Max));
        }

        // Returns the given span shifted by the given offset
        public Span Shift(float f)
        {
            return new Span(Min + f, Max + f);
        }


        // Returns whether or not this span contains the desired range
        public bool ContainsSpan(Span targetRange)
        {
            return targetRange.Min >= Min && targetRange.Max <= Max;
        }

        // Returns whether or not this span contains the desired value
        public bool ContainsValue(float val)
        {
            return Min <= val && val <= Max;
        }

        // Returns the signed distance between the two spans.  Locatable spans i.e. to.Min - from.Max if from < to,
        // and to.Max - from.Min if from > to.  The returned value when they span is zero.
        public static float CalculateSpanningSeparation(Span from, Span to)
        {
            if (from.Max < to.Min)
                return (to.Min - from.Max);

            // Negative when `to` lies before `from`, e.g. from [5,6] and to [1,2] give -3.
            if (from.Min > to.Max)
                return (to.Max - from.Min);

            return 0;
        }

        public static Span FromValues(IEnumerable<float> vs)
        {
            var vec = vs.ToList();

            // An empty input yields a span at +inf..-inf, so the first ExpandToInclude snaps onto
            // the value.
            if (vec.Count == 0)
                return FromInvalid();

            var sp = new Span(vec[0], vec[0]);

            for (int i = 1; i < vec.Count; i++)
                sp.ExpandToInclude(vec[i]);

            return sp;
        }

        public static Span IndOfSequence(int ind, int total)
        {
            // Index 1 of 4 gives [0.25, 0.5]; a total of zero gives infinities or NaN.
            return new Span((float)ind / total, (float)(ind + 1) / total);
        }

        public float Sample()
        {
            return Rand.RandomF(Min, Max);
        }

        public static Span FromCenterAndSize(float v, float size)
        {
            float halfSize = size * 0.5f;
            return new Span(v - halfSize, v + halfSize);
        }

        public static Span FromInvalid()
        {
            Span ret = new Span();
            ret.SetInvalid();
            return ret;
        }

        public static Span ZeroOne
        {
            get { return new Span(0, 1); }
        }

        public void SetInvalid()
        {
            Max = float.NegativeInfinity;
            Min = float.PositiveInfinity;
        }

        public bool IsInvalid()
        {
            return Max < Min;
        }

        public void ExpandToInclude(float val)
        {
            Max = System.Math.Max(Max, val);
            Min = System.Math.Min(Min, val);
        }

        public void Write(IBinaryWriter writer)
        {
            writer.Write(Min);
            writer.Write(Max);
        }

        public void Read(IBinaryReader reader)
        {
            Min = reader.ReadSingle();
            Max = reader.ReadSingle();
        }

        public override string ToString()
        {
            return Min.ToString() + ">" + Max.ToString();
        }

        public Span Multiply(Span other)
        {
            // `other` is read as fractions of this span, e.g. [10,20] times [0.5,1] gives [15,20].
            return new Span(Interp.Lerp(Min, Max, other.Min), Interp.Lerp(Min, Max, other.Max));
        }

        public float ThroughSpan(float through)
        {
            return Interp.Lerp(Min, Max, through);
        }

        public float PercentInSpan(float val)
        {
            return Interp.InvLerp(val, Min, Max);
        }

        public Span GrowFrom(float timespanPt, float mult)
        {
            // The fixed point keeps its relative position: [0,10] grown ×2 from 2 gives [-2,18],
            // so 2 stays at 20%.
            float pctInSpan = PercentInSpan(timespanPt);
            float sizeAdd = Size * (mult - 1);
            float addAtStart = pctInSpan * sizeAdd;
            // The remaining growth goes past Max, so the new size is Size * mult.
            float addAtEnd = (1 - pctInSpan) * sizeAdd;

            return new Span(Min - addAtStart, Max + addAtEnd);
        }
    }
}
