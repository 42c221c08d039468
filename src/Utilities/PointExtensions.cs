using System.Collections.Generic;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// Extension methods that build points.
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Pairs each x with the y at the same position into a point; the shorter sequence sets
        /// the number of points.
        /// </summary>
        public static IEnumerable<Point2D> ZipToPointsWith(this IEnumerable<decimal> xs, IEnumerable<decimal> ys)
        {
            return xs.Zip(ys, (x, y) => new Point2D(x, y));
        }
    }
}
