/*
 * Edits the sample points of a curve in a data grid bound to SampleData.PointList. Buttons add,
 * delete or clear points, and cell edits change X or Y. Each handler checks the curve's rules: end
 * points can't be deleted and their X can't change, edited X values must be whole, unique and in
 * 0–100, and Y can't pass its neighbours' Y values. After each change to the list or the selected
 * point, RepaintCurveHandler is raised so a host can redraw. SelectedPoint follows the grid
 * selection, with (-1,-1) meaning none.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bravevia.Laser.CommonControls;

namespace LaserControls
{
    public partial class FitGrid : UserControl
    {
        /// <summary>
        /// Raised after changes to the point list or SelectedPoint. This control draws nothing
        /// itself.
        /// </summary>
        public event Action RepaintCurveHandler;

        public static readonly DependencyProperty SampleDataProperty =
            DependencyProperty.Register("SampleData", typeof(SampleData), typeof(FitGrid));

        public FitGrid()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // A null new value, or one that isn't SampleData, leaves the grid on its previous
            // source.
            if (e.Property == SampleDataProperty && e.NewValue is SampleData sampleData)
            {
                FpGrid.ItemsSource = sampleData.PointList;
                FpGrid.DataContext = sampleData;
            }
        }

        public SampleData SampleData
        {
            get => (SampleData)GetValue(SampleDataProperty);
            set => SetValue(SampleDataProperty, value);
        }

        public static readonly DependencyProperty SlaveHeaderNameProperty =
            DependencyProperty.Register("SlaveHeaderName", typeof(string), typeof(FitGrid), new PropertyMetadata(null, SlaveHeaderNameChanged));

        public string SlaveHeaderName
        {
            get => (string)GetValue(SlaveHeaderNameProperty);
            set => SetValue(SlaveHeaderNameProperty, value);
        }

        private static void SlaveHeaderNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as FitGrid;
            if (control != null)
            {
                control.SlaveColumn.Header = e.NewValue;
            }
        }

        private void AddPoint(object sender, RoutedEventArgs e)
        {
            if (SampleData?.PointList is null || SampleData.PointList.Count < 2)
            {
                return;
            }

            var count = SampleData.PointList.Count;
            // Takes the midpoint of the last two points, truncated to whole numbers. For example,
            // (60,40) and (100,100) give (80,70).
            var pointX = (int)((SampleData.PointList[count - 2].X + SampleData.PointList[count - 1].X) / 2);
            var pointY = (int)((SampleData.PointList[count - 2].Y + SampleData.PointList[count - 1].Y) / 2);

            // Skips when that X is already taken. For example, last X values 99 and 100 give 99
            // again.
            if (SampleData.PointList.Any(t => Math.Abs(t.X - pointX) < 0.000001))
            {
                return;
            }
            
            var newPoint = new Point(pointX, pointY);
            if (!SampleData.PointList.Contains(newPoint))
            {
                // The new point is inserted before the last point so the end point stays last, and
                // it becomes the selection.
                SampleData.PointList.Insert(count - 1, newPoint);
                SampleData.SelectedPoint = newPoint;

                RepaintCurveHandler?.Invoke();
            }
        }

        private void DeletePoint(object sender, RoutedEventArgs e)
        {
            var index = FpGrid.SelectedIndex;
            if (index == -1)
            {
                return;
            }
           
            // The first and last rows are end points and can't be removed.
            if (index == 0 || index == SampleData.PointList.Count - 1)
            {
                CustomMessageBox.ShowOK(
                    $"{Localizer.LS("UI.NotAllowDeletePoint", "不允许删除端点！")}",
                    LayerParam.ExtendMethods.GetAppName(),
                    Localizer.LS("UI.Controls.OK", "确定"),
                    "Error");
                return;
            }

            // Selection moves to the preceding point before removal. Here index is at least 1, so
            // index - 1 is valid.
            SampleData.SelectedPoint = SampleData.PointList[index - 1];
            SampleData.PointList.RemoveAt(index);
           

            RepaintCurveHandler?.Invoke();
        }

        private void ClearPoint(object sender, RoutedEventArgs e)
        {
            // With two or fewer points there is nothing between the end points to drop.
            if(SampleData?.PointList == null || SampleData.PointList.Count <= 2)
            {
                return;
            }
            var point1 = SampleData.PointList[0];
            var point2 = SampleData.PointList[SampleData.PointList.Count - 1];
            SampleData.PointList.Clear();
            SampleData.PointList.Add(point1);
            SampleData.PointList.Add(point2);
            // The selection survives only if it was one of the kept end points.
            if (!SampleData.SelectedPoint.Equals(point1) && !SampleData.SelectedPoint.Equals(point2))
                SampleData.SelectedPoint = new Point(-1, -1);

            RepaintCurveHandler?.Invoke();
        }

        private void ShowCheckMsgBox()
        {
            CustomMessageBox.ShowOK(
                $"{Localizer.LS("UI.CheckData", "数据非单调递增，请检查数据的合法性！")}",
                LayerParam.ExtendMethods.GetAppName(),
                Localizer.LS("UI.Controls.OK", "确定"),
                "Error");
        }

        private void FpGrid_OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Point is a struct, so this unboxes a copy of the row's value from before the edit.
            var oldPoint = (Point)FpGrid.SelectedItem;
            // Display index 0 is the X column. Any other column edits Y.
            var displayIndex = e.Column.DisplayIndex;
            var textBox = e.EditingElement as TextBox;
            // A cancelled edit (Escape) keeps the point as it is.
            if (textBox == null || e.EditAction == DataGridEditAction.Cancel)
            {
                return;
            }

            // Only whole numbers from 0 to 100 are accepted. Rejected text is reset to the old
            // value.
            if (!int.TryParse(textBox.Text, out int nValue) || nValue < 0 || nValue > 100)
            {
                textBox.Text = (displayIndex == 0 ? oldPoint.X : oldPoint.Y).ToString("F0");
                CustomMessageBox.ShowOK(
                    $"{Localizer.LS("UI.InvalidData", "无效数据，请检查数据的合法性！")}",
                    LayerParam.ExtendMethods.GetAppName(),
                    Localizer.LS("UI.Controls.OK", "确定"),
                    "Error");
                return;
            }

            // The end points at X 0 and 100 keep their X.
            if (displayIndex == 0 && (Math.Abs(oldPoint.X) < 0.000001 || Math.Abs(oldPoint.X - 100) < 0.000001))
            {
                textBox.Text = oldPoint.X.ToString("F0");
                CustomMessageBox.ShowOK(
                    $"{Localizer.LS("UI.DefaultData", "默认值不允许修改！")}",
                    LayerParam.ExtendMethods.GetAppName(),
                    Localizer.LS("UI.Controls.OK", "确定"),
                    "Error");
                return;
            }
            
            // An unchanged X needs no rebuild.
            if (displayIndex == 0 && Math.Abs(nValue - oldPoint.X) < 0.000001)
            {
                textBox.Text = oldPoint.X.ToString("F0");
                return;
            }

            if (displayIndex == 0 && SampleData.PointList.Any(t => Math.Abs(t.X - nValue) < 0.000001))
            {
                CustomMessageBox.ShowOK(
                    $"{Localizer.LS("UI.InvalidData", "无效数据，请检查数据的合法性！")}",
                    LayerParam.ExtendMethods.GetAppName(),
                    Localizer.LS("UI.Controls.OK", "确定"),
                    "Error");
                textBox.Text = oldPoint.X.ToString("F0");
                return;
            }

            // Edits go into a copy, which replaces the bound list's contents only after all checks
            // pass.
            var list = SampleData.PointList.ToList();
            var index = FpGrid.SelectedIndex;

            Point newPoint;
            if (displayIndex == 0)
            {
                newPoint = new Point {Y = oldPoint.Y};
                var count = FpGrid.Items.Count;
                // A new X must lie strictly between the neighbours' X values, with 0 and 100 as
                // the bounds at the ends. Neighbours at 20 and 50 allow 21 to 49.
                var xLeft = index == 0 ? 0 : list[index - 1].X;
                var xRight = index == (count - 1) ? 100 : list[index + 1].X;
                if (nValue <= xLeft || nValue >= xRight)
                {
                    newPoint.X = oldPoint.X;
                    ShowCheckMsgBox();
                    textBox.Text = oldPoint.X.ToString("F0");
                    return;
                }

                newPoint.X = nValue;
                list.Add(newPoint);
            }
            else
            {
                newPoint = new Point {X = oldPoint.X};
                var count = FpGrid.Items.Count;
                // A new Y may equal its neighbours' Y values but not pass them, so a
                // non-decreasing curve stays non-decreasing. Neighbours at 30 and 60 allow 30 to
                // 60.
                var yDown = index == 0 ? 0 : list[index - 1].Y;
                var yUp = index == (count - 1) ? 100 : list[index + 1].Y;
                if (nValue < yDown || nValue > yUp)
                {
                    newPoint.Y = oldPoint.Y;
                    ShowCheckMsgBox();
                    textBox.Text = oldPoint.Y.ToString("F0");
                    return;
                }

                newPoint.Y = nValue;
                list.Add(newPoint);
            }

            // The old point is removed by value and the list is re-sorted by X. It is then copied
            // back so the grid shows the new order.
            SampleData.PointList.Clear();
            list.Remove(oldPoint);
            list.Sort((x, y) => x.X.CompareTo(y.X));
            list.ForEach(t => SampleData.PointList.Add(t));
            SampleData.SelectedPoint = newPoint;
            
            RepaintCurveHandler?.Invoke();
        }

        private void FpGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var index = FpGrid.SelectedIndex;
            if (index == -1)
            {
                // No selected row maps to the (-1,-1) sentinel, which the curve control skips when
                // drawing the selection.
                SampleData.SelectedPoint = new Point(-1, -1);
            }
            else
            {
                SampleData.SelectedPoint = SampleData.PointList[index];
            }

            RepaintCurveHandler?.Invoke();
        }

        private void FpGrid_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dataGrid = sender as DataGrid;
            // Double-clicking starts editing the current cell.
            dataGrid?.BeginEdit();
        }
    }
}
