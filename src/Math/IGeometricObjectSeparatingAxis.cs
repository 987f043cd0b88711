using System.Collections.Generic;

namespace Velletra.Base.Math
{
    /// <summary>
    /// A convex shape that the separating-axis test can take: its face normals and its extent
    /// along an axis.
    /// </summary>
    public interface IGeometricObjectSeparatingAxis
    {
        IEnumerable<Float3> GetAllPlaneNormals();
        Span CalculateAxialProjection(Float3 axis);
    }
}
