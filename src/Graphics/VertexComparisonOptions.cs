namespace Velletra.Base.Graphics
{
    /// <summary>
    /// Which vertex attributes are compared when vertices are matched.
    /// </summary>
    public enum VertexComparisonOptions
    {
        CompareAll,
        IgnoreNormals,
        IgnoreTexCoords,
        IgnoreNormalsAndTexCoords
    }
}
