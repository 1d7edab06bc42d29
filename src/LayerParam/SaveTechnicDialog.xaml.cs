/*
 * Saves layer parameters in one of two modes chosen when the dialog is created. In remark mode it
 * writes the remark fields from the SaveTechnic control back into the caller's parameter
 * dictionary. In file mode it writes the parameters to a .ltpx file as a Lua assignment that
 * SelectTechnic can load again by running it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Bravevia.Laser.CommonControls;
using Bravevia.Phoenix.UI.LaserControls;

namespace LayerParam
{
    /// <summary>
    /// SaveTechnicDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SaveTechnicDialog : Window
    {
        readonly LayerParamUserControl layerParamUserControl;
        readonly Dictionary<string, LayerParamInfo> curLayerParams;
        /// <summary>
        /// True selects remark mode, which edits the passed dictionary in place and writes no file.
        /// </summary>
        private bool isModifiedRemark = false;
        public SaveTechnicDialog()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="curLayerParams">从保存的方法传递过来的站定参数</param>
        /// <param name="layerParamUserControl">对象用来传递窗口的数据</param>
        /// <param name="isModifiedRemark">是备注的时候是true,其他的是false</param>
        public SaveTechnicDialog(Dictionary<string, LayerParamInfo> curLayerParams,
            LayerParamUserControl layerParamUserControl, bool isModifiedRemark) : this()
        {
            this.curLayerParams = curLayerParams;
            this.layerParamUserControl = layerParamUserControl;
            this.isModifiedRemark = isModifiedRemark;
        }

        /// <summary>
        /// 保存事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveTechnic_OnSaveFileEvent(object sender, RoutedEventArgs e)
        {
            if (sender is SaveTechnic technic)
            {
                if (isModifiedRemark)
                {
                    curLayerParams["Remark"].Value = technic.Remark;
                    // The remark text holds ':'-separated parts that are matched to remarkFields
                    // by position. For example, "A:B" with fields [F1, F2] sets F1 to "A" and F2
                    // to "B". Fields missing from the dictionary are skipped, but their part is
                    // still used up.
                    string[] remarks = technic.TechnicRemarks.Split(':');
                    for (int i = 0; i < layerParamUserControl.remarkFields.Length; i++)
                    {
                        if (curLayerParams.ContainsKey(layerParamUserControl.remarkFields[i]))
                        {
                            curLayerParams[layerParamUserControl.remarkFields[i]].Value = remarks[i];
                        }
                    }
                }
                else
                {
                    // The library path and the file name are joined with no separator, so
                    // TechnicLibraryPath must already end with one.
                    string filePathName = $@"{technic.TechnicLibraryPath}{technic.FileSaveName}.ltpx";
                    if (File.Exists(filePathName) &&
                        CustomMessageBox.ShowOKCancel(Localizer.LS("UI.IsOverrideTechnicFile", "工艺库中已经存在同名工艺文件，是否进行覆盖？")
                            , ExtendMethods.GetAppName(), Localizer.LS("UI.Yes", "是"), Localizer.LS("UI.No", "否"), "Exclamation")
                        != MessageBoxResult.OK)
                        return;
                    string version = "2.0";
                    string type = "[[NORMAL]]";
                    string luaTable = curLayerParams.ToSingleLayerParams(technic.TechnicRemarks, technic.Remark).ToLuaTableString();
                    StringBuilder stringBuilder = new StringBuilder();
                    // The braces are passed as arguments so that Format does not treat them as
                    // placeholders. The output is "LayerParams = {", then Version=2.0,
                    // Type=[[NORMAL]] and SingleParams=<table> on tab-indented lines, then "}".
                    // 2.0 is written without quotes, so Lua reads it as a number, and [[NORMAL]]
                    // is a Lua long string.
                    stringBuilder.AppendFormat("LayerParams = {0}\r\n\tVersion={1},\r\n\tType={2},\r\n\tSingleParams={3}\r\n{4}", "{", version, type, luaTable, "}");
                    // The file is overwritten with Encoding.Default, the same encoding
                    // SelectTechnic uses to read it back.
                    using (StreamWriter sw = new StreamWriter(filePathName, false, Encoding.Default))
                    {
                        sw.Write(stringBuilder.ToString());
                    }
                }
            }
        }
    }
}
