/*
 * Reads Wavefront MTL material libraries and OBJ meshes into a name-to-MaterialInfo dictionary and
 * a Model. Each public entry point sets up a SimpleFormatReader with the same comment character,
 * delimiters and quote grouper, then hands it to a shared parser. Mesh parsing first gathers
 * positions, normals, texture coordinates, colors and triangulated faces into groups split at g, o
 * and usemtl lines. It then builds one ModelComponent per group, merging repeated corners into
 * shared mesh vertices, and attaches the material named by the group, taken from the dictionary
 * the caller passes in, typically one returned by ReadMaterialsMTL. A second OBJ reader assumes
 * each corner's position index also indexes its normal, texture coordinate and color.
 */
namespace Velletra.Base.Graphics
{
	using Velletra.Base.Collections;
	using Velletra.Base.Math;
	using Velletra.Base.Serialization;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	public static class ObjLoader
	{
		public static Dictionary<string, MaterialInfo> ReadMaterialsMTL(string mtlFilename)
		{
			var reader = new SimpleFormatReader();
			reader.CommentChar = '#';
			reader.Delimiters = new[] { '\t', '\r', '\n', ' ' };
			reader.Groupers = new[] { '\"' };
			reader.OpenFile(mtlFilename);
			return DoReadMaterialsMTL(reader);
		}

		public static Dictionary<string, MaterialInfo> ReadMaterialsMTL(Stream mtlFileStream)
		{
			var reader = new SimpleFormatReader();
			reader.CommentChar = '#';
			reader.Delimiters = new[] { '\t', '\r', '\n', ' ' };
			reader.Groupers = new[] { '\"' };
			reader.OpenStream(mtlFileStream);
			return DoReadMaterialsMTL(reader);
		}

		/// <summary>
		/// Keywords are matched case-insensitively, and property lines write to the material opened
		/// by the latest newmtl, so a newmtl must come first. Kd keeps the alpha already set, so "d
		/// 0.5" followed by "Kd 1 0 0" yields diffuse (1, 0, 0, 0.5). Texture map lines take the
		/// rest of the line, trimmed, so paths may contain spaces. Unknown keywords have their
		/// whole line consumed.
		/// </summary>
		private static Dictionary<string, MaterialInfo> DoReadMaterialsMTL(SimpleFormatReader reader)
		{
			var ret = new Dictionary<string, MaterialInfo>();

			MaterialInfo curMat = null;
			while (!reader.IsEOF)
			{
				var line = (reader.ReadWord() ?? "").ToLowerInvariant();
				// A keyword that ends its line has no value to read, so the line is skipped.
				if (reader.IsEndOfLine) continue;

				if (line == "newmtl")
				{
					curMat = new MaterialInfo();
					var name = reader.ReadWord();
					// For a repeated name the first material stays in the dictionary; the lines
					// that follow fill in the new object, which is not stored.
					if (!ret.ContainsKey(name))
					{
						ret.Add(name, curMat);
					}

					curMat.Name = name;
				}
				else if (line == "ka") curMat.Ambient = reader.ReadColor3();
				else if (line == "kd") curMat.Diffuse = reader.ReadColor3().WithAlpha(curMat.Diffuse.A);
				// "Tr" gives transparency, the complement of the "d" opacity.
				else if (line == "d" || line == "tr") curMat.Diffuse.A = line == "tr" ? 1 - reader.ReadFloat() : reader.ReadFloat();
				else if (line == "ks") curMat.Specular = reader.ReadColor3();
				else if (line == "ns") curMat.SpecularExponent = reader.ReadFloat();
				else if (line == "map_ka") curMat.AmbientTexture = reader.ReadToEndOfLine().Trim();
				else if (line == "map_kd") curMat.DiffuseTexture = reader.ReadToEndOfLine().Trim();
				else if (line == "map_ks") curMat.SpecularTexture = reader.ReadToEndOfLine().Trim();
				else if (line == "map_bump" || line == "bump") curMat.BumpTexture = reader.ReadToEndOfLine().Trim();
				else if (line == "map_d") curMat.AlphaTexture = reader.ReadToEndOfLine().Trim();
				else if (line == "shader") curMat.ShaderOverride = reader.ReadWord();
				else { reader.ReadToEndOfLine(); }
			}

			return ret;
		}

		/// <summary>
		/// One triangle; each corner holds (position, texture, normal) indices as returned by
		/// ParseFaceVert.
		/// </summary>
		class ObjFace
		{
			public Int3 A, B, C;
		}

		class ObjGroup
		{
			public String name;
			public string materialRef = "";
			public List<ObjFace> faces = new List<ObjFace>();

			public ObjGroup() { }
		}
		/// <summary>
		/// Each face is a triangle of three position indices, which also index normals, texture
		/// coordinates and colors.
		/// </summary>
		class ObjGroupAssumingMatchedIndices
		{
			public String name;
			public string materialRef = "";
			public List<Int3> faces = new List<Int3>();

			public ObjGroupAssumingMatchedIndices() { }
		}

		public static Model ReadMeshOBJ(String filename, Dictionary<string, MaterialInfo> materials)
		{
			var reader = new SimpleFormatReader();
			reader.CommentChar = '#';
			reader.Delimiters = new[] { '\t', '\r', '\n', ' ' };
			reader.Groupers = new[] { '\"' };
			reader.OpenFile(filename);
			return DoReadMesh(reader, materials);
		}

		public static Model ReadMeshOBJ(Stream stream, Dictionary<string, MaterialInfo> materials)
		{
			var reader = new SimpleFormatReader();
			reader.CommentChar = '#';
			reader.Delimiters = new[] { '\t', '\r', '\n', ' ' };
			reader.Groupers = new[] { '\"' };
			reader.OpenStream(stream);
			return DoReadMesh(reader, materials);
		}

		/// <summary>
		/// Keywords here are case-sensitive, unlike in the MTL reader. Faces that come before any
		/// g, o or usemtl line land in the group named "base". Index conversion happens only after
		/// the whole file has been read, because the zero-based check needs every face.
		/// </summary>
		private static Model DoReadMesh(SimpleFormatReader reader, Dictionary<string, MaterialInfo> materials)
		{
			var vertices = new List<Float3>();
			var normals = new List<Float3>();
			var textureCoordinates = new List<Float2>();
			var colors = new List<Color4>();

			var groups = new List<ObjGroup>();
			var dgroup = new ObjGroup();
			dgroup.name = "base";

			var anyZeroFaces = false;

			while (!reader.IsEOF)
			{
				var line = reader.ReadWord();
				if (line == "v")
				{
					var coord = Float3.Zero;
					coord.X = reader.ReadFloat();
					coord.Y = reader.ReadFloat();
					coord.Z = reader.ReadFloat();
					// Numbers after x y z are read as a per-vertex color, with missing channels
					// left at black's values; they go into the same list as vc lines.
					if (!reader.IsEndOfLine)
					{
						var col = Color4F.Black;
						col.r = reader.ReadFloat();
						if (!reader.IsEndOfLine) col.g = reader.ReadFloat();
						if (!reader.IsEndOfLine) col.b = reader.ReadFloat();
						if (!reader.IsEndOfLine) col.a = reader.ReadFloat();
						colors.Add(col.ToColor4());
					}
					vertices.Add(coord);
				}
				else if (line == "vn")
				{
					var normal = Float3.Zero;
					normal.X = reader.ReadFloat();
					normal.Y = reader.ReadFloat();
					normal.Z = reader.ReadFloat();
					normals.Add(normal);
				}
				else if (line == "vt")
				{
					var vt = Float2.Zero;
					vt.x = reader.ReadFloat();
					vt.y = reader.ReadFloat();
					textureCoordinates.Add(vt);
				}
				else if (line == "vc")
				{
					var vc = Color4F.Zero;
					vc.r = reader.ReadFloat();
					vc.g = reader.ReadFloat();
					vc.b = reader.ReadFloat();
					vc.a = reader.ReadFloat();
					colors.Add(vc.ToColor4());
				}
				else if (line == "f")
				{
					var face = new ObjFace();
					face.A = ParseFaceVert(reader.ReadWord(), ref anyZeroFaces);
					// A polygon becomes a fan around its first corner: "f 1 2 3 4" gives triangles
					// (1,2,3) and (1,3,4). A face with only two corners adds nothing.
					face.C = ParseFaceVert(reader.ReadWord(), ref anyZeroFaces);

					while (!reader.IsEndOfLine)
					{
						var face2 = new ObjFace();
						face2.A = face.A;
						face2.B = face.C;
						face2.C = ParseFaceVert(reader.ReadWord(), ref anyZeroFaces);
						dgroup.faces.Add(face2);

						face = face2;
					}
				}
				else if (line == "usemtl")
				{
					var name = reader.ReadWord();
					// A usemtl before any face of the current group sets its material in place.
					// Every later one starts a new group, so faces before it keep the earlier
					// material.
					if (String.IsNullOrEmpty(dgroup.materialRef) || dgroup.faces.Count == 0)
					{
						dgroup.materialRef = name;
					}
					else
					{
						if (dgroup.faces.Count > 0) groups.Add(dgroup);
						dgroup = new ObjGroup() { name = name, materialRef = name };
					}
				}
				else if (line == "g")
				{
					// Groups without faces are dropped, so consecutive g, o or usemtl lines leave
					// no empty components. The active material carries over to the new group.
					if (dgroup.faces.Count > 0) groups.Add(dgroup);
					dgroup = new ObjGroup() { name = reader.ReadWord(), materialRef = dgroup.materialRef };
				}
				else if (line == "o")
				{
					// Same as g: an o line closes the current group and starts a new one that
					// keeps its material.
					if (dgroup.faces.Count > 0) groups.Add(dgroup);
					dgroup = new ObjGroup() { name = reader.ReadWord(), materialRef = dgroup.materialRef };
				}
			}
			// Closes the last open group, under the same rule that groups without faces are
			// dropped.
			if (dgroup.faces.Count > 0) groups.Add(dgroup);

			// Zero-based mode is chosen only when some corner has position index 0. Otherwise
			// every component is lowered by one, so "1/2/3" becomes (0,1,2) and a missing -1
			// becomes -2.
			if (!anyZeroFaces)
			{
				// HACK: Sometimes obj file faces are not zero-based, and we need to turn them zero based
				foreach (var group in groups)
				{
					for (int a = 0; a < group.faces.Count; a++)
					{
						group.faces[a].A = new Int3(group.faces[a].A.x - 1, group.faces[a].A.y - 1, group.faces[a].A.z - 1);
						group.faces[a].B = new Int3(group.faces[a].B.x - 1, group.faces[a].B.y - 1, group.faces[a].B.z - 1);
						group.faces[a].C = new Int3(group.faces[a].C.x - 1, group.faces[a].C.y - 1, group.faces[a].C.z - 1);
					}
				}
			}

			var ret = new Model();

			// Reached only when no group got a face, so the file is treated as points.
			if (!groups.Any())
			{
				// Legacy: just one mesh
				var mesh = new Mesh();
				mesh.CreateVertexList(vertices.Count);
				mesh.AddVertices(vertices);

				// Normals and colors are attached only when there is exactly one per position,
				// since nothing else pairs them with vertices.
				if (normals.Count == vertices.Count) { mesh.CreateNormalList(vertices.Count); mesh.AddNormals(normals); }
				if (colors.Count == vertices.Count) { mesh.CreateColorList(vertices.Count); mesh.AddColors(colors); }

				var component = new ModelComponent(mesh, new MaterialInfo() { Ambient = Color4F.White });
				component.SetName("PointCloud");
				ret.Components.Add(component);
			}
			else
			{
				foreach (var group in groups)
				{
					// Maps each distinct (position, texture, normal) triple to its mesh vertex, so
					// corners that repeat the triple share one vertex, while the same position
					// with a different normal gets its own.
					var vertIdx = new Dictionary<Int3, Int32>();
					var mesh = new Mesh();
					mesh.CreateVertexList(group.faces.Count / 2);
					mesh.CreateNormalList(group.faces.Count / 2);
					mesh.CreateFacesList(group.faces.Count);
					// Texture coordinate and color lists are created only when the file had any,
					// and the Has checks below follow from which lists exist.
					if (textureCoordinates.Count > 0)
					{
						mesh.CreateTextureCoordinateList(group.faces.Count / 2);
					}
					if (colors.Count > 0)
					{
						mesh.CreateColorList(group.faces.Count / 2);
					}
					foreach (var face in group.faces)
					{
						var outIdx = new Int3();
						if (!vertIdx.TryGetValue(face.A, out outIdx.x))
						{
							outIdx.x = mesh.AddVertex(vertices[face.A.x]);

							// Colors follow the position index, normals the third index and
							// texture coordinates the second; where Get yields nothing, white, the
							// Y axis or the origin is used instead.
							if (mesh.HasColors) mesh.AddColor(colors.Get(face.A.x) ?? Color4.White);
							if (mesh.HasNormals) mesh.AddNormal(normals.Get(face.A.z) ?? Float3.YAxis);
							if (mesh.HasTextureCoordinates) mesh.AddTextureCoordinate(textureCoordinates.Get(face.A.y) ?? Float2.Origin);

							vertIdx.Add(face.A, outIdx.x);
						}
						if (!vertIdx.TryGetValue(face.B, out outIdx.y))
						{
							outIdx.y = mesh.AddVertex(vertices[face.B.x]);

							if (mesh.HasColors) mesh.AddColor(colors.Get(face.B.x) ?? Color4.White);
							if (mesh.HasNormals) mesh.AddNormal(normals.Get(face.B.z) ?? Float3.YAxis);
							if (mesh.HasTextureCoordinates) mesh.AddTextureCoordinate(textureCoordinates.Get(face.B.y) ?? Float2.Origin);

							vertIdx.Add(face.B, outIdx.y);
						}
						if (!vertIdx.TryGetValue(face.C, out outIdx.z))
						{
							outIdx.z = mesh.AddVertex(vertices[face.C.x]);

							if (mesh.HasColors) mesh.AddColor(colors.Get(face.C.x) ?? Color4.White);
							if (mesh.HasNormals) mesh.AddNormal(normals.Get(face.C.z) ?? Float3.YAxis);
							if (mesh.HasTextureCoordinates) mesh.AddTextureCoordinate(textureCoordinates.Get(face.C.y) ?? Float2.Origin);

							vertIdx.Add(face.C, outIdx.z);
						}
						mesh.AddTriangle(outIdx);
					}
					// A group whose material name is not in the dictionary gets a default material
					// with white diffuse.
					var material = materials.LookupC(group.materialRef);
					if (material == null)
					{
						material = new MaterialInfo();
						material.Diffuse = Color4F.White;
					}

					var component = new ModelComponent(mesh, material);
					component.SetName(group.name);
					ret.Components.Add(component);
				}
			}
			return ret;
		}

		static Int3 ParseFaceVert(string readWord, ref bool anyZeroFaces)
		{
			// Returns (position, texture, normal) indices from a corner such as "5/2/7". A lone
			// "5" fills all three with 5, "5/2" leaves the normal at -1, and a part ParseInt gives
			// no value for becomes -1. With more than three parts only the position is read.
			var parts = readWord.Split('/');
			var ret = new Int3(-1, -1, -1);
			if (parts.Length >= 1) ret.x = Collections.Parse.ParseInt(parts[0]) ?? -1;
			if (parts.Length == 1)
			{
				ret.y = ret.x;
				ret.z = ret.x;
			}
			else if (parts.Length == 2)
			{
				ret.y = Collections.Parse.ParseInt(parts[1]) ?? -1;
				ret.z = -1;
			}
			else if (parts.Length == 3)
			{
				ret.y = Collections.Parse.ParseInt(parts[1]) ?? -1;
				ret.z = Collections.Parse.ParseInt(parts[2]) ?? -1;
			}

			// Stays set once any corner, in any call, has position index 0.
			anyZeroFaces = anyZeroFaces || (ret.x == 0);
			return ret;
		}

		/// <summary>
		/// Unlike DoReadMesh, only the first number of each corner is used. The same index then
		/// picks the position, normal, texture coordinate and, when any exist, the color, so those
		/// lists must reach every index the faces use, or the list indexer throws. Colors written
		/// after x y z on v lines are not read here.
		/// </summary>
		public static Model ReadMeshOBJWithAssumedMatchingFaceIndexComponents(String filename, Dictionary<string, MaterialInfo> materials)
		{
			var reader = new SimpleFormatReader();
			reader.CommentChar = '#';
			reader.Delimiters = new[] { '\t', '\r', '\n', ' ' };
			reader.Groupers = new[] { '\"' };
			reader.OpenFile(filename);

			var vertices = new List<Float3>();
			var normals = new List<Float3>();
			var textureCoordinates = new List<Float2>();
			var colors = new List<Color4>();

			var groups = new List<ObjGroupAssumingMatchedIndices>();
			var dgroup = new ObjGroupAssumingMatchedIndices();
			dgroup.name = "base";

			var anyZeroFaces = false;

			while (!reader.IsEOF)
			{
				var line = reader.ReadWord();
				if (line == "v")
				{
					var coord = Float3.Zero;
					coord.X = reader.ReadFloat();
					coord.Y = reader.ReadFloat();
					coord.Z = reader.ReadFloat();

					vertices.Add(coord);
				}
				else if (line == "vn")
				{
					var normal = Float3.Zero;
					normal.X = reader.ReadFloat();
					normal.Y = reader.ReadFloat();
					normal.Z = reader.ReadFloat();
					normals.Add(normal);
				}
				else if (line == "vt")
				{
					var vt = Float2.Zero;
					vt.x = reader.ReadFloat();
					vt.y = reader.ReadFloat();
					textureCoordinates.Add(vt);
				}
				else if (line == "vc")
				{
					var vc = Color4F.Zero;
					vc.r = reader.ReadFloat();
					vc.g = reader.ReadFloat();
					vc.b = reader.ReadFloat();
					vc.a = reader.ReadFloat();
					colors.Add(vc.ToColor4());
				}
				else if (line == "f")
				{
					// face.x stays the first corner through the loop, so the fan matches
					// DoReadMesh: each new corner goes into z and the previous z moves to y.
					var face = new Int3();
					face.x = ParseFaceVert(reader.ReadWord(), ref anyZeroFaces).x;
					face.z = ParseFaceVert(reader.ReadWord(), ref anyZeroFaces).x;

					while (!reader.IsEndOfLine)
					{
						face.y = face.z;
						face.z = ParseFaceVert(reader.ReadWord(), ref anyZeroFaces).x;
						// Int3 is added by value, so each added triangle keeps its own corners
						// while face keeps changing.
						dgroup.faces.Add(face);
					}
				}
				else if (line == "usemtl")
				{
					var name = reader.ReadWord();
					if (String.IsNullOrEmpty(dgroup.materialRef) || dgroup.faces.Count == 0)
					{
						dgroup.materialRef = name;
					}
					else
					{
						if (dgroup.faces.Count > 0) groups.Add(dgroup);
						dgroup = new ObjGroupAssumingMatchedIndices() { name = name, materialRef = name };
					}
				}
				else if (line == "g")
				{
					if (dgroup.faces.Count > 0) groups.Add(dgroup);
					dgroup = new ObjGroupAssumingMatchedIndices() { name = reader.ReadWord(), materialRef = dgroup.materialRef };
				}
				else if (line == "o")
				{
					if (dgroup.faces.Count > 0) groups.Add(dgroup);
					dgroup = new ObjGroupAssumingMatchedIndices() { name = reader.ReadWord(), materialRef = dgroup.materialRef };
				}
			}
			if (dgroup.faces.Count > 0) groups.Add(dgroup);

			// As in DoReadMesh, one-based indices are shifted unless a position index is 0; no
			// point-cloud fallback exists.
			if (!anyZeroFaces)
				foreach (var group in groups)
					for (int a = 0; a < group.faces.Count; a++)
						group.faces[a] = new Int3(group.faces[a].x - 1, group.faces[a].y - 1, group.faces[a].z - 1);

			var ret = new Model();

			foreach (var group in groups)
			{
				// Vertices are merged on the position index alone, since it stands for all of the
				// vertex's attributes.
				var vertIdx = new Dictionary<Int32, Int32>();
				var mesh = new Mesh();
				mesh.CreateVertexList(group.faces.Count / 4);
				mesh.CreateNormalList(group.faces.Count / 4);
				mesh.CreateTextureCoordinateList(group.faces.Count / 4);
				mesh.CreateFacesList(group.faces.Count);
				if (colors.Count > 0)
				{
					mesh.CreateColorList(group.faces.Count / 2);
				}
				foreach (var face in group.faces)
				{
					var outIdx = new Int3();
					if (!vertIdx.TryGetValue(face.x, out outIdx.x))
					{
						outIdx.x = mesh.AddVertex(vertices[face.x]);
						vertIdx.Add(face.x, outIdx.x);

						// Colors are added only when the file had any, so the color list stays
						// aligned with vertices when present.
						if (colors.Count > 0)
						{
							mesh.AddColor(colors[face.x]);
						}
						mesh.AddNormal(normals[face.x]);
						mesh.AddTextureCoordinate(textureCoordinates[face.x]);
					}

					if (!vertIdx.TryGetValue(face.y, out outIdx.y))
					{
						outIdx.y = mesh.AddVertex(vertices[face.y]);
						vertIdx.Add(face.y, outIdx.y);

						if (colors.Count > 0)
						{
							mesh.AddColor(colors[face.y]);
						}
						mesh.AddNormal(normals[face.y]);
						mesh.AddTextureCoordinate(textureCoordinates[face.y]);
					}

					if (!vertIdx.TryGetValue(face.z, out outIdx.z))
					{
						outIdx.z = mesh.AddVertex(vertices[face.z]);
						vertIdx.Add(face.z, outIdx.z);

						if (colors.Count > 0)
						{
							mesh.AddColor(colors[face.z]);
						}
						mesh.AddNormal(normals[face.z]);
						mesh.AddTextureCoordinate(textureCoordinates[face.z]);
					}
					
					mesh.AddTriangle(outIdx);
				}
				var material = materials.LookupC(group.materialRef);
				// Unlike DoReadMesh, a missing material becomes a default MaterialInfo that keeps
				// the group's material name.
				if (material == null)
				{
					material = new MaterialInfo();
					material.Name = group.materialRef;
				}

				var component = new ModelComponent(mesh, material);
				component.SetName(group.name);
				ret.Components.Add(component);
			}
			return ret;
		}
	}
}
