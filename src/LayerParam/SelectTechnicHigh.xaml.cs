/*
 * A WPF window that applies a technique chosen in the embedded TechnicLibraryPage to the
 * LayerParamUserControl given to its constructor. After the user agrees to overwrite, the selected
 * Lua chunk runs in the control's Lua state and the global SelectedLayerParams table is read back.
 * Each entry but the last becomes one layer dictionary. The last entry, prefixed with
 * "CutFilmParam.", is merged into the control's final dictionary. The parameterless constructor
 * leaves layerParamUserControl null, so confirm relies on the other constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bravevia.Laser.CommonControls;
using TechnicLibraryManager;
using NLua;

namespace LayerParam
{
    /// <summary>
    /// SelectTechnicHigh.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTechnicHigh : Window
    {
     /// <summary>
     /// Supplies the Lua state, layer names, templates and layer list that confirm overwrites.
     /// </summary>
     private LayerParamUserControl layerParamUserControl;
     public SelectTechnicHigh()
        {
            InitializeComponent();
            //初始化技术库
            TechnicLibraryManager.TechnicLibraryManager.GetInstance().Initialize(null);
        }
     public SelectTechnicHigh(LayerParamUserControl layerParamUserControl):this()
        {
            this.layerParamUserControl = layerParamUserControl;
        }

     /// <summary>
     /// 调用方法
     /// </summary>
     /// <param name="sender"></param>
     /// <param name="e"></param>
     private void TechnicLibraryPage_OnConfirmClick(object sender, RoutedEventArgs e)
     {
        if (!(sender is TechnicLibraryPage))
        {
           return;
        }
        //提示是否覆盖当前参数
        if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.LoadLayerFile", "导入参数将覆盖当前参数，是否继续？"), ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") == MessageBoxResult.No)
        {
           return;
        }
        var page = (TechnicLibraryPage)sender;
        var selectedLayerParams = page.SelectedLayerParams;
        // The selected string is run as a Lua chunk named "chunk"; it must define the global
        // SelectedLayerParams read next.
        layerParamUserControl.lua.DoString(selectedLayerParams, "chunk");
        LuaTable table = layerParamUserControl.lua.GetTable("SelectedLayerParams");

        //如果是切割且是从离线技术库导入，导入参数时不导入工艺描述
        if (layerParamUserControl.ConfigParam.TechnicLibraryMode == (int)TechnicLibraryMode.离线技术库)
        {
           // Only for the offline library and StartAction 1 or 2.
           if (layerParamUserControl.ConfigParam.StartAction == 1 || layerParamUserControl.ConfigParam.StartAction == 2)
           {
              // The last entry of that table is the option group. For an offline library with
              // StartAction 1 or 2, its remarks are cleared so that the current process
              // description is kept.
              LuaTable optionGroup = table[table.Keys.Count - 1] as LuaTable;
              if (optionGroup != null)
              {
                 // Assigning null removes these keys from the Lua table, so they never reach the
                 // dictionary built from the last entry.
                 optionGroup["Remark"] = null;
                 optionGroup["TechnicRemarks"] = null;
                 optionGroup.Dispose();
              }
           }
        }
        #region 选择完技术后，覆盖该页的每一层参数

        // Entries are read by integer keys 0 to Count - 2, so the Lua table must be keyed from 0
        // and listLayerParamdic and layerNames must have a slot for each index.
        for (int i = 0; i < table.Keys.Count - 1; i++)	//不管是第几层，都是从文件中获取，需要把最后一层的选项组跳过
        {
           // A fresh dictionary each pass, because dicParams is the control's shared field and
           // ToLayerParam fills the dictionary it is given.
           layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
           LuaTable subTable = (LuaTable)table[i];
           subTable.ToLayerParam(layerParamUserControl.lua, layerParamUserControl.dicParams, "");
           layerParamUserControl.dicParams.ReplaceValue("Index", i.ToString());
           layerParamUserControl.dicParams.ReplaceValue("Name", layerParamUserControl.layerNames[i]);
           layerParamUserControl.listLayerParamdic[i] = layerParamUserControl.dicParams.CopyToTemplate(layerParamUserControl.normalLayerTemplate);
           subTable.Dispose();//释放lua内存
        }
        #endregion

        #region 以下为选择完技术后，覆盖该页的选项组参数，注：lua脚本中的选项组的参数比c#程序中的选项组的参数少；

        // Reuses dicParams for the last entry; its keys are still unprefixed at this point.
        layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
        LuaTable lastSubTable = (LuaTable)table[table.Keys.Count - 1];
        lastSubTable.ToLayerParam(layerParamUserControl.lua, layerParamUserControl.dicParams, "");
        var cutFilmLayerParams = new Dictionary<string, LayerParamInfo>();
        // Each key gets the "CutFilmParam." prefix used by the last layer dictionary, e.g.
        // "Remark" becomes "CutFilmParam.Remark".
        foreach (var item in layerParamUserControl.dicParams)//新加一层，需要在字典的键加上一段
        {
           var key = "CutFilmParam." + item.Key;
           cutFilmLayerParams.Add(key, item.Value);
        }
        // The control's current last dictionary serves as the template for the prefixed values.
        var newParam = cutFilmLayerParams.CopyToTemplate(layerParamUserControl.listLayerParamdic[layerParamUserControl.listLayerParamdic.Count - 1]);
        layerParamUserControl.listLayerParamdic[layerParamUserControl.listLayerParamdic.Count - 1] = newParam;
        #endregion
        // Rebinds the layer being shown first, then the last dictionary.
        layerParamUserControl.ValueSetBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]);
        layerParamUserControl.ValueSetBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.listLayerParamdic.Count - 1]);
        table.Dispose();//释放lua内存
        lastSubTable.Dispose();//释放lua内存
        //关闭窗体
        var window = Window.GetWindow(page);
        if (window != null) window.Close();
     }
    }
}
