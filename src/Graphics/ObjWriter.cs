namespace Velletra.Base.Graphics
{
	using Velletra.Base.Collections;
	using Velletra.Base.Math;
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;

	public static class ObjWriter
	{
		public class ObjWriterOptions
		{
			public Boolean IncludeColors;
		}

		public static void WriteMeshOBJ(Mesh mesh, String filename, ObjWriterOptions ops = null)
		{
			using (var stream = System.IO.File.Open(filename, System.IO.FileMode.Create, FileAccess.Write))
			{
				var output = new StreamWriter(stream);

				WriteMeshOBJ(mesh, output, 0, ops);

				stream.Flush();
				stream.Close();
			}
		}

		/// <summary>
		/// Writes a single mesh. faceOffset shifts face indices when several meshes share one file,
		/// and the +1 makes them one-based.
		/// </summary>
		public static void WriteMeshOBJ(Mesh mesh, StreamWriter o, Int32 faceOffset, ObjWriterOptions ops = null)
		{
			WriteMeshOBJ(mesh, o, faceOffset, faceOffset, faceOffset, ops);
		}

		/// <summary>
		/// Like the overload above, with the texture and normal indices shifted past the vt and vn
		/// lines of earlier meshes, which may be fewer than their vertices.
		/// </summary>
		static void WriteMeshOBJ(Mesh mesh, StreamWriter o, Int32 faceOffset, Int32 uvOffset, Int32 normalOffset, ObjWriterOptions ops)
		{
			ops = ops ?? new ObjWriterOptions();

			foreach (var vert in mesh.Vertices)
			{
				o.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0} {1} {2}", vert.X, vert.Y, vert.Z));
			}
			foreach (var normal in mesh.Normals ?? new List<Float3>())
			{
				o.WriteLine(string.Format(CultureInfo.InvariantCulture, "vn {0} {1} {2}", normal.X, normal.Y, normal.Z));
			}
			if (ops.IncludeColors)
			{
				foreach (var col in mesh.Colors ?? new List<Color4>())
				{
					var colf = col.ToColor4F();
					o.WriteLine(string.Format(CultureInfo.InvariantCulture, "vc {0} {1} {2} {3}", colf.r, colf.g, colf.b, colf.a));
				}
			}
			if (mesh.TextureCoordinates != null)
			{
				foreach (var vt in mesh.TextureCoordinates)
				{
					o.WriteLine(string.Format(CultureInfo.InvariantCulture, "vt {0} {1}", vt.x, vt.y));
				}
			}
			// Each index is used for position, texture and normal, each shifted by its own offset,
			// which assumes the mesh keeps those lists aligned per vertex; absent lists are left out
			// of the corner.
			string corner = "{0}" + (mesh.TextureCoordinates != null ? "/{1}" : mesh.Normals != null ? "/" : "") + (mesh.Normals != null ? "/{2}" : "");
			string Corner(int i) => string.Format(corner, i + 1 + faceOffset, i + 1 + uvOffset, i + 1 + normalOffset);
			// Strips are written as the triangles they make, after the plain faces.
			var faces = mesh.HasFaces ? new List<Int3>(mesh.Faces) : new List<Int3>();
			if (mesh.HasFacesStrip) faces.AddRange(MeshOperator.BuildFacesFromFacesStrip(mesh.FacesStrip));
			foreach (var tri in faces)
			{
				o.WriteLine("f " + Corner(tri.x) + " " + Corner(tri.y) + " " + Corner(tri.z));
			}

			o.Flush();
		}

		public static void WriteModelOBJ(Model model, String filename, ObjWriterOptions ops = null)
		{
			WriteModelsOBJ(model.Enumerate(), filename, ops);
		}

		/// <summary>
		/// Writes all mesh components into one file, each under a generated material name and
		/// group. Null models and meshes without faces or vertices are skipped.
		/// </summary>
		public static void WriteModelsOBJ(IEnumerable<Model> models, String filename, ObjWriterOptions ops = null)
		{
			var name = Path.GetFileNameWithoutExtension(filename);
			var matIndex = 1;
			using (var stream = File.Open(filename, FileMode.Create, FileAccess.Write))
			{
				var output = new StreamWriter(stream);

				var faceBase = 0;
				var uvBase = 0;
				var normalBase = 0;
				foreach (var model in models)
				{
					if (model == null) continue;

					foreach (var comp in model.Components)
					{
						if (comp.Mesh != null && comp.Mesh.HasAnyFaces && comp.Mesh.HasVertices)
						{
							output.WriteLine("usemtl " + name + "_" + matIndex++);
							// The group number is read after the increment, so it is one higher
							// than the material suffix just written.
							output.WriteLine("g " + matIndex);
							WriteMeshOBJ(comp.Mesh, output, faceBase, uvBase, normalBase, ops);
							// Vertex, texture and normal counts accumulate so that later meshes'
							// faces point past earlier meshes' lines.
							faceBase += comp.Mesh.Vertices.Count;
							uvBase += comp.Mesh.TextureCoordinates?.Count ?? 0;
							normalBase += comp.Mesh.Normals?.Count ?? 0;
						}
					}
				}

				output.Flush();
				stream.Flush();
				stream.Close();
			}
		}
	}
}
