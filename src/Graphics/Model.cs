/*
 * Holds a model as a list of components and writes it to, reads it from, or deep-copies it through
 * the binary stream interfaces. The stream layout is a 32-bit component count followed by each
 * component's own record, and Read expects exactly what Write produces.
 */
using Velletra.Base.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Velletra.Base.Graphics
{
    public class Model : IBinaryStreamSerializable, ICloneable
    {
        public List<ModelComponent> Components = new List<ModelComponent>();

        //--------------------------------------------------------------
        /// <summary> Writes an m2 to a stream </summary>
        //--------------------------------------------------------------
        public void Write(IBinaryWriter writer)
        {
            // A null list is written as a count of zero, so reading it back yields an empty list
            // rather than null.
            if (Components == null)
            {
                writer.Write(0);
                return;
            }

            writer.Write(Components.Count);
            foreach (var c in Components)
                c.Write(writer);
        }

        //--------------------------------------------------------------
        /// <summary> Reads an m2 from a stream </summary>
        //--------------------------------------------------------------
        public void Read(IBinaryReader reader)
        {
            // The list is replaced, not appended to, so components present before the call are
            // discarded.
            Components = new List<ModelComponent>();
            int componentCount = reader.ReadInt32();
            for (int i = 0; i < componentCount; i++)
            {
                var m = new ModelComponent();
                m.Read(reader);
                Components.Add(m);
            }
        }

        public object Clone()
        {
            Model newModel = new Model();

            foreach (var c in Components)
            {
                // Mesh and material are cloned separately, and a null one stays null in the copy.
                var meshComponent = new ModelComponent(c.Mesh?.Clone() as Mesh, c.Material?.Clone() as MaterialInfo) { Name = c.Name };
                newModel.Components.Add(meshComponent);
            }
            return newModel;
        }
    }
}
