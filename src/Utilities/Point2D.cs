namespace TorreVik.Eulear.Utilities
{
    /// <summary>
    /// A point of a curve, such as a level (Y) at a frequency (X). It is a class so that points
    /// held in a PointCollection can be changed in place.
    /// </summary>
    public class Point2D
    {
        public Point2D(decimal x, decimal y)
        {
            X = x;
            Y = y;
        }

        public decimal X { get; set; }

        public decimal Y { get; set; }
    }
}
