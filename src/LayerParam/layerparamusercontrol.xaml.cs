/*
 * Hosts a WPF editor for laser layer parameters that arrive and leave as Lua text. The public
 * constructors run that text through an NLua interpreter and merge it with templates from the file
 * named by ConfigParam. Each layer table becomes a dictionary of flattened keys, and in
 * multi-layer mode the last dictionary is the cut-film table, whose keys carry a CutFilmParam.
 * prefix. Choosing a layer rebinds the controls to that layer's dictionary, and the handlers edit
 * its values in place, copy values between layers or pass it to technic save and open dialogs. On
 * OK the dictionaries are serialized to OutLayerParams, ModifyFlags is worked out against a fresh
 * run of the original text, and OnOk is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Bravevia.Laser.CommonControls;
using NLua;
using System.IO;
using System.Windows.Shapes;
using TechnicLibraryManager;
using LaserControls;

namespace LayerParam
{
    public partial class LayerParamUserControl : UserControl
    {
        #region Members
        /// <summary>
        /// One interpreter serves parsing, template loading and the OK-time comparison, and it is
        /// closed when the control unloads.
        /// </summary>
        internal readonly Lua lua;
        /// <summary>
        /// Scratch dictionary that the parse methods reassign for each table they flatten; it is
        /// not a stable view of any one layer.
        /// </summary>
        internal Dictionary<string, LayerParamInfo> dicParams;
        /// <summary>
        /// Per-layer dictionaries in display order. In multi-layer mode the cut-film dictionary is
        /// always added last, so Count - 1 addresses it; in single-layer mode the list holds a
        /// single dictionary.
        /// </summary>
        internal readonly List<Dictionary<string, LayerParamInfo>> listLayerParamdic;
        /// <summary>
        /// Templates built from the ini file's OneLayerParam and GlobalParam tables; each parsed
        /// layer is passed through CopyToTemplate with one of them.
        /// </summary>
        internal Dictionary<string, LayerParamInfo> normalLayerTemplate;
        internal Dictionary<string, LayerParamInfo> cutFilmLayerTemplate;
        /// <summary>
        /// Seven display names; ParseAllLayerParams indexes this array by layer index, so at most
        /// seven normal layers can be named.
        /// </summary>
        internal readonly string[] layerNames;
        /// <summary>
        /// File path per layer, set by BtnOpen_Click and read by BtnSave_Click, indexed by
        /// CurLayerIndex with the same seven-slot limit.
        /// </summary>
        internal string[] layerPaths = new string[7];
        /// <summary>
        /// Keys that GetTechnicRemarks joins, in this order, into a colon-separated remark string;
        /// the keys carry no CutFilmParam. prefix.
        /// </summary>
        internal readonly string[] remarkFields =
            new string[] {"TechnicRemarks.Material", "TechnicRemarks.Jet", "TechnicRemarks.JetSize",
                "TechnicRemarks.LaserPower", "TechnicRemarks.Gas", "TechnicRemarks.MaterialThickness", "TechnicRemarks.CutType", "TechnicRemarks.UserDefine"};
        #endregion

        #region Properties
        private string layerParams = string.Empty;
        /// <summary>
        /// The setter also pushes the text to the binding object, so anything bound to
        /// BindingParam.LayerParams sees the value. The field initializer bypasses this push.
        /// </summary>
        public string LayerParams { get { return layerParams; } set { layerParams = value; ConfigParam.BindingParam.LayerParams = value; } }
        public string OutLayerParams { get; set; }
        /// <summary>
        /// Delegates to the layer list control and is -1 when nothing is selected; handlers that
        /// index listLayerParamdic with it assume a valid selection.
        /// </summary>
        internal int CurLayerIndex { get { return listLayerType.CurLayerIndex; } }
        /// <summary>
        /// Bit flags that are only ORed in BtnOK_Click and GetModifyFlags (1 for OK pressed, 2 for
        /// a changed enable flag) and never cleared there.
        /// </summary>
        public uint ModifyFlags { get; set; }

        public ConfigParam ConfigParam { get; }

        #endregion

        #region Constructor
        /// <summary>
        /// Shared setup for the public constructors. ConfigParam must exist before the LayerParams
        /// setter runs, because that setter writes into ConfigParam.BindingParam.
        /// </summary>
        private LayerParamUserControl()
        {
            lua = new Lua();
            // UTF-8 lets the parameter text and localized names pass through Lua strings intact.
            lua.State.Encoding = System.Text.Encoding.UTF8;
            listLayerParamdic = new List<Dictionary<string, LayerParamInfo>>();
            layerNames = new[] {Localizer.LS("LayerName.BigGraphics", "大图形"), Localizer.LS("LayerName.MediumGraphics", "中图形"), Localizer.LS("LayerName.SmallGraphics", "小图形"), "L1", "L2", "L3", Localizer.LS("LayerName.Mark", "打标") };

            this.ConfigParam = new ConfigParam();
        }

        /// <summary>
        /// Parses before InitializeComponent, so parsing must not touch named controls; they do not
        /// exist yet.
        /// </summary>
        public LayerParamUserControl(string inputParams) : this()
        {
            LayerParams = inputParams;
            ParseParams(inputParams);

            InitializeComponent();
        }

        /// <summary>
        /// Stamps technic library details onto the last dictionary after normal parsing.
        /// technicInfo must contain the keys LaserPower, Material, MaterialThickness, ProcessType,
        /// CutGas, JetType, JetDiameter and Remark, or the indexer throws KeyNotFoundException.
        /// </summary>
        public LayerParamUserControl(string inputParams, Dictionary<object, object> technicInfo)
            : this(inputParams)
        {
            if (technicInfo == null)
                return;
            // After parsing the last entry is the cut-film dictionary in multi-layer mode, or the
            // only dictionary in single-layer mode.
            int cutLayerIndex = listLayerParamdic.Count;

            StringBuilder stringBuilder = new StringBuilder();

            // Joins every value with a trailing dash in enumeration order, for example values A,
            // B, C give "A-B-C-".
            foreach (var info in technicInfo)
            {
                stringBuilder.AppendFormat("{0}-", info.Value);
            }
            // Drops the final dash. If the last value was empty the text ends "A-B--", and this
            // step leaves "A-B-", so the next check removes one more dash.
            var remark = stringBuilder.ToString().Substring(0, stringBuilder.ToString().Length - 1);
            if (remark.EndsWith("-"))
                remark = remark.Substring(0, remark.Length - 1);
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.Remark"] = new LayerParamInfo() { Path = "Remark", Value = remark };
            // The keys use the CutFilmParam. prefix that ParseAllLayerParams gives cut-film
            // entries. Some source names differ from the target keys: ProcessType maps to CutType,
            // CutGas to Gas, JetType to Jet, JetDiameter to JetSize and Remark to UserDefine.
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.LaserPower"] = new LayerParamInfo() { Path = "TechnicRemarks.LaserPower", Value = technicInfo["LaserPower"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.Material"] = new LayerParamInfo() { Path = "TechnicRemarks.Material", Value = technicInfo["Material"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.MaterialThickness"] = new LayerParamInfo() { Path = "TechnicRemarks.MaterialThickness", Value = technicInfo["MaterialThickness"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.CutType"] = new LayerParamInfo() { Path = "TechnicRemarks.CutType", Value = technicInfo["ProcessType"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.Gas"] = new LayerParamInfo() { Path = "TechnicRemarks.Gas", Value = technicInfo["CutGas"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.Jet"] = new LayerParamInfo() { Path = "TechnicRemarks.Jet", Value = technicInfo["JetType"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.JetSize"] = new LayerParamInfo() { Path = "TechnicRemarks.JetSize", Value = technicInfo["JetDiameter"].ToString() };
            listLayerParamdic[cutLayerIndex - 1]["CutFilmParam.TechnicRemarks.UserDefine"] = new LayerParamInfo() { Path = "TechnicRemarks.UserDefine", Value = technicInfo["Remark"].ToString() };
        }
        #endregion

        #region Functions
        /// <summary>
        /// Null input returns at once, leaving the templates unset and the layer list empty.
        /// </summary>
        public void ParseParams(string inputParams)
        {
            if (inputParams == null)
                return;

            // Must run first, because it supplies the template file path and the
            // EditSingleLayerParams switch used below.
            this.ConfigParam.Parse(inputParams);

            // Both parse paths copy into the templates, so the templates are built before either
            // path runs.
            InitializeTemplate();
            if (this.ConfigParam.EditSingleLayerParams)
                ParseSingleLayerParams(inputParams);
            else
                ParseAllLayerParams(inputParams);
        }

        /// <summary>
        /// Single-layer mode reads only Params.LayerParams.SingleParams and produces exactly one
        /// dictionary, with no cut-film entry.
        /// </summary>
        private void ParseSingleLayerParams(string inputParams)
        {
            lua.DoString(inputParams, "chunk");
            var table = lua.GetTable("Params.LayerParams.SingleParams");
            dicParams = new Dictionary<string, LayerParamInfo>();
            // The empty prefix keeps flattened keys unprefixed, for example Enabled and
            // Punch.Type.
            table.ToLayerParam(lua, dicParams, "");
            listLayerParamdic.Add(dicParams.CopyToTemplate(normalLayerTemplate));
            lua.GetTableDict(lua.GetTable("Params"));
            table.Dispose();
        }

        /// <summary>
        /// Loads the ini file as a Lua chunk and throws FileNotFoundException if the file is
        /// missing, so a bad path fails construction.
        /// </summary>
        private void InitializeTemplate()
        {
            if (!File.Exists(ConfigParam.LayerParamIniFilePath))
                throw new FileNotFoundException("LayerParamIniFilePath does not exists.");
            // Backslashes become forward slashes so the Windows path survives as a Lua string
            // literal, where a backslash starts an escape; for example C:\cfg\p.lua becomes
            // C:/cfg/p.lua. The chunk's return value is kept in the Lua global ret.
            var doString = string.Format("ret=dofile(\"{0}\")", ConfigParam.LayerParamIniFilePath.Replace('\\', '/'));

            lua.DoString(doString, "chunk");
            var luaTableOneLayerParam = lua.GetTable("ret.OneLayerParam");
            var luaTableCutFilmParam = lua.GetTable("ret.GlobalParam");
            dicParams = new Dictionary<string, LayerParamInfo>();
            luaTableOneLayerParam.ToLayerParam(lua, dicParams);
            // The template takes the dictionary itself, so dicParams is reassigned at the next
            // step rather than cleared, which keeps the two templates apart.
            normalLayerTemplate = dicParams;
            normalLayerTemplate.ReplaceValue("IsUsed", "true");
            normalLayerTemplate.ReplaceValue("Name", string.Empty);
            normalLayerTemplate.ReplaceValue("Index", "0");
            dicParams = new Dictionary<string, LayerParamInfo>();
            luaTableCutFilmParam.ToLayerParam(lua, dicParams);
            cutFilmLayerTemplate = dicParams;
            cutFilmLayerTemplate.ReplaceValue("IsUsed", "true");
            cutFilmLayerTemplate.ReplaceValue("Name", string.Empty);
            cutFilmLayerTemplate.ReplaceValue("Index", "0");
        }
        /// <summary>
        ///  气体索引 <param name="index"></param>
        /// </summary>
        private void LoadPressureConverter(Dictionary<string, LayerParamInfo> layerParams, int index)
        {
            string strGasValue;
            // Counts keys shaped like Punch[n].Pressure. The loop below then visits n = 0 to count
            // - 1, so it assumes the indices start at zero with no gaps.
            int punchCount = layerParams.Keys.ToList().Where(t => t.StartsWith("Punch[") && t.EndsWith("].Pressure")).ToList().Count();

            String pressureText = "";
            string tempPath;
            // Every conversion below overwrites the stored percentage in place with an absolute
            // value, so running it twice on the same dictionary would scale again.
            for (int i = 0; i < punchCount; i++)
            {
                string strPath = string.Format("Punch[{0}].", i);
                strGasValue = "0";
                tempPath = strPath + "Gas";
                // A punch stage without a Gas key keeps its raw values. Gas and the gas-type
                // fields must hold integer text, because Convert.ToInt32 on text such as "1.5"
                // throws FormatException.
                if (layerParams.ContainsKey(tempPath))
                {
                    {
                        strGasValue = Convert.ToInt32(layerParams[tempPath].Value).ToString();
                        tempPath = strPath + "Pressure";
                        if (layerParams.ContainsKey(tempPath))
                        {
                            pressureText = layerParams[tempPath].Value;
                            // The stage's own gas index picks the gas whose maximum is used; see
                            // GasPressurePercent2RealValue for the arithmetic.
                            layerParams[tempPath].Value = GasPressurePercent2RealValue(Convert.ToInt32(strGasValue), Convert.ToDouble(pressureText)).ToString();
                        }

                        string strPathLaserOffType = strPath + "LaserOffGasOnType";
                        string strPathLaserOffPressure = strPath + "LaserOffGasOnPressure";
                        // The laser-off pressure is scaled by its own LaserOffGasOnType, not by
                        // the stage's Gas value, and only when both keys are present.
                        if (layerParams.ContainsKey(strPathLaserOffType) && layerParams.ContainsKey(strPathLaserOffPressure))
                        {
                            int laserOffGasType = Convert.ToInt32(layerParams[strPathLaserOffType].Value);
                            pressureText = layerParams[strPathLaserOffPressure].Value;
                            layerParams[strPathLaserOffPressure].Value = GasPressurePercent2RealValue(laserOffGasType, Convert.ToDouble(pressureText)).ToString();
                        }
                    }
                }
            }

            string key = "";
            int cutGas = 0;

            // Without Cut.Gas the method returns here, so Cut.Pressure and Arris.Pressure stay as
            // percentages.
            key = "Cut.Gas";
            if (!layerParams.ContainsKey(key))
            {
                return;
            }
            cutGas = Convert.ToInt32(layerParams[key].Value);
            key = "Cut.Pressure";
            if (layerParams.ContainsKey(key))
            {
                pressureText = layerParams[key].Value;
                layerParams[key].Value = GasPressurePercent2RealValue(cutGas, Convert.ToDouble(pressureText)).ToString();
            }
            // Edge (arris) pressure reuses the cutting gas index and has no gas key of its own.
            key = "Arris.Pressure";
            if (layerParams.ContainsKey(key))
            {
                pressureText = layerParams[key].Value;
                layerParams[key].Value = GasPressurePercent2RealValue(cutGas, Convert.ToDouble(pressureText)).ToString();
            }


        }

        /// <summary>
        /// Turns a percentage into an absolute value using the first gas whose GasIndex equals
        /// type. Example: a matching gas with MaxValue 25 and percent 40 returns 25 * 0.4 = 10.
        /// EditMode 2, an empty gas list or no matching gas returns percent unchanged.
        /// </summary>
        private double GasPressurePercent2RealValue(int type, double percent)
        {
            if (this.ConfigParam.EditMode == 2)
                return percent;
            if (ConfigParam.GasParams.Count == 0)
                return percent;
            var ret = percent;
            foreach (var gas in ConfigParam.GasParams.Values)
            {
                if (gas.GasIndex == type)
                {
                    ret = gas.MaxValue * (percent / 100);
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Multi-layer path: reads Params.LayerParams by integer keys 0 to Count - 1, takes the
        /// highest key as the cut-film table and the rest as normal layers.
        /// </summary>
        private void ParseAllLayerParams(string inputParams)
        {
            lua.DoString(inputParams, "chunk");
            lua.GetTableDict(lua.GetTable("Params"));
            var tableLayerParams = lua.GetTable("Params.LayerParams");
            // With no layer tables, default tables are generated and LayerParams is rebuilt from
            // them, so the list control and the OK-time comparison both work from the generated
            // text.
            if (tableLayerParams == null || tableLayerParams.Keys.Count == 0)
            {
                //没有参数时生成默认值
                lua.CreateNewDefaultLayerParamTable(listLayerParamdic, ConfigParam.LayerParamIniFilePath, layerNames, 8);
                LayerParams = "Params={LayerParams={" + listLayerParamdic.ToLuaTableString() + "}}";
            }
            else
            {
                dicParams = new Dictionary<string, LayerParamInfo>();

                // The cut-film table is parsed first but added to the list last, which keeps it at
                // index Count - 1.
                var tableCutFilmParam = (LuaTable)tableLayerParams[tableLayerParams.Keys.Count - 1];
                tableCutFilmParam.ToLayerParam(lua, dicParams);


                // Only the cut-film table is checked for a Version key, and the result applies to
                // every layer. Without it all tables have their pressures converted from
                // percentages; with it the values are used as stored.
                var hasVersion = dicParams.ContainsKey("Version");
                if (!hasVersion)
                    LoadPressureConverter(dicParams, tableLayerParams.Keys.Count - 1);
                var cutFilmDicParams = dicParams.CopyToTemplate(cutFilmLayerTemplate);

                var cutFilmLayerParams = new Dictionary<string, LayerParamInfo>();
                foreach (var item in cutFilmDicParams)
                {
                    {
                        // Prefixing keeps cut-film keys distinct from normal-layer keys, for
                        // example Enabled becomes CutFilmParam.Enabled. ValueSetBinding and
                        // GetModifyFlags tell the cut-film dictionary apart by this prefix.
                        string strKey = "CutFilmParam." + item.Key;
                        cutFilmLayerParams.Add(strKey, item.Value);
                    }
                }

                // Normal layers are the keys below the last one. Each gets its list position as
                // Index and the matching layerNames entry as Name, so a ninth key (index 7) would
                // run past layerNames.
                for (var index = 0; index < tableLayerParams.Keys.Count - 1; index++)
                {
                    dicParams = new Dictionary<string, LayerParamInfo>();
                    var tableLayerParam = (LuaTable)tableLayerParams[index];
                    tableLayerParam.ToLayerParam(lua, dicParams);

                    if (!hasVersion)
                        LoadPressureConverter(dicParams, index);
                    dicParams.ReplaceValue("Index", index.ToString());
                    dicParams.ReplaceValue("Name", layerNames[index]);
                    listLayerParamdic.Add(dicParams.CopyToTemplate(normalLayerTemplate));
                    tableLayerParam.Dispose();
                }
                listLayerParamdic.Add(cutFilmLayerParams);
                tableCutFilmParam.Dispose();
            }
            // The null-conditional covers the branch where Params.LayerParams was absent.
            tableLayerParams?.Dispose();
        }
        ///绑定
        internal void ValueSetBinding(Dictionary<string, LayerParamInfo> layerParams)
        {
            // Binds one dictionary to the controls. Only dictionaries without
            // CutFilmParam.CutFilmType reach BindingFitParams, which reads the FPMap and FFMap
            // keys with the indexer and therefore needs them present.
            SetControlsState(layerParams);
            mainLayerGrid.SetBinding(layerParams);

            if (!layerParams.ContainsKey("CutFilmParam.CutFilmType"))
            {
                BindingFitParams(layerParams);

                technic_param_item.Header = Localizer.LS("UI.ProcessParameters", "工艺参数");
                over_arris_item.Header = Localizer.LS("UI.OverArrisParam", "过棱参数");
                three_per_param_item.Header = Localizer.LS("UI.PunchItem", "穿孔参数");
                leadLine_param_item.Header = Localizer.LS("UI.LeadLine", "引线工艺");
            }

        }
        /// <summary>
        /// 设置穿孔状态
        /// </summary>
        /// <param name="layerParams"></param>
        private void SetControlsState(Dictionary<string, LayerParamInfo> layerParams)
        {
            // Setting the row height to zero hides the focus controls without removing them from
            // the tree.
            if (this.ConfigParam.HiddenFocusControls)
            {
                this.RowFocus.Height = new GridLength(0);
            }
            if (layerParams.ContainsKey("Punch.Type"))
            {
                if (layerParams["Punch.Type"] != null)
                {
                    // Punch.Type "1", "2" and "3" switch on the matching level flag, and any other
                    // value, including "0", selects no punch. The code only sets flags to true and
                    // never clears them.
                    switch (layerParams["Punch.Type"].Value)
                    {
                        case "1":
                            ConfigParam.BindingParam.OneLevelEnable = true;
                            break;
                        case "2":
                            ConfigParam.BindingParam.TwoLevelEnable = true;
                            break;
                        case "3":
                            ConfigParam.BindingParam.ThreeLevelEnable = true;
                            break;
                        default:
                            ConfigParam.BindingParam.NoPunchEnable = true;
                            break;
                    }

                }
            }

            // CutFilmType "2" selects by group, "3" selects global, and any other value selects
            // one by one.
            if (layerParams.ContainsKey("CutFilmParam.CutFilmType"))
            {
                if (layerParams["CutFilmParam.CutFilmType"] != null)
                {
                    switch (layerParams["CutFilmParam.CutFilmType"].Value)
                    {
                        case "2":
                            rbCutFilmByGroup.IsChecked = true;
                            break;
                        case "3":
                            rbCutFilmByGlobal.IsChecked = true;
                            break;
                        default:
                            rbCutFilmOneByOne.IsChecked = true;
                            break;
                    }
                }
            }
        }

        //预加载图层类型列表
        private void LoadListLayerType()
        {
            // The colour list is given as one string split on '-', for example "Red-Green" gives
            // two entries.
            listLayerType.Colors = this.ConfigParam.Colors.Split('-');
            // The list control gets the raw Lua text, including the defaults rebuilt in
            // ParseAllLayerParams.
            listLayerType.Source = LayerParams;
        }
        //预加载复制图层列表
        private void LoadCopyLayerItem()
        {
            // A one-item layer list means there is nothing to copy from, so the combo box is
            // locked to the current layer.
            if (listLayerType.Items.Count == 1)
            {
                cboCopyLayerParam.IsEnabled = false;
                cboCopyLayerParam.SelectedIndex = listLayerType.CurLayerIndex;
            }
            else
            {
                // Skips the last dictionary, so the cut-film table is never offered. The combo
                // items are assumed to sit at the same indices as listLayerParamdic, and IsUsed
                // must parse as a Boolean.
                for (int i = 0; i < listLayerParamdic.Count - 1; i++)
                {
                    if (!Convert.ToBoolean(listLayerParamdic[i]["IsUsed"].Value))
                        (cboCopyLayerParam.Items[i] as ComboBoxItem).Visibility = Visibility.Collapsed;
                }
            }
        }
        //判断单图层还是多图层启用状态是否改变：【单图层：CutFilmEnabled 多图层：CutFilmParam.Enabled】
        private void GetModifyFlags()
        {
            // Compares the edited dictionaries against the tables that BtnOK_Click just reloaded
            // from LayerParams, and sets bit 2 when an enable-type flag differs. The comparisons
            // are plain string inequality of Value against the Lua value's ToString().
            var tableLayerParams = lua.GetTable("Params.LayerParams");
            // A SingleParams entry marks single-layer data, where only dictionary 0 is compared.
            var table = tableLayerParams["SingleParams"];
            if (table != null)
            {
                tableLayerParams = (LuaTable)table;
                // Enabled is always compared; CutFilmEnabled, Punch.PrePunchEnabled and
                // HighSpeedMicroJoinEnabled are compared only if the dictionary has them. Example:
                // Enabled was "true" and is now "false", so bit 2 is set.
                if (listLayerParamdic[0]["Enabled"].Value != tableLayerParams["Enabled"].ToString()
                    || (listLayerParamdic[0].ContainsKey("CutFilmEnabled") && listLayerParamdic[0]["CutFilmEnabled"].Value != tableLayerParams["CutFilmEnabled"].ToString())
                    || (listLayerParamdic[0].ContainsKey("Punch.PrePunchEnabled") && listLayerParamdic[0]["Punch.PrePunchEnabled"].Value != tableLayerParams["Punch.PrePunchEnabled"].ToString())
                    || (listLayerParamdic[0].ContainsKey("HighSpeedMicroJoinEnabled") && listLayerParamdic[0]["HighSpeedMicroJoinEnabled"].Value != tableLayerParams["HighSpeedMicroJoinEnabled"].ToString()))
                {
                    ModifyFlags |= 2;
                }
            }
            else
            {
                // Walks the list by position and reads the Lua table at the same integer key, so
                // list order must match the key order used in ParseAllLayerParams.
                for (var index = 0; index < listLayerParamdic.Count; index++)
                {
                    var tableLayerParam = (LuaTable)tableLayerParams[index];
                    // The last dictionary of a multi-entry list is the cut-film table: its
                    // prefixed keys are compared with the unprefixed fields Enabled, CutFilmType
                    // and Punch.PrePunchEnabled.
                    if (index == listLayerParamdic.Count - 1 && listLayerParamdic.Count != 1)
                    {
                        if (listLayerParamdic[index]["CutFilmParam.Enabled"].Value != tableLayerParam["Enabled"].ToString()
                            || listLayerParamdic[index]["CutFilmParam.CutFilmType"].Value != tableLayerParam["CutFilmType"].ToString()
                            || listLayerParamdic[index]["CutFilmParam.Punch.PrePunchEnabled"].Value != tableLayerParam["Punch.PrePunchEnabled"].ToString()
                            )
                        {
                            ModifyFlags |= 2;
                        }

                    }
                    else if (listLayerParamdic[index]["Enabled"].Value != tableLayerParam["Enabled"].ToString()
                             || (listLayerParamdic[index].ContainsKey("CutFilmEnabled") && listLayerParamdic[index]["CutFilmEnabled"].Value != tableLayerParam["CutFilmEnabled"].ToString())
                             || (listLayerParamdic[index].ContainsKey("Punch.PrePunchEnabled") && listLayerParamdic[index]["Punch.PrePunchEnabled"].Value != tableLayerParam["Punch.PrePunchEnabled"].ToString())
                             || (listLayerParamdic[index].ContainsKey("HighSpeedMicroJoinEnabled") && listLayerParamdic[index]["HighSpeedMicroJoinEnabled"].Value != tableLayerParam["HighSpeedMicroJoinEnabled"].ToString())
                       )
                        {
                        // Any one differing flag is enough; later layers can only set the same bit
                        // again.
                        ModifyFlags |= 2;
                    }
                    tableLayerParam.Dispose();
                }
            }
            tableLayerParams.Dispose();
        }
        #region Event listener

        /// <summary>
        /// 全选图层
        /// </summary>
        private void ChkAll_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking restores the per-layer hiding from LoadCopyLayerItem. Checking, or a
            // sender that is not a CheckBox, re-enables the box and shows every layer except the
            // cut-film entry.
            var chk = sender as CheckBox;
            if (chk != null && chk.IsChecked == false)
            {
                LoadCopyLayerItem();
                return;
            }
            cboCopyLayerParam.IsEnabled = true;
            for (int i = 0; i < listLayerParamdic.Count - 1; i++)
            {
                (cboCopyLayerParam.Items[i] as ComboBoxItem).Visibility = Visibility.Visible;
            }


        }
        /// <summary>
        /// 复制图层
        /// </summary>
        private void cboCopyLayerParam_Selected(object sender, RoutedEventArgs e)
        {
            // Each combo item's Tag holds the source layer index; the target is the layer
            // currently selected in the list.
            var cbo = sender as ComboBoxItem;
            var curLayerIndex = listLayerType.CurLayerIndex;
            var copyLayerIndex = System.Convert.ToInt32(cbo.Tag);
            // The old selection is saved first so a No answer can put it back.
            var origCopyLayerIndex = cboCopyLayerParam.SelectedIndex;
            if (curLayerIndex == -1)
                return;
            cboCopyLayerParam.SelectedIndex = copyLayerIndex; 
            if (curLayerIndex != copyLayerIndex)
            {
                if (CustomMessageBox.ShowYesNo(string.Format(Localizer.LS("UI.CopyLayerParams", "复制[{0}]图层参数到[{1}]图层，是否继续？"), listLayerParamdic[copyLayerIndex]["Name"].Value, listLayerParamdic[curLayerIndex]["Name"].Value), ExtendMethods.GetAppName(), Localizer.LS("Prog.Yes", "是"), Localizer.LS("Prog.No", "否"), "Question") == MessageBoxResult.Yes)
                {
                    var curName = listLayerParamdic[curLayerIndex]["Name"].Value;
                    // Overwrites the value of every key the source has on the matching entry of
                    // the target, so the target must already contain each source key. Values are
                    // copied, not the LayerParamInfo objects.
                    foreach (var item in listLayerParamdic[copyLayerIndex])
                    {
                        listLayerParamdic[curLayerIndex][item.Key].Value = item.Value.Value;
                    }
                    // Name and Index are restored after the copy so the target keeps its identity.
                    // Example: copying layer 2 into layer 0 takes layer 2's values but leaves Name
                    // as layer 0's and Index as "0".
                    listLayerParamdic[curLayerIndex]["Name"].Value = curName;
                    listLayerParamdic[curLayerIndex]["Index"].Value = curLayerIndex.ToString();
                }
                else
                {
                    cboCopyLayerParam.SelectedIndex = origCopyLayerIndex;
                }
            }


        }
        /// <summary>
        /// 选择图层
        /// </summary>
        private void ListLayerType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The bounds check ignores both a cleared selection (-1) and an index past the list.
            if (listLayerType.CurLayerIndex > -1 && listLayerType.CurLayerIndex < listLayerParamdic.Count)
                ValueSetBinding(listLayerParamdic[listLayerType.CurLayerIndex]);
        }

        /// <summary>
        /// 穿孔1层
        /// </summary>
        private void NoPunchButton_Checked(object sender, RoutedEventArgs e)
        {
            // Writes to the selected layer, so a layer must be selected when the button fires.
            listLayerParamdic[CurLayerIndex]["Punch.Type"].Value = "0";
        }
        /// <summary>
        /// 穿孔2层
        /// </summary>
        private void OneLevelButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // The button's Tag holds the Punch.Type text, so any radio button wired here can set
            // its own level.
            listLayerParamdic[CurLayerIndex]["Punch.Type"].Value = radioButton?.Tag.ToString();
        }
        /// <summary>
        /// 切膜方式
        /// </summary>
        private void CutFilmButton_Checked(object sender, RoutedEventArgs e)
        {
            // Each cut-film button's Tag holds its CutFilmType value, written to the cut-film
            // table, the last entry. A single layer has no cut-film table.
            if (listLayerParamdic[listLayerParamdic.Count - 1].TryGetValue("CutFilmParam.CutFilmType", out var cutFilmType))
                cutFilmType.Value = (sender as RadioButton)?.Tag.ToString();
        }

        #region “出激光后启用切割跟随”相关

        private void Layer_OutsideCutFollow_Click(object sender, RoutedEventArgs e)
        {
            // Unchecking needs no validation; only turning the option on is checked.
            var chk = sender as CheckBox;
            if (chk?.IsChecked == false)
                return;
            // Following outside the part needs a positive outside-follow height; if none is set
            // the box is unchecked again after the message.
            if (ConfigParam.OutsideCutHeight <= 0)
            {
                CustomMessageBox.ShowOK(Localizer.LS("Lua.SetOutsideHeightFirst", "请先设定板外跟随高度！"), ExtendMethods.GetAppName(), Localizer.LS("UI.Confirm", "确定"), "Error");
                if (chk != null) chk.IsChecked = false;
                return;
            }
            // Outside-cut follow and fixed-height cutting are kept mutually exclusive.
            Layer_FixedHeightCut.IsChecked = false;
        }

        #endregion

        #region OK事件响应
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Re-running the original text resets the Lua globals, so GetModifyFlags compares
            // against the parameters as they were passed in.
            lua.DoString(LayerParams, "chunk");
            // The result is serialized before the flags are computed; GetModifyFlags reads but
            // does not change the dictionaries.
            OutLayerParams = listLayerParamdic.ToLuaTableString();
            GetModifyFlags();
            // Bit 1 is set on every OK, alongside bit 2 when a flag changed, so an OK with a
            // changed flag gives 3.
            ModifyFlags |= 1;

            // Subscribers run after OutLayerParams and ModifyFlags are set, so they can read both.
            if (OnOk != null)
                OnOk(sender, e);
        }
        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //initialize
            LoadListLayerType();
            // Must follow LoadListLayerType, because it decides its mode from the list control's
            // item count.
            LoadCopyLayerItem();

            ValueSetBinding(listLayerParamdic[listLayerType.CurLayerIndex]);

            // Binds the last dictionary as well, which sets the cut-film controls in multi-layer
            // mode; in single-layer mode this binds the same dictionary a second time.
            ValueSetBinding(listLayerParamdic[listLayerParamdic.Count - 1]);
            // The same mode and action check blocks ModifyHighTechnicRemarks, and here it drops
            // the remark text's style.
            if (this.ConfigParam.TechnicLibraryMode == 1)
            {
                if (this.ConfigParam.StartAction == 1 || this.ConfigParam.StartAction == 2)
                    TBLayerTechnicRemarkHigh.Style = null;
            }

            this.DataContext = this.ConfigParam.BindingParam;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The interpreter is closed here, so the Lua steps in BtnOK_Click depend on OK being
            // pressed before the control unloads.
            lua.Close();
        }

        /// <summary>
        /// Rebuilds both curve objects from the stored point strings and smoothing types. A
        /// SmoothType that Enum.TryParse cannot read leaves the default FitMethod value.
        /// </summary>
        private void BindingFitParams(Dictionary<string, LayerParamInfo> layerParams)
        {
            var fpinfo = layerParams["FPMap.FP_Str"];
            var ffinfo = layerParams["FFMap.FF_Str"];
            FitMethod fpFitMethod;
            Enum.TryParse(layerParams["FPMap.SmoothType"].Value, out fpFitMethod);

            FitMethod ffFitMethod;
            Enum.TryParse(layerParams["FFMap.SmoothType"].Value, out ffFitMethod);
            FpSampleData = new SampleData(fpinfo.Value, fpFitMethod);
            FfSampleData = new SampleData(ffinfo.Value, ffFitMethod);


            // FpSampleData and FfSampleData raise no change notification, so a new binding is
            // created on each call to make the previews read the new objects.
            var bindingFpCurve = new System.Windows.Data.Binding
            {
                Path = new PropertyPath("FpSampleData"),
                Mode = System.Windows.Data.BindingMode.TwoWay,
                Source = this
            };
            FitCurveFpPreview.SetBinding(FitCurveCtrl.SampleDataProperty, bindingFpCurve);

            var bindingFfCurve = new System.Windows.Data.Binding
            {
                Path = new PropertyPath("FfSampleData"),
                Mode = System.Windows.Data.BindingMode.TwoWay,
                Source = this
            };
            FitCurveFfPreview.SetBinding(FitCurveCtrl.SampleDataProperty, bindingFfCurve);
        }

        public SampleData FpSampleData { get; set; }
        public SampleData FfSampleData { get; set; }

        private void FpEdit_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog gets the same SampleData objects the previews show, so edits are visible
            // in both while it is open.
            var fpMappingDialog = new FpMappingDialog(FpSampleData, FfSampleData);
            fpMappingDialog.Owner = Window.GetWindow(this);
            // Registering the preview repaint handlers lets the previews redraw as the dialog
            // edits points.
            RegisterEvents(fpMappingDialog);
            fpMappingDialog.ShowDialog();
            // On OK the edited points and fit methods are written back as Lua text and integer
            // text ("D" format) to the current layer.
            if (fpMappingDialog.DialogResult == true)
            {
                listLayerParamdic[CurLayerIndex]["FPMap.FP_Str"].Value =
                    FpSampleData.PointList.ToList().ToLuaString();
                listLayerParamdic[CurLayerIndex]["FPMap.SmoothType"].Value = ((int)FpSampleData.FitMethod).ToString("D");
                listLayerParamdic[CurLayerIndex]["FFMap.FF_Str"].Value =
                    FfSampleData.PointList.ToList().ToLuaString();
                listLayerParamdic[CurLayerIndex]["FFMap.SmoothType"].Value = ((int)FfSampleData.FitMethod).ToString("D");
            }
            else
            {
                // On cancel the curves are rebuilt from the stored strings, discarding changes the
                // dialog made to the shared objects.
                BindingFitParams(listLayerParamdic[CurLayerIndex]);
            }

            // Unsubscribes once the dialog has closed, so the previews stop listening to that
            // dialog's objects.
            UnRegisterEvents(fpMappingDialog);
        }

        /// <summary>
        /// Removes exactly the six subscriptions that RegisterEvents adds; the two methods must be
        /// changed together.
        /// </summary>
        private void UnRegisterEvents(FpMappingDialog fpMappingDialog)
        {
            fpMappingDialog.fitGridFp.RepaintCurveHandler -= FitCurveFpPreview.StrikeRender;
            fpMappingDialog.FpOperator.RepaintCurveHandler -= FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.RepaintCurveHandler -= FitCurveFfPreview.StrikeRender;
            fpMappingDialog.FfOperator.RepaintCurveHandler -= FitCurveFfPreview.StrikeRender;
            fpMappingDialog.fitGridFp.SampleData.RepaintCurveHandler -= FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.SampleData.RepaintCurveHandler -= FitCurveFfPreview.StrikeRender;
        }

        private void RegisterEvents(FpMappingDialog fpMappingDialog)
        {
            fpMappingDialog.fitGridFp.SampleData.RepaintCurveHandler += FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.SampleData.RepaintCurveHandler += FitCurveFfPreview.StrikeRender;

            fpMappingDialog.fitGridFp.RepaintCurveHandler += FitCurveFpPreview.StrikeRender;
            fpMappingDialog.FpOperator.RepaintCurveHandler += FitCurveFpPreview.StrikeRender;
            fpMappingDialog.fitGridFf.RepaintCurveHandler += FitCurveFfPreview.StrikeRender;
            fpMappingDialog.FfOperator.RepaintCurveHandler += FitCurveFfPreview.StrikeRender;
        }

        private void BtnExport_OnClick(object sender, RoutedEventArgs e)
        {
            // Exports the whole layer list, not only the current layer.
            SaveTechnicDialogHigh saveTechnicDialogHigh = new SaveTechnicDialogHigh(listLayerParamdic) { Title = Localizer.LS("UI.TechnicInfo", "工艺信息"), Owner = Window.GetWindow(this), IsModifiedRemark = false, TechnicInfoPage = { TriggerAction = 3 } };
            saveTechnicDialogHigh.ShowDialog();
        }

        private void BtnImport_OnClick(object sender, RoutedEventArgs e)
        {
            // The import dialog receives this control, so it can act on its parameters directly.
            SelectTechnicHigh selectTechnicHigh = new SelectTechnicHigh(this) { Owner = Window.GetWindow(this), Title = Localizer.LS("UI.ImportTechnic", "导入工艺"), TechnicLibraryPage = { StartFromTechnicLibrary = false, StartWindow = Window.GetWindow(this) } };
            selectTechnicHigh.ShowDialog();
        }

        private void BtnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Loads a single technic into the current layer and keeps the returned path in that
            // layer's slot, so a later save writes back to the same file.
            string path = new OpenSingleTechnic(listLayerParamdic[CurLayerIndex], this) { TechnicRemarks = GetTechnicRemarks(listLayerParamdic[CurLayerIndex]) }.LoadTechniImport();
            layerPaths[CurLayerIndex] = path;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // A layer that was opened from a file is written straight back to that file; otherwise
            // the save dialog asks for remarks. The layer must have a Remark key.
            if (!string.IsNullOrEmpty(layerPaths[CurLayerIndex]))
            {
                var layerParams = listLayerParamdic[CurLayerIndex];
                var innerLayerParam = layerParams.ToSingleLayerParams(GetTechnicRemarks(layerParams), layerParams["Remark"].Value).ToLuaTableString();
                var sb = new StringBuilder();
                // Writes the text LayerParams = {, a newline and tab, the serialized layer, a
                // newline and }.
                sb.AppendFormat("LayerParams = {0}\r\n\t{1}\r\n{2}", "{", innerLayerParam, "}");
                // append = false replaces the file's contents.
                using (StreamWriter sw = new StreamWriter(layerPaths[CurLayerIndex], false, Encoding.Default))
                {
                    sw.Write(sb.ToString());
                }
            }
            else
            {
                SaveSingleTechnicDialog saveSingleTechnicDialog = new SaveSingleTechnicDialog(listLayerParamdic[CurLayerIndex], this, true) { Title = Localizer.LS("UI.SetTechnicRemark", "设置工艺备注"), Owner = Window.GetWindow(this), TechnicRemarks = GetTechnicRemarks(listLayerParamdic[CurLayerIndex]) };
                saveSingleTechnicDialog.ShowDialog();
            }
        }

        private void ModifyTechnicRemarks(object sender, MouseButtonEventArgs e)
        {
            // Hides the file-name part of the dialog, so only the remarks of the current layer are
            // edited.
            SaveTechnicDialog saveTechnicDialog = new SaveTechnicDialog(listLayerParamdic[CurLayerIndex], this, true) { Title = Localizer.LS("UI.SetTechnicRemark", "设置工艺备注"), Owner = Window.GetWindow(this), SaveTechnic = { GridFileNameVisible = false, TechnicRemarks = GetTechnicRemarks(listLayerParamdic[CurLayerIndex]) } };
            saveTechnicDialog.ShowDialog();
        }

        /// <summary>
        /// Joins the remark fields with ':' and drops the final colon. Missing keys and null
        /// entries give empty text, so Material "Steel" with every other field absent gives "Steel"
        /// followed by seven colons.
        /// </summary>
        private string GetTechnicRemarks(Dictionary<string, LayerParamInfo> layerParams)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var field in remarkFields)
            {
                var v = layerParams.ContainsKey(field) ? layerParams[field]?.Value : string.Empty;
                sb.Append(string.Format("{0}:", v));
            }
            sb.Remove(sb.Length - 1, 1);
            return sb.ToString();
        }

        private void ModifyHighTechnicRemarks(object sender, MouseButtonEventArgs e)
        {
            // Mirrors the check in UserControl_Loaded: in library mode 1 with start action 1 or 2,
            // the remark cannot be edited here.
            if (this.ConfigParam.TechnicLibraryMode == 1)
            {
                if (this.ConfigParam.StartAction == 1 || this.ConfigParam.StartAction == 2)
                    return;
            }
            // Edits the remark of the last dictionary, which is the cut-film table in multi-layer
            // mode.
            SaveTechnicDialogHigh saveTechnicDialog = new SaveTechnicDialogHigh(listLayerParamdic[listLayerParamdic.Count - 1]) { Title = Localizer.LS("UI.SetTechnicRemark", "设置工艺备注"), IsModifiedRemark = true, Owner = Window.GetWindow(this) };
            saveTechnicDialog.ShowDialog();
        }

        private void ModifyNodeTechnicRemarks(object sender, MouseButtonEventArgs e)
        {
            // Same dialog and inputs as the fallback path in BtnSave_Click, applied to the current
            // layer.
            SaveSingleTechnicDialog saveTechnicDialog = new SaveSingleTechnicDialog(listLayerParamdic[CurLayerIndex], this, true) { Title = Localizer.LS("UI.SetTechnicRemark", "设置工艺备注"), Owner = Window.GetWindow(this), TechnicRemarks = GetTechnicRemarks(listLayerParamdic[CurLayerIndex]) };
            saveTechnicDialog.ShowDialog();

        }
        #endregion
        #endregion

        /// <summary>
        /// Raised only from BtnOK_Click, after OutLayerParams and ModifyFlags are set.
        /// </summary>
        public event EventHandler<EventArgs> OnOk;

    }

}
