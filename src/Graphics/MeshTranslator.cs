using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
	public static class MeshTranslator 
	{
        /// <summary>
        /// Applies an affine transformation to a collection of mesh components.
        /// </summary>
        /// <param name="mesh">The mesh to transform.</param>
        /// <param name="translationMatrix">The transformation to apply.</param>
        public static void TranslateMesh(Mesh mesh, Matrix34 translationMatrix)
        {
            // If we don't have a mesh, we can't transform anything, so can just stop.
            if (mesh == null) { return; }

            // Meshes lacking vertices or faces, including line-only meshes, are left
            // untransformed.
            if (!mesh.HasVertices || !mesh.HasFaces) { return; }

            // Apply the translation matrix to the mesh; Transform itself restores the winding of
            // a mirroring matrix.
            mesh.Transform(translationMatrix);
        }
    }
}
