/*
 * Loads a binary music database file into a tree of child records, exposes the list containers
 * under its root, edits songs and playlists in that tree, and writes the tree back. Open lets
 * ReadDatabase run only after a key hash and a licence check pass. ReadDatabase and Save each hold
 * the DataBase lock while touching the file and release it in finally. The DataBase index
 * (SongsById, SongsByDbId, Playlists) is shared with the child records, so every add or delete
 * here updates both the tree and that index. CurrentOffset, CurrentType and DatabaseSize are what
 * the exception log reports when a parse fails.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;

namespace garrolor.ipod.itunes.record
{   
	/// <summary>
	/// Master header, essentially the database
	/// </summary>
	public class Mhbd : RecordBase
	{
		#region Internal Fields
		
		/// <summary>
		/// Index of songs and playlists for this tree; ReadDatabase replaces it with a fresh one
		/// before each load.
		/// </summary>
		public DataBase _dbase				= null;
		/// <summary>
		/// Cleared on every ReadDatabase; this class never reads from it.
		/// </summary>
		private Queue   _transferQueue      = new Queue();
		private string  _sKey				= "";
		private string	_sKey2				= "";				// License Key
		private string  _sPath				= "";				// Full Path including name to iTunesDB
		private bool    _bIsDirty			= false;			// True if changes were made and need to save
		private bool    _bIsSaving			= false;			// True while saving is taking place
		private int     _iCurrentOffset		= 0;				// Current position or offset in db being processed
		private int     _iDBSize			= 0;				// Filed size of database
		private Type    _tCurrentType		= null;				// Current type being parsed
		/// <summary>
		/// Write time of the file at Path, taken after each load and each save.
		/// </summary>
		private DateTime _dtModified        = DateTime.MinValue;// Last Modified date
		/// <summary>
		/// Set only when the companion SD file exists beside the database on the same drive; Save
		/// and DeleteSong skip it while it is null.
		/// </summary>
		private itunessd.Mhbd	_iTunesSD	= null;				// iTunesSD if exists on drive

		private int		_iUnknown1			= 0;
		private int     _iDBVersion			= 0;
		private int		_iNoofChildRecs		= 0;
		private ulong	_uiDBId				= 0;

		/// <summary>
		/// Passed to the licensing provider in Open before Key2 is validated.
		/// </summary>
		string _licenseParameters			= "<LicenseParameters>"
			+ "<RSAKeyValue>"
			+ "<Modulus>r2/UiwWl5MIb9TkBZbMyeTWOxt+THBwnJLvY/HuIaGmszUhJpYPSHnqD1886Hg6+uIgvkIn5DSnoBigCeA8Z1ZzlrRTuE4cG6rI6E4t5UPCadsLRJojTtyrVEW5CPtx/ZBzfKQv2fTeaSQ8OFR+lxJCkXZ8aKirIrSr18pWtZWc=</Modulus>"
			+ "<Exponent>AQAB</Exponent>"
			+ "</RSAKeyValue>"
			+ "<DesignSignature>IyE1gi0t1MK3KBPSqZxpZG3jwdGSCD1q+XGO43jXv+AqUk4tTs19dgy1JMc7xWyhZ1PPA1sgLhJ2hOcShKRGz7rfy+rJ+cxhVoqu35MsDmwFRV+azzM3whESzVgvSxUOWI18qf0xXiSM243khSHu8RlNoWUMySnaIalrI97cbGQ=</DesignSignature>"
			+ "<RuntimeSignature>QadAm9vbL0BG21KpZEt1AmOjB2Tdn4Q2x95f67U2Ow7ojmDh02J26DcKC3bKfa67/tCVUZCOIXTracx+sLSipCSfEh7HLk6fzShyHUNRkfQfOwKYR8yqYVGCF8tyftx5To9WYKTqudgFqhM+/1hRsxkukPl81OS+hB+JcsfY8RE=</RuntimeSignature>"
			+ "</LicenseParameters>";

		#endregion

		#region Constructors
		
		/// <summary>
		/// Builds an empty 24-byte root record filled with zeros, at depth 0 and with no children.
		/// The setters at the end write their values into that buffer through UpdateBaseRecord.
		/// </summary>
		public Mhbd()
		{
			Header						= new RecordHeader();
			Header.Owner				= this;
			Header.RecType				= RecordType.MHBD_Database_Header;
			Header.RecSize				= 24;
			Header.TotalSize			= Header.RecSize;
			Header.Depth				= 0;

			BaseRecord					= new byte[Header.RecSize];
			Encoding.ASCII.GetBytes(new string('\0',Header.RecSize),0,Header.RecSize,BaseRecord,0);
			Header.UpdateBaseHeader();

			Database					= new DataBase(this);
			Unknown1					= 1;
			DBVersion					= 0x09;
			ChildRecordCount			= 0;
		}

		#endregion

		#region Properties
		
		public int Unknown1
		{
			get {return _iUnknown1;}
			// Offsets given to UpdateBaseRecord here are 0, 4, 8 and 12 for the four header
			// fields, so their order in the record is fixed.
			set {_iUnknown1 = value; UpdateBaseRecord(value,0);}
		}
		public int DBVersion
		{
			get {return _iDBVersion;}
			set {_iDBVersion = value; UpdateBaseRecord(value,4);}
		}
		public int ChildRecordCount
		{
			get {return _iNoofChildRecs;}
			set {_iNoofChildRecs = value; UpdateBaseRecord(value,8);}
		}
		public ulong DBId
		{
			get {return _uiDBId;}
			set {_uiDBId = value; UpdateBaseRecord(value,12);}
		}
		
		public DataBase Database
		{
			get {return _dbase;}
			set {_dbase = value;}
		}
		public itunessd.Mhbd iTunesSD
		{
			get {return _iTunesSD;}
			set {_iTunesSD = value;}
		}
		public int CurrentOffset
		{
			get {return _iCurrentOffset;}
			set {_iCurrentOffset = value;}
		}
		public Type CurrentType
		{
			get {return _tCurrentType;}
			set {_tCurrentType = value;}
		}
		public decimal CurrentProgress
		{
			// Percentage of the file parsed so far; for example offset 500 of 2000 gives 25. A
			// size of 0 returns 0 rather than dividing by zero.
			get {return ((DatabaseSize == 0) ? 0 : ((decimal)CurrentOffset / DatabaseSize) * 100);}
		}
		public int DatabaseSize
		{
			get {return _iDBSize;}
			set {_iDBSize = value;}
		}
		public string Key
		{
			get {return _sKey;}
			set {_sKey = value;}
		}
		public string Key2
		{
			get {return _sKey2;}
			set {_sKey2 = value;}
		}
		public string Path
		{
			get {return _sPath;}
			set {_sPath =value;}
		}
		public string MusicPath
		{
			// Swaps every "iTunes" in the folder name for "Music", so E:\Control\iTunes\iTunesDB
			// gives E:\Control\Music.
			get {return System.IO.Path.GetDirectoryName(Path).Replace(@"iTunes",@"Music");}
		}
		public string DeviceDrive
		{
			// Drive root such as "E:\"; empty when Path has three characters or fewer.
			get {return ((Path.Length > 2) ? Path.Substring(0,3) : "");}
		}
		public Mhsd MasterList
		{
			// Returns the first list container with ListType 1, or null when there is none;
			// Type2List and Type3List do the same for types 2 and 3.
			get
			{
				Mhsd msd				= null;
				foreach (RecordBase rb in ChildRecords)
				{
					if (rb is Mhsd && ((Mhsd)rb).ListType == 1)
					{
						msd = (Mhsd)rb;
						break;
					}
				}

				return msd;
			}
		}
		public Mhsd Type2List
		{
			get
			{
				Mhsd msd				= null;
				foreach (RecordBase rb in ChildRecords)
				{
					if (rb is Mhsd && ((Mhsd)rb).ListType == 2)
					{
						msd = (Mhsd)rb;
						break;
					}
				}

				return msd;
			}
		}
		public Mhsd Type3List
		{
			get
			{
				Mhsd msd				= null;
				foreach (RecordBase rb in ChildRecords)
				{
					if (rb is Mhsd && ((Mhsd)rb).ListType == 3)
					{
						msd = (Mhsd)rb;
						break;
					}
				}

				return msd;
			}
		}
		public Mhsd[] SongLists
		{
			// Keeps every list container except the master list, in tree order. When no master
			// list exists, m is null and every container is returned. GetNextPlaylistID and
			// DeleteSongFromPlaylists use element 0 of this array.
			get
			{
				Mhsd m				= MasterList;
				ArrayList al		= new ArrayList();
				foreach (RecordBase rb in ChildRecords)
				{
					if (rb is Mhsd && rb != m)
					{
						al.Add(rb);
					}
				}

				return (Mhsd[])al.ToArray(typeof(Mhsd));
			}
		}
		public ArrayList ListContainers
		{
			get
			{
				return GetByType(typeof(Mhsd));
			}
		}
		public string DeviceName
		{
			// Takes the title metadata of the second child of the second root child. Falls back to
			// "iPod" when either record is missing or the title is null or empty.
			get
			{
				string sd					= "iPod";
				if (ChildRecords.Count > 1)
				{
					RecordBase child		= (RecordBase)ChildRecords[1];
					if (child != null && child.ChildRecords.Count > 1)
					{
						RecordBase grandChild = (RecordBase)child.ChildRecords[1];
						if (grandChild != null)
						{
							string mhodText		= grandChild.GetMetaData(Mhod.Types.TITLE);
							if (mhodText != null && mhodText.Length > 0)
							{
								sd			= mhodText;
							}
						}
					}
				}

				return sd;
			}
		}
		public Queue TransferQueue
		{
			get {return _transferQueue;}
			set {_transferQueue = value;}
		}
		public bool IsDirty
		{
			get {return _bIsDirty;}
			set {_bIsDirty = value;}
		}
		public bool IsSaving
		{
			get {return _bIsSaving;}
			set {_bIsSaving	= value;}
		}
		public bool IsVirtual
		{
			// True when the path contains a \vPods\ folder.
			get {return Path.IndexOf("\\vPods\\") > -1;}
		}
		public bool IsLocked
		{
			// Looks for a sibling lock file by renaming iTunesDB in the path; IsShuffle below does
			// the same for the SD file.
			get {return File.Exists(Path.Replace("iTunesDB","iTunesLock"));}
		}
		public bool IsShuffle
		{
			get {return File.Exists(Path.Replace("iTunesDB","iTunesSD"));}
		}
		public decimal FreeBytes
		{
			// Queries WMI for the drive letter, such as "E:". Backslashes and quotes are escaped
			// before the name goes into the query string. If several rows come back, the last one
			// wins. Any failure, a null value included, yields 0 and only a console message.
			get
			{
				decimal fb			= 0;
				try
				{
					if (Path.Length > 2)
					{
						string dl			= Path.Substring(0,2).ToUpper();
						SelectQuery sq		= new SelectQuery("SELECT FreeSpace FROM Win32_LogicalDisk WHERE deviceID = '" + dl.Replace("\\","\\\\").Replace("'","\\'") + "'");
						ManagementObjectSearcher mos = new ManagementObjectSearcher(sq);
						ManagementObjectCollection moc = mos.Get();
						foreach (ManagementObject mo in moc)
						{
							fb			= decimal.Parse(mo.Properties["FreeSpace"].Value.ToString());
						}
					}
				}
				catch (Exception ex)
				{
					fb				= 0;
					Console.WriteLine(ex.Message);
				}

				return fb;
			}
		}
		public decimal TotalBytes
		{
			// Same query as FreeBytes but for Size. It stops at the first row that has a non-null
			// value and returns 0 on any failure.
			get
			{
				decimal tb			= 0;
				try
				{
					if (Path.Length > 2)
					{
						string dl			= Path.Substring(0,2).ToUpper();
						SelectQuery sq		= new SelectQuery("SELECT Size FROM Win32_LogicalDisk WHERE deviceID = '" + dl.Replace("\\","\\\\").Replace("'","\\'") + "'");
						ManagementObjectSearcher mos = new ManagementObjectSearcher(sq);
						ManagementObjectCollection moc = mos.Get();
						foreach (ManagementObject mo in moc)
						{
							if (mo.Properties["Size"].Value != null)
							{
								tb			= decimal.Parse(mo.Properties["Size"].Value.ToString());
								break;
							}
						}
					}
				}
				catch (Exception ex)
				{
					tb				= 0;
					Console.WriteLine(ex.Message);
				}

				return tb;
			}
		}
		public DateTime LastModified
		{
			get {return _dtModified;}
			set {_dtModified = value;}
		}

		#region Data Request Class

		/// <summary>
		/// Used to request that a song be transferred from one db to another
		/// </summary>
		public class SongTransferRequest
		{
			/// <summary>
			/// Request classes below are plain value holders. Where a constructor has no playlist
			/// argument, PlaylistID stays 0.
			/// </summary>
			private int		_songId		= 0;
			private Mhbd	_bdSource	= null;
			private uint    _uiPlaylistId = 0;

			public SongTransferRequest(int iSongId, Mhbd bdSource)
			{
				_songId			= iSongId;
				_bdSource		= bdSource;
			}

			public SongTransferRequest(int iSongId, Mhbd bdSource, uint uiPlaylistId)
			{
				_songId			= iSongId;
				_bdSource		= bdSource;
				_uiPlaylistId   = uiPlaylistId;
			}

			/// <summary>
			/// The unique ID for the song
			/// </summary>
			public int SongID
			{
				get {return _songId;}
				set {_songId = value;}
			}
			/// <summary>
			/// The source database from which the song will be transferred
			/// </summary>
			public Mhbd Source
			{
				get {return _bdSource;}
				set {_bdSource = value;}
			}
			/// <summary>
			/// The ID of the generated playlist that the song should also be added to
			/// </summary>
			public uint PlaylistID
			{
				get {return _uiPlaylistId;}
				set {_uiPlaylistId = value;}
			}
		}
		
		/// <summary>
		/// Used to request that a song be transferred from one drive to another
		/// </summary>
		public class SongTransferAndDeletionRequest
		{
			private string  _sSongM4aFile   = "";
			private uint    _uiPlaylistId   = 0;

			public SongTransferAndDeletionRequest(string sSongM4aFile)
			{
				_sSongM4aFile		= sSongM4aFile;
			}

			public SongTransferAndDeletionRequest(string sSongM4aFile, uint uiPlaylistId)
			{
				_sSongM4aFile	= sSongM4aFile;
				_uiPlaylistId   = uiPlaylistId;
			}

			/// <summary>
			/// The text m4a file which contains song information and the name of the song .m4a file
			/// </summary>
			public string SongM4aFile
			{
				get {return _sSongM4aFile;}
				set {_sSongM4aFile = value;}
			}
			/// <summary>
			/// The ID of the generated playlist that the song should also be added to
			/// </summary>
			public uint PlaylistID
			{
				get {return _uiPlaylistId;}
				set {_uiPlaylistId = value;}
			}
		}
		

		/// <summary>
		/// Used to request that a song be transferred to another device but does not exist in a db
		/// </summary>
		public class PhysicalSongTransferRequest
		{
			private string	_sSongFile	= "";
			private uint	_uiPlaylistId = 0;

			public PhysicalSongTransferRequest(string sSongFile)
			{
				_sSongFile	= sSongFile;
			}

			public PhysicalSongTransferRequest(string sSongFile,uint uiPlaylistId)
			{
				_sSongFile		= sSongFile;
				_uiPlaylistId   = uiPlaylistId;
			}

			/// <summary>
			/// Where the song is currently located
			/// </summary>
			public string SongFile
			{
				get {return _sSongFile;}
				set {_sSongFile = value;}
			}
			/// <summary>
			/// The ID of the generated playlist that the song should also be added to
			/// </summary>
			public uint PlaylistID
			{
				get {return _uiPlaylistId;}
				set {_uiPlaylistId = value;}
			}
		}
		
		/// <summary>
		/// Used to request that a song be deleted
		/// </summary>
		public class SongDeletionRequest
		{
			private int		_songId		= 0;

			public SongDeletionRequest(int iSongId)
			{
				_songId			= iSongId;
			}

			/// <summary>
			/// The unique ID for the song
			/// </summary>
			public int SongID
			{
				get {return _songId;}
				set {_songId = value;}
			}
		}
		
		/// <summary>
		/// Used to request that a playlist be deleted
		/// </summary>
		public class PlaylistDeletionRequest
		{
			private uint		_uiPlaylistId = 0;

			public PlaylistDeletionRequest(uint uiPlaylistId)
			{
				_uiPlaylistId = uiPlaylistId;
			}

			/// <summary>
			/// The unique ID for the playlist
			/// </summary>
			public uint PlaylistID
			{
				get {return _uiPlaylistId;}
				set {_uiPlaylistId = value;}
			}
		}

		/// <summary>
		/// Used to request that a physical removal of a playlist
		/// </summary>
		public class PhysicalPlaylistDeletionRequest
		{
			private uint _uiPlaylistId = 0;

			public PhysicalPlaylistDeletionRequest(uint uiPlaylistId)
			{
				_uiPlaylistId = uiPlaylistId;
			}

			/// <summary>
			/// The unique ID for the playlist
			/// </summary>
			public uint PlaylistID
			{
				get {return _uiPlaylistId;}
				set {_uiPlaylistId = value;}
			}
		}
	
		/// <summary>
		/// Used to request that a pointer be deleted
		/// </summary>
		public class PointerDeletionRequest
		{
			private uint	_uiPlaylistId	= 0;
			private int     _iSongId		= 0;

			public PointerDeletionRequest(uint uiPlaylistId, int iSongId)
			{
				_uiPlaylistId	= uiPlaylistId;
				_iSongId		= iSongId;
			}

			/// <summary>
			/// The unique ID for the playlist
			/// </summary>
			public uint PlaylistID
			{
				get {return _uiPlaylistId;}
				set {_uiPlaylistId = value;}
			}
			/// <summary>
			/// The unique ID for the song
			/// </summary>
			public int SongID
			{
				get {return _iSongId;}
				set {_iSongId = value;}
			}
	
		}

		/// <summary>
		/// Used to request that the grid be refreshed
		/// </summary>
		public class RefreshGridRequest
		{
			public RefreshGridRequest()
			{
			}
		}
		
		/// <summary>
		/// Used to request that the Database be saved
		/// </summary>
		public class SaveRequest
		{
			public SaveRequest()
			{
			}
		}

		#endregion

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns false unless the MD5 of Key equals the fixed hash and Key2 validates as a
		/// licence whose ProductInfo matches. Only then is the file read, and the result of
		/// ReadDatabase is returned.
		/// </summary>
		public bool Open(string sDBFile)
		{
			bool br					= true;

			if (DataBase.MD5Hash(Key) == "2531481201711218113811126199251224461662169")
			{
				Infralution.Licensing.EncryptedLicenseProvider.SetParameters(_licenseParameters);
				Infralution.Licensing.EncryptedLicenseProvider lic = new Infralution.Licensing.EncryptedLicenseProvider();
				Infralution.Licensing.EncryptedLicense lKey = lic.ValidateLicenseKey(Key2);
				if (lKey != null && lKey.ProductInfo == "SPARKY")
				{
					br								= ReadDatabase(sDBFile);
				}
				else
				{
					br								= false;
				}
			}
			else
			{
				br									= false;
			}

			return br;
		}

		/// <summary>
		/// Reads the file into the record tree once Open's licence check has passed; nothing else
		/// calls it.
		/// </summary>
		internal bool ReadDatabase(string sDBFile)
		{
			bool br					= true;

			// Discards the old index, the queue and all disposed child records before reading.
			// After a failed read the object is therefore left empty, not in its previous state.
			Database							= new DataBase(this);
	
			TransferQueue.Clear();
			foreach (RecordBase rb in ChildRecords)
			{
				rb.Dispose();
			}
			ChildRecords.Clear();

			// Get size of DB
			if (File.Exists(sDBFile))
			{
				Path							= sDBFile;
				LastModified					= File.GetLastWriteTime(Path);

				bool bLocked					= false;
				try
				{
					// Any earlier lock is released before waiting. If WaitForLock fails, nothing
					// is read and true is returned.
					Database.UnLock();
					bLocked						= Database.WaitForLock();
					if (bLocked)
					{
						byte[] ba;
						using (FileStream fs	= new FileStream(Path, FileMode.Open, FileAccess.Read))
						{
							BinaryReader brd	= new BinaryReader(fs);

							Header				= new RecordHeader(ref brd);
							Header.Owner		= this;
							DatabaseSize		= Header.TotalSize;
		
							// Reads at most TotalSize bytes and never past the end of the file. A
							// short file therefore yields a shorter buffer rather than an
							// exception here.
							ba					= brd.ReadBytes((int)Math.Min(DatabaseSize, fs.Length - fs.Position));
						}

						int i					= 0;

						// A bad size throws here and ends in the catch below, so it is logged and
						// false is returned.
						if (Header.RecSize < 0 || Header.RecSize > ba.Length)
						{
							throw new InvalidDataException("Record size " + Header.RecSize + " exceeds database length " + ba.Length);
						}
	
						BaseRecord				= new byte[Header.RecSize];
						Array.Copy(ba,i,BaseRecord,0,Header.RecSize);
						// Fields are assigned to the backing fields, not through the setters, so
						// BaseRecord keeps exactly the bytes read from the file.
						_iUnknown1				= BitConverter.ToInt32(ba,12);
						_iDBVersion				= BitConverter.ToInt32(ba,16);
						_iNoofChildRecs			= BitConverter.ToInt32(ba,20);
						_uiDBId					= BitConverter.ToUInt64(ba,24);

						// Parses the child records that follow the root record into ChildRecords
						// and registers them in _dbase. The index i advances by reference.
						ProcessChildRecords(ref ba,ref i, Header.RecSize,ref _dbase);
						ba						= null;

						// Check if GPOD Shuffle has a database on it
						string sSD				= Path.Substring(0,3) + Constants.FileNames.ITUNES_SD;
						if (File.Exists(sSD))
						{
							iTunesSD			= new itunessd.Mhbd();
							iTunesSD.Open(sSD);
						}
					}
				}
				catch (Exception ex)
				{
					// Writes the exception together with the parse position reached to the log
					// file, then returns false.
					LogMessage(ex);
					br					= false;
				}
				finally
				{
					if (bLocked)
					{
						Database.UnLock();
					}
				}
			}

			return br;
		}

		/// <summary>
		/// Returns false without writing when the target folder is missing, when the lock is not
		/// obtained, or when any step throws. IsSaving is true only while this call runs.
		/// </summary>
		public bool Save(string sDBFile)
		{
			bool bSaved				= false;
			if (Directory.Exists(System.IO.Path.GetDirectoryName(sDBFile)))
			{
				IsSaving			= true;
				bool bLocked		= false;
				try
				{
					bLocked			= Database.WaitForLock();
					if (bLocked)
					{
						using (FileStream fs = new FileStream(sDBFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
						{
							BinaryWriter bw	= new BinaryWriter(fs);

							// Serialises the record tree through the BinaryWriter; its result
							// becomes the return value.
							bSaved		= Save(ref bw);
						}
						// Reads the write time of Path, not of sDBFile, so saving to another
						// location records the time of the current file.
						LastModified	= File.GetLastWriteTime(Path);
						IsDirty			= true;

						// Get GPOD Shuffle to save as well
						if (IsShuffle && iTunesSD != null)
						{
							// The SD database is saved only when the SD file exists beside Path
							// and was loaded.
							iTunesSD.Save();
						}
					}
				}
				catch (Exception)
				{
					bSaved				= false;
				}
				finally
				{
					if (bLocked)
					{
						Database.UnLock();
					}
					IsSaving			= false;
				}
			}
			return bSaved;
		}

		public bool Save()
		{
			return Save(Path);
		}

		/// <summary>
		/// Highest key in SongsById plus one; for example keys 3 and 7 give 8, and an empty index
		/// gives 0.
		/// </summary>
		public int GetUniqueSongId()
		{
			int bdSongId			= -1;
			foreach (int songRef in Database.SongsById.Keys)
			{
				bdSongId			= (songRef > bdSongId) ? songRef : bdSongId;
			}
			return bdSongId + 1;
		}

		/// <summary>
		/// Scans only the playlists in the first non-master list container. It needs at least one
		/// such container, and returns 1 when it holds no playlists.
		/// </summary>
		public uint GetNextPlaylistID()
		{
			uint uiMaxPlaylistID			= 0;
			Mhyp yp;
			foreach (RecordBase rb in SongLists[0].ChildRecords)
			{
				if (rb is Mhyp)
				{
					yp						= (Mhyp)rb;
					uiMaxPlaylistID				= (yp.PlaylistID > uiMaxPlaylistID) ? yp.PlaylistID : uiMaxPlaylistID;
				}
			}
			return uiMaxPlaylistID + 1;
		}

		
		/// <summary>
		/// Highest database ID plus one; an empty index gives 1.
		/// </summary>
		public ulong GetNextDBId()
		{
			ulong ulMaxDBId			= 0;
			foreach (ulong songRef in Database.SongsByDbId.Keys)
			{
				ulMaxDBId				= (songRef > ulMaxDBId) ? songRef : ulMaxDBId;
			}
			return ulMaxDBId + 1;
		}

		/// <summary>
		/// Creates one playlist per non-master list container, all sharing the same new ID, and
		/// registers each one. The whole database is then saved to Path, and the result of that
		/// save is not checked.
		/// </summary>
		public uint AddPlaylist(string sPlaylistName)
		{
			uint newID				= GetNextPlaylistID();
			Mhyp yp				= null;
			foreach (Mhsd m in SongLists)
			{
				yp = null;
				m.AddPlaylist(sPlaylistName, ref yp);
				yp.PlaylistID			= newID;
				Database.RegisterPlaylist(yp);
			}

			Save();

			return newID;
		}

		/// <summary>
		/// Removes the playlist from every non-master container and refreshes each container's
		/// playlist count and size, then deregisters it once. Always returns true.
		/// </summary>
		public bool DeletePlaylist(Mhyp ypPlaylist)
		{
			bool br					= true;
			Mhsd m;
			foreach (RecordBase rb in SongLists)
			{
				m						= (Mhsd)rb;
				m.ChildRecords.Remove(ypPlaylist);
				m.PlaylistHeader.UpdatePlaylistCount();
				m.UpdateRecordSize();
			}

			Database.DeRegisterPlaylist(ypPlaylist);

			return br;
		}
		
		public bool DeletePlaylist(uint uiPlaylistID)
		{
			bool br					= false;
			// Walks backwards so that deregistering entry i does not shift entries still to be
			// visited. Every playlist with the ID is deleted, one for each container created by
			// AddPlaylist. The result is that of the last match, or false if none matched.
			for (int i = Database.Playlists.Count - 1; i >= 0; i--)
			{
				Mhyp yp					=(Mhyp)Database.Playlists[i];
				if (yp.PlaylistID == uiPlaylistID)
				{
					br					= DeletePlaylist(yp);
				}
			}

			return br;
		}

		public bool DeletePlaylist(string sPlaylistName)
		{
			bool br					= false;
			Mhyp ypPlaylist			= null;
			// Compares titles without regard to case and deletes only the first match; a null name
			// throws.
			foreach (Mhyp yp in Database.Playlists)
			{
				if (yp.Title.ToLower() == sPlaylistName.ToLower())
				{
					ypPlaylist			= yp;
					break;
				}
			}
			if (ypPlaylist != null)
			{
				br						= DeletePlaylist(ypPlaylist);
			}

			return br;
		}

		/// <summary>
		/// Takes the song's device and local paths before any removal, because the record leaves
		/// the index and tree below. An exception part-way stops the later steps, prints the
		/// message and returns false.
		/// </summary>
		public bool DeleteSong(int iSongID, bool bDeleteFile)
		{
			bool br					= false;
			try
			{
				if (Database.SongsById.ContainsKey(iSongID))
				{
					Mhit h					= (Mhit)Database.SongsById[iSongID];
					string sPath			= h.WhereOnIPod;
					string sLocal			= h.PhysicalPath;

					// Pointers are removed from every playlist, the master playlist included,
					// before the song record itself goes.
					DeleteSongFromPlaylists(iSongID, true);

					// The SD entry is removed only when deregistration succeeds and the SD
					// database is present.
					if (Database.DeRegisterSong(h) && IsShuffle && iTunesSD != null)
					{
						iTunesSD.DeleteSong(sPath);
					}

					MasterList.ChildRecords.Remove(h);
					// Recounts from the children actually left, rather than decrementing the
					// stored count.
					MasterList.SongHeader.NumberOfSongs		= MasterList.ActualSongCount;
					MasterList.UpdateRecordSize();

					if (bDeleteFile)
					{
						File.Delete(sLocal);
					}

					br						= true;
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			return br;
		}

		/// <summary>
		/// The master playlist's ID is taken from the first non-master container. With
		/// bAlsoFromMaster false, every playlist carrying that ID is skipped. Always returns true.
		/// </summary>
		public bool DeleteSongFromPlaylists(int iSongID, bool bAlsoFromMaster)
		{
			bool br					= true;
			uint masterlistid		= SongLists[0].MasterPlaylist.PlaylistID;
			foreach (Mhyp yp in Database.Playlists)
			{
				//see if its the master list
				if (yp.PlaylistID != masterlistid || bAlsoFromMaster)
					yp.RemoveSongPointer(iSongID);
			}

			return br;
		}
		
		public bool DeleteSongFromPlaylist(int iSongID, uint uiPlaylistID)
		{
			bool br					= true;
			// Matches every registered playlist with the ID, one per container. Always returns
			// true.
			foreach (Mhyp yp in Database.Playlists)
			{
				if (yp.PlaylistID == uiPlaylistID)
					yp.RemoveSongPointer(iSongID);
			}
			
			return br;
		}

		public void LogMessage(string sMessage)
		{
			// Writes to log.txt in the executable's folder. ASCII encoding turns non-ASCII
			// characters into '?'.
			string path				= Application.ExecutablePath.Replace(System.IO.Path.GetFileName(Application.ExecutablePath),"");
			FileStream fs			= File.Open(path + "log.txt",FileMode.OpenOrCreate,FileAccess.Write);
			byte[] ba				= Encoding.ASCII.GetBytes(sMessage);
			fs.Write(ba,0,ba.Length);
			fs.Close();
		}

		public void LogMessage(Exception ex)
		{
			// It records the offset, type and percentage reached; the type is empty before the
			// first record.
			string msg				= DateTime.Now.ToString("u").Replace("Z","") + " (Offset: " + CurrentOffset + ", Type: " + CurrentType + ", %Complete: " + CurrentProgress +  ")" + "\nMessage: " + ex.Message + "\nStack Trace:\n" + ex.StackTrace + "\n----------------------------------------------------------------------------------------------\n";
			LogMessage(msg);
		}

		#endregion

		#region Overrides

		public override string ToString()
		{
			// Divides by 1024 three times and rounds to two places, so 8589934592 bytes shows as
			// 8.00. Two WMI queries run on each call, and a missing master list throws.
			decimal gb				 = decimal.Round(TotalBytes / 1024 / 1024 / 1024,2);
			decimal fgb				 = decimal.Round(FreeBytes / 1024 / 1024 / 1024,2);
			return DeviceName + "   (Total: " + gb + "GB  Free: " + fgb + "GB  Songs: " + MasterList.SongHeader.NumberOfSongs + ")";
		}

		#endregion
	}
}
