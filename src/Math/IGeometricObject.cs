namespace Velletra.Base.Math
{
    public interface IGeometricObject : IRayIntersection
    {
        AxisAlignedBoundingBox GetBounds();
        IGeometricObject TransformBy(Matrix34 trans);
        /// <summary>
        /// False when the shape is empty or degenerate by its own measure (an inverted box, a sphere
        /// of no radius, a flattening transform); a triangle is always extant.
        /// </summary>
        bool IsExtant();
    }
}
