namespace Velletra.Base.Math
{
    public interface IGeometricObject : IRayIntersection
    {
        AxisAlignedBoundingBox GetBounds();
        IGeometricObject TransformBy(Matrix34 trans);
        /// <summary>
        /// False when the object encloses no volume.
        /// </summary>
        bool IsExtant();
    }
}
