using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using garrolor.ipod.itunes.record;
using Xunit;
using Sd = garrolor.ipod.itunes.itunessd;

namespace tests
{
	/// <summary>
	/// One test for each job the program asks of the library.
	/// </summary>
	public class LibraryJobTests
	{
		[Fact]
		public void Open_RefusesTheKeysTheProgramHoldsAndReadsNothing()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				ip.Build(1);
				// main.cs and VirtualDialog.cs set these keys.
				foreach (string key in new[] { "YOUR-LIBRARY-KEY-1", "YOUR_LIBRARY_KEY" })
				{
					Mhbd db = new Mhbd();
					db.Key = key;
					db.Key2 = "YOUR-LIBRARY-KEY";
					// Each refused key must leave Path empty, read no records or songs, and leave
					// no lock file behind.
					Assert.False(db.Open(ip.DbPath));
					Assert.Equal("", db.Path);
					Assert.Empty(db.ChildRecords);
					Assert.Empty(db.Database.Songs);
					Assert.False(File.Exists(ip.LockPath));
				}
			}
		}

		[Fact]
		public void ReadDatabase_ParsesTheTreeAndIndexesUnderTheLock()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd built = ip.CreateDatabase();
				Mhit a = ip.AddSong(built, "Song", "Artist", 3000, 205000);
				ip.AddSong(built, "Song", "Artist", 3000, 205000);
				ip.AddSong(built, "Other", "Artist", 1536, 61000);
				Assert.True(built.Save());
				// A lock file left in place beforehand is gone after the read, so reading ends by
				// releasing the lock.
				File.WriteAllText(ip.LockPath, "");

				Mhbd db = ip.Read();

				Assert.False(File.Exists(ip.LockPath));
				// The header's total size is the whole file's length.
				Assert.Equal(new FileInfo(ip.DbPath).Length, db.Header.TotalSize);
				Assert.Equal(3, db.ListContainers.Count);
				Assert.Equal(3, db.MasterList.SongHeader.NumberOfSongs);
				Mhit[] songs = db.MasterList.GetByType(typeof(Mhit)).Cast<Mhit>().ToArray();
				Assert.Equal(new[] { 0, 1, 2 }, songs.Select(s => s.UniqueSongId));
				Assert.Equal(new[] { "Song", "Song", "Other" }, songs.Select(s => s.Title));
				Assert.Equal(3, songs[2].NoofMhodRecs);
				Assert.Equal(61000, songs[2].SongLength);
				foreach (Mhsd lists in db.SongLists)
				{
					Assert.Equal(1, lists.PlaylistHeader.NumberOfPlaylists);
					Assert.Equal("iPod", lists.MasterPlaylist.Title);
					Assert.Equal(new[] { 0, 1, 2 }, lists.MasterPlaylist.SongPointers.Select(p => p.SongID));
				}

				DataBase idx = db.Database;
				Assert.Equal(songs, idx.Songs.Cast<Mhit>());
				Assert.Same(songs[1], idx.SongsById[1]);
				// DBId is the unique id plus one: song 1 has DBId 2.
				Assert.Same(songs[1], idx.SongsByDbId[2UL]);
				Assert.Same(songs[2], idx.SongsByFile[Path.GetFullPath(songs[2].PhysicalPath)]);
				Assert.True(File.Exists(songs[2].PhysicalPath));
				Assert.True(idx.SongExists(songs[2].HashKey));
				// The first two songs are equal in every value given, so their shared hash is
				// listed once as a duplicate.
				Assert.Equal(new[] { a.HashKey }, idx.DuplicateSongsByHash.Cast<string>());
				Assert.Equal(3, idx.SongGrid.Count);
				Assert.Equal(2, idx.Playlists.Count);
			}
		}

		[Fact]
		public void Save_WritesTheTreeBackByteForByteAndReleasesTheLock()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(2);
				string copy = ip.DbPath + ".copy";

				Assert.True(db.Save(copy));

				// Saving must give the very bytes of the file at DbPath.
				Assert.Equal(File.ReadAllBytes(ip.DbPath), File.ReadAllBytes(copy));
				Assert.False(File.Exists(ip.LockPath));
				// A folder that does not exist makes Save return false rather than throw.
				Assert.False(db.Save(ip.Folder + @"\missing\iTunesDB"));
			}
		}

		[Fact]
		public void Playlists_AddRenameAndSongPointersAreSaved()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(2);

				// The built file already has list 2 ("Mix"), so the next id is 3, and the one
				// after that is 4.
				uint id = db.AddPlaylist("Road");

				// There is no Save call before this read: AddPlaylist writes the file itself.
				Mhbd back = ip.Read();
				Assert.Equal(3u, id);
				foreach (Mhsd lists in back.SongLists)
				{
					Assert.Equal(3, lists.PlaylistHeader.NumberOfPlaylists);
					Assert.Equal("Road", lists.GetByType(typeof(Mhyp)).Cast<Mhyp>().Single(p => p.PlaylistID == id).Title);
				}
				Mhyp road = back.Database.GetPlaylistById(id);
				road.Title = "Road Trip";
				road.AddSongPointer(1);
				Mhyp.GridData row = (Mhyp.GridData)Assert.Single(back.Database.PlaylistGrid);
				Assert.Equal("Road Trip", row.PLNAME);
				// Song pointer 1 is the song with id 1, titled "Song 2": ids count from 0, titles
				// from 1.
				Assert.Equal("Song 2", row.Title);
				Assert.True(back.Save());

				Mhyp again = ip.Read().Database.GetPlaylistById(id);
				Assert.Equal("Road Trip", again.Title);
				Assert.Equal(1, again.NumberOfSongs);
				Assert.Equal(1, Assert.Single(again.SongPointers).SongID);

				// Removing changes the live playlist, its count and the grid at once, before any
				// save.
				Assert.True(road.RemoveSongPointer(1));
				Assert.Empty(road.SongPointers);
				Assert.Equal(0, road.NumberOfSongs);
				Assert.Empty(back.Database.PlaylistGrid);

				// A playlist made from a title and song ids, or from song pointers.
				Mhlp header = back.SongLists[0].PlaylistHeader;
				Mhyp gym = new Mhyp("Gym", new[] { 0, 1 }, header);
				Assert.Equal("Gym", gym.Title);
				Assert.Equal(new[] { 0, 1 }, gym.SongPointers.Select(p => p.SongID));
				// A new Mhip points at song 0.
				Mhyp run = new Mhyp("Run", new System.Collections.ArrayList { new Mhip(header) }, header);
				Assert.Equal("Run", run.Title);
				Assert.Equal(0, Assert.Single(run.SongPointers).SongID);
			}
		}

		[Fact]
		public void DeletePlaylist_ByIdByNameAndByInstance()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(1);
				db.AddPlaylist("Road");
				db.AddPlaylist("Gym");
				Mhsd first = db.SongLists[0];
				Mhyp gym = db.Database.GetPlaylistById(4);

				Assert.True(db.DeletePlaylist(2u));
				// A second delete of the same id finds nothing and returns false.
				Assert.False(db.DeletePlaylist(2u));
				Assert.Null(db.Database.GetPlaylistById(2));
				// The list is removed from the second song-list container too, not only the first.
				Assert.DoesNotContain(db.SongLists[1].ChildRecords.OfType<Mhyp>(), p => p.PlaylistID == 2);
				// Names match without regard to case.
				Assert.True(db.DeletePlaylist("ROAD"));
				Assert.True(db.DeletePlaylist(gym));
				Assert.False(db.DeletePlaylist("no such list"));

				Assert.Equal(new[] { "iPod" }, first.GetByType(typeof(Mhyp)).Cast<Mhyp>().Select(p => p.Title));
				Assert.Equal(1, first.PlaylistHeader.NumberOfPlaylists);
				Assert.DoesNotContain(gym, db.Database.Playlists.Cast<Mhyp>());
				Assert.True(db.Save());
				Assert.Single(ip.Read().SongLists[0].GetByType(typeof(Mhyp)));
			}
		}

		[Fact]
		public void CopySongFromAnotherDatabase_GivesNewIdsPointersIndexesAndTheFile()
		{
			using (LibraryIpod src = new LibraryIpod())
			using (LibraryIpod dst = new LibraryIpod())
			{
				Mhbd from = src.Build(2, titlePrefix: "Other");
				Mhbd mDest = dst.Build(0);
				Mhit mhSong = (Mhit)from.Database.SongsById[1];

				// As the program does it (main.cs).
				Mhbd mOther = new Mhbd();
				Mhit mhDestSong = (Mhit)mhSong.CopyRecord(mOther);
				// AddSong gives the copy the next free ids in mDest, id 0 and DBId 1 since mDest
				// is empty, while the source keeps id 1.
				Assert.True(mDest.MasterList.AddSong(ref mhDestSong, true));
				// After AddSong the copy's PhysicalPath lies under the destination folder, which
				// is where CopyFile puts the file.
				Assert.True(Mhit.CopyFile(mhSong, mhDestSong));

				Assert.Equal(0, mhDestSong.UniqueSongId);
				Assert.Equal(1UL, mhDestSong.DBId);
				Assert.Equal(1, mhSong.UniqueSongId);
				Assert.Equal("Other 2", mhDestSong.Title);
				Assert.StartsWith(dst.Folder, mhDestSong.PhysicalPath);
				Assert.Equal(File.ReadAllBytes(mhSong.PhysicalPath), File.ReadAllBytes(mhDestSong.PhysicalPath));
				Assert.Same(mhDestSong, mDest.Database.SongsByFile[Path.GetFullPath(mhDestSong.PhysicalPath)]);
				Assert.Same(mhDestSong, mDest.Database.SongsByDbId[1UL]);
				Assert.True(mDest.Database.SongExists(mhSong.HashKey));
				foreach (Mhsd lists in mDest.SongLists)
				{
					Assert.Equal(0, Assert.Single(lists.MasterPlaylist.SongPointers).SongID);
				}
				Assert.True(mDest.Save());
				Mhbd back = dst.Read();
				Assert.Equal(1, back.MasterList.SongHeader.NumberOfSongs);
				Assert.Equal("Other 2", ((Mhit)back.Database.SongsById[0]).Title);
				// The source database keeps both its songs.
				Assert.Equal(2, from.Database.Songs.Count);
			}
		}

		[Fact]
		public void DeleteSong_RemovesItFromEveryPlaylistTheIndexesTheShuffleDatabaseAndTheDisk()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(2, shuffle: true);
				Mhit song = (Mhit)db.Database.SongsById[0];
				string file = song.PhysicalPath;
				Assert.Equal(2, db.iTunesSD.ChildRecordCount);

				// True as the second argument also deletes the file on disk.
				Assert.True(db.DeleteSong(0, true));

				Assert.False(File.Exists(file));
				Assert.False(db.Database.SongsById.ContainsKey(0));
				Assert.False(db.Database.SongsByFile.ContainsKey(Path.GetFullPath(file)));
				Assert.False(db.Database.SongExists(song.HashKey));
				Assert.Single(db.Database.SongGrid);
				Assert.DoesNotContain(db.Database.Playlists.Cast<Mhyp>().SelectMany(p => p.SongPointers), p => p.SongID == 0);
				Assert.Equal(1, db.MasterList.SongHeader.NumberOfSongs);
				// The shuffle database loses the song's record too.
				Assert.Equal(1, db.iTunesSD.ChildRecordCount);
				// Deleting an id that is already gone returns false.
				Assert.False(db.DeleteSong(0, true));
				Assert.True(db.Save());
				Mhbd back = ip.Read();
				Assert.Equal("Song 2", ((Mhit)Assert.Single(back.Database.Songs)).Title);
				Assert.Equal(1, back.iTunesSD.ChildRecordCount);
			}
		}

		[Fact]
		public void DeleteSongFromPlaylist_KeepsTheSongAndItsMasterPointers()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(2);

				// Removes song 0 from playlist 2 only; the song and the master list's pointers
				// stay.
				Assert.True(db.DeleteSongFromPlaylist(0, 2));

				foreach (Mhsd lists in db.SongLists)
				{
					Mhyp mix = lists.GetByType(typeof(Mhyp)).Cast<Mhyp>().Single(p => p.PlaylistID == 2);
					Assert.Equal(1, Assert.Single(mix.SongPointers).SongID);
					Assert.Equal(2, lists.MasterPlaylist.SongPointers.Length);
				}
				Assert.Equal(2, db.Database.Songs.Count);
			}
		}

		[Fact]
		public void ShuffleDatabase_OpenSaveAddAndDeleteSongs()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Sd.Mhbd sd = ip.CreateShuffleDatabase();
				foreach (string name in new[] { "A", "B" })
				{
					Sd.Mhit song = new Sd.Mhit();
					Assert.Null(song.Root);
					song.Parent = sd;
					song.FileName = "/iPod_Control/Music/F00/" + name + ".mp3";
					Assert.True(song.UpdateBaseRecord((sbyte)1, 557));
					Assert.True(sd.AddSong(song));
				}
				Assert.True(sd.Save());
				// An 18-byte header plus 558 bytes for each song: 18 + 2 × 558 = 1134.
				Assert.Equal(18 + 2 * 558, new FileInfo(ip.SdPath).Length);

				Sd.Mhbd back = ip.OpenShuffleDatabase();
				Assert.Equal(2, back.ChildRecordCount);
				// DeleteSong takes the path with colons, though FileName holds slashes; an unknown
				// path returns false.
				Assert.True(back.DeleteSong(":iPod_Control:Music:F00:A.mp3"));
				Assert.False(back.DeleteSong(":iPod_Control:Music:F00:C.mp3"));
				Assert.True(back.Save());

				Sd.Mhbd again = ip.OpenShuffleDatabase();
				Assert.Equal(1, again.ChildRecordCount);
				Sd.Mhit left = (Sd.Mhit)Assert.Single(again.ChildRecords);
				Assert.Equal("/iPod_Control/Music/F00/B.mp3", left.FileName);
				Assert.True(left.UnknownFlag);
			}
		}

		[Fact]
		public void PropertyNodes_ListsARecordsPropertiesUnderATreeNode()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.Build(1, shuffle: true);
				TreeNode[] song = Properties(n => ((Mhit)db.Database.Songs[0]).PropertyNodes(n));
				// Fixed fields carry no tag; properties such as Title carry their own name as tag.
				Assert.Contains(song, t => t.Text == "RecType = mhit" && t.Tag == null);
				Assert.Contains(song, t => t.Text == "Title = Song 1" && (string)t.Tag == "Title");

				// A getter that throws (no root to find the path from) is left out.
				TreeNode[] detached = Properties(n => new Mhit(db.MasterList).PropertyNodes(n));
				Assert.Contains(detached, t => t.Text == "UniqueSongId = 0");
				Assert.DoesNotContain(detached, t => t.Text.StartsWith("PhysicalPath"));

				Sd.Mhit sdSong = (Sd.Mhit)db.iTunesSD.ChildRecords[0];
				TreeNode[] shuffle = Properties(sdSong.PropertyNodes);
				Assert.Contains(shuffle, t => t.Text == "FileName = " + sdSong.FileName && (string)t.Tag == "FileName");
				Assert.StartsWith("/iPod_Control/Music/F00/", sdSong.FileName);
			}
		}

		[Fact]
		public void AddSongFromValues_IsSavedAndReadBackAsGiven()
		{
			using (LibraryIpod ip = new LibraryIpod())
			{
				Mhbd db = ip.CreateDatabase();
				DateTime modified = new DateTime(2024, 12, 25, 18, 30, 5), played = new DateTime(2024, 12, 31, 23, 59, 59);
				// never is the Mac date 0, that is 1 January 1904.
				DateTime added = new DateTime(2024, 12, 1, 8, 0, 0), never = db.FromMacDate(0);
				Mhit a = null, b = null;
				Assert.True(db.MasterList.SongHeader.AddSong(0, 7, true, 0, 80, modified, 4000000, 215000, 3, 12, 2024, 256, 44100, 90,
					10, 200000, 1234, 9, played, 1, 2, 5, added, 500, 70UL, false, 60, 120, ref a));
				// One-byte fields set afterwards keep the fields beside them.
				a.Compilation = 1;
				a.Checked = true;
				a.RememberPlaybackPos = true;
				a.SkipWhenShuffling = true;
				a.AppRating = 60;
				Assert.True(db.MasterList.SongHeader.AddSong(0, 8, false, 0, 0, added, 3000, 1000, 1, 1, 1999, 128, 22050, 0,
					0, 0, 0, 0, never, 0, 0, 0, added, 0, 71UL, false, 0, 0, ref b));
				Assert.True(db.Save());

				Mhit[] back = ip.Read().Database.Songs.Cast<Mhit>().ToArray();
				// PlayCount2 reads back as 9 like PlayCount; Checked reads true and Compilation 1,
				// as set after AddSong.
				Assert.Equal(new object[] { 7, true, (byte)1, (byte)80, modified, 4000000, 215000, 3, 12, 2024, 256, (ushort)44100, 90,
					10, 200000, 1234, 9, 9, played, 1, 2, 5, added, 500, 70UL, true, 60, (short)120, true, true }, Values(back[0]));
				Mhit second = back[1];
				Assert.Equal(new object[] { 8, false, added, never, added, 71UL, false },
					new object[] { second.UniqueSongId, second.Visible, second.LastModified, second.LastPlayed, second.DateAdded, second.DBId, second.Checked });
			}
		}

		/// <summary>
		/// The order here must match the expected arrays.
		/// </summary>
		private static object[] Values(Mhit s)
		{
			return new object[] { s.UniqueSongId, s.Visible, s.Compilation, s.Rating, s.LastModified, s.FileSizeBytes, s.SongLength, s.Track,
				s.Songs, s.Year, s.BitRate, s.SampleRate, s.Volume, s.StartTime, s.StopTime, s.SoundCheck, s.PlayCount, s.PlayCount2,
				s.LastPlayed, s.CDNumber, s.CDs, s.UserId, s.DateAdded, s.Bookmark, s.DBId, s.Checked, s.AppRating, s.BPM,
				s.SkipWhenShuffling, s.RememberPlaybackPos };
		}

		/// <summary>
		/// Runs the lister on a fresh node, expects exactly one child named "Properties", and
		/// returns that child's nodes.
		/// </summary>
		private static TreeNode[] Properties(System.Action<TreeNode> list)
		{
			TreeNode parent = new TreeNode("record");
			list(parent);
			TreeNode properties = Assert.Single(parent.Nodes.Cast<TreeNode>());
			Assert.Equal("Properties", properties.Text);
			return properties.Nodes.Cast<TreeNode>().ToArray();
		}
	}
}
