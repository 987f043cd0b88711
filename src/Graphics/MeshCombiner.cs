/*
 * Merges meshes by appending one mesh's vertex attributes and index lists onto a base mesh, either
 * unchanged, through an affine transform, or with every added vertex bound to one transform index.
 * Combine starts from a new Mesh and feeds each input through Assimilate in list order, so each
 * mesh's indices are offset past the vertices of the meshes before it. Each assimilate step works
 * in a fixed order. It records the base vertex count, appends the per-vertex attributes, and
 * shifts faces, strips and lines by that count. It appends the positions last, then calls
 * EnforceArrayLengthMatching on the base. The added mesh is only read, and the base is changed in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Holds no state; every member is static and works only on the meshes passed in.
    /// </summary>
    public class MeshCombiner
    {
        /// <summary>
        /// Combines all mesh data into a new single mesh.
        /// </summary>
        /// <param name="meshes">Meshes to aggregate</param>
        public static Mesh Combine(List<Mesh> meshes)
        {
            // An empty list yields null, so callers must check the result. A non-empty list whose
            // meshes are all skipped still yields the new Mesh.
            if (meshes.Count == 0)
            {
                return null;
            }
            Mesh result = new Mesh(); 
            // Order matters here. For example, with meshes of 4 and 6 vertices, the second mesh's
            // index 0 lands at 4 in the result.
            foreach (Mesh m in meshes)
            {
                Assimilate(result, m);
            }
            return result;
        }

        /// <summary>
        /// Assimilates a mesh into the base, edits the base
        /// </summary>
        /// <param name="baseMesh">The base Mesh</param>
        /// <param name="meshToAdd">The mesh (does not get edited)</param>
        public static void Assimilate(Mesh baseMesh, Mesh meshToAdd)
        {
            // Null meshes, meshes without vertices and meshes with sub-meshes leave the base
            // untouched, and no error is raised, so Combine can drop such meshes without notice.
            if (baseMesh == null || meshToAdd == null) return;
            if (!meshToAdd.HasVertices) return;
            if(meshToAdd.HasSubMeshes) return;

            // The vertex list is created only after the skip checks, so a skipped mesh never gives
            // the base a vertex list.
            if (baseMesh.Vertices == null) baseMesh.CreateVertexList();
            // Captured before appending so indices can be shifted; e.g. base with 100 vertices
            // maps an added index 5 to 105. Vertices are appended last, so a list created below
            // is first padded to the base's own vertices and the added values follow them.
            int basemeshPrevVertexCount = baseMesh.Vertices.Count;

            // Each per-vertex attribute follows the same pattern. The base list is created if
            // absent, EnforceArrayLengthMatching runs on it before any values are added, and then
            // the added mesh's values are appended. This depends on the positions not yet being
            // appended at this point.
            if (meshToAdd.HasNormals)
            {
                if(baseMesh.Normals == null) { baseMesh.CreateNormalList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddNormals(meshToAdd.Normals);
            }

            if (meshToAdd.HasTextureCoordinates)
            {
                if (baseMesh.TextureCoordinates == null) { baseMesh.CreateTextureCoordinateList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTextureCoordinates(meshToAdd.TextureCoordinates);
            }


            if (meshToAdd.HasTextureCoordinates2)
            {
                if (baseMesh.TextureCoordinates2 == null) { baseMesh.CreateTextureCoordinateList2(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTextureCoordinates2(meshToAdd.TextureCoordinates2);
            }


            if (meshToAdd.HasTextureCoordinates3)
            {
                if (baseMesh.TextureCoordinates3 == null) { baseMesh.CreateTextureCoordinateList3(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTextureCoordinates3(meshToAdd.TextureCoordinates3);
            }


            if (meshToAdd.HasTextureCoordinates4)
            {
                if (baseMesh.TextureCoordinates4 == null) { baseMesh.CreateTextureCoordinateList4(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTextureCoordinates4(meshToAdd.TextureCoordinates4);
            }


            // Tangents and tangents with orientation are exclusive here: when the added mesh has
            // both, only the plain Tangents are appended.
            if (meshToAdd.HasTangents)
            {
                if (baseMesh.Tangents == null) { baseMesh.CreateTangentList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTangents(meshToAdd.Tangents);
            }
            else if (meshToAdd.HasTangentsWithOrientation)
            {
                if (baseMesh.TangentsWithOrientation == null) { baseMesh.CreateTangentWithOrientationList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTangentsWithOrientation(meshToAdd.TangentsWithOrientation);
            }


            if (meshToAdd.HasColors)
            {
                if (baseMesh.Colors == null) { baseMesh.CreateColorList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddColors(meshToAdd.Colors);
            }


            // Index lists are not per-vertex, so they are created without length matching, and
            // every index is shifted by the base's previous vertex count.
            if (meshToAdd.HasFaces)
            {
                if (baseMesh.Faces == null) baseMesh.CreateFacesList();
                baseMesh.AddTrianglesWithOffset(meshToAdd.Faces, basemeshPrevVertexCount);
            }

            if (meshToAdd.HasFacesStrip)
            {
                if (baseMesh.FacesStrip == null) baseMesh.CreateFacesStripList();
                baseMesh.AddFacesStripWithOffset(meshToAdd.FacesStrip, basemeshPrevVertexCount);
            }

            if (meshToAdd.HasLines)
            {
                if (baseMesh.Lines == null) baseMesh.CreateLineList();
                baseMesh.AddLinesWithOffset(meshToAdd.Lines, basemeshPrevVertexCount);
            }


            // 8-bit transform indices take precedence over 16-bit ones, and TransformWeights over
            // TransformWeightsF. Indices with neither weight list add no skinning data.
            if (meshToAdd.TransformIndices8 != null)
            {
                if (meshToAdd.TransformWeights != null)
                {
                    // The list is created padded to the vertices already present, so earlier
                    // unskinned vertices keep their slots and stay aligned with the new ones.
                    if (baseMesh.TransformIndices8 == null) { baseMesh.CreateTransformIndexList8(basemeshPrevVertexCount); baseMesh.EnforceArrayLengthMatching(); }
                    baseMesh.AddTransformIndices(meshToAdd.TransformIndices8, meshToAdd.TransformWeights);
                    // Keeps the larger per-vertex influence count. For example, a base at 2 and an
                    // added mesh at 4 leave the base at 4, while an added mesh at 1 leaves it at
                    // 2.
                    baseMesh.MaxTransformIndexCount = System.Math.Max(baseMesh.MaxTransformIndexCount, meshToAdd.MaxTransformIndexCount);
                }
                else if (meshToAdd.TransformWeightsF != null)
                {
                    // Same as the branch above, but the base index list is created for float
                    // weights.
                    if (baseMesh.TransformIndices8 == null) { baseMesh.CreateTransformIndexList8F(basemeshPrevVertexCount); baseMesh.EnforceArrayLengthMatching(); }
                    baseMesh.AddTransformIndices(meshToAdd.TransformIndices8, meshToAdd.TransformWeightsF);
                    baseMesh.MaxTransformIndexCount = System.Math.Max(baseMesh.MaxTransformIndexCount, meshToAdd.MaxTransformIndexCount);
                }
            }
            else if (meshToAdd.TransformIndices16 != null)
            {
                // The 16-bit branch mirrors the 8-bit one; it creates the 16-bit list padded to
                // the base's previous vertex count.
                if (meshToAdd.TransformWeights != null)
                {
                    if (baseMesh.TransformIndices16 == null) { baseMesh.CreateTransformIndexList16(basemeshPrevVertexCount); baseMesh.EnforceArrayLengthMatching(); }
                    baseMesh.AddTransformIndices(meshToAdd.TransformIndices16, meshToAdd.TransformWeights);
                    baseMesh.MaxTransformIndexCount = System.Math.Max(baseMesh.MaxTransformIndexCount, meshToAdd.MaxTransformIndexCount);
                }
                else if (meshToAdd.TransformWeightsF != null)
                {
                    if (baseMesh.TransformIndices16 == null) { baseMesh.CreateTransformIndexList16F(basemeshPrevVertexCount); baseMesh.EnforceArrayLengthMatching(); }
                    baseMesh.AddTransformIndices(meshToAdd.TransformIndices16, meshToAdd.TransformWeightsF);
                    baseMesh.MaxTransformIndexCount = System.Math.Max(baseMesh.MaxTransformIndexCount, meshToAdd.MaxTransformIndexCount);
                }
            }
            // Positions go in last, so Vertices.Count still held the previous value for every list
            // created and every offset computed above. The closing EnforceArrayLengthMatching call
            // then runs once all lists have grown.
            baseMesh.AddVertices(meshToAdd.Vertices);
            baseMesh.EnforceArrayLengthMatching();
        }


        /// <summary>
        /// Can only Assimilate from Static meshes (non-skeletal, no dynamic skinning)
        /// Can only Assimilate into Skeletal meshes (needs the vertexSkinningIndices and Weights)
        /// </summary>
        public static void AssimilateWithTransformIndex(Mesh baseMesh, Mesh meshToAdd, byte transformindex)
        {
            // Follows the same skip rules and attribute steps as Assimilate, but copies only the
            // first texture coordinate set, and the added mesh's own skinning data is replaced by
            // the single transformindex.
            if (baseMesh == null || meshToAdd == null) return;
            if (!meshToAdd.HasVertices) return;
            if(meshToAdd.HasSubMeshes) return;

            if (baseMesh.Vertices == null) baseMesh.CreateVertexList();
            int basemeshPrevVertexCount = baseMesh.Vertices.Count;

            if (meshToAdd.HasNormals)
            {
                if (baseMesh.Normals == null) { baseMesh.CreateNormalList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddNormals(meshToAdd.Normals);
            }

            if (meshToAdd.HasTextureCoordinates)
            {
                if (baseMesh.TextureCoordinates == null) { baseMesh.CreateTextureCoordinateList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTextureCoordinates(meshToAdd.TextureCoordinates);
            }

            if (meshToAdd.HasTangents)
            {
                if (baseMesh.Tangents == null) { baseMesh.CreateTangentList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTangents(meshToAdd.Tangents);
            }
            else if (meshToAdd.HasTangentsWithOrientation)
            {
                if (baseMesh.TangentsWithOrientation == null) { baseMesh.CreateTangentWithOrientationList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTangentsWithOrientation(meshToAdd.TangentsWithOrientation);
            }

            if (meshToAdd.HasColors)
            {
                if (baseMesh.Colors == null) { baseMesh.CreateColorList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddColors(meshToAdd.Colors);
            }
            if (meshToAdd.HasFaces)
            {
                if (baseMesh.Faces == null) baseMesh.CreateFacesList();
                baseMesh.AddTrianglesWithOffset(meshToAdd.Faces, basemeshPrevVertexCount);
            }

            if (meshToAdd.HasFacesStrip)
            {
                if (baseMesh.FacesStrip == null) baseMesh.CreateFacesStripList();
                baseMesh.AddFacesStripWithOffset(meshToAdd.FacesStrip, basemeshPrevVertexCount);
            }

            if (meshToAdd.HasLines)
            {
                if (baseMesh.Lines == null) baseMesh.CreateLineList();
                baseMesh.AddLinesWithOffset(meshToAdd.Lines, basemeshPrevVertexCount);
            }
            // Padded to the base's own vertices, which are not yet joined by the new ones.
            if (baseMesh.TransformIndices8 == null) { baseMesh.CreateTransformIndexList8(baseMesh.Vertices.Count); baseMesh.EnforceArrayLengthMatching(); }
            // Binds each added vertex fully to one transform with weight 1f. For example, a
            // 10-vertex mesh adds 10 entries, all pointing at transformindex.
            for (int i = 0; i < meshToAdd.Vertices.Count; i++)
            {
                baseMesh.AddTransformIndex(transformindex, 1f);
            }
            // Each new vertex uses exactly one influence, so the base count is raised to at least
            // 1 and never lowered.
            baseMesh.MaxTransformIndexCount = System.Math.Max(baseMesh.MaxTransformIndexCount, 1);

            baseMesh.AddVertices(meshToAdd.Vertices);
            baseMesh.EnforceArrayLengthMatching();
        }


        /// <summary>
        /// Assimilate, but rotations are local at the transform.
        /// Applies to all vertices, normals, tangents, etc
        /// </summary>
        public static void Assimilate(Mesh baseMesh, Mesh meshToAdd, Matrix34 transform)
        {
            // Normals use the inverse transpose of transform so they stay perpendicular to
            // surfaces under non-uniform scale. For example, scaling x by 2 scales a normal's x by
            // 0.5 before renormalizing.
            Assimilate(baseMesh, meshToAdd, transform, Matrix34.Transpose(transform.Invert()));
        }

        /// <summary>
        /// Assimilate, but rotations are local at the transform with a fixed normalTransform.
        /// Applies to all vertices, normals, tangents, etc
        /// </summary>
        public static void Assimilate(Mesh baseMesh, Mesh meshToAdd, Matrix34 transform, Matrix34 normalTransform)
        {
            // Skips null meshes and meshes without vertices. This overload carries over normals,
            // the first texture coordinates, tangents, colors and index lists, but not texture
            // coordinate sets two to four or transform indices.
            if (baseMesh == null || meshToAdd == null) return;
            if (!meshToAdd.HasVertices) return;

            if (baseMesh.Vertices == null) baseMesh.CreateVertexList();
            int basemeshPrevVertexCount = baseMesh.Vertices.Count;

            if (meshToAdd.HasNormals)
            {
                if (baseMesh.Normals == null) { baseMesh.CreateNormalList(); baseMesh.EnforceArrayLengthMatching(); }
                foreach (Float3 v in meshToAdd.Normals)
                {
                    // Only the 3x3 part applies, so translation never moves a normal. The result
                    // is renormalized because normalTransform can change its length; for example,
                    // under a uniform scale by 2 the inverse transpose halves it.
                    baseMesh.AddNormal(normalTransform.Transform3x3(v).Normalize());
                }
            }
            if (meshToAdd.HasTextureCoordinates)
            {
                if (baseMesh.TextureCoordinates == null) { baseMesh.CreateTextureCoordinateList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddTextureCoordinates(meshToAdd.TextureCoordinates);
            }

            if (meshToAdd.HasTangents)
            {
                if (baseMesh.Tangents == null) { baseMesh.CreateTangentList(); baseMesh.EnforceArrayLengthMatching(); }
                foreach (Float3 v in meshToAdd.Tangents)
                {
                    // Tangents take the same 3x3 part of normalTransform but are not renormalized,
                    // so any scale in that matrix remains in their length.
                    baseMesh.AddTangent(normalTransform.Transform3x3(v));
                }
            }
            else if (meshToAdd.HasTangentsWithOrientation)
            {
                if (baseMesh.TangentsWithOrientation == null) { baseMesh.CreateTangentWithOrientationList(); baseMesh.EnforceArrayLengthMatching(); }
                foreach (Float4 v in meshToAdd.TangentsWithOrientation)
                {
                    // Only XYZ passes through the matrix; W is carried over unchanged.
                    baseMesh.AddTangentWithOrientation(normalTransform.Transform3x3(v.XYZ).XYZw(v.W));
                }
            }

            if (meshToAdd.HasColors)
            {
                if (baseMesh.Colors == null) { baseMesh.CreateColorList(); baseMesh.EnforceArrayLengthMatching(); }
                baseMesh.AddColors(meshToAdd.Colors);
            }
            if (meshToAdd.HasFaces)
            {
                if (baseMesh.Faces == null) baseMesh.CreateFacesList();
                baseMesh.AddTrianglesWithOffset(meshToAdd.Faces, basemeshPrevVertexCount);
            }

            if (meshToAdd.HasFacesStrip)
            {
                if (baseMesh.FacesStrip == null) baseMesh.CreateFacesStripList();
                baseMesh.AddFacesStripWithOffset(meshToAdd.FacesStrip, basemeshPrevVertexCount);
            }

            if (meshToAdd.HasLines)
            {
                if (baseMesh.Lines == null) baseMesh.CreateLineList();
                baseMesh.AddLinesWithOffset(meshToAdd.Lines, basemeshPrevVertexCount);
            }

            // A transform translating by (1, 0, 0) maps vertex (0, 2, 0) to (1, 2, 0). Positions
            // are appended after the index offsets have used the previous count.
            foreach (Float3 v in meshToAdd.Vertices)
            {
                // Positions take the full transform including translation; direction vectors above
                // use only the 3x3 part.
                baseMesh.AddVertex(transform.Transform(v));
            }
            baseMesh.EnforceArrayLengthMatching();
        }
    }
}
