/*
 * Converts layer parameters between Lua tables and flat dictionaries keyed by a path such as
 * TechnicRemarks.Material, and binds those dictionaries to WPF controls. ToLayerParam flattens a
 * Lua table into LayerParamInfo entries. ToLuaTableString builds nested Lua table text back from
 * them, using a scratch Lua state and ToLuaString. CreateNewDefaultLayerParamTable appends
 * per-layer dictionaries and then one global dictionary whose keys carry a CutFilmParam. prefix.
 * The list form of ToLuaTableString treats the last entry as that global set and strips the prefix
 * again. SetBinding walks a panel tree and binds each control whose Uid matches a key.
 */
namespace LayerParam
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Runtime.Serialization;
    using System.Windows;
    using NLua;

    using Bravevia.Laser.CommonControls;
    using LaserControls;
    using System.Windows.Data;
    using System.Windows.Controls;

    /// <summary>
    /// 扩展方法
    /// </summary>
    public static class ExtendMethods
    {
        #region 内部方法

        #region Dictionary转lua table串

        /// <summary>
        /// Ts the lua table string.
        /// </summary>
        /// <param name="singleLayerParams">The single layer parameters.</param>
        /// <returns></returns>
        public static string ToLuaTableString(this Dictionary<string, LayerParamInfo> singleLayerParams)
        {
            // Serializes one layer's parameters as Lua table text. Each parameter is assigned at
            // its Path under GP[0] in a scratch Lua state, and GP[0] is then written back out with
            // ToLuaString, so the result nests by path. A null value becomes a long string holding
            // one space. Text that parses as a Lua number (no group separators) or boolean is
            // written bare in lower case, so "True" becomes true. Anything else becomes a long string.
            StringBuilder createTmpTable = new StringBuilder();
            // The scratch state exists only to assemble the nested table.
            using (Lua lua = new Lua())
            {
                lua.State.Encoding = System.Text.Encoding.UTF8;
                // GP and GP[0] must exist before any path is created beneath them.
                lua.DoString("if GP == nil then GP = {} end", "chunk");            //用这段是为了判断该lua table是否已经存在，不存在则需要新建
                lua.DoString("if GP[0] == nil then GP[0] = {} end", "chunk");

                foreach (var singleParam in singleLayerParams)
                {
                    // Creates each table on the path except the last segment, so the later
                    // assignment does not index a nil value.
                    CreateEmptyTable(lua, singleParam.Value.Path);              //创建空参数层次
                    double number = 0;
                    bool isBool = false;
                    string value = string.Empty;
                    if(singleParam.Value.Value == null)
                    {
                        value = "[[ ]]";
                    }
                    else if (double.TryParse(singleParam.Value.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number) || bool.TryParse(singleParam.Value.Value, out isBool))
                    {
                        value = singleParam.Value.Value.ToLower();
                    }
                    else
                    {
                        value = ToLuaLongString(singleParam.Value.Value);
                    }
                    // Example: Path "TechnicRemarks.Material" with value "Steel" adds the line
                    // GP[0].TechnicRemarks.Material=[[Steel]], and value "1.5" adds
                    // GP[0].TechnicRemarks.Material=1.5.
                    createTmpTable.Append(string.Format("GP[0].{0}={1}", singleParam.Value.Path, value) + "\r\n");
                }
                
                //生成了当前图层的LuaTable
                lua.DoString(createTmpTable.ToString(), "chunk");
                var singleLayerTable = (LuaTable)lua.GetTable("GP")[0];
                
                //生成Dictionary<string, LayerParamInfo>的字符串表达式
                StringBuilder resultString = new StringBuilder();
                // Depth 1 indents the opening brace by one tab. The text ends with "}," so it can
                // follow "[i]=" inside an enclosing table.
                singleLayerTable.ToLuaString(lua, resultString, 1);

                // The table reference is released before the state that owns it.
                singleLayerTable.Dispose();
                lua.Dispose();
                return resultString.ToString();
            }
        }

        /// <summary>
        /// Ts the lua table string.
        /// </summary>
        /// <param name="allLayerParams">All layer parameters.</param>
        /// <returns></returns>
        public static string ToLuaTableString(this List<Dictionary<string, LayerParamInfo>> allLayerParams)
        {
            StringBuilder resultString = new StringBuilder();

            // Index i of the list becomes key [i] in the output. The last position is taken to be
            // the global parameters.
            for (int i = 0; i < allLayerParams.Count; i++)
            {
                string singleLayerString = string.Empty;
                if (i == allLayerParams.Count - 1)                                   //如果是最后一个，那么代表的是全局参数
                {
                    Dictionary<string, LayerParamInfo> dic = new Dictionary<string, LayerParamInfo>();
                    foreach (var item in allLayerParams[i])
                    {
                        // Removes the CutFilmParam. prefix that CreateNewDefaultLayerParamTable
                        // adds. Path is changed on the same LayerParamInfo object the input list
                        // holds, so the caller's entries lose the prefix too.
                        var key = item.Key.Replace("CutFilmParam.", "");
                        item.Value.Path = item.Value.Path.Replace("CutFilmParam.", "");
                        // Throws if two keys become equal once the prefix is removed.
                        dic.Add(key, item.Value);
                    }
                    singleLayerString = dic.ToLuaTableString();
                }
                else
                {
                    singleLayerString = allLayerParams[i].ToLuaTableString();
                }
                // Each entry looks like "\r\n\t[0]=" followed by the table text and then "--". In
                // Lua, "--" starts a comment to the end of the line, so the entries can sit inside
                // an outer table constructor.
                resultString.Append(string.Format("\r\n\t[{0}]={1}", i, singleLayerString));
                resultString.Append("--");
                resultString.Append("\r\n");
            }

            return resultString.ToString();
        }

        /// <summary>
        /// 将LuaTable转换为字符串格式
        /// </summary>
        /// <param name="luaTable">The lua table.</param>
        /// <param name="lua">Lua虚拟机本身</param>
        /// <param name="luaString">StringBuilder</param>
        /// <param name="deep">luaTable中还包含luaTable时的深度</param>
        public static void ToLuaString(this LuaTable luaTable, Lua lua, StringBuilder luaString, int deep = 1)
        {
            // One tab per depth level; entries get one more tab than their braces.
            StringBuilder blankString = new StringBuilder(); //空格
            for (int i = 0; i < deep; i++)
            {
                blankString.Append("\t");
            }
            luaString.AppendFormat("\r\n{0}{1}", blankString, "{");
            // Entries are written in the order GetTableDict returns them.
            foreach (var item in lua.GetTableDict(luaTable))
            {
                int intKey = -1;
                // Keys that parse as integers are written as [n]=, because a Lua name can't start
                // with a digit.
                string key = int.TryParse(item.Key.ToString(), out intKey) ? "[" + item.Key.ToString() + "]" : item.Key.ToString();
                // Exact type match: nested tables are written as key= followed by a recursive call
                // one level deeper. Example at depth 1: {a=1,b={c="x"}} becomes lines "\t{",
                // "\t\ta=1,", "\t\tb=", "\t\t{", "\t\t\tc=[[x]],", "\t\t},", "\t},".
                if (item.Value.GetType() == typeof(LuaTable))
                {
                    luaString.Append(string.Format("\r\n\t{0}{1}=", blankString, key));
                    (item.Value as LuaTable).ToLuaString(lua, luaString, deep + 1);
                }
                else
                {
                    double number = 0;
                    bool isBool = false;
                    // Same rule as ToLuaTableString: invariant numbers and booleans are written
                    // bare in lower case, and anything else is written as a long string.
                    luaString.Append(double.TryParse(item.Value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number) || bool.TryParse(item.Value.ToString(), out isBool) ? string.Format("\r\n\t{0}{1}={2},", blankString, key, item.Value.ToString().ToLower())
                         : string.Format("\r\n\t{0}{1}={2},", blankString, key, ToLuaLongString(item.Value.ToString())));
                }
            }
            // Every table, the outermost included, closes with "},".
            luaString.AppendFormat("\r\n{0}{1},", blankString, "}");
        }

        /// <summary>
        /// 将文本包装为lua长字符串，括号层级保证文本内容不会提前结束该字符串
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns></returns>
        private static string ToLuaLongString(string text)
        {
            // Adds "=" signs until the closing bracket "]" + level + "]" no longer occurs in the
            // text. The "]" appended to the text catches a text ending in "]" that would join the
            // closing bracket. Example: "a]]b" gets level "=" and becomes [=[a]]b]=]; "x]" becomes
            // [=[x]]=].
            string level = string.Empty;
            while ((text + "]").Contains("]" + level + "]"))
            {
                level += "=";
            }
            return "[" + level + "[" + text + "]" + level + "]";
        }
        /// <summary>
        /// Creates the empty table.
        /// </summary>
        /// <param name="lua">The lua table.</param>
        /// <param name="path">The path.</param>
        private static void CreateEmptyTable(Lua lua, string path)
        {
            // Example: "a[1].b" splits into a, 1, b after the blank pieces left by adjacent
            // separators are removed.
            List<string> pathList = path.Split('[', ']', '.').ToList();
            pathList.RemoveAll(string.IsNullOrWhiteSpace);
            // Paths are created under GP[0], the table that ToLuaTableString fills.
            CreateEmptyTableInner(lua, "GP[0]", pathList);
        }
        /// <summary>
        /// Creates the empty table inner.
        /// </summary>
        /// <param name="lua">The lua.</param>
        /// <param name="prefix">The prefix.</param>
        /// <param name="stepPathList">The step path list.</param>
        private static void CreateEmptyTableInner(Lua lua, string prefix, List<string> stepPathList)
        {
            // The last segment names the value itself, which the caller assigns, so no table is
            // made for it.
            if (stepPathList.Count == 1)                    //到终点了，即不用创建table
            {
                return;
            }
            double number = 0;
            // A numeric segment is indexed with brackets, because GP[0].1 is not valid Lua.
            // Example: a, 1, b creates GP[0].a and then GP[0].a[1].
            if (double.TryParse(stepPathList[0], out number))           //如果是数字，就使用 [1]这种方式
            {
                lua.DoString(string.Format("if {0}[{1}] == nil then {0}[{1}] = {2} end", prefix, stepPathList[0], "{}"), "chunk");
                prefix = string.Format("{0}[{1}]", prefix, stepPathList[0]);

            }
            else
            {
                lua.DoString(string.Format("if {0}.{1} == nil then {0}.{1} = {2} end", prefix, stepPathList[0], "{}"), "chunk");
                prefix = string.Format("{0}.{1}", prefix, stepPathList[0]);
            }
            // The list is consumed one segment at a time; the prefix grows to the table just
            // created.
            stepPathList.RemoveAt(0);
            CreateEmptyTableInner(lua, prefix, stepPathList);
        }
        #endregion

        #region Dictionary转dictionary
        /// <summary>
        /// To the template.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        public static Dictionary<string, LayerParamInfo> CopyToTemplate(this Dictionary<string, LayerParamInfo> source, Dictionary<string, LayerParamInfo> template)
        {
            // The result starts as a copy of the template, so the template itself is not changed.
            Dictionary<string, LayerParamInfo> result = template.DeepCopy();
            foreach (var item in source)
            {
                // Only keys in the template are taken from source; extra source keys are dropped.
                // The source's LayerParamInfo objects are stored as they are, not copied. Example:
                // template {A,B}, source {B,C} gives the template's A and the source's B.
                if (result.ContainsKey(item.Key))
                {
                    result[item.Key] = item.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// Deeps the copy.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        public static Dictionary<string, LayerParamInfo> DeepCopy(this Dictionary<string, LayerParamInfo> source)
        {
            // Create a memory stream.
            Dictionary<string, LayerParamInfo> result;
            // Round-trips through DataContractSerializer, so the result holds new LayerParamInfo
            // objects and editing them leaves the source untouched.
            using (MemoryStream stream = new MemoryStream())
            {
                // Create a serializer object to perform the serialization.
                DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, LayerParamInfo>));
                // Use the serializer object to serialize the data objects into the memory stream.
                serializer.WriteObject(stream, source);

                // Reset the position of the stream so we can read it.
                stream.Seek(0, SeekOrigin.Begin);

                // Use the serializer object to deserialize the data stored in the memory stream.
                result = serializer.ReadObject(stream) as Dictionary<string, LayerParamInfo>;
                stream.Close();
            }
            return result;
        }


        /// <summary>
        /// Replaces the value.
        /// </summary>
        /// <param name="dic">The dic.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public static void ReplaceValue(this Dictionary<string, LayerParamInfo> dic, string key, string value)
        {
            // Both branches store a new LayerParamInfo. Any binding or reference to the old entry
            // keeps the old object and does not see the new value.
            if (dic.ContainsKey(key))
            {
                dic[key] = new LayerParamInfo(key, value);
            }
            else
            {
                dic.Add(key, new LayerParamInfo(key, value));
            }
        }
        #endregion

        /// <summary>
        /// 调用递归方法
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="lua">虚拟机lua本身，用于获取table中的具体值</param>
        /// <param name="dicParams">The dic parameters.</param>
        /// <param name="path">The path.</param>
        public static void ToLayerParam(this LuaTable table, Lua lua, Dictionary<string, LayerParamInfo> dicParams, string path = "")
        {
            // Flattens the table recursively. Each leaf becomes one entry keyed by its full path.
            // Example: {TechnicRemarks={Material="x"}, Speed=10} gives keys
            // "TechnicRemarks.Material" and "Speed".
            foreach (var item in lua.GetTableDict(table))
            {
                var luaTable = item.Value as LuaTable;
                if (luaTable != null)
                {
                    string key = string.Empty;
                    if (path != "")
                    {
                        int result = -1;
                        // Integer keys use brackets and others use a dot. At the root, an integer
                        // key gives a path such as "[2]" with no prefix.
                        if (int.TryParse(item.Key.ToString(), out result))
                        {
                            key = path + "[" + item.Key.ToString() + "]";
                        }
                        else
                        {
                            key = path + "." + item.Key.ToString();
                        }
                    }
                    else
                    {
                        int result = -1;
                        if (int.TryParse(item.Key.ToString(), out result))
                        {
                            key = "[" + item.Key.ToString() + "]";
                        }
                        else
                        {
                            key = item.Key.ToString();
                        }
                    }
                    luaTable.ToLayerParam(lua, dicParams, key);
                    // Nested table references are released once their entries have been read.
                    luaTable.Dispose();
                }
                else
                {
                    LayerParamInfo param = new LayerParamInfo();
                    int result = -1;
                    // A leaf with an integer key is written as path[n], even at the root, where
                    // the path becomes "[n]".
                    if (int.TryParse(item.Key.ToString(), out result))
                    {
                        param.Path = path + "[" + item.Key.ToString() + "]";
                    }
                    else
                    {
                        if (path != "")
                        {
                            param.Path = path + "." + item.Key.ToString();
                        }
                        else
                        {
                            param.Path = item.Key.ToString();
                        }
                    }
                    param.Value = item.Value.ToString();
                    // Add throws if two leaves produce the same path, or if the dictionary already
                    // holds that path.
                    dicParams.Add(param.Path, param);
                }
            }
        }

        /// <summary>
        /// 将里面的技术备注解析出来
        /// </summary>
        /// <param name="layerParams">The layer parameters.</param>
        /// <param name="technicRemarks">The technic remarks.</param>
        /// <param name="remark">The remark.</param>
        /// <returns></returns>
        public static Dictionary<string, LayerParamInfo> ToSingleLayerParams(this Dictionary<string, LayerParamInfo> layerParams, string technicRemarks, string remark)
        {
            // The remark is a colon-separated record: 0 Material, 1 Jet, 2 JetSize, 3 LaserPower,
            // 4 Gas, 5 MaterialThickness, 6 CutType, 7 UserDefine. Fields after the eighth are
            // ignored.
            var values = technicRemarks.Split(':');
            if (values.Length < 8)
            {
                // Fewer than eight fields yields null, not a dictionary.
                return null;
            }
            // Works on a deep copy, so the input layer parameters are not changed.
            var singleLayerParams = layerParams.DeepCopy();
            singleLayerParams.ReplaceValue("Remark", remark);
            singleLayerParams.ReplaceValue("TechnicRemarks.Material", values[0]);
            singleLayerParams.ReplaceValue("TechnicRemarks.Jet", values[1]);
            double jetSize = 0;
            // JetSize and MaterialThickness are converted with UnitService to mm only when they
            // parse as numbers. Otherwise the copied values stay.
            if (double.TryParse(values[2], out jetSize))
            {
                singleLayerParams.ReplaceValue("TechnicRemarks.JetSize", UnitService.MetricFromSLU(jetSize, "mm").ToString());
            }
            double thickness = 0;
            if (double.TryParse(values[5], out thickness))
            {
                singleLayerParams.ReplaceValue("TechnicRemarks.MaterialThickness", UnitService.MetricFromSLU(thickness, "mm").ToString());
            }
            singleLayerParams.ReplaceValue("TechnicRemarks.LaserPower", values[3]);
            singleLayerParams.ReplaceValue("TechnicRemarks.Gas", values[4]);
            singleLayerParams.ReplaceValue("TechnicRemarks.CutType", values[6]);
            singleLayerParams.ReplaceValue("TechnicRemarks.UserDefine", values[7]);
            return singleLayerParams;
        }



        /// <summary>
        /// 获取窗口的拥有者
        /// </summary>
        /// <param name="window">The window.</param>
        /// <returns></returns>
        public static Window GetOwnerWindow(this Window window)
        {
            bool isFound = false;
            var windows = System.Windows.Application.Current.Windows;
            foreach (Window item in windows)
            {

                // IsThreadModal is read on the given window's dispatcher thread. The result does
                // not depend on item, so when that thread is modal the first window in the
                // collection is returned.
                window.Dispatcher.Invoke(new Func<bool>(() =>
                {
                    return isFound = System.Windows.Interop.ComponentDispatcher.IsThreadModal;
                }));
                if (isFound == true)
                {
                    return item;
                }
            }
            // Reached when no window is found this way or the collection is empty.
            return System.Windows.Application.Current.MainWindow;
        }

        /// <summary>
        /// 创建一套新的默认参数
        /// </summary>
        /// <param name="lua">The lua.</param>
        /// <param name="listLayerParamdic">The list layer dic.</param>
        /// <param name="LayerParamIniFilePath">The layer param ini file path.</param>
        /// <param name="layerNames">The layer names.</param>
        /// <param name="layerCount">The layer count.</param>
        public static void CreateNewDefaultLayerParamTable(this Lua lua, List<Dictionary<string, LayerParamInfo>> listLayerParamdic, string LayerParamIniFilePath, string[] layerNames, int layerCount)
        {
            Dictionary<string, LayerParamInfo> dic = new Dictionary<string, LayerParamInfo>();
            // A missing file throws before any Lua runs.
            if (!File.Exists(LayerParamIniFilePath))
            {
                throw new FileNotFoundException("LayerParamIniFilePath does not exists.");
            }
            // Backslashes become forward slashes so they are not read as escapes inside the Lua
            // string literal.
            string doString = string.Format("ret=dofile(\"{0}\")", LayerParamIniFilePath.Replace('\\', '/'));
            lua.DoString(doString, "chunk");
            var singleLayerLuaTable = lua.GetTable("ret.OneLayerParam");
            var globalLayerLuaTable = lua.GetTable("ret.GlobalParam");
            // Adds layerCount-1 per-layer dictionaries, each freshly flattened from OneLayerParam.
            // layerNames needs at least that many entries. Example: layerCount 7 gives layers with
            // Index 0 to 5.
            for (int i = 0; i < layerCount - 1; i++)
            {
                dic = new Dictionary<string, LayerParamInfo>();
                singleLayerLuaTable.ToLayerParam(lua, dic, "");
                dic.ReplaceValue("Index", i.ToString());
                dic.ReplaceValue("Name", layerNames[i]);
                dic.ReplaceValue("IsUsed", "true");
                // Entries are appended, so anything already in the list stays in front of them.
                listLayerParamdic.Add(dic);
            }

            //全局参数
            dic = new Dictionary<string, LayerParamInfo>();
            globalLayerLuaTable.ToLayerParam(lua, dic, "");
            // The global set gets Index layerCount, which is 7 in the example above, while it sits
            // at list position layerCount-1.
            dic.ReplaceValue("Index", layerCount.ToString());
            Dictionary<string, LayerParamInfo> tmpDic = new Dictionary<string, LayerParamInfo>();
            foreach (var item in dic)
            {
                // Only keys get the CutFilmParam. prefix; paths keep their flattened form. The
                // list form of ToLuaTableString strips the prefix when writing.
                var key = "CutFilmParam." + item.Key;
                tmpDic.Add(key, item.Value);
            }
            listLayerParamdic.Add(tmpDic);
        }

        /// <summary>
        /// 获取AppName
        /// </summary>
        public static string GetAppName()
        {
            // Process name of the running program, without the file extension.
            return System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }


        #region Binding 
        /// <summary>
        /// 将Dictionary中的数据和界面新绑定
        /// </summary>
        /// <param name="panel"></param>
        /// <param name="layerParams"></param>
        public static void SetBinding(this Panel panel, Dictionary<string, LayerParamInfo> layerParams)
        {
            if (panel == null)
            {
                return;
            }
            // Each child whose Uid is a key is bound by the first type that matches, in this
            // order: MultiUnitTextBox, LaserUnitTextBox, TextBox, CheckBox, LaserComboBox,
            // TextBlock. A keyed child of any other type is left unbound.
            foreach (var item in panel.Children)
            {
                var obj = item as UIElement;
                if (layerParams.ContainsKey(obj.Uid))
                {
                    var mulTxtBox = obj as MultiUnitTextBox;
                    if (mulTxtBox != null)
                    {
                        Binding bind = new Binding("Value")
                        {
                            Source = layerParams[mulTxtBox.Uid],
                            Mode = BindingMode.TwoWay
                        };
                        // Binds to the Value of the entry object itself. Replacing the entry in
                        // the dictionary later, as ReplaceValue does, detaches this binding.
                        mulTxtBox.SetBinding(MultiUnitTextBox.SourceProperty, bind);
                    }
                    else
                    {
                        var laserTxtBox = obj as LaserUnitTextBox;
                        if (laserTxtBox != null)
                        {
                            Binding bind = new Binding("Value")
                            {
                                Source = layerParams[laserTxtBox.Uid],
                                Mode = BindingMode.TwoWay
                            };
                            laserTxtBox.SetBinding(LaserUnitTextBox.SourceProperty, bind);
                        }
                        else
                        {
                            var txtBox = obj as TextBox;
                            if (txtBox != null)
                            {
                                Binding bind = new Binding("Value")
                                {
                                    Source = layerParams[txtBox.Uid],
                                    Mode = BindingMode.TwoWay
                                };
                                txtBox.SetBinding(TextBox.TextProperty, bind);
                            }
                            else
                            {
                                var checkBox = obj as CheckBox;
                                if (checkBox != null)
                                {
                                    // No Mode is set on the check box bindings, so IsChecked's
                                    // default binding mode applies.
                                    Binding bind;
                                    // Only the check box with Uid "Enabled" goes through
                                    // NegateConverter.
                                    if (checkBox.Uid == "Enabled")
                                    {
                                        NegateConverter boolConvert = new NegateConverter();
                                        bind = new Binding("Value")
                                        {
                                            Source = layerParams[checkBox.Uid],
                                            Converter = boolConvert
                                        };
                                    }
                                    else
                                    {
                                        bind = new Binding("Value")
                                        {
                                            Source = layerParams[checkBox.Uid],
                                        };
                                    }
                                    checkBox.SetBinding(CheckBox.IsCheckedProperty, bind);
                                }
                                else
                                {
                                    var cbx = obj as LaserComboBox;
                                    if (cbx != null)                                 //集成工艺数据库的Cbx
                                    {
                                        Binding bind;
                                        // Only "WorkCoorType" binds by Text; every other combo box
                                        // binds SelectedIndex through GasIndexConverter.
                                        if (cbx.Uid == "WorkCoorType")
                                        {
                                            bind = new Binding("Value")
                                            {
                                                Source = layerParams[cbx.Uid],
                                            };
                                            cbx.SetBinding(LaserComboBox.TextProperty, bind);
                                        }
                                        else
                                        {
                                            GasIndexConverter intConvert = new GasIndexConverter();
                                            bind = new Binding("Value")
                                            {
                                                Source = layerParams[cbx.Uid],
                                                Converter = intConvert,
                                            };
                                            cbx.SetBinding(LaserComboBox.SelectedIndexProperty, bind);
                                            // SelectedIndex is also set directly from the
                                            // converted value.
                                            cbx.SelectedIndex = Convert.ToInt32(intConvert.Convert(layerParams[cbx.Uid].Value, null, null, null));
                                        }
                                    }
                                    else
                                    {
                                        TextBlock tBlock = obj as TextBlock;
                                        if (tBlock != null)
                                        {
                                            if (tBlock.Name == "TBLayerTechnicRemark" || tBlock.Name == "TBLayerTechnicRemarkHigh")
                                            {
                                                // An empty or blank remark is replaced in the
                                                // dictionary itself by the localized "not filled"
                                                // text, so the data changes and not only the
                                                // display.
                                                if (string.IsNullOrEmpty(layerParams[tBlock.Uid].Value.Trim()))
                                                {
                                                    layerParams[tBlock.Uid].Value = Localizer.LS("UI.UnFilled", "未填写");
                                                }
                                            }
                                            // One-way, so the text block only displays the value.
                                            Binding bind = new Binding("Value")
                                            {
                                                Source = layerParams[tBlock.Uid],
                                                Mode = BindingMode.OneWay
                                            };
                                            tBlock.SetBinding(TextBlock.TextProperty, bind);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Children without a matching Uid are searched for nested controls. A keyed
                    // child is never searched.
                    var tabControl = obj as TabControl;
                    if (tabControl != null)
                    {
                        foreach (TabItem tabItem in tabControl.Items)
                        {
                            // Tab and group box contents are searched only when they are Grids.
                            // Other content casts to null and returns at the panel null check.
                            SetBinding(tabItem.Content as Grid, layerParams);
                        }
                      
                    }
                    else
                    {
                        var groupBox = obj as GroupBox;
                        if (groupBox!=null)
                        {
                            SetBinding(groupBox.Content as Grid, layerParams);
                        }
                        else
                        {
                            var grid = obj as Panel;
                            if (grid!=null)
                            {
                                SetBinding(grid, layerParams);
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
