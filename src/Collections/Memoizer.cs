/*
 * Wraps a function so each distinct input is computed once per returned delegate, with the
 * dictionary held in the closure; a null reference-type input throws because it becomes a
 * dictionary key.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Collections
{
    public static class Memoizer
    {
        public static Func<I, O> Memoize<I, O>(Func<I, O> internalFunc)
        {
            var cache = new Dictionary<I, O>();
            return i =>
            {
                O result;
                if(cache.TryGetValue(i, out result))
                {
                    return result;
                }

                result = internalFunc(i);
                cache[i] = result;
                return result;
            };
        }
    }
}
