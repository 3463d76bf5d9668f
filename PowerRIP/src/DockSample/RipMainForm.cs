/*
 * The main window: it hosts four dockable panels (a solution tree, properties, devices and output)
 * and one document per open job inside a dock panel, and it keeps the toolbar and the File and
 * Edit menus in step with the selected tree node. Startup runs in Load. It checks for a second
 * copy, reads the binary settings file, wires the log and status sinks, registers with the shared
 * node notifier, loads the solution and restores the saved dock layout. After that, selection
 * events from the notifier flow through FromNodeSelectionChanged into the SelectedNode and
 * MainMnpNode setters. Those setters rebuild the dynamic menu and toolbar items and open or reuse
 * job documents. On close, running print jobs can be stopped, and the solution, the layout and the
 * settings are written back. A timer keeps refreshing a status label with memory and activation
 * figures.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using System.Drawing;
using JallaLor;
using System.IO;
using GarroDex;
using System.Diagnostics;
using Devices;
using Hit;
using RipStr;
using PowerRIP;
using LanmeNia;
using ControlBase;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.VisualBasic.Devices; // VisualBasic.dll referansý eklenmelidir.
using System.Text;
using System.Threading;
using MirPaint.SystemLayer;
using MTreeNode = JallaLor.MTreeViewCC.MTreeNode;
using MyTreeNode = JallaLor.MTreeViewCC.MyTreeNode;
using MDeviceNode = JallaLor.MTreeViewCC.MDeviceNode;
using MyContextMenuStrip = JallaLor.MTreeViewCC.MyContextMenuStrip;
using MyToolStripItem = JallaLor.MTreeViewCC.MyToolStripItem;
using NodeEventArgs = JallaLor.NodeHandlerNotifier.NodeEventArgs;
using NodeSelectionChangedEventDelegate = JallaLor.NodeHandlerNotifier.NodeSelectionChangedEventDelegate;
using INodeEventHandlerNotifier = JallaLor.NodeHandlerNotifier.INodeEventHandlerNotifier;
using INodeEventHandler = JallaLor.NodeHandlerNotifier.INodeEventHandler;
using INodeEventNotifier = JallaLor.NodeHandlerNotifier.INodeEventNotifier;
using MDefaultProfiles = Hit.ProfileApplicator.MDefaultProfiles;
using LcmsWrapper = Hit.LCMS.LcmsWrapper;

namespace DockSample
{
	/// <summary>
	/// Summary description for Form1.
	/// </summary>
	public class RipMainForm :	Form	, IStatusViewer
								,INodeEventHandlerNotifier, INodeEventHandler, INodeEventNotifier
	{
		/// <summary>
		/// One instance of each dockable panel, created in the constructor.
		/// GetContentFromPersistString returns these same objects when a saved layout is loaded, so
		/// each panel exists once per form.
		/// </summary>
		protected RipSolutionExplorerForm _solutionExplorer;
		protected RipPropertiesForm _propertyWindow;
		protected DummyOutputWindow _outputWindow;
		protected PowerRIP.RipDevicesForm _devicesWindow;
		protected Size _szLastAddedMnp = new Size(150,200);
		protected SizeF _resolutionLastAddedMnp = new System.Drawing.SizeF(96, 96);
		private bool _bSettingsLoaded = false;
		/// <summary>
		/// When false, RipMainForm_Closing deletes DockPanel.config instead of saving it.
		/// </summary>
		private bool _bSaveLayout = true;
		/// <summary>
		/// Wraps GetContentFromPersistString and is passed to LoadFromXml, so a saved layout is
		/// rebuilt from the existing panel instances rather than new ones.
		/// </summary>
		private DeserializeDockContent _deserializeDockContent;


		/// <summary>
		/// The node whose context menu currently supplies the dynamic toolbar and menu items.
		/// NodeToToolBar and ClearDynamicMenuItems read it as the previous node, so it is assigned
		/// only inside the SelectedNode setter, after they have run.
		/// </summary>
		private MyTreeNode _selectedNode = null;
		/// <summary>
		/// The top-level job node whose document is current. The rotate and flip commands return at
		/// once while it is null, and GetActiveDocument falls back to the document that contains
		/// it.
		/// </summary>
		private MTreeNode _mainMnpNode = null;
		
		/// <summary>
		/// Backing delegate for ToNodeSelectionChangedEvent. It is null until something subscribes,
		/// and OnNotifyNodeEvent checks for that before raising.
		/// </summary>
		private NodeSelectionChangedEventDelegate _nodeSelectionChangedEvent;
		
		/// <summary>
		/// Converted to the stored intent constant through ProfileIntend, never by numeric value.
		/// </summary>
		public enum IntendType
		{
			Perceptual,
			Relative,
			Saturation,
			Absolute
		}



		#region Controls
		/// <summary>
		/// Controls built by InitializeComponent. Load and LanguageRefreshUI later replace some of
		/// their images and texts, and NodeToToolBar and NodeToMenu add and remove items at run
		/// time.
		/// </summary>
		private System.Windows.Forms.ImageList ımageList;
		private System.Windows.Forms.ToolStrip toolBar;
		private System.Windows.Forms.ToolStripButton newToolStripButton;

		private System.Windows.Forms.MenuStrip menuStrip1;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripMenuItem toolsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem customizeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem contentsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem ındexToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem viewStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
		private System.Windows.Forms.ToolStripButton toolStripButtonZoomIn;
		private System.Windows.Forms.ToolStripButton toolStripButtonZoomOut;
		private System.Windows.Forms.ToolStripMenuItem solutionExplorerToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem propertyWindowToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem resetWindowToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemCreateProfile;
		private System.Windows.Forms.StatusStrip statusBar;
		private System.Windows.Forms.ToolStripProgressBar toolStripProgressBar1;
		/// <summary>
		/// Its only drop-down entry is Cancel. The SelectedNode setter keeps its visibility equal
		/// to that of the progress bar.
		/// </summary>
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton1;
		private System.Windows.Forms.ToolStripMenuItem cancelToolStripMenuItem;
		/// <summary>
		/// Hosts both the panels and the job documents. Its DocumentStyle decides whether documents
		/// are MDI children or dock contents, and every document lookup in this form branches on
		/// it.
		/// </summary>
		private DockPanel dockPanel1;
		private System.Windows.Forms.ToolStripButton layoutsToolStripButton1;
		private System.Windows.Forms.ToolStripButton toolStripButtonDevices;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem devicesWindowToolStripMenuItem2;
		private System.Windows.Forms.ToolStripButton toolStripButtonProperties;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
		private System.Windows.Forms.ToolStripButton toolStripButtonOutput;
		private System.Windows.Forms.ToolStripMenuItem outputWindowToolStripMenuItem2;
		private System.Windows.Forms.ToolStripButton toolStripButtonSettings;
		private System.Windows.Forms.ToolStripDropDownButton toolStripDropDownButton2;
		private System.Windows.Forms.ToolStripMenuItem cihazToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem özellikToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem çıktıToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem settingsToolStripMenuItem;
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
		/// <summary>
		/// Receives the text passed to SetStatus, through AsynkronAddLog on the UI thread.
		/// </summary>
		private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel2;
		private ToolStripMenuItem layoutsToolStripMenuItem;
		private ToolStripMenuItem languageToolStripMenuItem;
		private ToolStripMenuItem turkishToolStripMenuItem;
		private ToolStripMenuItem englishToolStripMenuItem;
		private ToolStripMenuItem selectionToolStripMenuItem;
		private ToolStripMenuItem panToolStripMenuItem;
		private ToolStripMenuItem zoomInToolStripMenuItem;
		private ToolStripMenuItem zoomOutToolStripMenuItem;
		private ToolStripMenuItem settingsToolStripMenuItem1;
		private ToolStripMenuItem temporaryPathToolStripMenuItem;
		private ToolStripMenuItem baseSettingsTSMtem;
		private ToolStripMenuItem tsmiZoomIn;
		private ToolStripMenuItem tsmiZoomOut;
		private ToolStripSeparator toolStripSeparator4;
		/// <summary>
		/// RefreshRamStatusLabel rewrites this label with memory and activation text, and its back
		/// color signals how much memory is free.
		/// </summary>
		private ToolStripStatusLabel toolStripStatusLabel3;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Created with a 5000 ms interval and enabled in Load. Each tick refreshes the memory and
		/// activation label.
		/// </summary>
		private System.Windows.Forms.Timer timerRamStatus;
		/// <summary>
		/// The designer toolbar holds twelve items; Load replaces this with the actual count.
		/// </summary>
		private int rijitToolBarItemCount = 12;
		private ToolStripMenuItem registrationToolStripMenuItem;
		private ToolStripMenuItem registerToolStripMenuItem1;
		private ToolStripMenuItem unRegisterToolStripMenuItem1;
		private ToolStripMenuItem updateToolStripMenuItem;
		private ToolStripStatusLabel PrintStatusLabel;





		#endregion
		

		#region Constructor
		/// <summary>
		/// Panels are created before InitializeComponent and the node notifier before Load
		/// registers with it. Any exception here is only shown in a message box and the form is
		/// still constructed.
		/// </summary>
		public RipMainForm()
		{
			try{
            // The splash image is loaded from Settings\Icons under the startup folder. If any step
            // throws, the lines after it are skipped, including InitializeComponent, and only the
            // message box is shown.
            Bitmap Splashbmp = (Bitmap)Image.FromFile(Path.Combine(Application.StartupPath, "Settings", "Icons", "miracle-powerrip.png"));
            new Splash(Splashbmp);
            // Activation is attempted on every start, before any panel exists. Its result is not
            // checked here; the status label reports it later.
            OldRipWrapper.mirActivateProduct();
            // The notifier is kept in a static field, so all code that reaches RipMnpRegisters
            // uses this same instance.
            RipMnpRegisters._nodeHandlerNotifier = new NodeHandlerNotifier();
			_solutionExplorer= new RipSolutionExplorerForm();
			_propertyWindow = new RipPropertiesForm();
			_devicesWindow =  new RipDevicesForm();
			_outputWindow = new DummyOutputWindow();

			// InitializeComponent hooks the Load, Closing and FormClosing handlers, so none of
			// them can run if construction stops before this call.
			InitializeComponent();
            
			


			}catch (Exception ex){
				MessageBox.Show(ex.Message);
			}
		}
		#endregion

		#region Properties


		#region MainNodes
		public MTreeNode MainMnpNode
		{
			get{
				return _mainMnpNode;
			}
			// Selecting a node of an already open job reuses that job's document, found through
			// FindDocument; otherwise a new document is created for the node. A null value leaves
			// the current main node unchanged.
			set{
				// Uses the same lock as the SelectedNode setter and the progress handlers, so
				// opening a document does not interleave with a selection change or a progress
				// update.
				lock(this){
				if (value == null) return;

				RipDoc doc = (RipDoc)FindDocument(value);
				// The main node is replaced even when an existing document is reused, so later
				// zoom commands and document lookups work on the newly selected job.
				_mainMnpNode = value;
				bool bNew = false;
				if (doc==null){
					bNew = true;
					doc = new RipDoc();
					doc.MTreeNode = _mainMnpNode;
					doc.Text = _mainMnpNode.Name;
					doc.TabText = doc.Text;
				}
				// The title is refreshed from the node name for reused documents too, so a renamed
				// node updates its tab when it is selected again.
				doc.Text = doc.MTreeNode.Name;
				doc.TabText = doc.Text;
				// In SystemMdi style documents are MDI children of this form; in every other style
				// they are hosted by the dock panel.
				if (dockPanel1.DocumentStyle == DocumentStyle.SystemMdi){
					doc.MdiParent = this;
					doc.Show();
				}
				else{
					doc.Show(dockPanel1);
				}
			}}
		}
		#endregion

		#region SelectedChild

		public MyTreeNode SelectedNode
		{
			get{
				return _selectedNode;
			}
			// The old dynamic items are removed while _selectedNode still holds the previous node,
			// then the new node's items are added; assigning _selectedNode first would unhook the
			// wrong handlers. A null value clears the dynamic items but leaves _selectedNode on
			// the previous node.
			set{
				lock(this){
			
				ClearDynamicMenuItems(_selectedNode);
				NodeToMenu(value);
				NodeToToolBar(value);


				if ( value == null)	return;
				if (value is MTreeNode){
					RipDoc doc = (RipDoc)FindDocument((MTreeNode)value);
				}
				_selectedNode = value;
				// The progress bar and its cancel drop-down are shown only while the selected node
				// is a running device node.
				if (_selectedNode is MDeviceNode ){
					// Running is read only once, at selection time. After that, ProgressChanged
					// shows the bar for this node as its progress reports arrive.
					if (((MDeviceNode)_selectedNode).Running){
						toolStripProgressBar1.Visible = true;
					}
					else{
						toolStripProgressBar1.Visible = false;
					}
				}
				else{
					toolStripProgressBar1.Visible = false;
				}
				toolStripDropDownButton1.Visible = this.toolStripProgressBar1.Visible;
			}}
		}
		#endregion

		#region Profile Dialog Properties

		/// <summary>
		/// Maps between the dialog enum and the intent constant stored in MDefaultProfiles. A
		/// stored value matching none of the four constants reads as Perceptual.
		/// </summary>
		public IntendType ProfileIntend
		{
			get{
				
				if (MDefaultProfiles.IntendType == LcmsWrapper.INTENT_PERCEPTUAL){
					return IntendType.Perceptual;
				}
				if (MDefaultProfiles.IntendType == LcmsWrapper.INTENT_RELATIVE_COLORIMETRIC ){
					return IntendType.Relative;
				}
				if (MDefaultProfiles.IntendType == LcmsWrapper.INTENT_SATURATION){
					return IntendType.Saturation;
				}
				if (MDefaultProfiles.IntendType == LcmsWrapper.INTENT_ABSOLUTE_COLORIMETRIC){
					return IntendType.Absolute;
				}

				return IntendType.Perceptual;
			}
			// Each test is separate, and the four enum members map to the four intent constants. A
			// value cast from an integer outside those members matches no test and leaves the
			// stored intent unchanged.
			set{
				
				if (value == IntendType.Perceptual){
					MDefaultProfiles.IntendType = LcmsWrapper.INTENT_PERCEPTUAL;
				}
				if (value == IntendType.Relative ){
					MDefaultProfiles.IntendType = LcmsWrapper.INTENT_RELATIVE_COLORIMETRIC ;
				}
				if (value == IntendType.Saturation){
					MDefaultProfiles.IntendType = LcmsWrapper.INTENT_SATURATION;
				}
				if (value == IntendType.Absolute){
					MDefaultProfiles.IntendType = LcmsWrapper.INTENT_ABSOLUTE_COLORIMETRIC;
				}

			}
		}

		/// <summary>
		/// Forwards to the static MDefaultProfiles, so the value is shared by the whole process.
		/// SaveSettings writes it as its own record.
		/// </summary>
		public bool IsRGBAdobe
		{
			get{
				return MDefaultProfiles.IsAdobeRGB;
			}
			set{
				MDefaultProfiles.IsAdobeRGB = value;
			}
		}

		/// <summary>
		/// Also process-wide. SaveSettings does not store it as a separate record but as bit 0x80
		/// of the intent integer.
		/// </summary>
		public bool UseBPC
		{
			get{
				return MDefaultProfiles.UseBPC;
			}
			set{
				MDefaultProfiles.UseBPC = value;
			}
		}

		
		/// <summary>
		/// Forwards to the static Device.BrightnessEffect, so the value is shared by all devices.
		/// </summary>
		public Size BrightnesEffect
		{
			get{
				return Device.BrightnessEffect;
			}
			set{
				Device.BrightnessEffect = value;
			}
		}

		#endregion

		#region System
		public static string HeaderOrientationDefault
		{
			// Accepts one of the names in HeaderOrientationValues; a name Enum.Parse rejects is
			// logged and the current default stays.
			set{
				try{
					MTreeViewCC.HeaderOrientationDefault = (MContainer.HeaderAnchorOrientation)Enum.Parse(typeof(MContainer.HeaderAnchorOrientation)
										,value);
				}catch{
					MiracleObject.AddLog("Container.HeaderAnchorOrientation geçersiz değere set edilmak istendi!");
				}
			}
			// Returns the enum member name, the same form the setter passes to Enum.Parse, so a
			// read value can be written back unchanged.
			get{
				return MTreeViewCC.HeaderOrientationDefault.ToString();
			}
		}
		/// <summary>
		/// These strings are passed to Enum.Parse in the setter above, so each must match an enum
		/// member name exactly.
		/// </summary>
		public static string[] HeaderOrientationValues
		{
			get
			{
				// A new array is built on each call, so a caller that changes its copy does not
				// alter what the next caller gets.
				string[] strArr = new string[4];
				strArr[0] = "Top";
				strArr[1] = "TopSmall";
				strArr[2] = "OnJob";
				strArr[3] = "None";
				return strArr;
			}
		}
		#endregion

		#endregion

		#region RipMainForm

		/// <summary>
		/// The steps below run in order. Later steps read values that LoadSettings places in
		/// AppStatics and in the static tree defaults. Most failures are counted in error_count
		/// instead of stopping the load.
		/// </summary>
		private void RipMainForm_Load(object sender, EventArgs e)
		{
			try{
				// Applied early so the already-running message below uses the configured language;
				// a bad culture ID is ignored and the current culture stays.
				RipStr.MStrings.Culture = new CultureInfo( AppStatics._CultureID);}
			catch{}
			
			// The timer starts before the instance check. Its first tick comes five seconds later,
			// unless a selection event refreshes the label sooner through
			// FromNodeSelectionChanged.
			timerRamStatus.Enabled = true;

			// Counts processes of the same name whose executable path matches this one. The
			// current process is included, so a count above 1 means another copy is running.
			String strModName = Process.GetCurrentProcess().MainModule.FileName;
			Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
			
			int count = 0;
			foreach (Process p in processes)
			{
				if (strModName == p.MainModule.FileName)
				{
					count++;
				}
			}
			if (count > 1)
			{
				MessageBox.Show(MStrings.AlreadyRunning);
				// The return skips every step below for the second copy. _bSettingsLoaded is still
				// false, so RipMainForm_FormClosing will not call SaveSettings if it runs for this
				// copy.
				Application.Exit();
				return;
			}





			
			
			// Each failure below appends a numbered line. For example, a missing settings file
			// followed by a failed solution load gives "(1) Unable to load settings file!" and
			// then "(3)..." or "(2)...", depending on how many steps failed in between.
			StringBuilder errStrings = new StringBuilder(10000);
			errStrings.Append("Internal error at loading the settings!" + Environment.NewLine);
			int error_count = 0;
			// Log and status sinks are wired before LoadSettings and the later startup steps,
			// which report through MiracleObject.
			MiracleObject._logViewer = _outputWindow;
			MiracleObject._statusViewer = this;
			// SetStatus posts through this delegate, so it must be assigned before status updates
			// are expected to show.
			addLogDelegate = new AsynkronAddLogDelegate(AsynkronAddLog);

			JobLogger.Log("Rip Started");
			
			#region Load Settings
			try{				
				LoadSettings();
				// Set only after a complete load. RipMainForm_FormClosing saves only when this is
				// true, so a settings file that failed to load is not overwritten on exit.
				_bSettingsLoaded = true;
				// The culture is applied again after LoadSettings has run; the assignment at the
				// start of Load only covers messages shown before this point.
				RipStr.MStrings.Culture  = new CultureInfo(AppStatics._CultureID);
			}catch(Exception ex){
				errStrings.Append("("+(++error_count).ToString()+") Unable to load settings file!"+ Environment.NewLine);
				MiracleObject.AddLog("Settings okunamadı! "+ex.Message);
				MessageBox.Show(MStrings.ErroronLoadSettings);
			}
			try{
				// Hands FileMifReader two static callbacks, AppStatics.GetColorwayDir and
				// FileMifVariantViewerForm.ViewAndGetVariants. An exception while assigning them
				// is swallowed.
				FileMifReader.GetColorwayPath = new FileMifReader.GetColorwayPathDelegate(AppStatics.GetColorwayDir);
				FileMifReader._ViewAndGetVariants = new FileMifReader.ViewAndGetVariants(FileMifVariantViewerForm.ViewAndGetVariants);
			}catch{}
			
			// Runs after LoadSettings, so the menu texts and language check marks match the loaded
			// culture. It also re-sends the current selection, which is still null at this point.
			LanguageRefreshUI();
			AppStatics appStatics = new AppStatics();
			// The temp directory that LoadSettings put into AppStatics is copied to MDataPyramid.
			// The settings dialog repeats this copy whenever it is confirmed.
			MDataPyramid._tempDirPath = appStatics.TempDir;
			// The last visited folder becomes the working directory only if it still exists. On
			// exit, SaveSettings writes Environment.CurrentDirectory back as this value.
			if (Directory.Exists(AppStatics.LastVisitedPath)){
				Environment.CurrentDirectory = AppStatics.LastVisitedPath;
			}
			#endregion

			// Only the width comes from the settings (DefaultMediaWidthCM, with the fallback of
			// 160). The height keeps its current value.
			MTreeViewCC._szLastAddedMnp = new Size(AppStatics.DefaultMediaWidthCM, MTreeViewCC._szLastAddedMnp.Height);
			UI.InitScaling(this);
			_solutionExplorer.RightToLeftLayout = this.RightToLeftLayout;
			
			#region Set DockContent
			try{
				_deserializeDockContent =  new DeserializeDockContent(GetContentFromPersistString);
			}catch(Exception ex){
				errStrings.Append("("+(++error_count).ToString()+") Windows location settings not loaded! Please click 'Reset Layout' button in the menu. ->"+ Environment.NewLine);
				MessageBox.Show("Windows location settings not loaded! Please click 'Reset Layout' button in the menu. ->"+ ex.Message);
			}
			DeviceContext._dcCount = 0;
			#endregion

			try{
				// Lets the solution explorer close the document of a node through CloseNode. Any
				// failure during the assignment is ignored.
				_solutionExplorer._CloseNode = new MTreeViewCC.CloseNodeDelegate(CloseNode);
			}catch{}
			
			// Remembers how many toolbar items are fixed; every item from this index on is a
			// dynamic item added by NodeToToolBar. It must be taken before any node is selected.
			rijitToolBarItemCount = toolBar.Items.Count;
			{

				Image img = null;

				try{
					// The image is optional. If the file is missing, the property window simply
					// has no comment image.
					img = Image.FromFile(Path.Combine(Application.StartupPath, "Settings", "Icons", "PropertiesForm.png"));
					_propertyWindow.DocCommentImage = img;
				}catch{}


				// This form both raises node events through ToNodeSelectionChangedEvent and
				// receives them in FromNodeSelectionChanged, through the shared notifier made in
				// the constructor.
				RipMnpRegisters._nodeHandlerNotifier.RegisterNodeNotifier(this); 
				RipMnpRegisters._nodeHandlerNotifier.RegisterHandler(this);				// Aðaçta Secilme Olaylarýný Dinliyor
				
				
				try{
					// The two icons are set inside the same try block. If LoadSolution throws,
					// they are skipped and the designer images stay.
					this._solutionExplorer.LoadSolution();
					
					newToolStripButton.Image		= MTreeViewCC.GetIcon("new.png");
					layoutsToolStripButton1.Image	= MTreeViewCC.GetIcon("Layouts.png");
				
				}catch(Exception ex){
					errStrings.Append("("+(++error_count).ToString()+") Unable to load solution."+ Environment.NewLine);
					// When the saved solution cannot be loaded, empty main nodes are created so
					// the devices list below still has a tree to bind to.
					_solutionExplorer.InitMainNodes();

					MiracleObject.AddLog(ex.Message);
				}
				
				// Runs whether the saved solution loaded or InitMainNodes replaced it, so the
				// devices list always gets a tree and the device node index.
				_devicesWindow.InitList(_solutionExplorer.Tree,_solutionExplorer.DeviceNodeIndex );

				// Forced visible here. The first selection change hides it again unless the
				// selected node is a running device node.
				toolStripProgressBar1.Visible = true;
				// Device nodes report through these two handlers on this form. ProgressChanged
				// updates only the selected node's progress, while RunWorkerCompleted resets the
				// bar for any device node.
				_solutionExplorer.Tree.ProgressChangedEventHandler = new MTreeViewCC.MDeviceNode.MyEventFunction(ProgressChanged);
				_solutionExplorer.Tree.RunWorkerCompletedEventHandler = new MTreeViewCC.MDeviceNode.MyWorkerComplatedEventFunction(RunWorkerCompleted);

				// The layout is restored only when the file exists; a deleted file means the next
				// start uses the default layout.
				string configFile = Path.Combine(Application.StartupPath, "DockPanel.config");
				try{
					if (File.Exists(configFile)){
						// Errors in this step go to AddErr instead of errStrings, so a broken
						// layout file does not trigger the startup message box.
						dockPanel1.LoadFromXml(configFile, _deserializeDockContent);
					}
				}catch(Exception ex){
					MiracleObject.AddErr("Layout LoadConfigFileError!","RipMainForm.Load From config error!");
					MiracleObject.AddErr(ex.Message.ToString(),ex.ToString());
				}
				#region Finallize Form
				try{
					// The window title is built from the product name and version of the running
					// assembly, replacing the designer text.
					this.Text =Application.ProductName+"  "+Application.ProductVersion;
				}
				catch(Exception ex){
					MiracleObject.AddLog(ex.Message);
				}

				// All startup failures collected above are shown in one numbered message instead
				// of one dialog each.
				if (error_count>0) MessageBox.Show(errStrings.ToString());
				#endregion
			}
		}

		/// <summary>
		/// Closes the document whose node contains n. When no such document is open, nothing
		/// happens.
		/// </summary>
		private void CloseNode(MTreeNode n)
		{
			RipDoc doc = (RipDoc)FindDocument(n);
			if (doc!=null){
				doc.Close();
			}
		}

		/// <summary>
		/// Maps a persist string from DockPanel.config back to the single panel instance of that
		/// type. The strings are full type names, so renaming or moving a panel class stops the
		/// saved layout from finding it; unknown strings yield null.
		/// </summary>
		private WeifenLuo.WinFormsUI.Docking.IDockContent GetContentFromPersistString(string persistString)
		{
				
			if (persistString == typeof(RipSolutionExplorerForm).ToString())
				return _solutionExplorer;
			else if (persistString == typeof(RipPropertiesForm).ToString())
				return _propertyWindow;
			else if (persistString == typeof(RipDevicesForm).ToString())
				return _devicesWindow;
			else if (persistString == typeof(DummyOutputWindow).ToString())
				return _outputWindow;

			return null;
		}

		/// <summary>
		/// If jobs are printing or waiting the user must confirm stopping them; choosing Cancel
		/// keeps the form open and skips every save below.
		/// </summary>
		private void RipMainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			#region Save Settings
			try{
				// Both the confirmation and mirDPSExit apply only when the tree reports jobs that
				// are printing or waiting. An idle close goes straight to saving the solution.
				if (this._solutionExplorer.Tree.HavePrintingOrWaiting){
					if (MessageBox.Show(this,MStrings.Cancel_All,"Printing",MessageBoxButtons.OKCancel)==DialogResult.OK){
						_solutionExplorer.Tree.StopAllPrint();
						// Gives the stopped jobs 1.5 seconds before the print manager is shut
						// down.
						System.Threading.Thread.Sleep(1500);
					}
					else{
						e.Cancel = true;
						return;
					}
					
					// Only reached when jobs were printing or waiting; a return of 0 is only
					// logged and does not stop the close.
					int rep =	OldRipWrapper.mirDPSExit();
					if (rep == 0){
               			MiracleObject.AddLog("MirRipManager kapatılamadı!");
					}
				}
				
				// This is in the same try block as the print shutdown, so an exception there skips
				// saving the solution and unregistering the handler. The layout and log steps
				// below still run.
				_solutionExplorer.SaveSolution();
				// Removes this form as a handler so that it gets no further selection events while
				// it shuts down.
				RipMnpRegisters._nodeHandlerNotifier.UnRegisterHandler(this);
			}catch{}
			//Save Docking Config
			string configFile = Path.Combine(Application.StartupPath, "DockPanel.config");
			try{
				// Layout documents are not brought back at start (GetContentFromPersistString knows
				// only the panels), so they are closed before the layout is saved.
				CloseAllDocuments();
				// The layout is either saved or the file removed, so no stale layout is left
				// behind when saving is switched off.
				if (_bSaveLayout) dockPanel1.SaveAsXml(configFile);
				else{
					if (File.Exists(configFile)) File.Delete(configFile);
				}
					
			}catch(Exception ex){
				MiracleObject.AddErr("RipMainForm.Closing save layout to config err!",ex.ToString());
			}

			#endregion

			try{
				// The log is written next to the executable after the layout. A failure here is
				// ignored.
				string logPath = Path.Combine(Application.StartupPath, "PowerRIP.log");
				MiracleObject.SaveLog(logPath);
			}catch{}
			#region CloseAllProfiles
			// Profiles are closed last, after the solution and the layout have been written.
			MDefaultProfiles.CloseAllProfiles();
			#endregion

		}


		public void ImportNew(Size szPX)
		{
			 HIT _hit = new HIT(szPX,new SizeF(96,96),new PointF(0,0));

		}
		#endregion

		#region Toolbar
		/// <summary>
		/// The new/layouts check and the zoom check are two separate chains.
		/// </summary>
		private void toolBar_ItemClicked(object sender, System.Windows.Forms.ToolStripItemClickedEventArgs e)
		{
		
			// Items that NodeToToolBar adds also raise ItemClicked. They match none of these
			// checks and are handled only by the node handler that NodeToToolBar attaches to the
			// toolbar.
			if (e.ClickedItem == newToolStripButton){
 				// Null sender and arguments are passed because the called handlers do not read
 				// them.
 				OnClickNew(null,null);
			}
			else if (e.ClickedItem == layoutsToolStripButton1){
				layoutsToolStripMenuItem_Click(null,null);
			}
			if (e.ClickedItem == toolStripButtonZoomIn){
				OnClickZoomIn(null,null);
			}
			else if (e.ClickedItem == toolStripButtonZoomOut){
				OnClickZoomOut(null,null);
			}

		}
		#endregion

		#region Menu Commands

		#region File

		private void OnClickNew(object sender, System.EventArgs e)
		{


			try{						
				
				// Adds a new top-level node to the solution tree. Failures are logged in full and
				// shown to the user with only their message.
				this._solutionExplorer.AddNewMainManipulator();

			}catch(Exception ex){
				MiracleObject.AddLog(ex.ToString());
				MessageBox.Show(ex.Message.ToString());
			}

		}

		private void layoutsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Both the toolbar button and the menu item (Ctrl+L) end up here.
			_solutionExplorer.OpenLayouts();
		}
		#endregion

		#region View
		/// <summary>
		/// Matches a document whose node contains the given node, so a child node finds the
		/// document of the job it belongs to. Returns null when none matches.
		/// </summary>
		private IDockContent FindDocument(MTreeNode node)
		{
			if (dockPanel1.DocumentStyle == DocumentStyle.SystemMdi)
			{
				foreach (Form form in this.MdiChildren){
					if (form is RipDoc && ((MyTreeNode)((RipDoc)form).MTreeNode).Contains(node)){
						return form as IDockContent;
					}
				}
			}
			else{
				// In the docking styles only dockPanel1.Documents is searched. MdiChildren is used
				// only in the SystemMdi style.
				foreach (IDockContent content in dockPanel1.Documents){
					if (content is RipDoc  && ((MyTreeNode)((RipDoc)content).MTreeNode).Contains(node)){
						return content;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the activated document, or else the document of the current main node. Finding an
		/// activated document also makes its node the main node and raises a SelectNode event, so
		/// calling this has side effects.
		/// </summary>
		private RipDoc GetActiveDocument()
		{
			//This Discovers  which of the documents is active!
			RipDoc rDoc = null;
			
			

			if (dockPanel1.DocumentStyle == DocumentStyle.SystemMdi)
			{
				Form active = this.ActiveMdiChild;
				foreach (Form form in this.MdiChildren){
					// Only the active MDI child counts, and only when it is a RipDoc. A panel
					// shown as an MDI child is ignored here.
					if (form==active && form is RipDoc){
						rDoc = form as RipDoc;
					}
				}
			}
			else{
				foreach (IDockContent content in dockPanel1.Documents){
					// When no document reports IsActivated, rDoc stays null and the search falls
					// back to the main node below.
					if (content.DockHandler.IsActivated && content is RipDoc  ){
						rDoc = content as RipDoc;
					}
				}
			}

			if (rDoc!=null){			
				// The field is set directly, bypassing the MainMnpNode setter, so no document is
				// created or shown again here.
				_mainMnpNode = rDoc.MTreeNode;
				// The document's root node is sent as both the main node and the selected child,
				// so subscribers see the whole job selected.
				OnNotifyNodeEvent(new NodeEventArgs(rDoc.MTreeNode,rDoc.MTreeNode,NodeEventArgs.Hapened.SelectNode));
				return rDoc;
			}
			
			//If not , which is selected at solution explorer? 
			
			if (dockPanel1.DocumentStyle == DocumentStyle.SystemMdi)
			{
				foreach (Form form in this.MdiChildren){
					if (form is RipDoc && ((MyTreeNode)((RipDoc)form).MTreeNode).Contains(this._mainMnpNode)){
						return form as RipDoc;
					}
				}
			}
			else{
				foreach (IDockContent content in dockPanel1.Documents){
					if (content is RipDoc && ((MyTreeNode)((RipDoc)content).MTreeNode).Contains(this._mainMnpNode)){
						return content as RipDoc;
					}
				}
			}
			
			return null;
		}

		private void CloseAllDocuments()
		{
		

			if (dockPanel1.DocumentStyle == DocumentStyle.SystemMdi)
			{
				// MdiChildren returns a new array on each call, so closing forms inside the loop
				// does not disturb the iteration. Every MDI child is closed, not only RipDoc
				// forms.
				foreach (Form form in this.MdiChildren)
					form.Close();
			}
			else
			{
				// DocumentsToArray takes a snapshot first, because closing a document removes it
				// from dockPanel1.Documents while the loop is running.
				IDockContent[] documents = dockPanel1.DocumentsToArray();
				foreach (IDockContent content in documents)
					content.DockHandler.Close();
			}
		}
		

		#region ViewStrip
		private void OnClickRotateLeft(object sender, System.EventArgs e)
		{

			if (_mainMnpNode == null ) return;
			if (_mainMnpNode == null ) return;
			((_selectedNode as MTreeNode)).RotateAdd90ccw();
			// Subscribers receive the main node and the changed node with ChangeOccurOnNode. The
			// right rotation and the flips below raise the same event.
			OnNotifyNodeEvent(new NodeEventArgs(this._mainMnpNode,_selectedNode,NodeEventArgs.Hapened.ChangeOccurOnNode));
		}
		private void OnClickRotateRight(object sender, System.EventArgs e)
		{
			
			if (_mainMnpNode == null ) return;
			// Right rotation also requires the selection to be an MTreeNode. With a device node or
			// any other node selected, it does nothing.
			if (! (this._selectedNode is MTreeNode )) return;
			((_selectedNode as MTreeNode)).RotateAdd90cw();
			OnNotifyNodeEvent(new NodeEventArgs(this._mainMnpNode,_selectedNode,NodeEventArgs.Hapened.ChangeOccurOnNode));
		}
		private void OnClickFlipHorizontal(object sender, System.EventArgs e)
		{
			
			
			if (_mainMnpNode == null ) return;
			if (_mainMnpNode == null ) return;
			((_selectedNode as MTreeNode)).FlipHorizontalAdd();
			OnNotifyNodeEvent(new NodeEventArgs(this._mainMnpNode,_selectedNode,NodeEventArgs.Hapened.ChangeOccurOnNode));
		}
		private void OnClickFlipVertical(object sender, System.EventArgs e)
		{

			
			if (_mainMnpNode == null ) return;
			if (_mainMnpNode == null ) return;
			((_selectedNode as MTreeNode)).FlipVerticalAdd();
			OnNotifyNodeEvent(new NodeEventArgs(this._mainMnpNode,_selectedNode,NodeEventArgs.Hapened.ChangeOccurOnNode));
		}
        
		private void OnClickZoomIn(object sender, System.EventArgs e)
		{
			RipDoc doc  = this.GetActiveDocument();
			if (doc==null) return;
			// Zoom in doubles the scale up to 64. A scale of 48 would double to 96, so it is set
			// to 64 instead; a non-square scale becomes square when it hits the cap.
			if ( (doc.ViewScale.Width*2 <=64 ) && ( doc.ViewScale.Height*2 <= 64 ) ){
				// Starting from 1, repeated clicks give 2, 4, 8, 16, 32 and 64. At 64 the doubled
				// value 128 fails the test, so the scale stays at 64.
				doc.ViewScale = new SizeF(doc.ViewScale.Width*2 , doc.ViewScale.Height*2);
			}
			else{
				doc.ViewScale = new SizeF(64, 64);
			}

		}
		private void OnClickZoomOut(object sender, System.EventArgs e)
		{
			RipDoc doc  = this.GetActiveDocument();
			if (doc==null) return;
			// Zoom out halves the scale down to 0.015625, which is 1/64. A scale of 0.02 would
			// halve to 0.01, so it is set to 0.015625 instead.
			if ( (doc.ViewScale.Width/2 >=0.015625f ) && ( doc.ViewScale.Height/2 >= 0.015625f )){
				// Starting from 1, repeated clicks give 0.5, 0.25 and so on down to 0.015625.
				// After that the halved value fails the test and the scale stays there.
				doc.ViewScale = new SizeF(doc.ViewScale.Width/2 , doc.ViewScale.Height/2);
			}
			else{
				doc.ViewScale = new SizeF(0.015625f, 0.015625f);
			}
		}

		#endregion
		#region View Window
		private void solutionExplorerToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			foreach(IDockContent o in this.dockPanel1.Documents){
		
				// If a RipSolutionExplorerForm is already among the documents, nothing happens.
				// Otherwise the single existing instance is shown in the dock panel.
				if (o.GetType() == typeof(RipSolutionExplorerForm)){
					return;
				}
			}			
			this._solutionExplorer.Show(dockPanel1);
		}

		private void resetWindowToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			this.CloseAllDocuments();
			// Layout is suspended while the three panels are re-docked, so the dock panel
			// recalculates only once, at ResumeLayout. The solution explorer is not re-docked by
			// this reset.
			dockPanel1.SuspendLayout(true);

			_outputWindow.Show(dockPanel1, DockState.DockBottomAutoHide);
			_propertyWindow.Show(dockPanel1, DockState.DockRight);
			// Docks the devices window under the property window, taking 0.365 of that pane.
			_devicesWindow.Show(_propertyWindow.Pane, DockAlignment.Bottom, 0.365);
			dockPanel1.ResumeLayout(true, true);
		}
		private void propertyWindowToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// The same rule as for the solution explorer: if the panel is already among the
			// documents, nothing happens; otherwise the one existing instance is shown.
			foreach(IDockContent o in this.dockPanel1.Documents){
				if (o.GetType() == typeof(RipPropertiesForm)){
					return;
				}
			}
			this._propertyWindow.Show(dockPanel1);

		}

		private void outputWindowToolStripMenuItem2_Click(object sender, System.EventArgs e)
		{
			foreach(IDockContent o in this.dockPanel1.Documents){
				if (o.GetType() == typeof(DummyOutputWindow)){
					return;
				}
			}
			this._outputWindow.Show(dockPanel1);

		}

		private void devicesWindowToolStripMenuItem2_Click(object sender, System.EventArgs e)
		{
			foreach(IDockContent o in this.dockPanel1.Documents){
				if (o.GetType() == typeof(RipDevicesForm)){
					return;
				}
			}
			_devicesWindow.Show(dockPanel1);

		}
		#endregion

		#region toolStripButton
		private void toolStripButtonDevices_Click(object sender, EventArgs e)
		{
			// The toolbar buttons forward to the View menu handlers, so both paths use the same
			// existing-panel check.
			devicesWindowToolStripMenuItem2_Click(sender,e);
		}
		private void toolStripButtonProperties_Click(object sender, EventArgs e)
		{
			propertyWindowToolStripMenuItem_Click(sender,e);
		}

		private void toolStripButtonOutput_Click(object sender, EventArgs e)
		{
			outputWindowToolStripMenuItem2_Click(sender,e);
		}
		#endregion
		#region ToolStripButton 


		private void toolStripButtonSettings_Click(object sender, EventArgs e)
		{
			// Opens a property grid for the physical device settings. The grid appears only after
			// the InBox prompt is closed with OK.
			InBox inBox = new InBox();
			inBox.Text = "Setup";
			inBox.LabelText = "Enter password.";
			inBox.IsPassword = true;

			if (inBox.ShowDialog() == DialogResult.OK){
				PropertyGridExDialog pgxDlg = new PropertyGridExDialog();
				new AppStatics().LoadPropertiesForPysicalDevice(pgxDlg._PropertyGridEx,false);
				if (pgxDlg.ShowDialog() == DialogResult.OK){
					// On OK, the temp directory is copied to MDataPyramid again, as Load does at
					// startup, so a changed temp path takes effect without a restart.
					GarroDex.MDataPyramid._tempDirPath = new AppStatics().TempDir;
				}
			}
		}
		#endregion


		#endregion
		#region Tools


		
		/// <summary>
		/// Items 0, 1, 2 and 4 are read back by position, so they must keep the order in which they
		/// are added below. Item 3 is bound to an AppStatics object by reference and is not read
		/// back. The color items use the indices returned by Add.
		/// </summary>
		private void baseSettingsTSMtem_Click(object sender, EventArgs e)
		{
			PropertyGridExDialog pgxDlg  = new PropertyGridExDialog();
			pgxDlg.Text = "Base Settings";
			pgxDlg._PropertyGridEx.ShowCustomProperties = true;
			
			String[] _arrHeaderOrientationVal = new string[4];
			// The drop-down offers exactly the names that the HeaderOrientationDefault setter
			// parses when the dialog is confirmed.
			HeaderOrientationValues.CopyTo(_arrHeaderOrientationVal,0);
			pgxDlg._PropertyGridEx.Item.Add(MStrings.JallaLor_Header+MStrings.Type,HeaderOrientationDefault,false,MStrings.JallaLor_Header,"This is a header-orientation that implement a listbox",true);
			pgxDlg._PropertyGridEx.Item[pgxDlg._PropertyGridEx.Item.Count-1].Datasource = _arrHeaderOrientationVal;
			pgxDlg._PropertyGridEx.Item[pgxDlg._PropertyGridEx.Item.Count-1].IsDropdownResizable = true;
			
			
			pgxDlg._PropertyGridEx.Item.Add(MStrings.RepeatFactor +MStrings.Type,MTreeNode.RepeatFactorModeDefault,false,MStrings.Base,MStrings.RepeatFactor+" "+MStrings.Type,true);
			pgxDlg._PropertyGridEx.Item.Add(MStrings.MaximalLayotCount,MTreeViewCC._MaxLayoutCountWithDialog,false,MStrings.Base,MStrings.MaximalLayotCount,true);
			object  xAppStatics = new AppStatics();
			// Bound by reference to a fresh AppStatics, so the grid edits that object directly.
			// Nothing is copied back from index 3 after the dialog closes.
			pgxDlg._PropertyGridEx.Item.Add("VisibleChannelInfo",ref xAppStatics,"VisibleChannelInfo",false,"Header","VisibleChannelInfo.",true);
			pgxDlg._PropertyGridEx.Item.Add(MStrings.HeaderScale,MContainer.HeaderScale,false,MStrings.JallaLor_Header,MStrings.HeaderScale+" ( 0,1 to 10 )  ",true);

			int isAdobeRGBIndex = pgxDlg._PropertyGridEx.Item.Add("IsAdobeRGB",IsRGBAdobe,false,"Color","true = AdobeRGB, false = sRGB",true);
			int ProfileIntendIndex = pgxDlg._PropertyGridEx.Item.Add("Profile Intent",ProfileIntend,false,"Color","Gamut Intend",true);
			int UseBpcIndex = pgxDlg._PropertyGridEx.Item.Add("Black Point Compensation",UseBPC,false,"Color","Only Effects Relative Colorimetric Intent",true);
			int BrightnessEffectIndex = pgxDlg._PropertyGridEx.Item.Add("BrightnessEffect",BrightnesEffect,false,"Color","default = (0, 0)",true);

			if (pgxDlg.ShowDialog() == DialogResult.OK){
				// The value is a name from the drop-down. The setter parses it, and a name it
				// cannot parse is logged while the old default stays.
				HeaderOrientationDefault = (string)pgxDlg._PropertyGridEx.Item[0].Value;
				MTreeNode.RepeatFactorModeDefault = (MTreeNode.RepeatFactorMode)pgxDlg._PropertyGridEx.Item[1].Value;
				// Unboxing needs the exact stored type, so the grid value at index 2 must be a
				// boxed UInt16. Any other type throws here, out of the handler.
				MTreeViewCC._MaxLayoutCountWithDialog = (System.UInt16)pgxDlg._PropertyGridEx.Item[2].Value;
			    
				try{
					// No range check is made here. A scale of 12 is kept for this session, but
					// LoadSettings clamps it to 9 at the next start.
					MContainer.HeaderScale = (System.Double)pgxDlg._PropertyGridEx.Item[4].Value;
				}catch(Exception){
                    MiracleObject.AddLog("HeaderScale değeri değiştirilemedi!");
				}

				// The color values go straight into the static profile defaults and reach the
				// settings file the next time SaveSettings runs.
				MDefaultProfiles.IsAdobeRGB = (bool)pgxDlg._PropertyGridEx.Item[isAdobeRGBIndex].Value;
				ProfileIntend = (IntendType)pgxDlg._PropertyGridEx.Item[ProfileIntendIndex].Value;
				UseBPC = (bool)pgxDlg._PropertyGridEx.Item[UseBpcIndex].Value;
				BrightnesEffect = (Size)pgxDlg._PropertyGridEx.Item[BrightnessEffectIndex].Value;

                MessageBox.Show("Temel ayarlar değiştirildi. Ayarların tutarlı olarak çalışabilmesi için programı yeniden başlatınız.");

				// Sends ChangeOccurOnNode with the current main node and selected node, either of
				// which may be null, so subscribers can react to the new defaults.
				OnNotifyNodeEvent(new NodeEventArgs(this._mainMnpNode,_selectedNode,NodeEventArgs.Hapened.ChangeOccurOnNode));
			}
		}
		#endregion

		#region RipMainForm : Document Layouts to Settings

		private void RipMainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Skipped when LoadSettings failed at startup, or when a second copy exited before
			// loading. In both cases the file on disk is left as it is.
			if (_bSettingsLoaded) SaveSettings();
		}		
		#region Save Settings
		
		/// <summary>
		/// Writes the settings file as a fixed sequence of BinaryFormatter records with no names or
		/// version tag. LoadSettings reads them back purely by position, so any record added,
		/// removed or reordered here must be changed the same way there.
		/// </summary>
		private void SaveSettings()
		{
			// The same path that LoadSettings opens, inside the Settings folder under the startup
			// folder.
			string saveFilePath = Application.StartupPath;
			saveFilePath+= "\\Settings\\set.xxf";
			FileStream writeStream = null;
			BinaryFormatter bF = new BinaryFormatter();
			try{
				// FileMode.Create truncates an existing file. If a record below fails, the file is
				// left shorter than the thirteen records that LoadSettings expects, and the next
				// load throws.
				writeStream = new FileStream(saveFilePath, FileMode.Create);		// Kaydetmek için..
				// Thirteen records follow. Each one's type must be in the SettingsBinder list, or
				// LoadSettings rejects the whole file.
				bF.Serialize(writeStream,new AppStatics().TempDir );				// Temp dosyasý içinde içermiş olduğu bilgiler..
				bF.Serialize(writeStream, Environment.CurrentDirectory);
				// Only the width of the last added size is stored. LoadSettings reads it back as
				// AppStatics.DefaultMediaWidthCM.
				bF.Serialize(writeStream, MTreeViewCC._szLastAddedMnp.Width);
				// The LCID of the current UI culture is stored. LoadSettings reads it back into
				// AppStatics as the culture ID that Load applies.
				bF.Serialize(writeStream, RipStr.MStrings.Culture.LCID);
				bF.Serialize(writeStream, new AppStatics().ColorwayDir );			// Renk yollarý
				bF.Serialize(writeStream,MTreeViewCC.HeaderOrientationDefault);
				bF.Serialize(writeStream,MTreeNode.RepeatFactorModeDefault);
				bF.Serialize(writeStream,MTreeViewCC._MaxLayoutCount);
				bF.Serialize(writeStream,new AppStatics().VisibleChannelInfo);
				bF.Serialize(writeStream,MContainer.HeaderScale);
				bF.Serialize(writeStream,MDefaultProfiles.IsAdobeRGB);

				// Intent and black point compensation share one int: the low seven bits hold the
				// intent and bit 0x80 the BPC flag. An intent of 1 with BPC on is stored as 129;
				// LoadSettings gets BPC from 129 & 0x80 and the intent from 129 & 0x7F = 1. An
				// intent above 127 would collide with the flag.
				int _profileTypes = MDefaultProfiles.IntendType;
				if (MDefaultProfiles.UseBPC ) _profileTypes |= 0x80;
				bF.Serialize(writeStream,_profileTypes);

				bF.Serialize(writeStream,Device.BrightnessEffect);
					
			}
			catch(Exception ex){
				MiracleObject.AddLog(ex.Message);
				MiracleObject.AddLog("TempDir yazılamadı!");
			}
			finally{
				// If the FileStream constructor threw, writeStream is still null. Close then fails
				// inside its own empty catch.
				try{writeStream.Close();}
				catch{}
			}
		}
		#endregion

		#region Load Settings
		
		/// <summary>
		/// Reads the records in exactly the order SaveSettings writes them. A missing file, a short
		/// file or an unexpected type throws out of here; RipMainForm_Load catches it and leaves
		/// _bSettingsLoaded false.
		/// </summary>
		private void LoadSettings()
		{
			string saveFilePath = Application.StartupPath;
			saveFilePath+= "\\Settings\\set.xxf";
			FileStream readStream = null;
			// No try block here, so every failure reaches the caller. Load catches it, reports it
			// and leaves _bSettingsLoaded false.
			BinaryFormatter bF = new BinaryFormatter();
			// Only the types listed in SettingsBinder can come out of the file, so a new setting
			// of any other type must be added there too or loading will throw.
			bF.Binder = new SettingsBinder();
			
			// On a first run with no settings file, FileMode.Open throws FileNotFoundException,
			// and Load shows the settings error message.
			readStream = new FileStream(saveFilePath, FileMode.Open); // Okumak için..
			// Unboxing needs the exact written type, so each cast below must match what
			// SaveSettings wrote at that position. An int read where a string is expected throws
			// InvalidCastException.
			new AppStatics().TempDir = (string)bF.Deserialize(readStream);
			AppStatics.LastVisitedPath = (string)bF.Deserialize(readStream);
			AppStatics.DefaultMediaWidthCM  = (int)bF.Deserialize(readStream);
			// A stored width of 1 or less falls back to 160.
			if (AppStatics.DefaultMediaWidthCM<=1) AppStatics.DefaultMediaWidthCM = 160;
			AppStatics._cultureID		 = (int)bF.Deserialize(readStream);
			new AppStatics().ColorwayDir    = (string)bF.Deserialize(readStream);
			MTreeViewCC.HeaderOrientationDefault = (MContainer.HeaderAnchorOrientation)bF.Deserialize(readStream);
			MTreeNode.RepeatFactorModeDefault	 = (MTreeNode.RepeatFactorMode)bF.Deserialize(readStream);

			// The value must have been written as UInt16. A value written as int would throw at
			// this cast.
			MTreeViewCC._MaxLayoutCount =  (System.UInt16)bF.Deserialize(readStream);
			new AppStatics().VisibleChannelInfo = (bool)bF.Deserialize(readStream);
		
			
			double DurationScale =(System.Double)bF.Deserialize(readStream);
			// HeaderScale is clamped to 0.1..9 on load, so 12.0 in the file becomes 9 and 0.05
			// becomes 0.1.
			if (DurationScale < 0.1f) DurationScale = 0.1f;
			if (DurationScale > 9) DurationScale = 9;
			MContainer.HeaderScale = DurationScale;
			

			MDefaultProfiles.IsAdobeRGB = (bool) bF.Deserialize(readStream); 
			// Example: 129 read here sets UseBPC to true, and the masked value 1 becomes the
			// intent.
			int profileTypes = (System.Int32)bF.Deserialize(readStream);
			if ((profileTypes & 0x80)==0x80){
				MDefaultProfiles.UseBPC = true;
			}
			else{
				MDefaultProfiles.UseBPC = false;
			}
			// The BPC flag is stripped so only the intent value reaches IntendType.
			profileTypes = profileTypes&0x7F;
			MDefaultProfiles.IntendType = profileTypes;
			Device.BrightnessEffect = (Size)bF.Deserialize(readStream);
			readStream.Close();
		}

		/// <summary>
		/// Limits deserialization of the settings file to the primitive and enum types SaveSettings
		/// writes. Matching is by full type name only; the assembly name is ignored.
		/// </summary>
		private sealed class SettingsBinder : SerializationBinder
		{
			/// <summary>
			/// The allowed list is rebuilt on each call. It covers the primitive, string, Size and
			/// enum types that SaveSettings writes.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type[] allowed = new Type[]{ typeof(Size), typeof(MContainer.HeaderAnchorOrientation), typeof(MTreeNode.RepeatFactorMode),
											 typeof(string), typeof(int), typeof(ushort), typeof(bool), typeof(double) };
				foreach (Type t in allowed){
					// The comparison is by full name only. For example, typeName "System.Int32"
					// matches typeof(int).FullName whatever assembly name came with it.
					if (t.FullName == typeName) return t;
				}
				// Any other type name aborts the whole load rather than being skipped.
				throw new SerializationException("Unexpected type in settings file: " + typeName);
			}
		}
		#endregion
		#endregion

		private void dockPanel1_Click(object sender, EventArgs e)
		{
		}

		#region ProgressChange and RunWorkerCompleted

		/// <summary>
		/// Shares lock(this) with the SelectedNode setter, so a progress update does not interleave
		/// with a selection change.
		/// </summary>
		private void ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			lock(this){

				// Only progress from the currently selected device node is shown; other devices
				// report without updating the bar.
				if (!(sender is MTreeViewCC.MDeviceNode)) return;
				if (sender != this._selectedNode) return;
				// A second lock on the bar itself, also taken by RunWorkerCompleted, so a value
				// update and a reset never overlap.
				lock(this.toolStripProgressBar1){
					toolStripProgressBar1.Visible = true;
					// The bar keeps its default range of 0 to 100, so a ProgressPercentage of 40
					// fills 40 percent of it.
					toolStripProgressBar1.Value = e.ProgressPercentage;
				}

		
			}
		}
 
		private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			lock(this){
				
				
				// Resets the bar when any device node finishes, selected or not.
				if (!(sender is MTreeViewCC.MDeviceNode)) return;
			

				lock(this.toolStripProgressBar1){
					// The bar is set to 0 but stays visible until the next selection change
					// decides its visibility.
					toolStripProgressBar1.Value = 0;
				}
			}
		}

		private void cancelToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (_selectedNode == null) return;
			if (!(_selectedNode is MTreeViewCC.MDeviceNode)) return;
			// Cancelling applies only to the selected device node, and only while it is running.
			// The node's own cancel handler is called with null arguments.
			if ( ((MTreeViewCC.MDeviceNode)_selectedNode).Running){
				((MTreeViewCC.MDeviceNode)_selectedNode).cancelAsyncButton_Click(null,null);
			}
			
		}
		#endregion


		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					// components owns the image list and the RAM timer, so disposing it also stops
					// the timer.
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		#region To Toolbar and Menustrip

		/// <summary>
		/// Called before _selectedNode is updated, so here _selectedNode is the previously selected
		/// node and node the new one.
		/// </summary>
		private void NodeToToolBar(MyTreeNode node)
		{
			if (_selectedNode != null){
				if ((((TreeNode)_selectedNode).ContextMenuStrip) is MyContextMenuStrip){
					int count = toolBar.Items.Count;
					// Each RemoveAt at the fixed index shifts the next dynamic item into it; the
					// count is taken first, so every dynamic item is removed.
					for(int i = rijitToolBarItemCount; i < count ; i++){
						// Example: with 12 fixed items and 17 in total, the loop runs five times
						// and removes index 12 each time.
						toolBar.Items.RemoveAt(this.rijitToolBarItemCount);// Dinamik uretilmiþ olanlar silinecek.
					}
					// The previous node's handler is removed before the new one is added;
					// otherwise handlers pile up and one click runs several nodes' commands.
					if ( (((TreeNode)_selectedNode).ContextMenuStrip as MyContextMenuStrip)._ItemClickedFunction!=null){
						toolBar.ItemClicked -=  (((TreeNode)_selectedNode).ContextMenuStrip  
							as MyContextMenuStrip)._ItemClickedFunction;
					}
				}	
			}

			// Stops after the old items are removed, so a null node or a node without a
			// MyContextMenuStrip leaves only the fixed items.
			if (node == null) return;
			if (node.ContextMenuStrip==null ) return;
			if (!(node.ContextMenuStrip is MyContextMenuStrip ))return;
            
			MyContextMenuStrip  mnpMenuStrip = (MyContextMenuStrip)(node.ContextMenuStrip);
			if (mnpMenuStrip == null)return;


			// Every context menu item, hidden or not, gets exactly one toolbar item, so after the
			// fixed items the toolbar mirrors the context menu order one to one.
			for (int i = 0; i < ((ToolStrip)mnpMenuStrip).Items.Count; i++){
				if (((ToolStrip)mnpMenuStrip).Items[i] is ToolStripSeparator){
					ToolStripSeparator toolStripSeparator = new ToolStripSeparator();
					toolStripSeparator.Size = new System.Drawing.Size(6, 25);
					toolBar.Items.Add(toolStripSeparator);
				}
				else{
					
					if (((ToolStrip)mnpMenuStrip).Items[i] is MyToolStripItem){
						// A MyToolStripItem shows its _ImageFix64 image on the toolbar instead of
						// its menu image.
						toolBar.Items.Add(((ToolStrip)mnpMenuStrip).Items[i].Text,
							(((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem)._ImageFix64);
					}
					else{
                        toolBar.Items.Add(((ToolStrip)mnpMenuStrip).Items[i].Text,
							((ToolStrip)mnpMenuStrip).Items[i].Image );
					}
					// The enabled state is copied once, at selection time. Later changes to the
					// context menu item do not reach this toolbar copy until the node is selected
					// again.
					toolBar.Items[toolBar.Items.Count - 1].Enabled = ((ToolStrip)mnpMenuStrip).Items[i].Enabled;
					toolBar.Items[toolBar.Items.Count - 1].TextImageRelation =  System.Windows.Forms.TextImageRelation.ImageAboveText;
					toolBar.Items[toolBar.Items.Count - 1].ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
				}
				
				// Items not meant for the toolbar are added hidden rather than skipped, to keep
				// that one-to-one order.
				if (((ToolStrip)mnpMenuStrip).Items[i] is MyToolStripItem &&
					 ! (((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem)._VisibleInToolBar){
					toolBar.Items[toolBar.Items.Count - 1].Visible = false;
				}
			}

			// The handler sits on the whole toolbar, so it also receives clicks on the fixed
			// items. Adding a null handler changes nothing.
			toolBar.ItemClicked += mnpMenuStrip._ItemClickedFunction;
			


		}


		/// <summary>
		/// Removes the dynamic File and Edit entries of node's menu and unhooks its handler from
		/// each top menu that held any of them.
		/// </summary>
		private void ClearDynamicMenuItems(MyTreeNode node)
		{
			if (node == null) return;
			if (node.ContextMenuStrip==null ) return;
			if (!(node.ContextMenuStrip is MyContextMenuStrip ))return;
            
			MyContextMenuStrip  mnpMenuStrip = (MyContextMenuStrip)(node.ContextMenuStrip);
			if (mnpMenuStrip == null)return;

			foreach(ToolStripMenuItem item in menuStrip1.Items){
				int max = item.DropDownItems.Count;
				bool bIsSub = false;
				// Walks backwards so RemoveAt does not shift items not yet visited.
				for(int i=max-1;i>=0;i--){
					// Every MyToolStripItem in the top menu is removed, whichever node added it.
					if (item.DropDownItems[i] is MyToolStripItem ){
						bIsSub = true;
						item.DropDownItems.RemoveAt(i);
					}
					
				}
				if (bIsSub){
					// Unhooked only from the top menus that held dynamic items, mirroring
					// NodeToMenu, which hooks the handler only where it added something.
					item.DropDownItemClicked -=mnpMenuStrip._ItemClickedFunction;
				}
			}
			
		}

		/// <summary>
		/// Copies only items whose _SubName equals the File or Edit text into those menus; the rest
		/// stay in the context menu and toolbar. The handler is hooked to a top menu only when
		/// something was added there, matching what ClearDynamicMenuItems unhooks.
		/// </summary>
		private void NodeToMenu(MyTreeNode node)
		{
			if (node == null) return;
			if (node.ContextMenuStrip==null ) return;
			if (!(node.ContextMenuStrip is MyContextMenuStrip ))return;
            
			MyContextMenuStrip  mnpMenuStrip = (MyContextMenuStrip)(node.ContextMenuStrip);
			if (mnpMenuStrip == null)return;

			bool bIsFileAdded = false;
			bool bIsEditAdded = false;
			for (int i = 0; i < ((ToolStrip)mnpMenuStrip).Items.Count; i++){
				if (((ToolStrip)mnpMenuStrip).Items[i] is MyToolStripItem ){

					// The comparison uses the current culture's File text. This is why
					// LanguageRefreshUI re-selects the node after a language change, so the items
					// are matched again in the new language.
					if ( (((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem )._SubName == MStrings.File){
						// The new item copies the sub-name, shortcut keys, text and image of the
						// context menu item. Its enabled state is copied after it is added.
						MyToolStripItem item = new MyToolStripItem ( (((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem )._SubName,
																	((((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem ) as ToolStripMenuItem ).ShortcutKeys  ,
																	((ToolStrip)mnpMenuStrip).Items[i].Text ,
																	((ToolStrip)mnpMenuStrip).Items[i].Image  );
					

						((ToolStripMenuItem)item).ShowShortcutKeys = true;
						fileToolStripMenuItem.DropDownItems.Add(item);	
						fileToolStripMenuItem.DropDownItems[fileToolStripMenuItem.DropDownItems.Count-1].Enabled = ((ToolStrip)mnpMenuStrip).Items[i].Enabled;
						fileToolStripMenuItem.DropDownItems[fileToolStripMenuItem.DropDownItems.Count-1].TextImageRelation =  System.Windows.Forms.TextImageRelation.ImageAboveText;
						bIsFileAdded = true;
					}

					else if ((((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem )._SubName == MStrings.Edit){
						MyToolStripItem item = new MyToolStripItem ( (((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem )._SubName,
							((((ToolStrip)mnpMenuStrip).Items[i] as MyToolStripItem ) as ToolStripMenuItem ).ShortcutKeys  ,
							((ToolStrip)mnpMenuStrip).Items[i].Text ,
							((ToolStrip)mnpMenuStrip).Items[i].Image  );


						((ToolStripMenuItem)item).ShowShortcutKeys = true;
						editToolStripMenuItem.DropDownItems.Add(item);	
						editToolStripMenuItem.DropDownItems[editToolStripMenuItem.DropDownItems.Count-1].Enabled = ((ToolStrip)mnpMenuStrip).Items[i].Enabled;
						editToolStripMenuItem.DropDownItems[editToolStripMenuItem.DropDownItems.Count-1].TextImageRelation =  System.Windows.Forms.TextImageRelation.ImageAboveText;
						bIsEditAdded = true;
					}


				}
			}
			
			if (bIsFileAdded){
				this.fileToolStripMenuItem.DropDownItemClicked += mnpMenuStrip._ItemClickedFunction;
			}

			if (bIsEditAdded){
				this.editToolStripMenuItem.DropDownItemClicked += mnpMenuStrip._ItemClickedFunction;
			}

			
		}


		#endregion


		#region Events
		#region ToMapEngineSelectionChanged
		
		private void OnNotifyNodeEvent(NodeEventArgs e )
		{
			// Subscribers are called synchronously on the calling thread, with this form as
			// sender.
			if( _nodeSelectionChangedEvent != null)
				_nodeSelectionChangedEvent(this, e);
		}

		#endregion

		#region FromNodeEvents

		/// <summary>
		/// Refreshes the memory label on each selection. A selection that is not an MTreeNode
		/// closes the document of the current main node when that node has no parent.
		/// </summary>
		public void FromNodeSelectionChanged(NodeEventArgs nodeEventArg)
		{
			// The memory label is refreshed on every selection event, not only on timer ticks.
			RefreshRamStatusLabel();

				// The selection is set first, so the dynamic menu and toolbar items are rebuilt
				// before any document is opened for the job.
				SelectedNode = nodeEventArg._childs;
			if ( nodeEventArg._childs is MTreeNode){
				// The node's MainMnpNode is its job's top-level node. The setter then finds that
				// job's document or creates one.
				MainMnpNode = ((MTreeNode)nodeEventArg._childs).MainMnpNode;
			}
			else{
				if (this.MainMnpNode != null){
					if (this.MainMnpNode.Parent == null){
						RipDoc doc = (RipDoc)FindDocument(MainMnpNode);
						if (doc!=null){
							doc.Close();
						}
					}
				}
			}
		}
		#endregion

		#region INotifyNodeSelect Members

		/// <summary>
		/// Explicit accessors over _nodeSelectionChangedEvent, which OnNotifyNodeEvent raises.
		/// </summary>
		public event NodeSelectionChangedEventDelegate ToNodeSelectionChangedEvent
		{
			add
			{
				// The delegate is combined directly with no lock, so subscribing is expected to
				// happen on the UI thread.
				_nodeSelectionChangedEvent += value;
			}
			remove
			{
				_nodeSelectionChangedEvent -= value;
			}
		}
		#endregion
		#endregion

		private void toolStripMenuItemCreateProfile_Click(object sender, EventArgs e)
		{
			
			
		}

		#region InitializeComponent

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RipMainForm));
			WeifenLuo.WinFormsUI.Docking.DockPanelSkin dockPanelSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPanelSkin();
			WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin autoHideStripSkin1 = new WeifenLuo.WinFormsUI.Docking.AutoHideStripSkin();
			WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient1 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin dockPaneStripSkin1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripSkin();
			WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient dockPaneStripGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient2 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient2 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient3 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient dockPaneStripToolWindowGradient1 = new WeifenLuo.WinFormsUI.Docking.DockPaneStripToolWindowGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient4 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient5 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			WeifenLuo.WinFormsUI.Docking.DockPanelGradient dockPanelGradient3 = new WeifenLuo.WinFormsUI.Docking.DockPanelGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient6 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			WeifenLuo.WinFormsUI.Docking.TabGradient tabGradient7 = new WeifenLuo.WinFormsUI.Docking.TabGradient();
			this.ımageList = new System.Windows.Forms.ImageList(this.components);
			this.toolBar = new System.Windows.Forms.ToolStrip();
			this.toolStripDropDownButton2 = new System.Windows.Forms.ToolStripDropDownButton();
			this.cihazToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.özellikToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.çıktıToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripButtonDevices = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonProperties = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonOutput = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSettings = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonZoomOut = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonZoomIn = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.newToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.layoutsToolStripButton1 = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.menuStrip1 = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.layoutsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.viewStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.solutionExplorerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiZoomIn = new System.Windows.Forms.ToolStripMenuItem();
			this.tsmiZoomOut = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.propertyWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.resetWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.devicesWindowToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.outputWindowToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.customizeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemCreateProfile = new System.Windows.Forms.ToolStripMenuItem();
			this.selectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.panToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zoomInToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zoomOutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settingsToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.temporaryPathToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.baseSettingsTSMtem = new System.Windows.Forms.ToolStripMenuItem();
			this.registrationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.registerToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.unRegisterToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.updateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.languageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.turkishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.englishToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.contentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.ındexToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.toolStripProgressBar1 = new System.Windows.Forms.ToolStripProgressBar();
			this.toolStripDropDownButton1 = new System.Windows.Forms.ToolStripDropDownButton();
			this.cancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
			this.toolStripStatusLabel3 = new System.Windows.Forms.ToolStripStatusLabel();
			this.PrintStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.dockPanel1 = new WeifenLuo.WinFormsUI.Docking.DockPanel();
			this.timerRamStatus = new System.Windows.Forms.Timer(this.components);
			this.toolBar.SuspendLayout();
			this.menuStrip1.SuspendLayout();
			this.statusBar.SuspendLayout();
			this.SuspendLayout();

			this.ımageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ımageList.ImageStream")));
			this.ımageList.TransparentColor = System.Drawing.Color.Transparent;
			this.ımageList.Images.SetKeyName(0, "New.ico");
			this.ımageList.Images.SetKeyName(1, "Open.ico");
			this.ımageList.Images.SetKeyName(2, "SolutionExplorer.ico");
			this.ımageList.Images.SetKeyName(3, "PropertyWindow.ico");
			this.ımageList.Images.SetKeyName(4, "CSFile.ico");
			this.ımageList.Images.SetKeyName(5, "ToolboxWindow.ico");
			this.ımageList.Images.SetKeyName(6, "OutputWindow.ico");
			this.ımageList.Images.SetKeyName(7, "TaskListWindow.ico");
			this.ımageList.Images.SetKeyName(8, "XmlFile.ico");

			this.toolBar.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripDropDownButton2,
				this.toolStripButtonDevices,
				this.toolStripButtonProperties,
				this.toolStripButtonOutput,
				this.toolStripButtonSettings,
				this.toolStripSeparator1,
				this.toolStripButtonZoomOut,
				this.toolStripButtonZoomIn,
				this.toolStripSeparator9,
				this.newToolStripButton,
				this.layoutsToolStripButton1,
				this.toolStripSeparator10});
			this.toolBar.Location = new System.Drawing.Point(0, 24);
			this.toolBar.Name = "toolBar";
			this.toolBar.Size = new System.Drawing.Size(613, 52);
			this.toolBar.TabIndex = 1;
			this.toolBar.Text = "toolStrip1";
			this.toolBar.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolBar_ItemClicked);

			this.toolStripDropDownButton2.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripDropDownButton2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.cihazToolStripMenuItem,
				this.özellikToolStripMenuItem,
				this.çıktıToolStripMenuItem,
				this.settingsToolStripMenuItem});
			this.toolStripDropDownButton2.Enabled = false;
			this.toolStripDropDownButton2.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton2.Image")));
			this.toolStripDropDownButton2.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton2.Name = "toolStripDropDownButton2";
			this.toolStripDropDownButton2.Size = new System.Drawing.Size(29, 49);
			this.toolStripDropDownButton2.Text = "toolStripDropDownButton2";
			this.toolStripDropDownButton2.Visible = false;

			this.cihazToolStripMenuItem.Name = "cihazToolStripMenuItem";
			this.cihazToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
			this.cihazToolStripMenuItem.Text = "Cihaz";
			this.cihazToolStripMenuItem.Click += new System.EventHandler(this.devicesWindowToolStripMenuItem2_Click);

			this.özellikToolStripMenuItem.Name = "özellikToolStripMenuItem";
			this.özellikToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
			this.özellikToolStripMenuItem.Text = "Özellik";
			this.özellikToolStripMenuItem.Click += new System.EventHandler(this.propertyWindowToolStripMenuItem_Click);

			this.çıktıToolStripMenuItem.Name = "çıktıToolStripMenuItem";
			this.çıktıToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
			this.çıktıToolStripMenuItem.Text = "Çıktı";
			this.çıktıToolStripMenuItem.Click += new System.EventHandler(this.outputWindowToolStripMenuItem2_Click);

			this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
			this.settingsToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
			this.settingsToolStripMenuItem.Text = "Settings...";
			this.settingsToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonSettings_Click);

			this.toolStripButtonDevices.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonDevices.Image")));
			this.toolStripButtonDevices.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonDevices.Name = "toolStripButtonDevices";
			this.toolStripButtonDevices.Size = new System.Drawing.Size(39, 49);
			this.toolStripButtonDevices.Text = "Cihaz";
			this.toolStripButtonDevices.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.toolStripButtonDevices.Visible = false;
			this.toolStripButtonDevices.Click += new System.EventHandler(this.toolStripButtonDevices_Click);

			this.toolStripButtonProperties.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonProperties.Image")));
			this.toolStripButtonProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonProperties.Name = "toolStripButtonProperties";
			this.toolStripButtonProperties.Size = new System.Drawing.Size(46, 49);
			this.toolStripButtonProperties.Text = "Özellik";
			this.toolStripButtonProperties.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.toolStripButtonProperties.Visible = false;
			this.toolStripButtonProperties.Click += new System.EventHandler(this.toolStripButtonProperties_Click);

			this.toolStripButtonOutput.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonOutput.Image")));
			this.toolStripButtonOutput.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonOutput.Name = "toolStripButtonOutput";
			this.toolStripButtonOutput.Size = new System.Drawing.Size(34, 49);
			this.toolStripButtonOutput.Text = "Çıktı";
			this.toolStripButtonOutput.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.toolStripButtonOutput.ToolTipText = "Output Window";
			this.toolStripButtonOutput.Visible = false;
			this.toolStripButtonOutput.Click += new System.EventHandler(this.toolStripButtonOutput_Click);

			this.toolStripButtonSettings.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonSettings.Image")));
			this.toolStripButtonSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSettings.Name = "toolStripButtonSettings";
			this.toolStripButtonSettings.Size = new System.Drawing.Size(53, 49);
			this.toolStripButtonSettings.Text = "Settings";
			this.toolStripButtonSettings.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.toolStripButtonSettings.Visible = false;
			this.toolStripButtonSettings.Click += new System.EventHandler(this.toolStripButtonSettings_Click);

			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 52);
			this.toolStripSeparator1.Visible = false;

			this.toolStripButtonZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonZoomOut.Image")));
			this.toolStripButtonZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonZoomOut.Name = "toolStripButtonZoomOut";
			this.toolStripButtonZoomOut.Size = new System.Drawing.Size(50, 49);
			this.toolStripButtonZoomOut.Text = "Uzaklaş";
			this.toolStripButtonZoomOut.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			this.toolStripButtonZoomOut.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.toolStripButtonZoomOut.Visible = false;

			this.toolStripButtonZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonZoomIn.Image")));
			this.toolStripButtonZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonZoomIn.Name = "toolStripButtonZoomIn";
			this.toolStripButtonZoomIn.Size = new System.Drawing.Size(42, 49);
			this.toolStripButtonZoomIn.Text = "Yaklaş";
			this.toolStripButtonZoomIn.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.toolStripButtonZoomIn.Visible = false;

			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(6, 52);
			this.toolStripSeparator9.Visible = false;

			this.newToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripButton.Image")));
			this.newToolStripButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.newToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newToolStripButton.Name = "newToolStripButton";
			this.newToolStripButton.Size = new System.Drawing.Size(36, 49);
			this.newToolStripButton.Text = "Yeni";
			this.newToolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;

			this.layoutsToolStripButton1.Image = ((System.Drawing.Image)(resources.GetObject("layoutsToolStripButton1.Image")));
			this.layoutsToolStripButton1.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.layoutsToolStripButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.layoutsToolStripButton1.Name = "layoutsToolStripButton1";
			this.layoutsToolStripButton1.Size = new System.Drawing.Size(52, 49);
			this.layoutsToolStripButton1.Text = "Yerleşim";
			this.layoutsToolStripButton1.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;

			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(6, 52);

			this.menuStrip1.Font = new System.Drawing.Font("Segoe UI", 8.25F);
			this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.fileToolStripMenuItem,
				this.editToolStripMenuItem,
				this.viewStripMenuItem,
				this.toolsToolStripMenuItem,
				this.settingsToolStripMenuItem1,
				this.languageToolStripMenuItem,
				this.helpToolStripMenuItem});
			this.menuStrip1.Location = new System.Drawing.Point(0, 0);
			this.menuStrip1.Name = "menuStrip1";
			this.menuStrip1.Size = new System.Drawing.Size(613, 24);
			this.menuStrip1.TabIndex = 2;
			this.menuStrip1.Text = "menuStrip1";

			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.newToolStripMenuItem,
				this.layoutsToolStripMenuItem,
				this.toolStripSeparator2,
				this.saveToolStripMenuItem,
				this.toolStripSeparator3,
				this.exitToolStripMenuItem,
				this.toolStripSeparator8});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";

			this.newToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("newToolStripMenuItem.Image")));
			this.newToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.newToolStripMenuItem.Name = "newToolStripMenuItem";
			this.newToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N;
			this.newToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
			this.newToolStripMenuItem.Text = "&New";
			this.newToolStripMenuItem.Click += new System.EventHandler(this.OnClickNew);

			this.layoutsToolStripMenuItem.Name = "layoutsToolStripMenuItem";
			this.layoutsToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.L;
			this.layoutsToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
			this.layoutsToolStripMenuItem.Text = "&Layouts";
			this.layoutsToolStripMenuItem.Click += new System.EventHandler(this.layoutsToolStripMenuItem_Click);

			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(148, 6);

			this.saveToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripMenuItem.Image")));
			this.saveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
			this.saveToolStripMenuItem.Text = "&Save";

			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(148, 6);

			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(151, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.OnClickExit);

			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(148, 6);

			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
			this.editToolStripMenuItem.Text = "&Edit";

			this.viewStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.solutionExplorerToolStripMenuItem,
				this.tsmiZoomIn,
				this.tsmiZoomOut,
				this.toolStripSeparator4,
				this.propertyWindowToolStripMenuItem,
				this.resetWindowToolStripMenuItem,
				this.devicesWindowToolStripMenuItem2,
				this.outputWindowToolStripMenuItem2});
			this.viewStripMenuItem.Name = "viewStripMenuItem";
			this.viewStripMenuItem.Size = new System.Drawing.Size(44, 20);
			this.viewStripMenuItem.Text = "&View";

			this.solutionExplorerToolStripMenuItem.Enabled = false;
			this.solutionExplorerToolStripMenuItem.Name = "solutionExplorerToolStripMenuItem";
			this.solutionExplorerToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.solutionExplorerToolStripMenuItem.Text = "Solution Explorer";
			this.solutionExplorerToolStripMenuItem.Visible = false;
			this.solutionExplorerToolStripMenuItem.Click += new System.EventHandler(this.solutionExplorerToolStripMenuItem_Click);

			this.tsmiZoomIn.Name = "tsmiZoomIn";
			this.tsmiZoomIn.ShortcutKeys = System.Windows.Forms.Keys.F3;
			this.tsmiZoomIn.Size = new System.Drawing.Size(164, 22);
			this.tsmiZoomIn.Text = "ZoomIn";
			this.tsmiZoomIn.Click += new System.EventHandler(this.tsmiZoomIn_Click);

			this.tsmiZoomOut.Name = "tsmiZoomOut";
			this.tsmiZoomOut.ShortcutKeys = System.Windows.Forms.Keys.F2;
			this.tsmiZoomOut.Size = new System.Drawing.Size(164, 22);
			this.tsmiZoomOut.Text = "ZoomOut";
			this.tsmiZoomOut.Click += new System.EventHandler(this.tsmiZoomOut_Click);

			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(161, 6);

			this.propertyWindowToolStripMenuItem.Name = "propertyWindowToolStripMenuItem";
			this.propertyWindowToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.propertyWindowToolStripMenuItem.Text = "Property Window";
			this.propertyWindowToolStripMenuItem.Click += new System.EventHandler(this.propertyWindowToolStripMenuItem_Click);

			this.resetWindowToolStripMenuItem.Name = "resetWindowToolStripMenuItem";
			this.resetWindowToolStripMenuItem.Size = new System.Drawing.Size(164, 22);
			this.resetWindowToolStripMenuItem.Text = "Reset Window";
			this.resetWindowToolStripMenuItem.Click += new System.EventHandler(this.resetWindowToolStripMenuItem_Click);

			this.devicesWindowToolStripMenuItem2.Name = "devicesWindowToolStripMenuItem2";
			this.devicesWindowToolStripMenuItem2.Size = new System.Drawing.Size(164, 22);
			this.devicesWindowToolStripMenuItem2.Text = "Devices Window";
			this.devicesWindowToolStripMenuItem2.Click += new System.EventHandler(this.devicesWindowToolStripMenuItem2_Click);

			this.outputWindowToolStripMenuItem2.Name = "outputWindowToolStripMenuItem2";
			this.outputWindowToolStripMenuItem2.Size = new System.Drawing.Size(164, 22);
			this.outputWindowToolStripMenuItem2.Text = "Output Window";
			this.outputWindowToolStripMenuItem2.Click += new System.EventHandler(this.outputWindowToolStripMenuItem2_Click);

			this.toolsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.customizeToolStripMenuItem,
				this.optionsToolStripMenuItem,
				this.toolStripMenuItemCreateProfile,
				this.selectionToolStripMenuItem,
				this.panToolStripMenuItem,
				this.zoomInToolStripMenuItem,
				this.zoomOutToolStripMenuItem});
			this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
			this.toolsToolStripMenuItem.Size = new System.Drawing.Size(46, 20);
			this.toolsToolStripMenuItem.Text = "&Tools";

			this.customizeToolStripMenuItem.Enabled = false;
			this.customizeToolStripMenuItem.Name = "customizeToolStripMenuItem";
			this.customizeToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.customizeToolStripMenuItem.Text = "&Customize";
			this.customizeToolStripMenuItem.Visible = false;

			this.optionsToolStripMenuItem.Enabled = false;
			this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
			this.optionsToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.optionsToolStripMenuItem.Text = "&Options";
			this.optionsToolStripMenuItem.Visible = false;

			this.toolStripMenuItemCreateProfile.Enabled = false;
			this.toolStripMenuItemCreateProfile.Name = "toolStripMenuItemCreateProfile";
			this.toolStripMenuItemCreateProfile.Size = new System.Drawing.Size(140, 22);
			this.toolStripMenuItemCreateProfile.Text = "CreateProfile";
			this.toolStripMenuItemCreateProfile.Visible = false;
			this.toolStripMenuItemCreateProfile.Click += new System.EventHandler(this.toolStripMenuItemCreateProfile_Click);

			this.selectionToolStripMenuItem.Name = "selectionToolStripMenuItem";
			this.selectionToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.selectionToolStripMenuItem.Text = "Selection";
			this.selectionToolStripMenuItem.Click += new System.EventHandler(this.selectionToolStripMenuItem_Click);

			this.panToolStripMenuItem.Name = "panToolStripMenuItem";
			this.panToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.panToolStripMenuItem.Text = "Pan";
			this.panToolStripMenuItem.Click += new System.EventHandler(this.panToolStripMenuItem_Click);

			this.zoomInToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("zoomInToolStripMenuItem.Image")));
			this.zoomInToolStripMenuItem.Name = "zoomInToolStripMenuItem";
			this.zoomInToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.zoomInToolStripMenuItem.Text = "Zoom In";
			this.zoomInToolStripMenuItem.Click += new System.EventHandler(this.zoominToolStripMenuItem_Click);

			this.zoomOutToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("zoomOutToolStripMenuItem.Image")));
			this.zoomOutToolStripMenuItem.Name = "zoomOutToolStripMenuItem";
			this.zoomOutToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.zoomOutToolStripMenuItem.Text = "ZoomOut";
			this.zoomOutToolStripMenuItem.Click += new System.EventHandler(this.zoomoutToolStripMenuItem_Click);

			this.settingsToolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.temporaryPathToolStripMenuItem,
				this.baseSettingsTSMtem,
				this.registrationToolStripMenuItem});
			this.settingsToolStripMenuItem1.Name = "settingsToolStripMenuItem1";
			this.settingsToolStripMenuItem1.Size = new System.Drawing.Size(61, 20);
			this.settingsToolStripMenuItem1.Text = "Settings";

			this.temporaryPathToolStripMenuItem.Name = "temporaryPathToolStripMenuItem";
			this.temporaryPathToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.temporaryPathToolStripMenuItem.Text = "Settings...";
			this.temporaryPathToolStripMenuItem.Click += new System.EventHandler(this.toolStripButtonSettings_Click);

			this.baseSettingsTSMtem.Name = "baseSettingsTSMtem";
			this.baseSettingsTSMtem.Size = new System.Drawing.Size(140, 22);
			this.baseSettingsTSMtem.Text = "BaseSettings";
			this.baseSettingsTSMtem.Click += new System.EventHandler(this.baseSettingsTSMtem_Click);

			this.registrationToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.registerToolStripMenuItem1,
				this.unRegisterToolStripMenuItem1,
				this.updateToolStripMenuItem});
			this.registrationToolStripMenuItem.Name = "registrationToolStripMenuItem";
			this.registrationToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
			this.registrationToolStripMenuItem.Text = "Registration";

			this.registerToolStripMenuItem1.Name = "registerToolStripMenuItem1";
			this.registerToolStripMenuItem1.Size = new System.Drawing.Size(131, 22);
			this.registerToolStripMenuItem1.Text = "Register";
			this.registerToolStripMenuItem1.Click += new System.EventHandler(this.OnClickRegister);

			this.unRegisterToolStripMenuItem1.Name = "unRegisterToolStripMenuItem1";
			this.unRegisterToolStripMenuItem1.Size = new System.Drawing.Size(131, 22);
			this.unRegisterToolStripMenuItem1.Text = "UnRegister";
			this.unRegisterToolStripMenuItem1.Click += new System.EventHandler(this.OnClickUnRegister);

			this.updateToolStripMenuItem.Name = "updateToolStripMenuItem";
			this.updateToolStripMenuItem.Size = new System.Drawing.Size(131, 22);
			this.updateToolStripMenuItem.Text = "Update";
			this.updateToolStripMenuItem.Click += new System.EventHandler(this.OnClickUpdateRegistration);

			this.languageToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.turkishToolStripMenuItem,
				this.englishToolStripMenuItem});
			this.languageToolStripMenuItem.Name = "languageToolStripMenuItem";
			this.languageToolStripMenuItem.Size = new System.Drawing.Size(70, 20);
			this.languageToolStripMenuItem.Text = "Language";

			this.turkishToolStripMenuItem.Name = "turkishToolStripMenuItem";
			this.turkishToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
			this.turkishToolStripMenuItem.Text = "Türkçe";
			this.turkishToolStripMenuItem.Click += new System.EventHandler(this.OnClickLanguage);

			this.englishToolStripMenuItem.Name = "englishToolStripMenuItem";
			this.englishToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
			this.englishToolStripMenuItem.Text = "English";
			this.englishToolStripMenuItem.Click += new System.EventHandler(this.OnClickLanguage);

			this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.contentsToolStripMenuItem,
				this.ındexToolStripMenuItem,
				this.searchToolStripMenuItem,
				this.toolStripSeparator7,
				this.aboutToolStripMenuItem});
			this.helpToolStripMenuItem.Enabled = false;
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
			this.helpToolStripMenuItem.Text = "&Help";

			this.contentsToolStripMenuItem.Name = "contentsToolStripMenuItem";
			this.contentsToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
			this.contentsToolStripMenuItem.Text = "&Contents";
			this.contentsToolStripMenuItem.Click += new System.EventHandler(this.contentsToolStripMenuItem_Click);

			this.ındexToolStripMenuItem.Name = "ındexToolStripMenuItem";
			this.ındexToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
			this.ındexToolStripMenuItem.Text = "&Index";

			this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
			this.searchToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
			this.searchToolStripMenuItem.Text = "&Search";

			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(118, 6);

			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
			this.aboutToolStripMenuItem.Text = "&About...";

			this.statusBar.ImageScalingSize = new System.Drawing.Size(32, 32);
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripProgressBar1,
				this.toolStripDropDownButton1,
				this.toolStripStatusLabel1,
				this.toolStripStatusLabel2,
				this.toolStripStatusLabel3,
				this.PrintStatusLabel});
			this.statusBar.Location = new System.Drawing.Point(0, 383);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(613, 40);
			this.statusBar.TabIndex = 0;
			this.statusBar.Text = "statusStrip1";

			this.toolStripProgressBar1.Margin = new System.Windows.Forms.Padding(1, 12, 1, 12);
			this.toolStripProgressBar1.Name = "toolStripProgressBar1";
			this.toolStripProgressBar1.Size = new System.Drawing.Size(100, 16);

			this.toolStripDropDownButton1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripDropDownButton1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.cancelToolStripMenuItem});
			this.toolStripDropDownButton1.Image = ((System.Drawing.Image)(resources.GetObject("toolStripDropDownButton1.Image")));
			this.toolStripDropDownButton1.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripDropDownButton1.Name = "toolStripDropDownButton1";
			this.toolStripDropDownButton1.Size = new System.Drawing.Size(45, 38);
			this.toolStripDropDownButton1.Text = "toolStripDropDownButton1";

			this.cancelToolStripMenuItem.Name = "cancelToolStripMenuItem";
			this.cancelToolStripMenuItem.Size = new System.Drawing.Size(110, 22);
			this.cancelToolStripMenuItem.Text = "Cancel";
			this.cancelToolStripMenuItem.Click += new System.EventHandler(this.cancelToolStripMenuItem_Click);

			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new System.Drawing.Size(0, 35);

			this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
			this.toolStripStatusLabel2.Size = new System.Drawing.Size(12, 35);
			this.toolStripStatusLabel2.Text = "_";

			this.toolStripStatusLabel3.BackColor = System.Drawing.Color.DeepSkyBlue;
			this.toolStripStatusLabel3.Name = "toolStripStatusLabel3";
			this.toolStripStatusLabel3.Size = new System.Drawing.Size(118, 35);
			this.toolStripStatusLabel3.Text = "toolStripStatusLabel3";

			this.PrintStatusLabel.Margin = new System.Windows.Forms.Padding(3, 3, 0, 2);
			this.PrintStatusLabel.Name = "PrintStatusLabel";
			this.PrintStatusLabel.Size = new System.Drawing.Size(67, 35);
			this.PrintStatusLabel.Text = "Print Status";
			this.PrintStatusLabel.Visible = false;

			this.dockPanel1.ActiveAutoHideContent = null;
			this.dockPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dockPanel1.DockBackColor = System.Drawing.SystemColors.Control;
			this.dockPanel1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.dockPanel1.Location = new System.Drawing.Point(0, 76);
			this.dockPanel1.Name = "dockPanel1";
			this.dockPanel1.ShowDocumentIcon = true;
			this.dockPanel1.Size = new System.Drawing.Size(613, 307);
			dockPanelGradient1.EndColor = System.Drawing.SystemColors.ControlLight;
			dockPanelGradient1.StartColor = System.Drawing.SystemColors.ControlLight;
			autoHideStripSkin1.DockStripGradient = dockPanelGradient1;
			tabGradient1.EndColor = System.Drawing.SystemColors.Control;
			tabGradient1.StartColor = System.Drawing.SystemColors.Control;
			tabGradient1.TextColor = System.Drawing.SystemColors.ControlDarkDark;
			autoHideStripSkin1.TabGradient = tabGradient1;
			dockPanelSkin1.AutoHideStripSkin = autoHideStripSkin1;
			tabGradient2.EndColor = System.Drawing.SystemColors.ControlLightLight;
			tabGradient2.StartColor = System.Drawing.SystemColors.ControlLightLight;
			tabGradient2.TextColor = System.Drawing.SystemColors.ControlText;
			dockPaneStripGradient1.ActiveTabGradient = tabGradient2;
			dockPanelGradient2.EndColor = System.Drawing.SystemColors.Control;
			dockPanelGradient2.StartColor = System.Drawing.SystemColors.Control;
			dockPaneStripGradient1.DockStripGradient = dockPanelGradient2;
			tabGradient3.EndColor = System.Drawing.SystemColors.ControlLight;
			tabGradient3.StartColor = System.Drawing.SystemColors.ControlLight;
			tabGradient3.TextColor = System.Drawing.SystemColors.ControlText;
			dockPaneStripGradient1.InactiveTabGradient = tabGradient3;
			dockPaneStripSkin1.DocumentGradient = dockPaneStripGradient1;
			tabGradient4.EndColor = System.Drawing.SystemColors.ActiveCaption;
			tabGradient4.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			tabGradient4.StartColor = System.Drawing.SystemColors.GradientActiveCaption;
			tabGradient4.TextColor = System.Drawing.SystemColors.ActiveCaptionText;
			dockPaneStripToolWindowGradient1.ActiveCaptionGradient = tabGradient4;
			tabGradient5.EndColor = System.Drawing.SystemColors.Control;
			tabGradient5.StartColor = System.Drawing.SystemColors.Control;
			tabGradient5.TextColor = System.Drawing.SystemColors.ControlText;
			dockPaneStripToolWindowGradient1.ActiveTabGradient = tabGradient5;
			dockPanelGradient3.EndColor = System.Drawing.SystemColors.ControlLight;
			dockPanelGradient3.StartColor = System.Drawing.SystemColors.ControlLight;
			dockPaneStripToolWindowGradient1.DockStripGradient = dockPanelGradient3;
			tabGradient6.EndColor = System.Drawing.SystemColors.GradientInactiveCaption;
			tabGradient6.LinearGradientMode = System.Drawing.Drawing2D.LinearGradientMode.Vertical;
			tabGradient6.StartColor = System.Drawing.SystemColors.GradientInactiveCaption;
			tabGradient6.TextColor = System.Drawing.SystemColors.ControlText;
			dockPaneStripToolWindowGradient1.InactiveCaptionGradient = tabGradient6;
			tabGradient7.EndColor = System.Drawing.Color.Transparent;
			tabGradient7.StartColor = System.Drawing.Color.Transparent;
			tabGradient7.TextColor = System.Drawing.SystemColors.ControlDarkDark;
			dockPaneStripToolWindowGradient1.InactiveTabGradient = tabGradient7;
			dockPaneStripSkin1.ToolWindowGradient = dockPaneStripToolWindowGradient1;
			dockPanelSkin1.DockPaneStripSkin = dockPaneStripSkin1;
			this.dockPanel1.Theme = new RipDockTheme(dockPanelSkin1);
			this.dockPanel1.TabIndex = 3;

			this.timerRamStatus.Interval = 5000;
			this.timerRamStatus.Tick += new System.EventHandler(this.OnTimerTick);

			this.AllowDrop = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(613, 423);
			this.Controls.Add(this.dockPanel1);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.menuStrip1);
			this.IsMdiContainer = true;
			this.KeyPreview = true;
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "RipMainForm";
			this.Text = "MiraclePowerRip ";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.RipMainForm_Closing);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RipMainForm_FormClosing);
			this.Load += new System.EventHandler(this.RipMainForm_Load);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.RipMainForm_KeyDown);
			this.toolBar.ResumeLayout(false);
			this.toolBar.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}


		private void RipMainForm_KeyDown(object sender, KeyEventArgs e)
		{
				
		}



		#endregion

		#region Delegates

		/// <summary>
		/// Signature used to post a status string to the UI thread.
		/// </summary>
		private delegate void AsynkronAddLogDelegate(string log);

		private AsynkronAddLogDelegate addLogDelegate;

		/// <summary>
		/// Can be called from any thread; the label update is posted to the UI thread with
		/// BeginInvoke. Failures, such as a call before the window handle exists, are dropped.
		/// </summary>
		public void SetStatus(string sStatus)
		{
			try{
				// BeginInvoke queues the call and returns at once, so a worker thread reporting
				// status never waits for the UI thread.
				this.BeginInvoke(addLogDelegate,new object[]{sStatus});
				}
			catch {}
		}

		private void AsynkronAddLog(string sStatus)
		{
			// Runs on the UI thread through BeginInvoke and replaces the text of the middle status
			// label.
			this.toolStripStatusLabel2.Text = sStatus;
		}
		#endregion

		#region Language
		private void LanguageRefreshUI()
		{
			// A check mark appears only for a culture with exactly the same LCID as the neutral
			// "tr" or as "en-US". Any other loaded culture leaves both items unchecked.
			turkishToolStripMenuItem.Checked = new CultureInfo("tr").LCID == RipStr.MStrings.Culture.LCID;
			englishToolStripMenuItem.Checked =  new CultureInfo("en-US").LCID == RipStr.MStrings.Culture.LCID;

			
			newToolStripButton.Text = MStrings.New;
			layoutsToolStripButton1.Text = MStrings.Layouts;
			fileToolStripMenuItem.Text = MStrings.File;
			newToolStripMenuItem.Text = MStrings.New;
			layoutsToolStripMenuItem.Text = MStrings.Layouts;
			saveToolStripMenuItem.Text = MStrings.Save;
			exitToolStripMenuItem.Text = MStrings.Exit;
			editToolStripMenuItem.Text = MStrings.Edit;
			viewStripMenuItem.Text = MStrings.View;
			tsmiZoomIn.Text = MStrings.ZoomIn;
			tsmiZoomOut.Text = MStrings.ZoomOut;
			resetWindowToolStripMenuItem.Text = MStrings.Reset + " " +MStrings.Layouts;
			propertyWindowToolStripMenuItem.Text = MStrings.Properties;
			devicesWindowToolStripMenuItem2.Text = MStrings.Device;
			outputWindowToolStripMenuItem2.Text = MStrings.Output;
			toolsToolStripMenuItem.Text = MStrings.Tools;
			panToolStripMenuItem.Text = MStrings.Pan;
			zoomInToolStripMenuItem.Text = MStrings.ZoomIn;
			zoomOutToolStripMenuItem.Text = MStrings.ZoomOut;
			settingsToolStripMenuItem.Text = MStrings.Settings;
			settingsToolStripMenuItem1.Text = MStrings.Settings;
			baseSettingsTSMtem.Text = MStrings.Base + " " + MStrings.Settings;
			temporaryPathToolStripMenuItem.Text = MStrings.Settings;

			registerToolStripMenuItem1.Text = MStrings.Register;
			unRegisterToolStripMenuItem1.Text = MStrings.UnRegister;
			updateToolStripMenuItem.Text = MStrings.UpdateRegister;
			registrationToolStripMenuItem.Text = MStrings.Registration;



			languageToolStripMenuItem.Text = MStrings.Language;

			// The panels are null-checked because the constructor may have stopped before creating
			// them.
			if (_outputWindow!=null){_outputWindow.Text = _outputWindow.TabText = MStrings.Output;}
			if (_propertyWindow!=null){_propertyWindow.Text = _propertyWindow.TabText = MStrings.Properties;}
			if (_devicesWindow!=null){_devicesWindow.Text = _devicesWindow.TabText = MStrings.Devices;}
			// Invalidating all child controls makes the renamed menus and panels repaint at once.
			this.Invalidate(true);

			// The current pair is kept first, then nothing is selected and the pair is selected
			// again; this clears the dynamic menu and toolbar items and rebuilds them after the
			// culture change.
			MyTreeNode node = _selectedNode; MyTreeNode mnp = _mainMnpNode;
			OnNotifyNodeEvent(new NodeEventArgs(null,null,NodeEventArgs.Hapened.SelectNode));
			this.FromNodeSelectionChanged(new NodeEventArgs(null,null,NodeEventArgs.Hapened.SelectNode));
			this.OnNotifyNodeEvent( new NodeEventArgs(mnp,node,NodeEventArgs.Hapened.SelectNode));
			this.FromNodeSelectionChanged(new NodeEventArgs(mnp,node,NodeEventArgs.Hapened.SelectNode));

		}

		private void OnClickLanguage(object sender, EventArgs e)
		{
			if (sender == null) return;
			if (sender == turkishToolStripMenuItem){
				// Only the two language items change the culture. Any other sender leaves it
				// unchanged, but its current LCID is still stored.
				RipStr.MStrings.Culture  = new CultureInfo("tr");
			}
			else if (sender == englishToolStripMenuItem){
				RipStr.MStrings.Culture  = new CultureInfo("en-US");
			}
			// The chosen culture's LCID goes into AppStatics._CultureID, which RipMainForm_Load
			// applies at startup.
			AppStatics._CultureID = RipStr.MStrings.Culture.LCID;
			LanguageRefreshUI();
		}
		#endregion

		#region Help
		private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
		{
		
		}
		#endregion

	
		#region Tool Strip Actions

		private void selectionToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// GetActiveDocument may also change the main node and raise a selection event before
			// the mode is set.
			RipDoc doc = GetActiveDocument();
			if (doc == null) return;

			// Sets how mouse drags act on the document's picture box, here selecting an area. The
			// Zoom In, Zoom Out and Pan items below set the other modes.
			doc._MouseCaptureMode = JallaLor.ScrollablePictureBoxUC.MouseCaptureMode.Selection;
		}

		private void zoominToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RipDoc doc = GetActiveDocument();
			if (doc == null) return;

			doc._MouseCaptureMode = JallaLor.ScrollablePictureBoxUC.MouseCaptureMode.ZoomIn;
		}

		private void zoomoutToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RipDoc doc = GetActiveDocument();
			if (doc == null) return;

			doc._MouseCaptureMode = JallaLor.ScrollablePictureBoxUC.MouseCaptureMode.ZoomOut;
		}

		private void panToolStripMenuItem_Click(object sender, EventArgs e)
		{
			RipDoc doc = GetActiveDocument();
			if (doc == null) return;

			doc._MouseCaptureMode = JallaLor.ScrollablePictureBoxUC.MouseCaptureMode.Pan;
		}

		/// <summary>
		/// Same doubling with a cap at 64 as OnClickZoomIn. The F3 shortcut of this View menu item
		/// comes here.
		/// </summary>
		private void tsmiZoomIn_Click(object sender, EventArgs e)
		{
			RipDoc doc  = this.GetActiveDocument();
			if (doc==null) return;
			if ( (doc.ViewScale.Width*2 <=64 ) && ( doc.ViewScale.Height*2 <= 64 ) ){
				doc.ViewScale = new SizeF(doc.ViewScale.Width*2 , doc.ViewScale.Height*2);
			}
			else{
				doc.ViewScale = new SizeF(64, 64);
			}
		}

		/// <summary>
		/// Same halving with a floor at 0.015625 as OnClickZoomOut. The F2 shortcut comes here.
		/// </summary>
		private void tsmiZoomOut_Click(object sender, EventArgs e)
		{
			RipDoc doc  = this.GetActiveDocument();
			if (doc==null) return;
			if ( (doc.ViewScale.Width/2 >=0.015625f ) && ( doc.ViewScale.Height/2 >= 0.015625f )){
				doc.ViewScale = new SizeF(doc.ViewScale.Width/2 , doc.ViewScale.Height/2);
			}
			else{
				doc.ViewScale = new SizeF(0.015625f, 0.015625f);
			}
		}

		#endregion


		
		private void OnClickExit(object sender, EventArgs e)
		{
			// Closing raises RipMainForm_Closing, so running print jobs still need confirmation
			// before the window closes.
			this.Close();
		}






		#region RamMemory Usage
		private void OnTimerTick(object sender, EventArgs e)
		{
			// Runs on the UI thread every five seconds once Load has enabled the timer.
			RefreshRamStatusLabel();
		}

		/// <summary>
		/// Memory figures are shown in units of 1,000,000 bytes, and the label color reflects free
		/// and process memory.
		/// </summary>
		private void RefreshRamStatusLabel()
		{
			// ComputerInfo comes from the Visual Basic runtime and reports installed and available
			// physical memory in bytes.
			ComputerInfo ci = new ComputerInfo();
			ulong TotalPhysicalMem = ci.TotalPhysicalMemory; // Bytes 
			// Fiziksel olarak takýlý olan RAM miktarý.
			TotalPhysicalMem = TotalPhysicalMem/1000000;
			System.Text.StringBuilder sBuilder = new StringBuilder();
			sBuilder.Append("       Total Memory = "); sBuilder.Append(TotalPhysicalMem.ToString() + "MB    ");
			ulong free = ci.AvailablePhysicalMemory;
			free = free/1000000;
			sBuilder.Append("Available Memory = "); sBuilder.Append(free.ToString()+"MB   ");

			// With 8000 MB total: more than 2666 free is green, below 2666 light blue, below 2000
			// orange, below 1333 red, and below 500 red regardless of total. Exactly 2666 passes
			// neither of the first two tests and keeps the previous color.
			if (free > TotalPhysicalMem/3 ) this.toolStripStatusLabel3.BackColor =  Color.LightGreen;
			// Each test runs independently, and later tests overwrite earlier ones. With 8000 MB
			// total and 1200 MB free, the label ends up red.
			if (free < TotalPhysicalMem/3 ) this.toolStripStatusLabel3.BackColor =  Color.LightBlue;
			if (free < TotalPhysicalMem/4 ) this.toolStripStatusLabel3.BackColor =  Color.Orange;
			if (free < TotalPhysicalMem/6 ) this.toolStripStatusLabel3.BackColor =  Color.Red;


			if (free<500) this.toolStripStatusLabel3.BackColor =  Color.Red;

			Process myProcess = Process.GetCurrentProcess();
			long privatePhysicalMemory = myProcess.PrivateMemorySize64; // Bytes
			// Private bytes are divided the same way, so 750,000,000 bytes count as 750 and turn
			// the label orange when more than 500 MB is free.
			privatePhysicalMemory = privatePhysicalMemory/1000000;

			// Process usage then overrides: above 1200 MB of private memory is red; above 700 MB
			// is orange unless free memory is 500 MB or less.
			if (privatePhysicalMemory>1200){
				this.toolStripStatusLabel3.BackColor = Color.Red;
			}
			else if (privatePhysicalMemory>700 && free >500 ){
				this.toolStripStatusLabel3.BackColor = Color.Orange;
			}
			sBuilder.Append("    Process Memory = "+privatePhysicalMemory.ToString() + " MB ");

			// Status codes: above 0 is an error, 0 is activated, -1 to -999 is a trial with that
			// many days left, so -14 shows 14, and below -999 is expired.
			int result = OldRipWrapper.mirGetActivationStatus();
			if (result>0){
				sBuilder.Append(MStrings.Activation_Error);
			}
			if (result==0){
				sBuilder.Append(MStrings.Activation_OK);
			}
			if (result<0){
				if (result<-999){
					sBuilder.Append(MStrings.Activation_Expired);
				}
				else{
					sBuilder.Append(MStrings.Activation_TrialDays + " " + (-result));
				}
			}

			
			// The label text is built fresh on each call, with the memory figures first and the
			// activation text at the end.
			this.toolStripStatusLabel3.Text =  sBuilder.ToString();
		}

		#endregion

		#region Register
		private void OnClickRegister(object sender, EventArgs e)
		{ // Register to Activate..
			// An activated product is not activated again.
			if (OldRipWrapper.mirGetActivationStatus()==0)
			{
				MessageBox.Show(MStrings.Activation_Already_Activated);
				return;
			}
			else 
			{
				// The outcome is read back through mirGetActivationStatus, using the same codes as
				// the status label.
				OldRipWrapper.mirActivateProduct();
				// Activation is attempted first. Its outcome is then read back through the status
				// query, since the activation call's own result is not used.
				int res =  OldRipWrapper.mirGetActivationStatus();
				if (res==0) {
					MessageBox.Show(MStrings.Activation_Activated);
				}
				else if (res>0){
					MessageBox.Show(MStrings.Activation_Error);
				}
				else if (res<0){
					if (res < -999){
						MessageBox.Show(MStrings.Activation_Expired);
					}
					else{
						MessageBox.Show(MStrings.Activation_TrialDays + " "+ (-res));
					}
				}
			}

		}
		private void OnClickUnRegister(object sender, EventArgs e)
		{
			// A true result means the product was deactivated. A false result shows the
			// deactivation error message.
			if (OldRipWrapper.mirDeActivateProduct()){
				MessageBox.Show(MStrings.Activation_DeActivated);
			}
			else {
				MessageBox.Show(MStrings.Activation_Error_Deactivation);
			}
		}

		private void OnClickUpdateRegistration(object sender, EventArgs e)
		{
			// Only a positive result counts as success.
			int intVal = OldRipWrapper.mirRefreshProductActivation();
			if (intVal>0){
				MessageBox.Show(MStrings.Activation_OK);
			}
			else{
				MessageBox.Show(MStrings.Activation_Error);
			}
		}
		#endregion

	#endregion




	}
}
