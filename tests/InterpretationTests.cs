/*
 * Runs the same interpretation scenarios against the InterpretationForm window and against the
 * InterpretationControl placed on a plain Form. Each test gets a fresh store with a bubble
 * correction of 1.5, a survey of three species, and a region of 1000 whose Assignment holds
 * species ids in its first row and percentages in its second. Open and Close wrap the two life
 * cycles: the control needs AcquireServices and Start before it is shown, and Stop and
 * ReleaseServices before its form closes. The helpers read the list rows and summary labels, and
 * imitate a user moving a slider or typing an absolute value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GlacialComponents.Controls;
using Lornevia.CommonAndInterfaces.Interop.Object;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RegionManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
using Lornevia.CommonAndInterfaces.Interop.SurveyManagement;
using Lornevia.EchoSounderViews.HostStandIns;
using Lornevia.EchoSounderViews.SounderViewForms;
using Xunit;
using static TestHost;

/// <summary>The interpretation window and the same view embedded as a control, as the host drives them.</summary>
public class InterpretationTests
{
    readonly TestHost host = new TestHost("BubbleCorrection", 1.5);
    readonly Survey survey = new Survey();
    readonly RegionManager regions;
    /// <summary>
    /// Species 1 gets 25 % and species 3 gets 50 %, so with 1000 the rows show 250 and 500 and the
    /// summary shows 750 assigned, 75.0 %.
    /// </summary>
    Region region = new Region(1000) { Assignment = new float[,] { { 1, 3 }, { 25, 50 } } };

    public InterpretationTests()
    {
        survey.Species = new ISpecies[] { new Species(1, "Cod", 1), new Species(2, "Herring", 2), new Species(3, "Mackerel", 1) };
        regions = new RegionManager(host.Store, region);
        host.Integrator.Add(typeof(IParameterServer), host.Store);
        host.Integrator.Add(typeof(IRegionManager), regions);
        host.Integrator.Add(typeof(ISurveyManager), survey);
        host.Integrator.Add(typeof(ISurveyDatabaseManager), survey);
        host.Integrator.Add(typeof(IStatusMessageSink3), new StatusMessageSink(host.Log));
    }

    Control Open(string view)
    {
        if (view == "window")
        {
            InterpretationForm form = new InterpretationForm();
            form.Initialize(new object[] { host.Integrator, null, new FormOwner(host.Log) });
            form.Activate(1);
            return form;
        }
        InterpretationControl control = new InterpretationControl();
        Form window = new Form { ClientSize = control.Size };
        window.Controls.Add(control);
        ((IObjectRunControl)control).AcquireServices(host.Integrator);
        ((IObjectRunControl)control).Start();
        window.Show();
        return control;
    }

    static void Close(Control view)
    {
        if (view is IObjectRunControl)
        {
            ((IObjectRunControl)view).Stop();
            ((IObjectRunControl)view).ReleaseServices();
        }
        view.FindForm().Close();
    }

    static GlacialList List(Control view)
    {
        return Find<GlacialList>(view, "glacialList1");
    }

    /// <summary>Each row as "name purpose percent absolute".</summary>
    static string[] Rows(Control view)
    {
        // The percent is read from the UserControl1 in the third subitem and the absolute value
        // from the NumericUpDown in the fourth.
        return Enumerable.Range(0, List(view).Items.Count).Select(i => List(view).Items[i].SubItems).Select(s => string.Join(" ",
            s[0].Text, s[1].Text, ((UserControl1)s[2].Control).Value, ((NumericUpDown)s[3].Control).Value)).ToArray();
    }

    static string[] Summary(Control view)
    {
        return new[] { "labelTotalsA", "labelAssignedsA", "labelAssignedsARel", "labelBubbleCorrection" }.Select(n => Find<Label>(view, n).Text).ToArray();
    }

    static void MoveSlider(Control view, int row, int percent)
    {
        // Single requires exactly one TrackBar inside the row's slider control.
        TrackBar slider = List(view).Items[row].SubItems[2].Control.Controls.OfType<TrackBar>().Single();
        slider.Value = percent;
        // Setting Value raises only ValueChanged; OnScroll is invoked by reflection so that Scroll
        // handlers run as they would for a user drag.
        typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });
    }

    static void Type(Control view, int row, decimal absolute)
    {
        NumericUpDown edit = (NumericUpDown)List(view).Items[row].SubItems[3].Control;
        edit.Focus();
        edit.Value = absolute;
    }

    static string Split(Region region)
    {
        // Lists the region's columns as id:percent pairs in Assignment column order.
        return string.Join(",", Enumerable.Range(0, region.Assignment.GetLength(1)).Select(i => region.Assignment[0, i] + ":" + region.Assignment[1, i]));
    }

    [Theory]
    [InlineData("window")]
    [InlineData("control")]
    public void OpenListsTheSpeciesInTheStoredOrderWithTheRegionsSplit(string view)
    {
        // Species 3 is placed at position 0; Cod and Herring keep their listing order after it.
        survey.SpeciesSortOrder = "3,0";
        Control v = Open(view);
        Assert.Equal(new[] { "Mackerel 1 50 500", "Cod 1 25 250", "Herring 2 0 0" }, Rows(v));
        Assert.Equal(new[] { "1000", "750", "75.0 %", "1.50" }, Summary(v));
        Close(v);
    }

    [Theory]
    [InlineData("window")]
    [InlineData("control")]
    public void SliderAndTypedValueSplitTheRegionCappedAtTheUnassignedSa(string view)
    {
        Control v = Open(view);
        // With no sort order set, row 1 is Herring; its 10 % adds a third column, ordered as in
        // the list.
        MoveSlider(v, 1, 10);
        Assert.Equal("1:25,2:10,3:50", Split(region));
        // Typing 500 for Cod is capped: 85 % is assigned, leaving 150, so Cod goes from 250 to 400
        // (40 %). Mackerel's slider then cannot pass 50 % because nothing is left unassigned.
        Type(v, 0, 500);
        MoveSlider(v, 2, 80);
        Assert.Equal(new[] { "Cod 1 40 400", "Herring 2 10 100", "Mackerel 1 50 500" }, Rows(v));
        Assert.Equal("1:40,2:10,3:50", Split(region));
        Assert.Equal(new[] { "1000", "1000", "100.0 %", "1.50" }, Summary(v));
        Close(v);
    }

    [Theory]
    [InlineData("window")]
    [InlineData("control")]
    public void UpAndDownMoveTheSelectedRowAndTheNextOpeningShowsTheOrder(string view)
    {
        Control v = Open(view);
        // Mackerel moves up from row 2 and swaps with Herring, and the order is stored as
        // id,position pairs; Cod then moves down from row 0 and swaps with Mackerel.
        List(v).SelectedItems.Add(List(v).Items[2]);
        Click(v, "buttonUp");
        Assert.Equal("1,0;2,2;3,1", survey.SpeciesSortOrder);
        List(v).SelectedItems.Clear();
        List(v).SelectedItems.Add(List(v).Items[0]);
        Click(v, "buttonDown");
        Assert.Equal("1,1;2,2;3,0", survey.SpeciesSortOrder);
        Close(v);
        // A new opening must read the saved order back.
        Assert.Equal(new[] { "Mackerel", "Cod", "Herring" }, Rows(v = Open(view)).Select(r => r.Split(' ')[0]));
        Close(v);
    }

    [Theory]
    [InlineData("window")]
    [InlineData("control")]
    public void HostNotificationsReloadTheView(string view)
    {
        Control v = Open(view);
        // After the channel change the title carries the channel and Herring shows its new 30 %,
        // while Cod and Mackerel keep their earlier shares.
        region.Assignment = new float[,] { { 2 }, { 30 } };
        host.Store.SetValue("Local/SurveyManager/CurrentChannel", "38 kHz");
        Assert.Equal("Interpretation, 38 kHz", v.Text);
        Assert.Equal(new[] { "Cod 1 25 250", "Herring 2 30 300", "Mackerel 1 50 500" }, Rows(v));

        host.Store.SetValue("Local/SurveyManager/HorizontalAxis", 3);
        // RegionsRefresh reads the region afresh, so only Herring's 30 % remains; the region's
        // last two extension axes become 0 and the horizontal axis of 3.
        host.Store.SetAttribute("Local/RegionManager/RegionListChange", "RegionsRefresh", null);
        Assert.Equal(new[] { "Cod 1 0 0", "Herring 2 30 300", "Mackerel 1 0 0" }, Rows(v));
        Assert.Equal(new uint[] { 0, 3 }, region.ExtensionAxes.Skip(region.ExtensionAxes.Count - 2));

        Region next = new Region(500) { Assignment = new float[,] { { 3 }, { 20 } } };
        // RegionChange swaps in the region it carries: 20 % of 500 gives Mackerel 100.
        host.Store.SetAttribute("Local/RegionManager/RegionListChange", "RegionChange", next);
        Assert.Equal(new[] { "Cod 1 0 0", "Herring 2 0 0", "Mackerel 1 20 100" }, Rows(v));
        Assert.Equal("500", Summary(v)[0]);

        // Setting the survey's species notifies the view, which then lists only the new species.
        survey.Species = new ISpecies[] { new Species(4, "Sprat", 3) };
        Assert.Equal(new[] { "Sprat 3 0 0" }, Rows(v));
        Close(v);
    }

    [Theory]
    [InlineData("window")]
    [InlineData("control")]
    public void ARegionsSplitIsSavedAgainOnlyUntilItsInterpretationFlagIsSet(string view)
    {
        // Species 99 is not in the survey, so opening saves a split holding only species 1's 20 %
        // plus zero columns. That save sets InterpretationFlags to 1, after which the same split
        // is left as given.
        region.Assignment = new float[,] { { 99, 1 }, { 10, 20 } };
        Control v = Open(view);
        Assert.Equal("1:20,0:0,0:0", Split(region));
        Close(v);

        region.Assignment = new float[,] { { 99, 1 }, { 10, 20 } };
        Assert.Equal(1, region.InterpretationFlags);
        Close(Open(view));
        Assert.Equal("99:10,1:20", Split(region));
    }

    [Fact]
    public void WindowContextMenuAndHostCalls()
    {
        InterpretationForm form = (InterpretationForm)Open("window");
        // The first context menu item toggles TopMost and its own check mark together.
        MenuItem alwaysOnTop = form.ContextMenu.MenuItems[0];
        alwaysOnTop.PerformClick();
        Assert.True(form.TopMost && alwaysOnTop.Checked);
        alwaysOnTop.PerformClick();
        Assert.False(form.TopMost || alwaysOnTop.Checked);

        form.SendFormToBack();
        form.BringFormToFront();
        // Closing through the host call must notify the owner and drop every survey observer and
        // store subscription.
        form.CloseForm();
        Assert.False(form.Visible);
        Assert.Contains("NotifyFormClosed", host.Log);
        Assert.Empty(survey.Observers);
        Assert.Equal(0, host.Store.SubscriberCount);
    }

    [Fact]
    public void ControlStopEndsTheNoticesAndReleaseDropsTheServices()
    {
        InterpretationControl control = (InterpretationControl)Open("control");
        IObjectRunControl run = control;
        // After Stop no notices arrive, so a channel change leaves the title as it was.
        run.Stop();
        Assert.Equal(0, host.Store.SubscriberCount);
        Assert.Empty(survey.Observers);
        host.Store.SetValue("Local/SurveyManager/CurrentChannel", "38 kHz");
        Assert.NotEqual("Interpretation, 38 kHz", control.Text);

        // Once the services are released, Up no longer writes a sort order.
        run.ReleaseServices();
        List(control).SelectedItems.Add(List(control).Items[1]);
        Click(control, "buttonUp");
        Assert.Null(survey.SpeciesSortOrder);
        control.FindForm().Close();
    }

    [Fact]
    public void ControlStateReachesTheWindowPlacementCallsAndLogsTheirFailure()
    {
        InterpretationControl control = (InterpretationControl)Open("control");
        StructuredParameterStorage state = new StructuredParameterStorage();
        state.SetLongValue("width", 600);
        // Both calls fail at a step whose logged text names GetParent; the exceptions are caught
        // and logged, and SaveState writes nothing, so width stays the only key.
        control.LoadState(state, true, null);
        control.SaveState(state, true, null);
        Assert.Contains(host.Log, m => m.StartsWith("LogMessage InterpretationControl: LoadState caught execption") && m.Contains("GetParent"));
        Assert.Contains(host.Log, m => m.StartsWith("LogMessage InterpretationControl: SaveState caught execption") && m.Contains("GetParent"));
        Assert.Equal(new[] { "width" }, state.Values.Keys);
        Close(control);
    }
}
