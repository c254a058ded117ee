// Stand-in for the Infralution.Licensing library, which no registry serves. It cannot check the
// maker's signatures, so it accepts no licence key: ValidateLicenseKey always returns null, the
// provider finds no valid licence, and the install form says so for every key. The evaluation
// monitor counts the days since the product first ran for this user.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Infralution.Licensing
{
	public class EncryptedLicense : License
	{
		private string _sKey = "";
		private string _sProductInfo = "";

		public EncryptedLicense(string sKey, string sProductInfo)
		{
			_sKey = sKey;
			_sProductInfo = sProductInfo;
		}

		public override string LicenseKey
		{
			get { return _sKey; }
		}

		public string ProductInfo
		{
			get { return _sProductInfo; }
		}

		public override void Dispose()
		{
		}
	}

	public class EncryptedLicenseProvider : LicenseProvider
	{
		private static string _sParameters = "";

		public static void SetParameters(string sParameters)
		{
			_sParameters = sParameters;
		}

		/// <summary>
		/// The maker's signature check is not available, so every key is refused.
		/// </summary>
		public EncryptedLicense ValidateLicenseKey(string sKey)
		{
			return null;
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}
	}

	/// <summary>
	/// Asks for a licence key, or lets the user go on evaluating.
	/// </summary>
	public class LicenseInstallForm : Form
	{
		private Label lblPrompt;
		private TextBox tbKey;
		private Label lblResult;
		private Button btnInstall;
		private Button btnEvaluate;
		private License _license = null;

		public LicenseInstallForm()
		{
			lblPrompt = new Label();
			lblPrompt.Location = new Point(12, 12);
			lblPrompt.Size = new Size(376, 32);
			tbKey = new TextBox();
			tbKey.Location = new Point(12, 48);
			tbKey.Size = new Size(376, 20);
			lblResult = new Label();
			lblResult.ForeColor = Color.DarkRed;
			lblResult.Location = new Point(12, 74);
			lblResult.Size = new Size(376, 16);
			btnInstall = new Button();
			btnInstall.Location = new Point(232, 98);
			btnInstall.Text = "&Install";
			btnInstall.Click += new EventHandler(btnInstall_Click);
			btnEvaluate = new Button();
			btnEvaluate.DialogResult = DialogResult.Cancel;
			btnEvaluate.Location = new Point(313, 98);
			btnEvaluate.Text = "&Evaluate";
			AcceptButton = btnInstall;
			CancelButton = btnEvaluate;
			ClientSize = new Size(400, 132);
			Controls.AddRange(new Control[] { lblPrompt, tbKey, lblResult, btnInstall, btnEvaluate });
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
		}

		/// <summary>
		/// Returns the licence that the user installed, or null when the user evaluates or closes
		/// the form.
		/// </summary>
		public License ShowDialog(string sProductName, string sWebsite, Type tLicensed, object oInstance)
		{
			Text = sProductName + " Licence";
			lblPrompt.Text = "Enter your licence key for " + sProductName + ", or press Evaluate.\n" +
				"Licence keys are sold at " + sWebsite + ".";
			_license = null;
			ShowDialog(oInstance as IWin32Window);
			return _license;
		}

		private void btnInstall_Click(object sender, EventArgs e)
		{
			EncryptedLicense el = new EncryptedLicenseProvider().ValidateLicenseKey(tbKey.Text.Trim());
			if (el == null)
			{
				lblResult.Text = "This licence key is not valid.";
				return;
			}
			_license = el;
			DialogResult = DialogResult.OK;
		}
	}

	/// <summary>
	/// Counts the days that a product has been evaluated by this user. The first and the last run
	/// are kept in the user's application data; nothing in the program resets them.
	/// </summary>
	public class EvaluationMonitor
	{
		private int _iDaysInUse;
		private bool _bInvalid;

		public EvaluationMonitor(string sProductId)
		{
			DateTime dtNow = DateTime.Now;
			DateTime dtFirst = dtNow;
			DateTime dtLast = dtNow;
			string sFile = RecordFile(sProductId);
			if (File.Exists(sFile))
			{
				string[] saRuns = File.ReadAllLines(sFile);
				dtFirst = new DateTime(long.Parse(saRuns[0]));
				dtLast = new DateTime(long.Parse(saRuns[1]));
			}
			_iDaysInUse = (dtNow.Date - dtFirst.Date).Days + 1;
			// A clock set back before the last recorded run marks the evaluation invalid.
			_bInvalid = dtNow < dtLast;
			Write(sProductId, dtFirst, _bInvalid ? dtLast : dtNow);
		}

		/// <summary>
		/// 1 on the day of the first run.
		/// </summary>
		public int DaysInUse
		{
			get { return _iDaysInUse; }
		}

		public bool Invalid
		{
			get { return _bInvalid; }
		}

		internal static string RecordFile(string sProductId)
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				"Evaluations"), sProductId + ".txt");
		}

		internal static void Write(string sProductId, DateTime dtFirst, DateTime dtLast)
		{
			string sFile = RecordFile(sProductId);
			Directory.CreateDirectory(Path.GetDirectoryName(sFile));
			File.WriteAllLines(sFile, new string[] { dtFirst.Ticks.ToString(), dtLast.Ticks.ToString() });
		}
	}
}
