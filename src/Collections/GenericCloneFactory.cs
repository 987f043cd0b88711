/*
 * Makes copies of a base object by cloning it on every Generate call; ToString shows the
 * description, or the text of a fresh clone when the description is empty.
 */
using System;

namespace Velletra.Base.Collections
{
    public class GenericCloneFactory<T> : IFactory<T> where T : ICloneable
    {
        private T baseT;
        public T BaseAction { get { return baseT; } set { baseT = value; } }
        String desc = "";

        public GenericCloneFactory() { }

        public GenericCloneFactory(T baseT)
        {
            this.baseT = baseT;
        }

        public GenericCloneFactory(T baseT, string description)
        {
            this.baseT = baseT;
            desc = description;
        }

        public override string ToString()
        {
            // Clones just to get the text, so a null base makes this throw.
            return (desc == "") ? Generate().ToString() : desc;
        }


        public T Generate()
        {
            return (T)baseT.Clone();
        }
    }
}
