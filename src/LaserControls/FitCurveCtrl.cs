/*
 * Draws a fitted curve over a 0–100 by 0–100 value range, scaled to the control's size, with
 * markers for each sample point and a larger one for the selected point. The curve is sampled from
 * a spline built on the points sorted by X, with the degree set by the fit method. The exact
 * sample points are then spliced in so the line passes through them. Changes to SampleData or
 * SmoothType, or a call to StrikeRender, invalidate the visual so OnRender runs again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SmoothLib;

namespace LaserControls
{
    public class FitCurveCtrl : Control
    {
        public static readonly DependencyProperty SampleDataProperty =
            DependencyProperty.Register("SampleData", typeof(SampleData), typeof(FitCurveCtrl));

        private static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Color", typeof(SolidColorBrush), typeof(FitCurveCtrl));

        /// <summary>
        /// The default is the boxed int 0, which the int? property unboxes. In this control its
        /// only effect is the redraw from its callback.
        /// </summary>
        private static readonly DependencyProperty SmoothTypeProperty =
          DependencyProperty.Register("SmoothType", typeof(int?), typeof(FitCurveCtrl),
              new PropertyMetadata(0, PropertyChanged));

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SampleDataProperty)
            {
                StrikeRender();
            }
        }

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

        public int? SmoothType
        {
            get => (int?)GetValue(SmoothTypeProperty);
            set => SetValue(SmoothTypeProperty, value);
        }

        /// <summary>
        /// Dispatcher.Invoke runs InvalidateVisual synchronously on the UI thread, so callers on
        /// other threads can use it. When there is no Application it does nothing.
        /// </summary>
        public void StrikeRender()
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(InvalidateVisual);
        }

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FitCurveCtrl;
            control?.StrikeRender();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Visibility != Visibility.Visible || DesignerProperties.GetIsInDesignMode(this) || SampleData == null)
            {
                return;
            }

            if (Background == null)
            {
                // A transparent fill still makes the whole area hit-testable, unlike a null brush.
                Background = Brushes.Transparent;
            }

            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));

            var pen = Color == null ? new Pen(Brushes.Blue, 1) : new Pen(Color, 1);
            // Works on a sorted copy, so the order of the bound list is untouched. With fewer than
            // two points only the background is drawn.
            var datas = SampleData.PointList.ToList();
            datas.Sort((a1, b1) => a1.X.CompareTo(b1.X));
            if (datas.Count < 2)
            {
                return;
            }

            var spline = new NurbsSpline();
            // Degree 3 gives a cubic spline. Any other fit method uses degree 1, which gives
            // straight segments.
            var degree = SampleData.FitMethod == FitMethod.Spline ? 3 : 1;
            spline.Initialize(datas, datas.Count, degree);

            var at = 0d;
            const double resolution = 0.05;
            double atvalue = 0;
            var valueList = new List<Point>();
            // Steps 0.5 from 0 to 100, giving 201 samples. Because 0.5 is exact in binary, the
            // last step lands on 100. Sampled values are clamped to 0–100.
            while (at <= 100d)
            {
                var point = new Point
                {
                    X = at
                };
                spline.GetValue(at, ref atvalue);
                if (atvalue < 0)
                {
                    atvalue = 0;
                }

                if (atvalue > 100)
                {
                    atvalue = 100;
                }

                point.Y = atvalue;
                valueList.Add(point);

                at += resolution * 10;
            }

            // Each sample point overwrites the curve sample at the same X, or is appended when
            // none matches. For example, X=37 replaces the sample at 37, while X=37.25 is appended
            // and placed by the re-sort.
            foreach (Point p in datas)
            {
                var index = valueList.FindIndex(element => Math.Abs(p.X - element.X) <= 0.000001);
                if (index == -1)
                {
                    valueList.Add(p);
                }
                else
                {
                    valueList[index] = new Point(p.X, p.Y);
                }
            }

            valueList.Sort((a1, b1) => a1.X.CompareTo(b1.X));
            var size = RenderSize;
            // Maps values to pixels with Y flipped. On a 400×200 control, (25, 100) becomes (100,
            // 0), which is the top edge.
            var xScale = size.Width / 100;
            var yScale = size.Height / 100;

            var point1 = valueList[0];
            var point2 = new Point();
            point1.X = point1.X * xScale;
            point1.Y = size.Height - yScale * point1.Y;
            for (var i = 1; i < valueList.Count; i++)
            {
                var p = valueList[i];
                var renderPointX = xScale * p.X;
                var renderPointY = size.Height - yScale * p.Y;
                point2.X = renderPointX;
                point2.Y = renderPointY;

                drawingContext.DrawLine(pen, point1, point2);
                point1 = point2;
            }

            foreach (Point p in datas)
            {
                var renderPointX = xScale * p.X;
                var renderPointY = size.Height - yScale * p.Y;
                point2.X = renderPointX;
                point2.Y = renderPointY;

                drawingContext.DrawEllipse(Brushes.White, pen, point2, 3, 3);
            }

            // A negative X, as in (-1,-1), marks no selection. Otherwise the selected point gets a
            // larger marker drawn over the small one.
            if(SampleData.SelectedPoint.X >= 0)
            {
                var renderPointX = xScale * SampleData.SelectedPoint.X;
                var renderPointY = size.Height - yScale * SampleData.SelectedPoint.Y;
                point2.X = renderPointX;
                point2.Y = renderPointY;
                drawingContext.DrawEllipse(Brushes.White, pen, point2, 5, 5);
            }
        }
    }
}
