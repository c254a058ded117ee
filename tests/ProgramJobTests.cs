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
		/// <summary>
		/// Reads the text the grid displays, not the raw value, so assertions see formatted values
		/// such as "2 KB".
		/// </summary>
		private static string Cell(UltraGridRow row, string sColumn)
		{
			return row.GetCellText(row.Band.Columns[sColumn]);
		}

		/// <summary>
		/// Cells come in the order of the grid's Rows collection, which the sort assertions depend
		/// on.
		/// </summary>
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
				// Read back from disk so the grid shows what Save wrote, not the objects built in
				// memory.
				db = ip.Read();
				w.AddDevice(ip, db);

				ipodControl ipc = w.Songs(true);
				// "Abba" was added second, so this order comes from the artist sort and not from
				// insertion.
				Assert.Equal(new string[] { "Abba", "Zed" }, Column(ipc, "Artist"));
				// Sizes are passed in bytes: 2048 / 1024 = 2 KB and 3072 / 1024 = 3 KB.
				Assert.Equal(new string[] { "2 KB", "3 KB" }, Column(ipc, "Size"));
				Assert.True(ipc.ipodGrid.DisplayLayout.Bands[0].Columns["ID"].Hidden);
				Assert.StartsWith("iPod   (Total: ", ipc.ipodGrid.Text);
				Assert.EndsWith("Songs: 2)", ipc.ipodGrid.Text);

				// Lengths sort as times: 50 secs before 1 min 1 sec.
				ipc.ipodGrid.DisplayLayout.Bands[0].Columns["Length"].SortIndicator = SortIndicator.Ascending;
				// 50000 ms is "50 secs" and 61000 ms is "1 min 1 sec". Sorted as text, "1 min"
				// would come before "50 secs".
				Assert.Equal(new string[] { "50 secs", "1 min 1 sec" }, Column(ipc, "Length"));

				// A database marked dirty is shown again, with the active row kept.
				ipc.ipodGrid.Rows[1].Activate();
				// The song goes only into the in-memory database, and the refresh does not happen
				// at once. The test therefore waits for the row count instead of asserting
				// straight away.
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
				// "Loose" is not in "Mix". The playlist view leaves it out, and Show All brings
				// the count to 3.
				Mhbd db = ip.Build(2, "Mix");
				ip.AddSong(db, "Loose", "Solo", 1024, 1000);
				w.AddDevice(ip, db);

				playlistControl plc = w.ShowPlaylists(true);
				// Sorted here because the list view's own order is not what is under test. The
				// leading space puts the add entry first.
				Assert.Equal(new string[] { " Add New Playlist", "Mix (2)" },
					plc.lvPlaylists.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(s => s).ToArray());

				ProgramWindow.Select(plc.lvPlaylists, "Mix (2)");
				ProgramWindow.Click(plc, "lvPlaylists_DoubleClick");
				ipodControl ipc = w.Songs(true);
				Assert.True(ipc.Visible);
				Assert.False(plc.Visible);
				Assert.Equal(new string[] { "Song 1", "Song 2" }, Column(ipc, "Title").OrderBy(s => s).ToArray());
				Assert.StartsWith("Mix (2 Songs)  -  iPod", ipc.ipodGrid.Text);

				// Files dragged onto the playlist's grid are refused.
				DragEventArgs dea = new DragEventArgs(new DataObject(DataFormats.FileDrop, new string[] { ip.DbPath }), 0, 0, 0, DragDropEffects.All, DragDropEffects.None);
				// A file drop of the database file itself is offered to the grid while it shows a
				// playlist.
				ProgramWindow.Call(ipc, "ipodGrid_DragEnter", ipc.ipodGrid, dea);
				Assert.Equal(DragDropEffects.None, dea.Effect);

				// F5 shows every song again.
				ProgramWindow.Click(ipc, "miShowAll_Click");
				Assert.Equal(3, ipc.ipodGrid.Rows.Count);
			}
		}

		/// <summary>
		/// A player with two songs in "Mix", and a virtual copy with an empty playlist "Fav".
		/// </summary>
		private static void TwoDevices(ProgramWindow w, out LibraryIpod player, out LibraryIpod vpod)
		{
			player = w.Ipod(true);
			w.AddDevice(player, player.Build(2, "Mix"));
			vpod = w.Ipod(false);
			w.AddDevice(vpod, vpod.Build(0, "Fav"));
		}

		private static Mhit SongTitled(Mhbd db, string sTitle)
		{
			return db.Database.Songs.Cast<Mhit>().SingleOrDefault(s => s.Title == sTitle);
		}

		[Fact]
		public void Transfer_CopiesSongsAndPlaylistsToTheOtherSide()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod player, vpod;
				TwoDevices(w, out player, out vpod);
				ipodControl ipcLeft = w.Songs(true);
				ipodControl ipcRight = w.Songs(false);

				// Song 1 to the virtual copy's songs, Song 2 into its playlist "Fav".
				ipcLeft.ipodGrid.Rows[0].Selected = true;
				// Both transfers are checked only after Dequeue has run them.
				w.Main.TransferRight();
				uint uiFav = vpod.Read().Database.Playlists.Cast<Mhyp>().First(p => p.Title == "Fav").PlaylistID;
				// Pointing the right-hand grid at "Fav" makes the next transfer land in that
				// playlist.
				ipcRight.PlaylistID = uiFav;
				// Cleared so the second transfer carries Song 2 only.
				ipcLeft.ipodGrid.Selected.Rows.Clear();
				ipcLeft.ipodGrid.Rows[1].Selected = true;
				w.Main.TransferRight();
				w.Dequeue();

				Mhbd back = vpod.Read();
				Mhit song1 = SongTitled(back, "Song 1");
				Mhit song2 = SongTitled(back, "Song 2");
				Assert.True(File.Exists(song1.PhysicalPath));
				Assert.StartsWith(vpod.Folder, song1.PhysicalPath);
				Assert.Equal(File.ReadAllBytes(SongTitled(player.Read(), "Song 1").PhysicalPath), File.ReadAllBytes(song1.PhysicalPath));
				// Every song list's master playlist holds both songs, including the one sent into
				// "Fav".
				foreach (Mhsd lists in back.SongLists)
				{
					Assert.Equal(2, lists.MasterPlaylist.NumberOfSongs);
				}
				// The pointer uses the song's id on the virtual copy, not its id on the player.
				Assert.Equal(new int[] { song2.UniqueSongId }, back.Database.GetPlaylistById(uiFav).SongPointers.Select(p => p.SongID).ToArray());
				Assert.Contains("Updated \"iPod\" Successfully", w.Status);

				// The whole playlist "Mix": a new playlist on the right, its songs reused.
				ProgramWindow.Select(w.ShowPlaylists(true).lvPlaylists, "Mix (2)");
				// The right side shows its playlists, so the selected "Mix" goes across as a
				// playlist.
				w.ShowPlaylists(false);
				w.Main.TransferRight();
				w.Dequeue();

				back = vpod.Read();
				// Still 2: the songs already there are reused, not copied again.
				Assert.Equal(2, back.Database.Songs.Count);
				Mhyp mix = back.Database.Playlists.Cast<Mhyp>().First(p => p.Title == "Mix");
				Assert.Equal(2, mix.NumberOfSongs);

				// A song gone from the player by its turn is reported.
				ipcRight.PerformTransfer(ipcLeft.ipodGrid);
				// The transfer is queued first, then its song is deleted from the player, so it is
				// gone by the time its turn comes.
				Assert.True(ipcLeft.GetDatabase().DeleteSong(Convert.ToInt32(ipcLeft.ipodGrid.Selected.Rows[0].Cells["ID"].Value), false));
				string sSaid = null;
				using (ProgramWindow.Answer(delegate(Form f) { sSaid = f.Text; ProgramWindow.Ok(f); }))
				{
					w.Dequeue();
				}
				Assert.Equal("Alert", sSaid);
			}
		}

		[Fact]
		public void Delete_RemovesSongsPlaylistEntriesAndPlaylists()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod ip = w.Ipod(true);
				Mhbd db = ip.Build(3, "Mix");
				uint uiOld = db.AddPlaylist("Old");
				// "Old" holds Song 3, so deleting "Old" with its songs must remove Song 3's file.
				db.Database.GetPlaylistById(uiOld).AddSongPointer(SongTitled(db, "Song 3").UniqueSongId);
				Assert.True(db.Save());
				db = ip.Read();
				w.AddDevice(ip, db);
				string sFile1 = SongTitled(db, "Song 1").PhysicalPath;
				string sFile3 = SongTitled(db, "Song 3").PhysicalPath;
				ipodControl ipc = w.Songs(true);

				// Song 1 from the iPod (Del, confirmed); Song 2 from "Mix" only.
				ipc.ipodGrid.Rows.Cast<UltraGridRow>().Single(r => Cell(r, "Title") == "Song 1").Selected = true;
				// Deleting from the whole library asks for confirmation. Deleting from a playlist
				// at 193 has no answerer.
				using (ProgramWindow.Answer(ProgramWindow.Ok))
				{
					ProgramWindow.Key(ipc, Keys.Delete);
				}
				ipc.PlaylistID = db.Database.Playlists.Cast<Mhyp>().First(p => p.Title == "Mix").PlaylistID;
				// Setting PlaylistID alone does not change the rows. The grid has to be refreshed.
				ipc.RefreshGrid();
				ipc.ipodGrid.Rows.Cast<UltraGridRow>().Single(r => Cell(r, "Title") == "Song 2").Selected = true;
				ProgramWindow.Key(ipc, Keys.Delete);

				// "Old" with its songs, confirmed; then "Mix" alone.
				playlistControl plc = w.ShowPlaylists(true);
				ProgramWindow.Select(plc.lvPlaylists, "Old (1)");
				using (ProgramWindow.Answer(ProgramWindow.Ok))
				{
					ProgramWindow.Click(plc, "miPhysicalDelete_Click");
				}
				// Still "(3)", because the removal of Song 2 has not run yet.
				ProgramWindow.Select(plc.lvPlaylists, "Mix (3)");
				ProgramWindow.Click(plc, "miDeletePlaylist_Click");

				// A player is offered a backup before its database changes.
				using (ProgramWindow.Answer(ProgramWindow.Ok))
				{
					w.Dequeue();
				}

				Mhbd back = ip.Read();
				Assert.Equal(new string[] { "Song 2" }, back.Database.Songs.Cast<Mhit>().Select(s => s.Title).ToArray());
				// Distinct, since the master playlist can appear once per song list.
				Assert.Equal(new string[] { "iPod" }, back.Database.Playlists.Cast<Mhyp>().Select(p => p.Title).Distinct().ToArray());
				Assert.False(File.Exists(sFile1));
				Assert.False(File.Exists(sFile3));
				// Song 2 was only taken out of "Mix", so its file stays.
				Assert.True(File.Exists(SongTitled(back, "Song 2").PhysicalPath));
				Assert.True(File.Exists(ip.DbPath + ".bak"));
			}
		}

		[Fact]
		public void NewPlaylist_IsAddedAndRenamed()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod player, vpod;
				TwoDevices(w, out player, out vpod);
				playlistControl plc = w.ShowPlaylists(false);

				ProgramWindow.Select(plc.lvPlaylists, " Add New Playlist");
				using (ProgramWindow.Answer(ProgramWindow.Name("Road")))
				{
					ProgramWindow.Click(plc, "lvPlaylists_DoubleClick");
				}
				// The new playlist is listed only after the viewer is refreshed.
				plc.RefreshViewer();
				ProgramWindow.Select(plc.lvPlaylists, "Road (0)");
				using (ProgramWindow.Answer(ProgramWindow.Name("Trip")))
				{
					ProgramWindow.Click(plc, "miEditName_Click");
				}

				// Songs dropped on the list with nothing selected go to a new playlist, named here.
				plc.lvPlaylists.SelectedItems.Clear();
				// With no playlist selected, the drop asks for a name and creates that playlist.
				w.Songs(true).ipodGrid.Rows[0].Selected = true;
				using (ProgramWindow.Answer(ProgramWindow.Name("Drop")))
				{
					plc.PerformTransfer(w.Songs(true).ipodGrid);
				}
				w.Dequeue();

				Mhbd back = vpod.Read();
				Assert.Equal(new string[] { "Drop", "Fav", "Trip" },
					back.SongLists[0].GetByType(typeof(Mhyp)).Cast<Mhyp>().Skip(1).Select(p => p.Title).OrderBy(t => t).ToArray());
				Mhyp drop = back.Database.Playlists.Cast<Mhyp>().First(p => p.Title == "Drop");
				Assert.Equal(SongTitled(back, "Song 1").UniqueSongId, drop.SongPointers.Single().SongID);
			}
		}

		[Fact]
		public void Find_DuplicateUnlinkedAndUniqueSongs()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod player = w.Ipod(true);
				Mhbd db = player.CreateDatabase();
				// Two identical "Same" songs make one duplicate. "Other" is also on the virtual
				// copy, so it is not unique.
				Mhit gone = player.AddSong(db, "Same", "X", 2000, 1000);
				player.AddSong(db, "Same", "X", 2000, 1000);
				player.AddSong(db, "Other", "Y", 3000, 1000);
				Assert.True(db.Save());
				w.AddDevice(player, player.Read());
				LibraryIpod vpod = w.Ipod(false);
				Mhbd dbv = vpod.CreateDatabase();
				vpod.AddSong(dbv, "Other", "Y", 3000, 1000);
				Assert.True(dbv.Save());
				w.AddDevice(vpod, vpod.Read());
				ipodControl ipc = w.Songs(true);

				ProgramWindow.Click(ipc, "miDuplicates_Click");
				Assert.Equal(1, ipc.ipodGrid.Rows.Count);
				Assert.StartsWith("Duplicate Songs (1)  -  ", ipc.ipodGrid.Text);

				ProgramWindow.Click(ipc, "miUnique_Click");
				Assert.Equal(new string[] { "Same", "Same" }, Column(ipc, "Title"));
				Assert.StartsWith("Unique Songs (2)  -  ", ipc.ipodGrid.Text);

				// One song without its file and one file without its song; freeing the space
				// deletes the file and queues the song's removal.
				File.Delete(gone.PhysicalPath);
				// The file sits in the player's music folder but no song points to it.
				string sOrphan = player.Folder + @"\iPod_Control\Music\F00\ORPHAN.mp3";
				File.WriteAllBytes(sOrphan, new byte[2048]);
				using (ProgramWindow.Answer(ProgramWindow.Ok))
				{
					ProgramWindow.Click(ipc, "miUnlinked_Click");
				}
				Assert.False(File.Exists(sOrphan));
				// 2 = the files of the remaining "Same" and "Other". The file of gone was removed
				// earlier and the orphan has now been removed.
				Assert.Equal(2, Directory.GetFiles(player.Folder + @"\iPod_Control\Music\F00").Length);
				// The missing song's removal is only queued, so it can be read straight off the
				// queue.
				Mhbd.SongDeletionRequest sdr = (Mhbd.SongDeletionRequest)w.Main.GetLeftIPodControl().GetDatabase().TransferQueue.Dequeue();
				Assert.Equal(gone.UniqueSongId, sdr.SongID);
			}
		}

		[Fact]
		public void Select_AllSimilarAndByTyping()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod ip = w.Ipod(true);
				Mhbd db = ip.CreateDatabase();
				ip.AddSong(db, "One", "Abba", 2000, 1000);
				ip.AddSong(db, "Two", "Abba", 2001, 1000);
				ip.AddSong(db, "Three", "Yes", 2002, 1000);
				Assert.True(db.Save());
				w.AddDevice(ip, ip.Read());
				ipodControl ipc = w.Songs(true);

				// Before any row is active, Select Similar selects nothing.
				ProgramWindow.Click(ipc, "miSimilarSongs_Click");
				// No row is active yet, so there is nothing to compare against.
				Assert.Equal(0, ipc.ipodGrid.Selected.Rows.Count);

				ProgramWindow.Key(ipc, Keys.Control | Keys.A);
				Assert.Equal(3, ipc.ipodGrid.Selected.Rows.Count);
				Assert.Equal("3 Songs Selected", w.Status);

				// Typing "y" finds the first artist starting with it.
				ProgramWindow.Key(ipc, Keys.Y);
				// Typing moves the active row and replaces the Ctrl+A selection with that single
				// row.
				Assert.Equal("Yes", Cell(ipc.ipodGrid.ActiveRow, "Artist"));
				Assert.Equal(1, ipc.ipodGrid.Selected.Rows.Count);

				ipc.ipodGrid.Rows[0].Activate();
				ProgramWindow.Key(ipc, Keys.Control | Keys.Shift | Keys.A);
				Assert.Equal(new string[] { "Abba", "Abba" }, ipc.ipodGrid.Selected.Rows.Cast<UltraGridRow>().Select(r => Cell(r, "Artist")).ToArray());
				// Similar means the same artist as the active row. The status splits over two
				// lines.
				Assert.Equal("2 Songs Selected Matching\n\"Abba\"", w.Status);
			}
		}

		[Fact]
		public void BackupThenRestore_BringsTheDatabaseBack()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod ip = w.Ipod(true);
				Mhbd db = ip.Build(1);
				w.AddDevice(ip, db);
				byte[] baSaved = File.ReadAllBytes(ip.DbPath);

				// While another program holds the lock (30 seconds), no backup is made.
				File.WriteAllText(ip.LockPath, "");
				// An empty lock file is enough to block the backup.
				Assert.False(virtualipod.Utils.Data.BackupDatabase(db, w.Main));
				File.Delete(ip.LockPath);

				ProgramWindow.Click(w.Songs(true), "pbBackup_Click");
				db.AddPlaylist("Later");
				// AddPlaylist writes the file, so it now differs from the backup.
				Assert.NotEqual(baSaved, File.ReadAllBytes(ip.DbPath));
				using (ProgramWindow.Answer(ProgramWindow.Ok))
				{
					ProgramWindow.Click(w.Songs(true), "pbRestore_Click");
				}

				Assert.Equal(baSaved, File.ReadAllBytes(ip.DbPath));
				Assert.Equal("Restore Completed Successfully", w.Status);
				// Dirty because the in-memory copy still holds "Later", which the restored file
				// does not.
				Assert.True(db.IsDirty);
			}
		}

		[Fact]
		public void OutsideChange_IsNoticedAndRetainingQueuesASave()
		{
			using (ProgramWindow w = new ProgramWindow())
			{
				LibraryIpod ip = w.Ipod(true);
				Mhbd db = ip.Build(1);
				w.AddDevice(ip, db);
				// A write time after loading makes the file look changed by another program.
				File.SetLastWriteTime(ip.DbPath, DateTime.Now.AddMinutes(1));

				// The checker runs on its own background thread and is aborted once the test has
				// what it needs.
				System.Threading.Thread t = new System.Threading.Thread(delegate() { ProgramWindow.Call(w.Main, "updateChecker"); });
				t.IsBackground = true;
				string sTitle = null;
				using (ProgramWindow.Answer(delegate(Form f) { sTitle = f.Text; ProgramWindow.Ok(f); }))
				{
					t.Start();
					// Answering OK keeps the program's copy, which queues a save over the outside
					// change.
					ProgramWindow.Pump(delegate { return db.TransferQueue.Count > 0; });
				}
				t.Abort();
				Assert.Equal("Modification Alert!", sTitle);
				Assert.IsType<Mhbd.SaveRequest>(db.TransferQueue.Peek());

				// Unplugged, its tab and entry go on the window's thread.
				bool bOffThread = true;
				// Starts true, so the assertion also fails if the removal never happens.
				ProgramWindow.Field<Control>(w.Main, "tcLeft").ControlRemoved += delegate { bOffThread = w.Main.InvokeRequired; };
				File.Delete(ip.DbPath);
				t = new System.Threading.Thread(delegate() { ProgramWindow.Call(w.Main, "updateChecker"); });
				t.IsBackground = true;
				using (ProgramWindow.Answer(delegate(Form f) { sTitle = f.Text; ProgramWindow.Ok(f); }))
				{
					t.Start();
					ProgramWindow.Pump(delegate { return sTitle == "Disconnection Alert"; });
				}
				t.Abort();
				Assert.False(bOffThread);
				Assert.Equal(0, w.Main.htDevices.Count);
			}
		}

		[Fact]
		public void Transfer_StopsPastTheEvaluationLimit()
		{
			// The counter file is named from the program's version.
			string sFile = "virtualipod_eval_" + typeof(virtualipod.main).Assembly
				.GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false).Cast<System.Reflection.AssemblyInformationalVersionAttribute>().Single().InformationalVersion.Substring(0, 5).Replace(".", "_") + ".txt";
			// The version's first five characters, with dots turned into underscores, name the
			// file. The user's count is kept so it can be put back.
			string sSaved = virtualipod.Utils.IsoStorage.getValue("TransferCount", sFile);
			try
			{
				virtualipod.Utils.IsoStorage.writeValue("TransferCount", "100", sFile);
				using (ProgramWindow w = new ProgramWindow())
				{
					LibraryIpod player, vpod;
					TwoDevices(w, out player, out vpod);
					// As in an evaluation start, where this timer is on.
					ProgramWindow.Field<Timer>(w.Main, "tmLicense").Enabled = true;
					ProgramWindow.Key(w.Songs(true), Keys.Control | Keys.A);
					w.Main.TransferRight();
					w.Dequeue();

					// At 100, one more transfer passes (Song 1, count 101). The next one is
					// refused.
					Assert.Equal(new string[] { "Song 1" }, vpod.Read().Database.Songs.Cast<Mhit>().Select(s => s.Title).ToArray());
					Assert.Equal("101", virtualipod.Utils.IsoStorage.getValue("TransferCount", sFile));
				}
			}
			finally
			{
				virtualipod.Utils.IsoStorage.writeValue("TransferCount", sSaved, sFile);
			}
		}
	}
}
