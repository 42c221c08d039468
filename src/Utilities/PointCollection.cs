using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// A curve given as points, read between them by linear interpolation.
    /// </summary>
    public class PointCollection : Collection<Point2D>
    {
        /// <summary>
        /// Holds the given points themselves, not copies; use Clone for an independent curve.
        /// </summary>
        public PointCollection(IEnumerable<Point2D> points)
            : base(points.ToList())
        {
        }

        /// <summary>
        /// Copies every point, so changing a point of the clone leaves this collection as it is.
        /// </summary>
        public PointCollection Clone()
        {
            return new PointCollection(this.Select(p => new Point2D(p.X, p.Y)));
        }

        /// <summary>
        /// Y at x, interpolated linearly between the points either side of x, taken in order of
        /// X. Outside the points the curve is held flat, so x below the first point gives the
        /// first Y and x above the last gives the last Y: points (1000, 10) and (2000, 20) give 15
        /// at 1500 and 20 at 3000. Throws InvalidOperationException when there are no points.
        /// </summary>
        public decimal GetInterpolatedYValueAt(decimal x)
        {
            var points = this.OrderBy(p => p.X).ToList();
            var first = points.First();
            var last = points.Last();
            if (x <= first.X)
                return first.Y;
            if (x >= last.X)
                return last.Y;

            // Here first.X < x < last.X, so a pair with below.X <= x < above.X exists.
            var i = points.FindLastIndex(p => p.X <= x);
            var below = points[i];
            var above = points[i + 1];
            return below.Y + (above.Y - below.Y) * (x - below.X) / (above.X - below.X);
        }
    }
}
