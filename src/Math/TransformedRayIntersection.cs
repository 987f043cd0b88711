namespace Velletra.Base.Math
{
    /// <summary>
    /// Places an intersector in the world by Transform, which maps the inner object's local space
    /// to world space.
    /// </summary>
    public class TransformedRayIntersection : IRayIntersection
    {
        private IRayIntersection inner;
        protected Matrix34 transform = Matrix34.Identity;

        public Matrix34 Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        public TransformedRayIntersection(IRayIntersection inner)
        {
            this.inner = inner;
        }

        /// <summary>
        /// Casts the ray in the inner object's local space, with a unit direction there, and
        /// gives back the distance along the world ray and the world normal (unit length, or zero
        /// where the inner object gives zero).
        /// </summary>
        public bool CalcRayIntersection(Ray r, float maxDistance, out float collisionRayDistance, out Float3 collisionNormal)
        {
            Matrix34 inverse = transform.Invert();
            Float3 localDirection = inverse.Transform3x3(r.Direction);
            // Local length per unit of the world ray's parameter.
            float scale = localDirection.Magnitude();
            Ray local = new Ray(inverse.Transform(r.Start), localDirection.Normalize());

            bool hit = inner.CalcRayIntersection(local, maxDistance * scale, out float localDistance, out Float3 localNormal);

            collisionRayDistance = localDistance / scale;
            // Normals go through the inverse transpose so that they stay at right angles to the
            // surface under scale and shear.
            collisionNormal = new Float3(Float3.Dot(localNormal, inverse.a), Float3.Dot(localNormal, inverse.b), Float3.Dot(localNormal, inverse.c)).SafeNormalize(Float3.Origin);
            return hit;
        }
    }
}
