/*
 * Shows the survey's species as rows of a list, each with a percentage control and an
 * absolute-value box, and lets the user split the selected integration region's total sA among
 * them. AcquireServices gets services from a locator, subscribes to three parameters, builds the
 * species rows and reads the selected region; ReleaseServices undoes this. Selecting a region,
 * either at start or through the region-list parameter, loads two things into the rows: the
 * region's total sA and its stored assignment, a 2-by-n float array of species codes and
 * percentages. Each user edit is capped at the sA still unassigned, summed into the labels and
 * written back to the region as the same array. The up and down buttons reorder rows and save the
 * order as code,index pairs in the survey manager, and Initialize reads those pairs back.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using GlacialComponents.Controls;


namespace Lornevia.EchoSounderViews.SounderViewForms {
   [Guid("4FBA009A-6231-455b-A53F-D7C50BA9CFD9")]
   [ComVisible(true)]
   [ProgId("Lornevia.EchoSounderViews.SounderViewForms.InterpretationForm")]
   public partial class InterpretationForm
      : CommonAndInterfaces.Utility.BaseForm,
      CommonAndInterfaces.Interop.MmiManagement.IFormControl3, 
	  CommonAndInterfaces.Interop.MmiManagement.IFormControl2, 
	  CommonAndInterfaces.Interop.MmiManagement.IFormControl,
    CommonAndInterfaces.ManagedInterfaces.ISurveyDatabaseChangeObserver {
      private CommonAndInterfaces.Interop.SurveyManagement.ISurveyManager surveyManager;
      private CommonAndInterfaces.Interop.SurveyManagement.ISurveyDatabaseManager databaseManager;
      private GlacialList glacialList1;
      private CommonAndInterfaces.Interop.RegionManagement.IRegionManager regionManager;
      /// <summary>
      /// The region whose assignment is shown and edited; SetNewRegion replaces it only when given
      /// a non-null argument.
      /// </summary>
      private CommonAndInterfaces.Interop.RegionManagement.IIntegrationRegion currentRegion;
      /// <summary>
      /// Prefix passed to ParameterProxySet.Subscribe when the three parameters are subscribed.
      /// </summary>
      private string serverApplicationPrefix = "Local";
      private CommonAndInterfaces.Interop.ScreenManagement.IScreenManager screenManager;
      private CommonAndInterfaces.Utility.Parameter.User.ParameterProxySet paramSet;
      /// <summary>
      /// Proxies for the parameters named in InitializeParameters; their change events drive the
      /// channel, axis and region updates.
      /// </summary>
      private CommonAndInterfaces.Utility.Parameter.User.StringParameterProxy currentChannel = new CommonAndInterfaces.Utility.Parameter.User.StringParameterProxy();
      private CommonAndInterfaces.Utility.Parameter.User.IntParameterProxy horizontalAxis = new CommonAndInterfaces.Utility.Parameter.User.IntParameterProxy();
      private CommonAndInterfaces.Utility.Parameter.User.IntParameterProxy regionList = new CommonAndInterfaces.Utility.Parameter.User.IntParameterProxy();
      private string channelID;
      /// <summary>
      /// Axis along which SetNewRegion reads region extents; it keeps its default value until a
      /// non-initial HorizontalAxisChanged arrives.
      /// </summary>
      private CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis horizontalAxisEnum;
      /// <summary>
      /// Total sA of currentRegion, read in SetNewRegion; every percentage converts to an absolute
      /// value against it.
      /// </summary>
      private double totalSa;
      /// <summary>
      /// Sum of the rows' absolute values, recomputed by UpdateAssignmentSummary; totalSa minus
      /// this is the headroom one edit may add.
      /// </summary>
      private double assignedSa;
      /// <summary>
      /// SpeciesAssignmentInfo rows in the order Initialize sorted them; writing assignments and
      /// building the sort string walk this order, not the on-screen order.
      /// </summary>
      private ArrayList speciesAssignments = new ArrayList();

      /// <summary>
      /// Taken from the third AcquireServices argument and told when the form closes.
      /// </summary>
      private CommonAndInterfaces.Interop.MmiManagement.IFormOwner2 owner;
      private System.Windows.Forms.GroupBox groupBox1;
      private System.Windows.Forms.Label label1;
      private System.Windows.Forms.Label labelTotalsA;
      private System.Windows.Forms.Label labelAssignedsA;
      private System.Windows.Forms.Label label3;
      private System.Windows.Forms.Label labelAssignedsARel;
      private System.Windows.Forms.Label label2;
      private System.Windows.Forms.ContextMenu contextMenu1;
      private System.Windows.Forms.MenuItem menuItemAlwaysOnTop;
      private System.Windows.Forms.Label label4;
      private System.Windows.Forms.Label labelBubbleCorrection;
      private System.Windows.Forms.Button buttonDown;
      private System.Windows.Forms.Button buttonUp;
      private Container components = null;

      public InterpretationForm()
         : base() {
         //
         // Required for Windows Form Designer support
         //
         System.Threading.Thread.CurrentThread.CurrentCulture
            = System.Globalization.CultureInfo.InvariantCulture;
         InitializeComponent();
         // The Always-on-top entry starts checked; the Popup handler later resyncs the mark with
         // TopMost.
         contextMenu1.MenuItems[0].Checked = true;
      }

      /// <summary>
      /// Clean up any resources being used.
      /// </summary>
      protected override void Dispose(bool disposing) {
         // Designer components are released only on managed disposal; the base class is always
         // called.
         if (disposing) {
            if (components != null) {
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
      private void InitializeComponent() {
         System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InterpretationForm));
         GlacialComponents.Controls.GLColumn glColumn1 = new GlacialComponents.Controls.GLColumn();
         GlacialComponents.Controls.GLColumn glColumn2 = new GlacialComponents.Controls.GLColumn();
         GlacialComponents.Controls.GLColumn glColumn3 = new GlacialComponents.Controls.GLColumn();
         GlacialComponents.Controls.GLColumn glColumn4 = new GlacialComponents.Controls.GLColumn();
         glacialList1 = new GlacialComponents.Controls.GlacialList();
         groupBox1 = new System.Windows.Forms.GroupBox();
         labelBubbleCorrection = new System.Windows.Forms.Label();
         label4 = new System.Windows.Forms.Label();
         labelAssignedsARel = new System.Windows.Forms.Label();
         labelAssignedsA = new System.Windows.Forms.Label();
         label3 = new System.Windows.Forms.Label();
         labelTotalsA = new System.Windows.Forms.Label();
         label1 = new System.Windows.Forms.Label();
         label2 = new System.Windows.Forms.Label();
         contextMenu1 = new System.Windows.Forms.ContextMenu();
         menuItemAlwaysOnTop = new System.Windows.Forms.MenuItem();
         buttonDown = new System.Windows.Forms.Button();
         buttonUp = new System.Windows.Forms.Button();
         groupBox1.SuspendLayout();
         SuspendLayout();
         // 
         // ButtonHelp
         // 
         resources.ApplyResources(ButtonHelp, "ButtonHelp");
         // 
         // ButtonCancel
         // 
         resources.ApplyResources(ButtonCancel, "ButtonCancel");
         // 
         // ButtonApply
         // 
         resources.ApplyResources(ButtonApply, "ButtonApply");
         // 
         // ButtonOk
         // 
         resources.ApplyResources(ButtonOk, "ButtonOk");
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
         glColumn1.ActiveControlItems = (System.Collections.ArrayList)resources.GetObject("glColumn1.ActiveControlItems");
         glColumn1.CheckBoxes = false;
         glColumn1.ImageIndex = -1;
         glColumn1.LastSortState = GlacialComponents.Controls.ColumnSortState.Descending;
         glColumn1.Name = "Column1";
         glColumn1.Parent = this.glacialList1;
         glColumn1.Text = "Species";
         glColumn1.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
         glColumn1.Width = 100;
         glColumn2.ActiveControlItems = (System.Collections.ArrayList)resources.GetObject("glColumn2.ActiveControlItems");
         glColumn2.CheckBoxes = false;
         glColumn2.ImageIndex = -1;
         glColumn2.LastSortState = GlacialComponents.Controls.ColumnSortState.Descending;
         glColumn2.Name = "Column1x";
         glColumn2.Parent = this.glacialList1;
         glColumn2.Text = "Purpose";
         glColumn2.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
         glColumn2.Width = 50;
         glColumn3.ActiveControlItems = (System.Collections.ArrayList)resources.GetObject("glColumn3.ActiveControlItems");
         glColumn3.CheckBoxes = false;
         glColumn3.ImageIndex = -1;
         glColumn3.LastSortState = GlacialComponents.Controls.ColumnSortState.Descending;
         glColumn3.Name = "Column2";
         glColumn3.Parent = this.glacialList1;
         glColumn3.Text = "sA Assignment";
         glColumn3.TextAlignment = System.Drawing.ContentAlignment.MiddleLeft;
         glColumn3.Width = 240;
         glColumn4.ActiveControlItems = (System.Collections.ArrayList)resources.GetObject("glColumn4.ActiveControlItems");
         glColumn4.CheckBoxes = false;
         glColumn4.ImageIndex = -1;
         glColumn4.LastSortState = GlacialComponents.Controls.ColumnSortState.Descending;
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
         this.glacialList1.GridLines = GlacialComponents.Controls.GLGridLines.gridNone;
         this.glacialList1.GridLineStyle = GlacialComponents.Controls.GLGridLineStyles.gridDot;
         this.glacialList1.GridTypes = GlacialComponents.Controls.GLGridTypes.gtItemsOnly;
         this.glacialList1.HeaderHeight = 22;
         this.glacialList1.HeaderStyle = GlacialComponents.Controls.GLHeaderStyles.hstNormal;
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
         // label2
         // 
         resources.ApplyResources(this.label2, "label2");
         this.label2.Name = "label2";
         // 
         // contextMenu1
         // 
         this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemAlwaysOnTop});
         // 
         // menuItemAlwaysOnTop
         // 
         this.menuItemAlwaysOnTop.Index = 0;
         resources.ApplyResources(this.menuItemAlwaysOnTop, "menuItemAlwaysOnTop");
         this.menuItemAlwaysOnTop.Click += new System.EventHandler(this.menuItemAlwaysOnTop_Click);
         this.menuItemAlwaysOnTop.Popup += new System.EventHandler(this.menuItemAlwaysOnTop_Popup);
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
         // InterpretationForm
         // 
         resources.ApplyResources(this, "$this");
         this.ContextMenu = this.contextMenu1;
         this.Controls.Add(this.buttonDown);
         this.Controls.Add(this.buttonUp);
         this.Controls.Add(this.label2);
         this.Controls.Add(this.groupBox1);
         this.Controls.Add(this.glacialList1);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
         this.MaximizeBox = true;
         this.MinimizeBox = true;
         this.Name = "InterpretationForm";
         this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
         this.Controls.SetChildIndex(this.ButtonHelp, 0);
         this.Controls.SetChildIndex(this.ButtonCancel, 0);
         this.Controls.SetChildIndex(this.ButtonApply, 0);
         this.Controls.SetChildIndex(this.ButtonOk, 0);
         this.Controls.SetChildIndex(this.glacialList1, 0);
         this.Controls.SetChildIndex(this.groupBox1, 0);
         this.Controls.SetChildIndex(this.label2, 0);
         this.Controls.SetChildIndex(this.buttonUp, 0);
         this.Controls.SetChildIndex(this.buttonDown, 0);
         this.groupBox1.ResumeLayout(false);
         this.ResumeLayout(false);
      }

      /// <summary>
      /// Initialize must build the species rows before Start selects a region and fills them, and
      /// both rely on the services located above.
      /// </summary>
      protected override void AcquireServices(CommonAndInterfaces.Utility.ServiceLocator loc, object[] parameters) {
         surveyManager = loc.LocateService(typeof(CommonAndInterfaces.Interop.SurveyManagement.ISurveyManager))
                            as CommonAndInterfaces.Interop.SurveyManagement.ISurveyManager;
         databaseManager = loc.LocateService(typeof(CommonAndInterfaces.Interop.SurveyManagement.ISurveyDatabaseManager))
                              as CommonAndInterfaces.Interop.SurveyManagement.ISurveyDatabaseManager;
         ParameterServer = loc.LocateService(typeof(CommonAndInterfaces.Interop.Parameter2.IParameterServer)) as CommonAndInterfaces.Interop.Parameter2.IParameterServer;
         screenManager = loc.LocateService(typeof(CommonAndInterfaces.Interop.ScreenManagement.IScreenManager))
                              as CommonAndInterfaces.Interop.ScreenManagement.IScreenManager;
         regionManager = loc.LocateService(typeof(CommonAndInterfaces.Interop.RegionManagement.IRegionManager))
                               as CommonAndInterfaces.Interop.RegionManagement.IRegionManager;
         // The database manager is registered as an asynchronous change observer only when it also
         // implements ISurveyDatabase; changes then arrive in NotifyDatabaseChanged.
         CommonAndInterfaces.ManagedInterfaces.ISurveyDatabase db = databaseManager as CommonAndInterfaces.ManagedInterfaces.ISurveyDatabase;
         if (db != null) {
            db.AddDatabaseChangeObserver(this, (int)CommonAndInterfaces.ManagedInterfaces.DatabaseChangeObserver.WhenToNotify.DBCO_ASYNC);
         }
         // With fewer than three arguments owner stays null and no close notification is sent.
         if (parameters.Length >= 3) {
            owner = parameters[2] as CommonAndInterfaces.Interop.MmiManagement.IFormOwner2;
         }
         // Debug logging is set up only when a status sink is found.
         object o = loc.LocateService(typeof(CommonAndInterfaces.Interop.StatusMessageManagement.IStatusMessageSink3));
         if (o != null) {
            CommonAndInterfaces.Utility.Logging.MsgLog.Initialize(o);
            CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("InterpretationForm.AcquireServices");
         }
         InitializeParameters(ParameterServer);
         Initialize();
         Start();
      }

      /// <summary>
      /// Reverses AcquireServices. The owner is told first, then the parameter subscriptions and
      /// the database observer are dropped, and finally every service reference is cleared.
      /// </summary>
      protected override void ReleaseServices() {
         if (owner != null) {
            owner.NotifyFormClosed(this);
         }
         TerminateParameters();
         CommonAndInterfaces.ManagedInterfaces.ISurveyDatabase db = databaseManager as CommonAndInterfaces.ManagedInterfaces.ISurveyDatabase;
         if (db != null) {
            db.RemoveDatabaseChangeObserver(this);
         }

         surveyManager = null;
         databaseManager = null;
         ParameterServer = null;
         screenManager = null;
         regionManager = null;
         currentRegion = null;
         owner = null;
      }
      /// <summary>
      /// Shows the form modelessly and reports 0 to the caller.
      /// </summary>
      protected override uint DisplayForm() {
         Show();
         return 0;
      }
      /// <summary>
      /// Builds the proxy set on the parameter server, wires one handler per parameter and
      /// subscribes; each handler skips the initial value it receives.
      /// </summary>
      private void InitializeParameters(object srv) {
         paramSet = new CommonAndInterfaces.Utility.Parameter.User.ParameterProxySet(srv);
         paramSet.Add(currentChannel.Initialize("SurveyManager/CurrentChannel"));
         paramSet.Add(horizontalAxis.Initialize("SurveyManager/HorizontalAxis"));
         paramSet.Add(regionList.Initialize("RegionManager/RegionListChange"));
         currentChannel.ValueChangeEvent 
            += new CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventHandler(CurrentChannelChanged);
         horizontalAxis.ValueChangeEvent 
            += new CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventHandler(HorizontalAxisChanged);
         regionList.AttributeChangeEvent 
             += new CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.AttributeChangeEventHandler(RegionListChanged);
         paramSet.Subscribe(serverApplicationPrefix);
      }

      /// <summary>
      /// paramSet must already exist, so this may only run after InitializeParameters.
      /// </summary>
      private void TerminateParameters() {
         paramSet.Terminate();
      }
      /// <summary>
      /// Loads the region that the region manager has selected and shows the bubble correction; an
      /// unexpected failure is logged and rethrown as a COMException.
      /// </summary>
      private void Start() {
         object objRegion = null;
         try {
            if (regionManager == null) {
               CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("InterpretationForm::Start - RegionManager not valid.");
               return;
            }
            // objRegion stays null when nothing is selected, which leaves currentRegion and the
            // rows as they were.
            regionManager.GetSelectedRegion(ref objRegion);

            if (objRegion != null) {
               SetNewRegion(objRegion);
            }

            // The bubble correction is read only when the region manager also provides parameters;
            // a failed read is logged and the label shows 0.00.
            CommonAndInterfaces.Interop.Parameter.IParameterProvider regionParam = regionManager as CommonAndInterfaces.Interop.Parameter.IParameterProvider;
            if (regionParam != null) {
               double corrValue = 0;
               try {
                  corrValue = (double)regionParam.GetParameter("BubbleCorrection");
               } catch (Exception e) {
                  CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("InterpretationForm::Start - failed to get bubble correction, " + e.Message);
               }
               labelBubbleCorrection.Text = corrValue.ToString("f2");
            }


         } catch (Exception e) {
            CommonAndInterfaces.Utility.Logging.MsgLog.LogDebugMessage("InterpretationForm::Start - Unexpected exception, " + e.Message);
            throw new COMException("InterpretationForm::Start - Unexpected exception");
         }
      }

      /// <summary>
      /// Lists the survey's species in their stored order, those that the order does not name
      /// after those that it does.
      /// </summary>
      private void Initialize() {
         // The row list is rebuilt here, but the list control is not cleared, so
         // NotifyDatabaseChanged clears it before calling this.
         speciesAssignments.Clear();
         if (surveyManager == null) {
            return;
         }
         // Maps each species code to its stored row index, parsed from pairs such as "5,1;9,0"
         // written by GenerateSortOrder; every pair must hold two integers.
         Hashtable rows = new Hashtable();
         if (surveyManager.SpeciesSortOrder != null) {
            foreach (string pair in surveyManager.SpeciesSortOrder.Split(';')) {
               string[] codeRow = pair.Split(',');
               rows[int.Parse(codeRow[0])] = int.Parse(codeRow[1]);
            }
         }
         // Species missing from the stored order get int.MaxValue and sort after the listed ones,
         // and OrderBy is stable, so those ties keep the survey's order. E.g. "5,1;9,0" with
         // species 5, 9 and 12 gives 9, 5, 12.
         speciesAssignments.AddRange(surveyManager.Species
            .Select(species => new SpeciesAssignmentInfo(species, this, species.Purpose,
               rows.ContainsKey(species.SpeciesCode) ? (int)rows[species.SpeciesCode] : int.MaxValue))
            .OrderBy(s => s.SortOrder).ToArray());
         foreach (SpeciesAssignmentInfo s in speciesAssignments) {
            // Setting Item attaches the percentage and absolute-value controls to the new row's
            // sub-items.
            s.Item = glacialList1.Items.Add(s.CommonName);
         }
      }

      /// <summary>
      /// Stores the order that GenerateSortOrder built, for the next Initialize to read.
      /// </summary>
      private void PersistSortOrder(string sortOrder) {
         if (surveyManager != null) {
            surveyManager.SpeciesSortOrder = sortOrder;
         }
      }

      /// <summary>
      /// Emits one code,index pair per species joined by ';', using the row's current list
      /// position. E.g. after species 5 and 9 swap places the result is "5,1;9,0". With no species
      /// it returns null, which Initialize skips.
      /// </summary>
      private string GenerateSortOrder() {
         string so = null;
         foreach (SpeciesAssignmentInfo s in speciesAssignments) {
            int index = glacialList1.Items.FindItemIndex(s.Item);
            int code = s.SpeciesID;
            string os = code.ToString() + "," + index.ToString();
            if (so != null) {
               so += ";";
            }
            so += os;
         }
         return so;
      }
      #endregion
      #region ParameterHandling
      /// <summary>Helper to follow change of current channel</summary>
      public void CurrentChannelChanged(object sender,
        CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args) {
         // The value delivered at subscription is skipped; later changes retitle the form and
         // reload the region's assignments.
         if (args.changeType == CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ChangeType.INITIAL_CHANGE)
            return;
         channelID = args.parameterValue.ToString();
         // An empty channel ID leaves the title and rows unchanged.
         if (channelID != null && channelID.Length > 0) {
            Text = "Interpretation, " + channelID;
            GetAssignmentData();
         }
      }
      /// <summary>Helper to follow change of horizontal axis</summary>
      public void HorizontalAxisChanged(object sender,
        CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args) {
         if (args.changeType == CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ChangeType.INITIAL_CHANGE)
            return;
         // The value arrives as text holding the enum's integer value.
         horizontalAxisEnum = (CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis)int.Parse(args.parameterValue.ToString());
      }

      /// <summary>Helper to handle region list change</summary>
      public void RegionListChanged(object sender,
         CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.AttributeChangeEventArgs args) {
         if (args.changeType == CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ChangeType.INITIAL_CHANGE)
            return;
         // A RegionChange naming the region already shown is ignored, so its rows are not cleared
         // and reloaded for nothing.
         if (args.attributeName == "RegionChange" && 
              !object.ReferenceEquals(currentRegion, args.attributeValue)) {
            SetNewRegion(args.attributeValue);
         }
         // Passing null keeps currentRegion but clears the rows and rereads its sA and assignment.
         if (args.attributeName == "RegionsRefresh") {
            SetNewRegion(null);  
         }
      }

      /// <summary>
      /// Helper to handle user changes. Set assignment database values.
      /// </summary>
      private void NotifyAssignmentChanged(SpeciesAssignmentInfo species) {
         // The summary runs first so assignedSa is current; then all rows are written to the
         // region.
         UpdateAssignmentSummary();
         SetAssignmentData();
      }

      /// <summary>
      /// Update assignment summary data
      /// </summary>
      private void UpdateAssignmentSummary() {
         // E.g. rows of 150 and 100 against a totalSa of 1000 show 250 and "25.0 %"; a totalSa of
         // 0 shows "0.0 %" without dividing.
         assignedSa = 0;
         foreach (SpeciesAssignmentInfo s in speciesAssignments) {
            assignedSa += s.absValue;
         }
         labelAssignedsA.Text = assignedSa.ToString("f0");
         float assignedSaRel = 0;
         if (totalSa != 0) {
            assignedSaRel = (float)((assignedSa * 100) / totalSa);
         }
         labelAssignedsARel.Text  = assignedSaRel.ToString("f1") + " %";
      }

      /// <summary>
      /// Set assignment data
      /// </summary>
      private void SetAssignmentData() {
         // Without a region nothing is stored.
         if (currentRegion == null) {
            return;
         }
         // Row 0 holds species codes and row 1 percentages, one column per species with a nonzero
         // share, packed from the left with remaining columns left at 0. E.g. shares 0, 30 and 20
         // for codes 1, 2 and 3 give {{2,3,0},{30,20,0}}.
         float[,] assData = new float[2, speciesAssignments.Count];
         int i = 0;
         foreach (SpeciesAssignmentInfo s in speciesAssignments) {
            if (s.relValue != 0) {
               assData[0, i] = s.SpeciesID;
               assData[1, i] = s.relValue;
               i++;
            }
         }
         currentRegion.SpeciesAssignment = assData;
      }

      /// <summary>
      /// Get assignment data from current region
      /// </summary>
      private void GetAssignmentData() {
         if (currentRegion == null) {
            return;
         }
         float[,] assData = null;
         try {
            // A failing read, or a value that is not a float[,], leaves assData null and the rows
            // keep their current values.
            assData = currentRegion.SpeciesAssignment as float[,];
         } catch (Exception) { }

         // Length counts both rows, so Length / 2 is the column count. Each species takes the
         // percentage from the first column holding its code; species not found keep their value.
         if (assData != null && assData.Length > 0) {
            foreach (SpeciesAssignmentInfo s in speciesAssignments) {
               for( int i = 0; i < assData.Length / 2; i++) {
                  int id = (int)assData[0,i];
                  if ( s.SpeciesID == id) {
                     s.relValue = assData[1,i];
                     break;
                  }
               }
            }
         }
         // Recomputes assignedSa from the loaded rows before the flag check can write them back.
         UpdateAssignmentSummary();          
         try {
            // The flags come back boxed as an int and only bit 0 is tested; a failed read skips
            // the write.
            uint interpFlags = (uint)(int)currentRegion.GetChannelData((uint)CommonAndInterfaces.Interop.EK60.RegionChannelDataType.RVAL_INTERP_FLAGS, null);
            if((interpFlags & 1) == 0){
               SetAssignmentData(); // re-save assignment data to set flag
            }
         } catch (Exception) { }
      }

      /// <summary>
      /// Clear percentage assignment of all species.
      /// </summary>
      private void ClearAssignment() {
         // Setting relValue to 0 also zeroes each row's absolute value through the property
         // setter.
         foreach (SpeciesAssignmentInfo s in speciesAssignments) {
            s.relValue = 0;
         }
      }
      /// <summary>
      /// A new region has been selected
      /// </summary>
      /// <param name="region"></param>
      private void SetNewRegion(object region) {
         // Clearing first makes a region with no stored assignment show zeros rather than the
         // previous region's values.
         ClearAssignment();
         if (region != null) {
            // A non-null argument replaces currentRegion, which becomes null if the argument is
            // not an IIntegrationRegion.
            currentRegion = region as CommonAndInterfaces.Interop.RegionManagement.IIntegrationRegion;
         }
         if (currentRegion != null) {
            CommonAndInterfaces.Interop.RegionManagement.RegionType rType = currentRegion.RegionType;
            double sa = 0;
            // The region's total sA becomes totalSa, the base for every percentage and for the
            // caps in SpeciesAssignmentInfo.
            currentRegion.GetSaValue(ref sa, 0, 0, (uint)CommonAndInterfaces.Interop.EK60.RegionChannelDataType.RVAL_SA_VALUE);
            totalSa = sa;
            labelTotalsA.Text = totalSa.ToString("f0");
            double[] dbls = new double[] { 0, 0 };
            object[] objs = new object[] { null, null };
            if (horizontalAxisEnum != CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis.VA_TIME) {
               currentRegion.GetExtension((uint)CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis.VA_TIME, ref objs[0], ref objs[1], ref dbls[0], ref dbls[1]);
               // Times are millisecond counts; multiplying by 10000 gives the 100-nanosecond
               // file-time ticks that DateTime.FromFileTime expects.
               long startTime = Convert.ToInt64(objs[0]);
               DateTime startDt = DateTime.FromFileTime(startTime * 10000);
               startDt = TimeZone.CurrentTimeZone.ToLocalTime(startDt);
            }
            // Fills objs with the region's start and end along the current axis; the type in each
            // slot depends on the axis, as the casts below show.
            currentRegion.GetExtension((uint)horizontalAxisEnum, ref objs[0], ref objs[1], ref dbls[0], ref dbls[1]);
            string minS = "";
            string maxS = "";
            switch (horizontalAxisEnum) {
               case CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis.VA_TIME:
                  if (objs[0] != null) {
                     long time = Convert.ToInt64(objs[0]);
                     DateTime dt = DateTime.FromFileTime(time * 10000);
                     dt = TimeZone.CurrentTimeZone.ToLocalTime(dt);
                  }
                  if (objs[1] != null) {
                     long time = Convert.ToInt64(objs[1]);
                     DateTime dt = DateTime.FromFileTime(time * 10000);
                     dt = TimeZone.CurrentTimeZone.ToLocalTime(dt);
                     maxS = dt.ToLongDateString();
                  }
                  break;
               case CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis.VA_PING:
               case CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis.VA_PING_INDEX:
                  // Ping numbers are padded to four digits, e.g. 7 gives "Ping0007".
                  if (objs[0] != null) {
                     minS = "Ping" + ((uint)objs[0]).ToString("D4");
                  }
                  if (objs[1] != null) {
                     maxS = "Ping" + ((uint)objs[1]).ToString("D4");
                  }
                  break;
               case CommonAndInterfaces.Interop.EKDefinitions.enumViewAxis.VA_DISTANCE:
                  // Distances are written with one decimal and nmi, e.g. 12.34 gives "12.3 nmi".
                  if (objs[0] != null) {
                     double val = (double)objs[0];
                     minS = val.ToString("f1") + " nmi";
                  }
                  if (objs[1] != null) {
                     maxS = ((double)objs[1]).ToString("f1") + " nmi";
                  }
                  break;

            }
            // Runs after totalSa is set, so the loaded percentages convert to absolute values
            // against this region's total.
            GetAssignmentData();
         }
      }
      #endregion
      #region MenuContextHandling
      /// <summary>
      /// Toggles TopMost and sets the clicked item's check mark to match.
      /// </summary>
      private void menuItemAlwaysOnTop_Click(object sender, System.EventArgs e) {
         if (TopMost) {
            TopMost = false;
         } else {
            TopMost = true;
         }
         System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
         if (item != null) {
            item.Checked = TopMost;
         }
      }

      /// <summary>
      /// Resyncs the check mark with TopMost when the menu item pops up.
      /// </summary>
      private void menuItemAlwaysOnTop_Popup(object sender, System.EventArgs e) {
         System.Windows.Forms.MenuItem item = sender as System.Windows.Forms.MenuItem;
         if (item != null) {
            item.Checked = TopMost;
         }
      }
      #endregion

      #region IFormControl Members

      /// <summary>
      /// The IFormControl members let the owning application close the form and move it in the
      /// z-order.
      /// </summary>
      public void CloseForm() {
         Close();
      }

      public void BringFormToFront() {
         BringToFront();
      }

      public void SendFormToBack() {
         SendToBack();
      }

      #endregion
      #region Helper class

      /// <summary>
      /// One list row. It binds an ISpecies to its GLItem, to a UserControl1 percentage control in
      /// sub-item 2 and to a NumericUpDown for absolute sA in sub-item 3, and keeps absAssignment
      /// in step with both against owner.totalSa.
      /// </summary>
      class SpeciesAssignmentInfo {
         CommonAndInterfaces.Interop.SurveyManagement.ISpecies species;
         GlacialComponents.Controls.GLItem item;
         UserControl1 control;
         InterpretationForm owner;
         NumericUpDown edit;
         /// <summary>
         /// Absolute sA assigned to this species; the percentage is held only in control.
         /// </summary>
         double absAssignment;
         /// <summary>
         /// Stored row index, or int.MaxValue when the species is absent from the stored order.
         /// </summary>
         int sortOrder;
         int speciesPurpose;

         public SpeciesAssignmentInfo(CommonAndInterfaces.Interop.SurveyManagement.ISpecies s, InterpretationForm o, int sp, int so) {
            species = s;
            owner = o;
            sortOrder = so;
            speciesPurpose = sp;
            absAssignment = 0;
         }

         public GLItem Item {
            get {
               return item;
            }
            set {
               // The row must have at least four sub-items, matching the four columns; any
               // exception is swallowed, and only the controls created before it remain attached.
               try {
                  item = value;
                  
                  // attach percentage control
                  control = new UserControl1();
                  control.Value = 0;
                  control.Tag = this;
                  control.ValueChangedEvent += new UserControl1.ValueChangedEventHandler(AssignmentChangedEventHandler);
                  item.SubItems[2].Control = control;
                  item.SubItems[2].BackColor = Color.LightGray;

                  // attach purpose text
                  item.SubItems[1].Text = speciesPurpose.ToString();
                  item.SubItems[1].BackColor = Color.LightGray;

                  // attach absolute value control
                  edit = new NumericUpDown();
                  edit.Value = 0;
                  // The limit is raised so that large absolute sA values are accepted, since the
                  // NumericUpDown default maximum is 100.
                  edit.Maximum = decimal.MaxValue;
                  edit.Tag = this;
                  edit.ValueChanged += new System.EventHandler(abs_ValueChanged);
                  item.SubItems[3].Control = edit;
                  item.SubItems[3].BackColor = Color.LightGray;
               } catch ( Exception ) { }
            }
         }

         public int SortOrder {
            get {
               return sortOrder;
            }
            set {
               sortOrder = value;
            }
         }

         public int SpeciesPurpose {
            get {
               return speciesPurpose;
            }
            set {
               speciesPurpose = value;
            }
         }

         public string CommonName {
            get {
               return species.CommonName;
            }
         }

         public float relValue {
            get {
               // Reading requires Item to have been set, because control is created there.
               return control.Value;
            }
            set {
               try {
                  control.Value = value;
                  // E.g. 25 with a totalSa of 800 gives 200; any failure leaves absAssignment at
                  // 0.
                  absAssignment = owner.totalSa * value/100;
                  edit.Value = (decimal)absAssignment;
               } catch (Exception) {
                 absAssignment = 0;
               }
            }
         }

         public double absValue {
            get {
               return absAssignment;
            }
            set {
               try {
                  absAssignment = value;
                  edit.Value = (decimal)absAssignment;
                  // The percentage is truncated to an int, e.g. 333 of 1000 shows 33.
                  int rel = (int)((absAssignment * 100) / owner.totalSa);
                  control.Value = rel;
               } catch (Exception) { } 
            }
         }
    
         public int SpeciesID {
            get {
               return species.SpeciesCode;
            }
         }

         /// <summary>
         /// Handles changes in absolute assignment percentage.
         /// </summary>
         public void AssignmentChangedEventHandler(object sender, EventArgs args) {
            try {
               // Example: totalSa 1000, assignedSa 800 and this row at 300. Raising it to 60% asks
               // for 600, an increase of 300 against 200 still free, so the row is capped at 500
               // and the control reset to 50%. Smaller increases and decreases take the requested
               // value.
               double abs = owner.totalSa * control.Value / 100;
               if ((abs > absAssignment) && ((abs - absAssignment) > (owner.totalSa - owner.assignedSa))) {
                  absAssignment += (owner.totalSa - owner.assignedSa);
                  float rel = (float)((absAssignment * 100) / owner.totalSa);
                  control.Value = rel;
               } else {
                  absAssignment = (owner.totalSa * control.Value) / 100;
               }
               // The box is not focused during this update, so abs_ValueChanged ignores the
               // change.
               edit.Value = (decimal)absAssignment;
               owner.NotifyAssignmentChanged(this);
            } catch (Exception) {
               // On any failure the percentage is reset to 0.
               control.Value = 0;
            }
         }

         private void abs_ValueChanged(object sender, System.EventArgs e) {
            try {
               // Only changes made while the box has focus count. Values written by relValue,
               // absValue or the percentage handler return here, so the two controls do not keep
               // updating each other.
               if (!edit.Focused) {
                  return;
               }
               // This is the same cap as in the percentage handler: an increase larger than
               // totalSa minus assignedSa adds only the free amount, which is written back to the
               // box.
               if (((double)edit.Value > absAssignment) && (((double)edit.Value - absAssignment) > (owner.totalSa - owner.assignedSa))) {
                  absAssignment += (owner.totalSa - owner.assignedSa);
                  edit.Value = (decimal)absAssignment;
               } else {
                  absAssignment = (double)edit.Value;
               }
               // The percentage is derived from the absolute value, e.g. 250 of 1000 gives 25.
               float rel = (float)((absAssignment * 100) / owner.totalSa);
               control.Value = rel;
               owner.NotifyAssignmentChanged(this);
            } catch (Exception) {
            }
         }
      }

      #endregion

      /// <summary>
      /// Moves the first selected row up one place; a row already at the top, or one not found
      /// (-1), is left alone.
      /// </summary>
      private void buttonUp_Click(object sender, EventArgs e) {
         if (glacialList1.SelectedItems.Count == 0) {
            return;
         }
         int i = glacialList1.Items.FindItemIndex((GLItem)glacialList1.SelectedItems[0]);
         if (i < 1) {
            return;
         }
         GlacialComponents.Controls.GLItem ti = glacialList1.Items[i - 1];
         glacialList1.Items[i - 1] = glacialList1.Items[i];
         glacialList1.Items[i] = ti;
         glacialList1.Refresh();
         // The new order is saved at once, so the next Initialize restores it.
         PersistSortOrder(GenerateSortOrder());
      }

      private void buttonDown_Click(object sender, EventArgs e) {
         if (glacialList1.SelectedItems.Count == 0) {
            return;
         }
         // Uses the last selected row; the bottom row cannot move further down.
         int i = glacialList1.Items.FindItemIndex((GLItem)glacialList1.SelectedItems[glacialList1.SelectedItems.Count - 1]);
         if (i > glacialList1.Items.Count - 2) {
            return;
         }
         GlacialComponents.Controls.GLItem ti = glacialList1.Items[i + 1];
         glacialList1.Items[i + 1] = glacialList1.Items[i];
         glacialList1.Items[i] = ti;
         glacialList1.Refresh();
         PersistSortOrder(GenerateSortOrder());
      }

      #region ISurveyDatabaseChangeObserver Members

      /// <summary>
      /// Database changes rebuild the rows and then reload the selected region, in that order
      /// because Start fills the new rows.
      /// </summary>
      public void NotifyDatabaseChanged(long hint) {
         glacialList1.Items.Clear();
         Initialize();
         Start();
      }

      #endregion
   }
}
