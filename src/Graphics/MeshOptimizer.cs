/*
 * Merges vertices of a mesh that lie within a position tolerance and also match in the attributes
 * chosen by the comparison options, then builds a new mesh whose triangles, strip indices and
 * lines point at the merged vertices. Optimize first bins every vertex position in a PointLocator
 * spanning the bounding box, then walks the bins. The first unvisited vertex it meets becomes a
 * kept vertex, and every unvisited vertex in the nearby bins that matches it is mapped onto it.
 * Kept vertices are copied with all their attributes in the order they were chosen, and the index
 * lists are rewritten through the resulting map. Meshes that are null, have no vertices, are split
 * into submeshes or have a zero-sized bounding box are returned unchanged.
 */
using System.Collections.Generic;
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
	public class MeshOptimizer 
	{

        /// <summary>
        /// Remove duplicate and unused vertices and indices from a mesh.
        /// </summary>
        /// <param name="mesh">The mesh to optimize.</param>
        /// <param name="inSpatialTolerance">The smallest distance at which vertex positions are treated as different.</param>
        /// <param name="options">Which vertex attributes are compared.</param>
        /// <returns>The optimized mesh, or the input mesh when it cannot be optimized.</returns>
        public static Mesh Optimize(Mesh mesh, double inSpatialTolerance, VertexComparisonOptions options)
        {
            //Note that the spatialtolerance is a hack for now.
            if (mesh == null)
                return null;
            
            // A mesh without vertices has nothing to merge, so the input object itself is returned
            // rather than a copy.
            if (!mesh.HasVertices)
                return mesh;

            //Meshes with submeshes are not optimized
            if (mesh.HasSubMeshes)
                return mesh;

            // The tolerance is at least one millionth of the shortest bounding-box edge: a box
            // whose shortest edge is 2.0 gives 0.000002, so an inSpatialTolerance of 0.001 is
            // larger and is the one used.
            float localPositionTolerance = (float)System.Math.Max(mesh.BoundingBox.GetMinEdgeSize() / 1000000.0, inSpatialTolerance);

            //Prevent zero
            if (localPositionTolerance <= 0.0)
                localPositionTolerance = 0.000001f;

            // The output mesh gets the same set of attribute lists as the input, so the copy loop
            // below can append one entry to each list per kept vertex and keep all lists the same
            // length.
            Mesh outMesh = new Mesh();

            //Turn on all vertex attributes that are available in inMesh
            if (mesh.HasVertices)
                outMesh.CreateVertexList();

            if (mesh.HasNormals)
                outMesh.CreateNormalList();

            if (mesh.HasColors)
                outMesh.CreateColorList();

            if (mesh.HasFaces)
                outMesh.CreateFacesList();

            if (mesh.HasFacesStrip)
                outMesh.CreateFacesStripList();

            if (mesh.HasLines)
                outMesh.CreateLineList();

            // Only one tangent form is carried over; when both are present the plain tangents take
            // precedence, as they do in the copy loop.
            if (mesh.HasTangents)
                outMesh.CreateTangentList();
            else if (mesh.HasTangentsWithOrientation)
                outMesh.CreateTangentWithOrientationList();

            if (mesh.HasTextureCoordinates)
                outMesh.CreateTextureCoordinateList();

            if (mesh.HasTextureCoordinates2)
                outMesh.CreateTextureCoordinateList2();

            if (mesh.HasTextureCoordinates3)
                outMesh.CreateTextureCoordinateList3();

            if (mesh.HasTextureCoordinates4)
                outMesh.CreateTextureCoordinateList4();

            Float3 center = new Float3(mesh.BoundingBox.GetCenter());
            Float3 size = new Float3(mesh.BoundingBox.max - mesh.BoundingBox.min);

            //Legacy code, duplicating no scaling
            double scaledLocalPositionTolerance = mesh.BoundingBox.GetMaxEdgeSize();

            //Prevent degenerate models from causing a zero scale factor
            if (scaledLocalPositionTolerance <= 0)
            {
                // A bounding box whose longest edge is zero or less means there is nothing to
                // merge, and the input mesh is returned as it is.
                return mesh;
            }
            //Merge vertices

            int[] map = new int[mesh.Vertices.Count]; //Map indices from inMesh to mOutputMesh
            // map gives, for each input vertex, the output index of the vertex it was kept as or
            // merged into; vertexList holds the input index of each kept vertex, in output order.
            List<int> vertexList = new List<int>();

            // A vertex is marked as soon as it is kept or merged, so no vertex is kept twice or
            // merged into two different kept vertices.
            bool[] vertexIsUsed = new bool[mesh.Vertices.Count];
            List<PointLocator.Bin> compareBins = new List<PointLocator.Bin>();

            int compareCount = 0, vertexCount = 0;

            PointLocator pointLocator = new PointLocator(mesh.Vertices.Count, mesh.BoundingBox.min, mesh.BoundingBox.max);
            for (int i = 0; i < mesh.Vertices.Count; i++)
            {
                pointLocator.AddPoint(mesh.Vertices[i], i);
            }

            int totalVertices = 0;
            for (int i = 0; i < pointLocator.Bins.Count; i++)
            {
                totalVertices += pointLocator.Bins[i].Points.Count;
            }

            for (int i = 0; i < pointLocator.Bins.Count; i++)
            {
                PointLocator.Bin bin = pointLocator.Bins[i];

                for (int j = 0; j < bin.Points.Count; j++)
                {
                    int idx = bin.Points[j];

                    // Vertices already merged into an earlier kept vertex are skipped here.
                    if (vertexIsUsed[idx])
                        continue;

                    vertexIsUsed[idx] = true;
                    // The output index is the list count before the add, so map values line up
                    // with the order in which the output loop writes vertices.
                    int outVertexSize = vertexList.Count;

                    map[idx] = outVertexSize;
                    vertexList.Add(idx);

                    // GetCompareBins fills compareBins for bin i and this position; only vertices
                    // in those bins are tested against the kept vertex.
                    pointLocator.GetCompareBins(i, mesh.Vertices[idx], compareBins);

                    vertexCount++;

                    for (int k = 0; k < compareBins.Count; k++)
                    {
                        PointLocator.Bin otherBin = compareBins[k];

                        for (int m = 0; m < otherBin.Points.Count; ++m)
                        {
                            int vIdx = otherBin.Points[m];

                            // The kept vertex was marked above, so it is never compared with
                            // itself, and vertices already taken by another kept vertex stay with
                            // that one.
                            if (vertexIsUsed[vIdx])
                                continue;

                            // Both the position tolerance and the attributes selected by options
                            // decide whether vIdx is merged into idx.
                            bool vertexMatches = mesh.CheckVertexMatching(idx, vIdx, localPositionTolerance, options);

                            compareCount++;

                            if (vertexMatches)
                            {
                                map[vIdx] = outVertexSize;
                                vertexIsUsed[vIdx] = true;
                            }
                        }
                    }
                }
            }

            //Output vertices
            for (int i = 0; i < vertexList.Count; i++)
            {
                // vidx is an input index, so every attribute is read from the kept vertex; merged
                // duplicates contribute none of their own values.
                int vidx = vertexList[i];

                if (mesh.HasColors)
                    outMesh.AddColor(mesh.Colors[vidx]);

                if (mesh.HasNormals)
                    outMesh.AddNormal(mesh.Normals[vidx]);

                if (mesh.HasTangents)
                    outMesh.AddTangent(mesh.Tangents[vidx]);
                else if (mesh.HasTangentsWithOrientation)
                    outMesh.AddTangentWithOrientation(mesh.TangentsWithOrientation[vidx]);


                if (mesh.HasVertices)
                    outMesh.AddVertex(mesh.Vertices[vidx]);

                if (mesh.HasTextureCoordinates)
                    outMesh.AddTextureCoordinate(mesh.TextureCoordinates[vidx]);

                if (mesh.HasTextureCoordinates2)
                    outMesh.AddTextureCoordinate2(mesh.TextureCoordinates2[vidx]);

                if (mesh.HasTextureCoordinates3)
                    outMesh.AddTextureCoordinate3(mesh.TextureCoordinates3[vidx]);

                if (mesh.HasTextureCoordinates4)
                    outMesh.AddTextureCoordinate4(mesh.TextureCoordinates4[vidx]);
            }

            //Optimize faces
            if (mesh.HasFaces)
            {
                for (int i = 0; i < mesh.Faces.Count; ++i)
                {
                    // Example: with map[4]=0, map[7]=0 and map[9]=2 the face (4,7,9) becomes
                    // (0,0,2) and is dropped below because two corners coincide.
                    Int3 face = mesh.Faces[i];
                    face.x = map[face.x];
                    face.y = map[face.y];
                    face.z = map[face.z];
                    if (face.x != face.y && face.x != face.z && face.y != face.z)
                        outMesh.AddTriangle(face);
                }
            }

            // Strip indices are remapped one by one without dropping any, so the strip keeps its
            // length even where merged vertices make a triangle degenerate.
            if (mesh.HasFacesStrip)
            {
                foreach (int vert in mesh.FacesStrip)
                    outMesh.AddFacesStrip(map[vert]);
            }

            //Optimize lines
            if (mesh.HasLines)
            {
                for (int i = 0; i < mesh.Lines.Count; ++i)
                {
                    Int2 line = mesh.Lines[i];
                    line.x = map[line.x];
                    line.y = map[line.y];
                    // A line whose two ends merged into one vertex has zero length and is left
                    // out.
                    if (line.x != line.y)
                        outMesh.AddLine(line);
                }
            }

            return outMesh;
        }
    }
}
