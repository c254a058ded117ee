/*
 * Lists the playlists of one device's database and lets the user create, rename, delete and fill
 * them, and switch to the song grid. The device comes from the DeviceInfo in this control's Tag,
 * whose Drive keys the main form's htDevices table, so Tag must be set before any method that
 * calls GetDatabase. Most edits are not applied on the spot but queued as requests on the
 * database's TransferQueue (song transfers, deletions, saves), while new playlists and renames
 * change the database directly. Drops from a grid or from another device's playlist list pass
 * through DragEnter, DragOver and DragDrop into PerformTransfer. Showing songs hides this control
 * and shows the ipodControl at index 0 of the parent's Controls.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using Infragistics.Win.UltraWinStatusBar;
using Infragistics.Win.UltraWinGrid;
using Syncfusion.Windows.Forms.Tools;
using Microsoft.Win32;
using virtualipod.Utils;

namespace virtualipod.UserControls
{
    /// <summary>
    /// Summary description for playlistControl.
    /// </summary>
    public class playlistControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Owns the image lists and tooltip created with it, and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Set only by the two-argument constructor, and the parameterless one leaves it null.
        /// GetDatabase, transfers, status messages and key shortcuts all go through it.
        /// </summary>
        private main _MainForm = null;
        /// <summary>
        /// Compared case-insensitively with "right" and "left". Any other value makes both
        /// IsVirtual and IsIPod false.
        /// </summary>
        private string _Position = "";

        public bool IsVirtual
        {
            // For example "Right" gives true here and false in IsIPod.
            get { return _Position.ToLower() == "right"; }
        }

        public bool IsIPod
        {
            get { return _Position.ToLower() == "left"; }
        }
        private System.Windows.Forms.ImageList ilIcons;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolTip ToolTip;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.PictureBox pbEject;
        private System.Windows.Forms.PictureBox pbRestore;
        private System.Windows.Forms.PictureBox pbBackup;
        private System.Windows.Forms.Panel pnlStatus;
        public System.Windows.Forms.ListView lvPlaylists;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ImageList ilView;
        private System.Windows.Forms.ContextMenu cmViewMenu;
        private System.Windows.Forms.MenuItem miDeletePlaylist;
        private Syncfusion.Windows.Forms.Tools.GroupView gvOptions;
        private System.Windows.Forms.ImageList ilViewSm;
        private System.Windows.Forms.MenuItem miEditName;
        private System.Windows.Forms.MenuItem miPhysicalDelete;
        private System.Windows.Forms.MenuItem menuItem1;

        /* - Class Constructors - */

        public playlistControl() { 
            InitializeComponent(); 
        }

        public playlistControl(main MainForm, string Position) {
            // InitializeComponent must run first so the image lists and pbEject exist before icons
            // load and the toolbar is adjusted.
            InitializeComponent();
            _Position = Position;
            _MainForm = MainForm;
            InitializeViewer();
            InitializeToolbar();
        }

        /* - Class Initialization Methods - */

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

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(playlistControl));
            this.cmViewMenu = new System.Windows.Forms.ContextMenu();
            this.miEditName = new System.Windows.Forms.MenuItem();
            this.miDeletePlaylist = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.miPhysicalDelete = new System.Windows.Forms.MenuItem();
            this.ilIcons = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.gvOptions = new Syncfusion.Windows.Forms.Tools.GroupView();
            this.panel2 = new System.Windows.Forms.Panel();
            this.pbEject = new System.Windows.Forms.PictureBox();
            this.pbRestore = new System.Windows.Forms.PictureBox();
            this.pbBackup = new System.Windows.Forms.PictureBox();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.pnlStatus = new System.Windows.Forms.Panel();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lvPlaylists = new System.Windows.Forms.ListView();
            this.ilView = new System.Windows.Forms.ImageList(this.components);
            this.ilViewSm = new System.Windows.Forms.ImageList(this.components);
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.pnlStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmViewMenu
            // 
            this.cmViewMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miEditName,
            this.miDeletePlaylist,
            this.menuItem1,
            this.miPhysicalDelete});
            // 
            // miEditName
            // 
            this.miEditName.Index = 0;
            this.miEditName.Shortcut = System.Windows.Forms.Shortcut.CtrlE;
            this.miEditName.Text = "&Edit Playlist Name";
            this.miEditName.Click += new System.EventHandler(this.miEditName_Click);
            // 
            // miDeletePlaylist
            // 
            this.miDeletePlaylist.Index = 1;
            this.miDeletePlaylist.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.miDeletePlaylist.Text = "&Delete Playlist";
            this.miDeletePlaylist.Click += new System.EventHandler(this.miDeletePlaylist_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";
            // 
            // miPhysicalDelete
            // 
            this.miPhysicalDelete.Index = 3;
            this.miPhysicalDelete.Shortcut = System.Windows.Forms.Shortcut.CtrlShiftP;
            this.miPhysicalDelete.ShowShortcut = false;
            this.miPhysicalDelete.Text = "&Physically Delete Playlist";
            this.miPhysicalDelete.Click += new System.EventHandler(this.miPhysicalDelete_Click);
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
            this.gvOptions.TabIndex = 11;
            this.gvOptions.TextSpacing = 10;
            this.gvOptions.TextWrap = true;
            this.gvOptions.ThemesEnabled = true;
            this.gvOptions.GroupViewItemSelected += new System.EventHandler(this.gvOptions_GroupViewItemSelected);
            this.gvOptions.DragOver += new System.Windows.Forms.DragEventHandler(this.gvOptions_DragOver);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.pbEject);
            this.panel2.Controls.Add(this.pbRestore);
            this.panel2.Controls.Add(this.pbBackup);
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
            this.pbEject.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbEject.TabIndex = 12;
            this.pbEject.TabStop = false;
            this.ToolTip.SetToolTip(this.pbEject, "Eject iPod");
            this.pbEject.Click += new System.EventHandler(this.pbEject_Click);
            // 
            // pbRestore
            // 
            this.pbRestore.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pbRestore.Image = ((System.Drawing.Image)(resources.GetObject("pbRestore.Image")));
            this.pbRestore.Location = new System.Drawing.Point(110, 4);
            this.pbRestore.Name = "pbRestore";
            this.pbRestore.Size = new System.Drawing.Size(32, 32);
            this.pbRestore.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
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
            this.pbBackup.Location = new System.Drawing.Point(62, 4);
            this.pbBackup.Name = "pbBackup";
            this.pbBackup.Size = new System.Drawing.Size(32, 32);
            this.pbBackup.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbBackup.TabIndex = 9;
            this.pbBackup.TabStop = false;
            this.ToolTip.SetToolTip(this.pbBackup, "Backup iPod Database");
            this.pbBackup.Visible = false;
            this.pbBackup.Click += new System.EventHandler(this.pbBackup_Click);
            // 
            // pnlStatus
            // 
            this.pnlStatus.Controls.Add(this.lblStatus);
            this.pnlStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.pnlStatus.Location = new System.Drawing.Point(0, 40);
            this.pnlStatus.Name = "pnlStatus";
            this.pnlStatus.Size = new System.Drawing.Size(360, 20);
            this.pnlStatus.TabIndex = 11;
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.Color.Gainsboro;
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblStatus.Location = new System.Drawing.Point(0, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(360, 20);
            this.lblStatus.TabIndex = 0;
            this.lblStatus.Text = "Status";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lvPlaylists
            // 
            this.lvPlaylists.Activation = System.Windows.Forms.ItemActivation.TwoClick;
            this.lvPlaylists.AllowDrop = true;
            this.lvPlaylists.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvPlaylists.ContextMenu = this.cmViewMenu;
            this.lvPlaylists.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.lvPlaylists.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvPlaylists.HideSelection = false;
            this.lvPlaylists.LargeImageList = this.ilView;
            this.lvPlaylists.Location = new System.Drawing.Point(0, 60);
            this.lvPlaylists.Name = "lvPlaylists";
            this.lvPlaylists.Size = new System.Drawing.Size(360, 228);
            this.lvPlaylists.SmallImageList = this.ilViewSm;
            this.lvPlaylists.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvPlaylists.TabIndex = 12;
            this.lvPlaylists.View = System.Windows.Forms.View.List;
            this.lvPlaylists.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lvPlaylists_KeyDown);
            this.lvPlaylists.DoubleClick += new System.EventHandler(this.lvPlaylists_DoubleClick);
            this.lvPlaylists.DragOver += new System.Windows.Forms.DragEventHandler(this.lvPlaylists_DragOver);
            this.lvPlaylists.DragDrop += new System.Windows.Forms.DragEventHandler(this.lvPlaylists_DragDrop);
            this.lvPlaylists.DragEnter += new System.Windows.Forms.DragEventHandler(this.lvPlaylists_DragEnter);
            this.lvPlaylists.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.lvPlaylists_ItemDrag);
            // 
            // ilView
            // 
            this.ilView.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.ilView.ImageSize = new System.Drawing.Size(32, 32);
            this.ilView.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // ilViewSm
            // 
            this.ilViewSm.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
            this.ilViewSm.ImageSize = new System.Drawing.Size(24, 24);
            this.ilViewSm.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // playlistControl
            // 
            this.Controls.Add(this.lvPlaylists);
            this.Controls.Add(this.pnlStatus);
            this.Controls.Add(this.panel1);
            this.Name = "playlistControl";
            this.Size = new System.Drawing.Size(360, 288);
            this.VisibleChanged += new System.EventHandler(this.playlistControl_VisibleChanged);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.pnlStatus.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
        /* - Panel Initialize Methods - */

        /// <summary>
        ///     Initialize the contents of the player panel
        /// </summary>
        public void InitializeViewer() {
            loadIcons();
        }

        /// <summary>
        ///     Initialize the icons on the toolbar based on the type of device (iPod or Virtual)
        ///     that corresponds to this panel.
        /// </summary>
        public void InitializeToolbar() {
            // Only the virtual side hides the eject button. The backup and restore buttons stay
            // hidden on both sides, as the designer set them.
            if (IsVirtual)
                pbEject.Visible = false;
        }

        private void loadIcons()
        {
            try
            { 
                // Clearing first keeps the indices fixed: filter 0, songs 1, playlists 2, which
                // match the image indices given to the Songs and Playlists group items.
                ilIcons.Images.Clear();
                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.filter.gif", ilIcons);
                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.songs.gif", ilIcons);
                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.playlists.gif", ilIcons);

                // Add order sets the list view image indices: folder-add is 0 for the Add New item
                // and cd-music is 1 for playlists. The small list repeats the same order.
                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.folderadd.gif", ilView);
                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.cdmusic.gif", ilView);

                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.folderaddsm.gif", ilViewSm);
                Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.cdmusicsm.gif", ilViewSm);
            }
            catch (Exception) { }
        }

        public garrolor.ipod.itunes.record.Mhbd GetDatabase()
        {
            // A Hashtable indexer returns null for a drive that is not present, and UpdateDiskInfo
            // checks for that.
            return (garrolor.ipod.itunes.record.Mhbd)_MainForm.htDevices[(this.Tag as DeviceInfo).Drive];
        }

        public void UpdateDiskInfo()
        {
            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();
            if (data != null) {
                // The label shows whatever the database's ToString produces.
                lblStatus.Text = data.ToString();
            }
        }

        /// <summary>
        ///     Refresh the list of playlists shown for the device
        /// </summary>
        public void RefreshViewer() {
            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();
            UpdateDiskInfo();

            // Unlike UpdateDiskInfo, this goes on without a null check on data.
            ArrayList alPlaylists = data.Database.Playlists;
            lvPlaylists.Items.Clear();

            if (alPlaylists.Count > 0) {
                ArrayList keymap = new ArrayList();
                foreach (garrolor.ipod.itunes.record.Mhyp lst in alPlaylists) {

                    // Skips hidden playlists and any playlist whose title equals the device name.
                    if (lst.Hidden || lst.Title == data.DeviceName)
                        continue;

                    // keymap removes duplicate IDs, so only the first playlist with a given ID is
                    // listed. For IDs 5, 7, 5, two items appear.
                    if (!keymap.Contains(lst.PlaylistID)) {
                        keymap.Add(lst.PlaylistID);
                        // Text shows the title and song count, for example "Rock (12)", with image
                        // index 1.
                        ListViewItem lviPlaylist = new ListViewItem(lst.Title + " (" + lst.NumberOfSongs + ")", 1);
                        // Other handlers recognise real playlists by a Tag that is a uint, and
                        // unbox it as the playlist ID.
                        lviPlaylist.Tag = lst.PlaylistID;
                        lvPlaylists.Items.Add(lviPlaylist);
                    }
                }
            }

            // The Add New entry is appended after every rebuild, even when there are no playlists.
            // Its string Tag "addnew" sets it apart from real playlists.
            ListViewItem lviAddNew = new ListViewItem(" Add New Playlist", 0);
            lviAddNew.Tag = "addnew";
            lvPlaylists.Items.Add(lviAddNew);
        }

        private void lvPlaylists_DragEnter(object sender, System.Windows.Forms.DragEventArgs e) {
                // && binds tighter than ||, so this accepts a ListView from a different drive, or
                // any grid. A same-drive list drag leaves Effect unchanged and is refused.
                if (e.Data.GetDataPresent("System.Windows.Forms.ListView") &&
                ((e.Data.GetData("System.Windows.Forms.ListView") as ListView).Parent.Tag as DeviceInfo).Drive != (this.Tag as DeviceInfo).Drive || 
                e.Data.GetDataPresent("Infragistics.Win.UltraWinGrid.UltraGrid")) { 

                e.Effect = DragDropEffects.Copy;
            }
        }

        private void lvPlaylists_DragDrop(object sender, System.Windows.Forms.DragEventArgs e) {
            // A grid in the data wins over a list view. Without a grid, the drop is treated as a
            // list view drag.
            if (e.Data.GetDataPresent("Infragistics.Win.UltraWinGrid.UltraGrid")) {
                PerformTransfer(e.Data.GetData("Infragistics.Win.UltraWinGrid.UltraGrid"));
                return;
            }
            PerformTransfer(e.Data.GetData("System.Windows.Forms.ListView"));
        }

        /// <summary>
        /// Queues songs from the dropped source into the selected target playlists. isSuccess is
        /// never changed, so the method returns true on every path.
        /// </summary>
        public bool PerformTransfer(object oSource) {

            bool isSuccess = true;

            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();

            if (oSource is UltraGrid) {

                UltraGrid ug = (UltraGrid)oSource;

                // With no target selected, a grid drop goes to Add New, so the user is asked for a
                // new playlist name.
                if (lvPlaylists.SelectedItems.Count == 0) {
                    foreach (ListViewItem lvi in lvPlaylists.Items) {
                        if (lvi.Tag.ToString() == "addnew") {
                            lvi.Selected = true;
                            break;
                        }
                    }
                }

                // Every selected target gets its own copy of the queued songs from the grid.
                foreach (ListViewItem lvidx in lvPlaylists.SelectedItems) {
                    uint idPlaylist = 0;
                    if (lvidx.Tag.ToString() == "addnew") {

                        NewPlaylistDialog xDialog = new NewPlaylistDialog();
                        if (xDialog.ShowDialog() == DialogResult.OK) {
                            // Repainting and pumping messages clears the closed dialog from the
                            // screen before the work starts.
                            _MainForm.Refresh();
                            System.Windows.Forms.Application.DoEvents();
                            string pname = xDialog.tbPlaylistName.Text.Trim();
                            if (pname.Length > 0) {
                                // idPlaylist stays 0 if the dialog is cancelled or the name is
                                // blank, and the check below then skips queuing.
                                idPlaylist = data.AddPlaylist(pname);
                            }
                        }
                        xDialog.Dispose();
                    }
                    else {
                        idPlaylist = (uint)lvidx.Tag;
                    }

                    if (idPlaylist > 0)                
                        _MainForm.QueueSongsFromSource(ug, data, idPlaylist);
                }
            }
            else {

                ListView lv = (ListView)oSource;
                // The source database is found the same way as GetDatabase, but through the
                // dragged list view's parent's DeviceInfo.
                garrolor.ipod.itunes.record.Mhbd sourceData = (garrolor.ipod.itunes.record.Mhbd)
                    _MainForm.htDevices[(lv.Parent.Tag as DeviceInfo).Drive];

                string pNameOverride = null;
                // A name is asked for when Add New is the only selected target, or when source and
                // target share a drive.
                if ((lvPlaylists.SelectedItems.Count == 1 && lvPlaylists.SelectedItems[0].Tag.ToString() == "addnew") ||
                    (lv.Parent.Tag as DeviceInfo).Drive == (this.Tag as DeviceInfo).Drive) {

                    NewPlaylistDialog xDialog = new NewPlaylistDialog();
                    if (xDialog.ShowDialog() == DialogResult.OK) {
                        this.Parent.Parent.Parent.Refresh();
                        pNameOverride = xDialog.tbPlaylistName.Text.Trim();
                        // A blank name becomes null, so each new playlist falls back to its source
                        // title.
                        if (pNameOverride.Length == 0)
                            pNameOverride = null;
                    }
                    xDialog.Dispose();
                }

                // Each selected source playlist creates one new playlist on the target. With an
                // override, all of them get the same name.
                foreach (ListViewItem lvidx in lv.SelectedItems) {

                    uint idPlaylist = 0;
                    garrolor.ipod.itunes.record.Mhyp oPlist = null;

                    // A source item with a string Tag, such as Add New, leaves idPlaylist at 0 and
                    // is skipped.
                    if (lvidx.Tag is uint) {
                        idPlaylist = (uint)lvidx.Tag;
                        oPlist = sourceData.Database.GetPlaylistById(idPlaylist);
                        if (pNameOverride != null) {
                            idPlaylist = data.AddPlaylist(pNameOverride);
                        }
                        else {
                            idPlaylist = data.AddPlaylist(oPlist.Title);
                        }
                    }

                    if (idPlaylist > 0) {
                        // Each Mhip child of the source playlist becomes one transfer request,
                        // built from its SongID, the source database and the new playlist's ID.
                        ArrayList children = oPlist.GetByType(typeof(garrolor.ipod.itunes.record.Mhip));
                        foreach (garrolor.ipod.itunes.record.Mhip oItem in children) {
                            garrolor.ipod.itunes.record.Mhbd.SongTransferRequest request = new garrolor.ipod.itunes.record.Mhbd.SongTransferRequest(
                                oItem.SongID, sourceData, idPlaylist );
                            data.TransferQueue.Enqueue(request);
                        }
                    }
                }
            }

            return isSuccess;
        }

        private void lvPlaylists_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e) {

        }

        private void gvOptions_GroupViewItemSelected(object sender, System.EventArgs e)
        {
            GroupView gv = (GroupView)sender;
            // Only the "songs" tag acts here. Selecting "playlists" does nothing, since this
            // control is already that view.
            GroupViewItem gvSelected = gv.GroupViewItems[gv.SelectedItem];

            if (gvSelected != null && gvSelected.Tag.ToString() == "songs" ) {
                ipodControl o = (ipodControl)this.Parent.Controls[0];
                // Passes 0 rather than a playlist ID, unlike the double-click path, which passes
                // the chosen playlist's ID.
                o.PlaylistID = 0;
                o.RefreshGrid();
                o.Visible = true;
                this.Visible = false;
            }
        }

        private void lvPlaylists_Load(object sender, System.EventArgs e) {
        }

        private void pbSelectAll_Click(object sender, System.EventArgs e) {
            SelectAll();
        }

        private void SelectAll() {
        }

        private void lvPlaylists_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e) {

            // Key names are compared in lower case, for example Keys.Left becomes "left".
            string key = e.KeyCode.ToString().ToLower();

            if (key == "left" && e.Control) {
                _MainForm.TransferLeft();
                return;
            }

            if (key == "right" && e.Control) {
                _MainForm.TransferRight();
                return;
            }

            if (key == "a" && e.Control) {
                SelectAll();
                return;
            }

            // Delete without modifiers queues deletions of the selected playlists. Other keys are
            // ignored.
            if (key == "delete")
                DeleteSelection();

            return;
        }
        #region icon events

        private void pbBackup_Click(object sender, System.EventArgs e)
        {
            // Passes the current device database and the main form to Data.BackupDatabase.
            Data.BackupDatabase(GetDatabase(), _MainForm);
        }

        /// <summary>
        ///     Restore the database backup from the last backup. Performed method is based on
        ///     which key is depressed during the clicking of the button
        /// </summary>
        private void pbRestore_Click(object sender, System.EventArgs e)
        {
            // Holding Ctrl while clicking restores from the master backup instead of the last one.
            bool bFromMasterBackup = ((ModifierKeys & Keys.Control) != Keys.None);
            // The Control key state is read when the click happens.
            if (Data.RestoreDatabase(GetDatabase(), _MainForm, bFromMasterBackup))
            {
                garrolor.ipod.itunes.record.Mhbd db = GetDatabase();
                // After a successful restore, the database is reopened from its own path and
                // marked dirty so the restored state is treated as changed.
                db.Open(db.Path);
                db.IsDirty = true;
            }
        }

        private void playlistControl_VisibleChanged(object sender, System.EventArgs e)
        {
            // Each show or hide resets the selection to index 1 (Playlists), so coming back from
            // the song view shows Playlists as selected.
            gvOptions.SelectedItem = 1;
        }

        private void pbEject_Click(object sender, System.EventArgs e)
        {
            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();
            _MainForm.infoPanel.SetStatus("Ejecting \"" + data.DeviceName + "\"...");
            // The drive is the first character of the path plus a colon, for example "E:\..."
            // gives "E:".
            if (Utils.Device.Eject(data.Path.Substring(0, 1) + ":"))
            {
                _MainForm.infoPanel.SetStatus("Ejected Device Successfully!");
            }
            else
            {
                _MainForm.infoPanel.SetStatus("Device Failed to Eject!");
            }
        }
        #endregion

        private void lvPlaylists_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e) {
            // The whole ListView is the drag data, not its items. Receivers read its
            // SelectedItems, and its Parent.Tag for the source drive.
            DoDragDrop(lvPlaylists, DragDropEffects.Copy);
        }

        private void lvPlaylists_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
           // For grid drags and list views from another drive, hovering moves the selection to the
           // item under the cursor so the drop targets it. Same-drive list drags keep the current
           // selection.
           if (!e.Data.GetDataPresent("System.Windows.Forms.ListView") ||
                ((e.Data.GetData("System.Windows.Forms.ListView") as ListView).Parent.Tag as DeviceInfo).Drive != (this.Tag as DeviceInfo).Drive) 
           {

               Point localPos = lvPlaylists.PointToClient(new Point(e.X, e.Y));
               ListViewItem lvHovered = lvPlaylists.GetItemAt(localPos.X, localPos.Y);
               if (lvHovered != null)
               {
                   foreach (ListViewItem lvi in lvPlaylists.Items)
                   {
                       // Compares Tag references, which selects the hovered item and clears all
                       // others.
                       lvi.Selected = lvi.Tag == lvHovered.Tag;
                   }
               }
           }
        }

        private void miDeletePlaylist_Click(object sender, System.EventArgs e)
        {
            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();

            foreach (ListViewItem lvi in lvPlaylists.SelectedItems)
            {
                // Only real playlists are queued for deletion. The Add New item is skipped.
                if (lvi.Tag is uint)
                {
                    uint oplist_id = (uint)lvi.Tag;
                    data.TransferQueue.Enqueue(new garrolor.ipod.itunes.record.Mhbd.PlaylistDeletionRequest(oplist_id));
                }
            }
        }

        private void miPhysicalDelete_Click(object sender, System.EventArgs e)
        {
            DialogResult rslt = OKCancelDialog.ShowMessage("Are you completely sure?", 
                "This will physically remove all traces of the selected playlists, and associated songs from your iPod!", _MainForm );
            // Nothing is queued unless the user confirms with OK.
            if(rslt == DialogResult.OK)
            {
                garrolor.ipod.itunes.record.Mhbd data = GetDatabase();

                foreach (ListViewItem lvi in lvPlaylists.SelectedItems)
                {
                    if (lvi.Tag is uint)
                    {
                        uint oplist_id = (uint)lvi.Tag;
                        data.TransferQueue.Enqueue(new garrolor.ipod.itunes.record.Mhbd.PhysicalPlaylistDeletionRequest(oplist_id));
                    }
                }
            }
        }

        private void lvPlaylists_DoubleClick(object sender, System.EventArgs e)
        {
            if (lvPlaylists.SelectedItems.Count > 0)
            {

                // Only the first selected item is used. Add New creates a playlist and queues a
                // save, and a real playlist opens the song grid filtered to its ID.
                if(lvPlaylists.SelectedItems[0].Tag.ToString() == "addnew") 
                {
                    NewPlaylistDialog xDialog = new NewPlaylistDialog();
                    if (xDialog.ShowDialog() == DialogResult.OK) {
                        _MainForm.Refresh();
                        System.Windows.Forms.Application.DoEvents();

                        string pname = xDialog.tbPlaylistName.Text.Trim();
                        if (pname.Length > 0)
                        {
                            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();
                            data.AddPlaylist(pname);
                            // A SaveRequest is queued after the add, and nothing is transferred.
                            data.TransferQueue.Enqueue(new garrolor.ipod.itunes.record.Mhbd.SaveRequest());
                        }
                    }
                    xDialog.Dispose();
                }
                else if (lvPlaylists.SelectedItems[0].Tag is uint)
                {
                    ipodControl o = (ipodControl)this.Parent.Controls[0];
                    o.PlaylistID = (uint)lvPlaylists.SelectedItems[0].Tag;
                    o.RefreshGrid();
                
                    o.Visible = true; this.Visible = false;
                }
            }
        }

        private bool DeleteSelection() {
            bool isSuccess = true;


            garrolor.ipod.itunes.record.Mhbd data = GetDatabase();

            // Walks backwards through the selection and only queues requests. The list itself is
            // not changed here, and the result is always true.
            for(int idx = lvPlaylists.SelectedItems.Count - 1; idx >= 0; idx--) {

                ListViewItem lvi = lvPlaylists.SelectedItems[idx];
                if (lvi.Tag is uint) {

                    uint oplist_id = (uint)lvi.Tag;
                    data.TransferQueue.Enqueue(new garrolor.ipod.itunes.record.Mhbd.PlaylistDeletionRequest(oplist_id));
                }
            }
            return isSuccess;
        }

        private void miEditName_Click(object sender, System.EventArgs e)
        {
            // Acts on the first selected item only, and only if it is a real playlist.
            if (lvPlaylists.SelectedItems.Count > 0 && 
                    lvPlaylists.SelectedItems[0].Tag is uint) {

                garrolor.ipod.itunes.record.Mhbd data = GetDatabase();
                uint pid = (uint)lvPlaylists.SelectedItems[0].Tag;
         
                garrolor.ipod.itunes.record.Mhyp lst = data.Database.GetPlaylistById(pid);

                if (lst != null) {

                    NewPlaylistDialog xDialog = new NewPlaylistDialog();
                    // The dialog starts with the current title, so clicking OK without changes
                    // keeps the name.
                    xDialog.tbPlaylistName.Text = lst.Title;

                    if (xDialog.ShowDialog() == DialogResult.OK) {
                        _MainForm.Refresh();
                        System.Windows.Forms.Application.DoEvents();

                        string pname = xDialog.tbPlaylistName.Text.Trim();
                        if (pname.Length > 0) {
                            // The title is changed in place on the playlist object, and the queued
                            // SaveRequest follows the rename.
                            lst.Title = pname;
                            data.TransferQueue.Enqueue(new garrolor.ipod.itunes.record.Mhbd.SaveRequest());
                        }
                    }
                    xDialog.Dispose();
                }
            }
        }

        private void gvOptions_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
        }
    }
}
