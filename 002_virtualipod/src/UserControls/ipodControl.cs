/*
 * A WinForms user control that shows one device's song database (an Mhbd looked up in the main
 * form's device table by the DeviceInfo kept in Tag) in an UltraGrid, either the whole library or
 * a single playlist chosen by PlaylistID. RefreshGrid is the central path: it pulls grid rows from
 * the database (or takes a supplied list), rebinds them, reapplies column order, sort and the
 * previously active row, and refreshes the title through UpdateDiskInfo. Drag-and-drop,
 * context-menu commands and keyboard shortcuts turn user actions into transfer or deletion
 * requests placed on the database's TransferQueue, or delegate them to the main form. Search
 * features (duplicates, unlinked files, songs unique to this device) build row lists and pass them
 * to RefreshGrid. Two instances sit side by side, and the "left"/"right" position string decides
 * which acts as the iPod and which as the virtual one.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Syncfusion.Windows.Forms.Tools;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Shared;

using garrolor.ipod;
using garrolor.ipod.itunes.record;
using virtualipod.Utils;

using Galrodor;


namespace virtualipod.UserControls
{
	/// <summary>
	/// Must have its Tag set to a DeviceInfo before any database method runs, since every database
	/// lookup goes through that Tag.
	/// </summary>
	public class ipodControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenu cmGridMenu;
		private System.Windows.Forms.ImageList ilIcons;
		private System.Windows.Forms.Panel panel1;
        public Infragistics.Win.UltraWinGrid.UltraGrid ipodGrid;
		private System.Windows.Forms.ToolTip ToolTip;
		private System.Windows.Forms.PictureBox pbFilter;
		private System.Windows.Forms.Panel panel2;
		private Syncfusion.Windows.Forms.Tools.GroupView gvOptions;
		private System.Windows.Forms.PictureBox pbEject;
		private System.Windows.Forms.PictureBox pbRestore;
		private System.Windows.Forms.PictureBox pbBackup;
        private MenuItem miDelete;
        private MenuItem miDuplicates;
        private MenuItem miShowAll;
        private MenuItem miSelectAll;
        private MenuItem miSimilarSongs;
        private MenuItem menuItem2;
        private MenuItem miUnlinked;
        private MenuItem miQueue;
        private MenuItem miUnique;
        private MenuItem menuItem5;
        private MenuItem menuItem1;

		/// <summary>
		/// Owning form; supplies the device table, the status panel and the cross-control transfer
		/// helpers, and stays null when the parameterless constructor is used.
		/// </summary>
		private main _MainForm = null;
        /// <summary>
        /// Zero means the whole library is shown; any other value is the playlist whose songs fill
        /// the grid.
        /// </summary>
        private uint _PlaylistID = 0;
        /// <summary>
        /// Maps column key to visible position; reapplied on every rebind and rebuilt whenever the
        /// user drags a column.
        /// </summary>
        private Hashtable _htPositions = null;
        /// <summary>
        /// One-based index of the last active grid row, where 0 means none; RefreshGrid uses it to
        /// reactivate that row after rebinding.
        /// </summary>
        private int _iActiveIndex = 0;
        /// <summary>
        /// Compared case-insensitively against "left" and "right" by IsIPod and IsVirtual; any
        /// other value makes both false.
        /// </summary>
        private string _Position = "";
        /// <summary>
        /// Type-ahead buffer for jumping to a row by typing; cleared once 1.5 seconds pass without
        /// a key.
        /// </summary>
        private string _sSearchString = "";
        /// <summary>
        /// Time of the last type-ahead key; starts at MinValue so the first key always begins a
        /// fresh search.
        /// </summary>
        private DateTime _dtLastKeyDown = DateTime.MinValue;

        #region Properties

        public uint PlaylistID
        {
            get
            {
                return _PlaylistID;
            }
            set { _PlaylistID = value; }
        }

        public int ActiveIndex
        {
            get { return _iActiveIndex; }
            set { _iActiveIndex = value; }
        }

        public bool IsVirtual
        {
            get { return _Position.ToLower() == "right"; }
        }

        public bool IsIPod
        {
            get { return _Position.ToLower() == "left"; }
        }

        #endregion


        #region Construction

        public ipodControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Records the position before InitializeToolbar runs, because that method reads IsVirtual;
		/// the parameterless constructor skips grid and toolbar setup altogether.
		/// </summary>
		public ipodControl(main MainForm, string Position)
		{
			InitializeComponent();

			_Position = Position;
			_MainForm = MainForm;

            InitializeGrid();
            InitializeToolbar();
		}

        #endregion


        #region Methods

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

		/// <summary>
		/// Builds the layout: a top strip with the Songs/Playlists switcher and the backup,
		/// restore, filter and eject buttons, and the grid below it with its context menu. Menu
		/// shortcuts (F5 to F8, Ctrl+A, Ctrl+Shift+A, Del) are assigned here, and the grid's drag,
		/// key and activation events are wired to the handlers further down. Backup and restore
		/// start hidden, and the grid's title text is replaced by UpdateDiskInfo.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ipodControl));
            this.cmGridMenu = new System.Windows.Forms.ContextMenu();
            this.miQueue = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.miShowAll = new System.Windows.Forms.MenuItem();
            this.miSelectAll = new System.Windows.Forms.MenuItem();
            this.miSimilarSongs = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.miDuplicates = new System.Windows.Forms.MenuItem();
            this.miUnlinked = new System.Windows.Forms.MenuItem();
            this.miUnique = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miDelete = new System.Windows.Forms.MenuItem();
            this.ilIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.gvOptions = new Syncfusion.Windows.Forms.Tools.GroupView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pbEject = new System.Windows.Forms.PictureBox();
            this.pbRestore = new System.Windows.Forms.PictureBox();
            this.pbBackup = new System.Windows.Forms.PictureBox();
            this.pbFilter = new System.Windows.Forms.PictureBox();
            this.ipodGrid = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ipodGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // cmGridMenu
            // 
            this.cmGridMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miQueue,
            this.menuItem5,
            this.miShowAll,
            this.miSelectAll,
            this.miSimilarSongs,
            this.menuItem2,
            this.miDuplicates,
            this.miUnlinked,
            this.miUnique,
            this.menuItem1,
            this.miDelete});
            this.cmGridMenu.Popup += new System.EventHandler(this.cmGridMenu_Popup);
            // 
            // miQueue
            // 
            this.miQueue.Index = 0;
            this.miQueue.Text = "&Play";
            this.miQueue.Click += new System.EventHandler(this.miQueue_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 1;
            this.menuItem5.Text = "-";
            // 
            // miShowAll
            // 
            this.miShowAll.Index = 2;
            this.miShowAll.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.miShowAll.Text = "&Show All";
            this.miShowAll.Click += new System.EventHandler(this.miShowAll_Click);
            // 
            // miSelectAll
            // 
            this.miSelectAll.Index = 3;
            this.miSelectAll.Shortcut = System.Windows.Forms.Shortcut.CtrlA;
            this.miSelectAll.Text = "Select &All Songs";
            this.miSelectAll.Click += new System.EventHandler(this.miSelectAll_Click);
            // 
            // miSimilarSongs
            // 
            this.miSimilarSongs.Index = 4;
            this.miSimilarSongs.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftA;
            this.miSimilarSongs.Text = "Select S&imilar Songs";
            this.miSimilarSongs.Click += new System.EventHandler(this.miSimilarSongs_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 5;
            this.menuItem2.Text = "-";
            // 
            // miDuplicates
            // 
            this.miDuplicates.Index = 6;
            this.miDuplicates.Shortcut = System.Windows.Forms.Shortcut.F6;
            this.miDuplicates.Text = "Find &Duplicate Songs";
            this.miDuplicates.Click += new System.EventHandler(this.miDuplicates_Click);
            // 
            // miUnlinked
            // 
            this.miUnlinked.Index = 7;
            this.miUnlinked.Shortcut = System.Windows.Forms.Shortcut.F7;
            this.miUnlinked.Text = "Find &Unlinked Songs";
            this.miUnlinked.Click += new System.EventHandler(this.miUnlinked_Click);
            // 
            // miUnique
            // 
            this.miUnique.Index = 8;
            this.miUnique.Shortcut = System.Windows.Forms.Shortcut.F8;
            this.miUnique.Text = "Find Unique &Songs";
            this.miUnique.Click += new System.EventHandler(this.miUnique_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 9;
            this.menuItem1.Text = "-";
            // 
            // miDelete
            // 
            this.miDelete.Index = 10;
            this.miDelete.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.miDelete.Text = "&Delete Selection";
            this.miDelete.Click += new System.EventHandler(this.miDelete_Click);
            // 
            // ilIcons
            // 
            this.ilIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.ilIcons.ImageSize = new System.Drawing.Size(32, 32);
            this.ilIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ilIcons.ImageStream")));
            this.ilIcons.TransparentColor = System.Drawing.Color.Black;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.AliceBlue;
            this.panel1.Controls.Add(this.gvOptions);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(360, 40);
            this.panel1.TabIndex = 9;
            // 
            // gvOptions
            // 
            this.gvOptions.BackColor = System.Drawing.Color.AliceBlue;
            this.gvOptions.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.gvOptions.ButtonView = true;
            this.gvOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gvOptions.FlowView = true;
            this.gvOptions.GroupViewItems.AddRange(new Syncfusion.Windows.Forms.Tools.GroupViewItem[] {
            new Syncfusion.Windows.Forms.Tools.GroupViewItem("Songs", 1, "songs"),
            new Syncfusion.Windows.Forms.Tools.GroupViewItem("Playlists", 2, "playlists")});
            this.gvOptions.HighlightText = false;
            this.gvOptions.ItemYSpacing = 15;
            this.gvOptions.LargeImageList = this.ilIcons;
            this.gvOptions.Location = new System.Drawing.Point(0, 0);
            this.gvOptions.Name = "gvOptions";
            this.gvOptions.SelectedItem = 0;
            this.gvOptions.Size = new System.Drawing.Size(168, 40);
            this.gvOptions.SmallImageList = null;
            this.gvOptions.TabIndex = 10;
            this.gvOptions.TextSpacing = 10;
            this.gvOptions.TextWrap = true;
            this.gvOptions.ThemesEnabled = true;
            this.gvOptions.VisibleChanged += new System.EventHandler(this.gvOptions_VisibleChanged);
            this.gvOptions.GroupViewItemSelected += new System.EventHandler(this.gvOptions_GroupViewItemSelected);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.pbEject);
            this.panel2.Controls.Add(this.pbRestore);
            this.panel2.Controls.Add(this.pbBackup);
            this.panel2.Controls.Add(this.pbFilter);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(168, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(192, 40);
            this.panel2.TabIndex = 9;
            // 
            // pbEject
            // 
            this.pbEject.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbEject.Image = ((System.Drawing.Image)(resources.GetObject("pbEject.Image")));
            this.pbEject.Location = new System.Drawing.Point(152, 4);
            this.pbEject.Name = "pbEject";
            this.pbEject.Size = new System.Drawing.Size(32, 32);
            this.pbEject.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbEject.TabIndex = 12;
            this.pbEject.TabStop = false;
            this.ToolTip.SetToolTip(this.pbEject, "Eject iPod");
            this.pbEject.Click += new System.EventHandler(this.pbEject_Click);
            // 
            // pbRestore
            // 
            this.pbRestore.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbRestore.Image = ((System.Drawing.Image)(resources.GetObject("pbRestore.Image")));
            this.pbRestore.Location = new System.Drawing.Point(56, 4);
            this.pbRestore.Name = "pbRestore";
            this.pbRestore.Size = new System.Drawing.Size(32, 32);
            this.pbRestore.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbRestore.TabIndex = 10;
            this.pbRestore.TabStop = false;
            this.ToolTip.SetToolTip(this.pbRestore, "Restore Database from Backup");
            this.pbRestore.Visible = false;
            this.pbRestore.Click += new System.EventHandler(this.pbRestore_Click);
            // 
            // pbBackup
            // 
            this.pbBackup.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbBackup.Image = ((System.Drawing.Image)(resources.GetObject("pbBackup.Image")));
            this.pbBackup.Location = new System.Drawing.Point(8, 4);
            this.pbBackup.Name = "pbBackup";
            this.pbBackup.Size = new System.Drawing.Size(32, 32);
            this.pbBackup.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbBackup.TabIndex = 9;
            this.pbBackup.TabStop = false;
            this.ToolTip.SetToolTip(this.pbBackup, "Backup iPod Database");
            this.pbBackup.Visible = false;
            this.pbBackup.Click += new System.EventHandler(this.pbBackup_Click);
            // 
            // pbFilter
            // 
            this.pbFilter.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbFilter.Image = ((System.Drawing.Image)(resources.GetObject("pbFilter.Image")));
            this.pbFilter.Location = new System.Drawing.Point(96, -3);
            this.pbFilter.Name = "pbFilter";
            this.pbFilter.Size = new System.Drawing.Size(48, 48);
            this.pbFilter.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbFilter.TabIndex = 8;
            this.pbFilter.TabStop = false;
            this.ToolTip.SetToolTip(this.pbFilter, "Show/Hide Advanced Filter");
            this.pbFilter.Click += new System.EventHandler(this.pbFilter_Click);
            // 
            // ipodGrid
            // 
            this.ipodGrid.AllowDrop = true;
            this.ipodGrid.ContextMenu = this.cmGridMenu;
            this.ipodGrid.DisplayLayout.LoadStyle = Infragistics.Win.UltraWinGrid.LoadStyle.LoadOnDemand;
            this.ipodGrid.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
            this.ipodGrid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            this.ipodGrid.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.SingleAutoDrag;
            this.ipodGrid.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.None;
            this.ipodGrid.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.SingleAutoDrag;
            this.ipodGrid.DisplayLayout.RowConnectorStyle = Infragistics.Win.UltraWinGrid.RowConnectorStyle.Dotted;
            this.ipodGrid.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
            this.ipodGrid.DisplayLayout.ViewStyleBand = Infragistics.Win.UltraWinGrid.ViewStyleBand.OutlookGroupBy;
            this.ipodGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ipodGrid.Location = new System.Drawing.Point(0, 40);
            this.ipodGrid.Name = "ipodGrid";
            this.ipodGrid.Size = new System.Drawing.Size(360, 248);
            this.ipodGrid.SupportThemes = false;
            this.ipodGrid.TabIndex = 10;
            this.ipodGrid.Text = "18MB Free";
            this.ipodGrid.DragDrop += new System.Windows.Forms.DragEventHandler(this.ipodGrid_DragDrop);
            this.ipodGrid.AfterColPosChanged += new Infragistics.Win.UltraWinGrid.AfterColPosChangedEventHandler(this.ipodGrid_AfterColPosChanged);
            this.ipodGrid.AfterRowActivate += new System.EventHandler(this.ipodGrid_AfterRowActivate);
            this.ipodGrid.DragOver += new System.Windows.Forms.DragEventHandler(this.ipodGrid_DragOver);
            this.ipodGrid.DoubleClick += new System.EventHandler(this.ipodGrid_DoubleClick);
            this.ipodGrid.DragEnter += new System.Windows.Forms.DragEventHandler(this.ipodGrid_DragEnter);
            this.ipodGrid.SelectionDrag += new System.ComponentModel.CancelEventHandler(this.ipodGrid_SelectionDrag);
            this.ipodGrid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ipodGrid_KeyDown);
            // 
            // ipodControl
            // 
            this.Controls.Add(this.ipodGrid);
            this.Controls.Add(this.panel1);
            this.Name = "ipodControl";
            this.Size = new System.Drawing.Size(360, 288);
            this.Load += new System.EventHandler(this.ipodControl_Load);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ipodGrid)).EndInit();
            this.ResumeLayout(false);

		}
		
		/// <summary>
		/// Loads icons first so the GroupView items, which use image indexes 1 and 2, find their
		/// pictures.
		/// </summary>
		public void InitializeGrid()
		{
            loadIcons();

            // Starts with the group-by box hidden; the filter button toggles it.
            ipodGrid.DisplayLayout.GroupByBox.Hidden = true;

            ipodGrid.DisplayLayout.BorderStyle = Infragistics.Win.UIElementBorderStyle.None;
            ipodGrid.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
            ipodGrid.DisplayLayout.Override.AllowAddNew = Infragistics.Win.UltraWinGrid.AllowAddNew.No;
            
            
            #region Appearance Settings

            ipodGrid.DisplayLayout.Appearance.BackColor = Color.GhostWhite;

            // Header Appearance
            ipodGrid.DisplayLayout.Override.HeaderAppearance.BackColor = Color.AliceBlue;
            ipodGrid.DisplayLayout.Override.HeaderAppearance.BackColor2 = Color.LightBlue;
            ipodGrid.DisplayLayout.Override.HeaderAppearance.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;
            
            // Row Appearance
            ipodGrid.DisplayLayout.Override.RowAlternateAppearance.BackColor = Color.AliceBlue;
            ipodGrid.DisplayLayout.Override.RowAppearance.BorderColor = Color.GhostWhite;
            ipodGrid.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;

            // Selected Row Appearance
            ipodGrid.DisplayLayout.Override.SelectedRowAppearance.BackColor = Color.AliceBlue;
            ipodGrid.DisplayLayout.Override.SelectedRowAppearance.BackColor2 = Color.LightBlue;
            ipodGrid.DisplayLayout.Override.SelectedRowAppearance.BackGradientStyle = Infragistics.Win.GradientStyle.Vertical;

            // Cell Appearance
            ipodGrid.DisplayLayout.Override.CellAppearance.ForeColor = Color.FromArgb(51, 51, 51);


            #endregion


            // Persist along session only
            ipodGrid.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
            ipodGrid.DisplayLayout.RowConnectorStyle = Infragistics.Win.UltraWinGrid.RowConnectorStyle.Inset;
            // Seeds the column order from the position table held on Mhit.GridData, which
            // RefreshGrid then applies to every binding.
            _htPositions = garrolor.ipod.itunes.record.Mhit.GridData.Position;

		}

		/// <summary>
		/// On the virtual side the eject button is hidden and the filter button moves into its
		/// slot, e.g. eject Left 152 gives filter Left 142.
		/// </summary>
		public void InitializeToolbar()
		{
            if (IsVirtual)
            {
                pbEject.Visible = false;
                pbFilter.Left = (pbEject.Left - 10);
            }
		}


        /// <summary>
        /// Load order sets the indexes: filter 0, songs 1, playlists 2, matching the image indexes
        /// of the two GroupView items. Any exception is swallowed, which may leave the list partly
        /// filled.
        /// </summary>
        private void loadIcons()
        {
            try
            {
                ilIcons.Images.Clear();

                Imagelist.AddEmbeddedResource("virtualipod.Icons.filter.gif", ilIcons);
                Imagelist.AddEmbeddedResource("virtualipod.Icons.songs.gif", ilIcons);
                Imagelist.AddEmbeddedResource("virtualipod.Icons.playlists.gif", ilIcons);
            }
            catch (Exception) { }
        }


        /// <summary>
        /// Resolves this control's database by drive letter; it returns null when the drive has no
        /// entry in the device table.
        /// </summary>
        public Mhbd GetDatabase()
        {
            return (Mhbd)_MainForm.htDevices[(Tag as DeviceInfo).Drive];            
        }


        /// <summary>
        /// Returns the database shown in the opposite control, chosen by this control's
        /// DeviceInfo.IsLeft flag.
        /// </summary>
        public Mhbd GetSecondaryDatabase()
        {
            DeviceInfo info = (Tag as DeviceInfo);
            DeviceInfo infoOther;

            if (info.IsLeft)
                infoOther = (_MainForm.GetRightIPodControl().Tag as DeviceInfo);
            else
                infoOther = (_MainForm.GetLeftIPodControl().Tag as DeviceInfo);

            return (Mhbd)_MainForm.htDevices[infoOther.Drive];
        }


        /// <summary>
        /// Sets the grid caption to "playlist name  -  database" when a playlist is shown, or just
        /// the database text otherwise. If the playlist id no longer resolves, it falls back to the
        /// whole library by zeroing PlaylistID, and the caption stays unchanged until the next
        /// call.
        /// </summary>
        public void UpdateDiskInfo()
        {
            Mhbd mhbd = GetDatabase();
            
            if (mhbd != null)
            {
                if (PlaylistID > 0)
                {
                    Mhyp mhyp = GetDatabase().Database.GetPlaylistById(PlaylistID);

                    if (mhyp != null)
                        ipodGrid.Text = mhyp.ToString().Replace("Playlist - ", "") + "  -  " + mhbd.ToString();
                    else
                        PlaylistID = 0;
                }
                else
                    ipodGrid.Text = mhbd.ToString();

                this.Refresh();
            }
        }

        public void RefreshGrid() { RefreshGrid(null); }
        /// <summary>
        /// With a null list the rows come from the current playlist or the whole library. A
        /// supplied list (duplicates or unique results) is shown as is and treated as a
        /// non-playlist view locally, so the playlist columns stay visible, while the PlaylistID
        /// field itself is left unchanged.
        /// </summary>
        public void RefreshGrid(ArrayList alSongGrid)
        {
            Mhbd mhbd = GetDatabase();
            UpdateDiskInfo();

            uint uiPlaylistID = _PlaylistID;
            int iCurrentActiveRow = ActiveIndex;
            

            if (alSongGrid == null)
            {
                if (uiPlaylistID > 0)
                    alSongGrid = mhbd.Database.GetPlaylistGridData(uiPlaylistID);
                else
                    alSongGrid = mhbd.Database.SongGrid;
            }
            else
                uiPlaylistID = 0;


            if (alSongGrid.Count > 0)
            {
                // Clearing the data source first forces the grid to rebuild its bands for the new
                // list, even when the same list object is passed again.
                ipodGrid.DataSource = null;
                ipodGrid.DataSource = alSongGrid;

                
                // Each key in the position table must exist as a column in the bound rows; the
                // column placed first also becomes the scroll-tip field.
                foreach (string s in _htPositions.Keys)
                {
                    int iPos = (int)_htPositions[s];
                    
                    ipodGrid.DisplayLayout.Bands[0].Columns[s].Header.VisiblePosition = iPos;

                    if (iPos == 0)
                        ipodGrid.DisplayLayout.Bands[0].ScrollTipField = s;
                }

                ipodGrid.DisplayLayout.Bands[0].Columns["ID"].Hidden = true;

                if (uiPlaylistID > 0)
                {
                    ipodGrid.DisplayLayout.Bands[0].Columns["PLID"].Hidden = true;
                    ipodGrid.DisplayLayout.Bands[0].Columns["PLNAME"].Hidden = true;
                }


                // Sizes are in kilobytes, so a value of 4567 displays as "4,567 KB".
                ipodGrid.DisplayLayout.Bands[0].Columns["Size"].Format = "###,###,### KB";


                ipodGrid.DataBind();
                ipodGrid.Rows.Refresh(RefreshRow.ReloadData);


                // Applies a default Artist ascending sort only when the user has no sort in place,
                // so a user's own sort survives refreshes.
                if (ipodGrid.DisplayLayout.Bands[0].SortedColumns.Count == 0)
                    ipodGrid.DisplayLayout.Bands[0].Columns["Artist"].SortIndicator = SortIndicator.Ascending;


                // Length values sort with LengthComparer rather than the default comparison of the
                // cell values.
                foreach (UltraGridColumn c in ipodGrid.DisplayLayout.Bands[0].Columns)
                {
                    if (c.Key.ToLower() == "length")
                        c.SortComparer = new virtualipod.Utils.LengthComparer();
                }

                // Converts the stored one-based index back to a row and clamps it to the row
                // count: with ActiveIndex 120 and 100 rows, row index 99 is activated.
                if (iCurrentActiveRow > 0)
                {
                    if (iCurrentActiveRow > ipodGrid.DisplayLayout.Rows.Count)
                        iCurrentActiveRow = ipodGrid.DisplayLayout.Rows.Count;

                    ipodGrid.DisplayLayout.Rows[iCurrentActiveRow - 1].Activate();
                }
            }
            else
            {
                // An empty list unbinds the grid entirely instead of binding zero rows.
                ipodGrid.DataSource = null;
                ipodGrid.DataBind();
                ipodGrid.Rows.Refresh(RefreshRow.ReloadData);
            }

        }

        /// <summary>
        /// Starting a selection drag puts the grid itself in the drag data, so the receiving
        /// control can read the selected rows from it.
        /// </summary>
        private void ipodGrid_SelectionDrag(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DoDragDrop(ipodGrid, DragDropEffects.Copy);
        }


        /// <summary>
        /// Grid drags are accepted only when they come from another drive, carry ListView data as
        /// well, or drop onto a playlist view, so dropping a library onto itself shows no effect.
        /// Plain ListView drags of playlists are always accepted.
        /// </summary>
        private void ipodGrid_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("Infragistics.Win.UltraWinGrid.UltraGrid") == true)
            {
                Infragistics.Win.UltraWinGrid.UltraGrid uG = (Infragistics.Win.UltraWinGrid.UltraGrid)
                                                                e.Data.GetData("Infragistics.Win.UltraWinGrid.UltraGrid");

                if ((uG.Parent.Tag as DeviceInfo).Drive != (Tag as DeviceInfo).Drive || e.Data.GetDataPresent("System.Windows.Forms.ListView") == true || _PlaylistID > 0)
                    e.Effect = DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent("System.Windows.Forms.ListView") == true)
                e.Effect = DragDropEffects.Copy;

        }

        /// <summary>
        /// Anything that is not a grid is assumed to be the ListView payload, which DragEnter only
        /// allows in that case.
        /// </summary>
        private void ipodGrid_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            if (e.Data.GetDataPresent("Infragistics.Win.UltraWinGrid.UltraGrid") == true)
                PerformTransfer(e.Data.GetData("Infragistics.Win.UltraWinGrid.UltraGrid"));
            else
                PerformTransfer(e.Data.GetData("System.Windows.Forms.ListView"));

        }

        /// <summary>
        /// Grid sources are handed to the main form's queueing logic. For a ListView, each selected
        /// item whose Tag is a uint playlist id has every song pointer of that playlist queued for
        /// transfer from the source database into this one, targeting the current playlist id. Only
        /// the grid path sets the return value; the ListView path leaves it false.
        /// </summary>
        public bool PerformTransfer(object oSource)
        {
            bool bWorked = false;
            Mhbd mhbdDest = GetDatabase();

            if (oSource is Infragistics.Win.UltraWinGrid.UltraGrid)
            {
                Infragistics.Win.UltraWinGrid.UltraGrid uG = (Infragistics.Win.UltraWinGrid.UltraGrid)oSource;
                bWorked = QueueSongsFromSource(uG);
            }
            else
            {
                ListView lv = (ListView)oSource;
                Mhbd mhbd = (Mhbd)_MainForm.htDevices[(lv.Parent.Tag as DeviceInfo).Drive];

                foreach (ListViewItem tItem in lv.SelectedItems)
                {
                    if (tItem.Tag is uint)
                    {
                        uint uiPlaylistID = (uint)tItem.Tag;
                        Mhyp p = mhbd.Database.GetPlaylistById(uiPlaylistID);

                        if (p != null)
                        {
                            // The playlist's song pointers; each one carries the SongID used to
                            // build the transfer request.
                            ArrayList alSongs = p.GetByType(typeof(Mhip));

                            foreach (Mhip tMhip in alSongs)
                            {
                                Mhbd.SongTransferRequest request = new Mhbd.SongTransferRequest(tMhip.SongID, mhbd, _PlaylistID); 
                                mhbdDest.TransferQueue.Enqueue(request);
                            }
                        }
                    }
                }
            }

            return bWorked;
        }


        /// <summary>
        /// Looks up the destination exactly as GetDatabase does and passes the current playlist id,
        /// so songs dropped onto a playlist view are also added to that playlist.
        /// </summary>
        public bool QueueSongsFromSource(Infragistics.Win.UltraWinGrid.UltraGrid ugSource)
        {
            Mhbd mhbdDest = (Mhbd)_MainForm.htDevices[(Tag as DeviceInfo).Drive];
            return _MainForm.QueueSongsFromSource(ugSource, mhbdDest, _PlaylistID);
        }



        private void ipodGrid_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {


        }

        /// <summary>
        /// Choosing the "playlists" item shows the sibling at index 1 of the parent's controls and
        /// hides this one; this relies on the playlist view being at that index.
        /// </summary>
        private void gvOptions_GroupViewItemSelected(object sender, System.EventArgs e)
        {
            GroupView gv = (GroupView)sender;
            GroupViewItem gvSelected = gv.GroupViewItems[gv.SelectedItem];

            if (gvSelected != null && gvSelected.Tag.ToString() == "playlists")
            {
                Parent.Controls[1].Visible = true;
                Visible = false;
            }
        }


        private void ipodControl_Load(object sender, System.EventArgs e)
        {

        }

        private void pbFilter_Click(object sender, System.EventArgs e)
        {
            // Toggles the group-by box that acts as the advanced filter.
            ipodGrid.DisplayLayout.GroupByBox.Hidden = !ipodGrid.DisplayLayout.GroupByBox.Hidden;
        }


        private void pbSelectAll_Click(object sender, System.EventArgs e)
        {
            SelectAll();
        }

        /// <summary>
        /// When the last row is already selected, it makes the first row active, selects all rows
        /// and then unselects the first row. Otherwise it toggles the first row's selection and
        /// then extends the selection to all rows. The count is reported only when no column is
        /// grouped.
        /// </summary>
        private void SelectAll()
        {
            if (ipodGrid.Rows.Count > 0)
            {
                if (ipodGrid.Rows[ipodGrid.Rows.Count - 1].Selected == true)
                {
                    ipodGrid.ActiveRow = ipodGrid.Rows[0];
                    ipodGrid.PerformAction(UltraGridAction.SelectAllRows);

                    ipodGrid.Rows[0].Selected = false;
                }
                else
                { 
                    ipodGrid.ActiveRow = ipodGrid.Rows[0];
                    ipodGrid.PerformAction(UltraGridAction.ToggleRowSelection);
                    ipodGrid.PerformAction(UltraGridAction.SelectAllRows, true, false);
                }

                bool bGroupBy = false;
                foreach (UltraGridColumn c in ipodGrid.Rows[0].Band.Columns)
                {
                    if (c.IsGroupByColumn == true)
                    {
                        bGroupBy = true;
                        break;
                    }
                }

                if (bGroupBy == false)
                    _MainForm.infoPanel.SetStatus("" + ipodGrid.Selected.Rows.Count + " Songs Selected");
            }
        }



        /// <summary>
        /// Acts only on the column shown first. It selects every row whose text in that column
        /// equals the active row's text, ignoring case.
        /// </summary>
        private void SelectSimilar()
        {
            foreach (UltraGridColumn ugc in ipodGrid.DisplayLayout.Bands[0].Columns)
            {
                if (ugc.Header.VisiblePosition == 0)
                {
                    #region Select Similar

                    // When that column is sorted, matching rows are contiguous, so the scan can
                    // stop at the first mismatch after a match.
                    bool bIsSorted = (ipodGrid.Rows.Count > 0 ? ipodGrid.Rows[0].Band.SortedColumns.Contains(ugc) : false);
                    // Without an active row nothing is selected. The comparison is case-insensitive.
                    if (ipodGrid.ActiveRow == null)
                        return;
                    string sCurrentValue = ipodGrid.ActiveRow.GetCellText(ugc);
                    string s = sCurrentValue.ToLower();


                    // Clears the previous selection so only the matching rows remain selected.
                    foreach (UltraGridRow ugr in ipodGrid.Rows)
                        ugr.Selected = false;


                    int iSelected = 0;
                    bool bFound = false;

                    for (int i = 0; i < ipodGrid.Rows.Count; i++)
                    {
                        if (ipodGrid.Rows[i].GetCellText(ugc).ToLower() == s)
                        {
                            ipodGrid.Rows[i].Selected = true;
                            iSelected++;
                            bFound = true;
                        }
                        else if (bIsSorted == true)
                        {
                            if (bFound == true)
                                break;
                        }
                    }

                    _MainForm.infoPanel.SetStatus("" + iSelected + " Songs Selected Matching\n\"" + sCurrentValue + "\"");
                    #endregion

                }
            }
        }


        private void ipodGrid_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {

        }

        /// <summary>
        /// Dispatches keys in priority order: space plays the selection unless a type-ahead word is
        /// still being typed, then Ctrl+Left and Ctrl+Right transfer, Ctrl+Shift+A selects similar,
        /// Ctrl+A selects all and Delete deletes. Any other letter, digit or space extends the
        /// type-ahead search.
        /// </summary>
        private void ipodGrid_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

            string s = e.KeyCode.ToString().ToLower();


            // Within 1.5 seconds of a type-ahead key, space becomes part of the search text
            // instead of starting playback.
            if (_sSearchString.Length == 0 || _dtLastKeyDown.AddSeconds(1.5) < DateTime.Now)
            {
                if (s == "space" && CanPlay())
                {
                    PlaySong();
                    e.Handled = true;
                    return;
                }
            }


            if (s == "left" && e.Control == true)
            {
                _MainForm.TransferLeft();
                e.Handled = true;
                return;
            }

            if (s == "right" && e.Control == true)
            {
                _MainForm.TransferRight();
                e.Handled = true;
                return;
            }

            // Checked before plain Ctrl+A, because that test would also match when Shift is held.
            if (s == "a" && e.Shift == true && e.Control == true)
            {
                SelectSimilar();
                return;
            }

            if (s == "a" && e.Control == true)
            {
                SelectAll();
                return;
            }

            if (s == "delete")
            {
                DeleteSelection();
                return;
            }


            string sSearchKeys = "abcdefghijklmnopqrstuvwxyz1234567890";


            // Top-row digit keys are named like "D5"; lowercased to "d5" and stripped of the d,
            // this gives "5". Letter keys have one-character names and are unaffected.
            if (s.Length == 2) s = s.Replace("d", "");


            if (sSearchKeys.IndexOf(s) > -1 || s == "space")
            {
                if (_dtLastKeyDown.AddSeconds(1.5) < DateTime.Now)
                    _sSearchString = "";

                s = s.Replace("space", " ");
                _sSearchString += s;
                _dtLastKeyDown = DateTime.Now;

                // Type-ahead selects only one row: the first whose leading-column text starts with
                // the buffer, e.g. typing "b","e" within 1.5 s finds the first title starting with
                // "be".
                ipodGrid.Selected.Rows.Clear();

                foreach (UltraGridColumn ugc in ipodGrid.DisplayLayout.Bands[0].Columns)
                {
                    if (ugc.Header.VisiblePosition == 0)
                    {
                        for (int i = 0; i < ipodGrid.Rows.Count; i++)
                        {
                            if (ipodGrid.Rows[i].GetCellText(ugc).ToLower().StartsWith(_sSearchString))
                            {
                                ipodGrid.Rows[i].Activate();
                                ipodGrid.Rows[i].Selected = true;
                                break;
                            }
                        }
                    }
                }
            }

        }

        private void pbBackup_Click(object sender, System.EventArgs e)
        {
            Data.BackupDatabase(GetDatabase(), _MainForm);
        }

        /// <summary>
        /// After a successful restore the database is reopened from its path and marked dirty.
        /// </summary>
        private void pbRestore_Click(object sender, System.EventArgs e)
        {
            // Holding Shift while clicking restores from the master backup.
            bool bFromMasterBackup = ((ModifierKeys & Keys.Shift) != 0);


            if (Data.RestoreDatabase(GetDatabase(), _MainForm, bFromMasterBackup) == true)
            {
                Mhbd mhbd = GetDatabase();
                mhbd.Open(mhbd.Path);
                mhbd.IsDirty = true;
            }

        }


        /// <summary>
        /// Resets the switcher to Songs whenever visibility changes, so returning from the playlist
        /// view does not leave Playlists selected.
        /// </summary>
        private void gvOptions_VisibleChanged(object sender, System.EventArgs e)
        {
            gvOptions.SelectedItem = 0;
        }

        private void miDelete_Click(object sender, System.EventArgs e)
        {
            DeleteSelection();
        }

        /// <summary>
        /// Inside a playlist, rows are only unlinked from it through pointer deletion requests,
        /// with no prompt. In the library view the user must confirm, and the songs are queued for
        /// full deletion. Returns whether the deletion went ahead; nothing is removed here, only
        /// queued.
        /// </summary>
        private bool DeleteSelection()
        {
            bool bDelete = true;
            bool bPlaylist = _PlaylistID != 0;

            if (!bPlaylist)
                bDelete = OKCancelDialog.ShowMessage("Are you completely sure?", "This will physically remove all traces of the selected songs from your iPod!\n\nDo you wish to continue?", _MainForm) == DialogResult.OK;

            if (bDelete)
            {
                ArrayList alSongs = new ArrayList();

                SelectedRowsCollection src = ipodGrid.Selected.Rows;
                // A selected row may stand for several songs; GetInnerSongs adds every song id it
                // contains to the list.
                foreach (object o in src)
                    main.GetInnerSongs(o, ref alSongs);


                if (src.Count > 0)
                {
                    Mhbd mhbd = GetDatabase();

                    foreach (int i in alSongs)
                    {
                        if (bPlaylist)
                            mhbd.TransferQueue.Enqueue(new Mhbd.PointerDeletionRequest(_PlaylistID, i));
                        else
                            mhbd.TransferQueue.Enqueue(new Mhbd.SongDeletionRequest(i));
                    }
                }
            }


            return bDelete;
        }

        /// <summary>
        /// Ejects by drive spec built from the first character of the database path, e.g.
        /// "E:\iPod_Control" gives "E:".
        /// </summary>
        private void pbEject_Click(object sender, System.EventArgs e)
        {
            Mhbd mhbd = GetDatabase();
            _MainForm.infoPanel.SetStatus("Ejecting \"" + mhbd.DeviceName + "\"...");

            if (virtualipod.Utils.Device.Eject(mhbd.Path.Substring(0, 1) + ":") == true)
                _MainForm.infoPanel.SetStatus("Ejected Device Successfully!");
            else
                _MainForm.infoPanel.SetStatus("Device Failed to Eject!");
        }

        /// <summary>
        /// A song is listed only from the second time its hash is seen, so a hash shared by three
        /// songs adds two rows and the first copy stays out of the results.
        /// </summary>
        private void miDuplicates_Click(object sender, System.EventArgs e)
        {
            Mhbd mhbd = GetDatabase();
            ArrayList alDupes = new ArrayList();
            ArrayList alSeen = new ArrayList();

            DateTime dt = DateTime.Now;

            foreach (Mhit tMhit in mhbd.Database.Songs)
            {
                if (mhbd.Database.DuplicateSongsByHash.Contains(tMhit.HashKey))
                {
                    if (alSeen.Contains(tMhit.HashKey))
                        alDupes.Add(mhbd.Database.GetSongGridData(tMhit));

                    alSeen.Add(tMhit.HashKey);
                }

                // Yields to the message loop at most every half second, so the window keeps
                // repainting during long scans.
                if (dt.AddSeconds(0.5) < DateTime.Now)
                {
                    Application.DoEvents();
                    dt = DateTime.Now;
                }
            }


            if (alDupes.Count > 0)
            {
                _MainForm.infoPanel.SetStatus("" + alDupes.Count + " Duplicate Songs Found!");
                // RefreshGrid sets its own caption first; the results caption and Title sort are
                // applied after it so they are not overwritten.
                RefreshGrid(alDupes);

                ipodGrid.Text = "Duplicate Songs (" + alDupes.Count + ")  -  " + mhbd.ToString();
                ipodGrid.DisplayLayout.Bands[0].Columns["Title"].SortIndicator = SortIndicator.Ascending;
            }
            else
                _MainForm.infoPanel.SetStatus("No Duplicate Songs Found!");
        }

        /// <summary>
        /// Leaves the playlist view and rebinds the whole library.
        /// </summary>
        private void miShowAll_Click(object sender, System.EventArgs e)
        {
            PlaylistID = 0;
            RefreshGrid();
        }

        /// <summary>
        /// Reads back the position of every tracked column and swaps in a new table, so the next
        /// rebind keeps the user's order and the first column again becomes the scroll-tip field.
        /// </summary>
        private void ipodGrid_AfterColPosChanged(object sender, Infragistics.Win.UltraWinGrid.AfterColPosChangedEventArgs e)
        {
            Hashtable htPositions = new Hashtable();
            int iPos;
            

            foreach (string c in _htPositions.Keys)
            {
                iPos = ipodGrid.DisplayLayout.Bands[0].Columns[c].Header.VisiblePosition;
                htPositions[c] = iPos;

                if (iPos == 0)
                    ipodGrid.DisplayLayout.Bands[0].ScrollTipField = c;
            }

            _htPositions = htPositions;
        }

        private void ipodGrid_AfterRowActivate(object sender, System.EventArgs e)
        {
            // The stored index is what RefreshGrid uses to reactivate a row after rebinding; it
            // counts from 1 there, so that 0 means no row.
            ActiveIndex = ipodGrid.ActiveRow.Index + 1;
        }

        private void miSelectAll_Click(object sender, System.EventArgs e)
        {
            SelectAll();
        }

        private void miSimilarSongs_Click(object sender, System.EventArgs e)
        {
            SelectSimilar();
        }

        /// <summary>
        /// Two scans share one progress bar, sized for song count plus folder count: database songs
        /// whose file is missing, then files in the music subfolders that no song refers to. On
        /// confirmation, stray files are deleted at once and missing songs are queued for deletion.
        /// </summary>
        private void miUnlinked_Click(object sender, System.EventArgs e)
        {
            Mhbd mhbd = GetDatabase();

            ArrayList alUnlinkedSongs = new ArrayList();
            ArrayList alUnlinkedFiles = new ArrayList();
            long lUnlinkedFileSize = 0;

            _MainForm.infoPanel.SetStatus("Checking \"" + mhbd.DeviceName + "\" for Unlinked Songs...");


            string[] sFolders = System.IO.Directory.GetDirectories(mhbd.MusicPath);
            _MainForm.infoPanel.SetProgressMax(sFolders.Length + mhbd.Database.Songs.Count);
            DateTime dt = DateTime.Now;
            


            foreach (Mhit mhit in mhbd.Database.Songs)
            {
                if (!System.IO.File.Exists(mhit.PhysicalPath))
                    alUnlinkedSongs.Add(mhit.UniqueSongId);

                _MainForm.infoPanel.IncrementProgress();


                if (dt.AddSeconds(0.5) < DateTime.Now)
                {
                    Application.DoEvents();
                    dt = DateTime.Now;
                }
            }


            string[] sFiles;
            System.IO.FileInfo fi;

            foreach (string sFolder in sFolders)
            {
                sFiles = System.IO.Directory.GetFiles(sFolder, "*.*");

                foreach (string sFile in sFiles)
                {
                    // The file path as returned by GetFiles must match the key form used in
                    // SongsByFile for the file to count as linked.
                    if (!mhbd.Database.SongsByFile.ContainsKey(sFile))
                    {
                        alUnlinkedFiles.Add(sFile);

                        fi = new System.IO.FileInfo(sFile);
                        lUnlinkedFileSize += fi.Length;
                    }
                }

                _MainForm.infoPanel.IncrementProgress();


                if (dt.AddSeconds(0.5) < DateTime.Now)
                {
                    Application.DoEvents();
                    dt = DateTime.Now;
                }
            }

            _MainForm.infoPanel.ResetProgress();


            int iResultCount = alUnlinkedSongs.Count + alUnlinkedFiles.Count;


            if (iResultCount > 0)
            {
                // Integer division happens before the double conversion, so 5,767,168 bytes gives
                // 5632 KB and then 5 MB, not 5.5.
                double dUnlinkedFileSize = (lUnlinkedFileSize / 1024 / 1024);

                if (OKCancelDialog.ShowMessage("Search Results", "" + iResultCount + " unlinked songs totaling " + dUnlinkedFileSize + "MB where found on your iPod!\n\nDo you wish to free this space?", _MainForm) == DialogResult.OK)
                {
                    Application.DoEvents();

                    foreach (string s in alUnlinkedFiles)
                        System.IO.File.Delete(s);

                    foreach (int i in alUnlinkedSongs)
                        mhbd.TransferQueue.Enqueue(new Mhbd.SongDeletionRequest(i));
                }
            }
            else _MainForm.infoPanel.SetStatus("No Unlinked Songs Found!");

        }

        private void miQueue_Click(object sender, System.EventArgs e)
        {
            PlaySong();
        }

        /// <summary>
        /// Playback needs the Media Player registry key to exist and at least one selected row.
        /// </summary>
        private bool CanPlay()
        {
            bool bRetVal = false;


            RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\MediaPlayer");

            if (rk != null && ipodGrid.Selected.Rows.Count > 0)
                bRetVal = true;

            if (rk != null)
                rk.Close();


            return bRetVal;
        }

        /// <summary>
        /// Launches wmplayer.exe from Media Player's registered install directory with the first
        /// selected row's file path in quotes, found through the hidden ID column. Any failure is
        /// swallowed and returns false.
        /// </summary>
        private bool PlaySong()
        {
            bool bRetVal = false;

            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\MediaPlayer");

                if (rk != null)
                {
                    string sPath = rk.GetValue("Installation Directory") as string;
                    rk.Close();
                    sPath += ("\\wmplayer.exe");


                    if (ipodGrid.Selected.Rows.Count > 0)
                    {
                        UltraGridRow row = ipodGrid.Selected.Rows[0];
                        int songId = System.Convert.ToInt32(row.Cells["ID"].Value);

                        Mhit mhit = GetDatabase().Database.SongsById[songId] as Mhit;

                        Process.Start(sPath, "\"" + mhit.PhysicalPath + "\"");
                        bRetVal = true;
                    }
                }
            }
            catch (Exception) { }

            return bRetVal;
        }

        /// <summary>
        /// When at most one row is selected, a left press and release is sent at the cursor, so
        /// right-clicking a row selects it before the menu acts. lParam packs y in the high word
        /// and x in the low: point (30,100) gives 100*65536+30 = 6553630.
        /// </summary>
        private void cmGridMenu_Popup(object sender, System.EventArgs e)
        {
            if (ipodGrid.Selected.Rows.Count <= 1)
            {
                const int WM_LBUTTONDOWN = 0x0201;
                const int WM_LBUTTONUP = 0x0202;

                System.Drawing.Point p = ipodGrid.PointToClient(Cursor.Position);
                SendMessage(ipodGrid.Handle, WM_LBUTTONDOWN, 0, p.Y * 0x10000 + p.X);
                SendMessage(ipodGrid.Handle, WM_LBUTTONUP, 0, p.Y * 0x10000 + p.X);
            }

            // Play is enabled on each popup according to the selection made just above.
            miQueue.Enabled = CanPlay();
        }


        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern void SendMessage(
               IntPtr hWnd,             // Handle to the window in Whose procedure the message is to be sent.
               int Msg,				   // Specifies the message to be sent.
               int wParam,				// Specifies additional message-specific information
               int lParam				// Specifies additional message-specific information
             );


        /// <summary>
        /// Double-clicks within 18 pixels of the right or bottom edge are ignored; anywhere else
        /// they play the selection.
        /// </summary>
        private void ipodGrid_DoubleClick(object sender, System.EventArgs e)
        {
            if (ipodGrid.PointToClient(Cursor.Position).X < ipodGrid.Width - 18 &&
                ipodGrid.PointToClient(Cursor.Position).Y < ipodGrid.Height - 18)
            {
                PlaySong();
            }
	
        }

        /// <summary>
        /// Lists songs on this device whose hash does not appear on the device in the other
        /// control, then shows them as a result view. When both controls share the same database
        /// path, it only explains the option. Any exception resets progress and reports failure.
        /// </summary>
        private void miUnique_Click(object sender, System.EventArgs e)
        {
            try
            {
                ArrayList alUnique = new ArrayList();
                Mhbd mhbd = GetDatabase();
                Mhbd mhbdOther = GetSecondaryDatabase();

                if (mhbd.Path != mhbdOther.Path)
                {
                    _MainForm.infoPanel.SetStatus("Checking \"" + mhbd.DeviceName + "\" for Unique Songs...");
                    _MainForm.infoPanel.SetProgressMax(mhbd.Database.Songs.Count);
                    DateTime dt = DateTime.Now;



                    foreach (Mhit tMhit in mhbd.Database.Songs)
                    {
                        if (!mhbdOther.Database.SongsByHash.Contains(tMhit.HashKey))
                            alUnique.Add(mhbd.Database.GetSongGridData(tMhit));

                        _MainForm.infoPanel.IncrementProgress();


                        if (dt.AddSeconds(0.5) < DateTime.Now)
                        {
                            Application.DoEvents();
                            dt = DateTime.Now;
                        }
                    }

                    _MainForm.infoPanel.ResetProgress();


                    if (alUnique.Count > 0)
                    {
                        _MainForm.infoPanel.SetStatus("" + alUnique.Count + " Unique Songs Found!");
                        RefreshGrid(alUnique);

                        ipodGrid.Text = "Unique Songs (" + alUnique.Count + ")  -  " + mhbd.ToString();
                        ipodGrid.DisplayLayout.Bands[0].Columns["Title"].SortIndicator = SortIndicator.Ascending;
                    }
                    else
                        _MainForm.infoPanel.SetStatus("No Unique Songs Found!");
                }
                else
                    _MainForm.infoPanel.SetStatus("This option compares an iPod and a vPod and\ndisplays songs which appear\non one but not the other.");
            }
            catch (Exception)
            {
                _MainForm.infoPanel.ResetProgress();
                _MainForm.infoPanel.SetStatus("Unable to check for Unique Songs!");
            }
        }
        #endregion

	}
}
