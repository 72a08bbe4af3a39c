/*
 * Tests the EchogramForm and BiEchogramForm settings dialogs over a store that EchogramSettings
 * seeds with a full set of values, any of which a test can override. Open picks the dialog by name
 * and initializes it with the host's dialog arguments; the overlays argument is the store, an
 * array of stores or null. The tests check which controls stored values select, and what Apply and
 * OK write and log as SendMessage calls. They also check that Cancel writes and logs nothing, and
 * how unreadable, locked and out-of-range values are handled.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.EchoSounderViews.HostStandIns;
using Lornevia.EchoSounderViews.SounderViewForms;
using Xunit;
using static TestHost;

public class SettingsDialogTests
{
    static TestHost EchogramSettings(params object[] overrides)
    {
        TestHost host = new TestHost("EchogramType", 2, "BottomLine", 1, "VerticalScale", 5, "TickStatus", 2,
            "TickPingNumber", 50, "TickTimeNumber", 20, "TickDistanceNumber", 2.5, "TrawlLines", 1,
            "AnnotationText", 257, "ScatterType", "TS", "CompressionType", 1, "ExpansionType", "Copy", "DistanceSpan", 3.5);
        // Overrides come as name and value pairs; an odd count makes overrides[i + 1] run past the
        // end of the array.
        for (int i = 0; i < overrides.Length; i += 2)
            host.Store.Values[(string)overrides[i]] = overrides[i + 1];
        return host;
    }

    static IFormControl Open(string dialog, TestHost host, object overlays)
    {
        // Any name other than EchogramForm gives a BiEchogramForm.
        IFormControl form = dialog == "EchogramForm" ? (IFormControl)new EchogramForm() : new BiEchogramForm();
        form.Initialize(host.DialogArgs(overlays));
        return form;
    }

    static object Stored(TestHost host, string name)
    {
        return host.Store.Values[name];
    }

    [Fact]
    public void EchogramLoadShowsTheStoredSettings()
    {
        TestHost host = EchogramSettings();
        Run(Open("EchogramForm", host, host.Store), f =>
        {
            // The defaults select: EchogramType 2 the bottom button, BottomLine 1 on, TickStatus 2
            // ping ticks, TrawlLines 1 on, CompressionType 1 peak. AnnotationText 257 sets both
            // the text bit 1 and the line bit 256.
            Assert.True(Find<RadioButton>(f, "radioButtonBottom").Checked);
            Assert.True(Find<RadioButton>(f, "radioButtonBottomLineOn").Checked);
            Assert.Equal(5m, Find<NumericUpDown>(f, "numericUpDownScaleLines").Value);
            Assert.True(Find<RadioButton>(f, "radioButtonTicksPing").Checked);
            Assert.Equal(new[] { 50m, 20m, 2.5m }, new[] { "Ping", "Time", "Distance" }.Select(t => Find<NumericUpDown>(f, "numericUpDownTicks" + t).Value));
            Assert.True(Find<RadioButton>(f, "radioButtonTrawlLinesOn").Checked);
            Assert.True(Find<CheckBox>(f, "checkAnnotText").Checked && Find<CheckBox>(f, "checkAnnotLine").Checked);
            Assert.True(Find<RadioButton>(f, "radioButtonTS").Checked);
            Assert.True(Find<RadioButton>(f, "radioButtonPeak").Checked);
            Assert.True(Find<RadioButton>(f, "radioButtonCopy").Checked);
            Assert.False(Find<Button>(f, "buttonApply").Enabled);
        });
    }

    [Fact]
    public void EchogramApplyAndOkWriteTheChanges()
    {
        TestHost host = EchogramSettings();
        Run(Open("EchogramForm", host, host.Store), f =>
        {
            // These choices are written as EchogramType 1, TickStatus 3, TickTimeNumber 30,
            // ScatterType Sv and CompressionType 0, while ExpansionType stays Copy.
            Find<RadioButton>(f, "radioButtonSurface").Checked = true;
            Find<RadioButton>(f, "radioButtonTicksTime").Checked = true;
            Find<NumericUpDown>(f, "numericUpDownTicksTime").Value = 30;
            Find<RadioButton>(f, "radioButtonSv").Checked = true;
            Find<RadioButton>(f, "radioButtonMean").Checked = true;
            Assert.True(Find<Button>(f, "buttonApply").Enabled);
            Click(f, "buttonApply");
            Assert.Equal(new object[] { 1, 3, 30, "Sv", 0, "Copy" },
                new[] { "EchogramType", "TickStatus", "TickTimeNumber", "ScatterType", "CompressionType", "ExpansionType" }.Select(n => Stored(host, n)));
            // Apply must also log exactly these three host messages, in this order.
            Assert.Equal(new[] { "SendMessage 32982 0 1", "SendMessage 32981 0 0", "SendMessage 32981 2 5" }, host.Log);

            // Clearing the text bit from 257 leaves 256 after OK.
            Find<CheckBox>(f, "checkAnnotText").Checked = false;
            Click(f, "OK");
            Assert.False(f.Visible);
        });
        Assert.Equal(256, Stored(host, "AnnotationText"));
    }

    [Fact]
    public void BiEchogramLoadShowsTheStoredSettings()
    {
        // TickStatus 3 selects time ticks, AnnotationText 1 checks only the text box, and
        // DistanceSpan 3.5 fills numericUpDownDistance, which only this dialog has.
        TestHost host = EchogramSettings("TickStatus", 3, "AnnotationText", 1, "VerticalScale", 4);
        Run(Open("BiEchogramForm", host, null), f =>
        {
            Assert.Equal(3.5m, Find<NumericUpDown>(f, "numericUpDownDistance").Value);
            Assert.True(Find<RadioButton>(f, "radioButtonTicksTime").Checked);
            Assert.Equal(new[] { 50m, 20m, 2.5m }, new[] { "Ping", "Time", "Distance" }.Select(t => Find<NumericUpDown>(f, "numericUpDownTicks" + t).Value));
            Assert.Equal(4m, Find<NumericUpDown>(f, "numericUpDownScaleLines").Value);
            Assert.True(Find<CheckBox>(f, "checkAnnotText").Checked);
            Assert.False(Find<CheckBox>(f, "checkAnnotLine").Checked);
            Assert.False(Find<Button>(f, "buttonApply").Enabled);
        });
    }

    [Fact]
    public void BiEchogramApplyAndOkWriteTheChanges()
    {
        TestHost host = EchogramSettings();
        Run(Open("BiEchogramForm", host, null), f =>
        {
            // Distance ticks are written as TickStatus 4 with a span of 7.5; this dialog logs two
            // messages where EchogramForm logs three.
            Find<RadioButton>(f, "radioButtonTicksDistance").Checked = true;
            Find<NumericUpDown>(f, "numericUpDownDistance").Value = 7.5m;
            Find<CheckBox>(f, "checkBoxScaleLines").Checked = true;
            Click(f, "buttonApply");
            Assert.Equal(new object[] { 4, 7.5 }, new[] { "TickStatus", "DistanceSpan" }.Select(n => Stored(host, n)));
            Assert.Equal(new[] { "SendMessage 32981 0 1", "SendMessage 32981 2 5" }, host.Log);

            // Clearing the line bit from 257 leaves 1.
            Find<CheckBox>(f, "checkAnnotLine").Checked = false;
            Click(f, "OK");
            Assert.False(f.Visible);
        });
        Assert.Equal(1, Stored(host, "AnnotationText"));
    }

    [Theory]
    [InlineData("EchogramForm")]
    [InlineData("BiEchogramForm")]
    public void CancelClosesWithoutWriting(string dialog)
    {
        TestHost host = EchogramSettings();
        // A copy taken before the dialog opens, so it does not change along with the store.
        Dictionary<string, object> before = host.Store.Values.ToDictionary(p => p.Key, p => p.Value);
        Run(Open(dialog, host, host.Store), f =>
        {
            // After Cancel, every stored value must equal the copy and nothing may be logged.
            Find<RadioButton>(f, "radioButtonTicksNone").Checked = true;
            Find<CheckBox>(f, "checkAnnotLine").Checked = false;
            Click(f, "Cancel");
            Assert.False(f.Visible);
        });
        Assert.Equal(before, host.Store.Values);
        Assert.Empty(host.Log);
    }

    [Theory]
    [InlineData("EchogramForm")]
    [InlineData("BiEchogramForm")]
    public void HelpAsksTheHelpManagerForTheButtonsTopic(string dialog)
    {
        TestHost host = EchogramSettings();
        Run(Open(dialog, host, host.Store), f => Click(f, "buttonHelp"));
        // Both dialogs ask for the same help topic.
        Assert.Equal(new[] { "ShowHelp ek6_para_echogram.html" }, host.Log);
    }

    [Fact]
    public void EchogramSettingItCannotReadShowsTheErrorAndNoDialog()
    {
        List<string> errors = new List<string>();
        EchogramForm.ErrorDelegate record = errors.Add;
        // ErrorOnInitialize is static, so the handler is removed right after use to keep it out of
        // other tests.
        EchogramForm.ErrorOnInitialize += record;
        // A TickStatus of text cannot be read as a number: initializing raises the error once with
        // this message and the dialog is not shown.
        TestHost host = EchogramSettings("TickStatus", "text");
        bool shown = true;
        AnsweringMessageBoxes(() => shown = Shows(Open("EchogramForm", host, host.Store)));
        EchogramForm.ErrorOnInitialize -= record;
        Assert.Equal(new[] { "Echogram Parameter Error(s)" }, errors);
        Assert.False(shown);
    }

    [Fact]
    public void BiEchogramSettingItCannotReadShowsTheErrorAndNoDialog()
    {
        List<string> errors = new List<string>();
        BiEchogramForm.ErrorDelegate record = errors.Add;
        BiEchogramForm.ErrorOnInitialize += record;
        TestHost host = EchogramSettings("TickStatus", "text");
        bool shown = true;
        AnsweringMessageBoxes(() => shown = Shows(Open("BiEchogramForm", host, null)));
        BiEchogramForm.ErrorOnInitialize -= record;
        Assert.Equal(new[] { "Echogram Parameter Error(s)" }, errors);
        Assert.False(shown);
    }

    [Fact]
    public void EchogramTypeKeepsItsHighBitsOnApply()
    {
        // 0x32 is 0x30 plus 2, which selects the bottom button; choosing surface replaces only the
        // low part and writes 0x31.
        TestHost host = EchogramSettings("EchogramType", 0x32);
        Run(Open("EchogramForm", host, host.Store), f =>
        {
            Assert.True(Find<RadioButton>(f, "radioButtonBottom").Checked);
            Find<RadioButton>(f, "radioButtonSurface").Checked = true;
            Click(f, "buttonApply");
        });
        Assert.Equal(0x31, Stored(host, "EchogramType"));
    }

    [Fact]
    public void BottomLineLockedAtMinusOneIsNeitherChangeableNorSent()
    {
        // A BottomLine of -1 disables the on button, and OK then logs no message starting with
        // 32982.
        TestHost host = EchogramSettings("BottomLine", -1);
        Run(Open("EchogramForm", host, host.Store), f =>
        {
            Assert.False(Find<RadioButton>(f, "radioButtonBottomLineOn").Enabled);
            Click(f, "OK");
        });
        Assert.DoesNotContain(host.Log, m => m.StartsWith("SendMessage 32982"));
    }

    [Fact]
    public void WithoutBaseViewTheBottomLineGoesToTheViewProvider()
    {
        TestHost host = EchogramSettings("BottomLine", 2);
        object[] args = host.DialogArgs(host.Store);
        // With the third dialog argument cleared, BottomLine 2 selects the white button, and
        // choosing off writes 0 into the store with nothing logged.
        args[2] = null;
        EchogramForm form = new EchogramForm();
        form.Initialize(args);
        Run(form, f =>
        {
            Assert.True(Find<RadioButton>(f, "radioButtonBottomLineWhite").Checked);
            Find<RadioButton>(f, "radioButtonBottomLineOff").Checked = true;
            Click(f, "OK");
        });
        Assert.Equal(0, Stored(host, "BottomLine"));
        Assert.Empty(host.Log);
    }

    [Fact]
    public void EchogramTicksNotSetAreLockedAndLeftAlone()
    {
        // TickStatus 0 disables EchogramForm's tick buttons, and OK leaves the status and tick
        // counts as stored.
        TestHost host = EchogramSettings("TickStatus", 0);
        Run(Open("EchogramForm", host, host.Store), f =>
        {
            Assert.False(Find<RadioButton>(f, "radioButtonTicksPing").Enabled);
            Click(f, "OK");
        });
        Assert.Equal(new object[] { 0, 50, 20 }, new[] { "TickStatus", "TickPingNumber", "TickTimeNumber" }.Select(n => Stored(host, n)));
    }

    [Fact]
    public void BiEchogramTickStatusZeroChecksNoTickAndIsWrittenAsZero()
    {
        // In BiEchogramForm, TickStatus 0 checks no tick button; OK writes the status back as 0
        // and still writes the edited ping count of 60.
        TestHost host = EchogramSettings("TickStatus", 0);
        Run(Open("BiEchogramForm", host, null), f =>
        {
            Assert.DoesNotContain(new[] { "None", "Ping", "Time", "Distance" }, t => Find<RadioButton>(f, "radioButtonTicks" + t).Checked);
            Find<NumericUpDown>(f, "numericUpDownTicksPing").Value = 60;
            Click(f, "OK");
        });
        Assert.Equal(new object[] { 0, 60 }, new[] { "TickStatus", "TickPingNumber" }.Select(n => Stored(host, n)));
    }

    [Theory]
    [InlineData("EchogramForm")]
    [InlineData("BiEchogramForm")]
    public void OutOfRangeValuesFallBack(string dialog)
    {
        // Each value lies just above the maxima kept in the next test, and 5000 is above both time
        // maxima. The boxes show fallbacks of 100, 10 and 10 and a span of 5, not the maxima.
        TestHost host = EchogramSettings("TickPingNumber", 10001, "TickTimeNumber", 5000, "TickDistanceNumber", 100.5, "DistanceSpan", 20.2);
        Run(Open(dialog, host, host.Store), f =>
        {
            Assert.Equal(new[] { 100m, 10m, 10m }, new[] { "Ping", "Time", "Distance" }.Select(t => Find<NumericUpDown>(f, "numericUpDownTicks" + t).Value));
            if (dialog == "BiEchogramForm")
                Assert.Equal(5m, Find<NumericUpDown>(f, "numericUpDownDistance").Value);
        });
    }

    [Theory]
    [InlineData("EchogramForm", 3600)]
    [InlineData("BiEchogramForm", 1000)]
    public void ValuesAtTheMaximumAreKept(string dialog, int timeMaximum)
    {
        // Values at the maxima (10000, 3600 or 1000 depending on the dialog, 100.0, and a span of
        // 20.1) are shown and written back unchanged.
        TestHost host = EchogramSettings("TickPingNumber", 10000, "TickTimeNumber", timeMaximum, "TickDistanceNumber", 100.0, "DistanceSpan", 20.1);
        Run(Open(dialog, host, host.Store), f =>
        {
            Assert.Equal(new[] { 10000m, timeMaximum, 100m }, new[] { "Ping", "Time", "Distance" }.Select(t => Find<NumericUpDown>(f, "numericUpDownTicks" + t).Value));
            Click(f, "OK");
        });
        Assert.Equal(new object[] { 10000, timeMaximum, 100.0 }, new[] { "TickPingNumber", "TickTimeNumber", "TickDistanceNumber" }.Select(n => Stored(host, n)));
        if (dialog == "BiEchogramForm")
            Assert.Equal(20.1, Stored(host, "DistanceSpan"));
    }

    [Theory]
    [InlineData("EchogramForm")]
    [InlineData("BiEchogramForm")]
    public void AnnotationShowsAndWritesOnlyTheTextAndLineBits(string dialog)
    {
        // 0x302 holds the line bit 0x100 but not the text bit 1; OK writes back only 0x100,
        // dropping 0x200 and 0x2.
        TestHost host = EchogramSettings("AnnotationText", 0x302);
        Run(Open(dialog, host, host.Store), f =>
        {
            Assert.False(Find<CheckBox>(f, "checkAnnotText").Checked);
            Assert.True(Find<CheckBox>(f, "checkAnnotLine").Checked);
            Click(f, "OK");
        });
        Assert.Equal(0x100, Stored(host, "AnnotationText"));
    }

    [Fact]
    public void ScatterTypeGoesToEachOverlayOfACollection()
    {
        TestHost host = EchogramSettings();
        // With an array of stores as overlays, OK writes the scatter, expansion and compression
        // settings into each of them.
        ParameterStore[] overlays = { new ParameterStore(), new ParameterStore() };
        Run(Open("EchogramForm", host, overlays), f => Click(f, "OK"));
        Assert.All(overlays, o => Assert.Equal(new object[] { "TS", "Copy", 1 },
            new[] { "ScatterType", "ExpansionType", "CompressionType" }.Select(n => o.Values[n])));
    }

    [Fact]
    public void ScatterTypeGoesToTheDataLayerWhenTheWindowHasNoOverlays()
    {
        TestHost host = EchogramSettings();
        // With no overlays, the scatter type goes to the host store instead.
        Run(Open("EchogramForm", host, null), f =>
        {
            Find<RadioButton>(f, "radioButtonPr").Checked = true;
            Click(f, "OK");
        });
        Assert.Equal("Pr", Stored(host, "ScatterType"));
    }
}
