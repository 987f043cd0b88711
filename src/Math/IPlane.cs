/*
 * A plane given by a normal and a point, with a distance measure and side tests for points and
 * boxes.
 */
namespace Velletra.Base.Math
{
    public interface IPlane
    {
        Float3 Normal { get; }
        Float3 Point { get; }
        float CalcDistanceFromPlane(Float3 pt);
        bool TestIsOnLesserSide(AxisAlignedBoundingBox bounds);
        bool TestIsOnGreaterSide(AxisAlignedBoundingBox bounds);
        bool TestIsOnLesserSide(Float3 p);
        bool TestIsOnGreaterSide(Float3 p);
    }
}
