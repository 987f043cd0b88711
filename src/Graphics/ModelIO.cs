using Velletra.Base.Core;
using Velletra.Base.Serialization;
using System;
using System.IO;

namespace Velletra.Base.Graphics
{
	public static class ModelIO
	{
		/// <summary>
		/// Read a model from a .msh file.
		/// </summary>
		public static Model LoadModel(string filename)
		{
			using (FileStream fs = File.OpenRead(filename))
			{
				Model mdl = LoadModel(fs);
				fs.Close();
				return mdl;
			}
		}

		/// <summary>
		/// Read a model from a .msh stream.
		/// </summary>
		public static Model LoadModel(Stream stream)
		{
			var reader = new VersionedBinaryReader(stream);

			// The "tmodel" string written by SaveModel must come first. A wrong header is logged
			// and yields null instead of an exception.
			if(reader.ReadString() != "tmodel")
			{
				DebugOutput.Error("Tried to load model file without proper header.");
				return null;
			}

			var mdl = new Model();
			mdl.Read(reader);
			return mdl;
		}

		/// <summary>
		/// Each version marks the format revision that added a feature. A new feature needs a
		/// higher version, and MSHCurrent must then point to it.
		/// </summary>
		public static Version MSHWithMultipleTransformIndices => new Version(@"0.1");
		public static Version MSHWithMultipleUVs => new Version(@"0.2");
        public static Version MSHWithInverseTransformBindings => new Version(@"0.3");
        public static Version MSHWithSubMeshRanges => new Version(@"0.4");
        public static Version MSHWith16bitTransformIndices = new Version(@"0.5");
        public static Version MSHWithBlendShapes => new Version(@"0.6");
        public static Version MSHWithOrientedTangents => new Version(@"0.7");
        public static Version MSHWithFloatTransformWeights => new Version(@"0.8");
        public static Version MSHCurrent => MSHWithFloatTransformWeights;
		
		/// <summary>
		/// Serialize the mesh model m to the .msh file.
		/// </summary>
		public static void SaveModel(Model m, string filename)
		{
			// FileMode.Create overwrites an existing file.
			using (FileStream fs = File.Open(filename, FileMode.Create))
			{
				SaveModel(m, fs);
				fs.Close();
			}
		}

		/// <summary>
		/// Serialize the mesh model m to the .msh file.
		/// </summary>
		public static void SaveModel(Model m, Stream stream)
		{
			// Every saved stream is tagged with MSHCurrent, whatever the model holds.
			VersionedBinaryWriter writer = new VersionedBinaryWriter(stream, MSHCurrent);
			writer.Write("tmodel");
			m.Write(writer);
		}
	}
}
