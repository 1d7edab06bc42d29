/*
 * A WPF dialog that collects the process description of a cutting technique (laser power,
 * material, thickness, process type, gas, jet type, jet diameter and a free remark) through the
 * embedded TechnicInfoPage. The page is prefilled from either a single related layer dictionary or
 * the last dictionary of a full layer list. On confirm, IsModifiedRemark chooses the path. When it
 * is set, the entered values are written back into RelatedLayerParams. Otherwise every layer in
 * AllLayerParams is deep-copied, the values are stamped on the last copy, and a Lua table string
 * is built and inserted into the technique library. The confirm path reads whichever property
 * IsModifiedRemark selects, so it must match the constructor used, because the other property
 * stays null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using LayerParam;
using TechnicLibraryManager;
using Bravevia.Laser.CommonControls;

namespace LayerParam
{
    /// <summary>
    /// SaveTechnicDialogHigh.xaml 的交互逻辑
    /// </summary>
    public partial class SaveTechnicDialogHigh : Window
    {
       /// <summary>
       /// When true, confirm edits RelatedLayerParams in place and nothing is inserted into the
       /// library; when false, it reads AllLayerParams.
       /// </summary>
       public bool IsModifiedRemark { get; set; }
       public Dictionary<string, LayerParamInfo> RelatedLayerParams { get; set; }
       public List<Dictionary<string, LayerParamInfo>> AllLayerParams { get; set; }

       public SaveTechnicDialogHigh()
       {
           InitializeComponent();
           //初始化技术库
           TechnicLibraryManager.TechnicLibraryManager.GetInstance().Initialize(null);
       }
       /// <summary>
       /// Prefill comes from the last dictionary in the list, so an empty list throws on the Count
       /// - 1 index, and any missing TechnicRemarks key throws KeyNotFoundException from the
       /// dictionary indexer.
       /// </summary>
       public SaveTechnicDialogHigh(List<Dictionary<string, LayerParamInfo>> listLayerParams):this()
       {
           AllLayerParams = listLayerParams;
           TechnicInfoPage.TechnicInfo = string.Format("LaserPower={0};Material ={1};MaterialThickness={2};ProcessType={3};CutGas={4};JetType={5};JetDiameter={6};Remark={7};",
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.LaserPower"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.Material"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.MaterialThickness"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.CutType"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.Gas"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.Jet"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.JetSize"].Value,
             AllLayerParams[AllLayerParams.Count - 1]["CutFilmParam.TechnicRemarks.UserDefine"].Value);
       }
       /// <summary>
       /// Same prefill as the list constructor, but read from one dictionary that confirm later
       /// edits directly when IsModifiedRemark is set.
       /// </summary>
       public SaveTechnicDialogHigh(Dictionary<string, LayerParamInfo> relatedLayerParams)
           : this()
       {
           RelatedLayerParams = relatedLayerParams;
           TechnicInfoPage.TechnicInfo = string.Format("LaserPower={0};Material ={1};MaterialThickness={2};ProcessType={3};CutGas={4};JetType={5};JetDiameter={6};Remark={7};",
              relatedLayerParams["CutFilmParam.TechnicRemarks.LaserPower"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.Material"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.MaterialThickness"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.CutType"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.Gas"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.Jet"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.JetSize"].Value,
              relatedLayerParams["CutFilmParam.TechnicRemarks.UserDefine"].Value);
       }

       private void TechnicInfoPage_OnConfirmClick(object sender, RoutedEventArgs e)
       {
          // A sender other than TechnicInfoPage still closes the host window with DialogResult
          // true, without saving anything.
          if (!(sender is TechnicInfoPage))
          {
             var window = Window.GetWindow(this);
             if (window != null)
             {
                window.DialogResult = true;
                window.Close();
             }
             return;
          }
          bool isOK = true;
          var page = (TechnicInfoPage)sender;
          // The seven fields are joined with hyphens, e.g. 1000, Steel, 2, Cut, O2, Single, 1.5
          // gives "1000-Steel-2-Cut-O2-Single-1.5"; a non-empty Remark "test" is appended as
          // "-test".
          string remark = string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}", page.LaserPower,page.Material,page.MaterialThickness,
                                    page.ProcessType,page.CutGas,page.JetType,page.JetDiameter) ;
          remark = string.IsNullOrEmpty(page.Remark) ? remark : string.Format("{0}-{1}", remark, page.Remark);
          if (IsModifiedRemark)
          {
             // The indexer throws if "CutFilmParam.Remark" is missing, before any ReplaceValue
             // call runs.
             this.RelatedLayerParams["CutFilmParam.Remark"].Value = remark;
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.Jet", page.JetType);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.JetSize", page.JetDiameter);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.LaserPower", page.LaserPower);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.Material", page.Material);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.MaterialThickness", page.MaterialThickness);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.Gas", page.CutGas);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.CutType", page.ProcessType);
             this.RelatedLayerParams.ReplaceValue("CutFilmParam.TechnicRemarks.UserDefine", page.Remark);
             
          }
          else
          {
             // Deep copies keep the caller's AllLayerParams untouched; only the copies are flagged
             // and serialised.
             var copiedLayerParams = new List<Dictionary<string, LayerParamInfo>>();
             for (int i = 0; i < AllLayerParams.Count; i++)
             {
                var layer = AllLayerParams[i].DeepCopy();
                // Every layer except the last gets IsUsed set to "true"; the last one is the
                // dictionary that holds the CutFilmParam keys.
                if (i != AllLayerParams.Count - 1)
                {
                   layer["IsUsed"].Value = "true";
                }
                copiedLayerParams.Add(layer);
             }
             var lastLayer = copiedLayerParams[copiedLayerParams.Count - 1];
             lastLayer["CutFilmParam.Remark"].Value = remark;
             lastLayer["CutFilmParam.TechnicRemarks.LaserPower"].Value = page.LaserPower;
             lastLayer["CutFilmParam.TechnicRemarks.Material"].Value = page.Material;
             lastLayer["CutFilmParam.TechnicRemarks.MaterialThickness"].Value = page.MaterialThickness;
             lastLayer["CutFilmParam.TechnicRemarks.CutType"].Value = page.ProcessType;
             lastLayer["CutFilmParam.TechnicRemarks.Gas"].Value = page.CutGas;
             lastLayer["CutFilmParam.TechnicRemarks.Jet"].Value = page.JetType;
             lastLayer["CutFilmParam.TechnicRemarks.JetSize"].Value = page.JetDiameter;
             lastLayer["CutFilmParam.TechnicRemarks.UserDefine"].Value = page.Remark;
             // The serialised layers become the tail of the TechnicLibrary_LayerParams table that
             // the following lines build.
             var luaStr = copiedLayerParams.ToLuaTableString();
             StringBuilder builder = new StringBuilder(@"TechnicLibrary_LayerParams={");

             // The braces around TechnicInfo are passed as arguments {8} and {9} because literal
             // braces cannot appear unescaped in a format string; each value is wrapped as a Lua
             // long string so quotes or newlines in user input cannot break the script.
             builder.AppendFormat(@"
TechnicInfo=
{8}
	JetDiameter={0},
	Remark={1},
	JetType={2},
	Material={3},
	ProcessType={4},
	CutGas={5},
	LaserPower={6},
	MaterialThickness={7}, {9},",
                            ToLuaLongString(page.JetDiameter), ToLuaLongString(page.Remark), ToLuaLongString(page.JetType), ToLuaLongString(page.Material),
                            ToLuaLongString(page.ProcessType), ToLuaLongString(page.CutGas), ToLuaLongString(page.LaserPower), ToLuaLongString(page.MaterialThickness),
                            "{", "}");
             // Appends the layer table and the closing brace of TechnicLibrary_LayerParams, giving
             // TechnicLibrary_LayerParams={ TechnicInfo={...}, <layers>}.
             builder.AppendFormat("{0}{1}",luaStr, "}");
             // A false result keeps isOK false, so the dialog stays open.
             isOK = TechnicLibraryManager.TechnicLibraryManager.InsertTechnic(builder.ToString(), null);
          }
          // isOK stays true on the IsModifiedRemark path, so that path always closes the window.
          if (isOK)
          {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
          }         
       }

       /// <summary>
       /// Wraps a value in a Lua long bracket, adding '=' signs until the value cannot close the
       /// bracket early. Null becomes "[[]]". For "a]]b", level "" is found, so one '=' gives
       /// "[=[a]]b]=]". For "x]", the end check matters: "[[x]]]" would close at the first "]]", so
       /// the result is "[=[x]]=]".
       /// </summary>
       private static string ToLuaLongString(string value)
       {
          value = value ?? string.Empty;
          string level = string.Empty;
          while (value.Contains("]" + level + "]") || value.EndsWith("]" + level))
          {
             level += "=";
          }
          return "[" + level + "[" + value + "]" + level + "]";
       }

       private void TechnicInfoPage_OnLoaded(object sender, RoutedEventArgs e)
       {
          // The seed is fixed at 10, so the same number is assigned on every load.
          this.TechnicInfoPage.RefreshRandomNumber =new Random(10).Next();
       }

    }
}
