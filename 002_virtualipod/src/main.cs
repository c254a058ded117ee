/*
 * Runs the main window of a desktop tool that lists attached player devices in the left tab set
 * and folder-based virtual devices in the right, and moves songs and playlists between them. At
 * load it settles licensing or an evaluation period, scans drives into htDevices (device path to
 * opened Mhbd database), watches disk-drive events to rescan, and starts three background loops.
 * Transfers are not done on the click: QueueSongsFromSource puts requests on the destination
 * Mhbd's TransferQueue, and DequeuingThread drains each queue in order and saves that device once.
 * tmDirty redraws the controls of databases flagged IsDirty, and updateChecker handles database
 * files changed or removed outside the program.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using Infragistics.Win;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinStatusBar;
using Infralution.Licensing;
using virtualipod.com.soldavio.www;
using garrolor.ipod;
using garrolor.ipod.itunes.record;
using virtualipod.Utils;

namespace virtualipod
{
	/// <summary>
	/// LicenseManager.IsValid(typeof(main), ...) calls in this class go through
	/// EncryptedLicenseProvider because of this attribute; checkLicense sets the provider's
	/// parameters before its own IsValid call.
	/// </summary>
	[LicenseProvider(typeof(EncryptedLicenseProvider))]
	public class main : System.Windows.Forms.Form
	{
		#region Form Variables
		private System.Windows.Forms.Panel topPanel;
		private Infragistics.Win.UltraWinStatusBar.UltraStatusBar statusBar;
		private System.Windows.Forms.Panel mainPanel;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel leftpanel;
		/// <summary>
		/// Polls bCheckDevices on the window's thread; no Interval is set, so it uses the Timer
		/// default of 100 ms.
		/// </summary>
		private System.Windows.Forms.Timer tmCheckDevices;
		private Syncfusion.Reflection.TypeLoader designTimeTabTypeLoader;
		private Syncfusion.Windows.Forms.Tools.TabPageExt tabPageExt2;
		private Syncfusion.Windows.Forms.Tools.GradientPanel pnlGradient;
		private System.Windows.Forms.Panel MiddlePanel;
		private System.Windows.Forms.Panel rightPanel;
		/// <summary>
		/// tcLeft holds one tab per non-virtual device and tcRight one per virtual device; in each
		/// tab Controls[0] is an ipodControl and Controls[1] a playlistControl.
		/// </summary>
		private Syncfusion.Windows.Forms.Tools.TabControlExt tcRight;
		private Syncfusion.Windows.Forms.Tools.TabControlExt tcLeft;
		private Syncfusion.Windows.Forms.Tools.GradientPanel gradientPanel6;
		private System.Windows.Forms.ToolTip ToolTip;
		private System.Windows.Forms.PictureBox pbAddVPod;
		public virtualipod.UserControls.InfoPanel infoPanel;
		/// <summary>
		/// Every 2 seconds redraws the controls of databases whose IsDirty flag is set.
		/// </summary>
		private System.Windows.Forms.Timer tmDirty;
		private System.Windows.Forms.PictureBox pbLogo;
		/// <summary>
		/// Starts disabled; only the evaluation path of checkLicense enables it, after which
		/// checkLicense reruns every minute.
		/// </summary>
		private System.Windows.Forms.Timer tmLicense;
		/// <summary>
		/// Filled by LoadIcons; the transfer-arrow handlers pick images by index, so the load order
		/// there is part of their behaviour.
		/// </summary>
		private System.Windows.Forms.ImageList ilInterface;
		private System.Windows.Forms.PictureBox pbLeftSplash;
		private System.Windows.Forms.PictureBox pbRightSplash;
		private System.Windows.Forms.Panel pnlControls;
		private System.Windows.Forms.ImageList ilBlurb;
		private System.Windows.Forms.ImageList ilManage;
		private System.Windows.Forms.PictureBox pbTransferRight;
		private System.Windows.Forms.PictureBox pbTransferLeft;
		private System.Windows.Forms.PictureBox pbExit;
		private System.Windows.Forms.PictureBox pbHelp;
		private System.Windows.Forms.PictureBox pbBuy;
		private System.Windows.Forms.ImageList ilExit;
		private System.Windows.Forms.ImageList ilCC;
		private System.Windows.Forms.ImageList ilHelp;
		private System.Windows.Forms.ImageList ilLogo;
		#endregion
		#region License interface variables

		/// <summary>
		/// XML handed to EncryptedLicenseProvider.SetParameters in checkLicense and checkLicense2,
		/// so license keys are checked against these settings.
		/// </summary>
		private const string _licenseParameters = "<LicenseParameters><RSAKeyValue><Modulus>YOUR_LICENSE_MODULUS</Modulus><Exponent>AQAB</Exponent></RSAKeyValue><DesignSignature>YOUR_DESIGN_SIGNATURE</DesignSignature><RuntimeSignature>YOUR_RUNTIME_SIGNATURE</RuntimeSignature></LicenseParameters>";

		/// <summary>
		/// The three strings are joined around the product id, the license key and the disk serial,
		/// in that order, to build the value checkLicense encrypts and sends with an activation.
		/// </summary>
		private const string _crypto1 = "YOUR-CRYPTO-SALT-1";
		private const string _crypto2 = "YOUR-CRYPTO-SALT-2";
		private const string _crypto3 = "YOUR-CRYPTO-SALT-3";

		#endregion
		#region Member Variables

		/// <summary>
		/// Device table shared by the window's thread and the three worker threads: the key is the
		/// device path (a drive root such as E:\ or a virtual folder with a trailing backslash),
		/// the value that device's opened Mhbd. GetDevices adds entries; CheckForMissingDrives and
		/// updateChecker remove them.
		/// </summary>
		public Hashtable htDevices = new Hashtable();
		/// <summary>
		/// Keeps the disk-event watcher started by StartDeviceObserver referenced for the life of
		/// the form.
		/// </summary>
		private ManagementEventWatcher w = null;
		/// <summary>
		/// Worker threads started in main_Load; all are background threads, so they do not keep the
		/// process alive.
		/// </summary>
		private Thread tDequeue = null;
		private Thread tProcessCheck = null;
		private Thread tModCheck = null;
		/// <summary>
		/// Maximum number of song transfers in evaluation mode, checked in DequeuingThread against
		/// a counter kept in isolated storage.
		/// </summary>
		private int _iMaxEvalSongs = 100;
		private bool _bDequeuing = false; // Certain redraws cannot occur during transfering (iTunesdb lock causes an exception)

		/// <summary>
		/// True while DequeuingThread is working through a device's queue, reset in its finally
		/// block.
		/// </summary>
		public bool Dequeuing
		{
			get { return _bDequeuing; }
			set { _bDequeuing = value; }
		}
		/// <summary>
		/// Set by DiskEventArrived on the event-watcher thread and by the virtual-device dialogs;
		/// tmCheckDevices_Tick clears it and rescans on the window's thread.
		/// </summary>
		public bool bCheckDevices = false;
		/// <summary>
		/// Passed as Key2 to every Mhbd that GetDevices opens.
		/// </summary>
		public string _libraryKey = "YOUR-LIBRARY-KEY";
		#endregion
		
		public main()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		/// <summary>
		/// Disposes the designer container, which owns the timers, tooltip, image lists and type
		/// loader created with it.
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
		/// <summary>
		/// Designer layout: the top strip holds the logo, the info panel and the buy, help and exit
		/// buttons; below it the left panel (360 wide) and the middle transfer strip (64 wide) dock
		/// left and the right panel fills the rest. Tab controls, splash images and the transfer
		/// panel start hidden, and CheckSplash decides what shows. Click, hover, Load, Resize and
		/// Closing handlers are wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(main));
			this.topPanel = new System.Windows.Forms.Panel();
			this.pnlGradient = new Syncfusion.Windows.Forms.Tools.GradientPanel();
			this.infoPanel = new virtualipod.UserControls.InfoPanel();
			this.gradientPanel6 = new Syncfusion.Windows.Forms.Tools.GradientPanel();
			this.pbLogo = new System.Windows.Forms.PictureBox();
			this.statusBar = new Infragistics.Win.UltraWinStatusBar.UltraStatusBar();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.rightPanel = new System.Windows.Forms.Panel();
			this.pbRightSplash = new System.Windows.Forms.PictureBox();
			this.tcRight = new Syncfusion.Windows.Forms.Tools.TabControlExt();
			this.MiddlePanel = new System.Windows.Forms.Panel();
			this.pnlControls = new System.Windows.Forms.Panel();
			this.pbTransferLeft = new System.Windows.Forms.PictureBox();
			this.pbTransferRight = new System.Windows.Forms.PictureBox();
			this.pbAddVPod = new System.Windows.Forms.PictureBox();
			this.leftpanel = new System.Windows.Forms.Panel();
			this.pbLeftSplash = new System.Windows.Forms.PictureBox();
			this.tcLeft = new Syncfusion.Windows.Forms.Tools.TabControlExt();
			this.tabPageExt2 = new Syncfusion.Windows.Forms.Tools.TabPageExt();
			this.tmCheckDevices = new System.Windows.Forms.Timer(this.components);
			this.designTimeTabTypeLoader = new Syncfusion.Reflection.TypeLoader(this.components);
			this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tmDirty = new System.Windows.Forms.Timer(this.components);
			this.tmLicense = new System.Windows.Forms.Timer(this.components);
			this.ilInterface = new System.Windows.Forms.ImageList(this.components);
			this.ilBlurb = new System.Windows.Forms.ImageList(this.components);
			this.ilManage = new System.Windows.Forms.ImageList(this.components);
			this.pbExit = new System.Windows.Forms.PictureBox();
			this.pbHelp = new System.Windows.Forms.PictureBox();
			this.pbBuy = new System.Windows.Forms.PictureBox();
			this.ilExit = new System.Windows.Forms.ImageList(this.components);
			this.ilCC = new System.Windows.Forms.ImageList(this.components);
			this.ilHelp = new System.Windows.Forms.ImageList(this.components);
			this.ilLogo = new System.Windows.Forms.ImageList(this.components);
			this.topPanel.SuspendLayout();
			this.pnlGradient.SuspendLayout();
			this.gradientPanel6.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.rightPanel.SuspendLayout();
			this.MiddlePanel.SuspendLayout();
			this.pnlControls.SuspendLayout();
			this.leftpanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.Color.AliceBlue;
			this.topPanel.Controls.Add(this.pnlGradient);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(792, 88);
			this.topPanel.TabIndex = 0;
			// 
			// pnlGradient
			// 
			this.pnlGradient.BackColor = System.Drawing.Color.AliceBlue;
			this.pnlGradient.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlGradient.BackgroundImage")));
			this.pnlGradient.BorderColor = System.Drawing.Color.Black;
			this.pnlGradient.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.pnlGradient.Controls.Add(this.infoPanel);
			this.pnlGradient.Controls.Add(this.gradientPanel6);
			this.pnlGradient.Controls.Add(this.pbLogo);
			this.pnlGradient.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlGradient.Location = new System.Drawing.Point(0, 0);
			this.pnlGradient.Name = "pnlGradient";
			this.pnlGradient.Size = new System.Drawing.Size(792, 88);
			this.pnlGradient.TabIndex = 1;
			// 
			// infoPanel
			// 
			this.infoPanel.BackColor = System.Drawing.SystemColors.Control;
			this.infoPanel.Location = new System.Drawing.Point(256, 0);
			this.infoPanel.Name = "infoPanel";
			this.infoPanel.Size = new System.Drawing.Size(310, 74);
			this.infoPanel.TabIndex = 6;
			// 
			// gradientPanel6
			// 
			this.gradientPanel6.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("gradientPanel6.BackgroundImage")));
			this.gradientPanel6.BorderColor = System.Drawing.Color.Black;
			this.gradientPanel6.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.gradientPanel6.Controls.Add(this.pbExit);
			this.gradientPanel6.Controls.Add(this.pbHelp);
			this.gradientPanel6.Controls.Add(this.pbBuy);
			this.gradientPanel6.Dock = System.Windows.Forms.DockStyle.Right;
			this.gradientPanel6.Location = new System.Drawing.Point(560, 0);
			this.gradientPanel6.Name = "gradientPanel6";
			this.gradientPanel6.Size = new System.Drawing.Size(232, 88);
			this.gradientPanel6.TabIndex = 3;
			// 
			// pbLogo
			// 
			this.pbLogo.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbLogo.Image = ((System.Drawing.Image)(resources.GetObject("pbLogo.Image")));
			this.pbLogo.Location = new System.Drawing.Point(1, 1);
			this.pbLogo.Name = "pbLogo";
			this.pbLogo.Size = new System.Drawing.Size(247, 76);
			this.pbLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbLogo.TabIndex = 5;
			this.pbLogo.TabStop = false;
			this.ToolTip.SetToolTip(this.pbLogo, "Click here to visit www.soldavio.example");
			this.pbLogo.Click += new System.EventHandler(this.pbLogo_Click);
			this.pbLogo.MouseEnter += new System.EventHandler(this.pbLogo_MouseEnter);
			this.pbLogo.MouseLeave += new System.EventHandler(this.pbLogo_MouseLeave);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 407);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(792, 23);
			this.statusBar.TabIndex = 4;
			this.statusBar.Text = "Version 3.0.0";
			this.statusBar.ViewStyle = Infragistics.Win.UltraWinStatusBar.ViewStyle.Office2003;
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.Add(this.rightPanel);
			this.mainPanel.Controls.Add(this.MiddlePanel);
			this.mainPanel.Controls.Add(this.leftpanel);
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 88);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Size = new System.Drawing.Size(792, 319);
			this.mainPanel.TabIndex = 5;
			// 
			// rightPanel
			// 
			this.rightPanel.BackColor = System.Drawing.Color.AliceBlue;
			this.rightPanel.Controls.Add(this.pbRightSplash);
			this.rightPanel.Controls.Add(this.tcRight);
			this.rightPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rightPanel.DockPadding.Left = 10;
			this.rightPanel.DockPadding.Right = 10;
			this.rightPanel.Location = new System.Drawing.Point(424, 0);
			this.rightPanel.Name = "rightPanel";
			this.rightPanel.Size = new System.Drawing.Size(368, 319);
			this.rightPanel.TabIndex = 9;
			// 
			// pbRightSplash
			// 
			this.pbRightSplash.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbRightSplash.Image = ((System.Drawing.Image)(resources.GetObject("pbRightSplash.Image")));
			this.pbRightSplash.Location = new System.Drawing.Point(192, 48);
			this.pbRightSplash.Name = "pbRightSplash";
			this.pbRightSplash.Size = new System.Drawing.Size(139, 228);
			this.pbRightSplash.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbRightSplash.TabIndex = 10;
			this.pbRightSplash.TabStop = false;
			this.ToolTip.SetToolTip(this.pbRightSplash, "A Virtual iPod is used to backup your song collections");
			this.pbRightSplash.Visible = false;
			this.pbRightSplash.Click += new System.EventHandler(this.pbRightSplash_Click);
			// 
			// tcRight
			// 
			this.tcRight.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tcRight.HotTrack = true;
			this.tcRight.Location = new System.Drawing.Point(24, 56);
			this.tcRight.Name = "tcRight";
			this.tcRight.Size = new System.Drawing.Size(120, 112);
			this.tcRight.TabIndex = 4;
			this.tcRight.ThemesEnabled = true;
			this.tcRight.UserMoveTabs = true;
			this.tcRight.Visible = false;
			// 
			// MiddlePanel
			// 
			this.MiddlePanel.BackColor = System.Drawing.Color.AliceBlue;
			this.MiddlePanel.Controls.Add(this.pnlControls);
			this.MiddlePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.MiddlePanel.Location = new System.Drawing.Point(360, 0);
			this.MiddlePanel.Name = "MiddlePanel";
			this.MiddlePanel.Size = new System.Drawing.Size(64, 319);
			this.MiddlePanel.TabIndex = 7;
			// 
			// pnlControls
			// 
			this.pnlControls.Controls.Add(this.pbTransferLeft);
			this.pnlControls.Controls.Add(this.pbTransferRight);
			this.pnlControls.Controls.Add(this.pbAddVPod);
			this.pnlControls.Dock = System.Windows.Forms.DockStyle.Top;
			this.pnlControls.Location = new System.Drawing.Point(0, 0);
			this.pnlControls.Name = "pnlControls";
			this.pnlControls.Size = new System.Drawing.Size(64, 264);
			this.pnlControls.TabIndex = 4;
			this.pnlControls.Visible = false;
			// 
			// pbTransferLeft
			// 
			this.pbTransferLeft.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbTransferLeft.Image = ((System.Drawing.Image)(resources.GetObject("pbTransferLeft.Image")));
			this.pbTransferLeft.Location = new System.Drawing.Point(8, 168);
			this.pbTransferLeft.Name = "pbTransferLeft";
			this.pbTransferLeft.Size = new System.Drawing.Size(48, 48);
			this.pbTransferLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbTransferLeft.TabIndex = 5;
			this.pbTransferLeft.TabStop = false;
			this.pbTransferLeft.Click += new System.EventHandler(this.gpTransferLeft_Click);
			this.pbTransferLeft.MouseEnter += new System.EventHandler(this.gpTransferLeft_MouseEnter);
			this.pbTransferLeft.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gpTransferLeft_MouseUp);
			this.pbTransferLeft.MouseLeave += new System.EventHandler(this.gpTransferLeft_MouseLeave);
			this.pbTransferLeft.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gpTransferLeft_MouseDown);
			// 
			// pbTransferRight
			// 
			this.pbTransferRight.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbTransferRight.Image = ((System.Drawing.Image)(resources.GetObject("pbTransferRight.Image")));
			this.pbTransferRight.Location = new System.Drawing.Point(8, 112);
			this.pbTransferRight.Name = "pbTransferRight";
			this.pbTransferRight.Size = new System.Drawing.Size(48, 48);
			this.pbTransferRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbTransferRight.TabIndex = 4;
			this.pbTransferRight.TabStop = false;
			this.pbTransferRight.Click += new System.EventHandler(this.gpTransferRight_Click);
			this.pbTransferRight.MouseEnter += new System.EventHandler(this.gpTransferRight_MouseEnter);
			this.pbTransferRight.MouseUp += new System.Windows.Forms.MouseEventHandler(this.gpTransferRight_MouseUp);
			this.pbTransferRight.MouseLeave += new System.EventHandler(this.gpTransferRight_MouseLeave);
			this.pbTransferRight.MouseDown += new System.Windows.Forms.MouseEventHandler(this.gpTransferRight_MouseDown);
			// 
			// pbAddVPod
			// 
			this.pbAddVPod.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbAddVPod.Image = ((System.Drawing.Image)(resources.GetObject("pbAddVPod.Image")));
			this.pbAddVPod.Location = new System.Drawing.Point(-4, 5);
			this.pbAddVPod.Name = "pbAddVPod";
			this.pbAddVPod.Size = new System.Drawing.Size(74, 103);
			this.pbAddVPod.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbAddVPod.TabIndex = 3;
			this.pbAddVPod.TabStop = false;
			this.ToolTip.SetToolTip(this.pbAddVPod, "Manage Virtual iPods");
			this.pbAddVPod.Click += new System.EventHandler(this.pbAddVPod_Click);
			this.pbAddVPod.MouseEnter += new System.EventHandler(this.pbAddVPod_MouseEnter);
			this.pbAddVPod.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbAddVPod_MouseUp);
			this.pbAddVPod.MouseLeave += new System.EventHandler(this.pbAddVPod_MouseLeave);
			this.pbAddVPod.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbAddVPod_MouseDown);
			// 
			// leftpanel
			// 
			this.leftpanel.BackColor = System.Drawing.Color.AliceBlue;
			this.leftpanel.Controls.Add(this.pbLeftSplash);
			this.leftpanel.Controls.Add(this.tcLeft);
			this.leftpanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.leftpanel.DockPadding.Left = 10;
			this.leftpanel.DockPadding.Right = 10;
			this.leftpanel.Location = new System.Drawing.Point(0, 0);
			this.leftpanel.Name = "leftpanel";
			this.leftpanel.Size = new System.Drawing.Size(360, 319);
			this.leftpanel.TabIndex = 6;
			// 
			// pbLeftSplash
			// 
			this.pbLeftSplash.Image = ((System.Drawing.Image)(resources.GetObject("pbLeftSplash.Image")));
			this.pbLeftSplash.Location = new System.Drawing.Point(184, 48);
			this.pbLeftSplash.Name = "pbLeftSplash";
			this.pbLeftSplash.Size = new System.Drawing.Size(139, 228);
			this.pbLeftSplash.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbLeftSplash.TabIndex = 9;
			this.pbLeftSplash.TabStop = false;
			this.pbLeftSplash.Visible = false;
			// 
			// tcLeft
			// 
			this.tcLeft.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.tcLeft.HotTrack = true;
			this.tcLeft.Location = new System.Drawing.Point(24, 48);
			this.tcLeft.Name = "tcLeft";
			this.tcLeft.Size = new System.Drawing.Size(128, 120);
			this.tcLeft.TabIndex = 7;
			this.tcLeft.ThemesEnabled = true;
			this.tcLeft.UserMoveTabs = true;
			this.tcLeft.Visible = false;
			// 
			// tabPageExt2
			// 
			this.tabPageExt2.Location = new System.Drawing.Point(0, 0);
			this.tabPageExt2.Name = "tabPageExt2";
			this.tabPageExt2.TabIndex = 0;
			this.tabPageExt2.ThemesEnabled = false;
			// 
			// tmCheckDevices
			// 
			this.tmCheckDevices.Enabled = true;
			this.tmCheckDevices.Tick += new System.EventHandler(this.tmCheckDevices_Tick);
			// 
			// designTimeTabTypeLoader
			// 
			this.designTimeTabTypeLoader.TypesToLoadList.Add(new Syncfusion.Reflection.TypeName("virtualipod.CustomTabsRenderer (Unresolved type)"));
			// 
			// tmDirty
			// 
			this.tmDirty.Enabled = true;
			this.tmDirty.Interval = 2000;
			this.tmDirty.Tick += new System.EventHandler(this.tmDirty_Tick);
			// 
			// tmLicense
			// 
			this.tmLicense.Interval = 60000;
			this.tmLicense.Tick += new System.EventHandler(this.tmLicense_Tick);
			// 
			// ilInterface
			// 
			this.ilInterface.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilInterface.ImageSize = new System.Drawing.Size(48, 48);
			this.ilInterface.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilBlurb
			// 
			this.ilBlurb.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilBlurb.ImageSize = new System.Drawing.Size(139, 228);
			this.ilBlurb.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilManage
			// 
			this.ilManage.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilManage.ImageSize = new System.Drawing.Size(74, 103);
			this.ilManage.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pbExit
			// 
			this.pbExit.BackColor = System.Drawing.Color.AliceBlue;
			this.pbExit.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbExit.Image = ((System.Drawing.Image)(resources.GetObject("pbExit.Image")));
			this.pbExit.Location = new System.Drawing.Point(160, 0);
			this.pbExit.Name = "pbExit";
			this.pbExit.Size = new System.Drawing.Size(63, 82);
			this.pbExit.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbExit.TabIndex = 7;
			this.pbExit.TabStop = false;
			this.ToolTip.SetToolTip(this.pbExit, "Exit Virtual iPod");
			this.pbExit.Click += new System.EventHandler(this.btnExit_Click);
			this.pbExit.MouseEnter += new System.EventHandler(this.pbExit_MouseEnter);
			this.pbExit.MouseLeave += new System.EventHandler(this.pbExit_MouseLeave);
			// 
			// pbHelp
			// 
			this.pbHelp.BackColor = System.Drawing.Color.AliceBlue;
			this.pbHelp.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbHelp.Image = ((System.Drawing.Image)(resources.GetObject("pbHelp.Image")));
			this.pbHelp.Location = new System.Drawing.Point(88, 1);
			this.pbHelp.Name = "pbHelp";
			this.pbHelp.Size = new System.Drawing.Size(73, 82);
			this.pbHelp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbHelp.TabIndex = 6;
			this.pbHelp.TabStop = false;
			this.ToolTip.SetToolTip(this.pbHelp, "Application Help");
			this.pbHelp.Click += new System.EventHandler(this.pnlHelp_Click);
			this.pbHelp.MouseEnter += new System.EventHandler(this.pbHelp_MouseEnter);
			this.pbHelp.MouseLeave += new System.EventHandler(this.pbHelp_MouseLeave);
			// 
			// pbBuy
			// 
			this.pbBuy.BackColor = System.Drawing.Color.AliceBlue;
			this.pbBuy.Cursor = System.Windows.Forms.Cursors.Hand;
			this.pbBuy.Image = ((System.Drawing.Image)(resources.GetObject("pbBuy.Image")));
			this.pbBuy.Location = new System.Drawing.Point(24, 0);
			this.pbBuy.Name = "pbBuy";
			this.pbBuy.Size = new System.Drawing.Size(72, 82);
			this.pbBuy.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pbBuy.TabIndex = 5;
			this.pbBuy.TabStop = false;
			this.ToolTip.SetToolTip(this.pbBuy, "Click Here to Buy!");
			this.pbBuy.Click += new System.EventHandler(this.pnlBuy_Click);
			this.pbBuy.MouseEnter += new System.EventHandler(this.pbBuy_MouseEnter);
			this.pbBuy.MouseLeave += new System.EventHandler(this.pbBuy_MouseLeave);
			// 
			// ilExit
			// 
			this.ilExit.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilExit.ImageSize = new System.Drawing.Size(63, 82);
			this.ilExit.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilCC
			// 
			this.ilCC.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilCC.ImageSize = new System.Drawing.Size(72, 82);
			this.ilCC.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilHelp
			// 
			this.ilHelp.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilHelp.ImageSize = new System.Drawing.Size(73, 82);
			this.ilHelp.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ilLogo
			// 
			this.ilLogo.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilLogo.ImageSize = new System.Drawing.Size(247, 76);
			this.ilLogo.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// main
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(792, 430);
			this.Controls.Add(this.mainPanel);
			this.Controls.Add(this.topPanel);
			this.Controls.Add(this.statusBar);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "main";
			this.Text = "Welcome to Virtual iPod";
			this.Resize += new System.EventHandler(this.main_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.main_Closing);
			this.Load += new System.EventHandler(this.main_Load);
			this.topPanel.ResumeLayout(false);
			this.pnlGradient.ResumeLayout(false);
			this.gradientPanel6.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.rightPanel.ResumeLayout(false);
			this.MiddlePanel.ResumeLayout(false);
			this.pnlControls.ResumeLayout(false);
			this.leftpanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// WinForms needs a single-threaded apartment on the UI thread; Run shows the form and
		/// pumps messages until it closes.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new main());
		}

		#region Event Methods

		/// <summary>
		/// Startup order matters: the window is laid out, shown and refreshed before checkLicense,
		/// which may open dialogs owned by it, and devices are scanned and worker threads started
		/// only when checkLicense returns true; otherwise the application exits.
		/// </summary>
		private void main_Load(object sender, System.EventArgs e)
		{
			statusBar.BorderStyle = UIElementBorderStyle.None;
			statusBar.Appearance.BackColor2 = System.Drawing.Color.SkyBlue;
			statusBar.Appearance.TextHAlign = HAlign.Center;
			// The designer leaves both tab controls at small fixed sizes; docking them to Fill
			// here makes each take its whole panel.
			tcLeft.Dock = DockStyle.Fill;
			tcRight.Dock = DockStyle.Fill;
			CenterSplashImages();

			LoadIcons();
			
			string sStatus = "Copyright 2006, Sample Media Works, All Rights Reserved" +
				"       Build " + Application.ProductVersion;
			SetStatus(sStatus);
			
			Show();
			
			this.Refresh();

			bool bLicensed = false;
			string sLicenseName = "";

			// Make sure the license is still there!
			if (bLicensed | this.checkLicense() )
			{
				if (bLicensed == false)
				{
					Type t = typeof(main);
					main m = this;
					License lic = null;
					// With a real license, the license is fetched again only to show its
					// ProductInfo in the status bar; in evaluation mode IsValid fails and the
					// plain status text stays.
					if (LicenseManager.IsValid(t,m, out lic))
					{
						EncryptedLicenseProvider elp = new EncryptedLicenseProvider();
						EncryptedLicense el = elp.ValidateLicenseKey(lic.LicenseKey);
						if (el.ProductInfo.Length > 0)
						{
							SetStatus(sStatus + "       (Licensed to: " + el.ProductInfo + ")");
						}
					}
				}
				else
				{
					if (sLicenseName.Length > 0)
					{
						SetStatus(sStatus + "       (Licensed to: " + sLicenseName + ")");
					}
				}
				

				
				// Splash images show first; GetDevices ends with CheckSplash, which swaps a splash
				// for its tab control once a device of that kind is found.
				pbLeftSplash.Visible = true;
				pbRightSplash.Visible = true;

				this.Refresh();
				infoPanel.SetStatus("Detecting attached devices...");
				// The initial scan runs before the watcher starts, so devices already attached are
				// picked up without waiting for a disk event.
				this.GetDevices();
				this.StartDeviceObserver();
				// For a licensed run sEvaluationMessage is still empty, so only the default text
				// shows.
				infoPanel.SetStatus(infoPanel.sDefaultMessage + infoPanel.sEvaluationMessage);

				// Three endless loops: DequeuingThread carries out queued requests, iTunesChecker
				// polls ITunes.iTunesRunning, and updateChecker watches database files for outside
				// changes and removal.
				tDequeue = new Thread(new ThreadStart(DequeuingThread));
				tDequeue.IsBackground = true;
				tDequeue.Name = "DequeuingThread";
				tDequeue.Start();

				tProcessCheck = new Thread(new ThreadStart(iTunesChecker));
				tProcessCheck.IsBackground = true;
				tProcessCheck.Name = "ProcessCheckerThread";
				tProcessCheck.Start();

				tModCheck = new Thread(new ThreadStart(updateChecker));
				tModCheck.IsBackground = true;
				tModCheck.Name = "UpdateCheckerThread";
				tModCheck.Start();
			}
			else
			{
				Application.Exit();
			}
		}

		/// <summary>
		/// Image indexes follow this load order: ilInterface 0 to 2 are the three left-arrow files,
		/// 3 to 5 the right-arrow files, 6 and 7 the add files; ilManage, ilLogo, ilCC, ilHelp and
		/// ilExit get two each and ilBlurb three. The mouse handlers and CheckSplash index these
		/// lists, so new images must be appended, not inserted. A failing resource stops the rest
		/// from loading; the error is logged.
		/// </summary>
		private void LoadIcons()
		{
			try
			{
				ilInterface.Images.Clear();
				// Interface Buttons
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.leftarrow.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.leftarrowhigh.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.leftarrowhit.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.rightarrow.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.rightarrowhigh.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.rightarrowhit.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.add.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.addhigh.gif", ilInterface);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.ipod.gif", ilManage);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Arrows.ipodhigh.gif", ilManage);
				// Blurbs
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.iBlurb.pleaseconnect.gif", ilBlurb);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.iBlurb.createvirtual.gif", ilBlurb);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.iBlurb.pleasewait.gif", ilBlurb);
				// Menu buttons
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.mainlogo.gif", ilLogo);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.mainlogo2.gif", ilLogo);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.cc1.gif", ilCC);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.cc2.gif", ilCC);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.h1.gif", ilHelp);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.h2.gif", ilHelp);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.e1.gif", ilExit);
				Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Menu.e2.gif", ilExit);
			}
			catch (Exception ex)
			{
				Event.Write(ex);
			}
		}

		/// <summary>
		/// Returns true when the program may run, with a license or within evaluation. With no
		/// valid license and no evaluation message yet, it offers the install form, asks for
		/// confirmation and activates online with the key and this disk's serial; success stores an
		/// activated marker in IsoStorage under the key's .lic name. A failure, or a license
		/// lacking that marker, deletes every .lic file beside the executable and falls back to
		/// evaluation. An exception also deletes them and returns false.
		/// </summary>
		private bool checkLicense()
		{
			bool bSucceeded = false;
			bool bLicensedFail = false;
			bool bLicensedCancel = false;

			// Product id sent with activation and used to name the evaluation record.
			int iProductID = 30802;
			
			try
			{
				EncryptedLicenseProvider.SetParameters(_licenseParameters);


				// See if there is a license file, and decrypt it.
				License lic = null;
				// sEvaluationMessage is empty only until the evaluation path sets it, so the
				// install form can appear on the first call but not on the minute-by-minute reruns
				// from tmLicense_Tick.
				if (!LicenseManager.IsValid(typeof(main), this, out lic))
				{
					if (infoPanel.sEvaluationMessage.Length == 0)
					{
						// No valid license - show the InstallForm
						LicenseInstallForm f = new LicenseInstallForm();
						lic = f.ShowDialog("Virtual iPod", "www.soldavio.example", typeof(main), this);
						if (lic != null)
						{
							// Show Message box
							ActivationConfirmDialog frmMsg = new ActivationConfirmDialog();
							if (frmMsg.ShowDialog(this) == DialogResult.OK)
							{
								Application.DoEvents();
								// The disk serial is passed to ActivateProduct both as a plain
								// argument and inside the encrypted value, tying the key to this
								// machine's disk.
								string sSerialNumber = virtualipod.Utils.HDD.GetSerial().Trim();
								string sEncryption =
									virtualipod.Utils.Crypto.EncryptString(
									_crypto1 + 
									iProductID.ToString() + 
									_crypto2 + 
									lic.LicenseKey +
									_crypto3 + 
									sSerialNumber);
			
								activate activate = new activate();
				
								// Only a true result from ActivateProduct writes the marker; the
								// later marker check is what decides whether a license file is
								// accepted.
								if (activate.ActivateProduct(
									iProductID,
									lic.LicenseKey,
									sSerialNumber,
									sEncryption,
									"YOUR-ACTIVATION-SERVICE-ID"))
								{
									// Write license to hard disk
									IsoStorage.writeValue("activated", "1", lic.LicenseKey + ".lic");
								}
								else
								{
									bLicensedFail = true;
								}
							}
							else
							{
								MessageDialog.ShowMessage("Product Activation Canceled",
									"Your product activation has been canceled,\nto try again at a later stage, please re-run\nVirtual iPod.",
									this);
								// Cancel skips the activation-count query below but still deletes
								// the license files and falls back to evaluation.
								bLicensedFail = true;
								bLicensedCancel = true;
							}




							
						}
					}
				}
				
				// Final Check!!!!!!
				if (bLicensedFail)
				{
					// Only a failed activation, not a cancel, asks how many machines use the key:
					// 5 or more gives the limit message, fewer an unknown-error message.
					if (bLicensedCancel == false)
					{
						// Check whether they have exceeded their activation number			
						activate act = new activate();
						int iActivationCount = act.ActivationCount(lic.LicenseKey);
				
						if (iActivationCount >= 5)
						{
							MessageDialog.ShowMessage("Internet Activation Failed",
								"Sorry, your activation code has already been registered on 5 computers!",
								this);
						}
						else
						{
							MessageDialog.ShowMessage("Internet Activation Failed",
								"Sorry, your activation code could not be validated due to an UNKNOWN error.\n\nPlease try again!",
								this);
						}

						bLicensedFail = true;
					}
				}
				else
				{
					// A license that passed LicenseManager is still rejected unless IsoStorage
					// holds the activated marker for its key.
					if (lic != null)
					{
						if (IsoStorage.getValue("activated", lic.LicenseKey + ".lic") != "1")
						{
							MessageDialog.ShowMessage("Invalid License File",
								"Sorry, your license file is invalid!",
								this);
							
							bLicensedFail = true;
						}
					}
				}

				// Every *.lic file in the executable's folder is deleted, not only the one that
				// was checked.
				if (bLicensedFail)
				{
					// Delete all .lic files in the exe directory
					string[] licFiles = Directory.GetFiles(
						Path.GetDirectoryName(Application.ExecutablePath),
						"*.lic");

					foreach (string licFile in licFiles)
					{
						File.Delete(licFile);
					}

					lic = null;
				}


				// Evaluation rule: more than 7 days in use, or an Invalid monitor, expires it and
				// opens the purchase page with a false result; otherwise the days left are 8 minus
				// DaysInUse, so 3 days in use shows 5 Days Left and 7 shows 1.
				if (lic == null)
				{
					// No License - Use eval
					EvaluationMonitor evalInfo = new EvaluationMonitor(iProductID.ToString());
					if (evalInfo.DaysInUse > 7 | evalInfo.Invalid)
					{
						MessageDialog.ShowMessage("Evaluation Expired",
							"Sorry, your evaluation period has expired!\n\nPlease visit http://www.soldavio.example\nto purchase this product.",
							this);
						
						RedirectToPurchase();
					}
					else
					{
						infoPanel.sEvaluationMessage = "\n\n** Evaluation Version " + (8 - evalInfo.DaysInUse).ToString() + " Days Left **";
						tmLicense.Enabled = true;
						bSucceeded = true;
					}
				}
				else
				{
					bSucceeded = true;
				}
		

				return bSucceeded;
			}
			catch (Exception)
			{
				MessageDialog.ShowMessage("Activation Problem",
					"A problem was encountered registering your product, please ensure your internet connection is available and try again.",
					this);

				
				// Delete all .lic files in the exe directory
				string[] licFiles = Directory.GetFiles(
					Path.GetDirectoryName(Application.ExecutablePath),
					"*.lic");

				foreach (string licFile in licFiles)
				{
					File.Delete(licFile);
				}

				bSucceeded = false;
			}

			return bSucceeded;
		}

		/// <summary>
		/// Same decision as checkLicense without online activation: an installed key is marked
		/// activated at once, and the marker check, .lic deletion and evaluation rules match
		/// checkLicense.
		/// </summary>
		private bool checkLicense2()
		{
			bool bSucceeded = false;
			
			//Register the license parameters - these can also be set in
			//the licenses.licx file, but by setting them here we can ensure
			//that they remain correct
			EncryptedLicenseProvider.SetParameters(_licenseParameters);


			// See if there is a license file, and decrypt it.
			License lic = null;
			if (!LicenseManager.IsValid(typeof(main), this, out lic))
			{
				if (infoPanel.sEvaluationMessage.Length == 0)
				{
					// No valid license - show the InstallForm
					LicenseInstallForm f = new LicenseInstallForm();
					lic = f.ShowDialog("Virtual iPod", "www.soldavio.example", typeof(main), this);
					if (lic != null)
					{
						// Write license to hard disk
						IsoStorage.writeValue("activated", "1", lic.LicenseKey + ".lic");
					}
				}
			}

			if (lic != null)
			{
				if (IsoStorage.getValue("activated", lic.LicenseKey + ".lic") != "1")
				{
					MessageDialog.ShowMessage("Invalid License File",
						"Sorry, your license file is invalid!",
						this);
					Application.DoEvents();
					
					// Delete all .lic files in the exe directory
					string[] licFiles = Directory.GetFiles(
						Path.GetDirectoryName(Application.ExecutablePath),
						"*.lic");

					foreach (string licFile in licFiles)
					{
						File.Delete(licFile);
					}

					lic = null;
				}
			}


			if (lic == null)
			{
				// No License - Use eval
				EvaluationMonitor evalInfo = new EvaluationMonitor("30802");
				if (evalInfo.DaysInUse > 7 | evalInfo.Invalid)
				{
					MessageDialog.ShowMessage("Evaluation Expired",
						"Sorry, your evaluation period has expired!\n\nPlease visit http://www.virtualipod.example\nto purchase this product.",
						this);
					
					RedirectToPurchase();
				}
				else
				{
					infoPanel.sEvaluationMessage = "\n\n** Evaluation Version " + (8 - evalInfo.DaysInUse).ToString() + " Days Left **";
					tmLicense.Enabled = true;
					bSucceeded = true;
				}
			}
			else
			{
				bSucceeded = true;
			}
		

			return bSucceeded;
		}

		/// <summary>
		/// Scans every logical drive except A: and B:, plus each subfolder of Constants.PATH_VPODS
		/// on those drives, for an iPod_Control folder with a database file not already in
		/// htDevices. Each new one gets a master backup copy if missing, is opened as an Mhbd,
		/// added to htDevices under its path and given a left (real) or right (virtual) tab. Tabs
		/// whose drive has gone are then dropped and the splash state updated. The result is always
		/// true.
		/// </summary>
		private bool GetDevices()
		{
			bool bSucceeded = true;

			// Search for devices
			string[] saLocalDrives = Directory.GetLogicalDrives();
			System.Collections.ArrayList alDevices = new System.Collections.ArrayList();

			foreach (string driveLetter in saLocalDrives)
			{
				if (driveLetter != "A:\\" && driveLetter != "B:\\")
				{
					// Every candidate path ends in a backslash, a drive root or a virtual folder,
					// so folder and file names below are appended directly.
					alDevices.Add(driveLetter);
					// Checking VirtualIPods!
					if (Directory.Exists(driveLetter + Constants.PATH_VPODS))
					{
						string[] virtualDevices = Directory.GetDirectories(driveLetter + Constants.PATH_VPODS, "*.*");
						foreach (string vdev in virtualDevices)
						{
							alDevices.Add(vdev + "\\");
						}
					}
				}
			}


			// Our checks for device compatibility
			foreach (string sDeviceDrive in alDevices)
			{	
				if (Directory.Exists(sDeviceDrive + "iPod_Control"))
				{
					string sPath = sDeviceDrive + Constants.FileNames.ITUNES_DB;
					string sBackupPath = sDeviceDrive + Constants.FileNames.ITUNES_DB + ".DO_NOT_DELETE";


					// Devices already in htDevices are skipped, so a rescan only adds new ones;
					// removal is left to CheckForMissingDrives and updateChecker.
					if (File.Exists(sPath) & !htDevices.ContainsKey(sDeviceDrive))
					{
						// bInsufficient stays true unless a needed backup cannot fit; only then is
						// the device left out of htDevices and the user warned.
						bool bInsufficient = true;

						// Check for iPod backup
						if (!File.Exists(sBackupPath))
						{
							// Create a Backup Database
							// *************** Check for free space
							decimal iFreeBytes = 0;
							// The first two characters of the database path, such as E: from
							// E:\iPod_Control\..., form the Win32_LogicalDisk DeviceID for the
							// free-space query, with backslashes and quotes escaped for WQL.
							string sDriveLetter = sPath.Substring(0, 2).ToUpper();
							ManagementObjectSearcher searcher = new
								ManagementObjectSearcher("SELECT FreeSpace FROM Win32_LogicalDisk " +
								"WHERE deviceID = '" + sDriveLetter.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
							ManagementObjectCollection queryCollection = searcher.Get();
							foreach (ManagementObject m in queryCollection)
							{
								iFreeBytes = decimal.Parse(m.Properties["FreeSpace"].Value.ToString());
							}

							FileInfo fi = new FileInfo(sPath);
							// The backup is copied only when free space exceeds the database
							// file's size; overwrite is false, so File.Copy never replaces an
							// existing file.
							if (iFreeBytes > fi.Length)
							{
								File.Copy(sPath, sBackupPath, false);
							}
							else
							{
								bInsufficient = false;
							}
						}
						
						// The database is opened even when the device will be rejected, so its
						// DeviceName can be shown in the warning.
						Mhbd iTunesDB = new Mhbd();

						// Setting the keys within the Mhbd class
						iTunesDB.Key = "YOUR-LIBRARY-KEY-1";
						iTunesDB.Key2 = _libraryKey;

						iTunesDB.Open(sPath);
						if (bInsufficient)
						{
							infoPanel.SetStatus("Detected device \"" + iTunesDB.DeviceName + "\"");
							htDevices.Add(sDeviceDrive, iTunesDB);

							// A real device gets a left tab with DeviceInfo flag true, a virtual
							// one a right tab with false. ipodControl is added before
							// playlistControl, fixing the Controls[0] and Controls[1] positions
							// the Get...Control helpers cast; the playlist view starts hidden.
							if (iTunesDB.IsVirtual == false)
							{
								Syncfusion.Windows.Forms.Tools.TabPageExt tabPage = 
									new Syncfusion.Windows.Forms.Tools.TabPageExt(iTunesDB.DeviceName);
								UserControls.ipodControl iPodControl = new UserControls.ipodControl(this, "left");
								UserControls.playlistControl playlistControl = new UserControls.playlistControl(this, "left");

								iPodControl.Tag = new DeviceInfo(sDeviceDrive, true);
								iPodControl.Dock = DockStyle.Fill;
								iPodControl.RefreshGrid();

								playlistControl.Tag = new DeviceInfo(sDeviceDrive, true);
								playlistControl.Dock = DockStyle.Fill;
								playlistControl.Visible = false;
								playlistControl.RefreshViewer();

								tabPage.Tag = new DeviceInfo(sDeviceDrive, true);
								tabPage.BackColor = System.Drawing.SystemColors.Window;
								tabPage.Controls.Add(iPodControl);
								tabPage.Controls.Add(playlistControl);

								tcLeft.TabPages.Add(tabPage);
							}

							if (iTunesDB.IsVirtual == true)
							{
								Syncfusion.Windows.Forms.Tools.TabPageExt tabPage = 
									new Syncfusion.Windows.Forms.Tools.TabPageExt(iTunesDB.DeviceName);
								UserControls.ipodControl iPodControl = new UserControls.ipodControl(this, "right");
								UserControls.playlistControl playlistControl = new UserControls.playlistControl(this, "right");

								iPodControl.Tag = new DeviceInfo(sDeviceDrive, false);
								iPodControl.Dock = DockStyle.Fill;
								iPodControl.RefreshGrid();

								playlistControl.Tag = new DeviceInfo(sDeviceDrive, false);
								playlistControl.Dock = DockStyle.Fill;
								playlistControl.Visible = false;
								playlistControl.RefreshViewer();

								tabPage.Tag = new DeviceInfo(sDeviceDrive, false);
								tabPage.BackColor = System.Drawing.SystemColors.Window;
								tabPage.Controls.Add(iPodControl);
								tabPage.Controls.Add(playlistControl);
								
								tcRight.TabPages.Add(tabPage);
							}
						}
						else
						{
							infoPanel.SetStatus(
								"Insufficient space to create Master Backup\non \"" + iTunesDB.DeviceName + "\"");

							MessageDialog.ShowMessage("Insufficient Space",
								"Insufficient space available on iPod to make Master Backup!\n\n" +
								"The Master Backup ensures that you can restore your iPod to it's original state.\n\n" +
								"You must make room on iPod before it will appear within virtualipod.", this);
						}
						Application.DoEvents();
					}
				}
				Application.DoEvents();
			}

			// Both tab sets are checked against the drive list read at the start of this scan.
			CheckForMissingDrives(tcLeft, saLocalDrives);
			CheckForMissingDrives(tcRight, saLocalDrives);
			CheckSplash();

			return bSucceeded;
		}

		/// <summary>
		/// A tab is missing when the first three characters of its drive (C:\ for a virtual folder
		/// on C:) are not among the current logical drives; such tabs leave htDevices and the tab
		/// set, so a virtual device goes only with its host drive. Pages are collected first and
		/// removed afterwards, because TabPages cannot change while it is enumerated.
		/// </summary>
		public void CheckForMissingDrives(Syncfusion.Windows.Forms.Tools.TabControlExt tc,
			string[] saLocalDrives)
		{
			// Convert to an arraylist for easier processing
			System.Collections.ArrayList alDrives = 
				new System.Collections.ArrayList(saLocalDrives);

			System.Collections.ArrayList alMissing = new
				System.Collections.ArrayList();
					
			// Looking for missing drives	
			foreach (Syncfusion.Windows.Forms.Tools.TabPageExt tabPage in tc.TabPages)
			{
				if (tabPage.Tag != null)
				{
					string sDrive = (tabPage.Tag as DeviceInfo).Drive;
					if (alDrives.Contains(sDrive.Substring(0, 3)) == false)
					{
						htDevices.Remove(sDrive);
						alMissing.Add(tabPage);
					}
				}
				Application.DoEvents();
			}

			for (int x = alMissing.Count - 1; x >= 0; x--)
			{
				tc.TabPages.Remove((Syncfusion.Windows.Forms.Tools.TabPageExt)alMissing[x]);
			}
		}
		
		/// <summary>
		/// Subscribes to creation, deletion and modification of Win32_DiskDrive instances, which
		/// WMI polls every 3 seconds. Events only raise bCheckDevices; the scan runs on the
		/// window's thread in tmCheckDevices_Tick. If the watcher cannot start, the message goes to
		/// the console and the program runs without automatic rescans.
		/// </summary>
		public void StartDeviceObserver()
		{
			ManagementOperationObserver observer = new 
				ManagementOperationObserver();
				 
			// Bind to local machine
			ManagementScope scope = new 
				ManagementScope("root\\CIMV2");
			scope.Options.EnablePrivileges = true;

			try
			{
				WqlEventQuery query = new WqlEventQuery();
				query.EventClassName = 
					"__InstanceOperationEvent";
				query.WithinInterval = new 
					System.TimeSpan(0,0,3);
				query.Condition = "TargetInstance ISA " + 
					"'Win32_DiskDrive' ";
				w = new 
					ManagementEventWatcher(scope, query);
				
				w.EventArrived += new
					EventArrivedEventHandler(DiskEventArrived);
				
				w.Start();
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Runs on a WMI thread, so it only raises the flag and leaves all UI and htDevices work to
		/// the timer.
		/// </summary>
		public void DiskEventArrived(object sender, EventArrivedEventArgs e) 
		{
			bCheckDevices = true;
		}

		private void tmCheckDevices_Tick(object sender, System.EventArgs e)
		{
			if (bCheckDevices)
			{
				// The flag is cleared before scanning, so an event arriving during GetDevices
				// causes another scan on a later tick.
				bCheckDevices = false;
				GetDevices();
				CheckSplash();
			}
		}

		public void SetStatus(string sStatusText)
		{
			statusBar.Text = sStatusText;
		}
				
		/// <summary>
		/// Endless worker that empties each device's TransferQueue in order, then saves that device
		/// once. It sleeps 100 ms between passes. A request that throws is reported; other
		/// exceptions are swallowed so the loop keeps running.
		/// </summary>
		private void DequeuingThread()
		{
			while (true)
			{
				// bAbort is reset to true on every outer pass; evaluation counting sets it false
				// once the limit is passed, after which the rest of this pass's song requests are
				// dequeued but not carried out and the finally block opens the purchase page.
				bool bAbort = true;
				try
				{
					try
					{
						DateTime dtInfoUpdate = DateTime.Now;
						foreach (Mhbd mDest in htDevices.Values)
						{
							// Requests for one device are handled in queue order; other devices
							// wait until this queue is empty and saved.
							Queue qTransfer = mDest.TransferQueue;
							string sDestName = mDest.DeviceName;
							
							if (qTransfer.Count > 0)
							{
								// The progress maximum is the queue length when work starts;
								// requests added later, such as the deletions a physical playlist
								// delete adds, are not in it.
								infoPanel.SetProgressMax(qTransfer.Count);

								bool bProceed = true;

								// We need to check that we're ok to transfer
								try
								{
									Dequeuing = true;

									// Offer a backup of the iPod database if there is none
									if (mDest.IsVirtual == false && qTransfer.Count > 0 && 
										!File.Exists(mDest.Path + ".bak"))
									{
										// Only a real device without a .bak copy of its database
										// triggers this prompt; declining, or a failed backup,
										// empties the whole queue and skips the save.
										DialogResult dr = OKCancelDialog.ShowMessage(
											"No Backup Exists",
											"A backup hasn't been made of your iPod database!\n\n" +
											"Would you like to backup your ipod database now?",
											this);

										if (dr == DialogResult.OK)
										{
											bProceed = Utils.Data.BackupDatabase(mDest, this);		
							
											if (bProceed == false)
											{
												qTransfer.Clear(); // Clear Transfer Queue
												bProceed = false;
												MessageDialog.ShowMessage("Alert",
													"Problem encountered backing up database!\n\n" +
													"Aborting Transfer.", this);
											}
										}
										else
										{
											qTransfer.Clear(); // Clear Transfer Queue
											bProceed = false;
										}
									}

									// Counts only SongTransferRequest entries of that exact type,
									// giving the m of the "n of m" status text; deletions and
									// saves do not advance n.
									int iTransfersCount = CountOfType(qTransfer.ToArray(), typeof(Mhbd.SongTransferRequest));
									int iTransfers = 1;

									// bProceed is never cleared inside the loop: it ends when Peek
									// meets an empty queue and throws InvalidOperationException,
									// caught below as the normal exit, after which the finally
									// block saves the device.
									while (bProceed)
									{
										object oNextItem = qTransfer.Peek();
										
										if (oNextItem is Mhbd.SongTransferRequest)
										{
											// If an eval transfer limit has been reached cancel transfer.

											if (tmLicense.Enabled)
											{
												if (bAbort)
												{
													// The counter file name carries the first five
													// characters of ProductVersion with dots turned to
													// underscores, so each such version keeps its own
													// transfer count.
													string sFilename = "virtualipod_eval_" +
														Application.ProductVersion.Substring(0,5).Replace(".", "_") + ".txt";
						
													string sCountTracks = IsoStorage.getValue("TransferCount", sFilename);
										
													// A missing value comes back as an empty string and
													// counts as 0.
													int iCountTracks = (sCountTracks != "") ?
														Convert.ToInt32(sCountTracks) :
														0;
						
													// A stored count up to _iMaxEvalSongs still passes
													// and is increased: with 100, a stored 100 becomes
													// 101 and the song goes; a stored 101 sets bAbort
													// false.
													if (iCountTracks <= _iMaxEvalSongs)
													{	
														iCountTracks++;
														IsoStorage.writeValue("TransferCount", iCountTracks.ToString(), sFilename);
													}
													else
													{
														bAbort = false;
													}
												}
											}
											// The request is dequeued whatever the limit check
											// decided, so a blocked song leaves the queue rather
											// than being retried.
											Mhbd.SongTransferRequest td = (Mhbd.SongTransferRequest)qTransfer.Dequeue();

											if (bAbort)
											{
												Mhbd mSrc = td.Source;
												// Source and destination are the same database when
												// a song is added to a playlist on its own device.
												bool bLocal = (mSrc.Path == mDest.Path);
												// The space check below passes for a local request,
												// for a song whose HashKey the destination already
												// has, or when the song's size is below the
												// destination's FreeBytes.
												Mhit mhSong = (Mhit)mSrc.Database.SongsById[td.SongID];

												// Here we check if there is enough space on the iPod to complete 
												// the transfer if there is, then we proceed.
												if (bLocal | mDest.Database.SongsByHash.Contains(mhSong.HashKey) | 
													mhSong.FileSizeBytes < mDest.FreeBytes)
												{
													Mhit mhDestSong = null;

													// Songs are matched by HashKey, so a song already on
													// the destination is not copied again and its
													// existing record takes the playlist pointer.
													if (mDest.Database.SongsByHash.Contains(mhSong.HashKey) == false)
													{
														infoPanel.SetStatus("Transferring Song (" + iTransfers + " of " + iTransfersCount + "):\n" +
															mhSong.Title + "\n" + 
															"To \"" + sDestName + "\"", true);

														if (bLocal == false)
														{
															// For another device the record is copied into a new
															// Mhbd, added to the destination master list and its
															// file copied; a local song keeps its own record.
															Mhbd mOther = new Mhbd();
															mhDestSong = (Mhit)mhSong.CopyRecord(mOther);

															mDest.MasterList.AddSong(ref mhDestSong, true);
															Mhit.CopyFile(mhSong, mhDestSong);
														}
														else
														{
															mhDestSong = mhSong;
														}
													}
													else
													{
														// Both of these are the same
														mhDestSong = mDest.Database.GetSongByHash(mhSong.HashKey);
													}
		
													// PlaylistID 0 means the master list only; otherwise
													// a pointer is added to every destination playlist
													// carrying that id.
													if (td.PlaylistID != 0)
													{
														foreach (Mhyp pl in mDest.Database.Playlists)
														{
															if (pl.PlaylistID == td.PlaylistID)
															{
																if (bLocal)
																{
																	infoPanel.SetStatus("Adding to Playlist (" + iTransfers + " of " + iTransfersCount + "):\n" +
																		mhSong.Title + "\n" + 
																		"To \"" + sDestName + "\"", true);

																}
																pl.AddSongPointer(mhDestSong.UniqueSongId);
															}
														}
													}
												}
												else
												{
													infoPanel.SetStatus("Insufficent space to transfer Song:\n" +
														mhSong.Title + "\n" + "To \"" + sDestName + "\"", true);
												}
											}
											else
											{
												infoPanel.SetStatus("Your evaluation is limited to " + 
													_iMaxEvalSongs + " song transfers...\n" + 
													"Please purchase a license for unlimited transfers!", true);
												// Each blocked song shows the limit message for one
												// second, so n blocked songs take about n seconds to
												// clear.
												Thread.Sleep(1000);
											}

											iTransfers++;
											
										}
										else if (oNextItem is Mhbd.SongDeletionRequest)
										{
											Mhbd.SongDeletionRequest sd = 
												(Mhbd.SongDeletionRequest)qTransfer.Dequeue();

											Mhit mhSong = (Mhit)mDest.Database.SongsById[sd.SongID];
											infoPanel.SetStatus("Deleting Song:\n" +
												mhSong.Title + "\nfrom \"" + mDest.DeviceName + "\"", true);
											mDest.DeleteSong(sd.SongID, true);
										}
										else if (oNextItem is Mhbd.PlaylistDeletionRequest)
										{
											Mhbd.PlaylistDeletionRequest pdr = 
												(Mhbd.PlaylistDeletionRequest)qTransfer.Dequeue();


											Mhyp mhPlaylist = mDest.Database.GetPlaylistById(pdr.PlaylistID);
											infoPanel.SetStatus("Deleting Playlist:\n" +
												mhPlaylist.Title + "\nfrom \"" + mDest.DeviceName + "\"", true);
											mDest.DeletePlaylist(pdr.PlaylistID);
										}
										else if (oNextItem is Mhbd.PhysicalPlaylistDeletionRequest)
										{
											Mhbd.PhysicalPlaylistDeletionRequest pdr = 
												(Mhbd.PhysicalPlaylistDeletionRequest)qTransfer.Dequeue();


											// A physical playlist delete is split: one
											// SongDeletionRequest per song pointer and then the
											// PlaylistDeletionRequest go to the back of this same
											// queue, so they run later in this loop and the
											// playlist goes after its songs.
											Mhyp mhPlaylist = mDest.Database.GetPlaylistById(pdr.PlaylistID);
											
											// Queue the songs first, then the playlist
											foreach (Mhip sp in mhPlaylist.SongPointers)
											{
												mDest.TransferQueue.Enqueue(
													new Mhbd.SongDeletionRequest(sp.SongID));
											}
											mDest.TransferQueue.Enqueue(
												new Mhbd.PlaylistDeletionRequest(mhPlaylist.PlaylistID));
										}
										else if (oNextItem is Mhbd.PointerDeletionRequest)
										{
											Mhbd.PointerDeletionRequest sd = (Mhbd.PointerDeletionRequest)qTransfer.Dequeue();

											Mhyp mhPlaylist = mDest.Database.GetPlaylistById(sd.PlaylistID);
											Mhit mhSong = (Mhit)mDest.Database.SongsById[sd.SongID];
											infoPanel.SetStatus("Deleting Playlist Song:\n" +
												mhSong.Title + "\nfrom \"" + mDest.DeviceName + "\"", true);
											mDest.DeleteSongFromPlaylist(sd.SongID, mhPlaylist.PlaylistID);
										}
										else if (oNextItem is Mhbd.SaveRequest)
										{
											// A SaveRequest carries no work itself; it only makes
											// the queue non-empty, so this pass reaches the save
											// in the finally block.
											qTransfer.Dequeue();
										}
					
										// Progress advances once per request handled, whatever its
										// type.
										infoPanel.IncrementProgress();
									}
								}
								catch (InvalidOperationException)
								{
									// This will occur if threads invoke on a queue
									// that no longer contains any data
								}
								catch (Exception ex)
								{
									// The request that threw is already dequeued; the user is told,
									// and what went before it is still saved below.
									MessageDialog.ShowMessage("Alert",
										"Problem encountered updating \"" + sDestName + "\"!\n\n" + ex.Message, this);
								}
								finally
								{
									// The save runs once per drained queue, also after an error,
									// unless the backup prompt cleared the queue; Dequeuing and
									// the progress bar are reset either way.
									if (bProceed == true)
									{
										infoPanel.SetStatus("Updating \"" + sDestName + "\"...", true);

										if (mDest.Save())
										{
											infoPanel.SetStatus("Updated \"" + sDestName + "\" Successfully", true);
										}
										else
										{
											infoPanel.SetStatus("Failed to Update \"" + sDestName + "\"!", true);
										}
									}
					
									Dequeuing = false;
									infoPanel.ResetProgress();
								}
							}
							// Messages are pumped from this thread at most every half second while
							// the device loop runs.
							if (dtInfoUpdate.AddSeconds(0.5) < DateTime.Now)
							{
								Application.DoEvents();
								dtInfoUpdate = DateTime.Now;
							}
						}
					}
					catch (Exception)
					{

					}
				}
				finally
				{
					// The 100 ms pause comes before any purchase redirect, and the loop then
					// starts again with bAbort reset.
					Thread.Sleep(100);
					if (!bAbort)
					{
						RedirectToPurchase();
					}
				}
			}
		}

		/// <summary>
		/// Opens the purchase page in the default browser: an affiliate store link when the
		/// AffiliateID app setting is present and not 0, otherwise this product's buy page, marked
		/// as coming from an evaluation when no valid license is found. Failures to start the
		/// browser go to the console.
		/// </summary>
		private void RedirectToPurchase()
		{
			try
			{
				string sAffiliateID = System.Configuration.ConfigurationSettings.AppSettings["AffiliateID"];

				if (sAffiliateID != null && sAffiliateID.Length > 0 && sAffiliateID != "0")
				{
					Process.Start("http://www.regnow.com/softsell/nph-softsell.cgi"
						+ "?item=13427-2&affiliate=" + sAffiliateID);
				}
				else
				{
					Type t = typeof(main);
					main m = this;
					License lic = null;
					bool bIsValid = LicenseManager.IsValid(t,m, out lic);
					if (!bIsValid)
					{
						Process.Start("http://www.soldavio.example/buy.aspx?fromeval=1&product=30802&version=" + Application.ProductVersion);
					}
					else
					{
						Process.Start("http://www.soldavio.example/buy.aspx?product=30802&version=" + Application.ProductVersion);
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Counts entries whose runtime type equals tType exactly; instances of derived types are
		/// not counted.
		/// </summary>
		private int CountOfType(object[] oaObjects, Type tType)
		{
			int iCount = 0;
			foreach (object o in oaObjects)
			{
				if (o.GetType() == tType)
				{
					iCount += 1;
				}
			}
			return iCount;
		}
		
		private void miExit_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		/// <summary>
		/// Keeps the form at least 800 wide and splits it: at 800 wide with the 64-wide middle
		/// strip the left panel is 400 - 32 = 368, and the 310-wide info panel sits at 400 - 155 =
		/// 245. Integer division drops halves.
		/// </summary>
		private void main_Resize(object sender, System.EventArgs e)
		{
			if (this.Width < 800)
			{
				this.Width = 800;
			}
			
			leftpanel.Width = this.Width / 2 - MiddlePanel.Width / 2;
			infoPanel.Left = this.Width / 2 - infoPanel.Width / 2;

			CenterSplashImages();
		}

		/// <summary>
		/// Centers each splash image in its panel: in a 360 by 319 panel a 139 by 228 image goes to
		/// left 180 - 69 = 111 and top 159 - 114 = 45.
		/// </summary>
		private void CenterSplashImages()
		{
			pbLeftSplash.Top = leftpanel.Height / 2 - pbLeftSplash.Height / 2;
			pbLeftSplash.Left = leftpanel.Width / 2 - pbLeftSplash.Width / 2;
			pbRightSplash.Top = rightPanel.Height / 2 - pbRightSplash.Height / 2;
			pbRightSplash.Left = rightPanel.Width / 2 - pbRightSplash.Width / 2;
		}

		/// <summary>
		/// Case-insensitive match on DeviceName; the first match in Hashtable order wins, and null
		/// comes back when none matches.
		/// </summary>
		private Mhbd GetIpodByName(string sDeviceName)
		{
			Mhbd mhResult = null;

			foreach (Mhbd mh in htDevices.Values)
			{
				if (mh.DeviceName.ToLower() == sDeviceName.ToLower())
				{
					mhResult = mh;
					break;
				}
			}


			return mhResult;
		}

		/// <summary>
		/// Collects the child controls of every tab, left or right, whose drive letter equals the
		/// first character of the database path. Virtual devices stored on a drive share its
		/// letter, so for a database on C: the controls of the C:\ tab and of every virtual folder
		/// on C: come back together.
		/// </summary>
		private object[] GetDeviceControls(Mhbd iTunesDB)
		{
			System.Collections.ArrayList alControls = new System.Collections.ArrayList();
			System.Collections.ArrayList alTotalControls = new System.Collections.ArrayList();

			foreach (Control c in tcLeft.TabPages)
			{
				alTotalControls.Add(c);
			}
			foreach (Control c in tcRight.TabPages)
			{
				alTotalControls.Add(c);
			}

			foreach (Control c in alTotalControls)
			{
				string sDrive = (c.Tag as DeviceInfo).Drive;
				if (sDrive.Substring(0, 1).ToLower() == iTunesDB.Path.Substring(0, 1).ToLower())
				{
					foreach (Control cInner in c.Controls)
					{
						alControls.Add(cInner);
					}
				}
			}

			return (object[])alControls.ToArray(typeof(object));
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Runs every 2 seconds on the window's thread. Databases being saved are skipped and
		/// retried on a later tick, and the dirty flag is cleared only after their controls are
		/// redrawn. Errors are logged and end the tick.
		/// </summary>
		private void tmDirty_Tick(object sender, EventArgs e)
		{
			try
			{
				#region Reload UI After Database Changes
				foreach (Mhbd mhbd in htDevices.Values)
				{
					if (mhbd.IsSaving == false)
					{
						if (mhbd.IsDirty)
						{
							// Lets find our associated controls
							object[] oaControl = this.GetDeviceControls(mhbd);

							foreach (object oControl in oaControl)
							{
								// If we have an iPodControl lets refresh grid
								if (oControl is virtualipod.UserControls.ipodControl)
								{
									virtualipod.UserControls.ipodControl iPodControl =
										(virtualipod.UserControls.ipodControl)oControl;
									iPodControl.RefreshGrid();
								}
								// If we have a viewer lets refresh that also
								else if (oControl is virtualipod.UserControls.playlistControl)
								{
									virtualipod.UserControls.playlistControl playlistControl =
										(virtualipod.UserControls.playlistControl)oControl;
									playlistControl.RefreshViewer();
								}
							}

							mhbd.IsDirty = false;
						}
					}
				}
				#endregion
			}
			catch (Exception oException)
			{
				Event.Write(oException);
			}
		}

		private void gpTransferRight_Click(object sender, System.EventArgs e)
		{
			TransferRight();
		}

		/// <summary>
		/// Moves the left selection to the right side. The acting control is the right ipodControl
		/// if visible, else the right playlistControl; it receives the left grid when the left
		/// ipodControl is visible, else the left playlist list. Between two ipodControls on the
		/// same drive nothing happens unless either shows a playlist (PlaylistID &gt; 0). The
		/// buttons calling this sit in pnlControls, which CheckSplash shows only when both sides
		/// have a device.
		/// </summary>
		public void TransferRight()
		{
			//ipodControl right wins presidence(if visible).
			//otherwise, when displayed remains on "left!!"
			if (tcLeft.TabPages.Count > 0)
			{			
				virtualipod.UserControls.ipodControl ipcLeft = this.GetLeftIPodControl();
				virtualipod.UserControls.ipodControl ipcRight = this.GetRightIPodControl();
				virtualipod.UserControls.playlistControl plcLeft = this.GetLeftPlaylistControl();
				virtualipod.UserControls.playlistControl plcRight = this.GetRightPlaylistControl();

				object oSource = (ipcRight.Visible) ? (object)ipcRight :
					plcRight;
			
				if (oSource is virtualipod.UserControls.ipodControl)
				{
					// query source and destination to determine if the source and dest are differant.
					// if they are the same, the transfer should not occur!
					string sSource =
						(ipcLeft.Tag as DeviceInfo).Drive;
					string sDest =
						(ipcRight.Tag as DeviceInfo).Drive;

					//must always allow playlist transfer.
					if (sSource != sDest || ipcLeft.PlaylistID > 0 || ipcRight.PlaylistID > 0)
					{
						ipcRight.PerformTransfer((ipcLeft.Visible) ? (object)ipcLeft.ipodGrid : plcLeft.lvPlaylists);
					}
				}
				else
				{
					plcRight.PerformTransfer((ipcLeft.Visible) ? (object)ipcLeft.ipodGrid : plcLeft.lvPlaylists);
				}
			}
		}

		private void gpTransferLeft_Click(object sender, System.EventArgs e)
		{
			TransferLeft();
		}

		/// <summary>
		/// Mirror of TransferRight: ipcLeft and plcLeft here hold the right side's controls (the
		/// source) and ipcRight and plcRight the left side's (the destination), so the same body
		/// moves the right selection to the left.
		/// </summary>
		public void TransferLeft()
		{
			//ipodControl right wins presidence(if visible).
			//otherwise, when displayed remains on "left!!"
			if (tcLeft.TabPages.Count > 0)
			{			
				virtualipod.UserControls.ipodControl ipcLeft = this.GetRightIPodControl();
				virtualipod.UserControls.ipodControl ipcRight = this.GetLeftIPodControl();
				virtualipod.UserControls.playlistControl plcLeft = this.GetRightPlaylistControl();
				virtualipod.UserControls.playlistControl plcRight = this.GetLeftPlaylistControl();

				object oSource = (ipcRight.Visible) ? (object)ipcRight :
					plcRight;
			
				if (oSource is virtualipod.UserControls.ipodControl)
				{
					// query source and destination to determine if the source and dest are differant.
					// if they are the same, the transfer should not occur!
					string sSource =
						(ipcLeft.Tag as DeviceInfo).Drive;
					string sDest =
						(ipcRight.Tag as DeviceInfo).Drive;
					if (sSource != sDest || ipcLeft.PlaylistID > 0 || ipcRight.PlaylistID > 0)
					{
						ipcRight.PerformTransfer((ipcLeft.Visible) ? (object)ipcLeft.ipodGrid : plcLeft.lvPlaylists);
					}
				}
				else
				{
					plcRight.PerformTransfer((ipcLeft.Visible) ? (object)ipcLeft.ipodGrid : plcLeft.lvPlaylists);
				}
			}
		}
	
		/// <summary>
		/// Each helper returns the control at the position GetDevices gave it in the selected tab,
		/// or null when that tab set is empty.
		/// </summary>
		public virtualipod.UserControls.ipodControl GetLeftIPodControl()
		{
			if (tcLeft.TabCount > 0)
			{
				return (virtualipod.UserControls.ipodControl)tcLeft.SelectedTab.Controls[0];
			}
			return null;
		}
		public virtualipod.UserControls.ipodControl GetRightIPodControl()
		{
			if (tcRight.TabCount > 0)
			{
				return (virtualipod.UserControls.ipodControl)tcRight.SelectedTab.Controls[0];
			}
			return null;
		}
		public virtualipod.UserControls.playlistControl GetLeftPlaylistControl()
		{
			if (tcLeft.TabCount > 0)
			{
				return (virtualipod.UserControls.playlistControl)tcLeft.SelectedTab.Controls[1];
			}
			return null;
		}
		public virtualipod.UserControls.playlistControl GetRightPlaylistControl()
		{
			if (tcRight.TabCount > 0)
			{
				return (virtualipod.UserControls.playlistControl)tcRight.SelectedTab.Controls[1];
			}
			return null;
		}

		/// <summary>
		/// Master-list overload: playlist id 0 means the songs are not added to any playlist.
		/// </summary>
		public bool QueueSongsFromSource(
			UltraGrid ugSource,
			Mhbd iTunesDest)
		{
			return this.QueueSongsFromSource(
				ugSource,
				iTunesDest,
				0);
		}
		
		/// <summary>
		/// Queues one SongTransferRequest per selected song on the destination's TransferQueue;
		/// nothing is copied here. The source database is found in htDevices through the drive in
		/// the grid's parent Tag, and a selected group-by row contributes every song under it.
		/// Returns false only for a null grid.
		/// </summary>
		public bool QueueSongsFromSource(
			UltraGrid ugSource,
			Mhbd iTunesDest,
			uint uiPlaylistID)
		{
			bool bSucceeded = false;

			if (ugSource != null)
			{
				Mhbd iTunesSrc = (Mhbd)htDevices[((ugSource.Parent.Tag) as DeviceInfo).Drive];
				Selected s = ugSource.Selected;
				SelectedRowsCollection src = s.Rows;
				foreach (object oInnerRow in src)
				{	
					// check if master playlist!
					if (uiPlaylistID == 0)
					{		
						GetInnerSongs(oInnerRow, iTunesSrc, iTunesDest);
					}
					else
					{
						GetInnerSongs(oInnerRow, iTunesSrc, iTunesDest, uiPlaylistID);
					}
				}
				bSucceeded = true;
			}

			return bSucceeded;
		}

		public static bool GetInnerSongs(object oRow,
			Mhbd iTunesSrc, Mhbd iTunesDest, uint uiPlaylistID)
		{
			System.Collections.ArrayList alSongs = new System.Collections.ArrayList();

			// Song ids are collected first, then enqueued in row order.
			bool bResult = GetInnerSongs(oRow, ref alSongs);
			foreach (int iSong in alSongs)
			{
				iTunesDest.TransferQueue.Enqueue(
					new Mhbd.SongTransferRequest(iSong, iTunesSrc, uiPlaylistID));
			}
			
			return bResult;
		}

		public static bool GetInnerSongs(object oRow,
			Mhbd iTunesSrc, Mhbd iTunesDest)
		{
			System.Collections.ArrayList alSongs = new System.Collections.ArrayList();

			bool bResult = GetInnerSongs(oRow, ref alSongs);
			foreach (int iSong in alSongs)
			{
				iTunesDest.TransferQueue.Enqueue(
					new Mhbd.SongTransferRequest(iSong, iTunesSrc));
			}
			
			return bResult;
		}
		
		/// <summary>
		/// Walks a grid row: group-by rows are entered recursively, nested groups included, and a
		/// data row adds its ID cell as an int. Rows of any other type add nothing.
		/// </summary>
		public static bool GetInnerSongs(object oRow, ref System.Collections.ArrayList alSongs)
		{
			// Returns false if transfers are not available on the source control
			bool bResult = true;
			
			if (oRow is UltraGridGroupByRow)
			{
				UltraGridGroupByRow oInnerRow = (UltraGridGroupByRow)oRow;
				// Inner object could be GroupByRow or Row
				foreach (object o in oInnerRow.Rows)
				{
					bResult = GetInnerSongs(o, ref alSongs);

					if (!bResult)
					{
						break;
					}
				}
			}
			else if (oRow is UltraGridRow)
			{
				UltraGridRow ultraRow = (UltraGridRow)oRow;
				
				// The grid's ID column must hold the song id that SongsById is keyed by.
				int iSong = Convert.ToInt32(ultraRow.Cells["ID"].Value);
				alSongs.Add(iSong);
			}

			return bResult;
		}

		private void pnlBuy_Click(object sender, System.EventArgs e)
		{
			RedirectToPurchase();
		}

		private void pnlHelp_Click(object sender, System.EventArgs e)
		{
			try
			{
				Process.Start("http://www.soldavio.example/support.aspx" +
					"?product=30802&version=" + Application.ProductVersion);
			}
			catch (Exception)
			{
			}
		}

		private void pbLogo_Click(object sender, System.EventArgs e)
		{
			try
			{
				Process.Start("http://www.soldavio.example/default.aspx" +
					"?product=30802&version=" + Application.ProductVersion);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Every 5 seconds checks ITunes.iTunesRunning and asks the user to close it; cancelling,
		/// or a failed close, closes this window through Invoke on the window's thread. Exceptions
		/// are logged and the loop goes on.
		/// </summary>
		private void iTunesChecker()
		{
			while (true)
			{
				try
				{
					if (ITunes.iTunesRunning())
					{
						DialogResult dr = OKCancelDialog.ShowMessage(
							"iTunes Running",
							"Virtual iPod cannot run whilst iTunes is running.\n\n" +
							"Would you like to close iTunes now?",
							this);

						if (dr == DialogResult.OK)
						{
							// Invoke runs Refresh on the window's thread, repainting after the
							// dialog before the close attempt.
							this.Invoke(new MethodInvoker(this.Refresh));
							Application.DoEvents();

							if (ITunes.iTunesClose() == false)
							{
								MessageDialog.ShowMessage("Unable to Close",
									"Sorry, failed to close iTunes, please manually close iTunes and rerun Virtual iPod.", this);
								this.Invoke(new MethodInvoker(this.Close));
							}	
						}
						else
						{
							this.Invoke(new MethodInvoker(this.Close));
						}
					}

					// Wait for 5 seconds
					Thread.Sleep(5000);
				}
				catch (Exception ex)
				{
					Event.Write(ex);
				}
			}
		}

		/// <summary>
		/// Every 3 seconds, compares each database's recorded write time with the file's. The check
		/// is skipped while a database is being saved or is locked. Answering OK queues a
		/// SaveRequest, so this program's copy is written back over the outside change; Cancel
		/// reopens the database, as a restore does, so the outside change is shown.
		/// </summary>
		private void updateChecker()
		{
			while (true)
			{
				try
				{
					foreach (Mhbd iTunesDB in htDevices.Values)
					{
						if (File.Exists(iTunesDB.Path))
						{

							// Saving or locked databases are skipped, so this program's own writes
							// are not reported as outside changes.
							if (!iTunesDB.IsSaving & !iTunesDB.IsLocked)
							{
								// Any difference in write time, earlier or later, counts as an
								// outside change.
								if (iTunesDB.LastModified != File.GetLastWriteTime(iTunesDB.Path))
								{
									bool bRefresh = false;

									if (iTunesDB.IsShuffle)
									{
										bRefresh = OKCancelDialog.ShowMessage(
											"Shuffle Alert!",
											"Your Shuffle \"" + iTunesDB.DeviceName + "\" has been updated outside this application!\n\n" +
											"Do you wish to retain current songs/playlists?",
											this) == DialogResult.OK;
									}
									else
									{
										bRefresh = OKCancelDialog.ShowMessage(
											"Modification Alert!",
											"Your iPod \"" + iTunesDB.DeviceName + "\" has been updated outside of this application!\n\n" +
											"Do you wish to retain current songs/playlists?",
											this) == DialogResult.OK;
									}

									if (bRefresh)
									{
										iTunesDB.TransferQueue.Enqueue(new Mhbd.SaveRequest());
									}
									else
									{
										// IsDirty is set after reopening, so tmDirty_Tick redraws
										// the device's controls within about 2 seconds.
										iTunesDB.Open(iTunesDB.Path);
										iTunesDB.IsDirty = true;
									}
								}
							}
						}
						else
						{
							// iPod removed, perform the relevant operations
							if (!iTunesDB.IsSaving)
							{
								// locate and remove tabpage
								string sDrive = iTunesDB.Path.Substring(0, iTunesDB.Path.ToLower().IndexOf("ipod_control"));
								// sDrive is the path cut just before its ipod_control folder,
								// found case-insensitively, so E:\iPod_Control\... gives E:\,
								// matching the key GetDevices used in htDevices and DeviceInfo.
								// The disconnection dialog is shown only for real devices.
								bool bShowDialog = !iTunesDB.IsVirtual;

								// The tabs and the device table belong to the window's thread.
								this.Invoke(new MethodInvoker(delegate
								{
									foreach (Syncfusion.Windows.Forms.Tools.TabPageExt tabPage in tcLeft.TabPages)
									{
										if (tabPage.Tag != null)
										{
											if ((tabPage.Tag as DeviceInfo).Drive == sDrive)
											{
												tcLeft.TabPages.Remove(tabPage);
											}
										}	
									}
								
									foreach (Syncfusion.Windows.Forms.Tools.TabPageExt tabPage in tcRight.TabPages)
									{
										if (tabPage.Tag != null)
										{
											if ((tabPage.Tag as DeviceInfo).Drive == sDrive)
											{
												tcRight.TabPages.Remove(tabPage);
											}
										}	
									}
									htDevices.Remove(sDrive);
								}));

								if (bShowDialog)
								{
									MessageDialog.ShowMessage("Disconnection Alert", "Your iPod \"" 
										+ iTunesDB.DeviceName + "\" appears to have been disconnected.", this);
								}
							}
						}
					}

					Thread.Sleep(3000);
				}
				catch (Exception ex)
				{
					Event.Write(ex);
				}
			}
		}

		/// <summary>
		/// Waits, pumping messages, for each device that is saving, up to 30 seconds per device, so
		/// two saving devices can delay closing by up to a minute. Closing is never cancelled here.
		/// </summary>
		private void main_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			foreach (Mhbd mh in htDevices.Values)
			{
				DateTime dtWaiting = DateTime.Now;
				// Wait up to 30 seconds
				while (mh.IsSaving && dtWaiting.AddSeconds(30) > DateTime.Now)
				{
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Reruns the license check each minute once evaluation mode has enabled this timer; once
		/// the evaluation has expired, each run shows the expiry message and opens the purchase
		/// page.
		/// </summary>
		private void tmLicense_Tick(object sender, System.EventArgs e)
		{
			this.checkLicense();
		}

		private void gpTransferRight_MouseEnter(object sender, System.EventArgs e)
		{
			try
			{
				// Images 3, 4 and 5 are the right arrow's rest, press and hover images by
				// LoadIcons order; the tooltip names the right device, and any error leaves the
				// tooltip unchanged.
				pbTransferRight.Image = ilInterface.Images[5];
				virtualipod.UserControls.ipodControl ipcRight = this.GetRightIPodControl();

				if (ipcRight != null)
				{
					string sToolTip =
						"Transfer Selection to \"" + 
						ipcRight.GetDatabase().DeviceName + "\"";
					ToolTip.SetToolTip(pbTransferRight, sToolTip);
				}
			}
			catch (Exception)
			{
			}
		}

		private void gpTransferRight_MouseLeave(object sender, System.EventArgs e)
		{
			// Restores the resting image and clears the tooltip.
			this.pbTransferRight.Image = this.ilInterface.Images[3];
			ToolTip.SetToolTip(pbTransferRight, "");
		}

		private void gpTransferRight_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pbTransferRight.Image = ilInterface.Images[4];
		}

		private void gpTransferRight_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			pbTransferRight.Image = ilInterface.Images[5];
		}


		private void gpTransferLeft_MouseEnter(object sender, System.EventArgs e)
		{
			try
			{
				// The left arrow uses image 0 at rest, 1 pressed and 2 hovered; the tooltip names
				// the left device.
				pbTransferLeft.Image = ilInterface.Images[2];
				virtualipod.UserControls.ipodControl ipcLeft = this.GetLeftIPodControl();

				if (ipcLeft != null)
				{
					string sToolTip =
						"Transfer Selection to \"" + 
						ipcLeft.GetDatabase().DeviceName + "\"";
					ToolTip.SetToolTip(pbTransferLeft, sToolTip);
				}
			}
			catch (Exception)
			{
			}
		}

		private void gpTransferLeft_MouseLeave(object sender, System.EventArgs e)
		{
			this.pbTransferLeft.Image = this.ilInterface.Images[0];
			ToolTip.SetToolTip(pbTransferLeft, "");
		}

		private void gpTransferLeft_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.pbTransferLeft.Image = this.ilInterface.Images[1];
		}

		private void gpTransferLeft_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.pbTransferLeft.Image = this.ilInterface.Images[2];
		}

		private void pbAddVPod_MouseEnter(object sender, System.EventArgs e)
		{
			try
			{
				// ilManage image 1 shows on hover and release, image 0 on leave and press.
				this.pbAddVPod.Image = this.ilManage.Images[1];
			}
			catch (Exception)
			{
			}
		}

		private void pbAddVPod_MouseLeave(object sender, System.EventArgs e)
		{
			try
			{
				this.pbAddVPod.Image = this.ilManage.Images[0];
			}
			catch (Exception)
			{
			}
		}

		private void pbAddVPod_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.pbAddVPod.Image = this.ilManage.Images[0];

		}

		private void pbAddVPod_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			this.pbAddVPod.Image = this.ilManage.Images[1];
		}

		private void pbAddVPod_Click(object sender, System.EventArgs e)
		{
			// After the modal virtual-device dialog closes, the flag makes the next timer tick
			// rescan, so new virtual devices appear as right tabs.
			VirtualDialog vd = new VirtualDialog();

			vd.ShowDialog(this);
			// Refresh all devices
			bCheckDevices = true;
		}
	
		/// <summary>
		/// Counts real and virtual devices in htDevices. A side with none hides its tab control and
		/// shows its splash (ilBlurb image 0 on the left, 1 on the right); the transfer panel shows
		/// only when both sides have at least one device.
		/// </summary>
		private void CheckSplash()
		{
			int iPods = 0;
			int iVIPods = 0;
			foreach (string s in htDevices.Keys)
			
			{
				Mhbd mh = (Mhbd)htDevices[s];
				if (mh.IsVirtual)
				{
					iVIPods++;
				}
				else
				{
					iPods++;
				}
			}


			if (iPods == 0)
			{
				tcLeft.Visible = false;
				pbLeftSplash.Image = ilBlurb.Images[0];
				pbLeftSplash.Visible = true;
			}
			else
			{		
				pbLeftSplash.Visible = false;
				tcLeft.Visible = true;
			}

			if (iVIPods == 0)
			{
				tcRight.Visible = false;
				pbRightSplash.Image = ilBlurb.Images[1];
				this.pbRightSplash.Visible = true;
			}
			else
			{
				this.pbRightSplash.Visible = false;
				tcRight.Visible = true;
			}


			if ((iPods == 0 || iVIPods == 0))
			{
				pnlControls.Visible = false;
			}
			else
			{
				pnlControls.Visible = true;
			}

			

		}

		private void pbRightSplash_Click(object sender, System.EventArgs e)
		{
			// Opens the same dialog as pbAddVPod_Click and likewise requests a rescan.
			VirtualDialog vd = new VirtualDialog();

			vd.ShowDialog(this);
			// Refresh all devices
			bCheckDevices = true;
		}

		private void pbLogo_MouseEnter(object sender, System.EventArgs e)
		{
			// Logo, buy, help and exit buttons swap to image 1 of their list on hover and back to
			// image 0 on leave.
			pbLogo.Image = this.ilLogo.Images[1];
		}

		private void pbLogo_MouseLeave(object sender, System.EventArgs e)
		{
			pbLogo.Image = this.ilLogo.Images[0];
		}

		private void pbBuy_MouseEnter(object sender, System.EventArgs e)
		{
			pbBuy.Image = this.ilCC.Images[1];
		}

		private void pbBuy_MouseLeave(object sender, System.EventArgs e)
		{
			pbBuy.Image = this.ilCC.Images[0];
		}


		private void pbHelp_MouseEnter(object sender, System.EventArgs e)
		{
			pbHelp.Image = this.ilHelp.Images[1];
		}

		private void pbHelp_MouseLeave(object sender, System.EventArgs e)
		{
			pbHelp.Image = this.ilHelp.Images[0];
		}

		private void pbExit_MouseEnter(object sender, System.EventArgs e)
		{
			pbExit.Image = this.ilExit.Images[1];
		}

		private void pbExit_MouseLeave(object sender, System.EventArgs e)
		{
			pbExit.Image = this.ilExit.Images[0];
		}

		#endregion
	}
}
