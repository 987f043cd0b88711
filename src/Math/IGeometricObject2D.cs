/*
 * Gives a 2D shape's bounding region and its overlap tests.
 */
namespace Velletra.Base.Math
{
    public interface IGeometricObject2D<T>
    {
        RegionBox GetBounds();
        bool Intersects(T other);
        bool Intersects(Float2 at);
    }
}
