/*
 * Describes a material with colors, texture names and a shader override, and serializes it to and
 * from binary. Write and Read must go through the fields in the same order. Read turns empty
 * strings back into null for every string except Name.
 */
using System;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Velletra.Base.Net;

namespace Velletra.Base.Graphics
{
	public class MaterialInfo : ICloneable, IBinaryStreamSerializable
	{
		public string Name;
		public string ShaderOverride;
		public Color4F	Ambient = Color4F.Black;
		public string	AmbientTexture;
		public Color4F Diffuse = Color4F.Black;
		public string	DiffuseTexture;
		public Color4F Specular = Color4F.Black;
		public string	SpecularTexture;
		public float SpecularExponent;
		public string	AlphaTexture;
		public string	BumpTexture;
		
		public object Clone()
		{
			// Returns a field-by-field shallow copy as a new MaterialInfo.
			return this.MemberwiseClone();
		}
		
		public void Write(IBinaryWriter writer)
		{
			// A null string is written as an empty string, because Read expects a string at every
			// position.
			writer.Write(Name ?? "");
			writer.Write(ShaderOverride ?? "");
			writer.Write(Ambient);
			writer.Write(AmbientTexture ?? "");
			writer.Write(Diffuse);
			writer.Write(DiffuseTexture ?? "");
			writer.Write(Specular);
			writer.Write(SpecularTexture ?? "");
			writer.Write(SpecularExponent);
			writer.Write(AlphaTexture ?? "");
			writer.Write(BumpTexture ?? "");
		}
		
		public void Read(IBinaryReader reader)
		{
			Name = reader.ReadString();
			ShaderOverride = reader.ReadString();
			// An empty string read back becomes null, so a null value written by Write comes back
			// as null. An explicitly empty value also becomes null.
			if (ShaderOverride == "")
				ShaderOverride = null;
			Ambient = reader.Read<Color4F>();
			AmbientTexture = reader.ReadString();
			if (AmbientTexture == "")
				AmbientTexture = null;
			Diffuse = reader.Read<Color4F>();
			DiffuseTexture = reader.ReadString();
			if (DiffuseTexture == "")
				DiffuseTexture = null;
			Specular = reader.Read<Color4F>();
			SpecularTexture = reader.ReadString();
			if (SpecularTexture == "")
				SpecularTexture = null;
			SpecularExponent = reader.ReadSingle();
			AlphaTexture = reader.ReadString();
			if (AlphaTexture == "")
				AlphaTexture = null;
			BumpTexture = reader.ReadString();
			if (BumpTexture == "")
				BumpTexture = null;
		}
	}

	public static class MaterialInfoExtensions
	{
		public static bool IsEmissiveOnly(this MaterialInfo m)
		{
			// True only when ambient is not black while diffuse and specular both are.
			return !m.Ambient.IsBlack()  && m.Diffuse.IsBlack() && m.Specular.IsBlack();
		}
	}
}
