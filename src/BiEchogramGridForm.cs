/*
 * A modal dialog that edits a packed grid-display bitmask and a line integration display choice
 * for an echogram view. Initialize pulls services from the first element of an object array, sets
 * the radio buttons from the region manager's LineIntegrationDisplay parameter, and binds a proxy
 * to "CalculationManager/GridSetting", polled from the active data source. When the proxy reports
 * a value change, GridSettingValueChanged unpacks the bits into eight checkboxes; ApplyChanges
 * packs them back, commits through the proxy set and writes the radio choice to the region
 * manager. The Apply button tracks unsaved edits, and closing the form detaches from and
 * terminates the proxy set.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Lornevia.CommonAndInterfaces.Interop.MmiManagement;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Interop.RegionManagement;

using Lornevia.CommonAndInterfaces.Interop.HelpManagement;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.EchoSounderViews.SounderViewForms
{
    /// <summary>
    /// Summary description for BiEchogramGridForm.
    /// </summary>
    [Guid("D48D34CE-CD85-403a-98A4-721403153976"),
    ComVisible(true),
    ProgId("Lornevia.EchoSounderViews.SounderViewForms.BiEchogramGridForm")]
    public class BiEchogramGridForm : System.Windows.Forms.Form, IFormControl
    {
        /// <summary>
        /// Located in Initialize; regionParam is the same object viewed as IParameterProvider and
        /// stays null when the service or that interface is absent.
        /// </summary>
        IRegionManager regionManager;
        IParameterProvider regionParam;

        private ParameterProxySet paramSet;
        /// <summary>
        /// Holds the whole grid bitmask as one int once Initialize binds it to its parameter path.
        /// </summary>
        private IntParameterProxy gridSetting = new IntParameterProxy();
        /// <summary>
        /// Replaced by the active remote application's UniqueName when there is one, and passed to
        /// PollValues as the source to read from.
        /// </summary>
        private string dataSource = "Local";

        private System.Windows.Forms.GroupBox groupBoxView;
        private CheckBox checkBotValues;
        private CheckBox checkBottomGrid;
        private CheckBox checkSurfValues;
        private CheckBox checkSurfGrid;
        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Button OK;
        private GroupBox groupBox1;
        private CheckBox checkSurfaceHorizontal;
        private CheckBox checkBottomHorizontal;
        private CheckBox checkRegionSurf;
        private CheckBox checkRegionBott;
        private GroupBox groupBoxDisplayValues;
        private Label labelSa;
        private RadioButton radioButtonDisplayValuesSL;
        private RadioButton radioButtonDisplayValuesSA;
        private Label labelSL;
        IHelpMgr helpManager;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Only builds the controls; Initialize has to run before Activate for any parameter values
        /// to load.
        /// </summary>
        public BiEchogramGridForm()
        {
            InitializeComponent();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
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
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BiEchogramGridForm));
            this.groupBoxView = new System.Windows.Forms.GroupBox();
            this.checkRegionSurf = new System.Windows.Forms.CheckBox();
            this.checkSurfaceHorizontal = new System.Windows.Forms.CheckBox();
            this.checkSurfValues = new System.Windows.Forms.CheckBox();
            this.checkSurfGrid = new System.Windows.Forms.CheckBox();
            this.checkBotValues = new System.Windows.Forms.CheckBox();
            this.checkBottomGrid = new System.Windows.Forms.CheckBox();
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonApply = new System.Windows.Forms.Button();
            this.Cancel = new System.Windows.Forms.Button();
            this.OK = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.checkRegionBott = new System.Windows.Forms.CheckBox();
            this.checkBottomHorizontal = new System.Windows.Forms.CheckBox();
            this.groupBoxDisplayValues = new System.Windows.Forms.GroupBox();
            this.labelSa = new System.Windows.Forms.Label();
            this.radioButtonDisplayValuesSL = new System.Windows.Forms.RadioButton();
            this.radioButtonDisplayValuesSA = new System.Windows.Forms.RadioButton();
            this.labelSL = new System.Windows.Forms.Label();
            this.groupBoxView.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBoxDisplayValues.SuspendLayout();
            this.SuspendLayout();
            //
            // groupBoxView
            //
            this.groupBoxView.Controls.Add(this.checkRegionSurf);
            this.groupBoxView.Controls.Add(this.checkSurfaceHorizontal);
            this.groupBoxView.Controls.Add(this.checkSurfValues);
            this.groupBoxView.Controls.Add(this.checkSurfGrid);
            resources.ApplyResources(this.groupBoxView, "groupBoxView");
            this.groupBoxView.Name = "groupBoxView";
            this.groupBoxView.TabStop = false;
            //
            // checkRegionSurf
            //
            resources.ApplyResources(this.checkRegionSurf, "checkRegionSurf");
            this.checkRegionSurf.Name = "checkRegionSurf";
            this.checkRegionSurf.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // checkSurfaceHorizontal
            //
            resources.ApplyResources(this.checkSurfaceHorizontal, "checkSurfaceHorizontal");
            this.checkSurfaceHorizontal.Name = "checkSurfaceHorizontal";
            this.checkSurfaceHorizontal.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // checkSurfValues
            //
            resources.ApplyResources(this.checkSurfValues, "checkSurfValues");
            this.checkSurfValues.Name = "checkSurfValues";
            this.checkSurfValues.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // checkSurfGrid
            //
            resources.ApplyResources(this.checkSurfGrid, "checkSurfGrid");
            this.checkSurfGrid.Name = "checkSurfGrid";
            this.checkSurfGrid.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // checkBotValues
            //
            resources.ApplyResources(this.checkBotValues, "checkBotValues");
            this.checkBotValues.Name = "checkBotValues";
            this.checkBotValues.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // checkBottomGrid
            //
            resources.ApplyResources(this.checkBottomGrid, "checkBottomGrid");
            this.checkBottomGrid.Name = "checkBottomGrid";
            this.checkBottomGrid.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // buttonHelp
            //
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.buttonHelp.Name = "buttonHelp";
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            //
            // buttonApply
            //
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            //
            // Cancel
            //
            resources.ApplyResources(this.Cancel, "Cancel");
            this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Cancel.Name = "Cancel";
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            //
            // OK
            //
            resources.ApplyResources(this.OK, "OK");
            this.OK.Name = "OK";
            this.OK.Click += new System.EventHandler(this.OK_Click);
            //
            // groupBox1
            //
            this.groupBox1.Controls.Add(this.checkRegionBott);
            this.groupBox1.Controls.Add(this.checkBottomHorizontal);
            this.groupBox1.Controls.Add(this.checkBottomGrid);
            this.groupBox1.Controls.Add(this.checkBotValues);
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            //
            // checkRegionBott
            //
            resources.ApplyResources(this.checkRegionBott, "checkRegionBott");
            this.checkRegionBott.Name = "checkRegionBott";
            this.checkRegionBott.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // checkBottomHorizontal
            //
            resources.ApplyResources(this.checkBottomHorizontal, "checkBottomHorizontal");
            this.checkBottomHorizontal.Name = "checkBottomHorizontal";
            this.checkBottomHorizontal.CheckedChanged += new System.EventHandler(this.checkGrid_CheckedChanged);
            //
            // groupBoxDisplayValues
            //
            this.groupBoxDisplayValues.Controls.Add(this.labelSa);
            this.groupBoxDisplayValues.Controls.Add(this.radioButtonDisplayValuesSL);
            this.groupBoxDisplayValues.Controls.Add(this.radioButtonDisplayValuesSA);
            this.groupBoxDisplayValues.Controls.Add(this.labelSL);
            resources.ApplyResources(this.groupBoxDisplayValues, "groupBoxDisplayValues");
            this.groupBoxDisplayValues.Name = "groupBoxDisplayValues";
            this.groupBoxDisplayValues.TabStop = false;
            //
            // labelSa
            //
            resources.ApplyResources(this.labelSa, "labelSa");
            this.labelSa.Name = "labelSa";
            //
            // radioButtonDisplayValuesSL
            //
            resources.ApplyResources(this.radioButtonDisplayValuesSL, "radioButtonDisplayValuesSL");
            this.radioButtonDisplayValuesSL.Name = "radioButtonDisplayValuesSL";
            this.radioButtonDisplayValuesSL.CheckedChanged += new System.EventHandler(this.radioButtonDisplayValuesSL_CheckedChanged);
            //
            // radioButtonDisplayValuesSA
            //
            resources.ApplyResources(this.radioButtonDisplayValuesSA, "radioButtonDisplayValuesSA");
            this.radioButtonDisplayValuesSA.Name = "radioButtonDisplayValuesSA";
            this.radioButtonDisplayValuesSA.CheckedChanged += new System.EventHandler(this.radioButtonDisplayValuesSA_CheckedChanged);
            //
            // labelSL
            //
            resources.ApplyResources(this.labelSL, "labelSL");
            this.labelSL.Name = "labelSL";
            //
            // BiEchogramGridForm
            //
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.groupBoxDisplayValues);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.Cancel);
            this.Controls.Add(this.OK);
            this.Controls.Add(this.groupBoxView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BiEchogramGridForm";
            this.ShowInTaskbar = false;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.BiEchogramGridForm_Closing);
            this.groupBoxView.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBoxDisplayValues.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        #region IFormControl Members
        public void Initialize(object p)
        {
            try
            {
                ServiceLocator serviceLocator = null;

                object[] pa = p as object[];
                // p is expected to be an object array whose first element wraps the service
                // provider; with an empty array serviceLocator stays null.
                if (pa.Length > 0)
                {
                    serviceLocator = new ServiceLocator(pa[0]);
                }

                if (serviceLocator != null)
                {
                    regionManager = serviceLocator.LocateService(typeof(IRegionManager)) as IRegionManager;

                    if (regionManager == null)
                    {
                        MsgLog.LogDebugMessage("IntegrationForm did not get RegionManager.");
                    }
                    else
                    {

                        regionParam = regionManager as IParameterProvider;

                        if (regionParam != null)
                        {
                            // The parameter value is cast to int and then widened; 1 selects the
                            // SL radio button and any other value selects SA.
                            long lineIntegrationDisplay = (int)regionParam.GetParameter("LineIntegrationDisplay");
                            if (lineIntegrationDisplay == 1)
                            {
                                radioButtonDisplayValuesSL.Checked = true;
                                radioButtonDisplayValuesSA.Checked = false;
                            }
                            else
                            {
                                radioButtonDisplayValuesSL.Checked = false;
                                radioButtonDisplayValuesSA.Checked = true; // or be default.
                            }
                        }
                    }
                }

                // If serviceLocator is still null here, this call throws into the outer catch,
                // paramSet is never created, and the Closing handler's null check covers that
                // case.
                helpManager = serviceLocator.LocateService(typeof(IHelpMgr)) as IHelpMgr;
                IParameterServer paramServer = serviceLocator.LocateService(typeof(IParameterServer)) as IParameterServer;
                IDataSourceManager dsMgr = serviceLocator.LocateService(typeof(IDataSourceManager)) as IDataSourceManager;

                if (dsMgr != null)
                {
                    IRemoteApplication remoteApp = dsMgr.ActiveDataSource as IRemoteApplication;
                    if (remoteApp != null)
                    {
                        dataSource = remoteApp.UniqueName;
                    }
                }

                // Kept in its own try so a failure while binding the grid parameter still leaves
                // the radio buttons and the help manager set.
                try
                {
                    paramSet = new ParameterProxySet(paramServer);

                    string path = "CalculationManager/";
                    paramSet.Add(gridSetting.Initialize(path + "GridSetting"));
                    // Handlers are attached before PollValues so that a value change reported by
                    // the poll reaches GridSettingValueChanged.
                    paramSet.StateChanged += new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
                    gridSetting.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(GridSettingValueChanged);
                    paramSet.PollValues(dataSource);
                    // Setting the radio buttons above fired their CheckedChanged handlers, which
                    // enabled Apply, so it is reset only after them.
                    buttonApply.Enabled = false;
                }
                catch (Exception e)
                {
                    MsgLog.LogDebugMessage("BiEchogramGridForm failed to get current data. " + e.Message);
                }
            }
            catch (Exception e2)
            {
                MsgLog.LogDebugMessage("BiEchogramGridForm:exception in initialize: " + e2.Message);
            }
        }

        /// <summary>
        /// Always shows the dialog modally, whatever lModeless holds, and always returns 0.
        /// </summary>
        public uint Activate(int lModeless)
        {
            try
            {
                ShowDialog();
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("BiEchogramGridForm failed to Activate: " + e.Message);
            }

            return 0;
        }
        #endregion

        #region Event methods
        void ParameterSetStateChanged(object sender, EventArgs e)
        {
            // Raised by the proxy set, so Apply follows whether its proxies hold values not yet
            // accepted.
            buttonApply.Enabled = paramSet.HasChanges();
        }

        private void BiEchogramGridForm_Closing(object sender, CancelEventArgs e)
        {
            // The set is null when Initialize failed before creating it.
            if (paramSet != null)
            {
                // The handler is detached before Terminate, so any state change raised during
                // teardown no longer reaches a closing form.
                paramSet.StateChanged -= new ParameterProxySet.StateChangeEventHandler(ParameterSetStateChanged);
                paramSet.Terminate();
            }
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            ApplyChanges();
            // Disabled after ApplyChanges because writing the value may raise state changes that
            // re-enable the button.
            buttonApply.Enabled = false;
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            if (helpManager != null)
            {
                helpManager.ShowHelp(this, "xxx_layout_filtering.html");
            }
        }

        private void OK_Click(object sender, EventArgs e)
        {
            ApplyChanges();
            // Applies first, then closes, which runs the Closing handler and terminates the proxy
            // set.
            Close();
        }

        /// <summary>
        /// The designer gives this button DialogResult.Cancel, so the click closes the modal dialog
        /// without applying, and Closing still tears down the proxy set.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            // Nothing to do.
        }

        /// <summary>
        /// Shared by all eight grid checkboxes; any toggle, including the ones
        /// GridSettingValueChanged makes, enables Apply.
        /// </summary>
        private void checkGrid_CheckedChanged(object sender, EventArgs e)
        {
            buttonApply.Enabled = true;
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Rebuilds the mask from zero, so bits no checkbox maps are written as 0; for example
        /// surface grid plus bottom values gives 1 | 4096 = 4097.
        /// </summary>
        private void ApplyChanges()
        {
            try
            {
                // Grid settings
                uint setting = 0;
                // Surface
                if (checkSurfGrid.Checked)
                {
                    // Surface bits use 1, 2 and 16, bottom bits 256, 512 and 4096, and the region
                    // bits 65536 and 1048576, the same layout GridSettingValueChanged decodes.
                    setting |= 1u;
                }
                if (checkSurfaceHorizontal.Checked)
                {
                    setting |= 2u;
                }
                if (checkSurfValues.Checked)
                {
                    setting |= 16u;
                }
                // Bottom
                if (checkBottomGrid.Checked)
                {
                    setting |= 256u;
                }
                if (checkBottomHorizontal.Checked)
                {
                    setting |= 512u;
                }
                if (checkBotValues.Checked)
                {
                    setting |= 4096u;
                }
                // Regions.
                if (checkRegionSurf.Checked)
                {
                    setting |= 65536u;
                }
                if (checkRegionBott.Checked)
                {
                    setting |= 1048576u;
                }
                // The highest bit used is 1048576, so the cast to int keeps the value positive.
                gridSetting.SetValue((int)setting);

                // Commits the pending proxy value; after this HasChanges on the set is expected to
                // report no changes.
                paramSet.AcceptChanges();

                // Integration value display parameter.
                if (radioButtonDisplayValuesSL.Checked)
                {
                    // Runs after the grid commit and inside the same try, so an exception here is
                    // logged while the grid value stays written.
                    regionParam.SetParameter("LineIntegrationDisplay", 1);
                }
                else
                {
                    regionParam.SetParameter("LineIntegrationDisplay", 0);
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("BiGridForm failed in ApplyChanges: " + e.Message);
            }
        }

        /// <summary>
        /// Inverse of ApplyChanges: a value of 4097 checks checkSurfGrid and checkBotValues and
        /// clears the other six.
        /// </summary>
        void GridSettingValueChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // Grid settings
            uint setting = (uint)gridSetting.GetValue();

            // Surface
            checkSurfGrid.Checked = ((setting & 1u) != 0);
            checkSurfaceHorizontal.Checked = ((setting & 2u) != 0);
            checkSurfValues.Checked = ((setting & 16u) != 0);

            // Bottom
            checkBottomGrid.Checked = ((setting & 256u) != 0);
            checkBottomHorizontal.Checked = ((setting & 512u) != 0);
            checkBotValues.Checked = ((setting & 4096u) != 0);
            checkRegionSurf.Checked = ((setting & 65536u) != 0);
            checkRegionBott.Checked =((setting & 1048576u) != 0);
            // Setting the checkboxes above fires checkGrid_CheckedChanged, which enables Apply, so
            // this reset must stay last.
            buttonApply.Enabled = false;
        }
        #endregion


        /// <summary>
        /// Switching choice unchecks the other radio button too, so both handlers fire and each
        /// enables Apply.
        /// </summary>
        private void radioButtonDisplayValuesSA_CheckedChanged(object sender, EventArgs e)
        {
            buttonApply.Enabled = true;
        }

        private void radioButtonDisplayValuesSL_CheckedChanged(object sender, EventArgs e)
        {
            buttonApply.Enabled = true;
        }
    }
}
