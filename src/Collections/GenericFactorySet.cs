using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Velletra.Base.Collections
{
    public class GenericFactorySet<T> : IFactorySet<T> where T : ICloneable
    {
        /// <summary>
        /// Factories and FactoryList expose the same live list, so changes through either are seen
        /// by both.
        /// </summary>
        public IEnumerable<IFactory<T>> Factories { get { return factories; } }
        public List<IFactory<T>> FactoryList { get { return factories; } }

        List<IFactory<T>> factories = new List<IFactory<T>>();

        public void InsertFactory(IFactory<T> f)
        {
            factories.Add(f);
        }

        /// <summary>
        /// Searches the given assembly to build clone factories from the types contained. Note: the types must have a parameterless constructor, and should be set to 'browsable = false' if you don't wish them to appear in the factory set
        /// </summary>
        /// <param name="assembly"></param>
        public void InsertCloneFactoriesFromTypesInAssembly(Assembly assembly)
        {
            var alltypes = assembly.GetTypes();
            foreach (var type in alltypes)
            {
                bool notbrowsable = false;
                // Passing false reads only attributes declared on the type itself, so a
                // Browsable(false) inherited from a base type does not exclude it.
                var custattrs = type.GetCustomAttributes(false);
                foreach (var attr in custattrs)
                {
                    // if this custom attribute is a BROWSABLE attribute.. and its not browsble.. then its NOT brewsable.
                    if (attr is BrowsableAttribute && !(attr as BrowsableAttribute).Browsable)
                        notbrowsable = true;
                }

                // We keep only browsable, and they need to be filterable into T base class
                if (!notbrowsable && typeof(T).IsAssignableFrom(type))
                {
                    // Type.EmptyTypes finds only a public parameterless constructor; types without
                    // one are skipped silently.
                    var constructor = type.GetConstructor(Type.EmptyTypes);
                    if (constructor != null)
                        InsertFactory(new GenericCloneFactory<T>((T)constructor.Invoke(null)));
                }

            }
        }

    }
}
