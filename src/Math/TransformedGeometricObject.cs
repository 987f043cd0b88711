/*
 * Wraps another geometric object with a transform held by the ray-intersection base class. Bounds
 * come from turning the inner bounds into an oriented box under the transform and taking its
 * axis-aligned bounds. TransformBy composes transforms instead of nesting wrappers, and IsExtant
 * also rejects a transform whose determinant is near zero.
 */
namespace Velletra.Base.Math
{
    public class TransformedGeometricObject : TransformedRayIntersection, IGeometricObject
    {
        private IGeometricObject internalObject;

        public TransformedGeometricObject(IGeometricObject internalIntersector) : base(internalIntersector)
        {
            this.internalObject = internalIntersector;
        }

        public AxisAlignedBoundingBox GetBounds()
        {
            var untransformed = internalObject.GetBounds();
            return new OrientedBox(untransformed, transform).GetBoundingBox();
        }

        public IGeometricObject TransformBy(Matrix34 trans)
        {
            // The new wrapper holds the same inner object, not this wrapper, with transform *
            // trans as its transform; the multiplication order decides which transform applies
            // first.
            return new TransformedGeometricObject(internalObject) { Transform = transform * trans };
        }
        public bool IsExtant()
        {
            if (!internalObject.IsExtant())
                return false;

            // A determinant near zero means the transform flattens space, so the shape has no
            // volume.
            return System.Math.Abs(Transform.CalculateDeterminant()) > 1e-19f;
        }

        public override string ToString()
        {
            return string.Format("Transformed GeoOb: {0}", internalObject);
        }
    }
}
