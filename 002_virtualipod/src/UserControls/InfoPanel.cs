using System;
using System.Drawing;
using System.Windows.Forms;

namespace virtualipod.UserControls
{
	/// <summary>
	/// The information panel at the top of the main window: a status text of several lines and a
	/// progress bar. Every method may be called from a worker thread; the change is then made on
	/// the window's thread.
	/// </summary>
	public class InfoPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.ProgressBar pbProgress;

		/// <summary>
		/// Shown once the devices have been found.
		/// </summary>
		public string sDefaultMessage = "Select songs or playlists and use the arrows\nto copy them between your iPods.";
		/// <summary>
		/// Empty until the evaluation starts; then appended to the default message.
		/// </summary>
		public string sEvaluationMessage = "";

		public InfoPanel()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.lblStatus = new System.Windows.Forms.Label();
			this.pbProgress = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lblStatus
			// 
			this.lblStatus.BackColor = System.Drawing.Color.Transparent;
			this.lblStatus.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblStatus.Font = new System.Drawing.Font("Tahoma", 8F);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.TabIndex = 0;
			this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// pbProgress
			// 
			this.pbProgress.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.pbProgress.Name = "pbProgress";
			this.pbProgress.Size = new System.Drawing.Size(310, 10);
			this.pbProgress.TabIndex = 1;
			// 
			// InfoPanel
			// 
			this.Controls.Add(this.lblStatus);
			this.Controls.Add(this.pbProgress);
			this.Name = "InfoPanel";
			this.Size = new System.Drawing.Size(310, 74);
			this.ResumeLayout(false);
		}

		public void SetStatus(string sStatus)
		{
			SetStatus(sStatus, false);
		}

		/// <summary>
		/// bFromWorker: the caller is a worker thread that should not wait for the window to
		/// repaint, so the text is handed over without waiting.
		/// </summary>
		public void SetStatus(string sStatus, bool bFromWorker)
		{
			OnWindowThread(delegate
			{
				lblStatus.Text = sStatus;
				lblStatus.Refresh();
			}, bFromWorker);
		}

		public void SetProgressMax(int iMax)
		{
			OnWindowThread(delegate
			{
				pbProgress.Value = 0;
				pbProgress.Maximum = iMax;
			}, false);
		}

		/// <summary>
		/// Stops at the maximum.
		/// </summary>
		public void IncrementProgress()
		{
			OnWindowThread(delegate
			{
				if (pbProgress.Value < pbProgress.Maximum)
				{
					pbProgress.Value++;
				}
			}, false);
		}

		public void ResetProgress()
		{
			OnWindowThread(delegate
			{
				pbProgress.Value = 0;
			}, false);
		}

		private void OnWindowThread(MethodInvoker miChange, bool bNoWait)
		{
			if (!InvokeRequired)
			{
				miChange();
			}
			else if (bNoWait)
			{
				BeginInvoke(miChange);
			}
			else
			{
				Invoke(miChange);
			}
		}
	}
}
