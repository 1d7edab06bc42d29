/*
 * Edits two sets of sampled points (the FP and FF data passed in by the caller) in one dialog with
 * a tab per set, each with its own grid, curve and operator control. The constructor points every
 * control at its data and routes repaint requests from the data, the grid and the operator to that
 * tab's curve. The selected tab decides which set the fit-method combo box edits and which way the
 * copy button copies. The data objects belong to the caller and are edited in place, so changes
 * stay even if the dialog is not confirmed.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LaserControls;
using Bravevia.Laser.CommonControls;
using Bravevia.Phoenix.UI.LaserControls;

namespace LayerParam
{
    /// <summary>
    /// FpMappingDialog.xaml 的交互逻辑
    /// </summary>
    public partial class FpMappingDialog : Window
    {
        public FpMappingDialog(SampleData fpSampleData, SampleData ffSampleData)
        {
            InitializeComponent();
            Icon = Application.Current.MainWindow.Icon;
            FpSampleData = fpSampleData;
            FfSampleData = ffSampleData;
            //绑定采样数据列表
            fitGridFp.SampleData = FpSampleData;
            fitGridFf.SampleData = FfSampleData;
            //绘图控件绑定数据
            FpCurve.SampleData = FpSampleData;
            FfCurve.SampleData = FfSampleData;


            FpOperator.SampleData = FpSampleData;
            FfOperator.SampleData = FfSampleData;

            //重绘
            FpCurve.SampleData.RepaintCurveHandler += FpCurve.StrikeRender;
            FfCurve.SampleData.RepaintCurveHandler += FfCurve.StrikeRender;

            // Edits made through the operator or the grid repaint the curve through their own
            // handlers, not only through the sample data's handler.
            FpOperator.RepaintCurveHandler += FpCurve.StrikeRender;
            fitGridFp.RepaintCurveHandler += FpCurve.StrikeRender;

            FfOperator.RepaintCurveHandler += FfCurve.StrikeRender;
            fitGridFf.RepaintCurveHandler += FfCurve.StrikeRender;
        }
      

        /// <summary>
        /// Moving focus to the copy button before closing makes a control that commits its value
        /// when it loses focus, such as a grid cell being edited, write its value into the sample
        /// data first.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            BtnCopy.Focus();
            base.OnClosing(e);
        }

        /// <summary>
        /// Only the handlers on the sample data are removed here, because the sample data would
        /// otherwise keep a reference to this dialog's curves.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            // The sample data is the caller's and outlives the dialog.
            FpCurve.SampleData.RepaintCurveHandler -= FpCurve.StrikeRender;
            FfCurve.SampleData.RepaintCurveHandler -= FfCurve.StrikeRender;
            base.OnClosed(e);
        }

        /// <summary>
        /// 窗口数据参数
        /// </summary>
        public SampleData FpSampleData { get; set; }
        /// <summary>
        /// 窗口数据参数
        /// </summary>
        public SampleData FfSampleData { get; set; }
        /// <summary>
        /// 窗口数据参数
        /// </summary>
        public SampleData CurSampleData { get; set; }

        /// <summary>
        /// 确认点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        /// <summary>
        /// 拟合方法选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CFitMethod_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // CurSampleData stays null until a tab has been selected, so a combo change before
            // that is ignored. Index 0 maps to Spline; any other index, or a sender that is not a
            // ComboBox, maps to Linear.
            if (CurSampleData != null)
                CurSampleData.FitMethod = sender is ComboBox comboBox && comboBox.SelectedIndex == 0 ? FitMethod.Spline : FitMethod.Linear;
        }

        /// <summary>
        /// 选择器选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Tab 0 is the FP tab and every other index is FF. The copy button's caption names the
            // other set, because the button always copies from the shown tab into the other one.
            if (sender is TabControl tabControl)
            {
                if (tabControl.SelectedIndex == 0)
                {
                    CurSampleData = FpSampleData;
                    BtnCopy.Content = Localizer.LS("UI.CopyToFF", "复制到频率");
                }
                else
                {
                    CurSampleData = FfSampleData;
                    BtnCopy.Content = Localizer.LS("UI.CopyToFP", "复制到功率");
                }
                // The combo box is synced to the newly current data: Linear shows index 1 and any
                // other fit method shows index 0.
                CmbFitMethod.SelectedIndex = CurSampleData.FitMethod == FitMethod.Linear ? 1 : 0;
                // Called directly because setting SelectedIndex to the value it already has raises
                // no SelectionChanged event. This writes the combo's choice back into the current
                // data, so a fit method other than Linear is stored as Spline.
                CFitMethod_OnSelectionChanged(CmbFitMethod,null);
                
            }
        }

        private void BtnCopyClick(object sender, RoutedEventArgs e)
        {
            // The copy runs only after the user answers Yes. It replaces the target's whole point
            // list and its fit method with those of the shown tab.
            if (tab.SelectedIndex == 0)
            {
                if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.IsCopyToFF", "是否复制到频率？")
                    , ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") != MessageBoxResult.Yes)
                    return;
                this.FfSampleData.PointList.Clear();
                // ToList takes a snapshot of the source points before they are appended one by one
                // to the cleared target list.
                this.FpSampleData.PointList.ToList().ForEach(t => this.FfSampleData.PointList.Add(t));
                this.FfSampleData.FitMethod = this.FpSampleData.FitMethod;
            }
            else
            {
                if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.IsCopyToFP", "是否复制到功率？")
                    , ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") != MessageBoxResult.Yes)
                    return;
                this.FpSampleData.PointList.Clear();
                this.FfSampleData.PointList.ToList().ForEach(t => this.FpSampleData.PointList.Add(t));
                this.FpSampleData.FitMethod = this.FfSampleData.FitMethod;
            }
        }
    }
}
