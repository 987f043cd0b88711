/*
 * Wraps a comparison as an IComparer, swapping its two arguments when reversed, so the same
 * comparison yields the opposite order.
 */
using System;
using System.Collections.Generic;

namespace Velletra.Base.Settings
{
    public class OrderFunc<T> : IComparer<T>
    {
        private Comparison<T> cmp;
        private bool reversed;

        public OrderFunc(Comparison<T> cmp, bool reversed = false)
        {
            this.cmp = cmp;
            this.reversed = reversed;
        }

        public int Compare(T me, T element)
        {
            if (reversed) return cmp(element, me);
            return cmp(me, element);
        }
    }
}
