/*
 * Fills a settings object for a layer-parameter dialog from Lua sources and derives UI state from
 * it. Parse runs a caller-supplied Lua chunk, whose global Params table sets the properties tagged
 * Run. It then runs LayerTechicIniFilePath, whose returned table sets the Config properties, and
 * finally splits GasInfos and FocusInfos into gas entries and focus limits. The Visibility and
 * bool properties are computed on each read from the mode integers for binding. GasIndexConverter
 * uses the static GasParams that Parse fills to map between a gas's GasIndex and its position in
 * GasInfos.
 */
using Bravevia.Laser.CommonControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using NLua;
using System.IO;

namespace LayerParam
{
    /// <summary>
    /// The source a ConfigParam property is read from.
    /// </summary>
    internal enum ParamTypes
    {
        Run,
        Config
    }

    /// <summary>
    /// Tags a property with the source that sets it. Properties without the tag, such as the
    /// computed ones, are skipped by both parse passes.
    /// </summary>
    internal class ParamTypeAttribute : Attribute
    {
        public ParamTypeAttribute()
        {
        }

        public ParamTypeAttribute(ParamTypes paramTypes)
        {
            ParamTypes = paramTypes;
        }

        public ParamTypes ParamTypes { get; set; }
    }

    public class ConfigParam
    {
        /// <summary>
        /// Relative paths resolve against the process working directory. Before being embedded in a
        /// Lua dofile call, backslashes are turned into forward slashes.
        /// </summary>
        public static string LayerParamIniFilePath { get; set; } = "LayerParam.ini";

        public static string LayerTechicIniFilePath { get; set; } = "LayerTechnicDialog.ini";

        [ParamType(ParamTypes.Run)]
        public int EditMode { get; set; }

        [ParamType(ParamTypes.Run)]
        public int StartAction { get; set; }

        /// <summary>
        /// These defaults remain when the Params table has no key with the property's exact name.
        /// </summary>
        [ParamType(ParamTypes.Run)]
        public string TimeUnit { get; set; } = string.Empty;

        [ParamType(ParamTypes.Run)]
        public string VelocityUnit { get; set; } = string.Empty;

        [ParamType(ParamTypes.Run)]
        public string PressureUnit { get; set; } = string.Empty;

        [ParamType(ParamTypes.Run)]
        public string AccelerationUnit { get; set; } = string.Empty;

        [ParamType(ParamTypes.Run)]
        public string Colors { get; set; } = string.Empty;

        [ParamType(ParamTypes.Run)]
        public string Lang { get; set; } = "zh-CN";

        /// <summary>
        /// Entries have the form "index-name-max" and are separated by ';'. The default holds three
        /// entries with indices 0, 1 and 2, each with a maximum of 100.
        /// </summary>
        [ParamType(ParamTypes.Run)]
        public string GasInfos { get; set; } = $"0-{Localizer.LS("UI.Air", "空气")}-100;1-{Localizer.LS("UI.Nitrogen", "氮气")}-100;2-{Localizer.LS("UI.Oxygen", "氧气")}-100;";

        /// <summary>
        /// The fields are enable flag, upper limit and lower limit, read by ParseFocusParams.
        /// </summary>
        [ParamType(ParamTypes.Run)]
        public string FocusInfos { get; set; } = "false;100;0;";

        [ParamType(ParamTypes.Run)]
        public int PlatformType { get; set; }

        [ParamType(ParamTypes.Run)]
        public double OutsideCutHeight { get; set; }

        [ParamType(ParamTypes.Run)]
        public bool EditSingleLayerParams { get; set; }

        /// <summary>
        /// No default is set, so this stays null unless Params supplies it.
        /// </summary>
        [ParamType(ParamTypes.Run)]
        public string DialogTitle { get; set; }

        [ParamType(ParamTypes.Config)]
        public bool WorkCoorTypeVisible { get; set; }

        [ParamType(ParamTypes.Config)]
        public int TechnicLibraryMode { get; set; }

        [ParamType(ParamTypes.Config)]
        public bool HiddenHighSpeedMicroJoin { get; set; }

        [ParamType(ParamTypes.Config)]
        public bool HiddenFocusControls { get; set; }

        public BindingParam BindingParam { get; set; }

        /// <summary>
        /// Hidden when StartAction is 1, or when TechnicLibraryMode is 1 and StartAction is 2. For
        /// example, mode 1 with action 2 is Collapsed, while mode 0 with action 2 is Visible.
        /// </summary>
        public Visibility ExportVisibility
        {
            get
            {
                //正式产品要保护技术库数据，高功率中Run模式不显示导出
                if ((TechnicLibraryMode == 1 && StartAction == 2) || StartAction == 1)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility ImportVisibility
        {
            get
            {
                if (TechnicLibraryMode != 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The three Remark properties never show together. Mode 1 shows High, mode 0 shows Low
        /// unless EditMode is 2, and mode 2 shows None. Any other mode, or mode 0 with EditMode 2,
        /// shows none of them.
        /// </summary>
        public Visibility RemarkVisibilityHigh
        {
            get
            {
                //正式产品要保护技术库数据，高功率中显示备注，低功率中不显示备注
                if (TechnicLibraryMode == 1)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility RemarkVisibilityLow
        {
            get
            {
                if (TechnicLibraryMode == 0 && EditMode != 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility RemarkVisibilityNone
        {
            get
            {
                if (TechnicLibraryMode == 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility CopyItemVisibility
        {
            get
            {
                if (EditSingleLayerParams)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility LeadLineParamVisibility
        {
            get
            {
                if (PlatformType != 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility WorkCoorItemVisibility
        {
            get
            {
                if (WorkCoorTypeVisible)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public bool RestrictedEnabled
        {
            get
            {
                return !(EditMode == 1);
            }
        }

        public bool SwitchPressUnitEnabled
        {
            get
            {
                return !(EditMode == 2);
            }
        }

        /// <summary>
        /// Split on '-'. An empty Colors gives a one-element array holding an empty string.
        /// </summary>
        public string[] LayerColors
        {
            get
            {
                return Colors.Split('-');
            }
        }

        public ConfigParam()
        {
            BindingParam = new BindingParam();
        }

        /// <summary>
        /// Each unit-list getter clears and refills this same instance on every read. A list
        /// assigned through the setter is overwritten on the next read, and any reference handed
        /// out earlier sees the new contents.
        /// </summary>
        private List<string> velocityUnits = new List<string>();

        public List<string> VelocityUnits
        {
            get
            {
                if (velocityUnits.Count > 0)
                {
                    velocityUnits.Clear();
                }
                // The metric system gives three velocity units; any other unit system gives only
                // "in/min".
                if (UnitService.UnitSystem == UnitSystem.MetricSystem)
                {
                    velocityUnits.Add("mm/s");
                    velocityUnits.Add("mm/min");

                    velocityUnits.Add("m/min");
                }
                else
                {
                    velocityUnits.Add("in/min");
                }
                return velocityUnits;
            }
            set
            {
                velocityUnits = value;
            }
        }

        private List<string> accelerationUnits = new List<string>();

        public List<string> AccelerationUnits
        {
            get
            {
                if (accelerationUnits.Count > 0)
                {
                    accelerationUnits.Clear();
                }
                if (UnitService.UnitSystem == UnitSystem.MetricSystem)
                {
                    accelerationUnits.Add("mm/s^2");

                    accelerationUnits.Add("m/min^2");
                }
                else
                {
                    accelerationUnits.Add("G(10m/s^2)");
                }
                return accelerationUnits;
            }
            set
            {
                accelerationUnits = value;
            }
        }

        private List<string> timeUnits = new List<string>();

        public List<string> TimeUnits
        {
            get
            {
                if (timeUnits.Count > 0)
                {
                    timeUnits.Clear();
                }

                timeUnits.Add("ms");
                timeUnits.Add("s");
                return timeUnits;
            }
            set
            {
                timeUnits = value;
            }
        }

        private List<string> pressureUnits = new List<string>();

        public List<string> PressureUnits
        {
            get
            {
                if (pressureUnits.Count > 0)
                {
                    pressureUnits.Clear();
                }

                pressureUnits.Add("bar");
                pressureUnits.Add("psi");
                pressureUnits.Add("MPa");
                return pressureUnits;
            }
            set
            {
                pressureUnits = value;
            }
        }

        private List<string> workCoorTypes = new List<string>();

        /// <summary>
        /// Every read runs the Lua file at LayerParamIniFilePath again and expects it to return a
        /// table with a WorkCoors field.
        /// </summary>
        public List<string> WorkCoorTypes
        {
            get
            {
                if (workCoorTypes.Count > 0)
                {
                    workCoorTypes.Clear();
                }
                using (Lua lua = new Lua())
                {
                    lua.State.Encoding = System.Text.Encoding.UTF8;
                    // The path is placed inside a Lua string literal, where a backslash would
                    // start an escape sequence, so it is written with forward slashes.
                    string doString = string.Format("ret=dofile(\"{0}\")", LayerParamIniFilePath.Replace('\\', '/'));
                    lua.DoString(doString, "chunk");
                    LuaTable workCoors = lua.GetTable("ret.WorkCoors");
                    // Reads integer keys 0 through Keys.Count - 1, so the table must store its
                    // entries under exactly those keys.
                    for (int i = 0; i < workCoors.Keys.Count; i++)
                    {
                        workCoorTypes.Add(workCoors[i].ToString());
                    }
                    workCoors.Dispose();
                }
                return workCoorTypes;
            }
            set
            {
                workCoorTypes = value;
            }
        }

        private List<GasParam> gasList = new List<GasParam>();

        public List<GasParam> GasList
        {
            get
            {
                if (gasList.Count > 0)
                {
                    gasList.Clear();
                }
                if (string.IsNullOrEmpty(GasInfos))
                {
                    return gasList;
                }
                string[] gasSplit = GasInfos.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in gasSplit)
                {
                    string[] gasParams = item.Split('-');
                    if (gasParams.Length == 3)
                    {
                        GasParam gasParam = new GasParam();
                        gasParam.GasName = gasParams[1];
                        gasParam.MaxValue = Convert.ToDouble(gasParams[2]);
                        int index;
                        if (Int32.TryParse(gasParams[0], out index))
                        {
                            gasParam.GasIndex = index;
                        }
                        gasList.Add(gasParam);
                    }
                }
                return gasList;
            }
            set
            {
                gasList = value;
            }
        }

        /// <summary>
        /// Static and shared by all instances and by GasIndexConverter. Keys are the entry
        /// positions in the split GasInfos, not GasIndex values.
        /// </summary>
        public static Dictionary<int, GasParam> GasParams { get; set; } = new Dictionary<int, GasParam>();

        /// <summary>
        /// Runtime params go first so that GasInfos and FocusInfos from the script are in place
        /// before gas and focus parsing. ParseConfigParams throws FileNotFoundException when
        /// LayerTechicIniFilePath is absent.
        /// </summary>
        public void Parse(string inputParams)
        {
            ParseRuntimeParams(inputParams);
            ParseConfigParams();
            // This call rewrites the static GasParams, so parsing any instance changes gas index
            // conversion for every binding.
            ParseGasParams();
            ParseFocusParams();
        }

        /// <summary>
        /// inputParams is run as a Lua chunk and must define a global table named Params. Its keys
        /// are matched to Run property names with exact string equality.
        /// </summary>
        private void ParseRuntimeParams(string inputParams)
        {
            using (Lua lua = new Lua())
            {
                lua.State.Encoding = System.Text.Encoding.UTF8;
                // DeclaredOnly restricts this to properties declared on ConfigParam itself.
                // No base class declares them, so the attribute is read without the inherit walk,
                // which would resolve every property's type, WPF's Visibility included.
                var runtimeProperties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(t => t.GetCustomAttribute<ParamTypeAttribute>(false)?.ParamTypes == ParamTypes.Run).ToList();

                lua.DoString(inputParams, "chunk");
                Dictionary<object, object> runtimeDic = lua.GetTableDict(lua.GetTable("Params"));
                AssignAttributes(runtimeProperties, runtimeDic);

                lua.Dispose();
            }
        }

        /// <summary>
        /// Sets each listed property whose name is a key in dic, converting the value's text by
        /// property type. A failed TryParse still assigns its out value, so unparsable text sets 0
        /// or false rather than keeping the default. For example, "abc" for an int property sets 0.
        /// </summary>
        private void AssignAttributes(List<PropertyInfo> properties, Dictionary<object, object> dic)
        {
            var type = this.GetType();
            foreach (var item in properties)
            {
                if (dic.ContainsKey(item.Name))
                {
                    var propertyTypeName = item.PropertyType.ToString();
                    switch (propertyTypeName)
                    {
                        case "System.Int32":
                            int intValue;
                            int.TryParse(dic[item.Name].ToString(), out intValue);
                            var int32PropertyInfo = type.GetProperty(item.Name);
                            if (int32PropertyInfo != null)
                            {
                                int32PropertyInfo.SetValue(this, intValue);
                            }
                            break;
                        case "System.Double":
                            double doubleValue;
                            double.TryParse(dic[item.Name].ToString(), out doubleValue);
                            var doublePropertyInfo = type.GetProperty(item.Name);
                            if (doublePropertyInfo != null)
                            {
                                doublePropertyInfo.SetValue(this, doubleValue);
                            }
                            break;
                        case "System.Boolean":
                            bool boolValue;
                            bool.TryParse(dic[item.Name].ToString(), out boolValue);
                            var boolPropertyInfo = type.GetProperty(item.Name);
                            if (boolPropertyInfo != null)
                            {
                                boolPropertyInfo.SetValue(this, boolValue);
                            }
                            break;
                        case "System.String":
                        // Every tagged property is an int, double, bool or string, so only string
                        // properties reach this branch.
                        default:
                            var stringPropertyInfo = type.GetProperty(item.Name);
                            if (stringPropertyInfo != null)
                            {
                                stringPropertyInfo.SetValue(this, dic[item.Name].ToString());
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Runs the file with dofile, so it must be a Lua chunk that returns a table. The existence
        /// check makes a missing file fail before any Lua runs.
        /// </summary>
        private void ParseConfigParams()
        {
            if (!File.Exists(LayerTechicIniFilePath))
            {
                throw new FileNotFoundException("LayerTechicIniFilePath does not exists.");
            }
            using (Lua lua = new Lua())
            {
                lua.State.Encoding = System.Text.Encoding.UTF8;
                string doString = string.Format("ret=dofile(\"{0}\")", LayerTechicIniFilePath.Replace('\\', '/'));
                lua.DoString(doString, "chunk");
                Dictionary<object, object> configDic = lua.GetTableDict(lua.GetTable("ret"));
                var configProperties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(t => t.GetCustomAttribute<ParamTypeAttribute>(false)?.ParamTypes == ParamTypes.Config).ToList();
                AssignAttributes(configProperties, configDic);
            }
        }

        private void ParseGasParams()
        {
            // Returning here leaves the GasParams from an earlier parse in place.
            if (string.IsNullOrEmpty(GasInfos))
            {
                return;
            }
            if (GasParams.Count > 0)
            {
                GasParams.Clear();
            }
            var infos = GasInfos.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < infos.Length; i++)
            {
                string[] gasParams = infos[i].Split('-');
                if (gasParams.Length == 3)
                {
                    GasParam gasParam = new GasParam();
                    gasParam.GasName = gasParams[1];
                    gasParam.MaxValue = Convert.ToDouble(gasParams[2]);
                    int index;
                    if (Int32.TryParse(gasParams[0], out index))
                    {
                        gasParam.GasIndex = index;
                    }
                    // The key is the position i in the split string, so a skipped malformed entry
                    // leaves a gap in the keys. For example, "0-A-100;bad;5-B-50;" yields keys 0
                    // and 2, holding GasIndex 0 and 5.
                    GasParams.Add(i, gasParam);
                }
            }
        }

        private void ParseFocusParams()
        {
            if (string.IsNullOrEmpty(FocusInfos))
            {
                return;
            }
            // The default "false;100;0;" splits into four parts because of the trailing ';'. Three
            // are used: false, 100 and 0.
            var infos = FocusInfos.Split(';');
            if (infos.Length < 3)
            {
                return;
            }

            bool value;
            // Each field is applied only if it parses, so a bad field leaves that BindingParam
            // value unchanged.
            if (bool.TryParse(infos[0], out value))
            {
                BindingParam.FocusControlEnable = value;
            }

            double valueMax;
            if (double.TryParse(infos[1], out valueMax))
            {
                BindingParam.FocusControlUpperLimit = valueMax;
            }

            double valueMin;
            if (double.TryParse(infos[2], out valueMin))
            {
                BindingParam.FocusControlLowerLimit = valueMin;
            }
        }
    }

    /// <summary>
    /// Converts between a gas's GasIndex and its key in GasParams. With keys 0 and 1 holding
    /// GasIndex 0 and 5, Convert maps 5 to 1 and ConvertBack maps 1 to 5. While GasParams is empty,
    /// values pass through unchanged in both directions.
    /// </summary>
    [ValueConversion(typeof(int), typeof(int))]
    internal class GasIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConfigParam.GasParams.Count == 0)
            {
                return value;
            }
            // A GasIndex that matches no entry converts to 0.
            int index = 0;
            foreach (var item in ConfigParam.GasParams)
            {
                var gasParam = item.Value;
                if (System.Convert.ToInt32(value) == gasParam.GasIndex)
                {
                    index = item.Key;
                    break;
                }
            }
            return index;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConfigParam.GasParams.Count == 0)
            {
                return value;
            }
            int index;
            GasParam gasParam;
            // A null, non-integer or unknown key is returned unchanged instead of being mapped.
            if (value == null || !Int32.TryParse(value.ToString(), out index) || !ConfigParam.GasParams.TryGetValue(index, out gasParam))
            {
                return value;
            }
            return gasParam.GasIndex;
        }
    }
}
