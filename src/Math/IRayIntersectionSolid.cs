namespace Velletra.Base.Math
{
    /// <summary>
    /// A solid a ray passes through: gives the distances where the ray enters and leaves it.
    /// </summary>
    public interface IRayIntersectionSolid
    {
        bool CalcRayIntersection(Ray ray, float maxDist, out float collisionRayDistanceMin, out float collisionRayDistanceMax);
    }
}
