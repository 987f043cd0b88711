/*
 * Registry that gives each message type a numeric identifier in the order types are added. It maps
 * between identifier, Type and a per-type entry that holds an optional deserializer factory and a
 * template receive-event structure. The socket code writes the identifier on the wire and looks it
 * up again on receipt, so both ends must register the same types in the same order.
 */
using Velletra.Base.Collections;
using Velletra.Base.Core;
using System;
using System.Collections.Generic;
using System.Net;

namespace Velletra.Base.Net
{
    public class NetGlobSet
    {
        public readonly Version GlobVersion;
        /// <summary>
        /// Also the identifier the next added type will get, since identifiers run 0, 1, 2 and so
        /// on.
        /// </summary>
        public int TypeCount { get { return this.identifierToTypeHash.Count; } }
        private Dictionary<int, NetGlobTypeEntry> identifierToTypeHash = new Dictionary<int, NetGlobTypeEntry>();
        private Dictionary<Type, NetGlobTypeEntry> typeToTypeHash = new Dictionary<Type, NetGlobTypeEntry>();

        public NetGlobSet(Version v)
        {
            this.GlobVersion = v;
        }

        /// <summary>
        /// Registers a type with no deserializer factory. A received message of this type therefore
        /// cannot be built and is logged as an error instead of being delivered.
        /// </summary>
        public void AddType<T>()
        {

            NetGlobTypeEntry entry = new NetGlobTypeEntry();
            entry.identifier = identifierToTypeHash.Count;
            entry.type = typeof(T);

            entry.receiveEventStructure = new ReceiveGlobEventStructure<T>();
            entry.deserializerFactory = null;

            identifierToTypeHash.Add(entry.identifier, entry);
            // A type registered twice throws here, from the Type-keyed dictionary.
            typeToTypeHash.Add(entry.type, entry);
        }

        public void AddBinarySerializableType<T>() where T : IBinaryStreamSerializable, new()
        {
            NetGlobTypeEntry entry = new NetGlobTypeEntry();
            entry.identifier = identifierToTypeHash.Count;
            entry.type = typeof(T);
            entry.receiveEventStructure = new ReceiveGlobEventStructure<T>();
            // Supplies the instance each incoming message of this type is read into.
            entry.deserializerFactory = new Collections.ConstructorFactory<IBinaryStreamSerializable, T>();

            identifierToTypeHash.Add(entry.identifier, entry);
            typeToTypeHash.Add(entry.type, entry);
        }

        /// <summary>
        /// Returns null for an unknown identifier, such as one read from a malformed header.
        /// </summary>
        public NetGlobTypeEntry GetType(int ident)
        {
            if (this.identifierToTypeHash.ContainsKey(ident))
                return this.identifierToTypeHash[ident];
            return null;
        }
        public NetGlobTypeEntry GetType<T>()
        {
            return GetType(typeof(T));
        }
        public NetGlobTypeEntry GetType(Type t)
        {
            if (this.typeToTypeHash.ContainsKey(t))
                return this.typeToTypeHash[t];
            return null;
        }
    }

    public class NetGlobTypeEntry
    {
        public Type type;
        public int identifier;
        public IFactory<IBinaryStreamSerializable> deserializerFactory;
        public ReceiveGlobEventStructureBaseClass receiveEventStructure;

        override public string ToString()
        {
            return this.type.FullName;
        }
    }

    /// <summary>
    /// Template for one type. Each NetGlobSocket clones it, so subscriptions and received counters
    /// belong to that socket. Clone yields a structure with no handlers and zero counts.
    /// </summary>
    public abstract class ReceiveGlobEventStructureBaseClass : ICloneable
    {
        public int GlobsReceived;
        public long BytesReceived;
        public abstract void OnEventTypeReceived(object o, System.Net.IPAddress sourceaddress, int sourceport);
        public abstract object Clone();
        public abstract string TypeString();
        protected ReceiveGlobEventStructureBaseClass()
        {
            this.GlobsReceived = 0;
            this.BytesReceived = 0;
        }
    }

    public class ReceiveGlobEventStructure<T> : ReceiveGlobEventStructureBaseClass
    {
        public delegate void ReceiveEventEventDelegate(T eventdata, System.Net.IPAddress sourceaddress, int sourceport);
        public event ReceiveEventEventDelegate Event;

        public override void OnEventTypeReceived(object glob, System.Net.IPAddress sourceaddress, int sourceport)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot leave a null to invoke. The cast throws
            // InvalidCastException if the object is not a T.
            var del = Event;
            if (del != null)
            {
                del((T)glob, sourceaddress, sourceport);
            }
        }

        public override object Clone()
        {
            return new ReceiveGlobEventStructure<T>();
        }

        /// <summary>
        /// Gives the short type name without namespace, unlike NetGlobTypeEntry.ToString, which
        /// gives the full name.
        /// </summary>
        public override string TypeString()
        {
            return typeof(T).Name;
        }
    }
}
