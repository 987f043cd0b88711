namespace Velletra.Base.Math
{
    /// <summary>
    /// Something a ray can hit: on a hit within maxDistance, gives the distance down the ray and
    /// the surface normal there.
    /// </summary>
    public interface IRayIntersection
    {
        bool CalcRayIntersection(Ray r, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal);
    }
}
