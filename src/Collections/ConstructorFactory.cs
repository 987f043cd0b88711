/*
 * Factories that make a new instance on each Generate call, either through a parameterless
 * constructor of a chosen type or through a delegate the caller sets.
 */
using System;

namespace Velletra.Base.Collections
{
    public class ConstructorFactory<T, RT> : IFactory<T> where RT : T, new()
    {
        public T Generate()
        {
            return new RT();
        }
    }

    public class SimpleConstructorFactory<T> : IFactory<T> where T : new()
    {
        public T Generate()
        {
            return new T();
        }
    }


    public class DelegatedFactory<T> : IFactory<T>
    {
        public Func<T> Generator { get; set; }

        public T Generate()
        {
            return Generator();
        }
    }
}
