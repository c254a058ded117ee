using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using garrolor.ipod.itunes.record;
using Infragistics.Win.UltraWinGrid;
using Infralution.Licensing;
using virtualipod;
using Xunit;

namespace tests
{
	/// <summary>
	/// The program's start behind its licence check, and the virtual copies dialog.
	/// </summary>
	public class ProgramStartTests
	{
		private const string ProductId = "30802";

		/// <summary>
		/// Runs the test with the evaluation record set to the given runs, then puts the user's
		/// own record back.
		/// </summary>
		private static void WithEvaluation(DateTime dtFirst, DateTime dtLast, Action test)
		{
			// The evaluation record is found by the product id.
			string sRecord = EvaluationMonitor.RecordFile(ProductId);
			// Null when the user had no record, so the finally block deletes instead of writing
			// back.
			string sSaved = File.Exists(sRecord) ? File.ReadAllText(sRecord) : null;
			try
			{
				EvaluationMonitor.Write(ProductId, dtFirst, dtLast);
				test();
			}
			finally
			{
				if (sSaved == null)
				{
					File.Delete(sRecord);
				}
				else
				{
					File.WriteAllText(sRecord, sSaved);
				}
			}
		}

		/// <summary>
		/// Types a key into the licence form, presses Install, keeps what the form then says, and
		/// presses Evaluate.
		/// </summary>
		private static Action<Form> TryKeyThenEvaluate(string[] saSaid)
		{
			return delegate(Form f)
			{
				f.Controls.OfType<TextBox>().Single().Text = "ABCD-1234-EFGH";
				((Button)f.AcceptButton).PerformClick();
				// Read between Install and Evaluate, while the form still shows the refusal.
				saSaid[0] = string.Join("|", f.Controls.OfType<Label>().Select(l => l.Text).ToArray());
				((Button)f.CancelButton).PerformClick();
			};
		}

		[Fact]
		public void Start_RefusesTheKeyAndStartsTheEvaluation()
		{
			// First run two days ago in a seven-day evaluation: 7 - 2 = 5 days left.
			WithEvaluation(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(-2), delegate
			{
				using (ProgramWindow w = new ProgramWindow(true))
				{
					string[] saSaid = new string[1];
					using (ProgramWindow.Answer(TryKeyThenEvaluate(saSaid)))
					{
						w.Main.Show();
					}
					Assert.Contains("This licence key is not valid.", saSaid[0]);
					Assert.Equal(w.Main.infoPanel.sDefaultMessage + "\n\n** Evaluation Version 5 Days Left **", w.Status);
					Assert.True(ProgramWindow.Field<Timer>(w.Main, "tmLicense").Enabled);
					Assert.True(ProgramWindow.Field<PictureBox>(w.Main, "pbLeftSplash").Visible);
					Assert.True(ProgramWindow.Field<PictureBox>(w.Main, "pbRightSplash").Visible);
				}
			});
		}

		[Fact]
		public void Evaluation_EndsAfterSevenDaysAndWhenTheClockGoesBack()
		{
			// The first pair started seven days ago. The second has its last run a day ahead, as
			// if the clock had gone back.
			foreach (DateTime[] runs in new DateTime[][] {
				new DateTime[] { DateTime.Now.AddDays(-7), DateTime.Now.AddDays(-1) },
				new DateTime[] { DateTime.Now, DateTime.Now.AddDays(1) } })
			{
				WithEvaluation(runs[0], runs[1], delegate
				{
					using (ProgramWindow w = new ProgramWindow())
					{
						string[] saSaid = new string[1];
						string sTitle = null;
						using (ProgramWindow.Answer(TryKeyThenEvaluate(saSaid), delegate(Form f) { sTitle = f.Text; ProgramWindow.Ok(f); }))
						{
							Assert.False((bool)ProgramWindow.Call(w.Main, "checkLicense"));
						}
						Assert.Equal("Evaluation Expired", sTitle);
						Assert.Equal("", w.Main.infoPanel.sEvaluationMessage);
					}
				});
			}
		}

		[Fact]
		public void VirtualCopies_AreAddedListedAndRemoved()
		{
			string sVPods = Directory.GetLogicalDrives()[0] + Constants.PATH_VPODS;
			bool bExisted = Directory.Exists(sVPods);
			// A random name keeps clear of the user's own virtual copies.
			string sName = "vtest" + Guid.NewGuid().ToString("N").Substring(0, 8);
			try
			{
				using (ProgramWindow w = new ProgramWindow())
				using (VirtualDialog vd = new VirtualDialog())
				{
					vd.Show(w.Main);

					// A blank name adds nothing.
					using (ProgramWindow.Answer(ProgramWindow.Name("   ")))
					{
						ProgramWindow.Click(vd, "btnAdd_Click");
					}
					// A blank name is refused before even the copies folder is created.
					Assert.Equal(bExisted, Directory.Exists(sVPods));

					using (ProgramWindow.Answer(ProgramWindow.Name(sName)))
					{
						ProgramWindow.Click(vd, "btnAdd_Click");
					}
					Mhbd db = new Mhbd();
					Assert.True(db.ReadDatabase(sVPods + "\\" + sName + @"\iPod_Control\iTunes\iTunesDB"));
					Assert.Equal(0, db.MasterList.SongHeader.NumberOfSongs);
					Assert.True(Directory.Exists(sVPods + "\\" + sName + @"\iPod_Control\Music"));
					UltraGridColumn colName = vd.ugVirtual.DisplayLayout.Bands[0].Columns[0];
					UltraGridRow row = vd.ugVirtual.Rows.Cast<UltraGridRow>().Single(r => r.GetCellText(colName) == sName);
					Assert.Equal("0", row.GetCellText(row.Band.Columns["Songs"]));

					row.Selected = true;
					using (ProgramWindow.Answer(ProgramWindow.Ok))
					{
						ProgramWindow.Click(vd, "btnDelete_Click");
					}
					Assert.False(Directory.Exists(sVPods + "\\" + sName));
					Assert.DoesNotContain(vd.ugVirtual.Rows.Cast<UltraGridRow>(), r => r.GetCellText(colName) == sName);
				}
			}
			finally
			{
				if (Directory.Exists(sVPods + "\\" + sName))
				{
					Directory.Delete(sVPods + "\\" + sName, true);
				}
				// The copies folder is removed only if this test created it.
				if (!bExisted && Directory.Exists(sVPods))
				{
					Directory.Delete(sVPods);
				}
			}
		}
	}
}
