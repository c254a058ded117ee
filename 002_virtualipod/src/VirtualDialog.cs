/*
 * Lists the virtual iPod folders found under Constants.PATH_VPODS on a chosen drive and lets the
 * user create and remove them. On load, each logical drive except A and B becomes an item in the
 * left drive list. The first item is selected, and PopulateFromDrive rebuilds the grid from that
 * drive's root; every handler reads the drive through GetCurrentDrive. Each virtual iPod is a
 * subfolder holding an iTunes database, which is opened through Mhbd using the owner form's
 * library key. The dialog must therefore be shown with a main form as its owner. Add and Remove
 * change folders on disk and then repopulate the grid in a finally block.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.IO;

using Infragistics.Win.UltraWinGrid;

using garrolor.ipod.itunes.record;

namespace virtualipod
{
	/// <summary>
	/// Dialog for virtual iPod title.
	/// </summary>
	public class VirtualDialog : System.Windows.Forms.Form
	{
		private Syncfusion.Windows.Forms.Tools.GradientPanel gradientPanel1;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// Each item's Tag holds a drive root such as "C:\", which GetCurrentDrive returns.
		/// </summary>
		private Syncfusion.Windows.Forms.Tools.GroupView gvDrives;
		private System.Windows.Forms.Button btnAdd;
		private System.Windows.Forms.Button btnDelete;
		/// <summary>
		/// Filled in VirtualDialog_Load with one embedded icon, so image index 0 is the one every
		/// drive item uses.
		/// </summary>
		private System.Windows.Forms.ImageList ilDrives;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel pnlGrid;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		public Infragistics.Win.UltraWinGrid.UltraGrid ugVirtual;

		public VirtualDialog()
		{
			InitializeComponent();
		}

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
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(VirtualDialog));
			this.gradientPanel1 = new Syncfusion.Windows.Forms.Tools.GradientPanel();
			this.pnlGrid = new System.Windows.Forms.Panel();
			this.ugVirtual = new Infragistics.Win.UltraWinGrid.UltraGrid();
			this.btnDelete = new System.Windows.Forms.Button();
			this.btnAdd = new System.Windows.Forms.Button();
			this.gvDrives = new Syncfusion.Windows.Forms.Tools.GroupView();
			this.ilDrives = new System.Windows.Forms.ImageList(this.components);
			this.btnOK = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.gradientPanel1.SuspendLayout();
			this.pnlGrid.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ugVirtual)).BeginInit();
			this.SuspendLayout();
			// 
			// gradientPanel1
			// 
			this.gradientPanel1.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.gradientPanel1.BorderColor = System.Drawing.Color.Black;
			this.gradientPanel1.BorderSingle = System.Windows.Forms.ButtonBorderStyle.Inset;
			this.gradientPanel1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.gradientPanel1.Controls.Add(this.label2);
			this.gradientPanel1.Controls.Add(this.label1);
			this.gradientPanel1.Controls.Add(this.pnlGrid);
			this.gradientPanel1.Controls.Add(this.btnDelete);
			this.gradientPanel1.Controls.Add(this.btnAdd);
			this.gradientPanel1.Controls.Add(this.gvDrives);
			this.gradientPanel1.Controls.Add(this.btnOK);
			this.gradientPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gradientPanel1.GradientBackground = true;
			this.gradientPanel1.GradientColors = new System.Drawing.Color[] {
																				System.Drawing.Color.FromArgb(((System.Byte)(35)),
																				((System.Byte)(147)),
																				((System.Byte)(255))),
																				System.Drawing.Color.GhostWhite};
			this.gradientPanel1.Location = new System.Drawing.Point(0, 0);
			this.gradientPanel1.Name = "gradientPanel1";
			this.gradientPanel1.Size = new System.Drawing.Size(568, 294);
			this.gradientPanel1.TabIndex = 0;
			// 
			// pnlGrid
			// 
			this.pnlGrid.BackColor = System.Drawing.Color.GhostWhite;
			this.pnlGrid.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pnlGrid.Controls.Add(this.ugVirtual);
			this.pnlGrid.Location = new System.Drawing.Point(160, 24);
			this.pnlGrid.Name = "pnlGrid";
			this.pnlGrid.Size = new System.Drawing.Size(400, 224);
			this.pnlGrid.TabIndex = 16;
			// 
			// ugVirtual
			// 
			this.ugVirtual.AllowDrop = true;
			this.ugVirtual.DisplayLayout.LoadStyle = Infragistics.Win.UltraWinGrid.LoadStyle.LoadOnDemand;
			this.ugVirtual.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.ugVirtual.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
			this.ugVirtual.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.SingleAutoDrag;
			this.ugVirtual.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.None;
			this.ugVirtual.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.SingleAutoDrag;
			this.ugVirtual.DisplayLayout.RowConnectorStyle = Infragistics.Win.UltraWinGrid.RowConnectorStyle.Dotted;
			this.ugVirtual.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.ugVirtual.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ugVirtual.Location = new System.Drawing.Point(0, 0);
			this.ugVirtual.Name = "ugVirtual";
			this.ugVirtual.Size = new System.Drawing.Size(398, 222);
			this.ugVirtual.SupportThemes = false;
			this.ugVirtual.TabIndex = 15;
			// 
			// btnDelete
			// 
			this.btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDelete.Location = new System.Drawing.Point(400, 260);
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.TabIndex = 13;
			this.btnDelete.Text = "&Remove";
			this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
			// 
			// btnAdd
			// 
			this.btnAdd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnAdd.Location = new System.Drawing.Point(320, 260);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.TabIndex = 12;
			this.btnAdd.Text = "&Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			// 
			// gvDrives
			// 
			this.gvDrives.BackColor = System.Drawing.Color.AliceBlue;
			this.gvDrives.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.gvDrives.ButtonView = true;
			this.gvDrives.ImageSpacing = 10;
			this.gvDrives.LargeImageList = this.ilDrives;
			this.gvDrives.Location = new System.Drawing.Point(8, 24);
			this.gvDrives.Name = "gvDrives";
			this.gvDrives.SelectedItem = 0;
			this.gvDrives.Size = new System.Drawing.Size(144, 256);
			this.gvDrives.SmallImageList = null;
			this.gvDrives.TabIndex = 3;
			this.gvDrives.ThemesEnabled = true;
			this.gvDrives.GroupViewItemSelected += new System.EventHandler(this.gvDrives_GroupViewItemSelected);
			// 
			// ilDrives
			// 
			this.ilDrives.ColorDepth = System.Windows.Forms.ColorDepth.Depth24Bit;
			this.ilDrives.ImageSize = new System.Drawing.Size(32, 32);
			this.ilDrives.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(480, 260);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "&Close";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.GhostWhite;
			this.label1.Location = new System.Drawing.Point(8, 5);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 17;
			this.label1.Text = "My Computer";
			// 
			// label2
			// 
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label2.ForeColor = System.Drawing.Color.GhostWhite;
			this.label2.Location = new System.Drawing.Point(160, 5);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 18;
			this.label2.Text = "Virtual iPods";
			// 
			// VirtualDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(568, 294);
			this.Controls.Add(this.gradientPanel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "VirtualDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Virtual iPods";
			this.Load += new System.EventHandler(this.VirtualDialog_Load);
			this.gradientPanel1.ResumeLayout(false);
			this.pnlGrid.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.ugVirtual)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Events
		// Button events.
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Builds a MessageDialog, puts the title in its caption and the text in its label, and
		/// shows it modally over Owner.
		/// </summary>
		public static void ShowMessage(string sTitle, string sMessage, System.Windows.Forms.Form Owner)
		{
			MessageDialog md= new MessageDialog();
			md.Text			= sTitle;
			md.lblMessage.Text= sMessage;

			md.ShowDialog(Owner);
		}

		private void VirtualDialog_Load(object sender, System.EventArgs e)
		{
			// Add an embedded icon to the drive image list.
			Galrodor.Imagelist.AddEmbeddedResource("virtualipod.Icons.Virtual.diskdrive.gif", ilDrives);
			this.InitializeGrid();

			string[] sDrives= Directory.GetLogicalDrives();
			if(sDrives.Length > 0)
			{
				for(int nCount= 0; nCount < sDrives.Length; nCount++)
				{
					// Compares only the first letter, upper-cased, so "a:\" and "A:\" are both
					// skipped; the item text becomes e.g. "C:\ Drive" and the Tag becomes "C:\".
					if((sDrives[nCount].ToUpper().Substring(0, 1) != "A") && (sDrives[nCount].ToUpper().Substring(0, 1) != "B"))
						gvDrives.GroupViewItems.Add(new Syncfusion.Windows.Forms.Tools.GroupViewItem(sDrives[nCount] +" Drive", 0, sDrives[nCount]));
				}

				gvDrives.SelectedItem= 0;
				this.PopulateFromDrive(this.GetCurrentDrive());
			}
		}

		public void InitializeGrid()
		{
			#region Grid Settings
			this.ugVirtual.DisplayLayout.GroupByBox.Hidden			= true;
			this.ugVirtual.DisplayLayout.AutoFitColumns				= true;
			// Limiting selection to one row lets btnDelete_Click act only on Selected.Rows[0].
			this.ugVirtual.DisplayLayout.Override.MaxSelectedRows	= 1;
			this.ugVirtual.DisplayLayout.BorderStyle				= Infragistics.Win.UIElementBorderStyle.None;
			this.ugVirtual.DisplayLayout.Override.AllowDelete		= Infragistics.Win.DefaultableBoolean.False;
			this.ugVirtual.DisplayLayout.Override.AllowAddNew		= AllowAddNew.No;
			this.ugVirtual.DisplayLayout.Appearance.BackColor		= System.Drawing.Color.GhostWhite;
			this.ugVirtual.DisplayLayout.Appearance.BorderColor		= System.Drawing.Color.FromArgb(145, 155, 156);
			this.ugVirtual.DisplayLayout.Override.HeaderAppearance.BackColor =  System.Drawing.Color.AliceBlue;
			this.ugVirtual.DisplayLayout.Override.HeaderAppearance.BackColor2 = System.Drawing.Color.LightBlue;
			this.ugVirtual.DisplayLayout.Override.HeaderAppearance.BackGradientStyle= Infragistics.Win.GradientStyle.PartVertical;
			this.ugVirtual.DisplayLayout.Override.RowAlternateAppearance.BackColor= System.Drawing.Color.AliceBlue;
			this.ugVirtual.DisplayLayout.Override.RowAppearance.BorderColor		= System.Drawing.Color.GhostWhite;
			this.ugVirtual.DisplayLayout.Override.RowSelectors				= Infragistics.Win.DefaultableBoolean.False;
			this.ugVirtual.DisplayLayout.Override.SelectedRowAppearance.BackColor= System.Drawing.Color.AliceBlue;
			this.ugVirtual.DisplayLayout.Override.SelectedRowAppearance.BackColor2= System.Drawing.Color.LightBlue;
			this.ugVirtual.DisplayLayout.Override.SelectedRowAppearance.BackGradientStyle= Infragistics.Win.GradientStyle.PartVertical;
			this.ugVirtual.DisplayLayout.Override.CellAppearance.ForeColor		= System.Drawing.Color.FromArgb(51, 51, 51);
			this.ugVirtual.DisplayLayout.Override.HeaderClickAction				= Infragistics.Win.UltraWinGrid.HeaderClickAction.SortMulti;
			// Runs after InitializeComponent, so this replaces the designer's Dotted connector
			// style.
			this.ugVirtual.DisplayLayout.RowConnectorStyle= Infragistics.Win.UltraWinGrid.RowConnectorStyle.Inset;
			#endregion
		}

		private void PopulateFromDrive(string sDrive)
		{
			DataTable dt= new DataTable();
			dt.Columns.Add("Virtual iPod", typeof(string));
			dt.Columns.Add("Size (GB)", typeof(string));
			dt.Columns.Add("Songs", typeof(int));
			dt.Columns.Add("Updated", typeof(DateTime));
			dt.Columns.Add("Created", typeof(DateTime));

			// The drive root is joined directly to Constants.PATH_VPODS; each subfolder there is a
			// candidate virtual iPod.
			if(Directory.Exists(sDrive +Constants.PATH_VPODS))
			{
				string[] sCurrent	= Directory.GetDirectories(sDrive +Constants.PATH_VPODS, "*.*");
				foreach(string sCurr in sCurrent)
				{
					string sPath= sCurr +"\\" +Constants.FileNames.ITUNES_DB;
					// Folders without a database file are skipped, and a database that fails to
					// open also leaves its folder out of the list.
					if(File.Exists(sPath))
					{
						try
						{
							Mhbd mhbd= new Mhbd();
							mhbd.Key= "YOUR_LIBRARY_KEY";
							// Requires the owner form to be of type main, since its _libraryKey is
							// read here.
							mhbd.Key2= ((main)base.Owner)._libraryKey;
							mhbd.Open(sPath);

							FileInfo itunesdb= new FileInfo(sPath);
							decimal dLength = 0;
							foreach(Mhit mhit in mhbd.Database.Songs)
							{
								dLength+= mhit.FileSizeBytes;
							}

							// Converts bytes to gigabytes, e.g. 3221225472 bytes / 1024 / 1024 /
							// 1024 = 3. Currency formatting under a "$" culture gives "$3.00", and
							// removing the "$" leaves "3.00".
							decimal dLengthGB= dLength / 1024 / 1024 / 1024;
							object []o= new object[]{				// size (GB)
								System.IO.Path.GetFileName(sCurr), dLengthGB.ToString("C").Replace("$", ""), mhbd.Database.Songs.Count,
								itunesdb.LastWriteTime,				// Updated
								itunesdb.CreationTime				// Created
							};
							dt.Rows.Add(o);
						} 

						catch(Exception exc)
						{

						}
					}
				}
			}

			if(dt.Rows.Count == 0)
			{
				// Adds a placeholder row when nothing was found; the unset columns stay empty.
				// btnDelete_Click recognises this text and will not delete it.
				object[] o= new object[]{"No vPods Found", null, null};
				dt.Rows.Add(o);
			}

			this.ugVirtual.DataSource= dt;
			this.ugVirtual.DataBind();

			// Set after DataBind because the band's columns only exist once the table is bound.
			this.ugVirtual.DisplayLayout.Bands[0].Columns[0].Width= 170;
		}

		private void gvDrives_GroupViewItemSelected(object sender, System.EventArgs e)
		{
			this.PopulateFromDrive(this.GetCurrentDrive());
		}

		// Get the currently selected drive.
		private string GetCurrentDrive()
		{
			return this.gvDrives.GroupViewItems[this.gvDrives.SelectedItem].Tag.ToString();
		}

		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			try
			{
				NewVirtualDialog nvd = new NewVirtualDialog();
				// Proceeds only on OK with a name that is not blank after trimming; that trimmed
				// name becomes both the folder name and the playlist title.
				if(nvd.ShowDialog(this) == DialogResult.OK && nvd.tbVirtualName.Text.Trim().Length > 0)
				{
					// Flush.
					Application.DoEvents();

					string sVirtualPath= this.GetCurrentDrive() +Constants.PATH_VPODS;
					if(!Directory.Exists(sVirtualPath))
						Directory.CreateDirectory(sVirtualPath);

					string sCurrentPath= sVirtualPath +"\\" +nvd.tbVirtualName.Text.Trim();
					if(!Directory.Exists(sCurrentPath))
					{
						// CreateDirectory also creates missing parents, so this also creates
						// sCurrentPath itself.
						Directory.CreateDirectory(sCurrentPath +"\\iPod_Control\\iTunes");
						Directory.CreateDirectory(sCurrentPath +"\\iPod_Control\\Music");

						// Copy template iTunesDB from Assembly to new directory.
						Stream s= System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("virtualipod.Embedded.iTunesDB");
						if(s != null)
						{
							// Copy the file to the location.
							string itunesdb= sCurrentPath +"\\" +Constants.FileNames.ITUNES_DB;
							// Reads the whole embedded template database in one buffer sized to
							// the resource stream's length.
							byte[] buffer= new byte[s.Length];
							BinaryReader br= new BinaryReader(s);
							br.Read(buffer, 0, buffer.Length);
							br.Close();

							// CreateNew throws if a database file already exists there; the catch
							// below swallows the error, and the grid is still refreshed.
							FileStream fs= new FileStream(itunesdb, FileMode.CreateNew);
							BinaryWriter bw=new BinaryWriter(fs);
							bw.Write(buffer, 0, buffer.Length);
							bw.Flush();
							bw.Close();

							// Update title.
							Mhbd mhbd= new Mhbd();
							mhbd.Key= "YOUR_LIBRARY_KEY";
							mhbd.Key2= ((main)base.Owner)._libraryKey;
							mhbd.Open(itunesdb);
							// Sets the master playlist title in every song list to the new name
							// before saving.
							foreach(Mhsd mhsd in mhbd.SongLists)
							{
								mhsd.MasterPlaylist.Title= nvd.tbVirtualName.Text.Trim();
							}
							mhbd.Save();
						}
					}
					else
					{
						MessageDialog.ShowMessage("Virtual iPods already exists", "You already have a Virtual iPod with that name.", this);
					}
				}
			}
			catch(Exception exc)
			{
			}
			finally
			{
				// Runs on success, cancel or error, so the grid always reflects what is on disk.
				this.PopulateFromDrive(this.GetCurrentDrive());
			}
		}

		private void btnDelete_Click(object sender, System.EventArgs e)
		{
			try
			{
				string sVirtualPath= this.GetCurrentDrive() +Constants.PATH_VPODS;
				if(this.ugVirtual.Selected.Rows.Count > 0)
				{
					// The first column holds the folder name, so it is joined to the vPods path to
					// find the directory to remove.
					string sName= this.ugVirtual.Selected.Rows[0].GetCellText(this.ugVirtual.DisplayLayout.Bands[0].Header.Band.Columns[0]);
					if(sName.ToLower().IndexOf("no vpods found") == -1)
						if(OKCancelDialog.ShowMessage("Are you sure?", "Are you certain you wish to remove Virtual iPod?", this) == DialogResult.OK)
					{
						// Flush.
						Application.DoEvents();

						// Deletes recursively, removing the iPod_Control tree and any music files
						// inside it.
						Directory.Delete(sVirtualPath +"\\" +sName, true);
					}
				}
			}
			catch(Exception exc)
			{
				// Shows the exception text so the user sees why the delete failed, for example a
				// locked file.
				MessageDialog.ShowMessage("Unable to Remove", "Sorry, failed to remove the Virtual iPod.\n\n" + exc.Message, this);
			}
			finally
			{
				this.PopulateFromDrive(this.GetCurrentDrive());
			}
		}
		#endregion // Events
	}
}
