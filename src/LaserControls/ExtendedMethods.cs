/*
 * Converts control-point lists to and from a brace-nested text form. ToLuaString writes each point
 * as {X,Y} inside outer braces, and GetPointListFromParams reads integer X,Y pairs back out of
 * such text, so integer points survive a round trip.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Text.RegularExpressions;

namespace LaserControls
{
    public static class ExtendedMethods
    {
        public static string ToLuaString(this List<Point> pointList)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append("{");
            for (var i = 0; i < pointList.Count; i++)
            {
                // Each point is followed by a comma, so (0,0) and (100,100) give
                // {{0,0},{100,100},}; Lua table constructors accept that trailing separator.
                stringBuilder.AppendFormat("{{{0},{1}}},", pointList[i].X, pointList[i].Y);
            }
            stringBuilder.Append("}");
            return stringBuilder.ToString();
        }
        public static List<Point> GetPointListFromParams(this List<Point> pointList, string adjustParam)
        {
            if (pointList == null) return null;
            // The list passed in is emptied and refilled in place, and that same instance is
            // returned.
            pointList.Clear();
            var pairRegex = new Regex(@"(\s*\s*\d+\s*,\s*\s*\s*\d+\s*)");
            var xRegex = new Regex(@"\s*(\s*\d+\s*),");
            var yRegex = new Regex(@",\s*(\s*\d+\s*)");

            // Each match is one digit pair, so {{0,0},{50,60},} yields (0,0) and then (50,60).
            for (var match = pairRegex.Match(adjustParam); match.Success; match = match.NextMatch())
            {
                var pair = match.Groups[1].Value;
                var xText = xRegex.Match(pair).Groups[1].Value;
                var yText = yRegex.Match(pair).Groups[1].Value;
                var x = -1;
                var y = -1;
                int.TryParse(xText, out x);
                int.TryParse(yText, out y);
                pointList.Add(new Point(x, y));
            }
            return pointList;
        }
    }
}
