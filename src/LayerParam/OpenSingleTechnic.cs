/*
 * Imports one layer's parameters from an `.ltpx` file in the technic library and overwrites the
 * current layer of the given `LayerParamUserControl`. `LoadTechniImport` lets the user pick a file
 * and confirm the overwrite, then calls `ImportLayerParams`. That method runs the file as Lua in
 * an isolated table to get `LayerParams`. It converts that table's first entry into a fresh
 * dictionary, stores it at the control's current layer index, rebinds the UI and shows the file
 * name.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using Bravevia.Laser.CommonControls;
using Microsoft.Win32;
using NLua;
using Phoenix = Bravevia.Phoenix.Framework.Phoenix;
namespace LayerParam
{
    /// <summary>
    /// 导入这种技术参数
    /// </summary>
    public class OpenSingleTechnic
    {
        /// <summary>
        /// 备注说明
        /// </summary>
        public string TechnicRemarks { get; set; } = string.Empty;
        private readonly LayerParamUserControl layerParamUserControl;
        private readonly Dictionary<string, LayerParamInfo> curLayerParams;
        /// <summary>
        /// 用的同一个Dictionary 当前层参数
        /// </summary>
        /// <param name="curLayerParams"></param>
        public OpenSingleTechnic(Dictionary<string, LayerParamInfo> curLayerParams, LayerParamUserControl layerParamUserControl)
        {
            this.curLayerParams = curLayerParams;
            this.layerParamUserControl = layerParamUserControl;
        }
        ///<summary>
        ///读取技术库中的加工参数
        ///</summary>
        ///<returns>导入的文件路径</returns>
        public string LoadTechniImport()
        {
            //获取技术库路径
            string path = Phoenix.G.Setting.TechnicLibraryDir + "LayerTechnics\\";
            // The library folder is created on demand, so the dialog always starts in an existing
            // folder.
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
            //定义导入文件窗口
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                FileName = path,
                Filter= " |*.ltpx", //文件过滤器
                FilterIndex=1,
            };
            //如果选择了正确文件
            if (fileDialog.ShowDialog() == true)
            {
                // If the user declines, the chosen path is still returned, but nothing is imported
                // and the displayed file name is left unchanged.
                if (CustomMessageBox.ShowYesNo(Localizer.LS("UI.LoadLayerFile", "导入参数将覆盖当前参数，是否继续？"), ExtendMethods.GetAppName(),
                    Localizer.LS("Prog.Yes", "是"),Localizer.LS("Prog.No", "否"),"Question") == System.Windows.MessageBoxResult.Yes)
                {
                    //开始导入
                    this.ImportLayerParams(fileDialog.FileName);

                    layerParamUserControl.FileName.Text= fileDialog.SafeFileName;
                    layerParamUserControl.FileName.ToolTip = fileDialog.SafeFileName;
                    return fileDialog.FileName;
                }
                else
                {
                    return fileDialog.FileName;
                }
            }
            // A null result means the file dialog was cancelled.
            return null;
        }
        /// <summary>
        /// 导入参数
        /// 覆盖当前参数
        /// </summary>
        private void ImportLayerParams(string filePath)
        {
            // `Encoding.Default` matches the encoding `SaveSingleTechnicDialog` uses when writing
            // these files.
            string readText = File.ReadAllText(filePath, Encoding.Default);
            //参数文件只是数据表，在独立的空环境中以文本方式加载，仅取出LayerParams
            using (LuaFunction loader = (LuaFunction)layerParamUserControl.lua.DoString(
                "return function(text) local env = {} local chunk = assert(load(text, 'chunk', 't', env)) chunk() LayerParams = env.LayerParams end",
                "loader")[0])
            {
                // The chunk is loaded in text-only mode with an empty table as its environment, so
                // its assignments land in that table. Only `LayerParams` is then copied into the
                // interpreter's globals, where the next lookup reads it.
                loader.Call(readText);
            }

            //转换成string=>LayerParamInfo
            // Save writes the layer as the first positional entry of LayerParams, key 1.
            LuaTable fields = (LuaTable)layerParamUserControl.lua.GetTable("LayerParams")[1];
            // A new dictionary replaces the control's `dicParams`, so any earlier reference to the
            // old dictionary keeps the old values.
            layerParamUserControl.dicParams = new Dictionary<string, LayerParamInfo>();
            ExtendMethods.ToLayerParam(fields, layerParamUserControl.lua, layerParamUserControl.dicParams);
            //保存到模板
            layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex] = layerParamUserControl.dicParams.CopyToTemplate(layerParamUserControl.normalLayerTemplate);
            // Rebinding from the stored layer entry makes the visible controls show the imported
            // values.
            layerParamUserControl.ValueSetBinding(layerParamUserControl.listLayerParamdic[layerParamUserControl.CurLayerIndex]);
            // The Lua table is released once its fields have been copied.
            fields?.Dispose();//释放
        }
    }
}
