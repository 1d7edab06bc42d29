/*
 * Tests how LayerListBoxModelView turns a host script's LayerParams into its DataList of layers
 * coloured from Colors. The model is one shared Instance, filled by setting Colors and then
 * Source; Dispose clears Instance after each test, and the throwing test clears it between its two
 * cases, so each Model call starts from a new instance.
 */
using System;
using System.Linq;
using LaserControls;
using Xunit;

public class LayerListTests : IDisposable
{
    private static readonly string[] colors = { "10", "11", "12", "13", "14", "15", "16" };

    /// <summary>
    /// A host script with seven layers, of which those named in used are used.
    /// </summary>
    private static string Script(params int[] used)
    {
        var layers = Enumerable.Range(0, 7).Select(i => $"[{i}] = {{ Index = {i}, Name = 'L{i}', IsUsed = {(used.Contains(i) ? "true" : "false")} }},");
        // Entry 7 holds only CutFilmType; even with ShowAll the list stops at index 6, so that
        // entry is not taken as a layer.
        return "Params = { LayerParams = { " + string.Concat(layers) + " [7] = { CutFilmType = 1 } } }";
    }

    private static LayerListBoxModelView Model(string[] layerColors, string source)
    {
        var model = LayerListBoxModelView.Instance;
        model.Colors = layerColors;
        model.Source = source;
        return model;
    }

    public void Dispose()
    {
        LayerListBoxModelView.Instance = null;
    }

    [Fact]
    public void OnlyUsedLayersAreListedAndShowAllListsTheRestWithoutParsingAgain()
    {
        var model = Model(colors, Script(0, 3));

        Assert.Equal(new[] { 0, 3 }, model.DataList.Select(l => l.Index));
        // Color is the Colors entry at the layer's Index read as a number: layer 3 takes "13",
        // giving 13.
        Assert.Equal(new[] { 10, 13 }, model.DataList.Select(l => l.Color));
        var used = model.DataList.ToList();

        model.ShowAll = true;

        Assert.Equal(Enumerable.Range(0, 7), model.DataList.Select(l => l.Index));
        Assert.Same(used[1], model.DataList[3]);
    }

    [Fact]
    public void ASingleLayerScriptGivesItsOneLayer()
    {
        var model = Model(colors, "Params = { LayerParams = { SingleParams = { Index = 2, Name = 'one' } } }");

        var layer = Assert.Single(model.DataList);
        Assert.Equal("one", layer.Name);
        Assert.Equal(12, layer.Color);
    }

    [Fact]
    public void ALayerWithoutIsUsedOrAColourThatIsNotANumberThrows()
    {
        // The Replace strips IsUsed from layers 1 to 6, the unused ones; in the second case only
        // layer 0 is used, yet the text "red" at position 2 still throws.
        Assert.Throws<Exception>(() => Model(colors, Script(0).Replace("IsUsed = false", "")));
        LayerListBoxModelView.Instance = null;
        Assert.Throws<Exception>(() => Model(colors.Select(c => c == "12" ? "red" : c).ToArray(), Script(0)));
    }
}
