using System;
using System.Windows.Forms;

namespace virtualipod
{
	/// <summary>
	/// A question answered with OK or Cancel.
	/// </summary>
	public class OKCancelDialog : MessageDialog
	{
		protected System.Windows.Forms.Button btnCancel;

		public OKCancelDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(192, 115);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(273, 115);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 2;
			this.btnCancel.Text = "&Cancel";
			// 
			// OKCancelDialog
			// 
			this.CancelButton = this.btnCancel;
			this.Controls.Add(this.btnCancel);
			this.Name = "OKCancelDialog";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Hides the inherited ShowMessage so the dialog shown also has Cancel.
		/// </summary>
		public static new DialogResult ShowMessage(string sTitle, string sMessage, Form Owner)
		{
			return Show(new OKCancelDialog(), sTitle, sMessage, Owner);
		}
	}
}
