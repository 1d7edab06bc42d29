/*
 * A dialog that saves the current layer's parameters as a technic file. It gathers the material,
 * thickness, laser power, nozzle diameter, process type, jet type and remark, and rejects empty,
 * non-numeric or ':'-containing input. `BtSave_Click` builds a descriptive file name and a
 * ':'-separated `TechnicRemarks` string, then writes the layer as a Lua table `LayerParams = { ...
 * }`. In that table the layer is the first positional entry, which `OpenSingleTechnic` reads back.
 * After a successful save, the remark fields are written back into the shared parameter dictionary
 * and the dialog closes with `DialogResult` true. `Window_Loaded` pre-fills the inputs from an
 * existing `TechnicRemarks`.
 */
using Bravevia.Laser.CommonControls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Phoenix = Bravevia.Phoenix.Framework.Phoenix;

namespace LayerParam
{
    /// <summary>
    /// SaveSingleTechnic.xaml 的交互逻辑
    /// </summary>
    public partial class SaveSingleTechnicDialog : Window
    {
        /// <summary>
        /// 备注
        /// </summary>
        public string TechnicRemarks { get; set; } = string.Empty;
        private readonly LayerParamUserControl layerParamUserControl;
        private readonly Dictionary<string, LayerParamInfo> curLayerParams;
        public SaveSingleTechnicDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 用的同一个Dictionary 当前层参数
        /// </summary>
        /// <param name="curLayerParams"></param>
        public SaveSingleTechnicDialog(Dictionary<string, LayerParamInfo> curLayerParams, LayerParamUserControl layerParamUserControl,bool isModifiedRemark) : this()
        {
            // The caller's dictionary is kept by reference, so the values written at the end of a
            // save change the caller's current layer directly.
            this.curLayerParams = curLayerParams;
            this.layerParamUserControl = layerParamUserControl;
            this.isModifiedRemark = isModifiedRemark;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a remark string, nothing is pre-filled and the special-character handlers
            // are not attached either. The split below expects at least eight fields in the order
            // material, jet index, diameter, power, gas, thickness, process index, remark.
            if (string.IsNullOrEmpty(TechnicRemarks)) return;
            string[] remarks = TechnicRemarks.Split(':');
            // Empty fields fall back to defaults: power 500, thickness 10 mm, diameter 1 mm, and
            // index 0 for both combo boxes. Thickness and diameter are stored in millimetres and
            // converted to the display unit here.
            TbLaserPower.Text = (remarks[3] == "") ? "500" : remarks[3];
            TbMaterialThick.Text = UnitService.MetricToSLU(Convert.ToDouble((remarks[5] == "") ? "10.000" : remarks[5]), "mm").ToString();
            Radius.Text = UnitService.MetricToSLU(Convert.ToDouble((remarks[2] == "") ? "1" : remarks[2]), "mm").ToString();
            TbMaterial.Text = remarks[0];
            // The caret goes to the end of the material text, and that box takes focus.
            TbMaterial.SelectionStart = TbMaterial.Text.Length;
            TbMaterial.Focus();
            CmbProcessType.SelectedIndex = (remarks[6] == "") ? 0 : Convert.ToInt32(remarks[6]);
            CmbJetType.SelectedIndex = (remarks[1] == "") ? 0 : Convert.ToInt32(remarks[1]);
            TbRemark.Text = remarks[7];
            //增加对特殊字符的检测
            TbMaterial.PreviewKeyDown += Tb_PreviewKeyDown;
            TbMaterial.LostFocus += Tb_LostFocus;
            TbRemark.PreviewKeyDown += Tb_PreviewKeyDown;
            TbRemark.LostFocus += Tb_LostFocus;
        }
        /// <summary>
        /// 失去焦点
        /// </summary>
        private void Tb_LostFocus(object sender, RoutedEventArgs e)
        {
            // The check runs on the event source's string form, which for a text box includes its
            // text.
            string sourceText = e.Source.ToString();
            if (sourceText.IndexOf('-') > -1 || sourceText.IndexOf('[') > -1 || sourceText.IndexOf(']') > -1)
            {
                CustomMessageBox.ShowOK(Localizer.LS("Lua.InvalidCharactersDected", "存在非法字符‘-’,'[',']'，请修改文本！"), "Error", Localizer.LS("UI.Yes", "是"));
            }
        }
        /// <summary>
        /// 按钮验证[ - ] 
        /// 如果是减号和方括号，直接返回
        /// </summary>
        private void Tb_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marking these keys as handled stops minus and the bracket keys from being typed into
            // the box.
            if (e.Key.ToString() == "Subtract" || e.Key.ToString() == "OemMinus"
                || e.Key.ToString() == "OemOpenBrackets" || e.Key.ToString() == "Oem6")
            {
                e.Handled = true;
            }
        }
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaches the handlers attached in `Window_Loaded`.
            TbMaterial.PreviewKeyDown -= Tb_PreviewKeyDown;
            TbMaterial.LostFocus -= Tb_LostFocus;
            TbRemark.PreviewKeyDown -= Tb_PreviewKeyDown;
            TbRemark.LostFocus -= Tb_LostFocus;
        }
        private bool isModifiedRemark;
        /// <summary>
        /// 保存为技术
        /// </summary>
        private void BtSave_Click(object sender, RoutedEventArgs e)
        {
            //获取输入信息
            string material = TbMaterial.Text;
            string materialThickness = TbMaterialThick.Text;
            string laserPower = TbLaserPower.Text;
            string diameter = Radius.Text;
            int processIndex = CmbProcessType.SelectedIndex;
            int jetIndex = CmbJetType.SelectedIndex;
            // `Cut.Gas` holds a numeric code here; it is turned into a gas name below.
            string gas = curLayerParams["Cut.Gas"].Value;
            string remark = TbRemark.Text;
            if (string.IsNullOrEmpty(material) || string.IsNullOrEmpty(materialThickness)
                || string.IsNullOrEmpty(laserPower) || string.IsNullOrEmpty(diameter))
            {
                // All four text inputs must be non-empty. Material and remark are checked for ':'
                // next, because that character splits `TechnicRemarks` into its fields.
                CustomMessageBox.ShowOK(Localizer.LS("Lua.CannotBeEmpty", "信息不允许为空！"), "Error", Localizer.LS("UI.Yes", "是"));
                return;
            }
            // ':' separates the remark fields, and thickness and diameter must be numbers.
            if (material.Contains(":") || remark.Contains(":"))
            {
                CustomMessageBox.ShowOK(Localizer.LS("Lua.InvalidColon", "存在非法字符':'，请修改文本！"), "Error", Localizer.LS("UI.Yes", "是"));
                return;
            }
            if (!double.TryParse(materialThickness, out _) || !double.TryParse(diameter, out _))
            {
                CustomMessageBox.ShowOK(Localizer.LS("Lua.NotANumber", "板厚和喷嘴直径必须是数字！"), "Error", Localizer.LS("UI.Yes", "是"));
                return;
            }

            string process = string.Empty;
            // Process index 0, 1 and 2 map to S, H and Q, and jet index 0 and 1 map to S and D.
            // Any other index leaves the letter empty.
            if (processIndex == 0) process = "S";
            else if (processIndex == 1) process = "H";
            else if (processIndex == 2) process = "Q";

            string jet = string.Empty;
            if (jetIndex == 0) jet = "S";
            else if (jetIndex == 1) jet = "D";
            //--保存到gas为2个字段  刚做切割机设备时有管理BlowMode
            if ((int)Phoenix.G.Blow.BlowMode == 1)
            {
                // The gas code gets a name that depends on the blow mode; a code not listed stays
                // as it is.
                if (gas == "0") gas = "HP";//highpress 高压
                else if (gas == "1") gas = "LP";//lowpress 低压
            }
            else
            {
                if (gas == "0") gas = "Air";//Air 光纤
                else if (gas == "1") gas = "Nitrogen";//Nitrogen  co2
                else if (gas == "2") gas = "Oxygen";//Oxygen  co2
            }
            //获取当前libParam路径
            string path = Phoenix.G.Setting.TechnicLibraryDir + "LayerTechnics\\";
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            // Uses the displayed, unconverted values. For example, Name `L1`, Steel, 10, 1000,
            // process S, jet D, 1.5, Oxygen and an empty remark give
            // `L1-Steel-10-1000-S-D1.5-Oxygen-.ltpx`.
            string fileName = string.Format("{0}-{1}-{2}-{3}-{4}", curLayerParams["Name"].Value,
                material, materialThickness, laserPower, process) + string.Format("-{0}{1}-{2}-{3}.ltpx", jet,
                diameter, gas, remark);
            // With the same inputs this gives `1000-Steel-10-S-Oxygen-D-1.5`, which is later
            // stored as the layer's `Remark` value.
            string fileContext = string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}", laserPower,
                    material, materialThickness, process, gas, jet, diameter);
            //保存备注
            materialThickness = UnitService.MetricFromSLU(Convert.ToDouble(materialThickness), "mm").ToString();
            // Thickness and diameter are converted to millimetres before going into
            // `TechnicRemarks`, the form that `Window_Loaded` converts back for display.
            diameter = UnitService.MetricFromSLU(Convert.ToDouble(diameter), "mm").ToString();
            // `TechnicRemarks` is set before the save dialog opens, so it keeps the new value even
            // if the user cancels.
            this.TechnicRemarks = $"{material}:{jetIndex}:{diameter}:{laserPower}:{gas}:{materialThickness}:{processIndex}:{remark}";
            //定义保存文件窗口
            SaveFileDialog saveFile = new SaveFileDialog
            {
                InitialDirectory = path,
                Filter = "(*.ltpx)|*.ltpx",
                FilterIndex = 1,
                FileName = $"{path}{fileName}",
                RestoreDirectory = true
            };
            // On cancel the method returns early: no file is written, `Remark` keeps its value and
            // the dialog stays open.
            if (saveFile.ShowDialog() == true)
            {
                //赋值给父窗口列表当前层文件路径
                layerParamUserControl.layerPaths[layerParamUserControl.CurLayerIndex] = saveFile.FileName;

                //拼接成lua脚本
                string result = curLayerParams.ToSingleLayerParams(this.TechnicRemarks, fileContext).ToLuaTableString();
                //生成lua文件
                StringBuilder builder = new StringBuilder();
                //保存为3个布局lua脚本格式,然后读取文本的时候再解析并加载对象
                builder.AppendFormat("LayerParams = {0}\r\n\t{1}\r\n{2}", "{", result, "}");
                // Passing false overwrites any existing file, and `Encoding.Default` matches the
                // encoding the importer reads with.
                using (StreamWriter sw = new StreamWriter(saveFile.FileName, false, Encoding.Default))//注意false表示重写
                {
                    sw.Write(builder.ToString());
                }
                // The parent control shows only the saved file's name, without its folder.
                layerParamUserControl.FileName.Text = saveFile.SafeFileName;
                layerParamUserControl.FileName.ToolTip = saveFile.SafeFileName;
            }
            else
                return;
            //设置新的备注文本
            curLayerParams["Remark"].Value = fileContext;
            //拆分备注文本
            string[] rems = TechnicRemarks.Split(':');
            // remarkFields is paired with the split remark by position. It must have no more than
            // eight entries.
            for (int i = 0; i < layerParamUserControl.remarkFields.Length; i++)
            {
                // Only names that exist in the dictionary are updated, and each takes the remark
                // field at the same position.
                if (curLayerParams.ContainsKey(layerParamUserControl.remarkFields[i]))
                {
                    curLayerParams[layerParamUserControl.remarkFields[i]].Value = rems[i];
                }
            }
            //返回给父窗口，拼接的备注文本
            DialogResult = true;
            //关闭窗口
            Close();
        }
        /// <summary>
        /// 取消退出
        /// 什么都不改变
        /// </summary>
        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            //返回给父窗口
            DialogResult = false;
            //关闭窗口
            Close();
        }
    }
}
