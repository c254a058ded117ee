using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using garrolor.ipod.itunes.record;
using Infragistics.Win.UltraWinGrid;
using virtualipod.UserControls;
using Xunit;

namespace tests
{
	/// <summary>
	/// The program's device jobs, driven through its own window, controls and dequeuing thread,
	/// behind the library's licence check.
	/// </summary>
	public class ProgramJobTests
	{
		private static string Cell(UltraGridRow row, string sColumn)
		{
			return row.GetCellText(row.Band.Columns[sColumn]);
		}

		private static string[] Column(ipodControl ipc, string sColumn)
		{
			return ipc.ipodGrid.Rows.Cast<UltraGridRow>().Select(r => Cell(r, sColumn)).ToArray();
		}

		[Fact]
		public void SongGrid_ShowsTheSongsSortedByArtistWithSizesInKB()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod ip = w.Ipod(true);
				Mhbd db = ip.CreateDatabase();
				ip.AddSong(db, "Yellow", "Zed", 3072, 61000);
				ip.AddSong(db, "Blue", "Abba", 2048, 50000);
				Assert.True(db.Save());
				db = ip.Read();
				w.AddDevice(ip, db);

				ipodControl ipc = w.Songs(true);
				Assert.Equal(new string[] { "Abba", "Zed" }, Column(ipc, "Artist"));
				Assert.Equal(new string[] { "2 KB", "3 KB" }, Column(ipc, "Size"));
				Assert.True(ipc.ipodGrid.DisplayLayout.Bands[0].Columns["ID"].Hidden);
				Assert.StartsWith("iPod   (Total: ", ipc.ipodGrid.Text);
				Assert.EndsWith("Songs: 2)", ipc.ipodGrid.Text);

				// Lengths sort as times: 50 secs before 1 min 1 sec.
				ipc.ipodGrid.DisplayLayout.Bands[0].Columns["Length"].SortIndicator = SortIndicator.Ascending;
				Assert.Equal(new string[] { "50 secs", "1 min 1 sec" }, Column(ipc, "Length"));

				// A database marked dirty is shown again, with the active row kept.
				ipc.ipodGrid.Rows[1].Activate();
				ip.AddSong(db, "Green", "Moby", 1024, 1000);
				db.IsDirty = true;
				ProgramWindow.Pump(delegate { return ipc.ipodGrid.Rows.Count == 3; });
				Assert.EndsWith("Songs: 3)", ipc.ipodGrid.Text);
				Assert.Equal(1, ipc.ipodGrid.ActiveRow.Index);
			}
		}

		[Fact]
		public void Playlists_AreListedWithCountsAndOpenInTheGrid()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod ip = w.Ipod(true);
				Mhbd db = ip.Build(2, "Mix");
				ip.AddSong(db, "Loose", "Solo", 1024, 1000);
				w.AddDevice(ip, db);

				playlistControl plc = w.ShowPlaylists(true);
				Assert.Equal(new string[] { " Add New Playlist", "Mix (2)" },
					plc.lvPlaylists.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s).ToArray());

				ProgramWindow.Select(plc.lvPlaylists, "Mix (2)");
				ProgramWindow.Click(plc, "lvPlaylists_DoubleClick");
				ipodControl ipc = w.Songs(true);
				Assert.True(ipc.Visible);
				Assert.False(plc.Visible);
				Assert.Equal(new string[] { "Song 1", "Song 2" }, Column(ipc, "Title").OrderBy(s => s).ToArray());
				Assert.StartsWith("Mix (2 Songs)  -  iPod", ipc.ipodGrid.Text);

				// F5 shows every song again.
				ProgramWindow.Click(ipc, "miShowAll_Click");
				Assert.Equal(3, ipc.ipodGrid.Rows.Count);
			}
		}
	}
}
