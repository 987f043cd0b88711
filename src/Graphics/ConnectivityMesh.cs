using System;
using System.Collections.Generic;

using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
	/// <summary>
	/// A class to store the connectivity of a mesh: it stores the adjacency of the vertices (i.e. which vertices are part of the face as well), the incidency of the vertices (which faces are part of the vertex) and, for mesh operations, the face normals.
	/// </summary>
	public class ConnectivityMesh
	{
		/// <summary>
		/// For each vertex the list of member vertices adjacent to the vertex.
		/// </summary>
		public class VertexVertexAdjacencyList
		{
			public List<int> vertices = new List<int>(); 
		}
		/// <summary>
		/// Indexed by vertex; each entry lists distinct neighbours sharing a face with that vertex.
		/// </summary>
		public class VertexVertexAdjacency
		{
			public List<VertexVertexAdjacencyList> vertexAdjacency = new List<VertexVertexAdjacencyList>();
		}
		/// <summary>
		/// For each vertex.
		/// </summary>
		public class VertexFaceAdjacencyList
		{
			public List<int> faces = new List<int>();
		}
		/// <summary>
		/// Indexed by vertex; each entry lists indices of faces using the vertex. Indexed faces
		/// come first, then strip faces offset by the indexed face count.
		/// </summary>
		public class VertexFaceAdjacency
		{
			public List<VertexFaceAdjacencyList> vertexAdjacency = new List<VertexFaceAdjacencyList>();
		}
		public class SingleFaceAdjacency
		{
			public Int3 Faces;
		}
		public class FaceFaceAdjacency
		{
			public List<SingleFaceAdjacency> FaceAdjacency = new List<SingleFaceAdjacency>();
		} //!< FaceFaceAdjacency: each face is adjacent to three other faces: first member of this adjacency indicates the face directly connected to the first edge, second member with the second edge and third member with the third edge.
		public class FaceNormals
		{
			public List<Float3> faceNormals = new List<Float3>(); 
		}

		/// <summary>
		/// Returns null when the mesh has no faces or no vertices. Face indices must be valid
		/// vertex indices.
		/// </summary>
		public static VertexVertexAdjacency GenerateVertexVertexAdjacency(Mesh mesh)
		{
			if (!mesh.HasAnyFaces || !mesh.HasVertices)
				return null;

			VertexVertexAdjacency vva = new VertexVertexAdjacency();

			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				vva.vertexAdjacency.Add(new VertexVertexAdjacencyList());
			}

			if (mesh.HasFaces)
			{
				for (int i = 0; i < mesh.Faces.Count; i++)
				{
					// Contains keeps each neighbour list free of duplicates when edges are shared
					// by several faces, at linear cost per check.
					if (!vva.vertexAdjacency[mesh.Faces[i].x].vertices.Contains(mesh.Faces[i].y))
						vva.vertexAdjacency[mesh.Faces[i].x].vertices.Add(mesh.Faces[i].y);
					if (!vva.vertexAdjacency[mesh.Faces[i].x].vertices.Contains(mesh.Faces[i].z))
						vva.vertexAdjacency[mesh.Faces[i].x].vertices.Add(mesh.Faces[i].z);

					if (!vva.vertexAdjacency[mesh.Faces[i].y].vertices.Contains(mesh.Faces[i].x))
						vva.vertexAdjacency[mesh.Faces[i].y].vertices.Add(mesh.Faces[i].x);
					if (!vva.vertexAdjacency[mesh.Faces[i].y].vertices.Contains(mesh.Faces[i].z))
						vva.vertexAdjacency[mesh.Faces[i].y].vertices.Add(mesh.Faces[i].z);

					if (!vva.vertexAdjacency[mesh.Faces[i].z].vertices.Contains(mesh.Faces[i].x))
						vva.vertexAdjacency[mesh.Faces[i].z].vertices.Add(mesh.Faces[i].x);
					if (!vva.vertexAdjacency[mesh.Faces[i].z].vertices.Contains(mesh.Faces[i].y))
						vva.vertexAdjacency[mesh.Faces[i].z].vertices.Add(mesh.Faces[i].y);
				}
			}

			// Strip triangles are expanded and added to the same lists, so the result covers both
			// face sources.
			if (mesh.HasFacesStrip)
			{
				List<Int3> faces = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);

				for (int i = 0; i < faces.Count; i++)
				{
					if (!vva.vertexAdjacency[faces[i].x].vertices.Contains(faces[i].y))
						vva.vertexAdjacency[faces[i].x].vertices.Add(faces[i].y);
					if (!vva.vertexAdjacency[faces[i].x].vertices.Contains(faces[i].z))
						vva.vertexAdjacency[faces[i].x].vertices.Add(faces[i].z);

					if (!vva.vertexAdjacency[faces[i].y].vertices.Contains(faces[i].x))
						vva.vertexAdjacency[faces[i].y].vertices.Add(faces[i].x);
					if (!vva.vertexAdjacency[faces[i].y].vertices.Contains(faces[i].z))
						vva.vertexAdjacency[faces[i].y].vertices.Add(faces[i].z);

					if (!vva.vertexAdjacency[faces[i].z].vertices.Contains(faces[i].x))
						vva.vertexAdjacency[faces[i].z].vertices.Add(faces[i].x);
					if (!vva.vertexAdjacency[faces[i].z].vertices.Contains(faces[i].y))
						vva.vertexAdjacency[faces[i].z].vertices.Add(faces[i].y);
				}
			}

			return vva;
		}

		public static VertexFaceAdjacency GenerateVertexFaceAdjacency(Mesh mesh)
		{
			if (!mesh.HasAnyFaces || !mesh.HasVertices)
				return null;

			VertexFaceAdjacency vfa = new VertexFaceAdjacency();

			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				vfa.vertexAdjacency.Add(new VertexFaceAdjacencyList());
			}

			// Strip faces are numbered after indexed faces: with 10 indexed faces, strip face 0 is
			// recorded as face 10.
			int fcont = 0;
			if (mesh.HasFaces)
			{
				fcont = mesh.Faces.Count;
				for (int i = 0; i < mesh.Faces.Count; i++)
				{
					vfa.vertexAdjacency[mesh.Faces[i].x].faces.Add(i);
					vfa.vertexAdjacency[mesh.Faces[i].y].faces.Add(i);
					vfa.vertexAdjacency[mesh.Faces[i].z].faces.Add(i);
				}
			}

			if (mesh.HasFacesStrip)
			{
				List<Int3> faces = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);

				for (int i = 0; i < faces.Count; i++)
				{
					vfa.vertexAdjacency[faces[i].x].faces.Add(i + fcont);
					vfa.vertexAdjacency[faces[i].y].faces.Add(i + fcont);
					vfa.vertexAdjacency[faces[i].z].faces.Add(i + fcont);
				}
			}

			return vfa;
		}

		/// <summary>
		/// For each face, stores the neighbouring face across each edge: x for edge x-y, y for y-z,
		/// z for z-x; -1 where no other face shares the edge.
		/// </summary>
		public static FaceFaceAdjacency GenerateFaceFaceAdjacency(Mesh mesh, VertexFaceAdjacency vfa)
		{
			if (!mesh.HasAnyFaces || !mesh.HasVertices)
				return null;

			FaceFaceAdjacency ffa = new FaceFaceAdjacency();

			if (mesh.HasFaces)
			{
				SingleFaceAdjacency item;

				for (int i = 0; i < mesh.Faces.Count; i++)
				{
					item = new SingleFaceAdjacency();

					item.Faces.x = FindSharedFaceThatIsNot(mesh.Faces[i].x, mesh.Faces[i].y, vfa, i);
					item.Faces.y = FindSharedFaceThatIsNot(mesh.Faces[i].y, mesh.Faces[i].z, vfa, i);
					item.Faces.z = FindSharedFaceThatIsNot(mesh.Faces[i].z, mesh.Faces[i].x, vfa, i);

					ffa.FaceAdjacency.Add(item);
				}
			}

			if (mesh.HasFacesStrip)
			{
				List<Int3> faces = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);
				int fcont = mesh.HasFaces ? mesh.Faces.Count : 0;

				SingleFaceAdjacency item;

				for (int i = 0; i < faces.Count; i++)
				{
					item = new SingleFaceAdjacency();

					// Strip faces are numbered after the indexed faces, as in GenerateVertexFaceAdjacency.
					item.Faces.x = FindSharedFaceThatIsNot(faces[i].x, faces[i].y, vfa, i + fcont);
					item.Faces.y = FindSharedFaceThatIsNot(faces[i].y, faces[i].z, vfa, i + fcont);
					item.Faces.z = FindSharedFaceThatIsNot(faces[i].z, faces[i].x, vfa, i + fcont);

					ffa.FaceAdjacency.Add(item);
				}
			}

			return ffa;
		}

		/// <summary>
		/// Given two vertices will return the face that is adjacent to the two provided. 
		/// </summary>
		/// <param name="vertex1">First vertex.</param>
		/// <param name="vertex2">Second vertex.</param>
		/// <param name="vfa">Vertex-face adjacency of the mesh.</param>
		/// <returns>Index of the shared face or -1 if nothing was found.</returns>
		public static int FindSharedFace(int vertex1, int vertex2, VertexFaceAdjacency vfa)
		{
			// Returns the first face containing both vertices, which can be either face along an
			// edge; the cost is the product of the two list lengths.
			foreach (int f1 in vfa.vertexAdjacency[vertex1].faces)
			{
				foreach (int f2 in vfa.vertexAdjacency[vertex2].faces)
				{
					if (f1 == f2)
						return f1;
				}
			}
			return -1;
		}

		/// <summary>
		/// Skips notThisFace so a face's own edge resolves to the face on the other side; on
		/// non-manifold edges only the first match is returned.
		/// </summary>
		public static int FindSharedFaceThatIsNot(int vertex1, int vertex2, VertexFaceAdjacency vfa, int notThisFace)
		{
			foreach (int f1 in vfa.vertexAdjacency[vertex1].faces)
			{
				if(f1 != notThisFace)
				{	
					foreach (int f2 in vfa.vertexAdjacency[vertex2].faces)
					{
						if (f2 != notThisFace && f1 == f2)
							return f1;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Matches only faces where v2 directly follows v1 in winding order, giving the face on one
		/// particular side of the edge; nextVert receives its third vertex. Only mesh.Faces is
		/// searched, so vfa face numbers must index that list.
		/// </summary>
		public static int FindOrderedSharedFace(Mesh mesh, int v1, int v2, VertexFaceAdjacency vfa, out int nextVert)
		{
			foreach (int f in vfa.vertexAdjacency[v1].faces)
			{
				Int3 face = mesh.Faces[f];
				
				if (face.x == v1 && face.y == v2)
				{
					nextVert = face.z;
					return f;
				}
				else if (face.y == v1 && face.z == v2)
				{
					nextVert = face.x;
					return f;
				}
				else if (face.z == v1 && face.x == v2)
				{
					nextVert = face.y;
					return f;
				}
			}

			nextVert = -1;
			return -1;
		}

		public static FaceNormals GenerateFaceNormals(Mesh mesh, bool leftHanded, bool scaledByFaceSize)
		{
			if (!mesh.HasAnyFaces || !mesh.HasVertices)
				return null;

			// Starts empty so the count below is zero when there is no strip.
			List<Int3> faces = new List<Int3>();

			if(mesh.HasFacesStrip)
				faces = MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip);

			int cont = faces.Count;
			if (mesh.HasFaces)
				cont += mesh.Faces.Count;
			
			FaceNormals fn = new FaceNormals();
			fn.faceNormals.Capacity = cont;

			// The flip is applied after the cross product, so it reverses every normal rather than
			// only the Y component.
			float yMul = leftHanded == true ? -1 : 1;

			if (mesh.HasFaces)
			{
				for(int i = 0; i < mesh.Faces.Count; i++)
				{
					// Indexed faces use (y-x) x (z-x), as strip faces do, so the same winding gives
					// the same normal.
					Float3 u = mesh.Vertices[mesh.Faces[i].y] - mesh.Vertices[mesh.Faces[i].x];
					Float3 v = mesh.Vertices[mesh.Faces[i].z] - mesh.Vertices[mesh.Faces[i].x];

					if (scaledByFaceSize)
					{
						// Unnormalized, so the length is twice the triangle area, for example 1
						// for a right triangle with unit legs.
						fn.faceNormals.Add(Float3.Cross(u, v) * yMul);
					}
					else
					{
						// SafeNormalize with Float3.Origin as its fallback for degenerate faces
						// where the cross product is zero.
						fn.faceNormals.Add(Float3.Cross(u.Normalize(), v.Normalize()).SafeNormalize(Float3.Origin) * yMul);	//!< for normalization of normal
					}
				}
			}

			if (mesh.HasFacesStrip)
			{
				for (int i = 0; i < faces.Count; i++)
				{
					Float3 u = mesh.Vertices[faces[i].y] - mesh.Vertices[faces[i].x];
					Float3 v = mesh.Vertices[faces[i].z] - mesh.Vertices[faces[i].x];

					if (scaledByFaceSize)
					{
						fn.faceNormals.Add(Float3.Cross(u, v) * yMul);
					}
					else
					{
						fn.faceNormals.Add(Float3.Cross(u.Normalize(), v.Normalize()).SafeNormalize(Float3.Origin) * yMul);	//!< for normalization of normal
					}
				}
			}

			return fn;
		}
	}
}
