using System;

namespace virtualipod
{
	/// <summary>
	/// Asks for the name of a new virtual iPod.
	/// </summary>
	public class NewVirtualDialog : OKCancelDialog
	{
		public System.Windows.Forms.TextBox tbVirtualName;

		public NewVirtualDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.tbVirtualName = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Size = new System.Drawing.Size(336, 24);
			this.lblMessage.Text = "Name of the new Virtual iPod:";
			// 
			// tbVirtualName
			// 
			this.tbVirtualName.Location = new System.Drawing.Point(12, 44);
			this.tbVirtualName.MaxLength = 64;
			this.tbVirtualName.Name = "tbVirtualName";
			this.tbVirtualName.Size = new System.Drawing.Size(336, 20);
			this.tbVirtualName.TabIndex = 0;
			// 
			// NewVirtualDialog
			// 
			this.Controls.Add(this.tbVirtualName);
			this.Name = "NewVirtualDialog";
			this.Text = "New Virtual iPod";
			this.ResumeLayout(false);
		}
	}
}
