using System;
using System.IO;
using garrolor.ipod.itunes.record;
using Xunit;
using Sd = garrolor.ipod.itunes.itunessd;

namespace tests
{
	/// <summary>
	/// A throw-away iPod folder under the temp folder, with databases built, saved and read back
	/// through the library's own code. Paths use backslashes, as on Windows (run under
	/// MONO_IOMAP=all), so that Mhit.PhysicalPath and Mhbd.MusicPath work as there.
	/// Dispose deletes the folder and everything in it.
	/// </summary>
	internal sealed class LibraryIpod : IDisposable
	{
		public readonly string Folder;
		public readonly string DbPath;
		public string SdPath { get { return DbPath.Replace("iTunesDB", "iTunesSD"); } }
		public string LockPath { get { return DbPath.Replace("iTunesDB", "iTunesLock"); } }

		public LibraryIpod() : this(Path.GetTempPath() + "vipodtest" + Guid.NewGuid().ToString("N"))
		{
		}

		public LibraryIpod(string folder)
		{
			Folder = folder;
			DbPath = Folder + @"\iPod_Control\iTunes\iTunesDB";
			Directory.CreateDirectory(Folder + @"\iPod_Control\iTunes");
		}

		/// <summary>
		/// An empty database, saved: a song list (type 1) with its song header, and two playlist
		/// containers (types 2 and 3), each with a playlist header and the master playlist (unless
		/// null) that Mhsd.AddSong points every new song from.
		/// </summary>
		public Mhbd CreateDatabase(string master = "iPod")
		{
			Mhbd db = new Mhbd();
			db.Path = DbPath;
			Mhsd songs = AddContainer(db, 1);
			Mhlt mhlt = new Mhlt(songs);
			mhlt.Parent = songs;
			songs.AddRecord(mhlt);
			foreach (int listType in new int[] { 2, 3 })
			{
				Mhsd lists = AddContainer(db, listType);
				Mhlp mhlp = new Mhlp(lists);
				mhlp.Parent = lists;
				lists.AddRecord(mhlp);
			}
			if (master != null)
			{
				db.AddPlaylist(master);
			}
			return db;
		}

		/// <summary>
		/// Writes a small MP3 file of sizeBytes under iPod_Control\Music\F00 and adds a song for it
		/// with Mhsd.AddSong (new ids, a pointer in each master playlist, the indexes, and the
		/// iTunesSD entry when db.iTunesSD is set). Does not save.
		/// </summary>
		public Mhit AddSong(Mhbd db, string title, string artist, int sizeBytes, int lengthMs)
		{
			string name = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper() + ".mp3";
			Directory.CreateDirectory(Folder + @"\iPod_Control\Music\F00");
			File.WriteAllBytes(Folder + @"\iPod_Control\Music\F00\" + name, Mp3(sizeBytes));

			Mhit song = new Mhit(db.MasterList);
			song.Title = title;
			song.Artist = artist;
			song.WhereOnIPod = ":iPod_Control:Music:F00:" + name;
			song.FileSizeBytes = sizeBytes;
			song.SongLength = lengthMs;
			Assert.True(db.MasterList.AddSong(ref song, true));
			return song;
		}

		/// <summary>
		/// Saves a database of songCount songs ("{titlePrefix} n" by "Artist n", 2000 + n bytes,
		/// 60 + n seconds) and one user playlist holding them all, and returns it read back.
		/// With shuffle, an iTunesSD is made first, so each song has an entry there too.
		/// </summary>
		public Mhbd Build(int songCount, string playlist = "Mix", string titlePrefix = "Song", bool shuffle = false)
		{
			Mhbd db = CreateDatabase();
			if (shuffle)
			{
				db.iTunesSD = CreateShuffleDatabase();
			}
			uint playlistId = db.AddPlaylist(playlist);
			for (int n = 1; n <= songCount; n++)
			{
				Mhit song = AddSong(db, titlePrefix + " " + n, "Artist " + n, 2000 + n, (60 + n) * 1000);
				foreach (Mhyp yp in db.Database.Playlists)
				{
					if (yp.PlaylistID == playlistId)
					{
						yp.AddSongPointer(song.UniqueSongId);
					}
				}
			}
			Assert.True(db.Save());
			return Read();
		}

		/// <summary>
		/// The database file read back with the block that Mhbd.Open guards behind its licence
		/// check. An iTunesSD beside it is opened too: ReadDatabase looks only at the drive root
		/// (Path.Substring(0, 3)), as on a real iPod.
		/// </summary>
		public Mhbd Read()
		{
			Mhbd db = new Mhbd();
			Assert.True(db.ReadDatabase(DbPath));
			if (File.Exists(SdPath))
			{
				db.iTunesSD = OpenShuffleDatabase();
			}
			return db;
		}

		/// <summary>
		/// Writes an empty iTunesSD (its 18-byte header: no songs, 0x010600, header size 18) and
		/// opens it.
		/// </summary>
		public Sd.Mhbd CreateShuffleDatabase()
		{
			File.WriteAllBytes(SdPath, new byte[] { 0, 0, 0, 1, 6, 0, 0, 0, 18, 0, 0, 0, 0, 0, 0, 0, 0, 0 });
			return OpenShuffleDatabase();
		}

		public Sd.Mhbd OpenShuffleDatabase()
		{
			Sd.Mhbd sd = new Sd.Mhbd();
			Assert.True(sd.Open(SdPath));
			return sd;
		}

		public void Dispose()
		{
			if (Directory.Exists(Folder))
			{
				Directory.Delete(Folder, true);
			}
		}

		private static Mhsd AddContainer(Mhbd db, int listType)
		{
			Mhsd mhsd = new Mhsd(db);
			mhsd.Parent = db;
			mhsd.ListType = listType;
			db.AddRecord(mhsd);
			return mhsd;
		}

		/// <summary>
		/// Silent MPEG-1 Layer III frames (128 kbit/s, 44.1 kHz, 417 bytes each), cut to size.
		/// </summary>
		private static byte[] Mp3(int sizeBytes)
		{
			byte[] ba = new byte[sizeBytes];
			for (int i = 0; i + 4 <= sizeBytes; i += 417)
			{
				ba[i] = 0xFF; ba[i + 1] = 0xFB; ba[i + 2] = 0x90; ba[i + 3] = 0x64;
			}
			return ba;
		}
	}
}
