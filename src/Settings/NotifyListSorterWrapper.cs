/*
 * Drives a NotifyListSorter from another setting, translating each setting value into an order
 * through a caller function and assigning that order to the sorter.
 */
using System;

namespace Velletra.Base.Settings
{
    public class NotifyListSorterWrapper<T, S> : IDisposable where T : class
    {
        IReadonlySetting<S> sortingSrc;
        NotifyListSorter<T> sorter;
        
        Func<S, OrderFunc<T>> orderFuncTranslator;
        OrderFunc<T> currOrderFunc;

        public IReadonlyNotifyList<T> Result => sorter.Result;

        public NotifyListSorterWrapper(IReadonlyNotifyList<T> src, IReadonlySetting<S> sortingSrc, Func<S, OrderFunc<T>> orderFuncTranslator)
        {
            sorter = new NotifyListSorter<T>(src);
            this.orderFuncTranslator = orderFuncTranslator;
            this.sortingSrc = sortingSrc;
            
            sortingSrc.ChangedEvent += SortingSrcOnChangedEvent;
            
            // Applies the current setting value once, so the sorter starts in the matching order.
            SortingSrcOnChangedEvent(sortingSrc.Value, sortingSrc.Value);
        }

        private void SortingSrcOnChangedEvent(S newvalue, S oldvalue)
        {
            currOrderFunc = orderFuncTranslator(newvalue);

            // A null translation leaves the sorter's previous order in place rather than clearing
            // it.
            if (currOrderFunc != null)
            {
                sorter.AssignSorter(currOrderFunc);
            }
        }

        public void Dispose()
        {
            sortingSrc.ChangedEvent -= SortingSrcOnChangedEvent;
            sorter.Dispose();
        }
    }
}
