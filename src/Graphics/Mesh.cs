/*
 * Holds a mesh as parallel per-vertex attribute lists: positions, colors, normals, two tangent
 * forms, four UV sets, auxiliary values, and skinning indices and weights. Alongside them sit
 * index lists for triangles, a triangle strip and line segments. Each list stays null until a
 * Create method makes it, so callers create a list, may reserve capacity with an Expand method,
 * then append through the Add methods, while the Has properties report which lists exist. Adding
 * positions through AddVertex or AddVertices widens a shared bounding box. Transform, vertex
 * duplication, vertex matching, cloning and area-weighted random sampling all index every list by
 * vertex number, so they expect the attribute lists to line up with the vertex list. Write and
 * Read stream the lists in one fixed order, and Read branches on the stream version to skip fields
 * that older data lacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velletra.Base.Math;
using Velletra.Base.Collections;
using Velletra.Base.Net;
using Velletra.Base.Serialization;

namespace Velletra.Base.Graphics
{
        /// <summary>
        /// Entry i of every per-vertex list (colors, normals, tangents, UV sets, auxiliary,
        /// transform indices and weights) belongs to vertices[i], and faces, the strip and lines
        /// store vertex numbers into these lists; most methods index the lists in step and assume
        /// their counts agree.
        /// </summary>
        [Serializable]
        public class Mesh : IBinaryStreamSerializable
        {
            /// <summary>
            /// Vertex positions; AddVertex and AddVertices also widen boundingbox, but
            /// DuplicateVertexIntoMesh appends straight to this list without touching the box.
            /// </summary>
            protected List<Float3> vertices;
            protected List<Color4> colors;
            /// <summary>
            /// Per-vertex normals; TransformSubRegion maps them with the inverse transpose of the
            /// transform and renormalizes them.
            /// </summary>
            protected List<Float3> normals;
            /// <summary>
            /// When both tangent lists exist, TransformSubRegion, DuplicateVertexIntoMesh and Clone
            /// handle only this list, through their else-if chains, and leave
            /// tangentsWithOrientation alone.
            /// </summary>
            protected List<Float3> tangents;
            /// <summary>
            /// Tangent direction in X, Y and Z, plus a W value that TransformSubRegion carries
            /// through unchanged while it transforms and renormalizes the direction.
            /// </summary>
            protected List<Float4> tangentsWithOrientation;

            /// <summary>
            /// Triangles as three vertex numbers; the x, y, z order sets the winding, which
            /// TransformSubRegion flips by swapping y and z when the transform has a negative
            /// determinant.
            /// </summary>
            protected List<Int3> faces;
            /// <summary>
            /// Triangle strip of vertex numbers; NumTotalFaces and PrimitiveCount count it as Count
            /// - 2 triangles.
            /// </summary>
            protected List<int> facesStrip;
            /// <summary>
            /// Line segments as pairs of vertex numbers.
            /// </summary>
            protected List<Int2> lines;

            protected List<Float2> texturecoordinates;
            protected List<Float2> texturecoordinates2;
            protected List<Float2> texturecoordinates3;
            protected List<Float2> texturecoordinates4;

            /// <summary>
            /// Up to four 8-bit transform indices per vertex; a slot holding 0xff is the unused
            /// marker that RecomputeMaxTransformIndexCount stops at and that the single-index Add
            /// methods write into slots b, c and d.
            /// </summary>
            protected List<Byte4> transformindices8;
            /// <summary>
            /// 16-bit form of the transform indices; short.MaxValue plays the role that 0xff plays
            /// in the 8-bit list.
            /// </summary>
            protected List<Short4> transformindices16;
            /// <summary>
            /// Byte weights shared by whichever index list exists; when this list is non-null, the
            /// Add methods that take float weights convert them through the Byte4 constructor and
            /// store them here instead of in transformweightsf.
            /// </summary>
            protected List<Byte4> transformweights;
            /// <summary>
            /// Float weights; the Add methods that take float weights fill this list only when
            /// transformweights is null.
            /// </summary>
            protected List<Float4> transformweightsf;
            /// <summary>
            /// Written by Write only when an index list is non-empty, and read back by Read only
            /// when an index list came back non-null and the stream version is new enough.
            /// </summary>
            public List<Matrix34> inverseBindingMatrices;

            /// <summary>
            /// Number of leading index slots treated as used; RecomputeMaxTransformIndexCount sets
            /// it to 1 through 4, the old-format Read sets it to 1, and Clone copies it because no
            /// Add method updates it.
            /// </summary>
            protected int maxTransformIndexCount = 0;

            /// <summary>
            /// Null until the first AddBlendShape call creates the list.
            /// </summary>
            public List<MeshBlendShape> blendShapes;

            //This is for other data sets that might be on the mesh - per vertex: !Note!: not all of these will be used in the material, just up to the number specified in the samplers 
            protected List<Float4> auxiliary;
            /// <summary>
            /// Field count recorded by CreateAuxiliaryList and streamed after the auxiliary list;
            /// every entry is stored as a Float4, and the smaller AddAuxiliary overloads pad the
            /// unused components with zeros.
            /// </summary>
            protected int auxCount = 0;

            /// <summary>
            /// One index start and count per submesh; SubMeshCount reports 0 while this list is
            /// null.
            /// </summary>
            protected List<MeshSubMeshDescriptor> subMeshFaceRanges;

            public List<Float3> Vertices { get { return vertices; } }
            public List<Color4> Colors { get { return colors; } }
            public List<Float3> Normals { get { return normals; } }

            public List<Float2> TextureCoordinates { get { return texturecoordinates; } }
            public List<Float2> TextureCoordinates2 { get { return texturecoordinates2; } }
            public List<Float2> TextureCoordinates3 { get { return texturecoordinates3; } }
            public List<Float2> TextureCoordinates4 { get { return texturecoordinates4; } }

            public List<Float3> Tangents { get { return tangents; } }
            public List<Float4> TangentsWithOrientation {  get { return tangentsWithOrientation; } }
            public List<Int3> Faces { get { return faces; } }
            public List<int> FacesStrip { get { return facesStrip; } }
            public List<Int2> Lines { get { return lines; } }


            public List<Byte4> TransformIndices8 { get { return transformindices8; } }
            public List<Short4> TransformIndices16 { get { return transformindices16; } }
            public List<Byte4> TransformWeights { get { return transformweights; } }
            public List<Float4> TransformWeightsF { get { return transformweightsf; } }
            public int MaxTransformIndexCount { get { return maxTransformIndexCount; } set { maxTransformIndexCount = value; } }
            public List<Matrix34> InverseBindingMatrices { get { return inverseBindingMatrices; } set { inverseBindingMatrices = value; } }
            public List<Float4> Auxiliary { get { return auxiliary; } }

            public int SubMeshCount { get { return subMeshFaceRanges?.Count ?? 0; } }
            public List<MeshSubMeshDescriptor> SubMeshRanges { get { return subMeshFaceRanges; } }
            public int AuxCount { get { return auxCount; } }
            
            /// <summary>
            /// Bounds of the positions; it is reset by CreateVertexList, RecomputeBounds and
            /// TransformSubRegion and then widened one vertex at a time.
            /// </summary>
            protected AxisAlignedBoundingBox boundingbox = new AxisAlignedBoundingBox();
            public AxisAlignedBoundingBox BoundingBox { get { return boundingbox; } }

            /// <summary>
            /// Both corners are set to the origin, so a mesh with no vertex list reports a
            /// zero-size box at the origin until CreateVertexList resets it for accumulation.
            /// </summary>
            public Mesh()
            {
                boundingbox.min = Float3.Origin;
                boundingbox.max = Float3.Origin;
            }
            
            public void CreateVertexList()
            {
                CreateVertexList(0);
            }
            /// <summary>
            /// Replaces any existing vertex list and resets the box, so later AddVertex calls build
            /// the bounds from the new vertices alone; other per-vertex lists are left as they
            /// were.
            /// </summary>
            public void CreateVertexList(int estimatedCount)
            {
                vertices = new List<Float3>(estimatedCount);
                boundingbox.SetAccumulationStartValues();
            }

            /// <summary>
            /// Reserves room for byNewCount more vertices on top of the current count: with 10
            /// vertices, capacity 12 and byNewCount 5, the capacity becomes 15, while with capacity
            /// 20 nothing changes; a null list is created with that capacity, which also resets the
            /// bounds.
            /// </summary>
            public void ExpandVertexCapacity(int byNewCount)
            {
                if (vertices == null)
                {
                    CreateVertexList(byNewCount);
                    return;
                }

                if (vertices.Capacity < vertices.Count + byNewCount)
                    vertices.Capacity = vertices.Count + byNewCount;
            }

            /// <summary>
            /// Requires the vertex list to exist first; the returned index is the new vertex's
            /// position in the list and is what faces and lines should refer to.
            /// </summary>
            public int AddVertex(Float3 v)
            {
                vertices.Add(v);
                boundingbox.ExpandToInclude(v);
                return vertices.Count - 1;
            }

            /// <summary>
            /// The sequence is enumerated twice, once for the bounds and once by AddRange, so a
            /// lazily produced sequence must yield the same items both times for the box to match
            /// the stored positions.
            /// </summary>
            public void AddVertices(IEnumerable<Float3> v)
            {
                foreach (Float3 vert in v)
                {
                    boundingbox.ExpandToInclude(vert);
                }

                vertices.AddRange(v);
            }

            public void CreateColorList()
            {
                CreateColorList(0);
            }

            /// <summary>
            /// Replaces any existing color list; estimatedCount only sets the starting capacity.
            /// </summary>
            public void CreateColorList(int estimatedCount)
            {
                colors = new List<Color4>(estimatedCount);
            }

            /// <summary>
            /// Same growth rule as ExpandVertexCapacity, without any bounds work.
            /// </summary>
            public void ExpandColorCapacity(int byNewCount)
            {
                if (colors == null)
                {
                    CreateColorList(byNewCount);
                    return;
                }

                if (colors.Capacity < colors.Count + byNewCount)
                    colors.Capacity = colors.Count + byNewCount;
            }

            /// <summary>
            /// The returned index equals the matching vertex index only while colors are added in
            /// step with vertices.
            /// </summary>
            public int AddColor(Color4 c)
            {
                colors.Add(c);
                return colors.Count - 1;
            }

            public void AddColors(IEnumerable<Color4> cs)
            {
                colors.AddRange(cs);
            }

            public void CreateNormalList()
            {
                CreateNormalList(0);
            }

            /// <summary>
            /// Replaces any existing normal list.
            /// </summary>
            public void CreateNormalList(int estimatedCount)
            {
                normals = new List<Float3>(estimatedCount);
            }

            /// <summary>
            /// Same growth rule as ExpandVertexCapacity.
            /// </summary>
            public void ExpandNormalCapacity(int byNewCount)
            {
                if (normals == null)
                {
                    CreateNormalList(byNewCount);
                    return;
                }

                if (normals.Capacity < normals.Count + byNewCount)
                    normals.Capacity = normals.Count + byNewCount;
            }

            /// <summary>
            /// Normals are stored as given; they are normalized only later, by TransformSubRegion.
            /// </summary>
            public int AddNormal(Float3 n)
            {
                normals.Add(n);
                return normals.Count - 1;
            }

            public void AddNormals(IEnumerable<Float3> ns)
            {
                normals.AddRange(ns);

            }

            public void CreateTextureCoordinateList()
            {
                CreateTextureCoordinateList(0);
            }

            /// <summary>
            /// Creates the first UV set, replacing any existing one.
            /// </summary>
            public void CreateTextureCoordinateList(int estimatedCount)
            {
                texturecoordinates = new List<Float2>(estimatedCount);
            }

            /// <summary>
            /// Same growth rule as ExpandVertexCapacity for the first UV set.
            /// </summary>
            public void ExpandTextureCoordinateCapacity(int byNewCount)
            {
                if (texturecoordinates == null)
                {
                    CreateTextureCoordinateList(byNewCount);
                    return;
                }

                if (texturecoordinates.Capacity < texturecoordinates.Count + byNewCount)
                    texturecoordinates.Capacity = texturecoordinates.Count + byNewCount;
            }

            /// <summary>
            /// Requires the first UV set to exist; returns the new entry's index.
            /// </summary>
            public int AddTextureCoordinate(Float2 uv)
            {
                texturecoordinates.Add(uv);
                return texturecoordinates.Count - 1;
            }

            public void AddTextureCoordinates(IEnumerable<Float2> uvs)
            {
                texturecoordinates.AddRange(uvs);
            }

            public void CreateTextureCoordinateList2()
            {
                CreateTextureCoordinateList2(0);
            }

            /// <summary>
            /// Second UV set; it follows the same create, expand and add rules as the first.
            /// </summary>
            public void CreateTextureCoordinateList2(int estimatedCount)
            {
                texturecoordinates2 = new List<Float2>(estimatedCount);
            }

            public void ExpandTextureCoordinate2Capacity(int byNewCount)
            {
                if (texturecoordinates2 == null)
                {
                    CreateTextureCoordinateList2(byNewCount);
                    return;
                }

                if (texturecoordinates2.Capacity < texturecoordinates2.Count + byNewCount)
                    texturecoordinates2.Capacity = texturecoordinates2.Count + byNewCount;
            }

            public int AddTextureCoordinate2(Float2 uv)
            {
                texturecoordinates2.Add(uv);
                return texturecoordinates2.Count - 1;
            }

            public void AddTextureCoordinates2(IEnumerable<Float2> uvs)
            {
                texturecoordinates2.AddRange(uvs);
            }


            public void CreateTextureCoordinateList3()
            {
                CreateTextureCoordinateList3(0);
            }

            /// <summary>
            /// Third UV set, replacing any existing one.
            /// </summary>
            public void CreateTextureCoordinateList3(int estimatedCount)
            {
                texturecoordinates3 = new List<Float2>(estimatedCount);
            }

            public void ExpandTextureCoordinate3Capacity(int byNewCount)
            {
                if (texturecoordinates3 == null)
                {
                    CreateTextureCoordinateList3(byNewCount);
                    return;
                }

                if (texturecoordinates3.Capacity < texturecoordinates3.Count + byNewCount)
                    texturecoordinates3.Capacity = texturecoordinates3.Count + byNewCount;
            }

            public int AddTextureCoordinate3(Float2 uv)
            {
                texturecoordinates3.Add(uv);
                return texturecoordinates3.Count - 1;
            }

            public void AddTextureCoordinates3(IEnumerable<Float2> uvs)
            {
                texturecoordinates3.AddRange(uvs);
            }
            
            public void CreateTextureCoordinateList4()
            {
                CreateTextureCoordinateList4(0);
            }

            /// <summary>
            /// Fourth UV set, replacing any existing one.
            /// </summary>
            public void CreateTextureCoordinateList4(int estimatedCount)
            {
                texturecoordinates4 = new List<Float2>(estimatedCount);
            }

            public void ExpandTextureCoordinate4Capacity(int byNewCount)
            {
                if (texturecoordinates4 == null)
                {
                    CreateTextureCoordinateList4(byNewCount);
                    return;
                }

                if (texturecoordinates4.Capacity < texturecoordinates4.Count + byNewCount)
                    texturecoordinates4.Capacity = texturecoordinates4.Count + byNewCount;
            }

            public int AddTextureCoordinate4(Float2 uv)
            {
                texturecoordinates4.Add(uv);
                return texturecoordinates4.Count - 1;
            }

            public void AddTextureCoordinates4(IEnumerable<Float2> uvs)
            {
                texturecoordinates4.AddRange(uvs);
            }


            public void CreateAuxiliaryList(int fieldcount)
            {
                CreateAuxiliaryList(fieldcount, 0);
            }

            /// <summary>
            /// fieldcount is stored as the per-entry field count, while estimatedCount only sets
            /// the list's starting capacity; any existing auxiliary list is replaced.
            /// </summary>
            public void CreateAuxiliaryList(int fieldcount, int estimatedCount)
            {
                auxCount = fieldcount;
                auxiliary = new List<Float4>(estimatedCount);
            }
            
            public void ExpandAuxiliaryCapacity(int byNewCount)
            {
                if (auxiliary == null)
                {
                    // The field count stays as it was; byNewCount is only the capacity.
                    CreateAuxiliaryList(auxCount, byNewCount);
                    return;
                }

                if (auxiliary.Capacity < auxiliary.Count + byNewCount)
                    auxiliary.Capacity = auxiliary.Count + byNewCount;
            }

            /// <summary>
            /// Stores p in X with zeros in Y, Z and W, and returns the entry's index.
            /// </summary>
            public int AddAuxiliary(float p)
            {
                auxiliary.Add(new Float4(p, 0, 0, 0));
                return auxiliary.Count - 1;
            }

            /// <summary>
            /// Stores p in X and Y with zeros in Z and W.
            /// </summary>
            public int AddAuxiliary(Float2 p)
            {
                auxiliary.Add(new Float4(p, 0, 0));
                return auxiliary.Count - 1;
            }
            
            /// <summary>
            /// Stores p in X, Y and Z with zero in W.
            /// </summary>
            public int AddAuxiliary(Float3 p)
            {
                auxiliary.Add(new Float4(p, 0));
                return auxiliary.Count - 1;
            }

            public int AddAuxiliary(Float4 p)
            {
                auxiliary.Add(p);
                return auxiliary.Count - 1;
            }

            /// <summary>
            /// Float4 entries are appended as they are, with no padding.
            /// </summary>
            public void AddAuxiliary(IEnumerable<Float4> uvs)
            {
                auxiliary.AddRange(uvs);
            }

            public void CreateTangentList()
            {
                CreateTangentList(0);
            }

            /// <summary>
            /// Unlike the other Create methods, this one keeps an existing tangent list, so calling
            /// it again does not drop tangents already added and estimatedCount is then ignored.
            /// </summary>
            public void CreateTangentList(int estimatedCount)
            {
                //construct tangent list if not currently
                if (this.tangents == null)
                    this.tangents = new List<Float3>(estimatedCount);
            }

            public void ExpandTangentCapacity(int byNewCount)
            {
                if (tangents == null)
                {
                    CreateTangentList(byNewCount);
                    return;
                }

                if (tangents.Capacity < tangents.Count + byNewCount)
                    tangents.Capacity = tangents.Count + byNewCount;
            }

            /// <summary>
            /// A NaN in any component turns the tangent into the zero vector, so one entry is still
            /// added and the list stays in step with the vertices.
            /// </summary>
            public int AddTangent(Float3 tan)
            {
                if (float.IsNaN(tan.X) || float.IsNaN(tan.Y) || float.IsNaN(tan.Z))
                    tan = Float3.Origin;

                tangents.Add(tan);
                return tangents.Count - 1;
            }

            public void AddTangents(IEnumerable<Float3> tans)
            {
                tangents.AddRange(tans);
            }

            public void CreateTangentWithOrientationList()
            {
                CreateTangentWithOrientationList(0);
            }

            /// <summary>
            /// Keeps an existing list, the same as CreateTangentList.
            /// </summary>
            public void CreateTangentWithOrientationList(int estimatedCount)
            {
                //construct tangent list if not currently
                if (this.tangentsWithOrientation == null)
                    this.tangentsWithOrientation = new List<Float4>(estimatedCount);
            }

            public void ExpandTangentWithOrientationCapacity(int byNewCount)
            {
                if (tangentsWithOrientation == null)
                {
                    CreateTangentWithOrientationList(byNewCount);
                    return;
                }

                if (tangentsWithOrientation.Capacity < tangentsWithOrientation.Count + byNewCount)
                    tangentsWithOrientation.Capacity = tangentsWithOrientation.Count + byNewCount;
            }

            /// <summary>
            /// Only X, Y and Z are tested for NaN, but when one is NaN the whole value, W included,
            /// becomes Float4.Origin.
            /// </summary>
            public int AddTangentWithOrientation(Float4 tan)
            {
                if (float.IsNaN(tan.X) || float.IsNaN(tan.Y) || float.IsNaN(tan.Z))
                    tan = Float4.Origin;

                tangentsWithOrientation.Add(tan);
                return tangentsWithOrientation.Count - 1;
            }

            public void AddTangentsWithOrientation(IEnumerable<Float4> tans)
            {
                tangentsWithOrientation.AddRange(tans);
            }

            /// <summary>
            /// Creates 8-bit indices with byte weights, replacing both lists; transformweightsf is
            /// left as it was.
            /// </summary>
            public void CreateTransformIndexList8(int estimatedCount)
            {
                transformindices8 = new List<Byte4>(estimatedCount);
                transformweights = new List<Byte4>(estimatedCount);
            }

            /// <summary>
            /// Creates 8-bit indices with float weights but leaves transformweights untouched;
            /// since the Add methods prefer transformweights whenever it is non-null, a byte weight
            /// list made earlier would still receive the weights.
            /// </summary>
            public void CreateTransformIndexList8F(int estimatedCount)
            {
                transformindices8 = new List<Byte4>(estimatedCount);
                transformweightsf = new List<Float4>(estimatedCount);
            }

            /// <summary>
            /// Creates 16-bit indices with byte weights, replacing both lists.
            /// </summary>
            public void CreateTransformIndexList16(int estimatedCount)
            {
                transformindices16 = new List<Short4>(estimatedCount);
                transformweights = new List<Byte4>(estimatedCount);
            }

            /// <summary>
            /// Creates 16-bit indices with float weights; transformweights is left as it was.
            /// </summary>
            public void CreateTransformIndexList16F(int estimatedCount)
            {
                transformindices16 = new List<Short4>(estimatedCount);
                transformweightsf = new List<Float4>(estimatedCount);
            }

            /// <summary>
            /// Single influence: the index goes in slot a with the other slots marked 0xff, and the
            /// weight is wrapped as (wgt, 0, 0, 0) and stored as bytes or floats depending on which
            /// weight list exists; if neither exists, only the index is added.
            /// </summary>
            public int AddTransformIndex(byte c, float wgt)
            {
                transformindices8.Add(new Byte4(c, 0xff, 0xff, 0xff));

                if (transformweights != null)
                    transformweights.Add(new Byte4(new Float4(wgt, 0, 0, 0)));
                else if (transformweightsf != null)
                    transformweightsf.Add(new Float4(wgt, 0, 0, 0));

                return transformindices8.Count - 1;
            }

            /// <summary>
            /// Four indices with float weights; the weights go through the Byte4 constructor when
            /// the byte weight list exists and are stored unchanged otherwise.
            /// </summary>
            public int AddTransformIndex(Byte4 c, Float4 wgts)
            {
                transformindices8.Add(c);

                if (transformweights != null)
                    transformweights.Add(new Byte4(wgts));
                else if (transformweightsf != null)
                    transformweightsf.Add(wgts);

                return transformindices8.Count - 1;
            }

            /// <summary>
            /// Requires transformweights to exist (CreateTransformIndexList8 or
            /// CreateTransformIndexList16); the float weight list is never touched here.
            /// </summary>
            public int AddTransformIndex(Byte4 c, Byte4 wgts)
            {
                transformindices8.Add(c);
                transformweights.Add(wgts);

                return transformindices8.Count - 1;
            }

            /// <summary>
            /// Both sequences are mapped lazily inside AddRange: each byte b becomes (b, 0xff,
            /// 0xff, 0xff), and each weight w becomes (w, 0, 0, 0) in the chosen weight form.
            /// </summary>
            public void AddTransformIndices(IEnumerable<byte> cs, IEnumerable<float> wgts)
            {
                transformindices8.AddRange(cs.Select(b => new Byte4(b, 0xff, 0xff, 0xff)));

                if (transformweights != null)
                    transformweights.AddRange(wgts.Select(w => new Byte4(new Float4(w, 0, 0, 0))));
                else if (transformweightsf != null)
                    transformweightsf.AddRange(wgts.Select(w => new Float4(w, 0, 0, 0)));
            }

            /// <summary>
            /// Four-slot indices are appended as they are; the weights follow the same
            /// byte-or-float choice as AddTransformIndex.
            /// </summary>
            public void AddTransformIndices(IEnumerable<Byte4> cs, IEnumerable<Float4> wgts)
            {
                transformindices8.AddRange(cs);

                if (transformweights != null)
                    transformweights.AddRange(wgts.Select(w => new Byte4(w)));
                else if (transformweightsf != null)
                    transformweightsf.AddRange(wgts);

            }

            /// <summary>
            /// Requires the byte weight list to exist.
            /// </summary>
            public void AddTransformIndices(IEnumerable<Byte4> cs, IEnumerable<Byte4> wgts)
            {
                transformindices8.AddRange(cs);
                transformweights.AddRange(wgts);
            }


            /// <summary>
            /// 16-bit form of the single-influence add; the unused slots hold short.MaxValue and
            /// the index goes into transformindices16.
            /// </summary>
            public int AddTransformIndex(short c, float wgt)
            {
                transformindices16.Add(new Short4(c, short.MaxValue, short.MaxValue, short.MaxValue));

                if (transformweights != null)
                    transformweights.Add(new Byte4(new Float4(wgt, 0, 0, 0)));
                else if (transformweightsf != null)
                    transformweightsf.Add(new Float4(wgt, 0, 0, 0));

                return transformindices16.Count - 1;
            }

            /// <summary>
            /// 16-bit indices with float weights, converted to bytes when the byte weight list
            /// exists.
            /// </summary>
            public int AddTransformIndex(Short4 c, Float4 wgts)
            {
                transformindices16.Add(c);

                if (transformweights != null)
                    transformweights.Add(new Byte4(wgts));
                else if (transformweightsf != null)
                    transformweightsf.Add(wgts);

                return transformindices16.Count - 1;
            }

            /// <summary>
            /// Requires transformweights to exist, as in the 8-bit byte-weight overload.
            /// </summary>
            public int AddTransformIndex(Short4 c, Byte4 wgts)
            {
                transformindices16.Add(c);
                transformweights.Add(wgts);

                return transformindices16.Count - 1;
            }

            /// <summary>
            /// Each short b becomes (b, MaxValue, MaxValue, MaxValue) and each weight w becomes (w,
            /// 0, 0, 0).
            /// </summary>
            public void AddTransformIndices(IEnumerable<short> cs, IEnumerable<float> wgts)
            {
                transformindices16.AddRange(cs.Select(b => new Short4(b, short.MaxValue, short.MaxValue, short.MaxValue)));

                if (transformweights != null)
                    transformweights.AddRange(wgts.Select(w => new Byte4(new Float4(w, 0, 0, 0))));
                else if (transformweightsf != null)
                    transformweightsf.AddRange(wgts.Select(w => new Float4(w, 0, 0, 0)));
            }

            public void AddTransformIndices(IEnumerable<Short4> cs, IEnumerable<Float4> wgts)
            {
                transformindices16.AddRange(cs);

                if (transformweights != null)
                    transformweights.AddRange(wgts.Select(w => new Byte4(w)));
                else if (transformweightsf != null)
                    transformweightsf.AddRange(wgts);

            }

            /// <summary>
            /// Requires the byte weight list to exist.
            /// </summary>
            public void AddTransformIndices(IEnumerable<Short4> cs, IEnumerable<Byte4> wgts)
            {
                transformindices16.AddRange(cs);
                transformweights.AddRange(wgts);
            }

            /// <summary>
            /// The count starts at 1 and carries over from vertex to vertex: for each vertex it
            /// keeps testing the slot at the current count and advancing while that slot is not the
            /// unused marker, and it returns at 4. Example: (3, 7, 0xff, 0xff) moves it to 2 and
            /// stops at slot 2, then (1, 0xff, 0xff, 0xff) only tests slot 2, so the result stays
            /// 2. With no index list the result is 1.
            /// </summary>
            public void RecomputeMaxTransformIndexCount()
            {
                maxTransformIndexCount = 1;

                if (!HasTransformIndices) return;

                if (transformindices8 != null)
                {
                    foreach (var s in transformindices8)
                    {
                        // Slot 0 is never tested, so a vertex always counts as using at least one
                        // slot.
                        while (s[maxTransformIndexCount] != 0xff)
                        {
                            ++maxTransformIndexCount;
                            // Returning at 4 also keeps the indexer from being asked for a fifth
                            // slot.
                            if (maxTransformIndexCount == 4) return;
                        }
                    }
                }

                if (transformindices16 != null)
                {
                    foreach (var s in transformindices16)
                    {
                        while (s[maxTransformIndexCount] != short.MaxValue)
                        {
                            ++maxTransformIndexCount;
                            if (maxTransformIndexCount == 4) return;
                        }
                    }
                }
            }

            /// <summary>
            /// Creates the list on the first call; shapes are stored in the order they are added.
            /// </summary>
            public void AddBlendShape(MeshBlendShape shape)
            {
                if (blendShapes == null)
                {
                    blendShapes = new List<MeshBlendShape>();
                }

                blendShapes.Add(shape);
            }
            
            public void CreateFacesList()
            {
                CreateFacesList(0);
            }

            /// <summary>
            /// Replaces any existing triangle list.
            /// </summary>
            public void CreateFacesList(int initialCapacity)
            {
                faces = new List<Int3>(initialCapacity);
            }

            /// <summary>
            /// Same growth rule as ExpandVertexCapacity, applied to the triangle list.
            /// </summary>
            public void ExpandFacesCapacity(int byNewCount)
            {
                if (faces == null)
                {
                    CreateFacesList(byNewCount);
                    return;
                }

                if (faces.Capacity < faces.Count + byNewCount)
                    faces.Capacity = faces.Count + byNewCount;
            }

            public void CreateFacesStripList()
            {
                CreateFacesStripList(0);
            }

            public void CreateFacesStripList(int initialCapacity)
            {
                facesStrip = new List<int>(initialCapacity);
            }

            /// <summary>
            /// Setting the list to null makes HasFaces false; the strip and line lists are
            /// unaffected.
            /// </summary>
            public void ClearFaces()
            {
                faces = null;
            }

            /// <summary>
            /// Stores the given list object itself, so later changes the caller makes to that list
            /// show up in this mesh and the other way round.
            /// </summary>
            public void CreateFacesStripList(List<int> strip)
            {
                facesStrip = strip;
            }

            public void ClearFacesStrip()
            {
                facesStrip = null;
            }

            /// <summary>
            /// Requires the triangle list to exist; no index is checked against the vertex count.
            /// </summary>
            public void AddTriangle(Int3 tri)
            {
                faces.Add(tri);
            }

            public void AddTriangle(int a, int b, int c)
            {
                faces.Add(new Int3(a, b, c));
            }

            public void AddFacesStrip(int ind)
            {
                facesStrip.Add(ind);
            }

            public void AddTriangles(IEnumerable<Int3> tris)
            {
                faces.AddRange(tris);
            }

            /// <summary>
            /// Adds offset to every corner, for example (0, 1, 2) with offset 100 becomes (100,
            /// 101, 102); this matches triangles whose vertices were appended to this mesh starting
            /// at index offset.
            /// </summary>
            public void AddTrianglesWithOffset(List<Int3> tris, int offset)
            {
                for (int i = 0; i < tris.Count; i++)
                {
                    AddTriangle(new Int3(tris[i].x + offset, tris[i].y + offset, tris[i].z + offset));
                }
            }

            /// <summary>
            /// Offsets each strip entry and appends it to the current strip, so the new entries
            /// continue straight on from the previous strip's end.
            /// </summary>
            public void AddFacesStripWithOffset(List<int> strip, int offset)
            {
                foreach (var s in strip)
                {
                    facesStrip.Add(s + offset);
                }
            }

            /// <summary>
            /// Reads the values three at a time; with 7 values, 7 / 3 gives 2 triangles and the
            /// last value is ignored.
            /// </summary>
            public void AddTriangles(short[] newtris)
            {
                for (int i = 0; i < newtris.Length / 3; i++)
                {
                    faces.Add(new Int3(newtris[i * 3], newtris[i * 3 + 1], newtris[i * 3 + 2]));
                }
            }

            public void AddTriangles(int[] newtris)
            {
                for (int i = 0; i < newtris.Length / 3; i++)
                {
                    faces.Add(new Int3(newtris[i * 3], newtris[i * 3 + 1], newtris[i * 3 + 2]));
                }
            }

            /// <summary>
            /// Splits the quad along its x–z diagonal: (0, 1, 2, 3) becomes (0, 1, 2) and (0, 2,
            /// 3), which keeps the quad's winding in both triangles.
            /// </summary>
            public void AddQuadrangle(Int4 quad)
            {
                // Split into two triangles
                faces.Add(new Int3(quad.x, quad.y, quad.z));
                faces.Add(new Int3(quad.x, quad.z, quad.w));
            }

            /// <summary>
            /// Reads four values per quad and splits each one as AddQuadrangle does; leftover
            /// values past the last full group of four are ignored.
            /// </summary>
            public void AddQuadrangles(int[] newquads)
            {
                for (int i = 0; i < newquads.Length / 4; i++)
                {
                    faces.Add(new Int3(newquads[i * 4], newquads[i * 4 + 1], newquads[i * 4 + 2]));
                    faces.Add(new Int3(newquads[i * 4], newquads[i * 4 + 2], newquads[i * 4 + 3]));
                }
            }

            public void AddQuadrangles(List<Int4> newquads)
            {
                for (int i = 0; i < newquads.Count; i++)
                {
                    AddQuadrangle(newquads[i]);
                }
            }

            /// <summary>
            /// Fans out from the first vertex: [5, 6, 7, 8] gives (5, 6, 7) and (5, 7, 8), and
            /// fewer than three entries add nothing.
            /// </summary>
            public void AddPolygon(List<int> newpoly)
            {
                for (int i = 1; i < newpoly.Count - 1; i++)
                {
                    faces.Add(new Int3(newpoly[0], newpoly[i], newpoly[i + 1]));
                }

            }

            /// <summary>
            /// Same fan rule as the list overload.
            /// </summary>
            public void AddPolygon(int[] newpoly)
            {
                for (int i = 1; i < newpoly.Length - 1; i++)
                {
                    faces.Add(new Int3(newpoly[0], newpoly[i], newpoly[i + 1]));
                }

            }

            /// <summary>
            /// Every point becomes a new vertex with no sharing, and the triangles fan from the
            /// first one: with n as the first new index, four points give (n, n+1, n+2) and (n,
            /// n+2, n+3). Fewer than three points return before any vertex is added.
            /// </summary>
            public void AddVertexPolygon(Float3[] verts)
            {
                if (verts.Length < 3) return;

                int a = AddVertex(verts[0]);
                int b = AddVertex(verts[1]);

                for (int i = 2; i < verts.Length; i++)
                {
                    int c = AddVertex(verts[i]);
                    AddTriangle(new Int3(a, b, c));
                    b = c;
                }
            }


            public void CreateLineList()
            {
                CreateLineList(0);
            }

            /// <summary>
            /// Replaces any existing line list.
            /// </summary>
            public void CreateLineList(int initialCapacity)
            {
                lines = new List<Int2>(initialCapacity);
            }

            public void AddLine(Int2 l)
            {
                lines.Add(l);
            }

            /// <summary>
            /// Joins consecutive entries: [1, 2, 3] gives (1, 2) and (2, 3), and a list of zero or
            /// one entries adds nothing.
            /// </summary>
            public void AddLineStrip(List<int> newlines)
            {
                for (int i = 0; i < newlines.Count - 1; i++)
                {
                    lines.Add(new Int2(newlines[i], newlines[i + 1]));
                }
            }

            public void AddLineStrip(int[] newlines)
            {
                for (int i = 0; i < newlines.Length - 1; i++)
                {
                    lines.Add(new Int2(newlines[i], newlines[i + 1]));
                }
            }

            public void AddLineStrip(short[] newlines)
            {
                for (int i = 0; i < newlines.Length - 1; i++)
                {
                    lines.Add(new Int2(newlines[i], newlines[i + 1]));
                }
            }

            /// <summary>
            /// Takes entries in pairs: [1, 2, 3, 4, 5] gives (1, 2) and (3, 4), and an odd final
            /// entry is ignored.
            /// </summary>
            public void AddLineList(List<int> newlines)
            {
                for (int i = 0; i < newlines.Count - 1; i += 2)
                {
                    lines.Add(new Int2(newlines[i], newlines[i + 1]));
                }
            }

            public void AddLineList(int[] newlines)
            {
                for (int i = 0; i < newlines.Length - 1; i += 2)
                {
                    lines.Add(new Int2(newlines[i], newlines[i + 1]));
                }
            }

            public void AddLineList(short[] newlines)
            {
                for (int i = 0; i < newlines.Length - 1; i += 2)
                {
                    lines.Add(new Int2(newlines[i], newlines[i + 1]));
                }
            }

            public void AddLines(List<Int2> newlines)
            {
                for (int i = 0; i < newlines.Count; i++)
                {
                    lines.Add(newlines[i]);
                }
            }

            /// <summary>
            /// Adds offset to both ends of every segment, in the same way AddTrianglesWithOffset
            /// shifts triangles.
            /// </summary>
            public void AddLinesWithOffset(List<Int2> newlines, int offset)
            {
                for (int i = 0; i < newlines.Count; i++)
                {
                    lines.Add(new Int2(newlines[i].x + offset, newlines[i].y + offset));
                }
            }

            /// <summary>
            /// Replaces any existing submesh list.
            /// </summary>
            public void CreateSubMeshList(int capacity = 0)
            {
                subMeshFaceRanges = new List<MeshSubMeshDescriptor>(capacity);
            }

            /// <summary>
            /// Requires CreateSubMeshList first; the start and count are stored without any check
            /// against the index lists.
            /// </summary>
            public void AddSubMesh(int indexStart, int indexCount)
            {
                subMeshFaceRanges.Add(new MeshSubMeshDescriptor
                {
                    IndexStart = indexStart,
                    IndexCount = indexCount
                });
            }

            public void AddSubMeshes(IEnumerable<MeshSubMeshDescriptor> submeshspans)
            {
                subMeshFaceRanges.AddRange(submeshspans);
            }

            /// <summary>
            /// Reads vertices.Count directly, so the vertex list must exist.
            /// </summary>
            public void Transform(Matrix34 transform)
            {
                TransformSubRegion(transform, 0, vertices.Count);
            }

            /// <summary>
            /// Transforms positions, normals and tangents only in [firstvert, firstvert +
            /// numverts), but rebuilds the bounds over every vertex and may flip the winding of
            /// every triangle. Normal and tangent lists are indexed over the same range, so they
            /// must be at least that long.
            /// </summary>
            public void TransformSubRegion(Matrix34 transform, int firstvert, int numverts)
            {
                if (HasVertices)
                {
                    // The box is reset and then widened from all three ranges, because the moved
                    // vertices can shrink it as well as grow it.
                    boundingbox.SetAccumulationStartValues();

                    for (int i = 0; i < firstvert; ++i)
                    {
                        boundingbox.ExpandToInclude(vertices[i]);
                    }

                    for (int i = firstvert; i < firstvert + numverts; ++i)
                    {
                        vertices[i] = transform.Transform(vertices[i]);
                        boundingbox.ExpandToInclude(vertices[i]);
                    }

                    for (int i = firstvert + numverts; i < vertices.Count; ++i)
                    {
                        boundingbox.ExpandToInclude(vertices[i]);
                    }
                }

                if (HasNormals)
                {
                    // Normals use the inverse transpose so they stay perpendicular under
                    // non-uniform scale; Transform3x3 applies only the 3x3 part, so translation
                    // has no effect.
                    Matrix34 normaltransform = Matrix34.Transpose(transform).Invert();

                    for (int i = firstvert; i < firstvert + numverts; ++i)
                    {
                        normals[i] = normaltransform.Transform3x3(normals[i]).Normalize();
                    }
                }

                if (HasTangents)
                {
                    Matrix34 tangenttransform = Matrix34.Transpose(transform).Invert();

                    for (int i = firstvert; i < firstvert + numverts; ++i)
                    {
                        tangents[i] = tangenttransform.Transform3x3(tangents[i]).Normalize();
                    }
                }
                else if (HasTangentsWithOrientation)
                {
                    Matrix34 tangenttransform = Matrix34.Transpose(transform).Invert();

                    for (int i = firstvert; i < firstvert + numverts; ++i)
                    {
                        // Only the XYZ direction is transformed and normalized; the original W is
                        // put back on the result.
                        tangentsWithOrientation[i] = tangenttransform.Transform3x3(tangentsWithOrientation[i].XYZ).Normalize().XYZw(tangentsWithOrientation[i].W);
                    }
                }


                // A negative determinant means the transform mirrors the geometry, so swapping y
                // and z restores front-facing winding: (0, 1, 2) becomes (0, 2, 1). The swap runs
                // over every face, not only those in the range, and the strip is left unchanged.
                if (transform.CalculateDeterminant() < 0.0f && HasFaces)
                {
                    //reverse winding
                    for (int i = 0; i < faces.Count; ++i)
                    {
                        Int3 f = faces[i];
                        int temp = f.z;
                        f.z = f.y;
                        f.y = temp;
                        faces[i] = f;
                    }

                }

            }

            /// <summary>
            /// Pads each existing per-vertex list that is shorter than the vertex list, up to the
            /// vertex count. Colors get white, normals, tangents and UVs get zeros, transform
            /// indices get index 0 in the first slot with the rest unused, and weights get 1 on the
            /// first slot. Longer lists are not trimmed, and with no vertex list nothing happens.
            /// </summary>
            public void EnforceArrayLengthMatching()
            {
                if (!HasVertices) return;

                if (colors != null) while (colors.Count < vertices.Count)
                    {
                        colors.Add(Color4.White);
                    }

                if (tangents != null) while (tangents.Count < vertices.Count)
                    {
                        tangents.Add(Float3.Origin);
                    }

                if (tangentsWithOrientation != null) while (tangentsWithOrientation.Count < vertices.Count)
                    {
                        tangentsWithOrientation.Add(Float4.Origin);
                    }

                if (texturecoordinates != null) while (texturecoordinates.Count < vertices.Count)
                    {
                        texturecoordinates.Add(Float2.Origin);
                    }

                if (texturecoordinates2 != null) while (texturecoordinates2.Count < vertices.Count)
                    {
                        texturecoordinates2.Add(Float2.Origin);
                    }

                if (texturecoordinates3 != null) while (texturecoordinates3.Count < vertices.Count)
                    {
                        texturecoordinates3.Add(Float2.Origin);
                    }

                if (texturecoordinates4 != null) while (texturecoordinates4.Count < vertices.Count)
                    {
                        texturecoordinates4.Add(Float2.Origin);
                    }

                if (normals != null) while (normals.Count < vertices.Count)
                    {
                        normals.Add(Float3.Origin);
                    }

                if (transformindices8 != null) while (transformindices8.Count < vertices.Count)
                    {
                        // A padded vertex is bound entirely to transform 0, which the weight
                        // padding of (1, 0, 0, 0) below matches.
                        transformindices8.Add(new Byte4(0, 0xff, 0xff, 0xff));
                    }

                if (transformindices16 != null) while (transformindices16.Count < vertices.Count)
                    {
                        transformindices16.Add(new Short4(0, short.MaxValue, short.MaxValue, short.MaxValue));
                    }

                if (transformweights != null) while (transformweights.Count < vertices.Count)
                    {
                        transformweights.Add(new Byte4(new Float4(1, 0, 0, 0)));
                    }


                if (transformweightsf != null) while (transformweightsf.Count < vertices.Count)
                    {
                        transformweightsf.Add(new Float4(1, 0, 0, 0));
                    }

            }

            //!returns the index of the new vertex, -1 if unsuccessful
            public int DuplicateVertex(int index)
            {
                // The copy is appended to this same mesh, so the new index is past the old end of
                // the vertex list.
                return DuplicateVertexIntoMesh(index, this);
            }

            //!returns the index of the new vertex in the destination mesh, -1 if unsuccessful
            public int DuplicateVertexIntoMesh(int index, Mesh destinationMesh)
            {
                int ret = -1;
                if (HasVertices)
                {
                    if (destinationMesh.Vertices == null) destinationMesh.CreateVertexList();
                    destinationMesh.vertices.Add(vertices[index]);
                    ret = destinationMesh.vertices.Count - 1; //will always be nonnegative 
                }

                if (HasColors)
                {
                    if (destinationMesh.Colors == null) destinationMesh.CreateColorList();
                    destinationMesh.colors.Add(colors[index]);
                }

                if (HasTangents)
                {
                    if (destinationMesh.Tangents == null) destinationMesh.CreateTangentList();
                    destinationMesh.tangents.Add(tangents[index]);
                }
                else if (HasTangentsWithOrientation)
                {
                    if (destinationMesh.TangentsWithOrientation == null) destinationMesh.CreateTangentWithOrientationList();
                    destinationMesh.tangentsWithOrientation.Add(tangentsWithOrientation[index]);
                }

                if (HasNormals)
                {
                    if (destinationMesh.Normals == null) destinationMesh.CreateNormalList();
                    destinationMesh.normals.Add(normals[index]);
                }

                if (HasTextureCoordinates)
                {
                    if (destinationMesh.TextureCoordinates == null) destinationMesh.CreateTextureCoordinateList();
                    destinationMesh.texturecoordinates.Add(texturecoordinates[index]);
                }

                if (HasTextureCoordinates2)
                {
                    if (destinationMesh.TextureCoordinates2 == null) destinationMesh.CreateTextureCoordinateList2();
                    destinationMesh.texturecoordinates2.Add(texturecoordinates2[index]);
                }

                if (HasTextureCoordinates3)
                {
                    if (destinationMesh.TextureCoordinates3 == null) destinationMesh.CreateTextureCoordinateList3();
                    destinationMesh.texturecoordinates3.Add(texturecoordinates3[index]);
                }

                if (HasTextureCoordinates4)
                {
                    if (destinationMesh.TextureCoordinates4 == null) destinationMesh.CreateTextureCoordinateList4();
                    destinationMesh.texturecoordinates4.Add(texturecoordinates4[index]);
                }

                if (transformindices8 != null)
                {
                    if (destinationMesh.TransformIndices8 == null)
                    {
                        // The destination gets the same weight form as this mesh, with a starting
                        // capacity of 32.
                        if (transformweights != null) destinationMesh.CreateTransformIndexList8(32);
                        else if (transformweightsf != null) destinationMesh.CreateTransformIndexList8F(32);
                    }
                    destinationMesh.transformindices8.Add(transformindices8[index]);

                    // Each weight list the destination has is filled from this mesh's list of the
                    // same form at the same index.
                    if (destinationMesh.transformweights != null) destinationMesh.transformweights.Add(transformweights[index]);
                    if (destinationMesh.transformweightsf != null) destinationMesh.transformweightsf.Add(transformweightsf[index]);
                }

                if (transformindices16 != null)
                {
                    if (destinationMesh.TransformIndices16 == null)
                    {
                        if (transformweights != null) destinationMesh.CreateTransformIndexList16(32);
                        else if (transformweightsf != null) destinationMesh.CreateTransformIndexList16F(32);
                    }
                    destinationMesh.transformindices16.Add(transformindices16[index]);

                    if (destinationMesh.transformweights != null) destinationMesh.transformweights.Add(transformweights[index]);
                    if (destinationMesh.transformweightsf != null) destinationMesh.transformweightsf.Add(transformweightsf[index]);
                }

                return ret;
            }
            /// <summary>
            /// Replaces every corner that equals sourcevertex: face (4, 7, 4) with 4 changed to 9
            /// becomes (9, 7, 9); each test reads the face as already updated by the test before
            /// it.
            /// </summary>
            public void ChangeFaceVertex(int faceindex, int sourcevertex, int destinationvertex)
            {
                if (!HasFaces) return;

                if (faces[faceindex].x == sourcevertex)
                    faces[faceindex] = new Int3(destinationvertex, faces[faceindex].y, faces[faceindex].z);
                if (faces[faceindex].y == sourcevertex)
                    faces[faceindex] = new Int3(faces[faceindex].x, destinationvertex, faces[faceindex].z);
                if (faces[faceindex].z == sourcevertex)
                    faces[faceindex] = new Int3(faces[faceindex].x, faces[faceindex].y, destinationvertex);
            }

            /// <summary>
            /// Requires the vertex list; the box is reset and then widened over every vertex.
            /// </summary>
            public void RecomputeBounds()
            {
                boundingbox.SetAccumulationStartValues();

                for (int i = 0; i < vertices.Count; ++i)
                {
                    boundingbox.ExpandToInclude(vertices[i]);
                }

            }

            /// <summary>
            /// Compares two vertices attribute by attribute and fails on the first mismatch. The
            /// same index matches at once and a negative index fails at once. A list too short for
            /// either index is skipped rather than failing the comparison.
            /// </summary>
            public bool CheckVertexMatching(int vert1, int vert2, float tolerance, VertexComparisonOptions options)
            {
                // Comparing squared distances avoids square roots: a tolerance of 0.01 becomes a
                // limit of 0.0001.
                float tolsqr = tolerance * tolerance;
                if (vert1 == vert2) return true;
                if (vert1 < 0 || vert2 < 0) return false;

                if (vertices != null && vertices.Count > vert1 && vertices.Count > vert2)
                {
                    Float3 fa = vertices[vert1];
                    Float3 fb = vertices[vert2];
                    Float3 fd = new Float3(fa.X - fb.X, fa.Y - fb.Y, fa.Z - fb.Z);
                    if ((fd.X * fd.X + fd.Y * fd.Y + fd.Z * fd.Z) > tolsqr) return false;
                }
                // Normals are compared unless the options say to ignore them; a zero-length normal
                // on either side skips the check, and otherwise the normalized dot product must
                // reach 0.134.
                if (options != VertexComparisonOptions.IgnoreNormals &&
                    options != VertexComparisonOptions.IgnoreNormalsAndTexCoords && normals != null && normals.Count > vert1 && normals.Count > vert2)
                {
                    Float3 fa = normals[vert1];
                    Float3 fb = normals[vert2];
                    float la = fa.X * fa.X + fa.Y * fa.Y + fa.Z * fa.Z, lb = fb.X * fb.X + fb.Y * fb.Y + fb.Z * fb.Z;
                    if (la != 0 && lb != 0)
                    {
                        fa = fa.Normalize();
                        fb = fb.Normalize();

                        if (fa.X * fb.X + fa.Y * fb.Y + fa.Z * fb.Z < 0.134) return false;
                    }
                }
                // Each UV set that both vertices have is checked against the same squared
                // tolerance as the positions.
                if (options != VertexComparisonOptions.IgnoreNormalsAndTexCoords &&
                   options != VertexComparisonOptions.IgnoreTexCoords)
                {
                    if (texturecoordinates != null && texturecoordinates.Count > vert1 && texturecoordinates.Count > vert2)
                    {
                        if (Float2.Distance2(texturecoordinates[vert1], texturecoordinates[vert2]) > tolsqr) return false;
                    }
                    if (texturecoordinates2 != null && texturecoordinates2.Count > vert1 && texturecoordinates2.Count > vert2)
                    {
                        if (Float2.Distance2(texturecoordinates2[vert1], texturecoordinates2[vert2]) > tolsqr) return false;
                    }
                    if (texturecoordinates3 != null && texturecoordinates3.Count > vert1 && texturecoordinates3.Count > vert2)
                    {
                        if (Float2.Distance2(texturecoordinates3[vert1], texturecoordinates3[vert2]) > tolsqr) return false;
                    }
                    if (texturecoordinates4 != null && texturecoordinates4.Count > vert1 && texturecoordinates4.Count > vert2)
                    {
                        if (Float2.Distance2(texturecoordinates4[vert1], texturecoordinates4[vert2]) > tolsqr) return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Returns false with no vertex list; every other existing per-vertex list must hold
            /// exactly as many entries as the vertex list.
            /// </summary>
            public bool CheckArrayLengthMatching()
            {
                if (!HasVertices) return false;

                if (HasColors && colors.Count != vertices.Count) return false;
                if (HasTangents && tangents.Count != vertices.Count) return false;
                if (HasTangentsWithOrientation && tangentsWithOrientation.Count != vertices.Count) return false;
                if (HasNormals && normals.Count != vertices.Count) return false;
                if (HasTextureCoordinates && texturecoordinates.Count != vertices.Count) return false;
                if (HasTextureCoordinates2 && texturecoordinates2.Count != vertices.Count) return false;
                if (HasTextureCoordinates3 && texturecoordinates3.Count != vertices.Count) return false;
                if (HasTextureCoordinates4 && texturecoordinates4.Count != vertices.Count) return false;
                if (transformindices8 != null && transformindices8.Count != vertices.Count) return false;
                if (transformindices16 != null && transformindices16.Count != vertices.Count) return false;
                if (HasTransformWeights && transformweights.Count != vertices.Count) return false;
                if (HasTransformWeightsF && transformweightsf.Count != vertices.Count) return false;
                return true;
            }

            /// <summary>
            /// Looks up the three corner positions of face faceind; both the face and its vertex
            /// indices must be in range.
            /// </summary>
            public Triangle ConstructTriangleFromFace(int faceind)
            {
                return new Triangle(vertices[faces[faceind].x], vertices[faces[faceind].y], vertices[faces[faceind].z]);
            }

            /// <summary>
            /// Cache of face indices weighted by triangle area; it is built lazily by
            /// ConstructFaceProbabilityByArea.
            /// </summary>
            protected ProbabilitySet<int> faceProbabilityByArea = null;
            /// <summary>
            /// Runs once, and each later call returns early; face i is paired with the area of its
            /// triangle, and a mesh without a triangle list gets an empty set.
            /// </summary>
            private void ConstructFaceProbabilityByArea()
            {
                if (faceProbabilityByArea != null) return;

                faceProbabilityByArea = new ProbabilitySet<int>();
                if(Faces != null)
                faceProbabilityByArea.Initialize(Faces.Select((f, i) => new Pair<int, float>(i, ConstructTriangleFromFace(i).ComputeArea())));
            }

            /// <summary>
            /// The first read builds the set from the triangles present at that moment, and later
            /// reads reuse it.
            /// </summary>
            public ProbabilitySet<int> FaceProbabilityByArea
            {
                get
                {
                    if (faceProbabilityByArea == null) ConstructFaceProbabilityByArea();
                    return faceProbabilityByArea;
                }
            }
            /// <summary>
            /// Taken from the probability set built over the per-face areas, so the first access
            /// builds that set.
            /// </summary>
            public float SurfaceArea { get { return FaceProbabilityByArea.TotalProbability; } }

            /// <summary>
            /// The strip adds Count - 2 triangles: a strip of 6 entries adds 4.
            /// </summary>
            public int NumTotalFaces { get { int ret = 0; if (HasFaces) ret += faces.Count; if (HasFacesStrip) ret += facesStrip.Count - 2; return ret; } }
            public bool HasVertices { get { return vertices != null; } }
            public bool HasColors { get { return colors != null; } }
            public bool HasTextureCoordinates { get { return texturecoordinates != null; } }
            public bool HasTextureCoordinates2 { get { return texturecoordinates2 != null; } }
            public bool HasTextureCoordinates3 { get { return texturecoordinates3 != null; } }
            public bool HasTextureCoordinates4 { get { return texturecoordinates4 != null; } }
            public bool HasNormals { get { return normals != null; } }
            public bool HasTangents { get { return tangents != null; } }
            public bool HasTangentsWithOrientation { get { return tangentsWithOrientation != null; } }
            public bool HasFaces { get { return faces != null; } }
            public bool HasFacesStrip { get { return facesStrip != null; } }
            public bool HasAnyFaces { get { return HasFaces || HasFacesStrip; } }
            public bool HasLines { get { return lines != null; } }
            public bool HasTransformIndices { get { return transformindices8 != null || transformindices16 != null; } }
            public bool HasTransformWeights { get { return transformweights != null; } }
            public bool HasTransformWeightsF { get { return transformweightsf != null; } }
            public bool HasAuxiliary { get { return auxiliary != null; } }
            public bool HasSubMeshes { get { return subMeshFaceRanges != null; } }
            public bool HasBlendShapes { get { return blendShapes != null; } }



            /// <summary>
            /// Three indices per triangle, one per strip entry and two per line: 10 faces, a
            /// 12-entry strip and 4 lines give 30 + 12 + 8 = 50.
            /// </summary>
            public int NumTotalIndices
            {
                get
                {
                    int numtotalindices = 0;
                    if (faces != null) numtotalindices += faces.Count * 3;
                    if (facesStrip != null) numtotalindices += facesStrip.Count;
                    if (lines != null) numtotalindices += lines.Count * 2;

                    return numtotalindices;
                }
            }

            /// <summary>
            /// With the same example, 10 faces, 12 - 2 = 10 strip triangles and 4 lines give 24
            /// primitives.
            /// </summary>
            public int PrimitiveCount
            {
                get
                {
                    int numprimitives = 0;
                    if (faces != null) numprimitives += faces.Count;
                    if (facesStrip != null) numprimitives += facesStrip.Count - 2;
                    if (lines != null) numprimitives += lines.Count;

                    return numprimitives;
                }
            }

            //!Return a text string with number of triangles and number of vertices and bounds
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                if (HasFaces && HasVertices)
                    sb.Append(string.Format("Mesh: {0} faces, {1} vertices, bounds {2}",
                                            faces.Count,
                                            vertices.Count,
                                            BoundingBox));
                else
                    sb.Append("Mesh: Uninitialized (No faces or vertices)");

                if (HasSubMeshes)
                {
                    sb.Append($", {SubMeshCount} submeshes");
                }

                if (HasBlendShapes)
                {
                    sb.Append($", {blendShapes.Count} blendshapes");
                }

                return sb.ToString();
            }

            /// <summary>
            /// Builds the copy through the Create and Add methods, so the lists are new lists and
            /// the clone's bounds are rebuilt by AddVertices. The strip is the exception:
            /// CreateFacesStripList(List&lt;int&gt;) stores the reference, so both meshes share one
            /// strip list. When both tangent lists exist, only tangents is copied.
            /// </summary>
            public object Clone()
            {
                Mesh m = new Mesh();

                if (HasVertices)
                {
                    m.CreateVertexList(vertices.Count);
                    m.AddVertices(vertices);
                }

                if (HasColors)
                {
                    m.CreateColorList(colors.Count);
                    m.AddColors(colors);
                }

                if (HasFaces)
                {
                    m.CreateFacesList(faces.Count);
                    m.AddTriangles(faces);
                }

                if (HasFacesStrip)
                {
                    m.CreateFacesStripList(facesStrip);
                }

                if (HasLines)
                {
                    m.CreateLineList();
                    m.AddLines(lines);
                }

                if (HasNormals)
                {
                    m.CreateNormalList(normals.Count);
                    m.AddNormals(normals);
                }

                if (HasTangents)
                {
                    m.CreateTangentList(tangents.Count);
                    m.AddTangents(tangents);
                }
                else if (HasTangentsWithOrientation)
                {
                    m.CreateTangentWithOrientationList(tangentsWithOrientation.Count);
                    m.AddTangentsWithOrientation(tangentsWithOrientation);
                }

                if (HasTextureCoordinates)
                {
                    m.CreateTextureCoordinateList(texturecoordinates.Count);
                    m.AddTextureCoordinates(texturecoordinates);
                }
                if (HasTextureCoordinates2)
                {
                    m.CreateTextureCoordinateList2(texturecoordinates2.Count);
                    m.AddTextureCoordinates2(texturecoordinates2);
                }
                if (HasTextureCoordinates3)
                {
                    m.CreateTextureCoordinateList3(texturecoordinates3.Count);
                    m.AddTextureCoordinates3(texturecoordinates3);
                }
                if (HasTextureCoordinates4)
                {
                    m.CreateTextureCoordinateList4(texturecoordinates4.Count);
                    m.AddTextureCoordinates4(texturecoordinates4);
                }

                if (transformindices8 != null)
                {
                    // Indices and weights are passed as a pair; the overload taken depends on the
                    // weight list's element type, and the clone gets the same weight form.
                    if (transformweightsf != null) { m.CreateTransformIndexList8F(transformindices8.Count); m.AddTransformIndices(transformindices8, transformweightsf); }
                    else { m.CreateTransformIndexList8(transformindices8.Count); m.AddTransformIndices(transformindices8, transformweights); }
                }

                if (transformindices16 != null)
                {
                    if (transformweightsf != null) { m.CreateTransformIndexList16F(transformindices16.Count); m.AddTransformIndices(transformindices16, transformweightsf); }
                    else { m.CreateTransformIndexList16(transformindices16.Count); m.AddTransformIndices(transformindices16, transformweights); }
                }

                // Copied directly because none of the Create or Add calls above computes it.
                m.maxTransformIndexCount = maxTransformIndexCount;

                if (HasSubMeshes)
                {
                    m.CreateSubMeshList(subMeshFaceRanges.Count);
                    m.AddSubMeshes(subMeshFaceRanges);
                }

                return m;
            }

            /// <summary>
            /// Shrinks the capacity of each non-null list named here to its count, releasing what
            /// the Expand methods reserved.
            /// </summary>
            public void CompactMemory()
            {
                if (vertices != null) vertices.TrimExcess();
                if (colors != null) colors.TrimExcess();
                if (normals != null) normals.TrimExcess();
                if (tangents != null) tangents.TrimExcess();
                if (tangentsWithOrientation != null) tangentsWithOrientation.TrimExcess();
                if (faces != null) faces.TrimExcess();
                if (lines != null) lines.TrimExcess();
                if (transformindices8 != null) transformindices8.TrimExcess();
                if (transformindices16 != null) transformindices16.TrimExcess();
                if (transformweights != null) transformweights.TrimExcess();
                if (transformweightsf != null) transformweightsf.TrimExcess();
            }

            /// <summary>
            /// Picks a face with probability weighted by its area, then a uniformly spread point
            /// inside it, so the points are even over the whole surface; with no triangle list the
            /// result is the origin.
            /// </summary>
            public Float3 SampleRandomly()
            {
                if (!HasFaces) return Float3.Origin;


                int triIdx = FaceProbabilityByArea.Sample();
                Float3 p0 = Vertices[Faces[triIdx].x];
                Float3 p1 = Vertices[Faces[triIdx].y];
                Float3 p2 = Vertices[Faces[triIdx].z];


                float u = Rand.RandomF();
                float v = Rand.RandomF();
                // Points with u + v > 1 fall outside the triangle, and the reflection folds them
                // back in: u = 0.7, v = 0.6 becomes u = 0.4, v = 0.3.
                if (u + v > 1) { float c = 1 - v; v = 1 - u; u = c; }
                return p0 + Float3.FromTo(p0, p1) * u + Float3.FromTo(p0, p2) * v;
            }

            /// <summary>
            /// Same sampling as the overload above; it also returns the face normal, or the Y axis
            /// when there are no faces.
            /// </summary>
            public void SampleRandomly(out Float3 pos, out Float3 nrm)
            {
                if (!HasFaces)
                {
                    pos = Float3.Origin;
                    nrm = Float3.YAxis;
                    return;
                }
                
                int triIdx = FaceProbabilityByArea.Sample();
                Float3 p0 = Vertices[Faces[triIdx].x];
                Float3 p1 = Vertices[Faces[triIdx].y];
                Float3 p2 = Vertices[Faces[triIdx].z];

                float u = Rand.RandomF();
                float v = Rand.RandomF();
                if (u + v > 1) { float c = 1 - v; v = 1 - u; u = c; }

                pos = p0 + Float3.FromTo(p0, p1) * u + Float3.FromTo(p0, p2) * v;

                // The cross product follows the face winding, and a zero-area face falls back to
                // the Y axis through SafeNormalize.
                nrm = Float3.Cross(p1 - p0, p2 - p0).SafeNormalize(Float3.YAxis);
            }

            /// <summary>
            /// Writes under the current mesh version in a fixed order that Read follows field by
            /// field, so any field added here needs a matching, version-checked read at the same
            /// position.
            /// </summary>
            public void Write(IBinaryWriter writer)
            {
                using (var f = writer.PushVersion(ModelIO.MSHCurrent))
                {
                    BinaryStreamHelpers.WriteList(vertices, writer);
                    BinaryStreamHelpers.WriteList(normals, writer);
                    BinaryStreamHelpers.WriteList(tangents, writer);
                    BinaryStreamHelpers.WriteList(tangentsWithOrientation, writer);
                    BinaryStreamHelpers.WriteList(texturecoordinates, writer);
                    BinaryStreamHelpers.WriteList(texturecoordinates2, writer);
                    BinaryStreamHelpers.WriteList(texturecoordinates3, writer);
                    BinaryStreamHelpers.WriteList(texturecoordinates4, writer);
                    BinaryStreamHelpers.WriteList(colors, writer);
                    BinaryStreamHelpers.WriteList(auxiliary, writer);
                    // The field count is written after the auxiliary list, and Read takes it in
                    // that same order.
                    writer.Write(auxCount);

                    BinaryStreamHelpers.WriteList(transformindices8, writer);
                    BinaryStreamHelpers.WriteList(transformindices16, writer);

                    BinaryStreamHelpers.WriteList(transformweights, writer);
                    BinaryStreamHelpers.WriteList(transformweightsf, writer);

                    writer.Write(maxTransformIndexCount);

                    // Matrices are written only when an index list is non-empty. An empty list is
                    // written as count 0 and read back as null, so Read's null check agrees.
                    if ((transformindices8 != null && transformindices8.Count > 0) || transformindices16 != null && transformindices16.Count > 0)
                    {
                        BinaryStreamHelpers.WriteList(inverseBindingMatrices, writer);
                    }

                    BinaryStreamHelpers.WriteList(faces, writer);
                    // Strip entries are plain ints, so an explicit delegate writes each one.
                    BinaryStreamHelpers.WriteList(facesStrip, writer, (b, w) => { w.Write(b); });
                    BinaryStreamHelpers.WriteList(lines, writer);
                    boundingbox.Write(writer);

                    BinaryStreamHelpers.WriteList(subMeshFaceRanges, writer);
                    BinaryStreamHelpers.WriteList(blendShapes, writer);
                }
            }

            /// <summary>
            /// Assigns every list from the stream and branches on the stream version for fields
            /// that older data lacks.
            /// </summary>
            public void Read(IBinaryReader reader)
            {
                using (var f = reader.PushVersion())
                {
                    BinaryStreamHelpers.ReadListValueType(out vertices, reader);
                    BinaryStreamHelpers.ReadListValueType(out normals, reader);
                    BinaryStreamHelpers.ReadListValueType(out tangents, reader);
                    // Streams older than the oriented-tangent version hold no such list, so it is
                    // set to null.
                    if (reader.VersionAtOrAbove(ModelIO.MSHWithOrientedTangents))
                    {
                        BinaryStreamHelpers.ReadListValueType(out tangentsWithOrientation, reader);
                    }
                    else
                    {
                        tangentsWithOrientation = null;
                    }

                    BinaryStreamHelpers.ReadListValueType(out texturecoordinates, reader);

                    if (reader.VersionAtOrAbove(ModelIO.MSHWithMultipleUVs))
                    {
                        BinaryStreamHelpers.ReadListValueType(out texturecoordinates2, reader);
                        BinaryStreamHelpers.ReadListValueType(out texturecoordinates3, reader);
                        BinaryStreamHelpers.ReadListValueType(out texturecoordinates4, reader);
                    }

                    BinaryStreamHelpers.ReadListValueType(out colors, reader);
                    BinaryStreamHelpers.ReadListValueType(out auxiliary, reader);
                    auxCount = reader.ReadInt32();

                    // Older streams store one transform index byte per vertex; it is read into
                    // slot a with the other slots unused, every vertex gets a byte weight of 1 on
                    // that slot, and the index count is set to 1.
                    if (reader.VersionAtOrAbove(ModelIO.MSHWithMultipleTransformIndices))
                    {
                        BinaryStreamHelpers.ReadListValueType(out transformindices8, reader);
                        if (reader.VersionAtOrAbove(ModelIO.MSHWith16bitTransformIndices))
                        {
                            BinaryStreamHelpers.ReadListValueType(out transformindices16, reader);
                        }
                        else
                        {
                            transformindices16 = null;
                        }

                        BinaryStreamHelpers.ReadListValueType(out transformweights, reader);
                        if (reader.VersionAtOrAbove(ModelIO.MSHWithFloatTransformWeights))
                        {
                            BinaryStreamHelpers.ReadListValueType(out transformweightsf, reader);
                        }
                        maxTransformIndexCount = reader.ReadInt32();

                        // Mirrors the condition in Write: an empty index list comes back as null,
                        // so no matrices are read for it.
                        if ((transformindices8 != null || transformindices16 != null) && reader.VersionAtOrAbove(ModelIO.MSHWithInverseTransformBindings))
                        {
                            BinaryStreamHelpers.ReadList(out inverseBindingMatrices, reader);
                        }
                    }
                    else
                    {
                        BinaryStreamHelpers.ReadListValueType(out transformindices8, reader, (ref Byte4 b, IBinaryReader r) =>
                        {
                            b.a = r.ReadByte();
                            b.b = 0xff;
                            b.c = 0xff;
                            b.d = 0xff;
                        });

                        if(transformindices8 != null)
                        {
                            transformweights = new List<Byte4>(transformindices8.Count);
                            for(int i=0; i<transformindices8.Count; ++i)
                            {
                                transformweights.Add(new Byte4(new Float4(1, 0, 0, 0)));
                            }
                        }
                        transformindices16 = null;
                        transformweightsf = null;
                        maxTransformIndexCount = 1;
                    }

                    BinaryStreamHelpers.ReadListValueType(out faces, reader);
                    // The delegate reads each strip entry as an Int32, matching the writer
                    // delegate in Write.
                    BinaryStreamHelpers.ReadListValueType(out facesStrip, reader, (ref int i, IBinaryReader r) =>
                    {
                        i = r.ReadInt32();
                    });
                    BinaryStreamHelpers.ReadListValueType(out lines, reader);
                    // The stored box is read as it was written rather than recomputed from the
                    // positions.
                    boundingbox.Read(reader);

                    if (reader.VersionAtOrAbove(ModelIO.MSHWithSubMeshRanges))
                    {
                        BinaryStreamHelpers.ReadList(out subMeshFaceRanges, reader);
                    }
                    
                    // Streams older than the blend-shape version carry no shapes, so the list is
                    // set to null.
                    if (reader.VersionAtOrAbove(ModelIO.MSHWithBlendShapes))
                    {
                        BinaryStreamHelpers.ReadList(out blendShapes, reader);
                    }
                    else
                    {
                        blendShapes = null;
                    }
                    
                }
            }

            /// <summary>
            /// One blend shape frame: a weight plus per-vertex offset lists for positions, normals
            /// and tangents, streamed as the weight followed by the three lists.
            /// </summary>
            public class MeshBlendShapeFrame : IBinaryStreamSerializable
            {
                public float weight;

                public List<Float3> deltaVerts;
                public List<Float3> deltaNormals;
                public List<Float3> deltaTangents;

                public void Write(IBinaryWriter writer)
                {
                    writer.Write(weight);

                    BinaryStreamHelpers.WriteList(deltaVerts, writer);
                    BinaryStreamHelpers.WriteList(deltaNormals, writer);
                    BinaryStreamHelpers.WriteList(deltaTangents, writer);


                }

                public void Read(IBinaryReader reader)
                {
                    weight = reader.ReadSingle();

                    BinaryStreamHelpers.ReadListValueType(out deltaVerts, reader);
                    BinaryStreamHelpers.ReadListValueType(out deltaNormals, reader);
                    BinaryStreamHelpers.ReadListValueType(out deltaTangents, reader);
                }
            }
            /// <summary>
            /// A named blend shape with its frames; the name is streamed before the frame list and
            /// read back in that same order.
            /// </summary>
            public class MeshBlendShape : IBinaryStreamSerializable
            {
                public string name;
                public List<MeshBlendShapeFrame> frames;
                public void Write(IBinaryWriter writer)
                {
                    writer.Write(name);
                    BinaryStreamHelpers.WriteList(frames, writer);
                }

                public void Read(IBinaryReader reader)
                {
                    name = reader.ReadString();
                    BinaryStreamHelpers.ReadList(out frames, reader);
                }
            }
            
        }
}
