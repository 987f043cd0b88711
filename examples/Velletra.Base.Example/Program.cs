/*
 * Runs a short demonstration: it writes a one-quad OBJ file to the temp folder and reads it into a
 * Model. It saves that model with ModelIO under a .msh extension and loads it back. It then
 * watches a Setting<int> through a bound callback, and finally deletes both temp files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Velletra.Base.Graphics;
using Velletra.Base.Settings;

namespace Velletra.Base.Example
{
    public static class Program
    {
        public static void Main()
        {
            // A small OBJ file: one quad.
            string objPath = Path.Combine(Path.GetTempPath(), "velletra-example-quad.obj");
            // Four vertices and one face listing indices 1 to 4; OBJ indices count from 1.
            File.WriteAllText(objPath, "o quad\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nf 1 2 3 4\n");

            // An empty material dictionary is passed because the file names no materials.
            Model model = ObjLoader.ReadMeshOBJ(objPath, new Dictionary<string, MaterialInfo>());
            ModelComponent quad = model.Components[0];
            Console.WriteLine($"read '{quad.Name}': {quad.Mesh.Vertices.Count} vertices, {quad.Mesh.NumTotalFaces} faces, bounds {quad.Mesh.BoundingBox}");

            // Save it as a binary model file and load it back.
            string mshPath = Path.ChangeExtension(objPath, ".msh");
            ModelIO.SaveModel(model, mshPath);
            Model loaded = ModelIO.LoadModel(mshPath);
            Console.WriteLine($"loaded '{loaded.Components[0].Name}': {loaded.Components[0].Mesh.Vertices.Count} vertices, {loaded.Components[0].Mesh.NumTotalFaces} faces");

            // An observable value: print each change.
            var volume = new Setting<int>(1);
            // The binding lasts only inside the using block; leaving the block disposes what Bind
            // returned.
            using (volume.Bind(v => Console.WriteLine($"volume is {v}")))
            {
                volume.Value = 5;
                volume.Value = 7;
            }
            // Both files sit in the temp folder under the same name, and are removed only when
            // every step above succeeds.
            File.Delete(objPath);
            File.Delete(mshPath);
        }
    }
}
