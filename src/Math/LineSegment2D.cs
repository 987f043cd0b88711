namespace Velletra.Base.Math
{
    public static class LineSegment2D
    {
        /// <summary>
        /// The point where the infinite line through p1 along dir1 crosses the one through p2
        /// along dir2. Parallel lines give infinite or NaN components.
        /// </summary>
        public static Float2 CalculateLineIntersection(Float2 p1, Float2 dir1, Float2 p2, Float2 dir2)
        {
            // Solves p1 + dir1 * t = p2 + dir2 * s for t with 2D cross products.
            var offset = p2 - p1;
            float t = (offset.x * dir2.y - offset.y * dir2.x) / (dir1.x * dir2.y - dir1.y * dir2.x);
            return p1 + dir1 * t;
        }
    }
}
