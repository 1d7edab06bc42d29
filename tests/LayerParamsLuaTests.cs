/*
 * Builds the default layer tables, writes them to Lua text with ToLuaTableString and reads them
 * back with ToLayerParam, checking that names, booleans, bracket-laden text and list keys survive
 * the round trip. Each layer is a dictionary from dotted keys such as Cut.Speed to a
 * LayerParamInfo holding the value as text. The last test turns a layer into a single technic with
 * ToSingleLayerParams, wraps it as a saved technic file and merges it into an untouched default
 * layer with CopyToTemplate.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LayerParam;
using NLua;
using Xunit;

/// <summary>
/// The layer tables as the editor builds them with no host layers, written on OK and in technic
/// files, and read back.
/// </summary>
public class LayerParamsLuaTests
{
    private static readonly string[] layerNames = { "大图形", "中图形", "小图形", "L1", "L2", "L3", "打标" };

    private static List<Dictionary<string, LayerParamInfo>> DefaultLayers()
    {
        var layers = new List<Dictionary<string, LayerParamInfo>>();
        using (var lua = new Lua())
        {
            // The count 8 gives the seven named layers plus the cut-film table at index 7, as the
            // first test checks.
            lua.CreateNewDefaultLayerParamTable(layers, ConfigParam.LayerParamIniFilePath, layerNames, 8);
        }
        return layers;
    }

    /// <summary>
    /// Runs the text and reads the entry at key of its table LayerParams back as the editor does.
    /// </summary>
    private static Dictionary<string, LayerParamInfo> ReadBack(string text, object key)
    {
        using (var lua = new Lua())
        {
            // The Chinese layer names and the remark with 膜 pass through Lua as text; UTF-8 here
            // makes them decode back to the same strings.
            lua.State.Encoding = Encoding.UTF8;
            lua.DoString(text);
            var layer = new Dictionary<string, LayerParamInfo>();
            ((LuaTable)lua.GetTable("LayerParams")[key]).ToLayerParam(lua, layer);
            return layer;
        }
    }

    [Fact]
    public void NoHostLayersGiveSevenNamedLayersAndTheCutFilmTableLast()
    {
        var layers = DefaultLayers();

        Assert.Equal(8, layers.Count);
        for (int i = 0; i < 7; i++)
        {
            Assert.Equal(layerNames[i], layers[i]["Name"].Value);
            Assert.Equal(i.ToString(), layers[i]["Index"].Value);
            Assert.Equal("true", layers[i]["IsUsed"].Value);
            Assert.Equal("1000", layers[i]["Cut.Speed"].Value);
            Assert.Equal("{{0,0},{100,100},}", layers[i]["FPMap.FP_Str"].Value);
        }
        Assert.All(layers[7].Keys, key => Assert.StartsWith("CutFilmParam.", key));
        Assert.Equal("1", layers[7]["CutFilmParam.CutFilmType"].Value);
        Assert.True(layers[7].ContainsKey("CutFilmParam.Version"));
    }

    [Fact]
    public void OkWritesEveryValueSoThatItReadsBack()
    {
        var layers = DefaultLayers();
        layers[0]["Enabled"].Value = "False";
        // These remarks contain or end with what closes a Lua long-bracket string (']]', a
        // trailing ']', ']=]'), so the round trip fails unless the writer quotes them in a way
        // that keeps every character.
        layers[0]["Remark"].Value = "a]]b";
        layers[1]["Remark"].Value = "ends]";
        // Text that a grouped number reads as, and a list element, whose key is a number.
        layers[2]["Remark"].Value = "1,5";
        layers[2].ReplaceValue("Cut.Points[1]", "5");
        layers[7]["CutFilmParam.Remark"].Value = "膜]=]";
        // The cut-film keys read back without their CutFilmParam. prefix, so the expected keys
        // drop it too; written is taken before ToLuaTableString, so it holds the values as set
        // above.
        var written = layers.Select(layer => layer.ToDictionary(p => p.Key.Replace("CutFilmParam.", ""), p => p.Value.Value)).ToList();

        var text = layers.ToLuaTableString();

        // The "False" set on layer 0 goes out as Lua's lowercase false.
        Assert.Contains("Enabled=false,", text);
        Assert.Contains("CutFilmEnabled=false,", text);
        for (int i = 0; i < layers.Count; i++)
        {
            // The written entries are keyed from 0, so entry i reads back as layer i and the
            // cut-film table as entry 7; a missing key would fail the cast in ReadBack.
            var read = ReadBack("LayerParams = {" + text + "}", i);
            Assert.Equal(written[i].Keys.OrderBy(k => k), read.Keys.OrderBy(k => k));
            // Booleans come back as True and False.
            Assert.All(written[i], p => Assert.Equal(p.Value, read[p.Key].Value, ignoreCase: true));
        }
    }

    [Fact]
    public void ATechnicFileSavedWithItsRemarksOpensIntoTheTemplate()
    {
        var template = DefaultLayers()[0];
        var layer = DefaultLayers()[0];
        // The changed speed, the removed Cut.Power and the unknown Extra key give CopyToTemplate
        // its three cases: a value the file carries, one it lacks, which the template fills in,
        // and one the template has no key for, which is dropped.
        layer["Cut.Speed"].Value = "2500";
        layer.Remove("Cut.Power");
        layer.ReplaceValue("Extra", "1");

        // Remarks with only three of the eight ':'-separated fields give null instead of a
        // technic.
        Assert.Null(layer.ToSingleLayerParams("Q235:S:1.5", "remark"));
        var single = layer.ToSingleLayerParams("Q235:S:1.5:3000:Air:10:H:mine", "3000-Q235-10-H-Air-S-1.5-mine");
        // Written as Save writes it, read as Open reads it.
        var file = string.Format("LayerParams = {0}\r\n\t{1}\r\n{2}", "{", single.ToLuaTableString(), "}");
        var opened = ReadBack(file, 1).CopyToTemplate(template);

        // The remark is kept as passed; it has the shape SaveTechnic builds: power 3000, material
        // Q235, thickness 10, cut type H, gas Air, jet S, jet size 1.5, then the user text.
        Assert.Equal("3000-Q235-10-H-Air-S-1.5-mine", opened["Remark"].Value);
        // The eight fields map in order to the TechnicRemarks keys, the order
        // SaveTechnic.TechnicRemarks uses; the fourth field, 3000, becomes LaserPower.
        Assert.Equal(new[] { "Q235", "S", "1.5", "3000", "Air", "10", "H", "mine" },
            new[] { "Material", "Jet", "JetSize", "LaserPower", "Gas", "MaterialThickness", "CutType", "UserDefine" }.Select(f => opened["TechnicRemarks." + f].Value));
        Assert.Equal("2500", opened["Cut.Speed"].Value);
        Assert.Equal(template["Cut.Power"].Value, opened["Cut.Power"].Value);
        Assert.False(opened.ContainsKey("Extra"));
        Assert.Equal(template.Keys.OrderBy(k => k), opened.Keys.OrderBy(k => k));
    }
}
