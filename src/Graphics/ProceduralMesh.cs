/*
 * Builds box, plane and sphere meshes from small parameter objects, falling back to defaults when
 * given null. Each generator creates the mesh's lists, adds vertices together with parallel
 * normals, texture coordinates and sometimes tangents so one index addresses all of them, then
 * adds triangles by vertex index. The finished mesh goes to MeshTranslator.TranslateMesh with the
 * parameter object's Transform, after the plane's own axis transform.
 */
using Velletra.Base.Math;

namespace Velletra.Base.Graphics
{
    public static class ProceduralMeshCreator
    {
        public static Mesh GenerateBox(ProceduralBoxData pbd)
        {
            if (pbd == null)
            {
                pbd = new ProceduralBoxData();
            }

            Mesh mesh = new Mesh();

            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateTextureCoordinateList();
            mesh.CreateFacesList();

            // The box is centred on the origin: Size (2, 4, 6) puts corners at ±1, ±2 and ±3.
            Float3 halfSize = pbd.Size * 0.5f;
            // Four vertices per face rather than eight shared corners, so each face gets its own
            // normal and texture coordinates; face k owns indices 4k to 4k+3 in the order Z+, Z-,
            // Y+, Y-, X+, X-.
            Float3[] vertices = {
                // Z+
                new Float3(-halfSize.X, -halfSize.Y, halfSize.Z),
                new Float3(halfSize.X, -halfSize.Y, halfSize.Z),
                new Float3(halfSize.X, halfSize.Y, halfSize.Z),
                new Float3(-halfSize.X, halfSize.Y, halfSize.Z),
                // Z-
                new Float3(halfSize.X, -halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X, -halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X, halfSize.Y, -halfSize.Z),
                new Float3(halfSize.X, halfSize.Y, -halfSize.Z),
                // Y+
                new Float3(halfSize.X, halfSize.Y, halfSize.Z),
                new Float3(halfSize.X, halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X, halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X, halfSize.Y, halfSize.Z),
                // Y-
                new Float3(halfSize.X, -halfSize.Y, -halfSize.Z),
                new Float3(halfSize.X, -halfSize.Y, halfSize.Z),
                new Float3(-halfSize.X, -halfSize.Y, halfSize.Z),
                new Float3(-halfSize.X, -halfSize.Y, -halfSize.Z),
                // X+
                new Float3(halfSize.X, -halfSize.Y, halfSize.Z),
                new Float3(halfSize.X, -halfSize.Y, -halfSize.Z),
                new Float3(halfSize.X, halfSize.Y, -halfSize.Z),
                new Float3(halfSize.X, halfSize.Y, halfSize.Z),
                // X-
                new Float3(-halfSize.X, -halfSize.Y, -halfSize.Z),
                new Float3(-halfSize.X, -halfSize.Y, halfSize.Z),
                new Float3(-halfSize.X, halfSize.Y, halfSize.Z),
                new Float3(-halfSize.X, halfSize.Y, -halfSize.Z)
            };

            Float3[] normals = {
                Float3.ZAxis,
                Float3.NegZAxis,
                Float3.YAxis,
                Float3.NegYAxis,
                Float3.XAxis,
                Float3.NegXAxis
            };

            Float2[] texCoords = {
                new Float2(0.0f, 1.0f),
                new Float2(1.0f, 1.0f),
                new Float2(1.0f, 0.0f),
                new Float2(0.0f, 0.0f)
            };

            mesh.AddVertices(vertices);

            // Each face needs 4 copies of the same normal
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    mesh.AddNormal(normals[i]);
                }
            }

            for (int i = 0; i < 6; i++)
            {
                // Each face's four vertices take the corners (0,1), (1,1), (1,0), (0,0) in turn.
                mesh.AddTextureCoordinates(texCoords);
            }

            // Each quad splits as (a, a+1, a+2) and (a, a+2, a+3); these are the Z and X faces,
            // which are always present.
            short[] shorts = {
                0, 1, 2, 0, 2, 3,
                4, 5, 6, 4, 6, 7,
                16, 17, 18, 16, 18, 19,
                20, 21, 22, 20, 22, 23
            };

            mesh.AddTriangles(shorts);

            // The Y faces are optional: BottomCap adds the Y- quad and TopCap the Y+ quad; without
            // them their vertices stay in the mesh, used by no triangle.
            if (pbd.BottomCap)
            {
                mesh.AddTriangles(new short[] { 12, 13, 14, 12, 14, 15 });
            }

            if (pbd.TopCap)
            {
                mesh.AddTriangles(new short[] { 8, 9, 10, 8, 10, 11 });
            }

            MeshTranslator.TranslateMesh(mesh, pbd.Transform);

            return mesh;
        }

        public static Mesh GeneratePlane(ProceduralPlaneData ppd)
        {
            // A null argument gives a plane of Size (4, 4), not the class default of (1, 1).
            if (ppd == null)
            {
                ppd = new ProceduralPlaneData();
                ppd.Size = new Float2(4, 4);
            }

            // Built from the two axes, their cross product and the centre; mesh.Transform applies
            // it to the grid laid out in the XY plane with Z normals and X tangents.
            Matrix34 t = new Matrix34(ppd.UAxis, ppd.VAxis, Float3.Cross(ppd.UAxis, ppd.VAxis), ppd.Center);

            Mesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateNormalList();
            mesh.CreateTextureCoordinateList();
            mesh.CreateFacesList();
            mesh.CreateTangentList();

            int xTesselation = ppd.Tesselation.x;
            int yTesselation = ppd.Tesselation.y;

            // Size is a half extent: x runs from -Size.X to +Size.X, so Size (4, 4) spans 8 by 8.
            // Vertex (i, j) gets index i*(yTesselation+1)+j and texture coordinate
            // (i/xTesselation, j/yTesselation).
            for (int i = 0; i <= xTesselation; i++)
            {
                for (int j = 0; j <= yTesselation; j++)
                {
                    float x = Interp.Lerp(-ppd.Size.X, ppd.Size.X, (float)i / xTesselation);
                    float y = Interp.Lerp(-ppd.Size.Y, ppd.Size.Y, (float)j / yTesselation);

                    mesh.AddVertex(new Float3(x, y, 0.0f));
                    mesh.AddNormal(Float3.ZAxis);

                    float u = Interp.Lerp(0.0f, 1.0f, (float)i / xTesselation);
                    float v = Interp.Lerp(0.0f, 1.0f, (float)j / yTesselation);

                    mesh.AddTextureCoordinate(new Float2(u, v));
                    mesh.AddTangent(Float3.XAxis);
                }
            }

            for (int i = 0; i < xTesselation; i++)
            {
                for (int j = 0; j < yTesselation; j++)
                {
                    // Two triangles per cell. With Tesselation (2, 1) there are 6 vertices and
                    // cell (0, 0) becomes triangles 0, 2, 3 and 0, 3, 1.
                    mesh.AddTriangle(new Int3(i * (yTesselation + 1) + j, (i + 1) * (yTesselation + 1) + j, (i + 1) * (yTesselation + 1) + j + 1));
                    mesh.AddTriangle(new Int3(i * (yTesselation + 1) + j, (i + 1) * (yTesselation + 1) + j + 1, i * (yTesselation + 1) + j + 1));
                }
            }

            mesh.Transform(t);
            MeshTranslator.TranslateMesh(mesh, ppd.Transform);

            return mesh;
        }

        public static Mesh GenerateSphere(ProceduralSphereData psd)
        {
            if (psd == null)
            {
                psd = new ProceduralSphereData();
                psd.Radius = 1.0f;
            }

            float radius = psd.Radius;

            // Fixed resolution: 12 rings of 25 vertices each, 300 in all, whatever the radius.
            int samples = 24;
            int layers = 12;

            Mesh mesh = new Mesh();
            mesh.CreateVertexList();
            mesh.CreateFacesList();
            mesh.CreateNormalList();
            mesh.CreateTangentList();
            mesh.CreateTextureCoordinateList();

            for (int layer = 0; layer < layers; layer++)
            {
                // Running to samples inclusive repeats the seam column, so u reaches both 1 and 0
                // there.
                for (int sample = 0; sample < samples + 1; sample++)
                {
                    float theta = (float)sample / (float)samples;
                    // fi runs from π at theta 0 to 3π at theta 1.
                    float fi = 2 * (float)System.Math.PI * theta + (float)System.Math.PI;

                    // phi divides by layers - 1, so psi goes from -π/2 on the first ring to π/2 on
                    // the last.
                    float phi = (float)layer / ((float)layers - 1);
                    float psi = (float)System.Math.PI * phi - (float)System.Math.PI / 2;

                    Float3 v = Float3.FromPolar(fi, psi, radius);
                    Float3 n = Float3.FromPolar(fi, psi, 1.0f);
                    // The tangent uses a quarter turn more longitude at zero latitude.
                    Float3 t = Float3.FromPolar(fi + (float)System.Math.PI / 2, 0.0f, 1.0f);

                    // Subtracting (0, -TextureHeight, 0) raises the point by TextureHeight before
                    // its latitude, from CalculatePsi rescaled over -π/2..π/2, sets v; u is 1 -
                    // theta.
                    Float3 tv = v - new Float3(0, -psd.TextureHeight, 0);

                    Float2 uv = new Float2(1.0f - theta, 1.0f - Interp.InvLerp(Float3.CalculatePsi(tv), (float)-System.Math.PI * 0.5f, (float)System.Math.PI * .5f));
                    // Inverting negates the position and mirrors both texture coordinates; the
                    // normal and tangent are stored as computed.
                    if (psd.Invertedsphere)
                    {
                        v = Float3.Subtract(Float3.Origin, v);
                        uv = new Float2(1.0f - uv.X, 1.0f - uv.Y);
                    }

                    mesh.AddVertex(v);
                    mesh.AddNormal(n);
                    mesh.AddTextureCoordinate(uv);
                    mesh.AddTangent(t);
                }
            }

            for (int layer = 0; layer < layers - 1; layer++)
            {
                for (int sample = 0; sample < samples; sample++)
                {
                    int nextSample = sample + 1;

                    // Ring r, column c has index r*(samples+1)+c; 11 bands of 24 quads give 528
                    // triangles.
                    Int3 f1 = new Int3(layer * (samples + 1) + sample, layer * (samples + 1) + nextSample, (layer + 1) * (samples + 1) + nextSample);
                    Int3 f2 = new Int3(layer * (samples + 1) + sample, (layer + 1) * (samples + 1) + nextSample, (layer + 1) * (samples + 1) + sample);

                    // XZY swaps the last two indices, reversing the winding of each triangle as
                    // listed.
                    mesh.AddTriangle(f1.XZY);
                    mesh.AddTriangle(f2.XZY);
                }
            }

            MeshTranslator.TranslateMesh(mesh, psd.Transform);

            return mesh;
        }
    }

    public abstract class ProceduralMeshData
    {
        public Matrix34 Transform { get; set; } = Matrix34.Identity;

        public virtual object Clone()
        {
            // MemberwiseClone copies the fields of the runtime type, so subclasses clone fully
            // without overriding; the copy is shallow.
            return this.MemberwiseClone();
        }
    }

    public class ProceduralBoxData : ProceduralMeshData
    {
        public Float3 Size { get; set; } = new Float3(1.0f, 1.0f, 1.0f);
        public bool TopCap { get; set; } = true;
        public bool BottomCap { get; set; } = true;
    }

    public class ProceduralPlaneData : ProceduralMeshData
    {
        public Float3 UAxis { get; set; } = Float3.XAxis;
        public Float3 VAxis { get; set; } = Float3.ZAxis;
        public Float3 Center { get; set; } = Float3.Origin;
        public Float2 Size { get; set; } = new Float2(1.0f, 1.0f);
        /// <summary>
        /// Number of grid cells along each axis; the plane generator divides by both.
        /// </summary>
        public Int2 Tesselation { get; set; } = new Int2(1, 1);
    }

    public class ProceduralSphereData : ProceduralMeshData
    {
        public bool Invertedsphere { get; set; } = false;
        /// <summary>
        /// Vertical shift used only when computing v, not applied to vertex positions.
        /// </summary>
        public float TextureHeight { get; set; } = 0.0f;
        public float Radius { get; set; } = 1.0f;
    }
}
