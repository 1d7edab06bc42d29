using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Text.RegularExpressions;

namespace LaserControls
{
    public static class ExtendedMethods
    {
        /// <summary>
        /// Each point is written as {x,y} plus a comma inside braces, so (0,0),(100,100) gives
        /// {{0,0},{100,100},}.
        /// </summary>
        public static string ToLuaString(this List<Point> pointList)
        {
            var stringBuilder = new StringBuilder();
            const string start = "{";
            stringBuilder.AppendFormat("{0}", start);
            for (var i = 0; i < pointList.Count; i++)
            {
                stringBuilder.AppendFormat("{{{0},{1}}},", pointList[i].X, pointList[i].Y);
            }
            const string end = "}";
            stringBuilder.AppendFormat("{0}", end);
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Clears the given list and refills it from each "digits,digits" pair in the text,
        /// ignoring the rest. Only unsigned whole numbers are read, and null text throws.
        /// </summary>
        public static List<Point> GetPointListFromParams(this List<Point> pointList, string adjustParam)
        {
            if (pointList == null) return null;
            pointList.Clear();
            var regX1 = new Regex(@"(\s*\s*\d+\s*,\s*\s*\s*\d+\s*)");
            var regX = new Regex(@"\s*(\s*\d+\s*),");
            var regX2 = new Regex(@",\s*(\s*\d+\s*)");

            for (var mat1 = regX1.Match(adjustParam); mat1.Success; mat1 = mat1.NextMatch())
            {
                var temp = mat1.Groups[1].Value;
                var tempX = regX.Match(temp).Groups[1].Value;
                var tempY = regX2.Match(temp).Groups[1].Value;
                var x = -1;
                var y = -1;
                // A number too large for int fails to parse and becomes 0.
                int.TryParse(tempX, out x);
                int.TryParse(tempY, out y);
                pointList.Add(new Point(x, y));
            }
            return pointList;
        }
    }
}
