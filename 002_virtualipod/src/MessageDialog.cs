using System;
using System.Drawing;
using System.Windows.Forms;

namespace virtualipod
{
	/// <summary>
	/// A message with an OK button. It may be asked for from a worker thread, with or without an
	/// owner; it is then shown on the window's thread.
	/// </summary>
	public class MessageDialog : System.Windows.Forms.Form
	{
		public System.Windows.Forms.Label lblMessage;
		protected System.Windows.Forms.Button btnOK;

		private delegate DialogResult ShowHandler(MessageDialog md, string sTitle, string sMessage, Form Owner);

		public MessageDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblMessage = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblMessage
			// 
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMessage.Location = new System.Drawing.Point(12, 12);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(336, 94);
			this.lblMessage.TabIndex = 0;
			// 
			// btnOK
			// 
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(273, 115);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 1;
			this.btnOK.Text = "&OK";
			// 
			// MessageDialog
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 150);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MessageDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.ResumeLayout(false);
		}

		public static void ShowMessage(string sTitle, string sMessage, Form Owner)
		{
			Show(new MessageDialog(), sTitle, sMessage, Owner);
		}

		/// <summary>
		/// Without an owner the first open window is used. When that window belongs to another
		/// thread, the dialog is shown on that thread and this call waits for its answer.
		/// </summary>
		protected static DialogResult Show(MessageDialog md, string sTitle, string sMessage, Form Owner)
		{
			if (Owner == null && Application.OpenForms.Count > 0)
			{
				Owner = Application.OpenForms[0];
			}
			if (Owner != null && Owner.InvokeRequired)
			{
				return (DialogResult)Owner.Invoke(new ShowHandler(Show), new object[] { md, sTitle, sMessage, Owner });
			}
			md.Text = sTitle;
			md.lblMessage.Text = sMessage;
			return md.ShowDialog((Owner != null && Owner.Visible) ? Owner : null);
		}
	}
}
