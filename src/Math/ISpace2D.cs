using System.Collections.Generic;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A 2D index of shapes, each with a tag.
    /// </summary>
    public interface ISpace2D<T, V>
    {
        void Insert(T geo, V tag);
        void Remove(T geo, V tag);
        bool Sample(Float2 at, out T key, out V tag);
        V IntersectAny(T geo);
        IEnumerable<V> IntersectAll(T geo);
    }
}
