/*
 * Round-trips a single-box model through ModelIO by file and by stream, and checks cloning and
 * unique-name enforcement. BoxModel builds the model and AssertBox checks what must survive: name,
 * counts, normals and material fields.
 */
using System;
using System.IO;
using System.Linq;
using Velletra.Base.Graphics;
using Velletra.Base.Serialization;
using Xunit;

namespace Velletra.Base.Tests.Graphics
{
    public class ModelIOTests
    {
        static Model BoxModel(string name = "box")
        {
            var model = new Model();
            model.Components.Add(new ModelComponent(G.Box(), new MaterialInfo { Name = "m", DiffuseTexture = "d.png" }) { Name = name });
            return model;
        }

        static void AssertBox(Model back)
        {
            var c = Assert.Single(back.Components);
            Assert.Equal(("box", 24, 12, 24, 24), (c.Name, c.Mesh.Vertices.Count, c.Mesh.Faces.Count, c.Mesh.Normals.Count, c.Mesh.TextureCoordinates.Count));
            Assert.Equal(G.Box().Normals, c.Mesh.Normals);
            // The bump texture was never set and must come back null.
            Assert.Equal(("m", "d.png", (string)null), (c.Material.Name, c.Material.DiffuseTexture, c.Material.BumpTexture));
        }

        [Fact]
        public void SavesAndLoadsABoxModel()
        {
            using var f = new TempFile();
            ModelIO.SaveModel(BoxModel(), f.Path);
            AssertBox(ModelIO.LoadModel(f.Path));
            var ms = new MemoryStream();
            ModelIO.SaveModel(BoxModel(), ms);
            // The stream must be rewound before loading.
            ms.Position = 0;
            AssertBox(ModelIO.LoadModel(ms));
        }

        [Fact]
        public void OtherFileGivesNull()
        {
            var ms = new MemoryStream();
            // A versioned stream holding another kind of content must give null, not an exception.
            new VersionedBinaryWriter(ms, new Version(1, 0)).Write("image");
            ms.Position = 0;
            Assert.Null(ModelIO.LoadModel(ms));
        }

        [Fact]
        public void CloneKeepsComponentNames()
        {
            Assert.Equal("box", ((Model)BoxModel().Clone()).Components[0].Name);
        }

        [Fact]
        public void EnforcesUniqueNames()
        {
            var model = new Model();
            // Each call builds a new model, so the three components are separate objects with the
            // same names.
            for (int i = 0; i < 3; i++) model.Components.AddRange(BoxModel("Door").Components);
            ModelHelpers.EnforceUniqueNaming(model);
            // The first name stays and later duplicates get (2), (3); material names are made
            // unique the same way.
            Assert.Equal(new[] { "Door", "Door(2)", "Door(3)" }, model.Components.Select(c => c.Name));
            Assert.Equal(new[] { "m", "m(2)", "m(3)" }, model.Components.Select(c => c.Material.Name));
        }
    }
}
