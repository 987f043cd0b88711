using Velletra.Base.Core;
using Velletra.Base.Math;
using System.Collections.Generic;
using System.Linq;

namespace Velletra.Base.Graphics
{
	// Mesh operations that apply to the entire Mesh.
	public class MeshOperator
	{
        /// <summary>
        /// Compares squared distances and takes one square root at the end. Only vertex positions
        /// are tested, every pair once, so the cost is the product of the two vertex counts.
        /// </summary>
        public static float GetDistanceBetweenClosestSurfacePoints ( Mesh mesh1, Mesh mesh2 )
        {
            // If either mesh has no vertices this stays at float.MaxValue, and its square root is
            // returned.
            float closestDistSq = float.MaxValue;

            foreach ( Float3 v1 in mesh1.Vertices )
            {
                foreach ( Float3 v2 in mesh2.Vertices )
                {
                    float distSq = Float3.Distance2 ( v1, v2 );
                    if ( distSq < closestDistSq )
                    {
                        closestDistSq = distSq;
                    }
                }
            }

            return ( float ) System.Math.Sqrt ( closestDistSq );
        }

		// The result of this operation is to rebuild the Normals in the Mesh.
		// It does not preserve any of the original normal data.
		public static bool BuildNormals(Mesh mesh, bool leftHanded)
		{
			// Nothing to do if there are no faces.
			if (!mesh.HasAnyFaces)
				return true;

			// We cannot work with triangle strips.
			if (mesh.HasFacesStrip)
				ConvertFromTriangleStrips(mesh);

            // Normals must hold zero before the face sums below, since they are built by adding
            // into each slot.
            if ( !mesh.HasNormals )
            {
                mesh.CreateNormalList ();
                // Array lengths are matched to the vertex count so every vertex index below has a
                // normal slot.
                mesh.EnforceArrayLengthMatching ();
            }
            else
            {
                mesh.EnforceArrayLengthMatching ();
                for ( int i = 0; i < mesh.Normals.Count; ++i )
                    mesh.Normals[i] = Float3.Origin;
            }

            // Gives, for each vertex, the list of faces that use it. The loop below reads it for
            // every vertex index.
            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
			if (vfa == null)
			{
				DebugOutput.Out("graphics", "Failed to build Vertex Face Adjacency. BuildNormals will fail.");
				return false;
			}

			ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh, leftHanded, true);
			if (fn == null)
			{
				DebugOutput.Out("graphics", "Failed to build FaceNormals. BuildNormals will fail.");
				return false;
			}

			// Each vertex normal is the sum of the normals of its faces, then normalized.
			for (int vIndex = 0; vIndex < mesh.Vertices.Count; vIndex++)
			{
                for ( int fIndex = 0; fIndex < vfa.vertexAdjacency[vIndex].faces.Count; fIndex++ )
                    mesh.Normals[vIndex] += fn.faceNormals[vfa.vertexAdjacency[vIndex].faces[fIndex]];

                // A vertex with no faces, or whose face normals cancel out, gets the Y axis
                // instead of a zero-length normal.
                mesh.Normals[vIndex] = mesh.Normals[vIndex].SafeNormalize(Float3.YAxis);
			}

			return true;
		}

		// The result of this operation is to rebuild the Normals in the Mesh.
		// It does not preserve any of the original normal data.
        //
        // BuildFacetedNormals splits faces into their own vertices to create the "facet" appearance.
        // It takes in a crease angle parameter to control which faces are able to be smoothed.
        // A CreaseAngle of Pi/2 will smooth faces between 90 degrees and 270 degrees.
        // A CreaseAngle of Pi/4 will smooth faces between 135 degrees and 225 degrees.
        // A CreaseAngle of 2*Pi will behave the exact same as if BuildNormals was called.
        // A CreaseAngle of 0 will smooth no faces at all. Every face will have unique normals.
        //
        // The further away from 2*Pi you go, the lumpier/bumpier the model will appear as a result.

        public static bool BuildFacetedNormals(Mesh mesh, float creaseangleradians, bool leftHanded)
        {
            // Nothing needs any changes if there are no faces.
            if ( !mesh.HasAnyFaces )
                return true;

            // Smoothing into the infinite thresholds is just going to perfom the regular BuildNormals()
            if ( creaseangleradians > ( float ) System.Math.PI )
                return BuildNormals ( mesh, leftHanded );
            
            // We cannot work with triangle strips.
            if ( mesh.HasFacesStrip )
                ConvertFromTriangleStrips ( mesh );

            // Since we'll be moving around where all the vertices are, we really have no choice but to redo normals as well.

            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency ( mesh );
            if ( vfa == null )
            {
                DebugOutput.Out ( "graphics", "Failed to build Vertex Face Adjacency. BuildNormals will fail." );
                return false;
            }
            
            ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals ( mesh, leftHanded, false );
            if ( fn == null )
            {
                DebugOutput.Out ( "graphics", "Failed to build FaceNormals. BuildNormals will fail." );
                return false;
            }

            // Two face normals join one cluster when their dot product exceeds this cosine. Dot is
            // compared with cosine, so a smaller crease angle gives a higher threshold and fewer
            // merges. An angle of 0 needs a dot above 1, so no faces merge.
            float critcoscos = ( float ) System.Math.Cos ( creaseangleradians );

            // Captured before the loop so vertices added by DuplicateVertex are not visited again.
            int curVertCount = mesh.Vertices.Count;
            for ( int vIndex = 0; vIndex < curVertCount; vIndex++)
            {
                List<List<int> > faceBundles = new List<List<int>> ();
                List<Float3> normalsAvgs = new List<Float3> ();
                
                // A vertex used by no face is left alone.
                if ( vfa.vertexAdjacency[vIndex].faces.Count >= 1 )
                {
                    faceBundles.Add ( new List<int> () );
                    faceBundles[0].Add ( vfa.vertexAdjacency[vIndex].faces[0] );
                    normalsAvgs.Add ( fn.faceNormals[vfa.vertexAdjacency[vIndex].faces[0]] );

                    // A greedy pass in face order: each face joins the first cluster whose running
                    // average is within the crease angle. The result therefore depends on the
                    // order of the adjacency list.
                    for ( int fIndex = 1; fIndex < vfa.vertexAdjacency[vIndex].faces.Count; fIndex++ )
                    {
                        bool isCluster = false; // Did we find a matching cluster to put this face in?
                        for ( int clusterIndex = 0; clusterIndex < faceBundles.Count && !isCluster; ++clusterIndex )
                        {
                            if ( Float3.Dot ( normalsAvgs[clusterIndex], fn.faceNormals[vfa.vertexAdjacency[vIndex].faces[fIndex]] ) > critcoscos)
                            {
                                faceBundles[clusterIndex].Add ( vfa.vertexAdjacency[vIndex].faces[fIndex] );
                                // This is a running mean, renormalized each time. For example,
                                // with 3 faces in the cluster the old average is weighted 2/3 and
                                // the new face normal 1/3.
                                normalsAvgs[clusterIndex] = Float3.Normalize ( normalsAvgs[clusterIndex] * ( ( faceBundles[clusterIndex].Count - 1.0f ) / faceBundles[clusterIndex].Count ) + fn.faceNormals[vfa.vertexAdjacency[vIndex].faces[fIndex]] * ( 1.0f / faceBundles[clusterIndex].Count ) );
                                isCluster = true;
                            }
                        }

                        if ( !isCluster )
                        {
                            // If it didnt get clustered with anything, make a new cluster.
                            faceBundles.Add ( new List<int >() );
                            faceBundles[faceBundles.Count - 1].Add ( vfa.vertexAdjacency[vIndex].faces[fIndex] );
                            normalsAvgs.Add ( fn.faceNormals[vfa.vertexAdjacency[vIndex].faces[fIndex]] );
                        }
                    }
                    
                    // The first bundle keeps the original vertex. Each other bundle gets its own
                    // copy, and its faces are repointed to it, so their normals are no longer
                    // shared.
                    if ( faceBundles.Count > 1 )
                    {
                        for ( int bundle = 1; bundle < faceBundles.Count; ++bundle )
                        {
                           int newVertex = mesh.DuplicateVertex ( vIndex );
                            for ( int faceIndex = 0; faceIndex < faceBundles[bundle].Count; ++faceIndex )
                                mesh.ChangeFaceVertex ( faceBundles[bundle][faceIndex], vIndex, newVertex );
                        }
                }
                }
            }

            // Smoothing now happens only inside each bundle, because bundles no longer share a
            // vertex.
            BuildNormals ( mesh, leftHanded );

            return true;
		}

		// The result of this operation is to build new Faces in the Mesh by checking the Normal direction of every Face.
		// It will flip any Faces that it finds that have the opposite winding order that the Vertex Normals indicate they should have.
		public static bool FixFaceWindingNormals(Mesh mesh, bool leftHanded)
		{
			// Nothing to do if there are no faces or adjacent to vertex normals.
			if (!mesh.HasAnyFaces || !mesh.HasVertices || !mesh.HasNormals)
				return true;

			// We cannot work with triangle strips.
			if (mesh.HasFacesStrip)
				ConvertFromTriangleStrips(mesh);

			ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh, leftHanded, false);
			if (fn == null)
			{
				DebugOutput.Out("graphics", "Failed to build FaceNormals. FixFaceWindingNormals will fail.");
				return false;
			}

			for (int faceIndex = 0; faceIndex < fn.faceNormals.Count; faceIndex++)
			{
                // Each vertex normal that points away from this face's normal is negated. A vertex
                // shared by faces that disagree ends up matching the last face that touches it.
                int[] faceVert = { mesh.Faces[faceIndex].x, mesh.Faces[faceIndex].y, mesh.Faces[faceIndex].z};

                foreach ( int vindex in faceVert )
                {
                    if ( Float3.Dot ( fn.faceNormals[faceIndex], mesh.Normals[vindex] ) < 0 )
                        mesh.Normals[vindex] = -mesh.Normals[vindex];
                }

			}

			return true;
		}

		// Merges vertices that match in position, ignoring normals and texture coordinates.
		public static Mesh CollapseFacetedVertices(Mesh mesh)
		{
			if (!mesh.HasAnyFaces)
				return mesh;

			if (!mesh.HasVertices)
				return mesh;

			if (mesh.HasFacesStrip)
				ConvertFromTriangleStrips(mesh);

			// Positions closer than 0.0001 are treated as the same vertex, whatever their normals
			// and texture coordinates.
			return MeshOptimizer.Optimize(mesh, 0.0001f, VertexComparisonOptions.IgnoreNormalsAndTexCoords);
		}

		// This only works with Triangle Lists.
		// If the Mesh has Triangle Strips these will first be converted to Triangle Lists before building the tangents.
		public static bool BuildTangentsFromUVs(Mesh mesh)
		{
			// Nothing to do if there are no faces.
			if (!mesh.HasAnyFaces)
				return true;

			// We cannot work with triangle strips.
			if (mesh.HasFacesStrip)
				ConvertFromTriangleStrips(mesh);

            if ( !mesh.HasTangents )
                mesh.CreateTangentList ();
            // Tangents are written per vertex below, so the list must be as long as the vertex
            // list.
            mesh.EnforceArrayLengthMatching ();

            ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);
			if (vfa == null)
			{
				DebugOutput.Out("graphics", "Failed to build Vertex Face Adjacency. BuildTangentsFromUVs will fail.");
				return false;
			}

			for (int vIndex = 0; vIndex < mesh.Vertices.Count; vIndex++)
			{
				Float3 averageTangent = Float3.Origin;
				for (int fIndex = 0; fIndex < vfa.vertexAdjacency[vIndex].faces.Count; fIndex++)
				{
					// http://www.terathon.com/code/tangent.html

					Int3 face = mesh.Faces[vfa.vertexAdjacency[vIndex].faces[fIndex]];

					Float3 v1 = mesh.Vertices[face.x];
					Float3 v2 = mesh.Vertices[face.y];
					Float3 v3 = mesh.Vertices[face.z];

					Float2 w1 = mesh.TextureCoordinates[face.x];
					Float2 w2 = mesh.TextureCoordinates[face.y];
					Float2 w3 = mesh.TextureCoordinates[face.z];

					Float3 q1 = v2 - v1;
					Float3 q2 = v3 - v1;

					Float2 uv1 = w2 - w1;
					Float2 uv2 = w3 - w1;

					// This is the inverse of the UV-space area of the triangle. If the triangle's
					// UVs are collinear, the divisor is zero and r is infinite.
					float r = 1.0f / (uv1.X * uv2.Y - uv1.Y * uv2.X);

					Float3 triTangent = (uv2.Y * q1 - uv1.Y * q2);

					// Twice the triangle's area. Scaling by it weights larger faces more in the
					// vertex average.
					float localNormalLength = Float3.Cross(q1, q2).Magnitude();
					Float3 ta = (triTangent * localNormalLength) * r;

					// Subtracted, so the sign of the stored tangent is the reverse of triTangent *
					// r.
					averageTangent -= ta;
				}

				if (averageTangent.Magnitude2() > 0)
					mesh.Tangents[vIndex] = averageTangent.Normalize();
			}

			return true;
		}

		// Some loaders like to reorder vertices in order to optimise them for the GPU.
		// This causes some models to have vertex normals that point in the opposite direction that they should be facing.
		// Use this to detect which normals face into the model and then flip them.
		public static void MakeFaceNormalsAndVertexNormalsConsistent(Mesh mesh, bool leftHanded)
		{
			if (mesh == null)
				return;

			if (!mesh.HasAnyFaces)
				return;

			if (!mesh.HasNormals)
				return;

			ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh, leftHanded, false);
            // The adjacency result is used without a null check.
            ConnectivityMesh.VertexFaceAdjacency vsa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);

			for (int vi = 0; vi < mesh.Vertices.Count; vi++)
			{
				Float3 vn = mesh.Normals[vi];

				bool outFacing = false;
				bool inFacing = false;

				foreach (int fi in vsa.vertexAdjacency[vi].faces)
				{
					// A dot product of exactly 0 counts as facing inward.
					if (Float3.Dot(vn, fn.faceNormals[fi]) > 0)
						outFacing = true;
					else
						inFacing = true;
				}

				// A normal is flipped only when it disagrees with every adjacent face. Mixed
				// cases, and vertices with no faces, are left as they are.
				if (inFacing && !outFacing)
					mesh.Normals[vi] = -vn;
			}
		}

		// Swaps index 1 and 2 of every Face. Changes Faces from facing one way to facing the opposite way.
		public static void FlipAllFaces(Mesh mesh)
		{
			if (mesh == null)
				return;

			if (mesh.HasFaces)
			{
				for (int i = 0; i < mesh.Faces.Count; i++)
				{
					// Swapping the last two indices reverses the winding. The first index stays
					// first.
					mesh.Faces[i] = new Int3(mesh.Faces[i].x, mesh.Faces[i].z, mesh.Faces[i].y);
				}
			}

			// Putting the first index in again shifts the odd/even parity of every later triangle.
			// For example, a,b,c,d gives (a,b,c),(b,d,c). After the insert, a,a,b,c,d gives a
			// degenerate (a,a,b), then (a,c,b),(b,c,d), so every winding is reversed.
			if (mesh.HasFacesStrip)
				mesh.FacesStrip.Insert(0, mesh.FacesStrip[0]);
		}

		// Performs both FlipAllFaces() and FlipNormals()
		public static void FlipAllFacesAndNormals(Mesh mesh)
		{
			if (mesh == null)
				return;

			if (mesh.HasFaces)
			{
				for (int i = 0; i < mesh.Faces.Count; i++)
				{
					mesh.Faces[i] = new Int3(mesh.Faces[i].x, mesh.Faces[i].z, mesh.Faces[i].y);
				}
			}

			if (mesh.HasFacesStrip)
				mesh.FacesStrip.Insert(0, mesh.FacesStrip[0]);

			if (mesh.HasNormals)
			{
				for (int i = 0; i < mesh.Normals.Count; i++)
				{
					mesh.Normals[i] = -mesh.Normals[i];
				}
			}
		}

		// Reverses all normals on the Mesh.
		public static void FlipNormals(Mesh mesh)
		{
			if (mesh == null)
				return;

			if (!mesh.HasNormals)
				return;

			for (int i = 0; i < mesh.Normals.Count; i++)
			{
				mesh.Normals[i] = -mesh.Normals[i];
			}
		}

		// Returns number of faces facing AWAY from the center of the mesh.
		public static int GetCountOfFacesFacingAwayFromCenter(Mesh mesh, bool leftHanded)
		{
			if (mesh == null)
				return 0;

			if (!mesh.HasFaces)
				return 0;

			// The centre of the bounding box is used, not the centroid, and the test uses only the
			// face's first vertex.
			Float3 aabbCenter = mesh.BoundingBox.GetCenter();

			ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh, leftHanded, false);

			int count = 0;

			for (int fi = 0; fi < mesh.Faces.Count; fi++)
			{
				// A positive dot means the face normal points away from the centre.
				if (Float3.Dot(mesh.Vertices[mesh.Faces[fi].x] - aabbCenter, fn.faceNormals[fi]) > 0)
					count++;
			}

			return count;
		}

		// Return a mirrored copy.
		public static Mesh GetReflection(Mesh mesh, Plane planeOfSymmetry)
		{
			// A reflection reverses handedness. Vertices and normals are mirrored here, and the
			// winding is flipped below so faces keep pointing outward.
			Matrix34 flip = planeOfSymmetry.BuildFlipMatrix();

			Mesh reflMesh = mesh.Clone() as Mesh;

			if (mesh.HasVertices)
			{
				for (int i = 0; i < mesh.Vertices.Count; i++)
				{
					reflMesh.Vertices[i] = flip.Transform(mesh.Vertices[i]);
				}
				reflMesh.RecomputeBounds();
			}

			if (mesh.HasNormals)
			{
				for (int i = 0; i < mesh.Normals.Count; i++)
				{
					// Only the 3x3 part is applied to normals, so no translation is added.
					reflMesh.Normals[i] = flip.Transform3x3(mesh.Normals[i]);
				}
			}

			FlipAllFaces(reflMesh);

			return reflMesh;
		}

		// This will search our Mesh, finding the predominant plane of the Mesh to return.
		public static Plane SearchMeshForCommonPlane(Mesh mesh)
		{
			if (mesh == null || !mesh.HasVertices || !mesh.HasAnyFaces)
				return Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin);

			// Need normals, sign-direction doesn't matter.
			ConnectivityMesh.FaceNormals fn = ConnectivityMesh.GenerateFaceNormals(mesh, false, false);

			// The result is an area-weighted average of per-face planes. Both normal and distance
			// are summed with area weights, then divided by the total area.
			Plane predominateplane = new Plane();
			predominateplane.Distance = 0;
			predominateplane.Normal = Float3.Origin;

			float totalArea = 0.0f;
			int facesOffsetForFacesStrip = 0;

			if (mesh.HasFaces)
			{
				for (int fIndex = 0; fIndex < mesh.Faces.Count; fIndex++)
				{
					Float3 normal = fn.faceNormals[fIndex];
					Float3 pos = mesh.Vertices[mesh.Faces[fIndex].x];

					Float3 v1 = mesh.Vertices[mesh.Faces[fIndex].y] - mesh.Vertices[mesh.Faces[fIndex].x];
					Float3 v2 = mesh.Vertices[mesh.Faces[fIndex].z] - mesh.Vertices[mesh.Faces[fIndex].x];

					float localArea = Float3.Cross(v1, v2).Magnitude() * 0.5f;

					Plane pln = Plane.FromNormalAndPoint(normal, pos);

					predominateplane.Distance += pln.Distance * localArea;
					predominateplane.Normal += pln.Normal * localArea;

					totalArea += localArea;
				}

				// Normals for strip triangles come after those of the list faces, so strip indices
				// are offset by the list face count.
				facesOffsetForFacesStrip = mesh.Faces.Count;
			}

			if (mesh.HasFacesStrip)
			{
				List<Int3> expandedstrip = BuildFacesFromFacesStrip(mesh.FacesStrip);

				for (int fIndex = 0; fIndex < expandedstrip.Count; fIndex++)
				{
					Float3 normal = fn.faceNormals[fIndex + facesOffsetForFacesStrip];
					Float3 pos = mesh.Vertices[expandedstrip[fIndex].x];

					Float3 v1 = mesh.Vertices[expandedstrip[fIndex].y] - mesh.Vertices[expandedstrip[fIndex].x];
					Float3 v2 = mesh.Vertices[expandedstrip[fIndex].z] - mesh.Vertices[expandedstrip[fIndex].x];

					float localArea = Float3.Cross(v1, v2).Magnitude() * 0.5f;

					Plane pln = Plane.FromNormalAndPoint(normal, pos);

					predominateplane.Distance += pln.Distance * localArea;
					predominateplane.Normal += pln.Normal * localArea;

					totalArea += localArea;
				}
			}

			predominateplane.Distance *= 1.0f / totalArea;
			predominateplane.Normal *= 1.0f / totalArea;

			// The weighted sum of unit normals is shorter than 1 when faces disagree, so it is
			// normalized again.
			predominateplane.Normal = predominateplane.Normal.Normalize();

			return predominateplane;
		}

        // Appends a transformed copy of a Mesh onto the Mesh.
        // Used for when you want to merge multiple meshes into one mesh.
		public static Mesh ApplyTransformAndMerge(Mesh mesh, Matrix34 transform)
		{
			// The copy is transformed so the input's own vertices stay unchanged until Assimilate
			// appends the copy.
			Mesh copy = mesh.Clone() as Mesh;
			copy.Transform(transform);

            MeshCombiner.Assimilate(mesh, copy);
            // The same instance passed in is returned, now holding both sets of geometry.
            return mesh;
		}

		// Not Tested
		public static Mesh ConvertToTriangleStrips(Mesh mesh)
		{
			// Nothing we can do to mesh.
			if (!mesh.HasFaces || mesh.HasFacesStrip)
				return mesh;

			// Better not to do anything to meshes with submeshes
			if (mesh.HasSubMeshes)
				return mesh;

			// The conversion works on a clone. The caller's mesh keeps its triangle list.
			mesh = mesh.Clone() as Mesh;

			List<int> stripeIndexes = new List<int>();

			ConnectivityMesh.VertexFaceAdjacency vfa = ConnectivityMesh.GenerateVertexFaceAdjacency(mesh);

			OrderedSelectionIntSet remainingFaces = new OrderedSelectionIntSet();
			// Holds every face index that is not yet in a strip. Strips are built until it is
			// empty.
			remainingFaces.InsertRange(0, mesh.Faces.Count - 1);

			int numDegenerateTriangles = 0;
			int totalLinkedFaces = 0;
			int findStripsCalled = 0;
			while (remainingFaces.GetRemainingCount() > 0)
			{
				int firstFace = remainingFaces.SelectRandom();

				List<int>[] strips = new List<int>[3];
				List<int>[] linkedFaces = new List<int>[3];

				// When the output so far has an odd length, the next strip starts at odd parity,
				// so its winding has to be reversed.
				bool reversedPath = ((stripeIndexes.Count % 2) == 1) && (stripeIndexes.Count != 0);

				int bestStripIndex = -1;
				int bestStripFaceCount = -1;
				// Which is the longest strip we can build for this face given each rotation of vertex indices in its face. 0, 1, 2
				for (int rotation = 0; rotation < 3; rotation++)
				{
					// Each of the three starting rotations is tried, and the one that links the
					// most faces is kept.
					FindStripPath(mesh, firstFace, rotation, reversedPath, vfa, remainingFaces, out strips[rotation], out linkedFaces[rotation]);
					if (linkedFaces[rotation].Count > bestStripFaceCount)
					{
						bestStripIndex = rotation;
						bestStripFaceCount = linkedFaces[rotation].Count;
					}
				}

				totalLinkedFaces += strips[bestStripIndex].Count;
				findStripsCalled++;

				// Tris > 1 means that we arent in the first strip. We need to add degenerate triangles.
				if (stripeIndexes.Count > 0)
				{
					// Repeating the last index and the next strip's first index makes triangles
					// with zero area that join two strips. BuildFacesFromFacesStrip drops these.
					stripeIndexes.Add(stripeIndexes[stripeIndexes.Count - 1]);
					stripeIndexes.Add(strips[bestStripIndex][0]);
					numDegenerateTriangles += 2;
				}

				foreach (int i in strips[bestStripIndex])
				{
					stripeIndexes.Add(i);
				}

				foreach (int ii in linkedFaces[bestStripIndex])
				{
					remainingFaces.Remove(ii);
				}
			}

			DebugOutput.Out("graphics", "Tri Stripping: ");
			DebugOutput.Out("graphics", "  " + ((mesh.Faces.Count * 3).ToString() + " indices becomes " + stripeIndexes.Count.ToString() + " stripped indices."));
			DebugOutput.Out("graphics", "  Created " + (numDegenerateTriangles.ToString() + " degenerate triangles."));
			// Integer division, so the average is truncated.
			DebugOutput.Out("graphics", "  Average strip face length: " + ((totalLinkedFaces / findStripsCalled).ToString() + "."));

			mesh.ClearFaces();
			mesh.CreateFacesStripList(stripeIndexes);

			return mesh;
		}

		public static void FindStripPath(Mesh mesh, int startFace, int rotation, bool reversedPath, ConnectivityMesh.VertexFaceAdjacency vfa, OrderedSelectionIntSet remainingFaces, out List<int> strip, out List<int> faces)
		{
			strip = new List<int>();
			faces = new List<int>();

			// Faces are added to the strip by walking backward from the start face, then forward
			// from where the backward walk stopped.
			Int3 beginFaceIndices = mesh.Faces[startFace];
			faces.Add(startFace);

			if (reversedPath)
			{
				// add degenerate triangles and then flip triangle winding here
				beginFaceIndices = new Int3(beginFaceIndices.x, beginFaceIndices.z, beginFaceIndices.y);
			}

			Int3 rot = new Int3();

			switch (rotation)
			{
				case 0: rot = new Int3(beginFaceIndices.x, beginFaceIndices.y, beginFaceIndices.z);
					break;
				case 1: rot = new Int3(beginFaceIndices.y, beginFaceIndices.z, beginFaceIndices.x);
					break;
				case 2: rot = new Int3(beginFaceIndices.z, beginFaceIndices.x, beginFaceIndices.y);
					break;
			}

			strip.Add(rot.x);
			strip.Add(rot.y);
			strip.Add(rot.z);

			// go backward
			int backIndex = 0;
			// Caps the backward walk at 1000 steps.
			int safetyValveCount = 1000;
			while (safetyValveCount-- > 0)
			{
				// even == false : true
				// odd == true : false
				// based on istriangleList / reversedPath

				bool trisUsingOrder = ((backIndex % 2) == 1) ^ reversedPath;

				int dirtyVisualOrderlessNewVertexIndex = -1;
				int orderedFaceIndex = -1;

				if (trisUsingOrder) // tris == 1
					orderedFaceIndex = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[0], strip[1], vfa, out dirtyVisualOrderlessNewVertexIndex);
				else // tris == 0
					orderedFaceIndex = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[1], strip[0], vfa, out dirtyVisualOrderlessNewVertexIndex);

				// Exit if there's no link or its already used
				if (orderedFaceIndex == -1 || !remainingFaces.Contains(orderedFaceIndex) || faces.Contains(orderedFaceIndex))
					break;

				// Prepending shifts the window. The new vertex becomes the strip's first index.
				strip[2] = strip[1];
				strip[1] = strip[0];
				strip[0] = dirtyVisualOrderlessNewVertexIndex;
				faces.Add(orderedFaceIndex);
				startFace = orderedFaceIndex;

				backIndex++;
			}


			// The forward walk starts again from the last face reached going back, so its list of
			// used faces restarts with only that face.
			faces.Clear();
			faces.Add(startFace);

			// go forward
			while (true)
			{
				// stripverts.count == 3 : true
				// stripverts.count == 4 : false
				// based on istriangleList / reversedPath

				bool trisUsingOrder = ((strip.Count % 2) == 1) ^ reversedPath;

				int dirtyVisualOrderlessNewVertexIndex = -1;
				int orderedFaceIndex = -1;

				if (trisUsingOrder) // tris == 1
					orderedFaceIndex = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[strip.Count - 1], strip[strip.Count - 2], vfa, out dirtyVisualOrderlessNewVertexIndex);
				else // tris == 0
					orderedFaceIndex = ConnectivityMesh.FindOrderedSharedFace(mesh, strip[strip.Count - 2], strip[strip.Count - 1], vfa, out dirtyVisualOrderlessNewVertexIndex);

				// Exit if there's no link or its already used
				if (orderedFaceIndex == -1 || !remainingFaces.Contains(orderedFaceIndex) || faces.Contains(orderedFaceIndex))
					break;

				strip.Add(dirtyVisualOrderlessNewVertexIndex);
				faces.Add(orderedFaceIndex);
			}

			// An odd number of prepends would change the parity of the strip's first triangle.
			// Repeating the first index restores it.
			if (backIndex % 2 == 1)
				strip.Insert(0, strip[0]);
		}


		// Useless function as its an abstracted version of a for loop.
		public static void ConvertToNaiveTriangleStrips(Mesh mesh)
		{
			if (!mesh.HasFaces)
				return;

			// Better not to do anything to meshes with submeshes
			if (mesh.HasSubMeshes)
				return;

			List<int> stripeIndexes = new List<int>();
			bool tris = false;
			// Each face becomes 5 indices, joined by repeats, and the order of y and z alternates
			// to match the strip's parity. For example, 4 faces become 20 indices.
			foreach (Int3 face in mesh.Faces)
			{
				stripeIndexes.Add(face.x);
				stripeIndexes.Add(face.x);
				if (tris)
				{
					stripeIndexes.Add(face.y);
					stripeIndexes.Add(face.z);
					stripeIndexes.Add(face.z);
				}
				else
				{
					stripeIndexes.Add(face.z);
					stripeIndexes.Add(face.y);
					stripeIndexes.Add(face.y);
				}
				tris = !tris;
			}

			mesh.ClearFaces();
			mesh.CreateFacesStripList(stripeIndexes);
		}


		// Convert from Triangle Strip Faces back to Triangle Faces
		public static void ConvertFromTriangleStrips(Mesh mesh)
		{
			if (!mesh.HasFacesStrip)
				return;

			// Strips are expanded to list triangles, and any degenerate joiners are dropped.
			List<Int3> convertedFacesList = BuildFacesFromFacesStrip(mesh.FacesStrip);

			mesh.ClearFacesStrip();
			mesh.CreateFacesList();
			mesh.AddTriangles(convertedFacesList);
		}


		public static List<Int3> BuildFacesFromFacesStrip(List<int> facesstrip)
		{
			List<Int3> faces = new List<Int3>();

			for (int i = 2; i < facesstrip.Count; i++)
			{
				// Odd positions swap the last two indices so every triangle keeps the same
				// winding. For example, 0,1,2,3 gives (0,1,2),(1,3,2).
				if (i % 2 == 0)
				{
					Int3 newFace = new Int3(facesstrip[i - 2], facesstrip[i - 1], facesstrip[i]);

					// never append degenerate triangles
					if (newFace.x != newFace.y && newFace.x != newFace.z && newFace.y != newFace.z)
					{
						faces.Add(newFace);
					}
				}
				else
				{
					Int3 newFace = new Int3(facesstrip[i - 2], facesstrip[i], facesstrip[i - 1]);

					// never append degenerate triangles
					if (newFace.x != newFace.y && newFace.x != newFace.z && newFace.y != newFace.z)
					{
						faces.Add(newFace);
					}
				}
			}

			return faces;
		}



		// Some parameters need to follow in the right format for skinning.
		// This mesh must contain: Transform Indices and Weights.
		// Watch out for Skinning usage vs normal usage of Inverse Transpose.
		// https://stackoverflow.com/questions/4136956/skinning-incorrect-normals - one normal must follow skinJointMatrices, the other must be the inverse transposed.
		public static Mesh ProjectSkinningTransform(Mesh mesh, Matrix34[] skinJointMatrices)
		{
			// Build Shared Stuff - Return this to the caller if calling in a loop.
			Matrix34[] SkinningInverseTransposedMatrices = skinJointMatrices.Select((m) => 
				{ return Matrix34.Invert(Matrix34.Transpose(m)); }).ToArray();
				
			// Projection
			Mesh expandedMesh = new Mesh();

			// Matching Vertex, Normal, and Tangent Lists
			expandedMesh.CreateVertexList(mesh.Vertices.Count);
			// The output lists are sized to the vertex count, and vertices are appended in order,
			// so indices match the source mesh.
			expandedMesh.CreateNormalList(mesh.Vertices.Count);
			if (mesh.HasTangents)
				expandedMesh.CreateTangentList(mesh.Vertices.Count);

			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				Float3 v, n, t;
				ProjectSkinnedVertex(mesh, skinJointMatrices, i, out v, out n, out t);
				
				expandedMesh.AddVertex(v);
				expandedMesh.AddNormal(n);
				if (mesh.HasTangents)
					expandedMesh.AddTangent(t);
			}

			// Matching Color List
			if (mesh.HasColors)
			{
				expandedMesh.CreateColorList(mesh.Colors.Count);
				// Faces, strips, lines and texture coordinates are copied unchanged. Only
				// positions, normals and tangents are skinned.
				expandedMesh.AddColors(mesh.Colors);
			}
			
			// Unchanging. Cannot have faceStrip nor Faces, must have one or the other (Triangles or Triangle Strips)
			if (mesh.HasFaces)
			{
				expandedMesh.CreateFacesList(mesh.Faces.Count);
				expandedMesh.AddTriangles(mesh.Faces);			
			}

			if (mesh.HasFacesStrip)
			{
				expandedMesh.CreateFacesStripList(mesh.FacesStrip);
			}

			
			// Optional.
			if (mesh.HasLines)
			{
				expandedMesh.CreateLineList();
				expandedMesh.AddLines(mesh.Lines);
			}

			// Optional.
			if (mesh.HasTextureCoordinates)
			{
				expandedMesh.CreateTextureCoordinateList(mesh.TextureCoordinates.Count);
				expandedMesh.AddTextureCoordinates(mesh.TextureCoordinates);
			}

			// Optional.
			if (mesh.HasTextureCoordinates2)
			{
				expandedMesh.CreateTextureCoordinateList2(mesh.TextureCoordinates2.Count);
				expandedMesh.AddTextureCoordinates2(mesh.TextureCoordinates2);
			}

			// Optional.
			if (mesh.HasTextureCoordinates3)
			{
				expandedMesh.CreateTextureCoordinateList3(mesh.TextureCoordinates3.Count);
				expandedMesh.AddTextureCoordinates3(mesh.TextureCoordinates3);
			}

			// Optional.
			if (mesh.HasTextureCoordinates4)
			{
				expandedMesh.CreateTextureCoordinateList4(mesh.TextureCoordinates4.Count);
				expandedMesh.AddTextureCoordinates4(mesh.TextureCoordinates4);
			}

			return expandedMesh;
		}

		public static void ProjectSkinnedVertex(Mesh mesh, Matrix34[] skinJointMatrices, int vi, out Float3 v, out Float3 n, out Float3 t)
		{
			v = Float3.Origin;
			n = Float3.Origin;
			t = Float3.Origin;

			// Without transform indices the outputs stay at the origin, and the vertex collapses
			// there.
			if (!mesh.HasTransformIndices)
				return;

			// Accumulate weighted indices.
			for (int twi = 0; twi < mesh.MaxTransformIndexCount; twi++)
			{
				short transformIndex = 0;

				if (mesh.TransformIndices8 != null)
				{
					byte index = mesh.TransformIndices8[vi][twi];
					// The maximum value of the index type marks a slot with no joint, and that
					// slot is skipped.
					if (index == byte.MaxValue)
						continue;
					transformIndex = index;
				}
				else if (mesh.TransformIndices16 != null)
				{
					transformIndex = mesh.TransformIndices16[vi][twi];
					if (transformIndex == short.MaxValue)
						continue;
				}

				float transformWeight = 0.0f;
				if (mesh.TransformWeights != null)
					transformWeight = Colors.ByteToFloat(mesh.TransformWeights[vi][twi]);
				else if (mesh.TransformWeightsF != null)
					transformWeight = mesh.TransformWeightsF[vi][twi];

				// The positions are linearly blended by weight. Weights that do not sum to 1 scale
				// the result.
				v += skinJointMatrices[transformIndex].Transform(mesh.Vertices[vi]) * transformWeight;
				n += skinJointMatrices[transformIndex].Transform3x3(mesh.Normals[vi]) * transformWeight;
				if (mesh.HasTangents)
					t += skinJointMatrices[transformIndex].Transform3x3(mesh.Tangents[vi]) * transformWeight;
				else if (mesh.HasTangentsWithOrientation)
					t += skinJointMatrices[transformIndex].Transform3x3(mesh.TangentsWithOrientation[vi].XYZ) * transformWeight * mesh.TangentsWithOrientation[vi].W;
			}

			// Blending shortens the vectors, so normals are normalized again. Tangents are
			// normalized only in the plain tangent case.
			n = n.Normalize();
			if (mesh.HasTangents)
				t = t.Normalize();
		}

        public static RunningStatistics CalculateTriangleAreaStatistics ( Mesh m )
        {
            if ( m == null || ! m.HasAnyFaces )
                return null;

            RunningStatistics runningstats = new RunningStatistics();
            // Strip triangles count as well, after the plain faces.
            var faces = m.HasFaces ? new List<Int3> ( m.Faces ) : new List<Int3> ();
            if ( m.HasFacesStrip ) faces.AddRange ( BuildFacesFromFacesStrip ( m.FacesStrip ) );

            for ( int j = 0; j < faces.Count; j++ )
            {
                Float3 p1 = m.Vertices[faces[j].x];
                Float3 p2 = m.Vertices[faces[j].y];
                Float3 p3 = m.Vertices[faces[j].Z];
                // Half the magnitude of the cross product is the triangle area. For example,
                // corners (0,0,0), (2,0,0) and (0,3,0) give 6 * 0.5 = 3.
                float triArea = ( Float3.Cross ( p2 - p1, p3 - p1 ).Magnitude () * 0.5f );

                runningstats.Present ( triArea );
            }

            return runningstats;
        }

	}
}
