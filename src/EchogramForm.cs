/*
 * Shows a modal, COM-visible dialog for echogram display settings. Initialize reads the current
 * values from two parameter providers and sets the controls to match. Apply, which OK also runs,
 * reads the controls back and writes them to the base view, the view provider and the overlay
 * providers. Initialize must run before Activate, and Activate shows nothing if Initialize failed.
 * Setting a control in code fires its change handler, so Initialize resets the current values and
 * disables Apply in its finally block, after every control is set. Errors go out through two
 * static events; an error sink is attached to them only while Initialize or Apply runs.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;


using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.EchoSounderViews.SounderViewForms
{
    /// <summary>
    /// Dialog for the echogram display settings.
    /// </summary>
    [ProgId("Lornevia.EchoSounderViews.SounderViewForms.EchogramForm")]
    [Guid("68668686-BA48-4c69-8631-1BBF3FD19F74")]
    [ComVisible(true)]
    public class EchogramForm : System.Windows.Forms.Form, IFormControl
    {
        #region errorhandling
        /// <summary>
        /// Signature of both error notifications; the argument is the message text.
        /// </summary>
        public delegate void ErrorDelegate(string mgs);
        /// <summary>
        /// Static, so it is shared by every instance of the form; Initialize attaches the sink only
        /// for the length of its own call.
        /// </summary>
        static ErrorDelegate m_OnInitializeError;
        static ErrorDelegate m_OnUpdateError;
        /// <summary>
        /// Custom accessors add and remove handlers on the static backing delegate, which the catch
        /// blocks invoke directly.
        /// </summary>
        public static event ErrorDelegate ErrorOnInitialize
        {
            add { m_OnInitializeError += value; }
            remove { m_OnInitializeError -= value; }
        }
        public static event ErrorDelegate ErrorOnUpdate
        {
            add { m_OnUpdateError += value; }
            remove { m_OnUpdateError -= value; }
        }
        /// <summary>
        /// Per-instance receiver for the static error events, attached at the start of Initialize
        /// and Apply and detached in their finally blocks.
        /// </summary>
        private ErrorSink sink = new ErrorSink();

        #endregion

        /// <summary>
        /// Designer container; Dispose releases it when it exists.
        /// </summary>
        private System.ComponentModel.Container components;
        /// <summary>
        /// This and the next four references come from the argument array given to Initialize, in
        /// this order. Each is read with as, so an entry of another type leaves the field null.
        /// </summary>
        private Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator integrator;
        private Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN world2EViewPP;
        /// <summary>
        /// When set, Apply sends the bottom line and vertical scale to it as messages; when null,
        /// the bottom line goes to the view provider instead.
        /// </summary>
        private Lornevia.CommonAndInterfaces.Interop.BaseView.IBaseView baseView;
        private Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN dataLayerPP;
        /// <summary>
        /// Source of the overlays that receive scatter, expansion and compression settings in
        /// Apply.
        /// </summary>
        private Lornevia.CommonAndInterfaces.Interop.ScreenManagement.IChannelWindowInfo channelWindowInfo;
        /// <summary>
        /// Found through a service locator built on the integrator; the help button does nothing
        /// while this is null.
        /// </summary>
        private Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr helpManager;

        /// <summary>
        /// Each setting has an init value, read in Initialize, and a current value. The current
        /// value is copied from the init value when Initialize ends and is then set by the change
        /// handlers.
        /// </summary>
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType initEchogramType;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType currentEchogramType;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine initBottomLine;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine currentBottomLine;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype initTickstype;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype currentTickstype;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines initTrawlLines;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines currentTrawlLines;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype initCompressiontype;
        Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype currentCompressiontype;

        /// <summary>
        /// Held as text, the same form in which the data-layer provider returns and accepts it.
        /// </summary>
        string initExpansiontype;
        string currentExpansiontype;

        /// <summary>
        /// The tick values are stored after any out-of-range fallback, so they match what the
        /// controls show.
        /// </summary>
        int initScaleLines;
        int initTicksPing;
        int initTicksTime;
        double initTicksDistance;

        string initScatter;
        string currentScatter;
        bool initCheckboxScaleline;
        bool currentCheckboxScaleline;

        /// <summary>
        /// Set when Initialize throws; Activate then does not show the dialog.
        /// </summary>
        bool formError = false;

        /// <summary>
        /// Upper bits (mask 0xFFF0) of the EchogramType parameter. Apply writes them back unchanged
        /// and replaces only the low reference nibble.
        /// </summary>
        int echogramType = 0;


        /// <summary>
        /// The ScatterType strings that Initialize recognises; any other string leaves Sv selected.
        /// </summary>
        string[] scatterStrings = new string[5] { "Sp", "Sv", "TS", "Pr", "SpAndTS" };
        /// <summary>
        /// Controls built in InitializeComponent. Radio buttons that share a group box are mutually
        /// exclusive, which is how each setting allows a single choice.
        /// </summary>
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.GroupBox groupBox7;
        private System.Windows.Forms.TabControl tabEchogram;
        private System.Windows.Forms.TabPage tabPageType;
        private System.Windows.Forms.GroupBox groupBoxBackscatter;
        private System.Windows.Forms.GroupBox groupBoxReference;
        private System.Windows.Forms.TabPage tabPageLines;
        private System.Windows.Forms.RadioButton radioButtonPr;
        private System.Windows.Forms.RadioButton radioButtonSv;
        private System.Windows.Forms.RadioButton radioButtonSp;
        private System.Windows.Forms.RadioButton radioButtonTS;
        private System.Windows.Forms.RadioButton radioButtonBottom;
        private System.Windows.Forms.RadioButton radioButtonSurface;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.RadioButton radioButtonBottomLineOn;
        private System.Windows.Forms.RadioButton radioButtonBottomLineOff;
        private System.Windows.Forms.RadioButton radioButtonBottomLineWhite;
        private System.Windows.Forms.RadioButton radioButtonTrawlLinesOff;
        private System.Windows.Forms.RadioButton radioButtonTrawlLinesOn;
        private System.Windows.Forms.RadioButton radioButtonSpAndTS;
        private System.Windows.Forms.GroupBox groupBoxScale;
        private System.Windows.Forms.NumericUpDown numericUpDownScaleLines;
        private System.Windows.Forms.CheckBox checkBoxScaleLines;
        private System.Windows.Forms.GroupBox groupBoxCompression;
        private System.Windows.Forms.RadioButton radioButtonMean;
        private System.Windows.Forms.RadioButton radioButtonPeak;
        private System.Windows.Forms.GroupBox groupBoxExpansion;
        private System.Windows.Forms.RadioButton radioButtonCopy;
        private System.Windows.Forms.RadioButton radioButtonInterpolation;
        private System.Windows.Forms.GroupBox groupBoxTicks;
        private System.Windows.Forms.TabPage tabPagePixels;
        private System.Windows.Forms.RadioButton radioButtonTicksNone;
        private System.Windows.Forms.NumericUpDown numericUpDownTicksPing;
        private System.Windows.Forms.RadioButton radioButtonTicksPing;
        private System.Windows.Forms.NumericUpDown numericUpDownTicksTime;
        private System.Windows.Forms.RadioButton radioButtonTicksDistance;
        private System.Windows.Forms.NumericUpDown numericUpDownTicksDistance;
        private System.Windows.Forms.RadioButton radioButtonTicksTime;
        private System.Windows.Forms.GroupBox groupAnnotation;
        private System.Windows.Forms.CheckBox checkAnnotText;
        private System.Windows.Forms.CheckBox checkAnnotLine;
        private System.Windows.Forms.Button OK;

        /// <summary>
        /// Only builds the controls; no parameter is loaded until Initialize is called.
        /// </summary>
        public EchogramForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Contained components are released only on explicit disposal, not on the finalizer
            // path.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EchogramForm));
            this.tabEchogram = new System.Windows.Forms.TabControl();
            this.tabPageType = new System.Windows.Forms.TabPage();
            this.groupBoxBackscatter = new System.Windows.Forms.GroupBox();
            this.radioButtonPr = new System.Windows.Forms.RadioButton();
            this.radioButtonSv = new System.Windows.Forms.RadioButton();
            this.radioButtonSp = new System.Windows.Forms.RadioButton();
            this.radioButtonTS = new System.Windows.Forms.RadioButton();
            this.radioButtonSpAndTS = new System.Windows.Forms.RadioButton();
            this.groupBoxReference = new System.Windows.Forms.GroupBox();
            this.radioButtonBottom = new System.Windows.Forms.RadioButton();
            this.radioButtonSurface = new System.Windows.Forms.RadioButton();
            this.tabPageLines = new System.Windows.Forms.TabPage();
            this.groupBox7 = new System.Windows.Forms.GroupBox();
            this.groupAnnotation = new System.Windows.Forms.GroupBox();
            this.checkAnnotLine = new System.Windows.Forms.CheckBox();
            this.checkAnnotText = new System.Windows.Forms.CheckBox();
            this.groupBoxTicks = new System.Windows.Forms.GroupBox();
            this.radioButtonTicksNone = new System.Windows.Forms.RadioButton();
            this.numericUpDownTicksPing = new System.Windows.Forms.NumericUpDown();
            this.radioButtonTicksPing = new System.Windows.Forms.RadioButton();
            this.numericUpDownTicksTime = new System.Windows.Forms.NumericUpDown();
            this.radioButtonTicksTime = new System.Windows.Forms.RadioButton();
            this.radioButtonTicksDistance = new System.Windows.Forms.RadioButton();
            this.numericUpDownTicksDistance = new System.Windows.Forms.NumericUpDown();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.radioButtonBottomLineOn = new System.Windows.Forms.RadioButton();
            this.radioButtonBottomLineOff = new System.Windows.Forms.RadioButton();
            this.radioButtonBottomLineWhite = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.radioButtonTrawlLinesOn = new System.Windows.Forms.RadioButton();
            this.radioButtonTrawlLinesOff = new System.Windows.Forms.RadioButton();
            this.groupBoxScale = new System.Windows.Forms.GroupBox();
            this.checkBoxScaleLines = new System.Windows.Forms.CheckBox();
            this.numericUpDownScaleLines = new System.Windows.Forms.NumericUpDown();
            this.tabPagePixels = new System.Windows.Forms.TabPage();
            this.groupBoxCompression = new System.Windows.Forms.GroupBox();
            this.radioButtonPeak = new System.Windows.Forms.RadioButton();
            this.radioButtonMean = new System.Windows.Forms.RadioButton();
            this.groupBoxExpansion = new System.Windows.Forms.GroupBox();
            this.radioButtonCopy = new System.Windows.Forms.RadioButton();
            this.radioButtonInterpolation = new System.Windows.Forms.RadioButton();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.OK = new System.Windows.Forms.Button();
            this.tabEchogram.SuspendLayout();
            this.tabPageType.SuspendLayout();
            this.groupBoxBackscatter.SuspendLayout();
            this.groupBoxReference.SuspendLayout();
            this.tabPageLines.SuspendLayout();
            this.groupBox7.SuspendLayout();
            this.groupAnnotation.SuspendLayout();
            this.groupBoxTicks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksPing)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksTime)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksDistance)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.groupBoxScale.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownScaleLines)).BeginInit();
            this.tabPagePixels.SuspendLayout();
            this.groupBoxCompression.SuspendLayout();
            this.groupBoxExpansion.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabEchogram
            // 
            this.tabEchogram.Controls.Add(this.tabPageType);
            this.tabEchogram.Controls.Add(this.tabPageLines);
            this.tabEchogram.Controls.Add(this.tabPagePixels);
            resources.ApplyResources(this.tabEchogram, "tabEchogram");
            this.tabEchogram.Name = "tabEchogram";
            this.tabEchogram.SelectedIndex = 0;
            // 
            // tabPageType
            // 
            this.tabPageType.Controls.Add(this.groupBoxBackscatter);
            this.tabPageType.Controls.Add(this.groupBoxReference);
            resources.ApplyResources(this.tabPageType, "tabPageType");
            this.tabPageType.Name = "tabPageType";
            // 
            // groupBoxBackscatter
            // 
            this.groupBoxBackscatter.Controls.Add(this.radioButtonPr);
            this.groupBoxBackscatter.Controls.Add(this.radioButtonSv);
            this.groupBoxBackscatter.Controls.Add(this.radioButtonSp);
            this.groupBoxBackscatter.Controls.Add(this.radioButtonTS);
            this.groupBoxBackscatter.Controls.Add(this.radioButtonSpAndTS);
            resources.ApplyResources(this.groupBoxBackscatter, "groupBoxBackscatter");
            this.groupBoxBackscatter.Name = "groupBoxBackscatter";
            this.groupBoxBackscatter.TabStop = false;
            // 
            // radioButtonPr
            // 
            resources.ApplyResources(this.radioButtonPr, "radioButtonPr");
            this.radioButtonPr.Name = "radioButtonPr";
            this.radioButtonPr.CheckedChanged += new System.EventHandler(this.radioButtonPr_CheckedChanged);
            // 
            // radioButtonSv
            // 
            resources.ApplyResources(this.radioButtonSv, "radioButtonSv");
            this.radioButtonSv.Name = "radioButtonSv";
            this.radioButtonSv.CheckedChanged += new System.EventHandler(this.radioButtonSv_CheckedChanged);
            // 
            // radioButtonSp
            // 
            resources.ApplyResources(this.radioButtonSp, "radioButtonSp");
            this.radioButtonSp.Name = "radioButtonSp";
            this.radioButtonSp.CheckedChanged += new System.EventHandler(this.radioButtonSp_CheckedChanged);
            // 
            // radioButtonTS
            // 
            resources.ApplyResources(this.radioButtonTS, "radioButtonTS");
            this.radioButtonTS.Name = "radioButtonTS";
            this.radioButtonTS.CheckedChanged += new System.EventHandler(this.radioButtonTS_CheckedChanged);
            // 
            // radioButtonSpAndTS
            // 
            resources.ApplyResources(this.radioButtonSpAndTS, "radioButtonSpAndTS");
            this.radioButtonSpAndTS.Name = "radioButtonSpAndTS";
            this.radioButtonSpAndTS.CheckedChanged += new System.EventHandler(this.radioButtonSPandTS_CheckedChanged);
            // 
            // groupBoxReference
            // 
            this.groupBoxReference.Controls.Add(this.radioButtonBottom);
            this.groupBoxReference.Controls.Add(this.radioButtonSurface);
            resources.ApplyResources(this.groupBoxReference, "groupBoxReference");
            this.groupBoxReference.Name = "groupBoxReference";
            this.groupBoxReference.TabStop = false;
            // 
            // radioButtonBottom
            // 
            resources.ApplyResources(this.radioButtonBottom, "radioButtonBottom");
            this.radioButtonBottom.Name = "radioButtonBottom";
            this.radioButtonBottom.CheckedChanged += new System.EventHandler(this.radioButtonBottom_CheckedChanged);
            // 
            // radioButtonSurface
            // 
            resources.ApplyResources(this.radioButtonSurface, "radioButtonSurface");
            this.radioButtonSurface.Name = "radioButtonSurface";
            this.radioButtonSurface.CheckedChanged += new System.EventHandler(this.radioButtonSurface_CheckedChanged);
            // 
            // tabPageLines
            // 
            this.tabPageLines.Controls.Add(this.groupBox7);
            this.tabPageLines.Controls.Add(this.groupBox3);
            resources.ApplyResources(this.tabPageLines, "tabPageLines");
            this.tabPageLines.Name = "tabPageLines";
            // 
            // groupBox7
            // 
            this.groupBox7.Controls.Add(this.groupAnnotation);
            this.groupBox7.Controls.Add(this.groupBoxTicks);
            resources.ApplyResources(this.groupBox7, "groupBox7");
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.TabStop = false;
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
            3600,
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
            this.groupBox3.Controls.Add(this.groupBox4);
            this.groupBox3.Controls.Add(this.groupBox5);
            this.groupBox3.Controls.Add(this.groupBoxScale);
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.radioButtonBottomLineOn);
            this.groupBox4.Controls.Add(this.radioButtonBottomLineOff);
            this.groupBox4.Controls.Add(this.radioButtonBottomLineWhite);
            resources.ApplyResources(this.groupBox4, "groupBox4");
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.TabStop = false;
            // 
            // radioButtonBottomLineOn
            // 
            resources.ApplyResources(this.radioButtonBottomLineOn, "radioButtonBottomLineOn");
            this.radioButtonBottomLineOn.Name = "radioButtonBottomLineOn";
            this.radioButtonBottomLineOn.CheckedChanged += new System.EventHandler(this.radioButtonBottomLineOn_CheckedChanged);
            // 
            // radioButtonBottomLineOff
            // 
            resources.ApplyResources(this.radioButtonBottomLineOff, "radioButtonBottomLineOff");
            this.radioButtonBottomLineOff.Name = "radioButtonBottomLineOff";
            this.radioButtonBottomLineOff.CheckedChanged += new System.EventHandler(this.radioButtonBottomLineOff_CheckedChanged);
            // 
            // radioButtonBottomLineWhite
            // 
            resources.ApplyResources(this.radioButtonBottomLineWhite, "radioButtonBottomLineWhite");
            this.radioButtonBottomLineWhite.Name = "radioButtonBottomLineWhite";
            this.radioButtonBottomLineWhite.CheckedChanged += new System.EventHandler(this.radioButtonBottomLineWhite_CheckedChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.radioButtonTrawlLinesOn);
            this.groupBox5.Controls.Add(this.radioButtonTrawlLinesOff);
            resources.ApplyResources(this.groupBox5, "groupBox5");
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.TabStop = false;
            // 
            // radioButtonTrawlLinesOn
            // 
            resources.ApplyResources(this.radioButtonTrawlLinesOn, "radioButtonTrawlLinesOn");
            this.radioButtonTrawlLinesOn.Name = "radioButtonTrawlLinesOn";
            this.radioButtonTrawlLinesOn.CheckedChanged += new System.EventHandler(this.radioButtonTrawlLinesOn_CheckedChanged);
            // 
            // radioButtonTrawlLinesOff
            // 
            resources.ApplyResources(this.radioButtonTrawlLinesOff, "radioButtonTrawlLinesOff");
            this.radioButtonTrawlLinesOff.Name = "radioButtonTrawlLinesOff";
            this.radioButtonTrawlLinesOff.CheckedChanged += new System.EventHandler(this.radioButtonTrawlLinesOff_CheckedChanged);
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
            // tabPagePixels
            // 
            this.tabPagePixels.Controls.Add(this.groupBoxCompression);
            this.tabPagePixels.Controls.Add(this.groupBoxExpansion);
            resources.ApplyResources(this.tabPagePixels, "tabPagePixels");
            this.tabPagePixels.Name = "tabPagePixels";
            // 
            // groupBoxCompression
            // 
            this.groupBoxCompression.Controls.Add(this.radioButtonPeak);
            this.groupBoxCompression.Controls.Add(this.radioButtonMean);
            resources.ApplyResources(this.groupBoxCompression, "groupBoxCompression");
            this.groupBoxCompression.Name = "groupBoxCompression";
            this.groupBoxCompression.TabStop = false;
            // 
            // radioButtonPeak
            // 
            resources.ApplyResources(this.radioButtonPeak, "radioButtonPeak");
            this.radioButtonPeak.Name = "radioButtonPeak";
            this.radioButtonPeak.CheckedChanged += new System.EventHandler(this.radioButtonPeak_CheckedChanged);
            // 
            // radioButtonMean
            // 
            resources.ApplyResources(this.radioButtonMean, "radioButtonMean");
            this.radioButtonMean.Name = "radioButtonMean";
            this.radioButtonMean.CheckedChanged += new System.EventHandler(this.radioButtonMean_CheckedChanged);
            // 
            // groupBoxExpansion
            // 
            this.groupBoxExpansion.Controls.Add(this.radioButtonCopy);
            this.groupBoxExpansion.Controls.Add(this.radioButtonInterpolation);
            resources.ApplyResources(this.groupBoxExpansion, "groupBoxExpansion");
            this.groupBoxExpansion.Name = "groupBoxExpansion";
            this.groupBoxExpansion.TabStop = false;
            // 
            // radioButtonCopy
            // 
            resources.ApplyResources(this.radioButtonCopy, "radioButtonCopy");
            this.radioButtonCopy.Name = "radioButtonCopy";
            this.radioButtonCopy.CheckedChanged += new System.EventHandler(this.radioButtonCopy_CheckedChanged);
            // 
            // radioButtonInterpolation
            // 
            resources.ApplyResources(this.radioButtonInterpolation, "radioButtonInterpolation");
            this.radioButtonInterpolation.Name = "radioButtonInterpolation";
            this.radioButtonInterpolation.CheckedChanged += new System.EventHandler(this.radioButtonInterpolation_CheckedChanged);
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
            // EchogramForm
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
            this.Name = "EchogramForm";
            this.ShowInTaskbar = false;
            this.Tag = "wes_echogram.html";
            this.tabEchogram.ResumeLayout(false);
            this.tabPageType.ResumeLayout(false);
            this.groupBoxBackscatter.ResumeLayout(false);
            this.groupBoxReference.ResumeLayout(false);
            this.tabPageLines.ResumeLayout(false);
            this.groupBox7.ResumeLayout(false);
            this.groupAnnotation.ResumeLayout(false);
            this.groupBoxTicks.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksPing)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksTime)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTicksDistance)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox4.ResumeLayout(false);
            this.groupBox5.ResumeLayout(false);
            this.groupBoxScale.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownScaleLines)).EndInit();
            this.tabPagePixels.ResumeLayout(false);
            this.groupBoxCompression.ResumeLayout(false);
            this.groupBoxExpansion.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion



        #region IViewForm and IFormControl members

        /// <summary>
        /// Expects p to be an object array with at least five entries. Reads each setting in turn,
        /// checks the matching control and falls back to a default on unknown values. Logs a debug
        /// message when a read reports a negative status. Any exception skips the remaining reads
        /// and raises the initialize error.
        /// </summary>
        public void Initialize(Object p)
        {
            try
            {
                // If p is not an object array, args is null and the first index throws into the
                // catch block below.
                Object[] args = p as Object[];
                // Attached before the first step that can throw, so the catch block's call on the
                // static delegate reaches this sink.
                ErrorOnInitialize += sink.OnInitializeError;
                integrator = args[0] as Lornevia.CommonAndInterfaces.Interop.ComponentManagement.IComponentIntegrator;
                world2EViewPP = args[1] as Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN;
                baseView = args[2] as Lornevia.CommonAndInterfaces.Interop.BaseView.IBaseView;
                dataLayerPP = args[3] as Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN;
                channelWindowInfo = args[4] as Lornevia.CommonAndInterfaces.Interop.ScreenManagement.IChannelWindowInfo;
                // The help manager is looked up through the integrator, so it stays null when the
                // integrator is null or offers no such service.
                Lornevia.CommonAndInterfaces.Utility.ServiceLocator serviceLocator = new Lornevia.CommonAndInterfaces.Utility.ServiceLocator(integrator);
                helpManager = serviceLocator.LocateService(typeof(Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr)) as Lornevia.CommonAndInterfaces.Interop.HelpManagement.IHelpMgr;

                // One status variable serves every read; each GetParameter_r call receives it by
                // reference, and the code tests it after the call.
                int status = 0;
                // Without the integrator or the view provider, no setting is read; the init values
                // keep their defaults and the controls keep their designer state.
                if (integrator != null && world2EViewPP != null)
                {
                    #region Echogram Type (SurfaceRef or BottomRef)
                    Object pa = null;
                    if (world2EViewPP != null)
                    {
                        world2EViewPP.GetParameter_r("EchogramType", ref pa, ref status);
                        if (status >= 0)
                        {
                            if (pa is int)
                            {
                                // Splits the parameter. For 0x0021, echogramType keeps 0x0020 and
                                // the reference nibble is 0x1, which is then cast to the enum.
                                echogramType = (int)pa & 0xFFF0;
                                int surfaceOrBottomRef = (int)pa & 0xF;
                                initEchogramType = (Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType)surfaceOrBottomRef;
                                switch (initEchogramType)
                                {
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_SURFACE_REFERENCE:
                                        radioButtonSurface.Checked = true;
                                        break;
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_BOTTOM_REFERENCE:
                                        radioButtonBottom.Checked = true;
                                        break;
                                    // A nibble that matches no known reference selects surface and
                                    // records surface as the init value.
                                    default:
                                        radioButtonSurface.Checked = true;
                                        initEchogramType = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_SURFACE_REFERENCE;
                                        break;
                                }
                            }
                        }
                        else
                            Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read EchogramType");
                    }
                    #endregion


                    #region Bottom line
                    // pa is cleared before each read, so a value left over from the previous
                    // parameter cannot pass the type test if this call leaves pa unset.
                    pa = null;
                    world2EViewPP.GetParameter_r("BottomLine", ref pa, ref status);
                    if (status >= 0)
                    {
                        if (pa is int)
                        {
                            // A value of -1 checks Off and disables all three buttons. Apply tests
                            // radioButtonBottomLineOff.Enabled and writes no bottom line in that
                            // case.
                            if ((int)pa == -1)
                            {

                                radioButtonBottomLineOff.Checked = true;
                                radioButtonBottomLineOff.Enabled = false;
                                radioButtonBottomLineOn.Enabled = false;
                                radioButtonBottomLineWhite.Enabled = false;

                            }
                            else
                            {
                                // Any other value is cast to the enum; one that matches no case is
                                // shown and stored as Off.
                                initBottomLine = (Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine)pa;
                                switch (initBottomLine)
                                {
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEOFF:
                                        radioButtonBottomLineOff.Checked = true;
                                        break;
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEON:
                                        radioButtonBottomLineOn.Checked = true;
                                        break;
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEWHITE:
                                        radioButtonBottomLineWhite.Checked = true;
                                        break;
                                    default:
                                        radioButtonBottomLineOff.Checked = true;
                                        initBottomLine = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEOFF;
                                        break;
                                }
                            }
                        }
                    }
                    else
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read BottomLine");
                    #endregion


                    #region Vertical scale lines
                    pa = null;
                    world2EViewPP.GetParameter_r("VerticalScale", ref pa, ref status);
                    if (status >= 0)
                    {
                        if (pa is int)
                        {
                            // The int is cut to 16 bits before display, so 70000 becomes 4464. No
                            // range check comes first: a value outside the control's
                            // Minimum..Maximum throws from the Value setter and ends Initialize in
                            // the catch block.
                            numericUpDownScaleLines.Value = System.Convert.ToDecimal(initScaleLines = (Int16)((int)pa));
                            // The checkbox follows the raw value: 1001 checks it and 1000 leaves
                            // it unchecked. The numeric field is editable only while the box is
                            // checked.
                            if ((int)pa > 1000)
                            {
                                checkBoxScaleLines.Checked = true;
                            }
                            else
                            {
                                checkBoxScaleLines.Checked = false;
                            }
                            // Stored so the finally block can copy it into the current value.
                            initCheckboxScaleline = checkBoxScaleLines.Checked;
                            if (checkBoxScaleLines.Checked)
                            {
                                numericUpDownScaleLines.Enabled = true;
                            }
                            else
                            {
                                numericUpDownScaleLines.Enabled = false;
                            }
                        }
                    }
                    else
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read VerticalScale");
                    #endregion


                    #region Tick type
                    pa = null;
                    world2EViewPP.GetParameter_r("TickStatus", ref pa, ref status);
                    if (status >= 0)
                    {
                        // Cast without a type test, so a value that is not an int throws and ends
                        // Initialize.
                        initTickstype = (Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype)((int)pa);
                        switch (initTickstype)
                        {
                            // NOT_SET disables every tick control and leaves no tick button
                            // checked. Apply then skips all tick parameters, because it tests
                            // initTickstype.
                            case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_NOT_SET:
                                radioButtonTicksNone.Enabled = false;
                                radioButtonTicksPing.Enabled = false;
                                radioButtonTicksTime.Enabled = false;
                                radioButtonTicksDistance.Enabled = false;
                                numericUpDownTicksPing.Enabled = false;
                                numericUpDownTicksTime.Enabled = false;
                                numericUpDownTicksDistance.Enabled = false;
                                break;
                            case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_NONE:
                                radioButtonTicksNone.Checked = true;
                                break;
                            case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_PING:
                                radioButtonTicksPing.Checked = true;
                                break;
                            case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_TIME:
                                radioButtonTicksTime.Checked = true;
                                break;
                            case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_DISTANCE:
                                radioButtonTicksDistance.Checked = true;
                                break;
                            default:
                                radioButtonTicksNone.Checked = true;
                                initTickstype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_NONE;
                                break;
                        }
                        // Interval values are read only when the tick settings are editable.
                        if (initTickstype != Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_NOT_SET)
                        {
                            #region Ping number
                            pa = null;
                            world2EViewPP.GetParameter_r("TickPingNumber", ref pa, ref status);
                            // Both a non-negative status and an int are needed; otherwise the
                            // field keeps its designer value and initTicksPing stays 0.
                            if (status >= 0 && pa is int)
                            {
                                Decimal theValue = System.Convert.ToDecimal(initTicksPing = (int)pa);
                                // A value outside Minimum..Maximum (10000) is replaced by 100. The
                                // fallback must itself lie within the control's range, or the
                                // Value setter throws.
                                if (theValue >= numericUpDownTicksPing.Minimum && theValue <= numericUpDownTicksPing.Maximum)
                                {
                                    numericUpDownTicksPing.Value = theValue;
                                }
                                else
                                {
                                    numericUpDownTicksPing.Value = 100;
                                }
                                // Read back from the control so the init value includes the
                                // fallback of 100.
                                initTicksPing = (int)numericUpDownTicksPing.Value;
                            }
                            #endregion


                            #region Time 
                            pa = null;
                            world2EViewPP.GetParameter_r("TickTimeNumber", ref pa, ref status);
                            // Same pattern as the ping count, with the control's Maximum of 3600
                            // and a fallback of 10.
                            if (status >= 0 && pa is int)
                            {
                                Decimal theValue = System.Convert.ToDecimal((int)pa);
                                if (theValue >= numericUpDownTicksTime.Minimum && theValue <= numericUpDownTicksTime.Maximum)
                                {
                                    numericUpDownTicksTime.Value = theValue;
                                }
                                else
                                {
                                    numericUpDownTicksTime.Value = 10;
                                }
                                initTicksTime = (int)numericUpDownTicksTime.Value;
                            }
                            #endregion


                            #region Distance
                            pa = null;
                            world2EViewPP.GetParameter_r("TickDistanceNumber", ref pa, ref status);
                            // Only a double is accepted here, unlike the int-valued ping and time
                            // counts.
                            if (status >= 0 && pa is double)
                            {
                                // The control shows one decimal place and steps by 0.1; the
                                // decimal built from {1,0,0,65536} is 1 with scale 1. A value
                                // outside the range falls back to 10.
                                Decimal theValue = System.Convert.ToDecimal((double)pa);
                                if (theValue >= numericUpDownTicksDistance.Minimum && theValue <= numericUpDownTicksDistance.Maximum)
                                {
                                    numericUpDownTicksDistance.Value = theValue;
                                }
                                else
                                {
                                    numericUpDownTicksDistance.Value = 10;
                                }
                                initTicksDistance = (double)numericUpDownTicksDistance.Value;
                            }
                            #endregion
                        }
                    }
                    else
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read TickStatus");
                    #endregion


                    #region Trawl lines
                    pa = null;
                    // Off is checked first so that a failed read or a non-int value still leaves
                    // one button checked.
                    radioButtonTrawlLinesOff.Checked = true;
                    world2EViewPP.GetParameter_r("TrawlLines", ref pa, ref status);
                    if (status >= 0)
                    {
                        if (pa is int)
                        {
                            initTrawlLines = (Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines)pa;
                            switch (initTrawlLines)
                            {
                                case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesOFF:
                                    radioButtonTrawlLinesOff.Checked = true;
                                    break;
                                case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesON:
                                    radioButtonTrawlLinesOn.Checked = true;
                                    break;
                                default:
                                    radioButtonTrawlLinesOff.Checked = true;
                                    initTrawlLines = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesOFF;
                                    break;
                            }
                        }
                    }
                    else
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read TrawlLines");
                    #endregion


                    #region Annotation text
                    pa = null;
                    // Only an Int32 is decoded; any other type leaves both checkboxes in their
                    // designer state.
                    world2EViewPP.GetParameter_r("AnnotationText", ref pa, ref status);
                    if (status >= 0)
                    {
                        if(pa is Int32)
                        {
                            // Bit 0x01 drives the text box and bit 0x0100 the line box, so 0x0101
                            // checks both. Apply builds the same bit layout.
                            UInt32 bitmapvalue = Convert.ToUInt32(pa);
                            checkAnnotText.Checked = (bitmapvalue & 0x01) != 0;
                            checkAnnotLine.Checked = (bitmapvalue & 0x0100) != 0;
                        }
                    }
                    else
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read AnnotationText");
                    #endregion


                    pa = null;
                    // Sv is checked first and stays checked when the data-layer provider is null,
                    // the read fails or the string is not in scatterStrings.
                    radioButtonSv.Checked = true;
                    if (dataLayerPP != null)
                    {
                        #region Scatter type
                        dataLayerPP.GetParameter_r("ScatterType", ref pa, ref status);
                        if (status >= 0)
                        {
                            if (pa is String)
                            {
                                // Matching is exact, case-sensitive string equality; the matched
                                // string becomes initScatter.
                                foreach (String type in scatterStrings)
                                {
                                    if (type == (String)pa)
                                    {
                                        switch (initScatter = type)
                                        {
                                            case "Sp":
                                                radioButtonSp.Checked = true;
                                                break;
                                            case "Sv":
                                                radioButtonSv.Checked = true;
                                                break;
                                            case "TS":
                                                radioButtonTS.Checked = true;
                                                break;
                                            case "Pr":
                                                radioButtonPr.Checked = true;
                                                break;
                                            case "SpAndTS":
                                                radioButtonSpAndTS.Checked = true;
                                                break;
                                            default:
                                                radioButtonSv.Checked = true;
                                                initScatter = "Sv";
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                            Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read ScatterType");
                        #endregion


                        #region Compression type
                        pa = null;
                        // Mean is the choice when the read fails or returns a non-int, but an int
                        // outside the two known values selects Peak.
                        radioButtonMean.Checked = true;
                        dataLayerPP.GetParameter_r("CompressionType", ref pa, ref status);
                        if (status >= 0)
                        {
                            if (pa is int)
                            {
                                switch (initCompressiontype = (Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype)pa)
                                {
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_MEAN:
                                        radioButtonMean.Checked = true;
                                        break;
                                    case Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_PEAK:
                                        radioButtonPeak.Checked = true;
                                        break;
                                    default:
                                        radioButtonPeak.Checked = true;
                                        initCompressiontype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_PEAK;
                                        break;
                                }
                            }
                        }
                        else
                            Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("EchogramForm failed to read CompressionType");
                        #endregion


                        #region Expansion type
                        pa = null;
                        // Interpolation is the choice when the read fails or returns a non-string.
                        radioButtonInterpolation.Checked = true;
                        dataLayerPP.GetParameter_r("ExpansionType", ref pa, ref status);
                        if (status >= 0 && pa is String)
                        {
                            // An unknown string falls back to Interpolation, which also becomes
                            // the init value.
                            switch (initExpansiontype = (String)pa)
                            {
                                case "Interpolation":
                                    radioButtonInterpolation.Checked = true;
                                    break;
                                case "Copy":
                                    radioButtonCopy.Checked = true;
                                    break;
                                default:
                                    radioButtonInterpolation.Checked = true;
                                    initExpansiontype = "Interpolation";
                                    break;
                            }
                        }
                        #endregion
                    }
                }
            }
            catch
            {
                // Any exception lands here; the remaining settings are not read, and formError
                // stops Activate from showing the dialog.
                m_OnInitializeError("Echogram Parameter Error(s)");
                formError = true;
            }
            finally
            {
                // Runs after success and after failure. It detaches the sink, then resets the
                // current values from the init values and disables Apply. This undoes what the
                // change handlers did while Initialize was checking buttons.
                ErrorOnInitialize -= sink.OnInitializeError;

                currentEchogramType = initEchogramType;
                currentBottomLine = initBottomLine;
                currentTickstype = initTickstype;
                currentTrawlLines = initTrawlLines;
                currentCompressiontype = initCompressiontype;
                currentExpansiontype = initExpansiontype;
                currentScatter = initScatter;
                currentCheckboxScaleline = initCheckboxScaleline;
                buttonApply.Enabled = false;
            }
        }

        /// <summary>
        /// Shows the form modally whatever lModeless holds. Returns without showing anything when
        /// Initialize failed, swallows exceptions from the dialog and returns 0 in every case.
        /// </summary>
        public uint Activate(int lModeless)
        {
            try
            {
                //We run this form modal
                if (!formError)
                    this.ShowDialog();

            }
            catch (Exception)
            { }
            return (0);
        }
        #endregion

        #region EventHandling

        /// <summary>
        /// Writes the settings through the Apply handler, then closes. Apply reports its own
        /// errors, so the dialog closes with OK even when some writes failed.
        /// </summary>
        private void OK_Click(object sender, System.EventArgs e)
        {
            buttonApply_Click(sender, e);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Reads the control states directly and writes them in four steps: bottom line and
        /// vertical scale, then echogram type, then ticks, trawl lines and annotation, then
        /// scatter, expansion and compression. Most writes sit in their own try block, so one
        /// failure does not stop the rest. Apply stays enabled afterwards.
        /// </summary>
        private void buttonApply_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Attached only for this call; the inner catch blocks invoke the static delegate
                // while it is attached.
                ErrorOnUpdate += sink.OnUpdateError;
                int status = 0;

                #region New algorithm. Paramsetting on base view
                //Parameters from vertical scale
                if (baseView != null)
                {
                    try
                    {
                        #region Bottom line
                        // Skipped when Initialize disabled the bottom-line buttons after reading
                        // -1.
                        if (radioButtonBottomLineOff.Enabled)
                        {
                            int value = 0;
                            if (radioButtonBottomLineOff.Checked)
                                value = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEOFF;
                            else if (radioButtonBottomLineOn.Checked)
                                value = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEON;
                            else if (radioButtonBottomLineWhite.Checked)
                                value = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEWHITE;
                            // With a base view present, the bottom line is sent as a message
                            // rather than set as a parameter; a failure is only logged.
                            baseView.SendMessage(32982, 0, value);
                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("Exception setting bottom line. " + ex.Message);
                    }
                    try
                    {
                        #region Vertical scale
                        // Two messages share one identifier. Second argument 0 carries the
                        // checkbox state as 1 or 0, and 2 carries the numeric value, which is sent
                        // even when the box is unchecked.
                        if (checkBoxScaleLines.Checked)
                        {
                            baseView.SendMessage(32981, 0, 1);
                        }
                        else
                        {
                            baseView.SendMessage(32981, 0, 0);
                        }
                        baseView.SendMessage(32981, 2, System.Convert.ToInt32(numericUpDownScaleLines.Value));
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("Exception setting vertical scale. " + ex.Message);
                    }
                }
                else
                {
                    // Without a base view, the bottom line goes to the view provider as a
                    // parameter, and the vertical scale is not written at all.
                    if (radioButtonBottomLineOff.Enabled)
                    {
                        int value = 0;
                        if (radioButtonBottomLineOff.Checked)
                            value = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEOFF;
                        else if (radioButtonBottomLineOn.Checked)
                            value = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEON;
                        else if (radioButtonBottomLineWhite.Checked)
                            value = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEWHITE;
                        if (world2EViewPP != null)
                            world2EViewPP.SetParameter_r("BottomLine", value, ref status);
                    }
                }
                #endregion
                if (world2EViewPP != null)
                {

                    #region Type
                    try
                    {
                        // Keeps the upper bits read in Initialize and ORs in the chosen reference;
                        // with neither button checked, only the upper bits are written.
                        int echoType = echogramType;
                        if (radioButtonSurface.Checked)
                        {
                            echoType = echogramType | (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_SURFACE_REFERENCE;
                        }
                        else if (radioButtonBottom.Checked)
                        {
                            echoType = echogramType | (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_BOTTOM_REFERENCE;
                        }

                        world2EViewPP.SetParameter_r("EchogramType", echoType, ref status);
                    }
                    catch (Exception ex)
                    {
                        Lornevia.CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("Exception setting echogram type. " + ex.Message);
                    }
                    #endregion



                    #region Ticks
                    try
                    {

                        // Tests the value read in Initialize, not the current buttons, so ticks
                        // stay unwritten if they were not set at load time.
                        if (initTickstype != Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_NOT_SET)
                        {
                            int ticksType = 0;
                            if (radioButtonTicksNone.Checked)
                                ticksType = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_NONE;
                            else if (radioButtonTicksPing.Checked)
                                ticksType = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_PING;
                            else if (radioButtonTicksTime.Checked)
                                ticksType = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_TIME;
                            else if (radioButtonTicksDistance.Checked)
                                ticksType = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_DISTANCE;

                            world2EViewPP.SetParameter_r("TickStatus", ticksType, ref status);
                            // All three interval values are written whatever tick type is chosen.
                            world2EViewPP.SetParameter_r("TickPingNumber", (int)numericUpDownTicksPing.Value, ref status);
                            world2EViewPP.SetParameter_r("TickTimeNumber", (int)numericUpDownTicksTime.Value, ref status);
                            world2EViewPP.SetParameter_r("TickDistanceNumber", (double)numericUpDownTicksDistance.Value, ref status);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Unlike the base-view steps, which only log, failures from here on are
                        // reported through the update error event.
                        m_OnUpdateError("Exception setting tick interval. " + ex.Message);
                    }
                    #endregion

                    #region Trawl lines
                    try
                    {
                        int trawlLines = 0;
                        if (radioButtonTrawlLinesOff.Checked)
                            trawlLines = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesOFF;
                        else if (radioButtonTrawlLinesOn.Checked)
                            trawlLines = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesON;

                        world2EViewPP.SetParameter_r("TrawlLines", trawlLines, ref status);
                    }
                    catch (Exception ex)
                    {
                        m_OnUpdateError("Exception setting trawl line setup. " + ex.Message);
                    }
                    #endregion
                    #region Annotation text
                    try
                    {
                        // Adds 0x01 for text and 0x0100 for line; both checked gives 0x0101, the
                        // layout Initialize decodes.
                        int annot = 0;
                        if (checkAnnotText.Checked)
                            annot++;
                        if (checkAnnotLine.Checked)
                            annot += 0x0100;

                        world2EViewPP.SetParameter_r("AnnotationText", annot, ref status);
                    }
                    catch (Exception ex)
                    {
                        m_OnUpdateError("Exception setting annotation text setup. " + ex.Message);
                    }
                    #endregion
                }

                #region Scattertype and compression (To beams)
                try
                {
                    if (channelWindowInfo != null)
                    {
                        Object overlays = null;
                        // Fetches the overlays as a single object and wraps it for enumeration;
                        // IsOK below decides whether it is enumerated or used directly.
                        channelWindowInfo.GetOverlays(1, ref overlays);
                        Lornevia.CommonAndInterfaces.Utility.ComEnumUnknown ce = new Lornevia.CommonAndInterfaces.Utility.ComEnumUnknown(overlays);
                        #region Expansion

                        // Interpolation, compression 0 and Sv are the values written when no
                        // button in a group is checked.
                        string expansionType = "Interpolation";
                        if (radioButtonInterpolation.Checked)
                            expansionType = "Interpolation";
                        else if (radioButtonCopy.Checked)
                            expansionType = "Copy";
                        #endregion
                        #region Compression
                        int compressionType = 0;
                        if (radioButtonMean.Checked)
                            compressionType = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_MEAN;
                        else if (radioButtonPeak.Checked)
                            compressionType = (int)Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_PEAK;
                        #endregion
                        #region Scattertype
                        string scatt = "Sv";
                        if (radioButtonSp.Checked)
                            scatt = "Sp";
                        else if (radioButtonSv.Checked)
                            scatt = "Sv";
                        else if (radioButtonPr.Checked)
                            scatt = "Pr";
                        else if (radioButtonTS.Checked)
                            scatt = "TS";
                        else if (radioButtonSpAndTS.Checked)
                            scatt = "SpAndTS";
                        #endregion
                        if (ce.IsOK()) //Check if the channelWindowInfo.GetOverlay** was successful. This is an MMI1 workaround
                        {
                            foreach (Object o in ce)
                            {
                                Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN paramProvider = (o as Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN);
                                // Every enumerated overlay receives the same three values, and the
                                // status of each call is not tested.
                                paramProvider.SetParameter_r("ScatterType", scatt, ref status);
                                paramProvider.SetParameter_r("ExpansionType", expansionType, ref status);
                                paramProvider.SetParameter_r("CompressionType", compressionType, ref status);
                            }
                        }
                        else //MMI2 code
                        {
                            // If the wrapper is not usable, the overlays object itself is tried as
                            // a single provider, with the data-layer provider as the last
                            // fallback. If both are null, nothing is written.
                            Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN paramProvider = (overlays as Lornevia.CommonAndInterfaces.Interop.Parameter2.IParameterProviderDN);


                            if (paramProvider!=null)
                            {
                                paramProvider.SetParameter_r("ScatterType", scatt, ref status);
                                paramProvider.SetParameter_r("ExpansionType", expansionType, ref status);
                                paramProvider.SetParameter_r("CompressionType", compressionType, ref status);
                            }
                            else if (dataLayerPP != null)
                            {
                                dataLayerPP.SetParameter_r("ScatterType", scatt, ref status);
                                dataLayerPP.SetParameter_r("ExpansionType", expansionType, ref status);
                                dataLayerPP.SetParameter_r("CompressionType", compressionType, ref status);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_OnUpdateError("Exception setting scatter typer or compression. " + ex.Message);
                }
                #endregion

            }
            catch
            { m_OnUpdateError("Echogram Parameter Update Error(s)"); }
            finally
            {
                // Always detaches the sink, including after the outer catch has reported an error.
                ErrorOnUpdate -= sink.OnUpdateError;
            }

        }
        /// <summary>
        /// Closes without writing; settings already sent by Apply stay in effect.
        /// </summary>
        private void Cancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// CheckedChanged fires both for the button gaining its check and for the one losing it, so
        /// any change in the group enables Apply. Apply writes the radio buttons' states, not this
        /// field.
        /// </summary>
        private void radioButtonSurface_CheckedChanged(object sender, System.EventArgs e)
        {
            currentEchogramType = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_SURFACE_REFERENCE;
            buttonApply.Enabled = true;
        }

        private void radioButtonBottom_CheckedChanged(object sender, System.EventArgs e)
        {
            currentEchogramType = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_BOTTOM_REFERENCE;
            buttonApply.Enabled = true;
        }

        private void radioButtonTrawl_CheckedChanged(object sender, System.EventArgs e)
        {
            currentEchogramType = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumEchogramType.ENUM_ECHOGRAM_TYPE_TRAWL_REFERENCE;
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Apply picks the scatter string from the radio buttons themselves when it runs.
        /// </summary>
        private void radioButtonSp_CheckedChanged(object sender, System.EventArgs e)
        {
            currentScatter = "Sp";
            buttonApply.Enabled = true;
        }

        private void radioButtonSv_CheckedChanged(object sender, System.EventArgs e)
        {
            currentScatter = "Sv";
            buttonApply.Enabled = true;
        }
        private void radioButtonPr_CheckedChanged(object sender, System.EventArgs e)
        {
            currentScatter = "Pr";
            buttonApply.Enabled = true;
        }

        private void radioButtonTS_CheckedChanged(object sender, System.EventArgs e)
        {
            currentScatter = "TS";
            buttonApply.Enabled = true;
        }
        private void radioButtonSPandTS_CheckedChanged(object sender, System.EventArgs e)
        {
            currentScatter = "SpAndTS";
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Like every group handler, its lasting effect is to enable Apply; a change made during
        /// Initialize is undone when Initialize ends.
        /// </summary>
        private void radioButtonBottomLineOff_CheckedChanged(object sender, System.EventArgs e)
        {
            currentBottomLine = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEOFF;
            buttonApply.Enabled = true;
        }

        private void radioButtonBottomLineOn_CheckedChanged(object sender, System.EventArgs e)
        {
            currentBottomLine = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEON;
            buttonApply.Enabled = true;
        }

        private void radioButtonBottomLineWhite_CheckedChanged(object sender, System.EventArgs e)
        {
            currentBottomLine = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumBottomLine.ENUMBOTTOMLINEWHITE;
            buttonApply.Enabled = true;
        }

        private void radioButtonTrawlLinesOff_CheckedChanged(object sender, System.EventArgs e)
        {
            currentTrawlLines = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesOFF;
            buttonApply.Enabled = true;
        }

        private void radioButtonTrawlLinesOn_CheckedChanged(object sender, System.EventArgs e)
        {
            currentTrawlLines = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTrawlLines.enumTrawlLinesON;
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Keeps the numeric field editable only while the box is checked, the same rule Initialize
        /// applies.
        /// </summary>
        private void checkBoxScaleLines_CheckedChanged(object sender, System.EventArgs e)
        {
            if (checkBoxScaleLines.Checked)
            {
                numericUpDownScaleLines.Enabled = true;

            }
            else
            {
                numericUpDownScaleLines.Enabled = false;
            }
            currentCheckboxScaleline = checkBoxScaleLines.Checked;
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Any value change, including one Initialize makes, enables Apply; Initialize disables it
        /// again when it finishes.
        /// </summary>
        private void numericUpDownScaleLines_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }
        /// <summary>
        /// The fields are set only when this button becomes checked, because the handler also runs
        /// for the button losing its check. The newly checked button's own handler then sets the
        /// fields for its type.
        /// </summary>
        private void radioButtonTicksNone_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonTicksNone.Checked)
            {
                numericUpDownTicksPing.Enabled = false;
                numericUpDownTicksTime.Enabled = false;
                numericUpDownTicksDistance.Enabled = false;
            }
            currentTickstype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_NONE;
            buttonApply.Enabled = true;
        }

        private void radioButtonTicksPing_CheckedChanged(object sender, System.EventArgs e)
        {
            // Only the ping count field stays editable while ping ticks are chosen.
            if (radioButtonTicksPing.Checked)
            {
                numericUpDownTicksPing.Enabled = true;
                numericUpDownTicksTime.Enabled = false;
                numericUpDownTicksDistance.Enabled = false;
            }
            currentTickstype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_PING;
            buttonApply.Enabled = true;
        }

        private void radioButtonTime_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonTicksTime.Checked)
            {
                numericUpDownTicksPing.Enabled = false;
                numericUpDownTicksTime.Enabled = true;
                numericUpDownTicksDistance.Enabled = false;
            }
            currentTickstype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_TIME;
            buttonApply.Enabled = true;
        }

        private void radioButtonTicksDistance_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonTicksDistance.Checked)
            {
                numericUpDownTicksPing.Enabled = false;
                numericUpDownTicksTime.Enabled = false;
                numericUpDownTicksDistance.Enabled = true;
            }
            currentTickstype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumTickstype.ENUM_TICKS_SET_TO_DISTANCE;
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Apply maps the checked compression button to its enum value when it runs.
        /// </summary>
        private void radioButtonMean_CheckedChanged(object sender, System.EventArgs e)
        {
            currentCompressiontype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_MEAN;
            buttonApply.Enabled = true;
        }

        private void radioButtonPeak_CheckedChanged(object sender, System.EventArgs e)
        {
            currentCompressiontype = Lornevia.CommonAndInterfaces.Interop.EKDefinitions.enumCompressiontype.ENUM_EXPANSION_PEAK;
            buttonApply.Enabled = true;
        }

        private void radioButtonInterpolation_CheckedChanged(object sender, System.EventArgs e)
        {
            currentExpansiontype = "Interpolation";
            buttonApply.Enabled = true;
        }

        private void radioButtonCopy_CheckedChanged(object sender, System.EventArgs e)
        {
            currentExpansiontype = "Copy";
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Value changes only enable Apply; the values are read from the controls when Apply runs.
        /// </summary>
        private void numericUpDownTicksPing_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        private void numericUpDownTicksTime_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        private void numericUpDownTicksDistance_ValueChanged(object sender, System.EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        /// <summary>
        /// Shared by both annotation checkboxes.
        /// </summary>
        private void checkAnnotation_CheckedChanged(object sender, EventArgs e)
        {
            buttonApply.Enabled = true;
        }
        /// <summary>
        /// Passes the Tag string of the clicked button, set in InitializeComponent, as the help
        /// topic; nothing happens when no help manager was found.
        /// </summary>
        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            if (helpManager != null)
                helpManager.ShowHelp(this, ((Button)sender).Tag.ToString());
        }

        #endregion



    }
}
