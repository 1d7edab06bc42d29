/*
 * Loads a saved .ltpx parameter file into the current layer of a LayerParamUserControl. The file
 * is run as Lua in the control's shared interpreter, and its LayerParams.SingleParams table is
 * flattened into a new dictionary. That dictionary is mapped onto the normal-layer template,
 * stored for the current layer and bound to the UI.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using NLua;
using Bravevia.Laser.CommonControls;
using Bravevia.Phoenix.UI.LaserControls;

namespace LayerParam
{
    /// <summary>
    /// SelectTechnic.xaml 的交互逻辑
    /// </summary>
    public partial class SelectTechnic : Window
    {
        LayerParamUserControl layerParamUserControl;
        public SelectTechnic()
        {
            InitializeComponent();
        }
        public SelectTechnic(LayerParamUserControl layerParamUserControl) : this()
        {
            this.layerParamUserControl = layerParamUserControl;
        }

        private void TechnicLibraryManager_OnConfirmEvent(object sender, RoutedEventArgs e)
        {
            if (sender is Bravevia.Phoenix.UI.LaserControls.TechnicLibraryManager manager)
            {
                string curLuaFileStr = File.ReadAllText(manager.SelectedFilePath, Encoding.Default);
                // Running the file defines the global LayerParams in the shared Lua state, which
                // the next line reads through a dotted path.
                layerParamUserControl.lua.DoString(curLuaFileStr, "chunk");
                LuaTable curLayerParamTable = layerParamUserControl.lua.GetTable("LayerParams.SingleParams");
                layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
                // The empty string is the starting key prefix for flattening the table into
                // dicParams.
                curLayerParamTable.ToLayerParam(layerParamUserControl.lua, layerParamUserControl.dicParams, "");
                // The stored entry comes from CopyToTemplate on normalLayerTemplate, not from the
                // raw loaded dictionary, and it replaces the current layer's entry before the UI
                // is rebound to it.
                layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]
                    = layerParamUserControl.dicParams.CopyToTemplate(layerParamUserControl.normalLayerTemplate);
                layerParamUserControl.ValueSetBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]);
            }
        }
    }
}
