/*
 * Checks that ConfigParam.Parse reads values from a host script and from the
 * LayerTechnicDialog.ini at the static LayerTechicIniFilePath, that it fails when that ini is
 * missing, and that BindingParam's punch-level flags switch the three punch stages. Since the path
 * is static, the missing-ini test swaps it and puts the shipped path back in finally, so a failed
 * assertion can't leave later Parse calls pointing at missing.ini.
 */
using System.IO;
using LayerParam;
using Xunit;

// The tests share ConfigParam's static settings and the layer list's shared model.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConfigParamTests
{
    [Fact]
    public void ParseTakesRunValuesFromTheHostAndConfigValuesFromTheIni()
    {
        var config = new ConfigParam();

        // In GasInfos, '2-Oxygen-50', the third entry, gives key 2 with GasName Oxygen, GasIndex 2
        // and MaxValue 50; FocusInfos 'true;8;-3;' gives the enable flag, the upper limit and the
        // lower limit, in that order.
        config.Parse("Params = { TimeUnit = 's', EditMode = 2, EditSingleLayerParams = true, WorkCoorTypeVisible = false, GasInfos = '0-Air-100;bad;2-Oxygen-50;', FocusInfos = 'true;8;-3;' }");

        Assert.Equal("s", config.TimeUnit);
        Assert.Equal(2, config.EditMode);
        Assert.True(config.EditSingleLayerParams);
        // A Config property is read from LayerTechnicDialog.ini only, not from the host.
        Assert.True(config.WorkCoorTypeVisible);
        Assert.Equal(0, config.TechnicLibraryMode);
        // Keys are positions in GasInfos; the malformed entry keeps its place.
        Assert.Equal(new[] { 0, 2 }, ConfigParam.GasParams.Keys);
        Assert.Equal("Oxygen", ConfigParam.GasParams[2].GasName);
        Assert.Equal(2, ConfigParam.GasParams[2].GasIndex);
        Assert.Equal(50, ConfigParam.GasParams[2].MaxValue);
        Assert.True(config.BindingParam.FocusControlEnable);
        Assert.Equal(8, config.BindingParam.FocusControlUpperLimit);
        Assert.Equal(-3, config.BindingParam.FocusControlLowerLimit);
    }

    [Fact]
    public void ParseThrowsWhenTheIniIsMissing()
    {
        var shipped = ConfigParam.LayerTechicIniFilePath;
        ConfigParam.LayerTechicIniFilePath = "missing.ini";
        try
        {
            // Even an empty Params table makes Parse read the ini, and the missing file surfaces
            // as FileNotFoundException; Assert.Throws accepts only that exact type, not a
            // subclass.
            Assert.Throws<FileNotFoundException>(() => new ConfigParam().Parse("Params = {}"));
        }
        finally
        {
            ConfigParam.LayerTechicIniFilePath = shipped;
        }
    }

    [Fact]
    public void PunchLevelsEnableTheirStages()
    {
        // The level setters run one after another on the same object, so each step also checks
        // that the earlier level's stages are switched off: NoPunchEnable clears all three and
        // PunchEnable, OneLevelEnable leaves only the first, TwoLevelEnable the first two.
        var binding = new BindingParam();

        binding.ThreeLevelEnable = true;
        Assert.True(binding.FirstPunchEnable && binding.SecondPunchEnable && binding.ThirdPunchEnable);

        binding.NoPunchEnable = true;
        Assert.False(binding.FirstPunchEnable || binding.SecondPunchEnable || binding.ThirdPunchEnable);
        Assert.False(binding.PunchEnable);

        binding.OneLevelEnable = true;
        Assert.True(binding.FirstPunchEnable);
        Assert.False(binding.SecondPunchEnable || binding.ThirdPunchEnable);

        binding.TwoLevelEnable = true;
        Assert.True(binding.FirstPunchEnable && binding.SecondPunchEnable);
        Assert.False(binding.ThirdPunchEnable);
    }
}
