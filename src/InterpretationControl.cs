/*
 * A Windows Forms control, exposed to COM, in which the user splits the total sA of the selected
 * region among the survey's species. Each list row has two editors, a percentage slider and an
 * absolute number box, and they are kept in step through the owner's totalSa. AcquireServices must
 * run before Start, because Start needs the parameter server and the survey and region managers.
 * Start subscribes to channel, axis and region-list notifications, builds the rows, and loads the
 * selected region. Each edit refreshes the totals and writes the nonzero percentages back to the
 * region. Changing region clears the rows and reads them back from the new region. LoadState and
 * SaveState store the host window's position as thousandths of the primary screen.
 */
namespace Lornevia.EchoSounderViews.SounderViewForms
{
	using System;
	using System.Collections;
	using System.Linq;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	using Lornevia.CommonAndInterfaces.ManagedInterfaces;
	using Lornevia.CommonAndInterfaces.Interop.Object;
	using Lornevia.CommonAndInterfaces.Interop.SurveyManagement;
	using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;
	using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
	using Lornevia.CommonAndInterfaces.Interop.PersistState;
	using Lornevia.CommonAndInterfaces.Utility;
	using Lornevia.CommonAndInterfaces.Utility.Logging;
	using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
	using Lornevia.CommonAndInterfaces.Interop.Parameter2;
	using Lornevia.CommonAndInterfaces.Interop.RegionManagement;
	using Lornevia.CommonAndInterfaces.Interop.ScreenManagement;
	using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
	using Lornevia.CommonAndInterfaces.Interop.EK60;
	using Lornevia.CommonAndInterfaces.Interop;
	using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
	using System.Text;
	using Lornevia.CommonAndInterfaces.Interop.Parameter;


	/// <summary>
	/// Control class.
	/// </summary>
	[ProgId("Lornevia.EchoSounderViews.SounderViewForms.InterpretationViewControl")]
	[Guid("419C2FCB-EC59-4041-923F-AE33A03321EB")]
	[ComVisible(true)]
	public partial class InterpretationControl : System.Windows.Forms.UserControl, ISurveyDatabaseChangeObserver, IObjectRunControl, IPersistState
	{
        /// <summary>
        /// LoadState and SaveState use this to walk up from this control's window handle to the
        /// host windows around it.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint = "GetParent", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern System.IntPtr GetParent(System.IntPtr hWnd);

        /// <summary>
        /// Used only by LoadState, to move and size the grandparent window of this control.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint = "SetWindowPos", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool SetWindowPos(System.IntPtr hWnd, System.IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint flag);

        /// <summary>
        /// Gives the screen origin of the third ancestor window, so LoadState can turn screen
        /// coordinates into coordinates relative to that window.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("user32.dll", EntryPoint = "ClientToScreen", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern bool ClientToScreen(System.IntPtr hWnd, out System.Drawing.Point point);

        /// <summary>
        /// The prefix passed to paramSet.Subscribe when the three parameter proxies are connected.
        /// </summary>
        private string serverApplicationPrefix = "Local";
        private ISurveyManager surveyManager;
        private ISurveyDatabaseManager databaseManager;
        private GlacialComponents.Controls.GlacialList glacialList1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label labelTotalsA;
		private System.Windows.Forms.Label labelAssignedsA;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelAssignedsARel;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonDown;
        private System.Windows.Forms.Button buttonUp;
        private System.Windows.Forms.Label labelBubbleCorrection;
        private System.Windows.Forms.Label label4;
        private IRegionManager regionManager;
        /// <summary>
        /// The region whose sA is shown and edited. It stays null until a region is selected or
        /// announced. SetNewRegion(null) keeps the current value.
        /// </summary>
        private IIntegrationRegion currentRegion;
        private IScreenManager screenManager;
        private IParameterServer parameterServer;
        private ParameterProxySet paramSet;
        /// <summary>
        /// This and the next two proxies are bound to their parameter paths in
        /// InitializeParameters. They only raise events after Subscribe.
        /// </summary>
        private StringParameterProxy currentChannel = new StringParameterProxy();
        private IntParameterProxy horizontalAxis = new IntParameterProxy();
        private IntParameterProxy regionList = new IntParameterProxy();
        /// <summary>
        /// Set by CurrentChannelChanged. It is also used in the control's title.
        /// </summary>
        private string channelID;
        /// <summary>
        /// Chooses which axis extension SetNewRegion reads. It keeps the enum's default value until
        /// a notification that is not an initial one arrives.
        /// </summary>
        private enumViewAxis horizontalAxisEnum;
        /// <summary>
        /// Holds one SpeciesAssignmentInfo per survey species, in the order Initialize sorted them.
        /// The up and down buttons swap only the list items, never this order.
        /// </summary>
        private System.Collections.ArrayList speciesAssignments = new ArrayList();
        /// <summary>
        /// The selected region's total sA, read in SetNewRegion. Every conversion between a
        /// percentage and an absolute value divides by it or multiplies by it.
        /// </summary>
        private double totalSa;
        /// <summary>
        /// The sum of absValue over all rows, refreshed by UpdateAssignmentSummary. The editors use
        /// it to cap increases at the unassigned remainder.
        /// </summary>
        private double assignedSa;
        /// <summary>
        /// When set, Stop tells it that the form closed. ReleaseServices clears it.
        /// </summary>
        private IFormOwner2 owner;
        private System.ComponentModel.Container components = null;
		
		public InterpretationControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region SpeciesAssignmentInfo

        /// <summary>
        /// One list row. It stores the absolute assignment and keeps the slider, which shows a
        /// percentage of owner.totalSa, and the number box consistent with it.
        /// </summary>
        private class SpeciesAssignmentInfo
        {
            /// <summary>
            /// The assignment starts at 0. The editors do not exist until the Item property is set.
            /// </summary>
            public SpeciesAssignmentInfo(ISpecies s, InterpretationControl o, int sp, int so)
            {
                species = s;
                owner = o;
                sortOrder = so;
                speciesPurpose = sp;
                absAssignment = 0;
            }

            public GlacialComponents.Controls.GLItem Item
            {
                // Creates new editors and event hookups each time it is assigned: the slider goes
                // in subitem 2, the number box in subitem 3, and subitem 1 shows the purpose. Any
                // exception here is swallowed, which can leave the editors unset.
                set 
                {
                    try
                    {
                        item = value;
                        control = new UserControl1();
                        control.Value = 0;
                        control.Tag = this;
                        control.ValueChangedEvent += new UserControl1.ValueChangedEventHandler(this.AssignmentChangedEventHandler);
                        item.SubItems[2].Control = control;
                        item.SubItems[2].BackColor = Color.LightGray;

                        item.SubItems[1].Text = speciesPurpose.ToString();
                        item.SubItems[1].BackColor = Color.LightGray;

                        edit = new System.Windows.Forms.NumericUpDown();
                        edit.Value = 0;
                        edit.Maximum = new System.Decimal(new int[] {
                                                              -1,
                                                              -1,
                                                              -1,
                                                              0});
                        edit.Tag = this;
                        edit.ValueChanged += new System.EventHandler(this.abs_ValueChanged);
                        item.SubItems[3].Control = edit;
                        item.SubItems[3].BackColor = Color.LightGray;
                    }
                    catch (Exception)
                    {
                    }
                } 
                get { return item; }
            }
            public int SortOrder
            {
                get { return sortOrder; }
                set { sortOrder = value; }
            }
            public int SpeciesPurpose
            {
                get { return speciesPurpose; }
                set { speciesPurpose = value; }
            }
            public string CommonName
            {
                get { return species.CommonName; }
            }
            /// <summary>
            /// The getter returns the slider's percentage. The setter also derives the absolute
            /// value: with totalSa 2000, a value of 25 gives 2000*25/100 = 500 in the box. If
            /// writing the box throws, absAssignment falls back to 0 while the slider keeps the
            /// value.
            /// </summary>
            public float relValue
            {
                get { return control.Value; }
                set
                {
                    try
                    {
                        control.Value = value;
                        absAssignment = owner.totalSa * value / 100;
                        edit.Value = (decimal)absAssignment;
                    }
                    catch (Exception)
                    {
                        absAssignment = 0;
                    }
                }
            }
            /// <summary>
            /// The setter writes the box and converts to a whole-number percentage by truncation.
            /// With totalSa 2000, a value of 333 gives 16.65, so the slider shows 16.
            /// </summary>
            public double absValue
            {
                get { return absAssignment; }
                set
                {
                    try
                    {
                        absAssignment = value;
                        edit.Value = (decimal)absAssignment;
                        int val = (int)((absAssignment * 100) / owner.totalSa);
                        control.Value = val;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            public int SpeciesID
            {
                get { return species.SpeciesCode; }
            }
            /// <summary>
            /// Runs when the slider moves. owner.assignedSa still holds the sum before this move,
            /// because the sum is refreshed only afterwards by NotifyAssignmentChanged. Example:
            /// total 1000, assigned 800 of which this row holds 100, slider moved to 50%. The new
            /// value is 500, and the increase of 400 exceeds the 200 unassigned, so the row gets
            /// 100+200 = 300 and the slider snaps to 30.
            /// </summary>
            public void AssignmentChangedEventHandler(object sender, System.EventArgs args)
            {
                try
                {
                    double newVal = owner.totalSa * control.Value / 100;
                    // limit possible increases in assigned sa to total of unassigned.
                    if ((newVal > absAssignment) && ((newVal - absAssignment) > (owner.totalSa - owner.assignedSa)))
                    {
                        absAssignment += owner.totalSa - owner.assignedSa;
                        float relval = (float)(absAssignment * 100 / owner.totalSa);
                        control.Value = relval;
                    }
                    else
                    {
                        absAssignment = owner.totalSa * control.Value / 100;
                    }
                    edit.Value = (decimal)absAssignment;
                    // Recomputes assignedSa and the labels, then writes all rows to the region.
                    owner.NotifyAssignmentChanged(this);
                }
                catch (Exception)
                {
                    // On any failure the slider is put back to 0.
                    control.Value = 0;
                }
            }
            /// <summary>
            /// Runs when the number box changes. It applies the same cap as the slider handler,
            /// measured in absolute sA instead of a percentage.
            /// </summary>
            private void abs_ValueChanged(object sender, System.EventArgs e)
            {
                try
                {
                    // Don't do anything unless we actually changed this item with the mouse
                    if (!edit.Focused)
                        return;

                    double newVal = (double)edit.Value;
                    // limit possible increases in assigned sa to total of unassigned.
                    if ((newVal > absAssignment) && ((newVal - absAssignment) > (owner.totalSa - owner.assignedSa)))
                    {
                        absAssignment += owner.totalSa - owner.assignedSa;
                        edit.Value = (decimal)absAssignment;
                    }
                    else
                    {
                        absAssignment = (double)edit.Value;
                    }
                    // Converts back to a percentage for the slider. For example, 300 of a total of
                    // 1000 gives 30.
                    float relval = (float)(absAssignment * 100 / owner.totalSa);
                    control.Value = relval;
                    owner.NotifyAssignmentChanged(this);
                }
                catch (Exception)
                {
                }
            }
            private ISpecies species;
            private GlacialComponents.Controls.GLItem item;
            private UserControl1 control;
            private InterpretationControl owner;
            private System.Windows.Forms.NumericUpDown edit;
            private double absAssignment;
            private int sortOrder;
            private int speciesPurpose;
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InterpretationControl));
            GlacialComponents.Controls.GLColumn glColumn1 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn2 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn3 = new GlacialComponents.Controls.GLColumn();
            GlacialComponents.Controls.GLColumn glColumn4 = new GlacialComponents.Controls.GLColumn();
            this.glacialList1 = new GlacialComponents.Controls.GlacialList();
            this.buttonDown = new System.Windows.Forms.Button();
            this.buttonUp = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.labelBubbleCorrection = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.labelAssignedsARel = new System.Windows.Forms.Label();
            this.labelAssignedsA = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.labelTotalsA = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // glacialList1
            // 
            this.glacialList1.AllowColumnResize = true;
            this.glacialList1.AllowMultiselect = false;
            this.glacialList1.AlternateBackground = System.Drawing.Color.DarkGreen;
            this.glacialList1.AlternatingColors = false;
            resources.ApplyResources(this.glacialList1, "glacialList1");
            this.glacialList1.AutoHeight = false;
            this.glacialList1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            glColumn1.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn1.ActiveControlItems")));
            glColumn1.CheckBoxes = false;
            glColumn1.ImageIndex = -1;
            glColumn1.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn1.Name = "Column1";
            glColumn1.Parent = this.glacialList1;
            glColumn1.Text = "Species";
            glColumn1.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn1.Width = 100;
            glColumn2.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn2.ActiveControlItems")));
            glColumn2.CheckBoxes = false;
            glColumn2.ImageIndex = -1;
            glColumn2.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn2.Name = "Column1x";
            glColumn2.Parent = this.glacialList1;
            glColumn2.Text = "Purpose";
            glColumn2.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn2.Width = 50;
            glColumn3.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn3.ActiveControlItems")));
            glColumn3.CheckBoxes = false;
            glColumn3.ImageIndex = -1;
            glColumn3.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn3.Name = "Column2";
            glColumn3.Parent = this.glacialList1;
            glColumn3.Text = "sA Assignment";
            glColumn3.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn3.Width = 240;
            glColumn4.ActiveControlItems = ((System.Collections.ArrayList)(resources.GetObject("glColumn4.ActiveControlItems")));
            glColumn4.CheckBoxes = false;
            glColumn4.ImageIndex = -1;
            glColumn4.LastSortState = GlacialComponents.Controls.ColumnSortState.None;
            glColumn4.Name = "Column3";
            glColumn4.Parent = this.glacialList1;
            glColumn4.Text = "Abs";
            glColumn4.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
            glColumn4.Width = 82;
            this.glacialList1.Columns.AddRange(new GlacialComponents.Controls.GLColumn[] {
            glColumn1,
            glColumn2,
            glColumn3,
            glColumn4});
            this.glacialList1.FocusedItem = null;
            this.glacialList1.FullRowSelect = true;
            this.glacialList1.GridColor = System.Drawing.Color.Gray;
            this.glacialList1.GridLines = GlacialComponents.Controls.GLGridLines.glglNone;
            this.glacialList1.GridLineStyle = GlacialComponents.Controls.GLGridLineStyles.glgridDot;
            this.glacialList1.GridTypes = GlacialComponents.Controls.GLGridTypes.gltypeNone;
            this.glacialList1.HeaderHeight = 22;
            this.glacialList1.HeaderStyle = GlacialComponents.Controls.GLHeaderStyles.glheaderFlat;
            this.glacialList1.HeaderVisible = true;
            this.glacialList1.HeaderWordWrap = false;
            this.glacialList1.HotColumnIndex = -1;
            this.glacialList1.HotColumnTracking = false;
            this.glacialList1.HotItemIndex = -1;
            this.glacialList1.HotItemTracking = false;
            this.glacialList1.HotTrackingColor = System.Drawing.Color.LightGray;
            this.glacialList1.ImageList = null;
            this.glacialList1.ItemHeight = 22;
            this.glacialList1.ItemWordWrap = false;
            this.glacialList1.MaxHeight = 17;
            this.glacialList1.Name = "glacialList1";
            this.glacialList1.Selectable = true;
            this.glacialList1.SelectedTextColor = System.Drawing.Color.White;
            this.glacialList1.SelectionColor = System.Drawing.Color.DarkBlue;
            this.glacialList1.ShowBorder = true;
            this.glacialList1.ShowFocusRect = false;
            this.glacialList1.SortIndex = 0;
            this.glacialList1.Sorting = false;
            this.glacialList1.SuperFlatHeaderColor = System.Drawing.Color.White;
            // 
            // buttonDown
            // 
            resources.ApplyResources(this.buttonDown, "buttonDown");
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Click += new System.EventHandler(this.buttonDown_Click);
            // 
            // buttonUp
            // 
            resources.ApplyResources(this.buttonUp, "buttonUp");
            this.buttonUp.Name = "buttonUp";
            this.buttonUp.Click += new System.EventHandler(this.buttonUp_Click);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.labelBubbleCorrection);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.labelAssignedsARel);
            this.groupBox1.Controls.Add(this.labelAssignedsA);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.labelTotalsA);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // labelBubbleCorrection
            // 
            this.labelBubbleCorrection.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labelBubbleCorrection, "labelBubbleCorrection");
            this.labelBubbleCorrection.Name = "labelBubbleCorrection";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // labelAssignedsARel
            // 
            this.labelAssignedsARel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labelAssignedsARel, "labelAssignedsARel");
            this.labelAssignedsARel.Name = "labelAssignedsARel";
            // 
            // labelAssignedsA
            // 
            this.labelAssignedsA.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labelAssignedsA, "labelAssignedsA");
            this.labelAssignedsA.Name = "labelAssignedsA";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // labelTotalsA
            // 
            this.labelTotalsA.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            resources.ApplyResources(this.labelTotalsA, "labelTotalsA");
            this.labelTotalsA.Name = "labelTotalsA";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // InterpretationControl
            // 
            this.Controls.Add(this.glacialList1);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.buttonUp);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.groupBox1);
            this.Name = "InterpretationControl";
            resources.ApplyResources(this, "$this");
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #region Parameter server interface

        /// <summary>
        /// Binds the three proxies to their parameter paths and attaches the handlers before
        /// subscribing with serverApplicationPrefix. srv is the parameter server found in
        /// AcquireServices.
        /// </summary>
        private void InitializeParameters(object srv)
        {
            paramSet = new ParameterProxySet(srv);
            paramSet.Add(currentChannel.Initialize(@"SurveyManager/CurrentChannel"));
            paramSet.Add(horizontalAxis.Initialize(@"SurveyManager/HorizontalAxis"));
            paramSet.Add(regionList.Initialize(@"RegionManager/RegionListChange"));

            currentChannel.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.CurrentChannelChanged);
            horizontalAxis.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(this.HorizontalAxisChanged);
            regionList.AttributeChangeEvent += new ParameterProxy.AttributeChangeEventHandler(this.RegionListChanged);
            paramSet.Subscribe(serverApplicationPrefix);
        }

        /// <summary>
        /// Needs the paramSet created in InitializeParameters, so it is only meaningful after
        /// Start. Stop calls it.
        /// </summary>
        private void TerminateParameters()
        {
            paramSet.Terminate();
        }

        /// <summary>
        /// Lists the survey's species in their stored order, those that the order does not name
        /// after those that it does.
        /// </summary>
        private void Initialize()
        {
            // Both lists are rebuilt from the survey. Rows are appended to glacialList1 without
            // clearing it, so NotifyDatabaseChanged clears the list first.
            speciesAssignments.Clear();
            if (surveyManager == null)
                return;

            Hashtable rows = new Hashtable();
            if (surveyManager.SpeciesSortOrder != null)
            {
                // The stored order has the form "code,position" pairs joined by ';', as
                // GenerateSortOrder writes it. For example, "12,0;7,1" places species 12 before
                // species 7. A malformed pair makes int.Parse throw.
                foreach (string pair in surveyManager.SpeciesSortOrder.Split(';'))
                {
                    string[] codeRow = pair.Split(',');
                    rows[int.Parse(codeRow[0])] = int.Parse(codeRow[1]);
                }
            }
            // A species missing from the stored order gets int.MaxValue and so sorts last. OrderBy
            // is stable, so such species keep the survey's own order among themselves.
            speciesAssignments.AddRange(surveyManager.Species
                .Select(species => new SpeciesAssignmentInfo(species, this, species.Purpose,
                    rows.ContainsKey(species.SpeciesCode) ? (int)rows[species.SpeciesCode] : int.MaxValue))
                .OrderBy(info => info.SortOrder).ToArray());
            foreach (SpeciesAssignmentInfo info in speciesAssignments)
            {
                // Setting Item is what creates the row's slider and number box.
                info.Item = glacialList1.Items.Add(info.CommonName);
            }
        }

        /// <summary>
        /// Stores the order that GenerateSortOrder built, for the next Initialize to read.
        /// </summary>
        private void PersistSortOrder(string sortOrder)
        {
            if (surveyManager != null)
                surveyManager.SpeciesSortOrder = sortOrder;
        }

        /// <summary>
        /// Pairs each species code with its row's current position in glacialList1, taken in
        /// speciesAssignments order. Example: rows with codes 12, 7, 3 after 7 is moved up give
        /// "12,1;7,0;3,2". With no species, the result is null.
        /// </summary>
        private string GenerateSortOrder()
        {
            string result = null;

            foreach (SpeciesAssignmentInfo info in speciesAssignments)
            {
                int index = glacialList1.Items.FindItemIndex(info.Item);
                int id = info.SpeciesID;
                string ss = id.ToString() + "," + index.ToString();
                if (result != null)
                {
                    result += ";";
                }
                result += ss;
            }

            return result;
        }

        /// <summary>
        /// Loads the region the region manager has selected and shows its bubble correction with
        /// two decimals. If that parameter cannot be read, the label shows 0.00. Other failures are
        /// logged and rethrown as COMException.
        /// </summary>
        private void Init()
        {
            try
            {
                if (regionManager == null)
                {
                    MsgLog.LogDebugMessage("InterpretationForm::Start - RegionManager not valid.");
                    return;
                }

                object region = null;
                regionManager.GetSelectedRegion(ref region);
                if (region != null)
                    SetNewRegion(region);

                // Get some stuff from the region manager
                IParameterProvider par = regionManager as IParameterProvider;
                if (par != null)
                {
                    double bubble = 0.0;
                    try
                    {
                        bubble = (double)par.GetParameter("BubbleCorrection");
                    }
                    catch (Exception e)
                    {
                        MsgLog.LogDebugMessage("InterpretationForm::Start - failed to get bubble correction, " + e.Message);
                    }
                    this.labelBubbleCorrection.Text = bubble.ToString("f2");
                }
 	        }
	        catch (Exception exception)
	        {
		        MsgLog.LogDebugMessage("InterpretationForm::Start - Unexpected exception, " + exception.Message);
		        throw new COMException("InterpretationForm::Start - Unexpected exception");
	        }
        }

        public void CurrentChannelChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // Notifications of type INITIAL_CHANGE are ignored by all three handlers.
            if (args.changeType == ParameterProxy.ChangeType.INITIAL_CHANGE)
                return;

            // A non-empty channel puts the channel in the title and reloads the assignment of the
            // current region. The assignment is not reloaded for another region.
            channelID = args.parameterValue.ToString();
            if (channelID != null && channelID.Length > 0)
            {
                this.Text = "Interpretation, " + channelID;    
                GetAssignmentData();
            }

        }

        public void HorizontalAxisChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.INITIAL_CHANGE)
                return;

            // Parses the integer value as an enumViewAxis. The new axis only takes effect at the
            // next SetNewRegion; the display is not refreshed here.
            horizontalAxisEnum = (enumViewAxis)int.Parse(args.parameterValue.ToString());
        }

        public void RegionListChanged(object sender, ParameterProxy.AttributeChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.INITIAL_CHANGE)
                return;

            // "RegionChange" carries the newly chosen region. If it is the same object as the
            // current one, it is ignored, so the rows are not cleared and reloaded needlessly.
            if (args.attributeName == "RegionChange")
            {
                if (!ReferenceEquals(currentRegion, args.attributeValue))
                    SetNewRegion(args.attributeValue);
            }
            else if (args.attributeName == "RegionsRefresh")
            {
                // SetNewRegion(null) clears the rows and then reloads them from the region already
                // held, because a null argument does not replace currentRegion.
                SetNewRegion(null);
            }
        }

        #endregion


        #region My Handlers

        /// <summary>
        /// Refreshes assignedSa before the next edit's cap check reads it, then pushes every row to
        /// the region.
        /// </summary>
        private void NotifyAssignmentChanged(SpeciesAssignmentInfo species)
        {
            UpdateAssignmentSummary();
            SetAssignmentData();
        }

        /// <summary>
        /// Example: 300 assigned of 1200 shows "300" and "25.0 %". When totalSa is 0, the
        /// percentage stays 0.0 % instead of being divided out.
        /// </summary>
        private void UpdateAssignmentSummary()
        {
            // Collect assignment sums
            assignedSa = 0.0;
            foreach (SpeciesAssignmentInfo info in speciesAssignments)
            {
                assignedSa += info.absValue;
            }
            this.labelAssignedsA.Text = assignedSa.ToString("f0");
            {
                float relAssign = 0;
                if (totalSa != 0)
                {
                    relAssign = (float)(assignedSa * 100 / totalSa);
                }
                this.labelAssignedsARel.Text = relAssign.ToString("f1") + " %";
            }
        }

        /// <summary>
        /// Builds a two-row array with one column per species. Row 0 holds the species code as a
        /// float and row 1 holds its percentage. Only rows with a nonzero percentage are packed to
        /// the left; the remaining columns stay 0. Example: codes 12, 7, 3 at 30, 0 and 70 give the
        /// columns (12,30), (3,70), (0,0).
        /// </summary>
        private void SetAssignmentData()
        {
            if (currentRegion == null)
                return;

            // Put assignment data into region.
            float[,] values = new float[2, speciesAssignments.Count];
            int validItems = 0;
            foreach (SpeciesAssignmentInfo info in speciesAssignments)
            {
                if (info.relValue != 0)
                {
                    values[0, validItems] = info.SpeciesID;
                    values[1, validItems] = info.relValue;
                    validItems += 1;
                }
            }
            currentRegion.SpeciesAssignment = values;
        }

        private void GetAssignmentData()
        {
            if (currentRegion == null)
                return;

            // Get assignment data from region.
            float[,] values = null;
            try
            {
                values = currentRegion.SpeciesAssignment as float[,];
            }
            catch (Exception)
            {
                // Some region types doesn't support this property, only: 
                // Integration: Closed region and Not closed region
            }
            // values.Length counts both rows, so Length/2 is the number of columns. A row whose
            // code is not found keeps its current value.
            if (values != null && values.Length > 0)
            {
                foreach (SpeciesAssignmentInfo info in speciesAssignments)
                {
                    for (int i = 0; i < values.Length / 2; i++)
                    {
                        int id = (int)values[0, i];
                        if (info.SpeciesID == id)
                        {
                            info.relValue = values[1, i];
                            break;
                        }
                    }
                }
            }
            UpdateAssignmentSummary();

            // Set the assignment type
            uint assignType = 0;
            try
            {
                assignType = (uint)(int)currentRegion.GetChannelData((uint)RegionChannelDataType.RVAL_INTERP_FLAGS, null);
                if ((assignType & 1) == 0)
                    SetAssignmentData();
            }
            catch (Exception)
            {
                // The class might not support the assignment type in writing
            }
        }

        /// <summary>
        /// Setting relValue to 0 zeroes each row's slider and number box. It does not refresh
        /// assignedSa.
        /// </summary>
        private void ClearAssignment()
        {
            foreach (SpeciesAssignmentInfo info in speciesAssignments)
            {
                info.relValue = 0;
            }
        }
        #endregion

        #region SetNewRegion
        /// <summary>
        /// A null argument keeps the current region. A non-null object that is not an
        /// IIntegrationRegion sets currentRegion to null, so the rows stay cleared.
        /// </summary>
        private void SetNewRegion(object region)
        {
            ClearAssignment();

            if (region != null)
                currentRegion = region as IIntegrationRegion;

            if (currentRegion != null)
            {
                RegionType regionType = currentRegion.RegionType;

                double result = 0.0;
                // The total sA comes from RVAL_SA_VALUE and is shown rounded to a whole number.
                currentRegion.GetSaValue(ref result, 0, 0, (uint)RegionChannelDataType.RVAL_SA_VALUE);
                totalSa = result;
                labelTotalsA.Text = totalSa.ToString("f0");

                double start = 0, stop = 0;
                object objStart = null, objStop = null;
                DateTime timeStart, timeStop;
                if (enumViewAxis.VA_TIME != this.horizontalAxisEnum)
                {
                    // Reads the time extension first when the axis is not time. The GetExtension
                    // call below then overwrites objStart and objStop with the chosen axis's
                    // extension.
                    currentRegion.GetExtension((uint)enumViewAxis.VA_TIME, ref objStart, ref objStop, ref start, ref stop);
                    Int64 iTimeStart = Convert.ToInt64(objStart);
                    // The region's value is multiplied by 10000 to turn milliseconds into the
                    // 100-nanosecond units that DateTime.FromFileTime takes.
                    timeStart = DateTime.FromFileTime(iTimeStart * 10000);
                    timeStart = TimeZone.CurrentTimeZone.ToLocalTime(timeStart);
                }

                // Get extension in other mode
                currentRegion.GetExtension((uint)horizontalAxisEnum, ref objStart, ref objStop, ref start, ref stop);
                
                string timeStartString = "";
                string timeStopString = "";
                // Formats the extension for each axis. For pings, 37 becomes "Ping0037". For
                // distance, 12.34 becomes "12.3 nmi". The casts unbox, so objStart and objStop
                // must hold exactly a uint or a double, otherwise an InvalidCastException is
                // thrown.
                switch (horizontalAxisEnum)
                {
                    case enumViewAxis.VA_TIME:
                        
                        if (objStart != null)
                        {
                            Int64 iTimeStart = Convert.ToInt64(objStart);
                            timeStart = DateTime.FromFileTime(iTimeStart * 10000);
                            timeStart = TimeZone.CurrentTimeZone.ToLocalTime(timeStart);
                        }
                        if (objStop != null)
                        {
                            Int64 iTimeStop = Convert.ToInt64(objStop);
                            timeStop = DateTime.FromFileTime(iTimeStop * 10000);
                            timeStop = TimeZone.CurrentTimeZone.ToLocalTime(timeStop);
                            timeStopString = timeStop.ToLongDateString();
                        }
                        break;

                    case enumViewAxis.VA_PING:
                    case enumViewAxis.VA_PING_INDEX:
                        if (objStart != null)
                        {
                            timeStartString = "Ping" + ((uint)objStart).ToString("D4");
                        }
                        if (objStop != null)
                        {
                            timeStopString = "Ping" + ((uint)objStop).ToString("D4");
                        }
                        break;

                    case enumViewAxis.VA_DISTANCE:
                        if (objStart != null)
                        {
                            double range = (double)objStart;
                            timeStartString = range.ToString("f1") + " nmi";
                        }
                        if (objStop != null)
                        {
                            timeStopString = ((double)objStop).ToString("f1") + " nmi";
                        }
                        break;
               }

                // Runs after totalSa is updated, so the region's stored percentages are converted
                // using the new total.
                GetAssignmentData();
            }
        }
        #endregion

        /// <summary>
        /// Swaps the selected item with the one above it in glacialList1 only, then saves the new
        /// order. The top row, at index 0, cannot move up.
        /// </summary>
        private void buttonUp_Click(object sender, System.EventArgs e)
        {
            if (glacialList1.SelectedItems.Count == 0)
                return;

            int index = glacialList1.Items.FindItemIndex((GlacialComponents.Controls.GLItem)glacialList1.SelectedItems[0]);
            if (index < 1)
                return;

            GlacialComponents.Controls.GLItem item = glacialList1.Items[index - 1];
            glacialList1.Items[index - 1] = glacialList1.Items[index];
            glacialList1.Items[index] = item;
            glacialList1.Refresh();
            PersistSortOrder(GenerateSortOrder());
        }

        /// <summary>
        /// Uses the last selected item. An index above Count-2 means the item is already the last
        /// row.
        /// </summary>
        private void buttonDown_Click(object sender, System.EventArgs e)
        {
            if (glacialList1.SelectedItems.Count == 0)
                return;

            int index = glacialList1.Items.FindItemIndex((GlacialComponents.Controls.GLItem)glacialList1.SelectedItems[glacialList1.SelectedItems.Count-1]);
            if (index > glacialList1.Items.Count-2)
                return;

            GlacialComponents.Controls.GLItem item = glacialList1.Items[index + 1];
            glacialList1.Items[index + 1] = glacialList1.Items[index];
            glacialList1.Items[index] = item;
            glacialList1.Refresh();
            PersistSortOrder(GenerateSortOrder());
        }

        #region ISurveyDatabaseObserver Members

        /// <summary>
        /// Rebuilds the rows from the survey and reloads the selected region, as Start does.
        /// </summary>
        public void NotifyDatabaseChanged(long hint)
        {
            glacialList1.Items.Clear();
            Initialize();
            Init();
        }

        #endregion

        #region IRunControl Members

        public void LoadConfiguration(object pUnkConfigManager)
        {
        }

        /// <summary>
        /// Looks up the five services and registers this control as a database observer, so
        /// NotifyDatabaseChanged is called. The logger is connected last, so MsgLog messages
        /// written earlier in this method depend on its prior state. Failures are logged and
        /// rethrown as COMException.
        /// </summary>
        void IObjectRunControl.AcquireServices(object pUnkRunContext)
        {
            try
            {
                ServiceLocator locator = new ServiceLocator(pUnkRunContext);
                surveyManager = locator.LocateService(typeof(ISurveyManager)) as ISurveyManager;
                databaseManager = locator.LocateService(typeof(ISurveyDatabaseManager)) as ISurveyDatabaseManager;
                parameterServer = locator.LocateService(typeof(IParameterServer)) as IParameterServer;
                screenManager = locator.LocateService(typeof(IScreenManager)) as IScreenManager;
                regionManager = locator.LocateService(typeof(IRegionManager)) as IRegionManager;

                ISurveyDatabase database = databaseManager as ISurveyDatabase;
                if (database != null)
                    database.AddDatabaseChangeObserver(this, 0);

                // Connect our logging system
                object logger = locator.LocateService(typeof(IStatusMessageSink3));
                if (logger != null)
                {
                    MsgLog.Initialize(logger);
                    MsgLog.LogDebugMessage("InterpretationForm.AcquireServices");
                }
            }
            catch (Exception exception)
            {
                MsgLog.LogDebugMessage("InterpretationForm::AcquireServices - Unexpected exception, " + exception.Message);
                throw new COMException("InterpretationForm::AcquireServices - Unexpected exception");
            }
        }

        /// <summary>
        /// The order matters. The rows must exist before Init runs SetNewRegion, because
        /// GetAssignmentData fills values into existing rows.
        /// </summary>
        void IObjectRunControl.Start()
        {
            try
            {
                InitializeParameters(parameterServer);
                Initialize();
                Init();
            }
            catch (Exception exception)
            {
                MsgLog.LogDebugMessage("InterpretationForm::Start - Unexpected exception, " + exception.Message);
                throw new COMException("InterpretationForm::Start - Unexpected exception");
            }
        }

        /// <summary>
        /// Notifies the owner, ends the parameter subscriptions, and stops the database change
        /// notifications. Failures are rethrown as COMException.
        /// </summary>
        void IObjectRunControl.Stop()
        {
            try
            {
                if (owner != null)
                    owner.NotifyFormClosed(this);

                TerminateParameters();

                ISurveyDatabase database = databaseManager as ISurveyDatabase;
                if (database != null)
                    database.RemoveDatabaseChangeObserver(this);
            }
            catch (Exception exception)
            {
                MsgLog.LogDebugMessage("InterpretationForm::Stop - Unexpected exception, " + exception.Message);
                throw new COMException("InterpretationForm::Stop - Unexpected exception");
            }
        }

        /// <summary>
        /// After this runs, Initialize returns early, because surveyManager is null. Init logs a
        /// message and returns, because regionManager is null.
        /// </summary>
        void IObjectRunControl.ReleaseServices()
        {
            try
            {
                surveyManager = null;
                databaseManager = null;
                parameterServer = null;
                screenManager = null;

                regionManager = null;
                currentRegion = null;
                owner = null;
            }
            catch (Exception exception)
            {
                MsgLog.LogDebugMessage("InterpretationForm::ReleaseServices - Unexpected exception, " + exception.Message);
                throw new COMException("InterpretationForm::ReleaseServices - Unexpected exception");
            }
        }

        #endregion

        #region IStatePersist Members

        /// <summary>
        /// Acts only when bPartialLoad is set. left and top are stored in thousandths of the
        /// primary screen, clamped to 0..980, while width and height are in pixels. Example: left
        /// 500 on a 1920-pixel screen gives 501*1920/1000 = 961, and top 400 on a 1080-pixel screen
        /// gives 401*1080/1000 = 433. When nothing is stored, the defaults 500x267 at 100,400 are
        /// used.
        /// </summary>
        public void LoadState(object pUnkStateContext, bool bPartialLoad, object pIUnkClientsEnum)
        {
            //Do nothing if we do not have a persistency storage to load previusly saved state
            try
            {
                ParamStg paramStg = new ParamStg(pUnkStateContext);
                if (paramStg != null)
                {
                    if (bPartialLoad)
                    {
                        int width = paramStg.GetLongValue("width", 500);
                        int heigth = paramStg.GetLongValue("heigth", 267);
                        int left = paramStg.GetLongValue("left", 100);
                        int top = paramStg.GetLongValue("top", 400);
                        int ScreenWidth = Screen.PrimaryScreen.Bounds.Width;
                        int ScreenHeight = Screen.PrimaryScreen.Bounds.Height;

                        if (top > 980)
                            top = 980;
                        if (top < 0)
                            top = 0;

                        top = (top + 1) * ScreenHeight / 1000;

                        if (left > 980)
                            left = 980;
                        if (left < 0)
                            left = 0;

                        left = (left + 1) * ScreenWidth / 1000;

                        {
                            // set form size and position
                            IntPtr hParent = GetParent(Handle);
                            // The grandparent is the window that gets moved. Its parent's screen
                            // origin is subtracted, because SetWindowPos places a child window in
                            // its parent's client coordinates.
                            IntPtr hParent2 = GetParent(hParent);
                            System.IntPtr desktop = GetParent(hParent2);
                            System.Drawing.Point desktopPos = new System.Drawing.Point(0, 0);
                            if (desktop != System.IntPtr.Zero)
                            {
                                ClientToScreen(desktop, out desktopPos);
                            }
                            if (hParent2 != System.IntPtr.Zero)
                            {
                                SetWindowPos(hParent2, System.IntPtr.Zero, left - desktopPos.X, top - desktopPos.Y, width, heigth, 0x0004 /* SWP_NOZORDER*/ );
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Unlike the run-control methods, state loading only logs failures and never
                // throws.
                System.Text.StringBuilder strb = new System.Text.StringBuilder("InterpretationControl: LoadState caught execption: ");
                strb.Append(exception);
                MsgLog.LogDebugMessage(strb.ToString());
            }
        }

        /// <summary>
        /// Acts only when bPartialSave is set. It writes the host window's position in thousandths
        /// of the primary screen and its size in pixels, the units LoadState reads. Example: left
        /// 961 on a 1920-pixel screen is stored as 961000/1920 = 500.
        /// </summary>
        public void SaveState(object pUnkStateContext, bool bPartialSave, object pIUnkClientsEnum)
        {
            //Do nothing, if we do not have a persistency stream where to store the object state
            try
            {
                IStructuredParameterStorage2 paramStg = pUnkStateContext as IStructuredParameterStorage2;
                if (paramStg != null)
                {
                    //If partial save only store width and height, otherwise store test extra parameters
                    if (bPartialSave)
                    {
                        IntPtr hParent = GetParent(this.Handle);
                        IntPtr hParent2 = GetParent(hParent);
                        if (hParent2 != System.IntPtr.Zero)
                        {
                            Rectangle sRect = Win32Util.GetWindowRect(hParent2);
                            if (sRect.Height <= 24)
                                return; // Do  not store  closed state
                            // Nothing is stored when the window's left or top edge lies beyond 980
                            // thousandths of the screen. That is the same limit LoadState clamps
                            // to.
                            if (((sRect.Left * 1000) / Screen.PrimaryScreen.Bounds.Width) > 980)
                                return;
                            if (((sRect.Top * 1000) / Screen.PrimaryScreen.Bounds.Height) > 980)
                                return;
                            paramStg.SetLongValue("left", (sRect.Left * 1000) / Screen.PrimaryScreen.Bounds.Width);
                            paramStg.SetLongValue("top", (sRect.Top * 1000) / Screen.PrimaryScreen.Bounds.Height);
                            paramStg.SetLongValue("width", sRect.Width);
                            paramStg.SetLongValue("heigth", sRect.Height);
                        }
                        else
                        {
                            // Without a host grandparent, the size and position are derived from
                            // this control's own bounds and screen point, using fixed offsets.
                            paramStg.SetLongValue("width", this.Bounds.Size.Width + 12);
                            paramStg.SetLongValue("heigth", this.Bounds.Size.Height + 31);
                            Point Pos = this.PointToScreen(new System.Drawing.Point(0, 0));
                            if (Pos != null)
                            {
                                paramStg.SetLongValue("left", ((Pos.X - 6) * 1000) / Screen.PrimaryScreen.Bounds.Width);
                                paramStg.SetLongValue("top", ((Pos.Y - 25) * 1000) / Screen.PrimaryScreen.Bounds.Height);
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Save failures are logged, and the method returns without rethrowing.
                System.Text.StringBuilder strb = new System.Text.StringBuilder("InterpretationControl: SaveState caught execption: ");
                strb.Append(exception);
                MsgLog.LogDebugMessage(strb.ToString());
            }
        }

        #endregion
    }
}
