/*
 * Checks the grid dialog against the host's parameter store. Each test seeds
 * LineIntegrationDisplay and GridSetting under a source prefix and opens the dialog through Open,
 * which must register the three services in the integrator before Initialize. It then drives the
 * boxes, radio buttons and buttons and compares what was stored. GridSetting is a bit set with one
 * check box per bit, as the theory below pins down. A LineIntegrationDisplay of 1 selects the SL
 * radio button and 0 selects SA.
 */
using System.Linq;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RegionManagement;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.EchoSounderViews.HostStandIns;
using Lornevia.EchoSounderViews.SounderViewForms;
using Xunit;
using static TestHost;

public class GridDialogTests
{
    /// <summary>
    /// Checked reports names in this order, not in the order they were ticked, so every expected
    /// array follows it.
    /// </summary>
    static readonly string[] Boxes = { "checkSurfGrid", "checkSurfaceHorizontal", "checkSurfValues", "checkBottomGrid",
        "checkBottomHorizontal", "checkBotValues", "checkRegionSurf", "checkRegionBott" };

    static BiEchogramGridForm Open(TestHost host, string dataSource = null)
    {
        // The host's store acts as the parameter server, so values the dialog writes can be read
        // back from host.Store.Values.
        host.Integrator.Add(typeof(IParameterServer), host.Store);
        host.Integrator.Add(typeof(IRegionManager), new RegionManager(host.Store, null));
        // Without a name the manager gets null in place of a remote application, and the dialog
        // then uses the Local paths; a name such as Remote1 becomes the prefix instead.
        host.Integrator.Add(typeof(IDataSourceManager), new DataSourceManager(dataSource == null ? null : new RemoteApplication(dataSource)));
        BiEchogramGridForm form = new BiEchogramGridForm();
        form.Initialize(new object[] { host.Integrator });
        return form;
    }

    static string[] Checked(Form f)
    {
        return Boxes.Where(b => Find<CheckBox>(f, b).Checked).ToArray();
    }

    [Fact]
    public void LoadShowsTheDisplayAndTheGridBits()
    {
        // 1 | 16 | 512 | 65536 is 66065, whose four bits check checkSurfGrid, checkSurfValues,
        // checkBottomHorizontal and checkRegionSurf; Apply stays disabled as nothing has changed
        // yet.
        TestHost host = new TestHost("LineIntegrationDisplay", 1, "Local/CalculationManager/GridSetting", 1 | 16 | 512 | 65536);
        Run(Open(host), f =>
        {
            Assert.True(Find<RadioButton>(f, "radioButtonDisplayValuesSL").Checked);
            Assert.Equal(new[] { "checkSurfGrid", "checkSurfValues", "checkBottomHorizontal", "checkRegionSurf" }, Checked(f));
            Assert.False(Find<Button>(f, "buttonApply").Enabled);
        });
    }

    [Fact]
    public void ApplyAndOkWriteGridSettingAndDisplay()
    {
        TestHost host = new TestHost("LineIntegrationDisplay", 1, "Local/CalculationManager/GridSetting", 1);
        Run(Open(host), f =>
        {
            // Ticking the 256 box on top of the stored 1 gives 257 on Apply, and Apply is disabled
            // again once it has written.
            Find<CheckBox>(f, "checkBottomGrid").Checked = true;
            Assert.True(Find<Button>(f, "buttonApply").Enabled);
            Click(f, "buttonApply");
            Assert.Equal(257, host.Store.Values["Local/CalculationManager/GridSetting"]);
            Assert.False(Find<Button>(f, "buttonApply").Enabled);

            // SA with the surf grid cleared makes OK write 256 and a display value of 0.
            Find<RadioButton>(f, "radioButtonDisplayValuesSA").Checked = true;
            Find<CheckBox>(f, "checkSurfGrid").Checked = false;
            Click(f, "OK");
            Assert.False(f.Visible);
        });
        Assert.Equal(new object[] { 256, 0 }, new[] { "Local/CalculationManager/GridSetting", "LineIntegrationDisplay" }.Select(n => host.Store.Values[n]));
    }

    [Fact]
    public void CancelClosesWithoutWriting()
    {
        TestHost host = new TestHost("LineIntegrationDisplay", 0, "Local/CalculationManager/GridSetting", 0);
        Run(Open(host), f =>
        {
            // Cancel must keep both changes made here out of the store.
            Find<CheckBox>(f, "checkRegionBott").Checked = true;
            Find<RadioButton>(f, "radioButtonDisplayValuesSL").Checked = true;
            Click(f, "Cancel");
            Assert.Equal(DialogResult.Cancel, f.DialogResult);
        });
        Assert.Equal(new object[] { 0, 0 }, new[] { "Local/CalculationManager/GridSetting", "LineIntegrationDisplay" }.Select(n => host.Store.Values[n]));
    }

    [Fact]
    public void ClosingAfterAFailedLoadDoesNotThrow()
    {
        // Only GridSetting is stored, so the load fails; Cancel must still close and leave 4097 as
        // it was.
        TestHost host = new TestHost("Local/CalculationManager/GridSetting", 4097);
        Run(Open(host), f => Click(f, "Cancel"));
        Assert.Equal(4097, host.Store.Values["Local/CalculationManager/GridSetting"]);
    }

    [Fact]
    public void HelpAsksTheHelpManagerForItsTopic()
    {
        TestHost host = new TestHost("LineIntegrationDisplay", 0);
        Run(Open(host), f => Click(f, "buttonHelp"));
        Assert.Equal(new[] { "ShowHelp xxx_layout_filtering.html" }, host.Log);
    }

    [Theory]
    [InlineData(1, "checkSurfGrid")]
    [InlineData(2, "checkSurfaceHorizontal")]
    [InlineData(16, "checkSurfValues")]
    [InlineData(256, "checkBottomGrid")]
    [InlineData(512, "checkBottomHorizontal")]
    [InlineData(4096, "checkBotValues")]
    [InlineData(65536, "checkRegionSurf")]
    [InlineData(1048576, "checkRegionBott")]
    public void EachGridBitHasItsOwnBoxBothWays(int bit, string box)
    {
        // Each case stores one bit and expects exactly its box checked; clearing it and applying
        // writes 0, and ticking it again before OK brings the bit back.
        TestHost host = new TestHost("LineIntegrationDisplay", 0, "Local/CalculationManager/GridSetting", bit);
        Run(Open(host), f =>
        {
            Assert.Equal(new[] { box }, Checked(f));
            Find<CheckBox>(f, box).Checked = false;
            Click(f, "buttonApply");
            Assert.Equal(0, host.Store.Values["Local/CalculationManager/GridSetting"]);
            Find<CheckBox>(f, box).Checked = true;
            Click(f, "OK");
        });
        Assert.Equal(bit, host.Store.Values["Local/CalculationManager/GridSetting"]);
    }

    [Fact]
    public void ARemoteDataSourceIsReadAndWrittenUnderItsName()
    {
        // Different values under Local and Remote1 show which path is used: 4096 checks only
        // checkBotValues, and adding checkSurfGrid writes 4097 under Remote1 while Local keeps 0.
        TestHost host = new TestHost("LineIntegrationDisplay", 0, "Local/CalculationManager/GridSetting", 0,
            "Remote1/CalculationManager/GridSetting", 4096);
        Run(Open(host, "Remote1"), f =>
        {
            Assert.Equal(new[] { "checkBotValues" }, Checked(f));
            Find<CheckBox>(f, "checkSurfGrid").Checked = true;
            Click(f, "OK");
        });
        Assert.Equal(new object[] { 0, 4097 }, new[] { "Local", "Remote1" }.Select(s => host.Store.Values[s + "/CalculationManager/GridSetting"]));
    }
}
