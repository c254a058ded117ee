using System;

namespace virtualipod
{
	/// <summary>
	/// Asks for the name of a playlist, new or renamed.
	/// </summary>
	public class NewPlaylistDialog : OKCancelDialog
	{
		public System.Windows.Forms.TextBox tbPlaylistName;

		public NewPlaylistDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.tbPlaylistName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Size = new System.Drawing.Size(336, 24);
			this.lblMessage.Text = "Name of the new playlist:";
			// 
			// tbPlaylistName
			// 
			this.tbPlaylistName.Location = new System.Drawing.Point(12, 44);
			this.tbPlaylistName.MaxLength = 64;
			this.tbPlaylistName.Name = "tbPlaylistName";
			this.tbPlaylistName.Size = new System.Drawing.Size(336, 20);
			this.tbPlaylistName.TabIndex = 0;
			// 
			// NewPlaylistDialog
			// 
			this.Controls.Add(this.tbPlaylistName);
			this.Name = "NewPlaylistDialog";
			this.Text = "Playlist Name";
			this.ResumeLayout(false);
		}
	}
}
