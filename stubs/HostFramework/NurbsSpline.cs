// Stand-in for SmoothLib, which no registry serves: a B-spline through control points.
using System;
using System.Collections.Generic;
using System.Windows;

namespace SmoothLib
{
    /// <summary>
    /// A B-spline with the points as control points, all weights 1 and a clamped uniform knot
    /// vector, so it starts at the first point and ends at the last. The points must be sorted by
    /// X, so X rises along the curve.
    /// </summary>
    public class NurbsSpline
    {
        private List<Point> points;
        private int degree;
        private double[] knots;

        public void Initialize(List<Point> points, int count, int degree)
        {
            this.points = points.GetRange(0, count);
            this.degree = Math.Min(degree, count - 1);
            // count + degree + 1 knots: degree + 1 zeros, the inner ones evenly spaced, then
            // degree + 1 ones.
            var spans = count - this.degree;
            knots = new double[count + this.degree + 1];
            for (var i = 0; i < knots.Length; i++)
            {
                knots[i] = Math.Clamp(i - this.degree, 0, spans) / (double)spans;
            }
        }

        /// <summary>
        /// Gives in y the Y of the curve's point whose X is x, found by bisection on the curve
        /// parameter. An x outside the curve gives the Y of its nearer end.
        /// </summary>
        public void GetValue(double x, ref double y)
        {
            double low = 0, high = 1;
            for (var i = 0; i < 60; i++)
            {
                var middle = (low + high) / 2;
                if (PointAt(middle).X < x)
                {
                    low = middle;
                }
                else
                {
                    high = middle;
                }
            }
            y = PointAt((low + high) / 2).Y;
        }

        /// <summary>
        /// The curve's point at parameter t, by de Boor's algorithm.
        /// </summary>
        private Point PointAt(double t)
        {
            // The span k with knots[k] <= t < knots[k + 1]; t = 1 takes the last span.
            var k = degree;
            while (k < points.Count - 1 && t >= knots[k + 1])
            {
                k++;
            }
            var d = new Point[degree + 1];
            for (var j = 0; j <= degree; j++)
            {
                d[j] = points[j + k - degree];
            }
            for (var r = 1; r <= degree; r++)
            {
                for (var j = degree; j >= r; j--)
                {
                    var i = j + k - degree;
                    var alpha = (t - knots[i]) / (knots[i + degree + 1 - r] - knots[i]);
                    d[j] = new Point((1 - alpha) * d[j - 1].X + alpha * d[j].X, (1 - alpha) * d[j - 1].Y + alpha * d[j].Y);
                }
            }
            return d[degree];
        }
    }
}
