/*
 * Dialog that lets a user edit echogram display settings: vertical scale lines, tick marks by
 * ping, time or distance, the horizontal distance span and two annotation flags. A host calls
 * Initialize with an array of interfaces. Initialize reads each named parameter from a parameter
 * provider into the controls and records the starting values. The host then calls Activate, which
 * shows the dialog modally unless initialization failed. Apply, which OK also runs, sends the
 * scale settings to the base view as messages and writes the tick, span and annotation parameters
 * back under the same names. Errors in either phase are raised through static events, and an
 * ErrorSink is attached to them only for the length of each call, so the user sees a message box.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;  //Debug
using Lornevia.CommonAndInterfaces;  //ErrorLogger
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.BaseView;
using Lornevia.CommonAndInterfaces.Interop.ScreenManagement;
using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Interop.EKDefinitions;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;




namespace Lornevia.EchoSounderViews.SounderViewForms
{
	/// <summary>
	/// Summary description for BiEchogramForm.
	/// </summary>
    [Guid("EFA14F7B-B919-4e60-9B37-19A13B5FECC1")]
    [ProgId("Lornevia.EchoSounderViews.SounderViewForms.BiEchogramForm")]
    [ComVisible(true)]
    public class BiEchogramForm : System.Windows.Forms.Form,  IFormControl
    {
        /// <summary>
        /// Signature shared by both error events; the argument is the text that ErrorSink shows in
        /// a message box.
        /// </summary>
        public delegate void ErrorDelegate(string mgs);
        private System.ComponentModel.Container components;
        //Imported interfaces 
        private IComponentIntegrator integrator = null;
        /// <summary>
        /// Source and destination of the tick, span and annotation parameters. Initialize reads
        /// them and Apply writes them back under the same string names, so a renamed key must
        /// change in both places.
        /// </summary>
        private IParameterProviderDN world2EViewPP = null;
        /// <summary>
        /// Receives the vertical scale settings as numeric messages in Apply; the shown code never
        /// reads from it.
        /// </summary>
        private IBaseView baseView = null;
        private IParameterProviderDN dataLayerPP = null;
        private IChannelWindowInfo channelWindowInfo = null;
        /// <summary>
        /// Located through the integrator in Initialize; when it is null the Help button does
        /// nothing.
        /// </summary>
        private IHelpMgr helpManager;                           //Required!
        /// <summary>
        /// Its two handlers are attached to the static error events only while Initialize or Apply
        /// runs, and are detached again in their finally blocks.
        /// </summary>
        private ErrorSink sink = new ErrorSink();               //error logger

        //Initial parameters
        private enumTickstype    initTickstype;
        /// <summary>
        /// Updated by the tick radio button handlers and reset to initTickstype at the end of
        /// Initialize, because checking a radio button during loading fires those handlers.
        /// </summary>
        private enumTickstype    currentTickstype;
        private int      initScaleLines;
        private int      initTicksPing;
        private int      initTicksTime;
        private double   initTicksDistance;
        private double   initDistance;
        private bool     initCheckboxScaleline;
        private bool     currentCheckboxScaleline;

        //Error messages
        private static ErrorDelegate initializeErrorHandlers = null;
        /// <summary>
        /// Static, so every instance of the form shares one handler list. Initialize adds the sink
        /// before reading and removes it in finally, which leaves only external subscribers between
        /// calls.
        /// </summary>
        public static event ErrorDelegate ErrorOnInitialize
        {
            add { BiEchogramForm.initializeErrorHandlers += value; }
            remove { BiEchogramForm.initializeErrorHandlers -= value; }
        }
        private static ErrorDelegate updateErrorHandlers = null;
        /// <summary>
        /// Raised by Apply when writing a parameter throws; the sink is subscribed only for the
        /// length of each Apply.
        /// </summary>
        public static event ErrorDelegate ErrorOnUpdate
        {
            add { BiEchogramForm.updateErrorHandlers += value; }
            remove { BiEchogramForm.updateErrorHandlers -= value; }
        }
        /// <summary>
        /// Set when Initialize catches an exception; Activate then returns without showing the
        /// dialog.
        /// </summary>
        bool formError = false;

        string[] scatterStrings = new String[]{"Sp", "Sv", "TS", "Pr", "SpAndTS"};

        private System.Windows.Forms.GroupBox groupBox3;

        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TabControl tabEchogram;
        private System.Windows.Forms.TabPage tabPageLines;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.GroupBox groupBoxScale;
        private System.Windows.Forms.NumericUpDown numericUpDownScaleLines;
        private System.Windows.Forms.CheckBox checkBoxScaleLines;
        private GroupBox groupBoxTicks;
        private RadioButton radioButtonTicksNone;
        private NumericUpDown numericUpDownTicksPing;
        private RadioButton radioButtonTicksPing;
        private NumericUpDown numericUpDownTicksTime;
        private RadioButton radioButtonTicksDistance;
        private NumericUpDown numericUpDownTicksDistance;
        private RadioButton radioButtonTicksTime;
        private TabPage tabPageAxis;
        private NumericUpDown numericUpDownDistance;
        private Label labelView;
        private Label labelDistance;
        private GroupBox groupAnnotation;
        private System.Windows.Forms.CheckBox checkAnnotLine;
        private System.Windows.Forms.CheckBox checkAnnotText;
        private Button OK;

		/// <summary>
		/// Builds the controls only; nothing is loaded until the host calls Initialize.
		/// </summary>
		public BiEchogramForm()
		{
            //
            // Required designer variable.
            //
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Releases the designer container only on an explicit dispose, then lets Form release
            // its child controls and window handle.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BiEchogramForm));
            this.tabEchogram = new System.Windows.Forms.TabControl();
            this.tabPageAxis = new System.Windows.Forms.TabPage();
            this.labelView = new System.Windows.Forms.Label();
            this.numericUpDownDistance = new System.Windows.Forms.NumericUpDown();
            this.labelDistance = new System.Windows.Forms.Label();
            this.tabPageLines = new System.Windows.Forms.TabPage();
            this.groupAnnotation = new System.Windows.Forms.GroupBox();
            this.checkAnnotLine = new System.Windows.Forms.CheckBox();
            this.checkAnnotText = new System.Windows.Forms.CheckBox();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupBoxTicks = new System.Windows.Forms.GroupBox();
            this.radioButtonTicksNone = new System.Windows.Forms.RadioButton();
            this.numericUpDownTicksPing = new System.Windows.Forms.NumericUpDown();
            this.radioButtonTicksPing = new System.Windows.Forms.RadioButton();
            this.numericUpDownTicksTime = new System.Windows.Forms.NumericUpDown();
            this.radioButtonTicksTime = new System.Windows.Forms.RadioButton();
            this.radioButtonTicksDistance = new System.Windows.Forms.RadioButton();
            this.numericUpDownTicksDistance = new System.Windows.Forms.NumericUpDown();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBoxScale = new System.Windows.Forms.GroupBox();
            this.checkBoxScaleLines = new System.Windows.Forms.CheckBox();
            this.numericUpDownScaleLines = new System.Windows.Forms.NumericUpDown();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.OK = new System.Windows.Forms.Button();
            this.tabEchogram.SuspendLayout();
            this.tabPageAxis.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDistance)).BeginInit();
            this.tabPageLines.SuspendLayout();
            this.groupAnnotation.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupBoxTicks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksPing)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksDistance)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBoxScale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownScaleLines)).BeginInit();
            this.SuspendLayout();
            // 
            // tabEchogram
            // 
            this.tabEchogram.Controls.Add(this.tabPageAxis);
            this.tabEchogram.Controls.Add(this.tabPageLines);
            resources.ApplyResources(this.tabEchogram, "tabEchogram");
            this.tabEchogram.Name = "tabEchogram";
            this.tabEchogram.SelectedIndex = 0;
            // 
            // tabPageAxis
            // 
            this.tabPageAxis.Controls.Add(this.labelView);
            this.tabPageAxis.Controls.Add(this.numericUpDownDistance);
            this.tabPageAxis.Controls.Add(this.labelDistance);
            resources.ApplyResources(this.tabPageAxis, "tabPageAxis");
            this.tabPageAxis.Name = "tabPageAxis";
            // 
            // labelView
            // 
            resources.ApplyResources(this.labelView, "labelView");
            this.labelView.Name = "labelView";
            // 
            // numericUpDownDistance
            // 
            this.numericUpDownDistance.DecimalPlaces = 2;
            this.numericUpDownDistance.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            resources.ApplyResources(this.numericUpDownDistance, "numericUpDownDistance");
            this.numericUpDownDistance.Maximum = new decimal(new int[] {
            201,
            0,
            0,
            65536});
            this.numericUpDownDistance.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDownDistance.Name = "numericUpDownDistance";
            this.numericUpDownDistance.Value = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.numericUpDownDistance.ValueChanged += new System.EventHandler(this.numericUpDownDistance_ValueChanged);
            // 
            // labelDistance
            // 
            resources.ApplyResources(this.labelDistance, "labelDistance");
            this.labelDistance.Name = "labelDistance";
            // 
            // tabPageLines
            // 
            this.tabPageLines.Controls.Add(this.groupAnnotation);
            this.tabPageLines.Controls.Add(this.groupBox7);
            this.tabPageLines.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.tabPageLines, "tabPageLines");
            this.tabPageLines.Name = "tabPageLines";
            // 
            // groupAnnotation
            // 
            this.groupAnnotation.Controls.Add(this.checkAnnotLine);
            this.groupAnnotation.Controls.Add(this.checkAnnotText);
            resources.ApplyResources(this.groupAnnotation, "groupAnnotation");
            this.groupAnnotation.Name = "groupAnnotation";
            this.groupAnnotation.TabStop = false;
            // 
            // checkAnnotLine
            // 
            resources.ApplyResources(this.checkAnnotLine, "checkAnnotLine");
            this.checkAnnotLine.Name = "checkAnnotLine";
            this.checkAnnotLine.CheckedChanged += new System.EventHandler(this.checkAnnotation_CheckedChanged);
            // 
            // checkAnnotText
            // 
            resources.ApplyResources(this.checkAnnotText, "checkAnnotText");
            this.checkAnnotText.Name = "checkAnnotText";
            this.checkAnnotText.CheckedChanged += new System.EventHandler(this.checkAnnotation_CheckedChanged);
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.groupBoxTicks);
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
            // 
            // groupBoxTicks
            // 
            this.groupBoxTicks.Controls.Add(this.radioButtonTicksNone);
            this.groupBoxTicks.Controls.Add(this.numericUpDownTicksPing);
            this.groupBoxTicks.Controls.Add(this.radioButtonTicksPing);
            this.groupBoxTicks.Controls.Add(this.numericUpDownTicksTime);
            this.groupBoxTicks.Controls.Add(this.radioButtonTicksTime);
            this.groupBoxTicks.Controls.Add(this.radioButtonTicksDistance);
            this.groupBoxTicks.Controls.Add(this.numericUpDownTicksDistance);
            resources.ApplyResources(this.groupBoxTicks, "groupBoxTicks");
            this.groupBoxTicks.Name = "groupBoxTicks";
            this.groupBoxTicks.TabStop = false;
            // 
            // radioButtonTicksNone
            // 
            resources.ApplyResources(this.radioButtonTicksNone, "radioButtonTicksNone");
            this.radioButtonTicksNone.Name = "radioButtonTicksNone";
            this.radioButtonTicksNone.CheckedChanged += new System.EventHandler(this.radioButtonTicksNone_CheckedChanged);
            // 
            // numericUpDownTicksPing
            // 
            resources.ApplyResources(this.numericUpDownTicksPing, "numericUpDownTicksPing");
            this.numericUpDownTicksPing.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.numericUpDownTicksPing.Name = "numericUpDownTicksPing";
            this.numericUpDownTicksPing.ValueChanged += new System.EventHandler(this.numericUpDownTicksPing_ValueChanged);
            // 
            // radioButtonTicksPing
            // 
            resources.ApplyResources(this.radioButtonTicksPing, "radioButtonTicksPing");
            this.radioButtonTicksPing.Name = "radioButtonTicksPing";
            this.radioButtonTicksPing.CheckedChanged += new System.EventHandler(this.radioButtonTicksPing_CheckedChanged);
            // 
            // numericUpDownTicksTime
            // 
            resources.ApplyResources(this.numericUpDownTicksTime, "numericUpDownTicksTime");
            this.numericUpDownTicksTime.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numericUpDownTicksTime.Name = "numericUpDownTicksTime";
            this.numericUpDownTicksTime.ValueChanged += new System.EventHandler(this.numericUpDownTicksTime_ValueChanged);
            // 
            // radioButtonTicksTime
            // 
            resources.ApplyResources(this.radioButtonTicksTime, "radioButtonTicksTime");
            this.radioButtonTicksTime.Name = "radioButtonTicksTime";
            this.radioButtonTicksTime.CheckedChanged += new System.EventHandler(this.radioButtonTime_CheckedChanged);
            // 
            // radioButtonTicksDistance
            // 
            resources.ApplyResources(this.radioButtonTicksDistance, "radioButtonTicksDistance");
            this.radioButtonTicksDistance.Name = "radioButtonTicksDistance";
            this.radioButtonTicksDistance.CheckedChanged += new System.EventHandler(this.radioButtonTicksDistance_CheckedChanged);
            // 
            // numericUpDownTicksDistance
            // 
            this.numericUpDownTicksDistance.DecimalPlaces = 1;
            this.numericUpDownTicksDistance.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            resources.ApplyResources(this.numericUpDownTicksDistance, "numericUpDownTicksDistance");
            this.numericUpDownTicksDistance.Name = "numericUpDownTicksDistance";
            this.numericUpDownTicksDistance.ValueChanged += new System.EventHandler(this.numericUpDownTicksDistance_ValueChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.groupBoxScale);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // groupBoxScale
            // 
            this.groupBoxScale.Controls.Add(this.checkBoxScaleLines);
            this.groupBoxScale.Controls.Add(this.numericUpDownScaleLines);
            resources.ApplyResources(this.groupBoxScale, "groupBoxScale");
            this.groupBoxScale.Name = "groupBoxScale";
            this.groupBoxScale.TabStop = false;
            // 
            // checkBoxScaleLines
            // 
            resources.ApplyResources(this.checkBoxScaleLines, "checkBoxScaleLines");
            this.checkBoxScaleLines.Name = "checkBoxScaleLines";
            this.checkBoxScaleLines.CheckedChanged += new System.EventHandler(this.checkBoxScaleLines_CheckedChanged);
            // 
            // numericUpDownScaleLines
            // 
            resources.ApplyResources(this.numericUpDownScaleLines, "numericUpDownScaleLines");
            this.numericUpDownScaleLines.Name = "numericUpDownScaleLines";
            this.numericUpDownScaleLines.ValueChanged += new System.EventHandler(this.numericUpDownScaleLines_ValueChanged);
            // 
            // buttonApply
            // 
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Tag = "ek6_para_echogram.html";
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // Cancel
            // 
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.Name = "Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // OK
            // 
            resources.ApplyResources(this.OK, "OK");
            this.OK.Name = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            // 
            // BiEchogramForm
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.tabEchogram);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BiEchogramForm";
            this.ShowInTaskbar = false;
            this.Tag = "wes_echogram.html";
            this.tabEchogram.ResumeLayout(false);
            this.tabPageAxis.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDistance)).EndInit();
            this.tabPageLines.ResumeLayout(false);
            this.groupAnnotation.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupBoxTicks.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksPing)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksDistance)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBoxScale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownScaleLines)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

	
        #region Initialize
        /// <summary>
        /// Expects p to be an object array of at least five elements in a fixed order: integrator,
        /// view parameter provider, base view, data layer provider, channel window info. An element
        /// of the wrong type becomes null through the as casts. A p that is not an array, or a
        /// shorter array, throws; the catch turns that into a message box and sets formError.
        /// </summary>
        public void Initialize(object p)
        {
            try
            {
                object[] ao = p as object[];
                // Subscribed inside the try so that the catch can raise the event and reach the
                // sink. Finally removes it again, and the removal matches because delegates with
                // the same target and method compare equal.
                ErrorOnInitialize += new ErrorDelegate(sink.OnInitializeError);                 //error logger

                integrator = (ao[0] as IComponentIntegrator);
                world2EViewPP = (ao[1] as IParameterProviderDN);
                baseView = (ao[2] as IBaseView);
                dataLayerPP = (ao[3] as IParameterProviderDN);
                channelWindowInfo = (ao[4] as IChannelWindowInfo);

                ServiceLocator integratorLocator = new ServiceLocator(integrator);
                // The as cast yields null when the located service is not an IHelpMgr.
                helpManager = integratorLocator.LocateService(typeof(IHelpMgr)) as IHelpMgr;

                // Parameter reads run only when the integrator, base view and provider are
                // present. Otherwise the controls keep their designer values and no error is
                // raised.
                if(integrator != null && baseView != null && world2EViewPP != null && world2EViewPP != null)
                { 
                    object obj = null;
                    // Passed by ref to each read, which sets it for that read.
                    int status = -20;

                    //Vertical scale
                    //-----------------------------------------------------------
                    world2EViewPP.GetParameter_r("VerticalScale", ref obj, ref status);
                    // A read is used only when status comes back non-negative. obj is reset to
                    // null before each following read.
                    if (status >= 0)
                    {
                        if (obj is Int32)
                        {
                            // Unlike the tick values below, this value gets no range check. A
                            // value outside the control's Minimum..Maximum makes the Value setter
                            // throw, and Initialize then ends in the catch.
                            numericUpDownScaleLines.Value = Convert.ToDecimal(initScaleLines = (Int16)(Int32)obj);

                            // The same stored value also decides the check box. For example, 1500
                            // checks it and enables the spinner, while 800 or exactly 1000 leaves
                            // it unchecked and disables the spinner.
                            if ((int)obj > 1000)
                            {
                                checkBoxScaleLines.Checked = true;
                            }
                            else
                            {
                                checkBoxScaleLines.Checked = false;       
                            }

                            // Recorded after Checked is set, so that the finally block can restore
                            // currentCheckboxScaleline, which the CheckedChanged handler
                            // overwrites.
                            initCheckboxScaleline = checkBoxScaleLines.Checked;
                            if (checkBoxScaleLines.Checked == true)
                            {
                                numericUpDownScaleLines.Enabled = true;   
                            }
                            else
                            {
                                numericUpDownScaleLines.Enabled = false;
                            }
                        }
                    }

                    //Tick status
                    //-----------------------------------------------------------
                    obj = null;
                    world2EViewPP.GetParameter_r("TickStatus", ref obj, ref status);
                    if (status >= 0)
                    {
                        // Unboxes the stored value directly as the enum; a null obj or a boxed
                        // value of a different integral type throws and ends in the catch.
                        enumTickstype action = (enumTickstype)obj;
                        // Setting a radio button here fires its CheckedChanged handler, which
                        // enables Apply and changes currentTickstype; the finally block undoes
                        // both.
                        switch (initTickstype = action)
                        {
                            // A not-set status leaves every radio button unchecked and every tick
                            // spinner in its designer state.
                            case enumTickstype.ENUM_TICKS_NOT_SET:
                                break;
                            case enumTickstype.ENUM_TICKS_SET_TO_NONE:
                                radioButtonTicksNone.Checked = true;
                                break;
                            case enumTickstype.ENUM_TICKS_SET_TO_PING:
                                radioButtonTicksPing.Checked = true;              
                                break;
                            case enumTickstype.ENUM_TICKS_SET_TO_TIME:
                                radioButtonTicksTime.Checked = true;
                                break;
                            case enumTickstype.ENUM_TICKS_SET_TO_DISTANCE:
                                radioButtonTicksDistance.Checked = true;
                                break;
                            // Any value outside the named members is shown and recorded as none,
                            // so Apply later writes none for it.
                            default:
                                radioButtonTicksNone.Checked = true;
                                initTickstype = enumTickstype.ENUM_TICKS_SET_TO_NONE;
                                break;
                        }
                    }

                    //Tick ping number
                    //-----------------------------------------------------------
                    obj = null;
                    world2EViewPP.GetParameter_r("TickPingNumber", ref obj, ref status);
                    if (status >= 0)
                    {
                        if (obj is Int32)
                        {
                            decimal p1 = Convert.ToDecimal(initTicksPing = (Int32)obj);
                            // A stored value outside Minimum..Maximum (10000 from the designer)
                            // falls back to 100.
                            if (p1 >= numericUpDownTicksPing.Minimum && p1 <= numericUpDownTicksPing.Maximum)
                            {
                                numericUpDownTicksPing.Value = p1;
                            }
                            else
                            {
                                numericUpDownTicksPing.Value = 100;
                            }
                            // Read back from the control so that, for example, a stored 20000 is
                            // recorded as 100, the value actually shown.
                            initTicksPing = (int)numericUpDownTicksPing.Value;
                        }
                    }
                    
                    //Tick time number
                    //-----------------------------------------------------------
                    obj = null;
                    world2EViewPP.GetParameter_r("TickTimeNumber", ref obj, ref status);
                    if (status >= 0)
                    {
                        if (obj is Int32)
                        {
                            decimal p2 = Convert.ToDecimal((Int32)obj);
                            if (p2 >= numericUpDownTicksTime.Minimum && p2 <= numericUpDownTicksTime.Maximum)
                            {
                                numericUpDownTicksTime.Value = p2;
                            }
                            else
                            {
                                // Maximum is 1000 from the designer, so a stored 1500 is replaced
                                // by 10 and recorded as 10.
                                numericUpDownTicksTime.Value = 10;
                            }
                            initTicksTime = (int)numericUpDownTicksTime.Value;
                        }
                    }

                    //Tick distance number
                    //-----------------------------------------------------------
                    obj = null;
                    world2EViewPP.GetParameter_r("TickDistanceNumber", ref obj, ref status);
                    if (status >= 0)
                    {
                        if (obj is double)
                        {
                            decimal p3 = Convert.ToDecimal((double)obj);
                            if (p3 >= numericUpDownTicksDistance.Minimum && p3 <= numericUpDownTicksDistance.Maximum)
                            {
                                numericUpDownTicksDistance.Value = p3;
                            }
                            else
                            {
                                // A stored distance outside the control's range is replaced by 10;
                                // the designer gives this control one decimal place and a step of
                                // 0.1.
                                numericUpDownTicksDistance.Value = 10;
                            }
                            initTicksDistance = (double)numericUpDownTicksDistance.Value;
                        }
                    }
                    
                    //Time/Distance span
                    //-----------------------------------------------------------
                    obj = null;
                    world2EViewPP.GetParameter_r("DistanceSpan", ref obj, ref status);
                    if (status >= 0)
                    {
                        if (obj is double)
                        {
                            decimal p3 = Convert.ToDecimal((double)obj);
                            // The designer sets this control to 0.1 through 20.1 in steps of 0.1.
                            // A stored value outside that range falls back to 5.
                            if (p3 >= numericUpDownDistance.Minimum && p3 <= numericUpDownDistance.Maximum)
                            {
                                numericUpDownDistance.Value = p3;
                            }
                            else
                            {
                                numericUpDownDistance.Value = 5;
                            }
                            // Recorded from the control, so a stored 25.0 is recorded as 5 and a
                            // stored 0.35 as 0.35.
                            initDistance = (double)numericUpDownDistance.Value;
                        }
                    }

                    //Annotation text
                    obj = null;
                    world2EViewPP.GetParameter_r("AnnotationText", ref obj, ref status);
                    if (status >= 0)
                    {
                        if (obj is Int32)
                        {
                            // Convert.ToUInt32 throws OverflowException for a negative Int32,
                            // which ends Initialize in the catch; a non-negative value keeps its
                            // bits.
                            UInt32 annotation = Convert.ToUInt32(obj);
                            // Bit 0 drives the text box and bit 8 drives the line box. For
                            // example, 0x101 checks both and 0x100 checks only the line box. Other
                            // bits are ignored here, and Apply does not write them back.
                            checkAnnotText.Checked = (annotation & 0x00000001) > 0;
                            checkAnnotLine.Checked = (annotation & 0x00000100) > 0;
                        }
                    }
                }
            }
            catch
            {
                // Invokes every subscriber, including the sink added at the start, so the user
                // sees a message box plus whatever external handlers do.
                initializeErrorHandlers("Echogram Parameter Error(s)");
                formError = true;
            }
            finally
            {
                // Runs whether or not a read failed. The current fields are reset because the
                // handlers fired during loading changed them, and Apply is disabled because the
                // programmatic value changes enabled it.
                ErrorOnInitialize -= new ErrorDelegate(sink.OnInitializeError);       //error logger
                currentTickstype = initTickstype;
                currentCheckboxScaleline = initCheckboxScaleline;
                buttonApply.Enabled = false;
            }
        }


        #endregion

        #region Activate
        //Activate form
        public uint Activate(int lModeless)
        {
            // The lModeless argument does not change the call: the dialog is shown modally, and
            // only when Initialize succeeded.
            try
            {
                if (formError == false)
                {
                    ShowDialog();
                }

            }
            catch (Exception)
            {
            }

            // Returns 0 in every case, including when the dialog was skipped or threw, so callers
            // cannot tell these apart by the result.
            return 0;
        }
        #endregion

        #region OK button
        /// <summary>
        /// Runs the same write path as Apply, then closes with OK even when that write raised an
        /// update error, because Apply handles its own exceptions.
        /// </summary>
        private void OK_Click(object sender, System.EventArgs e)
        {
            //Apply data
            buttonApply_Click(sender, e);
            
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        #endregion

        #region Apply button
        /// <summary>
        /// Writes every value on each click, not just the ones changed since loading. The scale
        /// settings go to the base view and the rest go to the provider; each part is skipped when
        /// its target is null.
        /// </summary>
        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            // The sink is attached for this click only. Because the event is static, the catch
            // below reaches both the sink and any external subscribers.
            ErrorOnUpdate += new ErrorDelegate(sink.OnUpdateError);     //Error logger
                try
                {
                #region vertical
                //Vertical scale
                //--------------------------------------------
                if (baseView != null)
                {
                    if (checkBoxScaleLines.Checked == true)
                    {
                        // Message number 32981 carries the check box state as 1 or 0 when the
                        // second argument is 0, and the scale line count when the second argument
                        // is 2.
                        baseView.SendMessage(32981, 0, 1);
                    }
                    else
                    {
                        baseView.SendMessage(32981, 0, 0);
                    }

                    // Sent whether or not the check box is checked, so the value of a disabled
                    // spinner still goes to the view.
                    baseView.SendMessage(32981, 2, Convert.ToInt32(numericUpDownScaleLines.Value));
                }
                #endregion
                #region world2EViewPP
                if (world2EViewPP != null)
                {
                    // Written as an int, not as an enumTickstype. The value stays 0
                    // when no radio button is checked, which happens after Initialize read a tick
                    // status of 0.
                    int n = 0;    //int

                    // Tick status
                    if (radioButtonTicksNone.Checked == true)
                    {
                        n = (int)enumTickstype.ENUM_TICKS_SET_TO_NONE;
                    }
                    else if (radioButtonTicksPing.Checked == true)
                    {
                        n = (int)enumTickstype.ENUM_TICKS_SET_TO_PING;
                    }
                    else if (radioButtonTicksTime.Checked == true)
                    {
                        n = (int)enumTickstype.ENUM_TICKS_SET_TO_TIME;
                    }
                    else if (radioButtonTicksDistance.Checked == true)
                    {
                        n = (int)enumTickstype.ENUM_TICKS_SET_TO_DISTANCE;
                    }

                    int ann = 0;
                    if (checkAnnotText.Checked == true)
                    {
                        // The two masks match the bits Initialize tests, so loading and applying
                        // round-trip. Both boxes checked gives 0x101; only the line box gives
                        // 0x100.
                        ann += 0x000001;    //int
                    }
                    if (checkAnnotLine.Checked == true)
                    {
                        ann += 0x000100;    //Int
                    }

                    // Each write overwrites status and it is not read afterwards. Only an
                    // exception reaches the update error event.
                    int status = -20;
                    // A write that throws skips the writes after it, while those already made stay
                    // in effect.
                    world2EViewPP.SetParameter_r("TickStatus", n, ref status);
                    // The decimal-to-Int32 casts drop any fraction; these two spinners have no
                    // decimal places, so their values are whole.
                    world2EViewPP.SetParameter_r("TickPingNumber", (Int32)numericUpDownTicksPing.Value, ref status);
                    world2EViewPP.SetParameter_r("TickTimeNumber", (Int32)numericUpDownTicksTime.Value, ref status);
                    world2EViewPP.SetParameter_r("TickDistanceNumber", (double)numericUpDownTicksDistance.Value, ref status);
                    world2EViewPP.SetParameter_r("DistanceSpan", (double)numericUpDownDistance.Value, ref status);
                    world2EViewPP.SetParameter_r("AnnotationText", ann, ref status);

                }
                #endregion
            }

            catch
            {
                // Raised to the sink attached above; when Apply is clicked directly, the dialog
                // stays open afterwards.
                updateErrorHandlers("Echogram Parameter Update Error(s)");
            }
            finally
            { ErrorOnUpdate -= new ErrorDelegate(sink.OnUpdateError); }
        }
        #endregion

        #region Cancel button
        /// <summary>
        /// Closes without writing anything; values already sent by an earlier Apply stay in effect.
        /// </summary>
        private void Cancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }
        #endregion

        #region Vertical scale check box
        /// <summary>
        /// Keeps the spinner enabled only while the box is checked, matching the state Initialize
        /// sets from the stored value.
        /// </summary>
        private void checkBoxScaleLines_CheckedChanged(object sender, System.EventArgs e)
        {
            if (checkBoxScaleLines.Checked == true)
            {
                numericUpDownScaleLines.Enabled = true;   
            }
            else
            {
                numericUpDownScaleLines.Enabled = false;
            }
            currentCheckboxScaleline = checkBoxScaleLines.Checked;

            //Enable save bottom
            buttonApply.Enabled = true;
        }
        #endregion

        #region Vertical scaleline change
        private void numericUpDownScaleLines_ValueChanged(object sender, System.EventArgs e)
        {
            //Enable save bottom
            buttonApply.Enabled = true;
        }
        #endregion

        #region Radio button Tick none change
        /// <summary>
        /// Runs both when this button becomes checked and when it becomes unchecked. The spinners
        /// change only on checking, but currentTickstype is set in both cases, so its final value
        /// depends on which tick handler runs last.
        /// </summary>
        private void radioButtonTicksNone_CheckedChanged(object sender, System.EventArgs e)
        {
          if (radioButtonTicksNone.Checked == true)
          {
              numericUpDownTicksPing.Enabled = false;
              numericUpDownTicksTime.Enabled = false;
              numericUpDownTicksDistance.Enabled = false;
          }
          currentTickstype = enumTickstype.ENUM_TICKS_SET_TO_NONE;

          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region Radio button Tick ping change
        /// <summary>
        /// When checked, enables only the ping spinner; like the other tick handlers, it also runs
        /// on unchecking.
        /// </summary>
        private void radioButtonTicksPing_CheckedChanged(object sender, System.EventArgs e)
        {
          if (radioButtonTicksPing.Checked == true)
          {
            numericUpDownTicksPing.Enabled = true;
            numericUpDownTicksTime.Enabled = false;
            numericUpDownTicksDistance.Enabled = false;
          }
          currentTickstype = enumTickstype.ENUM_TICKS_SET_TO_PING;

          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region Radio button Tick time change
        /// <summary>
        /// When checked, enables only the time spinner; it is wired to radioButtonTicksTime despite
        /// its name.
        /// </summary>
        private void radioButtonTime_CheckedChanged(object sender, System.EventArgs e)
        {
          if (radioButtonTicksTime.Checked == true)
          {
            numericUpDownTicksPing.Enabled = false;
            numericUpDownTicksTime.Enabled = true;
            numericUpDownTicksDistance.Enabled = false;
          }
          currentTickstype = enumTickstype.ENUM_TICKS_SET_TO_TIME;

          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region Radio button Tick distance change
        /// <summary>
        /// When checked, enables only the distance spinner.
        /// </summary>
        private void radioButtonTicksDistance_CheckedChanged(object sender, System.EventArgs e)
        {
          if (radioButtonTicksDistance.Checked == true)
          {
            numericUpDownTicksPing.Enabled = false;
            numericUpDownTicksTime.Enabled = false;
            numericUpDownTicksDistance.Enabled = true;
          }
          currentTickstype = enumTickstype.ENUM_TICKS_SET_TO_DISTANCE;

          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region numericUpDownTick ping change
        /// <summary>
        /// Each spinner handler only enables Apply; the values are read from the controls when
        /// Apply runs.
        /// </summary>
        private void numericUpDownTicksPing_ValueChanged(object sender, System.EventArgs e)
        {
          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region numericUpDownTick time change
        private void numericUpDownTicksTime_ValueChanged(object sender, System.EventArgs e)
        {
          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region numericUpDownTick distance change
        private void numericUpDownTicksDistance_ValueChanged(object sender, System.EventArgs e)
        {
          //Enable save bottom
          buttonApply.Enabled = true;
        }
        #endregion

        #region Help button
        /// <summary>
        /// Takes the help topic from the Tag of the clicked button, which the designer sets on the
        /// Help button; the form's own Tag is not used here.
        /// </summary>
        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            //Display correct help
            if (helpManager != null)
            {
                helpManager.ShowHelp(this, ((System.Windows.Forms.Button)sender).Tag.ToString());
            }
        }
        #endregion

        private void numericUpDownDistance_ValueChanged(object sender, EventArgs e)
        {
          buttonApply.Enabled = true;
        }

        /// <summary>
        /// Shared by both annotation check boxes; the bits are rebuilt from both boxes when Apply
        /// runs.
        /// </summary>
        private void checkAnnotation_CheckedChanged(object sender, EventArgs e)
        {
            buttonApply.Enabled = true;
        }
    
    }






    // New exception for the BiEchogramForm
    public class BiInitializeException : Exception
    {
        /// <summary>
        /// Passes no message, so it carries the base Exception defaults.
        /// </summary>
        public BiInitializeException()
            : base()
        { }
    }

    // Yet two sinks to log errors for the form
    public class ErrorSink
    {
        /// <summary>
        /// Both handlers show the given text in a message box; the form attaches them to its static
        /// events only while Initialize or Apply runs.
        /// </summary>
        public void OnInitializeError(string s)
        { MessageBox.Show(s); }
        public void OnUpdateError(string s)
        { MessageBox.Show(s); }
    }
}
