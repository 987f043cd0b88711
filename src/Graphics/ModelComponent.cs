/*
 * Pairs an optional mesh and material with a name and serializes them as one record: the name,
 * then a flag of 1 or 0 before each of the mesh and the material, with the object itself written
 * only when its flag is 1. Read consumes the same fields in the same order, so the two methods
 * must change together.
 */
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using System.Linq;
using System.Linq.Expressions;

namespace Velletra.Base.Graphics
{
    public class ModelComponent : IBinaryStreamSerializable
    {
        public Mesh Mesh { get; set; }

        public string Name { get; set; }
        public MaterialInfo Material { get; set; }

        public ModelComponent()
        {

        }

        public ModelComponent(Mesh mesh, MaterialInfo material)
        {
            Mesh = mesh;
            Material = material;
        }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="name">The name.</param>
        public void SetName(string name)
        {
            Name = name;
        }

        public void UpdateMesh(Mesh newMesh)
        {
            Mesh = newMesh;
        }

        //--------------------------------------------------------------
        /// <summary> Writes an mesh component to a stream </summary>
        //--------------------------------------------------------------
        public void Write(IBinaryWriter writer)
        {
            // A null name is written as an empty string, so after a round trip Name is empty
            // rather than null.
            writer.Write(Name ?? "");
            writer.Write(Mesh == null ? 0 : 1);
            Mesh?.Write(writer);

            writer.Write(Material == null ? 0 : 1);
            Material?.Write(writer);
        }

        //--------------------------------------------------------------
        /// <summary> Reads an mesh component from a stream </summary>
        //--------------------------------------------------------------
        public void Read(IBinaryReader reader)
        {
            Name = reader.ReadString();
            // A zero flag leaves Mesh, and below Material, as they were rather than clearing them,
            // so reading into an already filled component keeps its old values.
            var hasMesh = reader.ReadInt32() != 0;
            if (hasMesh)
                Mesh = reader.Read<Mesh>();

            var hasMaterial = reader.ReadInt32() != 0;
            if (hasMaterial)
                Material = reader.Read<MaterialInfo>();
        }
    }
}
