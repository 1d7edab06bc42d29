/*
 * Draws a graduated axis with an arrowhead and unit label, like the preview scale, and adds dashed
 * lines running ScaleMarkLen across the axis from each tick. Every second tick carries a value
 * label: 0, 10, and so on up to 100. The orientation follows the control's shape, and in vertical
 * mode the control widens itself to fit its widest label.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion

namespace LaserControls
{
    public class FitScaleCtrl : Control
    {
        private static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(SolidColorBrush), typeof(FitScaleCtrl));

        private static readonly DependencyProperty DashedColorProperty =
            DependencyProperty.Register("DashedColor", typeof(SolidColorBrush), typeof(FitScaleCtrl));

        private readonly Typeface typeface = new Typeface("新宋体");

        private readonly double fontSize = 13;

        /// <summary>
        /// 欲显示的范围及重叠范围内容部分的最小最大值
        /// </summary>
        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public double ScaleMarkLen { get; set; }

        /// <summary>
        /// 坐标值显示的单位
        /// </summary>
        public string ScaleUnitName { get; set; } = string.Empty;

        public SolidColorBrush Color
        {
            get { return (SolidColorBrush) GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }

        public SolidColorBrush DashedColor
        {
            get { return (SolidColorBrush) GetValue(DashedColorProperty); }
            set { SetValue(DashedColorProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var labelWidth = 0.0;
            var pen = Color == null ? new Pen(Brushes.Black, 1) : new Pen(Color, 1);
            // Dash pattern {2, 4} with offset 1; dash and gap lengths are multiples of the pen
            // thickness, which is 1 pixel here.
            var penLine = DashedColor == null ? new Pen(Brushes.LightGray, 1) : new Pen(DashedColor, 1);
            penLine.DashStyle = new DashStyle(new DoubleCollection {2, 4}, 1);
            var iActualWidth = RenderSize.Width;
            var iActualHeight = RenderSize.Height;
            var axisLength = iActualWidth;
            var origin = new Point(0, 0);
            var isVertical = iActualHeight >= iActualWidth;
            if (isVertical)
            {
                axisLength = iActualHeight;
                origin = new Point(iActualWidth, iActualHeight);
            }
            // Tick spacing in whole pixels: an axis of 220 gives (220 - 20) / 20 = 10.
            var itemLen = (int) (axisLength - 20) / 20;

            var start = new ExtendPoint(0, 0, isVertical, origin);
            var end = new ExtendPoint(axisLength, 0, isVertical, origin);

            drawingContext.DrawLine(pen, start.ToPoint(), end.ToPoint());

            //箭头
            var arrow1 = new ExtendPoint(end);
            arrow1.X = arrow1.X - 4;
            arrow1.Y = arrow1.Y - 4;
            drawingContext.DrawLine(pen, end.ToPoint(), arrow1.ToPoint());
            arrow1.Y = arrow1.Y + 8;
            drawingContext.DrawLine(pen, end.ToPoint(), arrow1.ToPoint());

            var formatText = new FormattedText(ScaleUnitName, System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight, typeface, fontSize, pen.Brush);

            // On a vertical axis the unit label is moved right of and below the arrow; on a
            // horizontal one it is placed below the axis end, left of the arrow.
            if (isVertical)
            {
                arrow1.X += formatText.Width/2 + 8;
                arrow1.Y += formatText.Width + 2;

                labelWidth = formatText.Width + 5;
            }
            else
            {
                arrow1.Y += 8;
                arrow1.X -= formatText.Width - 4;
            }

            drawingContext.DrawText(formatText, arrow1.ToPoint());

            var start1 = new ExtendPoint(start);
            var end1 = new ExtendPoint(start);
            // start1 lies ScaleMarkLen across the axis from end1, so each dashed line reaches that
            // far from the axis.
            start1.Y -= ScaleMarkLen;

            for (var i = 0; i <= 20; i++)
            {
                start1.X = end1.X;
                //刻度线显示的数据  

                if (i%2 == 0)
                {
                    // Only even ticks are labelled, with the value i * 5, so the labels read 0,
                    // 10, up to 100.
                    var value = (double) i * 5;
                    //刻度尺上的值的坐标
                    var formatText1 = new FormattedText(value.ToString(),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize,
                        pen.Brush);
                    var point = end1.ToPoint();
                    // The label is centred on the tick. On a vertical axis it is moved another
                    // half width and centred on the tick in height, and the widest label sets
                    // labelWidth.
                    point.X -= formatText1.Width/2;
                    if (isVertical)
                    {
                        var width = (int) (formatText1.Width + 2);
                        if (width > labelWidth)
                            labelWidth = width;
                        point.X -= formatText1.Width/2;
                        point.Y -= formatText1.Height/2;
                    }
                    else
                    {
                        // The horizontal 0 label is shifted a further quarter width; on a vertical
                        // axis the 0 label is not drawn.
                        if (i == 0)
                            point.X -= formatText1.Width/4;
                    }
                    if ((i != 0) || ((i == 0) && !isVertical))
                        drawingContext.DrawText(formatText1, point);
                }

                //控制刻度线长度线条
                var point1 = end1.ToPoint();
                var point2 = start1.ToPoint();
                // No dashed line is drawn at tick 0, which lies on the origin.
                if (i != 0)
                {
                    drawingContext.DrawLine(penLine, point2, point1);
                }

                end1.X += itemLen;
            }

            // Setting Width during rendering starts a new layout pass with the widest label's
            // width.
            if (isVertical)
                Width = labelWidth;
            base.OnRender(drawingContext);
        }
    }
}
