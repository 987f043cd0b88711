/*
 * Mutable two-field tuple with value-style equality, plus a Make helper that infers the type
 * arguments.
 */
using System;

namespace Velletra.Base.Collections
{
    public class Pair<Ta, Tb>
    {
        public Ta A;
        public Tb B;

        public Pair(){}

        public Pair(Ta initA, Tb initB)
        {
            A = initA;
            B = initB;
        }

        public override string ToString()
        {
            return "(" + A.ToString() + ", " + B.ToString() + ")";
        }

        public override int GetHashCode()
        {
            // B's hash is shifted 13 bits left before the XOR, so (x, y) and (y, x) need not hash
            // alike.
            return A.GetHashCode() ^ (B.GetHashCode() << 13);
        }

        public override bool Equals(Object obj)
        {
            var p = (Pair<Ta, Tb>)obj;
            return p.A.Equals(A) && p.B.Equals(B);
        }
    }

    public static class Pair
    {
        public static Pair<A, B> Make<A, B>(A a, B b)
        {
            return new Pair<A, B>(a, b);
        }
    }
}
