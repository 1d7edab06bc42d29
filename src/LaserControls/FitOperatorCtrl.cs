/*
 * Interactive editor for a curve's control points, held in SampleData.PointList, on a grid from 0
 * to 100 in both directions. OnRender maps the mouse position onto that grid, stores it in
 * curCursorDisplayPoint and draws it as a coordinate label. The mouse handlers then act on that
 * stored position: a left press selects a nearby point and starts a drag, moves relocate the
 * dragged point, and a double-click removes a point or inserts one. Each edit rebuilds the list
 * sorted by X and raises RepaintCurveHandler so the owner can redraw the curve.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace LaserControls
{
    public class FitOperatorCtrl : Control
    {
        public static readonly DependencyProperty SampleDataProperty =
                DependencyProperty.Register("SampleData", typeof(SampleData), typeof(FitOperatorCtrl));

        private static readonly DependencyProperty ColorProperty =
                DependencyProperty.Register("Color", typeof(SolidColorBrush), typeof(FitOperatorCtrl));

        /// <summary>
        /// Tolerance for treating two doubles as equal, used to recognise the end points at X 0 and
        /// X 100 and points that share an X.
        /// </summary>
        private const double TOLERANCE = 0.000001;
        private readonly Typeface typeface = new Typeface("新宋体");
        private readonly double fontSize = 13;
        /// <summary>
        /// Starts true, so nothing is tracked until the mouse has entered; OnMouseEnter clears it
        /// and OnMouseLeave sets it again.
        /// </summary>
        private bool outOfContent = true;

        /// <summary>
        /// Raised after the selection or the point list is changed by this control.
        /// </summary>
        public event Action RepaintCurveHandler;

        /// <summary>
        /// 设置是否可以操作
        /// </summary>
        public bool EnableModify { get; set; } = true;

        public SampleData SampleData
        {
            get { return (SampleData) GetValue(SampleDataProperty); }
            set { SetValue(SampleDataProperty, value); }
        }

        public SolidColorBrush Color
        {
            get { return (SolidColorBrush) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        /// <summary>
        /// True between a left press on a point and the button release or the mouse leaving; only
        /// then does OnMouseMove edit the list.
        /// </summary>
        private bool IsDragPoint { get; set; }

        private Point curCursorAbsolutePoint = new Point(-1, -1); //相对刻度尺控件本身的鼠标位置（绝对位置）
        private Point curCursorDisplayPoint = new Point(-1, -1); //映射到图形数据的显示位置
        /// <summary>
        /// Position of the point being dragged, used to find and remove its old entry on each move.
        /// </summary>
        private Point prePoint = new Point(-1, -1);

        protected override void OnRender(DrawingContext drawingContext)
        {
            var imageSize = RenderSize;

            // The background is drawn on every pass, including when the cursor is outside, so a
            // stale label is cleared.
            if (Background == null) Background = Brushes.Transparent;
            drawingContext.DrawRectangle(Background, null, new Rect(imageSize));

            var brush = Color == null ? Brushes.Black : Color;

            // Outside the control plus a 15-pixel margin, or after the mouse has left, display X
            // is set to -1, which the double-click handler treats as no position.
            if (outOfContent ||
                curCursorAbsolutePoint.X <= -15 ||
                curCursorAbsolutePoint.X > (imageSize.Width + 15) ||
                curCursorAbsolutePoint.Y <= -15 || curCursorAbsolutePoint.Y > (imageSize.Height + 15))
            {
                curCursorDisplayPoint.X = -1;
                return;
            }
            // One grid unit in pixels; the grid always spans 0 to 100 on both axes, whatever the
            // control's size.
            var scaleX = imageSize.Width / 100;
            var scaleY = imageSize.Height / 100;

            var mousePosX = curCursorAbsolutePoint.X / scaleX;
            // Y is flipped so that 0 is at the bottom: with a height of 200 and the cursor at
            // pixel Y 50, (200 - 50) / 2 gives 75.
            var mousePosY = (imageSize.Height - curCursorAbsolutePoint.Y) / scaleY;

            // Truncation to int makes the display position move in whole grid units.
            var intX = (int) mousePosX;
            var intY = (int) mousePosY;

            var textOffsetP = new Point(curCursorAbsolutePoint.X - 2, curCursorAbsolutePoint.Y - 14);

            // Within the 15-pixel margin the values can fall below 0 or above 100 and are clamped;
            // for X from 96 to 100 the label moves 40 pixels left so it stays inside the control.
            if (intX < 0)
                intX = 0;

            else if (intX > 100)
                intX = 100;

            else if (intX > 95)
                textOffsetP.X -= 40;

            if (intY < 0) intY = 0;
            if (intY > 100) intY = 100;

            // The mouse handlers use these stored values, so they trail the cursor until the
            // render pass that follows InvalidateVisual.
            curCursorDisplayPoint.X = intX;
            curCursorDisplayPoint.Y = intY;

            var text = new FormattedText(string.Format("({0},{1})", intX, intY), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface, fontSize, brush);
            drawingContext.DrawText(text, textOffsetP);
        }


        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            // Ignored when editing is off, for buttons other than the left one, or when the last
            // render found the cursor outside.
            if (!EnableModify || e.ChangedButton != MouseButton.Left ||
                curCursorDisplayPoint.X < 0)
                return;
            var oldPointList = SampleData.PointList.ToList();
            // Looks for an existing point within 2 grid units in each direction; when there is
            // none, Find returns the default Point (0,0).
            var curPoint = oldPointList.Find(x =>
                    Math.Abs(x.X - curCursorDisplayPoint.X) < 2 &&
                    Math.Abs(x.Y - curCursorDisplayPoint.Y) < 2);

            // A nearby interior point is removed. The end points at X 0 and X 100 are kept, and a
            // failed search, seen as (0,0), also leads to the insert branch.
            if (Math.Abs(curPoint.X) > TOLERANCE && Math.Abs(curPoint.X - 100) > TOLERANCE)
                SampleData.PointList.Remove(curPoint);
            else
            {
                // The new point takes the cursor X and a Y kept between its neighbours' Y values:
                // with neighbours (20,30) and (60,70) and the cursor at (40,80), it becomes
                // (40,70).
                var index = GetNearIndex(oldPointList, curCursorDisplayPoint.X);
                var preIndex = index[0];
                var nextIndex = index[1];
                var newPoint = new Point(curCursorDisplayPoint.X, 0);

                if (preIndex != -1 && nextIndex != -1)
                {
                    if (oldPointList[preIndex].Y > curCursorDisplayPoint.Y)
                        newPoint.Y = oldPointList[preIndex].Y;

                    else if (oldPointList[nextIndex].Y < curCursorDisplayPoint.Y)
                        newPoint.Y = oldPointList[nextIndex].Y;

                    else
                        newPoint.Y = curCursorDisplayPoint.Y;
                }
                else if (preIndex == -1)
                {
                    // Without a left neighbour, only the upper bound from the right neighbour
                    // applies.
                    newPoint.Y = oldPointList[nextIndex].Y < curCursorDisplayPoint.Y
                            ? oldPointList[nextIndex].Y
                            : curCursorDisplayPoint.Y;
                }
                else
                {
                    // Without a right neighbour, only the lower bound from the left neighbour
                    // applies.
                    newPoint.Y = oldPointList[preIndex].Y > curCursorDisplayPoint.Y
                            ? oldPointList[preIndex].Y
                            : curCursorDisplayPoint.Y;
                }

                // An existing point at the same X is replaced, so two points do not share an X.
                var delP = oldPointList.Find(x => Math.Abs(x.X - curCursorDisplayPoint.X) < TOLERANCE);
                if (Math.Abs(delP.X - curCursorDisplayPoint.X) < 1)
                    oldPointList.Remove(delP);
                oldPointList.Add(newPoint);
                // Sorting by X keeps the order that GetNearIndex and the end-point handling rely
                // on.
                oldPointList.Sort((x, y) => x.X.CompareTo(y.X));

                SampleData.SelectedPoint = newPoint;
                // The existing collection is cleared and refilled rather than replaced, so
                // bindings to that instance see the change, and the PointList setter does not run.
                SampleData.PointList.Clear();
                oldPointList.ForEach(t => { SampleData.PointList.Add(t); });
            }
            RepaintCurveHandler?.Invoke();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!EnableModify) return;
            // The selection is cleared first, so a press away from every point leaves nothing
            // selected.
            SampleData.SelectedPoint = new Point(-1, -1); //重置控制点
            foreach (var point in SampleData.PointList)
            {
                // The first point within 2 grid units of the last rendered cursor position becomes
                // both the selection and the drag target.
                if (Math.Abs(curCursorDisplayPoint.X - point.X) < 2 &&
                    Math.Abs(curCursorDisplayPoint.Y - point.Y) < 2)
                {
                    SampleData.SelectedPoint = point;
                    prePoint = point;
                    IsDragPoint = true;
                    break;
                }
            }
            RepaintCurveHandler?.Invoke();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!EnableModify) return;
            IsDragPoint = false;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Leaving ends any drag and hides the label, because the next render sees outOfContent
            // and draws only the background.
            IsDragPoint = false;
            outOfContent = true;
            InvalidateVisual();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            outOfContent = false;
            base.OnMouseEnter(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only the pixel position is stored here; the grid position used below is the one
            // computed by the last render.
            curCursorAbsolutePoint = e.GetPosition(this);
            InvalidateVisual();
            base.OnMouseMove(e);
            if (!IsDragPoint) return;
            var pointList = SampleData.PointList.ToList();
            // The selection is cleared while moving and set again to the moved point at the end.
            if (SampleData.SelectedPoint.X >= 0)
                SampleData.SelectedPoint = new Point(-1, -1);

            Point pointAdd = new Point();
            // The point at X 0 moves only vertically and never above the second point's Y; the
            // point at X 100 moves only vertically and never below the second-last point's Y.
            if (Math.Abs(prePoint.X) < TOLERANCE)
                pointAdd = curCursorDisplayPoint.Y > pointList[1].Y
                        ? new Point(0, pointList[1].Y)
                        : new Point(0, curCursorDisplayPoint.Y);

            else if (Math.Abs(prePoint.X - 100) < TOLERANCE)
                pointAdd = curCursorDisplayPoint.Y < pointList[pointList.Count - 2].Y
                        ? new Point(100, pointList[pointList.Count - 2].Y)
                        : new Point(100, curCursorDisplayPoint.Y);
            else
            {
                // An interior point follows the cursor in X. Its old entry is left out of a copy,
                // so GetNearIndex finds the points around the new X and not the dragged point
                // itself.
                pointAdd.X = curCursorDisplayPoint.X;
                var data = pointList.ToList();
                if (data.Exists(x => Math.Abs(x.X - prePoint.X) < TOLERANCE))
                {
                    var oldP = data.Find(x => Math.Abs(x.X - prePoint.X) < TOLERANCE);
                    data.Remove(oldP);
                }
                var index = GetNearIndex(data, curCursorDisplayPoint.X);
                var preIndex = index[0];
                var nextIndex = index[1];

                // Y is clamped between the neighbours' Y values, the same way as for a
                // double-click insert.
                if (preIndex != -1 && nextIndex != -1)
                {
                    if (data[preIndex].Y > curCursorDisplayPoint.Y) pointAdd.Y = data[preIndex].Y;

                    else if (data[nextIndex].Y < curCursorDisplayPoint.Y) pointAdd.Y = data[nextIndex].Y;

                    else pointAdd.Y = curCursorDisplayPoint.Y;
                }
                else if (preIndex == -1)
                    pointAdd.Y = data[nextIndex].Y < curCursorDisplayPoint.Y
                            ? data[nextIndex].Y
                            : curCursorDisplayPoint.Y;
                else
                    pointAdd.Y = data[preIndex].Y > curCursorDisplayPoint.Y
                            ? data[preIndex].Y
                            : curCursorDisplayPoint.Y;
            }
            // Any point already at the new X is removed, and so is the dragged point's old entry,
            // so dragging across another point's X replaces that point.
            if (pointList.Exists(t => Math.Abs(t.X - pointAdd.X) < TOLERANCE))
            {
                var delP = pointList.Find(x => Math.Abs(x.X - pointAdd.X) < TOLERANCE);
                pointList.Remove(delP);
            }
            if (pointList.Exists(t => Math.Abs(t.X - prePoint.X) < TOLERANCE))
            {
                var delP = pointList.Find(x => Math.Abs(x.X - prePoint.X) < TOLERANCE);
                pointList.Remove(delP);
            }
            pointList.Add(pointAdd);
            pointList.Sort((x, y) => x.X.CompareTo(y.X));

            SampleData.PointList.Clear();
            pointList.ForEach(t => { SampleData.PointList.Add(t); });
            // prePoint follows the moved point, so the next move finds and replaces it.
            prePoint = pointAdd;
            SampleData.SelectedPoint = pointAdd;

            RepaintCurveHandler?.Invoke();
        }

        private int[] GetNearIndex(List<Point> pointList, double x)
        {
            var indexes = new int[2];
            // Starts from the point closest in X to x; on ties the first one wins, because OrderBy
            // is stable. The result holds the indexes of the points to the left and right of x in
            // a list sorted by X.
            var index = pointList.Select((d, i) => new { Value = d, Index = i }).OrderBy(p => Math.Abs(p.Value.X - x))
                    .First().Index;
            // With points at X 0, 30 and 100, x = 40 picks 30 and gives [1, 2], while x = 20 also
            // picks 30 and gives [0, 1].
            if (pointList[index].X < x)
            {
                indexes[0] = index;
                indexes[1] = index + 1;
            }
            else if (pointList[index].X > x)
            {
                indexes[0] = index - 1;
                indexes[1] = index;
            }
            else
            {
                // When x equals a point's X, that point is skipped; -1 marks that there is no left
                // neighbour at X 0 or no right neighbour at X 100.
                if (Math.Abs(pointList[index].X) < TOLERANCE)
                {
                    indexes[0] = -1;
                    indexes[1] = index + 1;
                }
                else if (Math.Abs(pointList[index].X - 100) < TOLERANCE)
                {
                    indexes[0] = index - 1;
                    indexes[1] = -1;
                }
                else
                {
                    indexes[0] = index - 1;
                    indexes[1] = index + 1;
                }
            }

            return indexes;
        }
    }
}
