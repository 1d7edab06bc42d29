/*
 * Draws a plain axis with an arrowhead, a unit label near the arrow and 20 tick intervals. The
 * axis is horizontal when the control is wider than it is tall, and vertical otherwise. Positions
 * are worked out along the axis (X) and across it (Y) as ExtendPoint values carrying the
 * orientation and origin, then turned into screen points by ToPoint. In vertical mode the control
 * sets its own Width.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LaserControls
{
    public class FitPreviewScaleCtrl : Control
    {
        private static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color",
            typeof(SolidColorBrush), typeof(FitPreviewScaleCtrl));

        private readonly double fontSize = 12;
        private readonly Typeface typeface = new Typeface("新宋体");

        /// <summary>
        /// 欲显示的范围及重叠范围内容部分的最小最大值
        /// </summary>
        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        /// <summary>
        /// 坐标值显示的单位
        /// </summary>
        public string ScaleUnitName { get; set; } = string.Empty;

        public double ScaleMarkLen { get; set; }

        public SolidColorBrush Color
        {
            get { return (SolidColorBrush) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var labelWidth = 0.0;
            var pen = Color == null ? new Pen(Brushes.Black, 1) : new Pen(Color, 1);

            var iActualWidth = RenderSize.Width;
            var iActualHeight = RenderSize.Height;
            var axisLength = iActualWidth;
            var origin = new Point(0, 0);
            // A square control counts as vertical; the vertical origin is the bottom-right corner.
            var isVertical = iActualHeight >= iActualWidth;
            if (isVertical)
            {
                axisLength = iActualHeight;
                origin = new Point(iActualWidth, iActualHeight);
            }
            // Tick spacing in whole pixels: an axis of 210 gives (210 - 10) / 20 = 10, so ticks 0
            // to 20 cover 200 pixels.
            var itemLen = (int) (axisLength - 10) / 20;

            var start = new ExtendPoint(0, 0, isVertical, origin);
            var end = new ExtendPoint(axisLength, 0, isVertical, origin);
            drawingContext.DrawLine(pen, start.ToPoint(), end.ToPoint());

            //箭头  
            var arrow1 = new ExtendPoint(end);
            // The arrowhead is two 4-pixel strokes back from the axis end, one to each side.
            arrow1.X = arrow1.X - 4;
            arrow1.Y = arrow1.Y - 4;
            drawingContext.DrawLine(pen, end.ToPoint(), arrow1.ToPoint());
            arrow1.Y = arrow1.Y + 8;
            drawingContext.DrawLine(pen, end.ToPoint(), arrow1.ToPoint());

            var formatText = new FormattedText(ScaleUnitName, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, fontSize, pen.Brush);

            // The unit label is placed just past the arrow on a vertical axis and above the axis
            // end on a horizontal one.
            if (isVertical)
            {
                arrow1.X += 2;
                arrow1.Y += -12;
                labelWidth = formatText.Width + 5;
            }
            else
            {
                arrow1.Y += -28;
                arrow1.X -= formatText.Width + 2;
            }
            drawingContext.DrawText(formatText, arrow1.ToPoint());

            var start1 = new ExtendPoint(start);
            var end1 = new ExtendPoint(start);
            start1.Y -= ScaleMarkLen;
            for (var i = 0; i <= 20; i++)
            {
                start1.X = end1.X;
                var point1 = end1.ToPoint();
                //控制刻度线长度线条
                var point2 = point1;
                // Tick 0 at the origin is not drawn; every fifth tick is 8 pixels long and the
                // others are 4.
                if (i != 0)
                {
                    if (!isVertical)
                    {
                        if (i%5 == 0) //5的倍数
                            point2.Y -= 8;
                        else
                            point2.Y -= 4;
                    }
                    else
                    {
                        if (i % 5 == 0)
                            point2.X += 8;

                        else
                            point2.X += 4;
                    }
                    drawingContext.DrawLine(pen, point2, point1);
                }
                end1.X += itemLen;
            }
            // Setting Width during rendering makes layout run again with the label's width.
            if (isVertical)
                Width = labelWidth;
            base.OnRender(drawingContext);
        }
    }
}
