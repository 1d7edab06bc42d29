/*
 * Holds an X/Y offset from a base point and turns it into an absolute Point. In reverse mode the
 * offsets swap axes and are subtracted. The copy constructor carries the mode and the base point
 * along with the offsets.
 */
using System.Windows;

namespace LaserControls
{
    public class ExtendPoint
    {
        private readonly bool isReverse;

        private readonly Point originalPoint;

        public ExtendPoint(ExtendPoint point)
        {
            isReverse = point.isReverse;
            originalPoint = point.originalPoint;

            X = point.X;
            Y = point.Y;
        }

        public ExtendPoint(double x, double y, bool isReverse = false, Point originalPoint = new Point())
        {
            this.isReverse = isReverse;
            this.originalPoint = originalPoint;

            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        /// <summary>
        /// Example: base (10,20) with X=3 and Y=5 gives (13,25) normally, or (10-5, 20-3) = (5,17)
        /// when reversed.
        /// </summary>
        public Point ToPoint()
        {
            var pointX = originalPoint.X + X;
            var pointY = originalPoint.Y + Y;

            if (isReverse)
            {
                pointX = originalPoint.X - Y;
                pointY = originalPoint.Y - X;

                return new Point(pointX, pointY);
            }

            return new Point(pointX, pointY);
        }
    }
}
