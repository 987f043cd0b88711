/*
 * Factory that passes its argument to Delegate, and gives default(T) while Delegate is unset.
 */
using System;

namespace Velletra.Base.Collections
{
    public class DelegatedParameteredFactory<T, V> : IParameteredFactory<T, V>
    {
        public Func<V, T> Delegate { get; set; }

        public T Generate(V v)
        {
            return Delegate == null ? default(T) : Delegate(v);
        }
    }
}
