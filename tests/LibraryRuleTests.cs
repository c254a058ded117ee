using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using garrolor.ipod.itunes.record;
using Xunit;
using Sd = garrolor.ipod.itunes.itunessd;

namespace tests
{
	/// <summary>
	/// The rules that the jobs rest on.
	/// </summary>
	public class LibraryRuleTests
	{
		[Fact]
		public void GridRows_ShowKilobytesLengthAsTextAndStars_AndSkipPointersToUnknownSongs()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(1);
				Mhit song = (Mhit)db.Database.Songs[0];
				song.FileSizeBytes = 3071;
				song.SongLength = 3725000;
				song.Rating = 60;

				Mhit.GridData row = db.Database.GetSongGridData(song);
				// Size is in kilobytes without rounding: 3071 / 1024 is about 2.999.
				Assert.Equal(3071 / 1024d, row.Size);
				// 3725000 ms is 3725 s, which is 1 hr, 2 mins and 5 secs.
				Assert.Equal("1 hr 2 mins 5 secs", row.Length);
				// A stored 60 shows as 3.
				Assert.Equal(3, row.Rating);

				// A pointer to the unknown song 99 gives no row; it is removed afterwards.
				db.Database.GetPlaylistById(2).AddSongPointer(99);
				Mhyp.GridData listRow = (Mhyp.GridData)Assert.Single(db.Database.GetPlaylistGridData(2));
				Assert.Equal("Mix", listRow.PLNAME);
				Assert.Equal("Song 1", listRow.Title);
				Assert.Equal(3, listRow.Rating);
				Assert.True(db.Database.GetPlaylistById(2).RemoveSongPointer(99));
			}
		}

		[Fact]
		public void MSecToTimeString_NamesEachUnitAndShowsLowerUnitsOnceAHigherOneShows()
		{
			// Zero gives an empty string; parts of a second are dropped, so 2999 is 2 secs.
			Assert.Equal("", DataBase.MSecToTimeString(0));
			Assert.Equal("1 sec", DataBase.MSecToTimeString(1000));
			Assert.Equal("2 secs", DataBase.MSecToTimeString(2999));
			Assert.Equal("1 min 0 secs", DataBase.MSecToTimeString(60000));
			Assert.Equal("1 min 1 sec", DataBase.MSecToTimeString(61000));
			Assert.Equal("1 hr 0 mins 0 secs", DataBase.MSecToTimeString(3600000));
			Assert.Equal("2 hrs 2 mins 5 secs", DataBase.MSecToTimeString(7325000));
		}

		[Fact]
		public void MacDates_CountSecondsFrom1904()
		{
			RecordBase rb = new RecordBase();
			DateTime when = new DateTime(2024, 12, 25, 5, 6, 7);

			Assert.Equal(new DateTime(1904, 1, 1), rb.FromMacDate(0));
			// 1904 to 1970 is 2082844800 seconds.
			Assert.Equal(new DateTime(1970, 1, 1), rb.FromMacDate(2082844800));
			Assert.Equal(2082844800u, rb.ToMacDate(new DateTime(1970, 1, 1)));
			// DateTime.MinValue, which lies before 1904, maps to 0.
			Assert.Equal(0u, rb.ToMacDate(DateTime.MinValue));
			Assert.Equal(when, rb.FromMacDate(rb.ToMacDate(when)));
			Assert.Equal(0u, rb.ToMacDate(rb.FromMacDate(0)));
		}

		[Fact]
		public void MetaData_IsStoredTwoBytesACharacter_ReplacedInPlace_AndSizedUpTheTree_AndSmartFlagsTakeOneByte()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.CreateDatabase();
				Mhit song = ip.AddSong(db, "Ab", "X", 10, 1000);
				Mhod title = song.ChildRecords.OfType<Mhod>().Single(m => m.Type == Mhod.Types.TITLE);
				Assert.Equal(4, title.LengthBytes);
				// Two bytes per character: "Ab" is 4 bytes in a 44-byte record, leaving 40 fixed;
				// "Abc" gives 6 and 46.
				Assert.Equal(44, title.Header.TotalSize);

				song.Title = "Abc";
				song.Album = "Zoë ő";
				Mhod spl;
				db.SongLists[0].MasterPlaylist.AddMetaData(Mhod.Types.SPL_SMART_PLAYLIST_DATA, "", out spl);
				spl.SPL_DATA_CheckRules = true;
				spl.SPL_DATA_LiveUpdate = true;

				// Setting Title replaces the text in the same Mhod.
				Assert.Same(title, song.ChildRecords.OfType<Mhod>().Single(m => m.Type == Mhod.Types.TITLE));
				Assert.Equal(6, title.LengthBytes);
				Assert.Equal(46, title.BaseRecord.Length);
				// The album set above adds a fourth Mhod to the three that AddSong made.
				Assert.Equal(4, song.NoofMhodRecs);
				Assert.Equal(song.Header.ActualSize, song.Header.TotalSize);
				// The growth is carried up to the database header.
				Assert.Equal(db.Header.ActualSize, db.Header.TotalSize);
				Assert.True(db.Save());
				Mhbd read = ip.Read();
				Mhit back = (Mhit)read.Database.Songs[0];
				Assert.Equal("Abc", back.Title);
				Assert.Equal("Zoë ő", back.Album);
				spl = read.SongLists[0].MasterPlaylist.ChildRecords.OfType<Mhod>().Single(m => m.Type == Mhod.Types.SPL_SMART_PLAYLIST_DATA);
				Assert.True(spl.SPL_DATA_CheckRules && spl.SPL_DATA_LiveUpdate);
				Assert.Equal(4, back.NoofMhodRecs);
			}
		}

		[Fact]
		public void Lock_IsTheLockFile_SaveWaitsForItAndReleasesIt()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(1);

				Assert.True(db.Database.WaitForLock());
				Assert.True(db.IsLocked);
				Assert.True(File.Exists(ip.LockPath));

				Thread holder = new Thread(() => { Thread.Sleep(500); db.Database.UnLock(); });
				holder.Start();
				Stopwatch sw = Stopwatch.StartNew();
				Assert.True(db.Save());
				// Save waited for the other thread to release the lock after 500 ms; 400 leaves
				// slack for the timer.
				Assert.True(sw.ElapsedMilliseconds >= 400);
				holder.Join();

				Assert.False(db.IsLocked);
				// A second UnLock returns false.
				Assert.False(db.Database.UnLock());
			}
		}

		[Fact]
		public void Open_ReadsNothingFromAMissingShuffleFile_AndRefusesCutFiles()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				ip.Build(0);
				byte[] db = File.ReadAllBytes(ip.DbPath);
				// The size field at byte 4 now claims one byte more than the file holds; the read
				// is refused and leaves no lock.
				BitConverter.GetBytes(db.Length + 1).CopyTo(db, 4);
				File.WriteAllBytes(ip.DbPath, db);
				Assert.False(new Mhbd().ReadDatabase(ip.DbPath));
				Assert.False(File.Exists(ip.LockPath));
				File.WriteAllBytes(ip.DbPath, new byte[] { 0x6D, 0x68, 0x62, 0x64, 0 });
				Assert.False(new Mhbd().ReadDatabase(ip.DbPath));

				Sd.Mhbd sd = new Sd.Mhbd();
				// A shuffle file that does not exist opens as empty rather than failing.
				Assert.True(sd.Open(ip.SdPath));
				Assert.Empty(sd.ChildRecords);

				ip.CreateShuffleDatabase();
				byte[] header = File.ReadAllBytes(ip.SdPath);
				// Bytes past what the header describes make Open fail, and so does a changed byte
				// 8.
				File.WriteAllBytes(ip.SdPath, header.Concat(new byte[100]).ToArray());
				Assert.False(new Sd.Mhbd().Open(ip.SdPath));

				header[8] = 200;
				File.WriteAllBytes(ip.SdPath, header);
				Assert.False(new Sd.Mhbd().Open(ip.SdPath));
			}
		}

		[Fact]
		public void ReadDatabase_CountsNoSongsOrPlaylistsInNewHeaders_AndKeepsEveryPlaylistPastTwelve()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Assert.True(ip.CreateDatabase(null).Save());
				Mhbd empty = ip.Read();
				Assert.Equal(0, empty.MasterList.SongHeader.NumberOfSongs);
				Assert.Equal(0, empty.SongLists[0].PlaylistHeader.NumberOfPlaylists);

				Mhbd db = ip.Build(0);
				for (int n = 0; n < 12; n++)
				{
					db.AddPlaylist("List " + n);
				}
				foreach (Mhsd lists in ip.Read().SongLists)
				{
					// The 12 added lists plus the two that Build made, with none dropped.
					Assert.Equal(14, lists.GetChildCount(typeof(Mhyp)));
					Assert.Equal("iPod", lists.MasterPlaylist.Title);
				}
			}
		}
	}
}
