/*
 * Represents one playlist record: a fixed block of fields (108 bytes for new records, header
 * included) followed by child records such as title metadata and song pointers. A playlist is
 * either parsed from database bytes or built new. Parsing copies the record's own bytes and reads
 * its fields at fixed offsets past the header. Building starts from zeroed bytes, and each
 * property setter writes its field into them through UpdateBaseRecord, so the cached fields and
 * the byte block stay in step. Adding or removing a song pointer changes the child list, recounts
 * songs, refreshes the stored size and registers or deregisters the pointer with the root
 * database. Nested types give playlist kind values, a flat display row and sort order codes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Database Item Type: Playlist
	/// </summary>
	public class Mhyp : RecordBase
	{
		#region Columns
			/// <summary>
			/// Cached copies of the fields in the byte block. Each setter updates both copy and
			/// block, using the same offsets past the header that the parsing constructor reads.
			/// Offsets 20–23 have no field here, so they stay zero on new records and keep their
			/// parsed bytes otherwise.
			/// </summary>
			private int _iNoofDataObjects = 0;
			private int _iNoofSongs = 0;
			private int _iHidden = 0;
			private uint _uiTimestamp = 0;
			private uint _uiPlaylistID = 0;
			private int _iStringMhodCount = 0;				// mhod count (Number of mhods of type 0x0001 -> 0x000e)
			private short _iLibraryMhodCount = 0;			// mhod count (library type Number of mhods of type 0x0064?)
			private short _iPodcastFlag = 0;
			private int _iListSortOrder = 0;
		#endregion Columns
		#region Properties
			public int NumberOfDataObjects
			{
				get { return _iNoofDataObjects; }
				set { _iNoofDataObjects = value; UpdateBaseRecord(value, 0); }
			}
			public int NumberOfSongs
			{
				get { return _iNoofSongs; }
				set { _iNoofSongs = value; UpdateBaseRecord(value, 4); }
			}
			/// <summary>
			/// Only an exact 1 reads as hidden; any other stored value, not just 0, reads as shown.
			/// </summary>
			public bool Hidden	// If 1, playlist is hidden, if 0, playlist is shown.
			{
				get { return _iHidden == 1; }
				set { _iHidden = (value) ? 1 : 0; UpdateBaseRecord(_iHidden, 8); }
			}
			/// <summary>
			/// Stored as an unsigned 32-bit value converted by FromMacDate and ToMacDate.
			/// </summary>
			public DateTime Timestamp
			{
				get { return FromMacDate(_uiTimestamp); }
				set { _uiTimestamp = ToMacDate(value); UpdateBaseRecord(_uiTimestamp, 12); }
			}
			public uint PlaylistID
			{
				get { return _uiPlaylistID; }
				set { _uiPlaylistID = value; UpdateBaseRecord(_uiPlaylistID, 16); }
			}
			public int StringMhodCount
			{
				get { return _iStringMhodCount; }
				set { _iStringMhodCount = value; UpdateBaseRecord(_iStringMhodCount, 24); }
			}
			/// <summary>
			/// A 16-bit field sharing one 4-byte slot with the podcast flag: this one at offset 28,
			/// the flag at 30.
			/// </summary>
			public short LibraryMhodCount
			{
				get { return _iLibraryMhodCount; }
				set { _iLibraryMhodCount = value; UpdateBaseRecord(_iLibraryMhodCount, 28); }
			}
			public bool IsPodcast
			{
				get { return _iPodcastFlag == 1; }
				set { _iPodcastFlag = (short)(value ? 1 : 0); UpdateBaseRecord(_iPodcastFlag, 30); }
			}
			public int SortOrder
			{
				get { return _iListSortOrder; }
				set { _iListSortOrder = value; UpdateBaseRecord(_iListSortOrder, 32); }
			}
			/// <summary>
			/// Built fresh on each read from the child records of type Mhip.
			/// </summary>
			public Mhip[] SongPointers
			{
				get { return (Mhip[]) GetByType(typeof(Mhip)).ToArray(typeof(Mhip)); }
			}
			/// <summary>
			/// The title lives in a metadata child record, not in the fixed fields.
			/// </summary>
			public string Title
			{
				get { return GetMetaData(Mhod.Types.TITLE); }
				set { SetMetaData(Mhod.Types.TITLE, value); }
			}
		#endregion Properties
		#region Constructors
			public Mhyp()
			{
			}
			/// <summary>
			/// Builds an empty playlist under rbParent, writing the header first and then each
			/// field through its setter. SortOrder 3 is SongTitle in SortOrderTypes.
			/// </summary>
			public Mhyp(RecordBase rbParent)
			{
				Header = new RecordHeader();
				Header.Owner = this;
				Header.RecType = RecordType.MHYP_Playlist;
				Header.RecSize = 108;
				Header.TotalSize = Header.RecSize;
				Header.Depth = rbParent.Header.Depth + 1;

				// Create Base Record Section
				BaseRecord = new byte[Header.RecSize];
				// Zero-fills the new block; UpdateBaseHeader then writes type, size and total size
				// into its first 12 bytes.
				Encoding.ASCII.GetBytes(new string('\0', Header.RecSize), 0, Header.RecSize, BaseRecord, 0);
				Header.UpdateBaseHeader();

				NumberOfDataObjects = 0;
				NumberOfSongs = 0;
				Hidden = false;
				Timestamp = DateTime.Now;
				// Takes a new ID from the root, so each construction consumes one.
				PlaylistID = rbParent.Root.GetNextPlaylistID();
				StringMhodCount = 0;
				LibraryMhodCount = 0;
				IsPodcast = false;
				SortOrder = 3;
			}
			/// <summary>
			/// Parses a playlist at iOffset in baRecord, whose header was already read into
			/// rhHeader.
			/// </summary>
			public Mhyp(RecordHeader rhHeader, ref byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent, bool bProcessChildren)
			{
				Header = rhHeader;
				Parent = rbParent;
				// Field offsets below are counted from the end of the 12-byte header.
				int baseOffset = iOffset + RecordHeader.HeaderSize;

				// A negative or too large offset or size raises InvalidDataException before any
				// copy, so a corrupt RecSize cannot copy past the array.
				if (iOffset < 0 || iOffset > baRecord.Length || Header.RecSize < 0 || Header.RecSize > baRecord.Length - iOffset)
				{
					throw new InvalidDataException("Playlist record size exceeds the available database data.");
				}

				// Create Base Record Section
				BaseRecord = new byte[Header.RecSize];
				// The copy includes the header, so BaseRecord keeps the record exactly as read,
				// unknown bytes too.
				Array.Copy(baRecord, iOffset, BaseRecord, 0, Header.RecSize);

				// Fields are read from the source array rather than the copy; both hold the same
				// bytes.
				_iNoofDataObjects = BitConverter.ToInt32(baRecord, baseOffset);
				_iNoofSongs = BitConverter.ToInt32(baRecord, baseOffset + 4);
				_iHidden = BitConverter.ToInt32(baRecord, baseOffset + 8);
				_uiTimestamp = BitConverter.ToUInt32(baRecord, baseOffset + 12);
				_uiPlaylistID = BitConverter.ToUInt32(baRecord, baseOffset + 16);
				_iStringMhodCount = BitConverter.ToInt32(baRecord, baseOffset + 24);
				_iLibraryMhodCount = BitConverter.ToInt16(baRecord, baseOffset + 28); //MHOD count (library type)
				_iPodcastFlag = BitConverter.ToInt16(baRecord, baseOffset + 30);
				_iListSortOrder = BitConverter.ToInt32(baRecord, baseOffset + 32);

				// With bProcessChildren false no children are read, yet the playlist is still
				// registered below.
				if(bProcessChildren) 
				{ 
					ProcessChildRecords(ref baRecord, ref iOffset, Header.RecSize, ref dbase); 
				}
				dbase.RegisterPlaylist(this);
			}
			/// <summary>
			/// Builds a playlist with one pointer per ID in iaSongIds, in array order. Duplicate
			/// IDs each get a pointer, and an empty array gives none. SortOrder 1 is
			/// ManualSortOrder.
			/// </summary>
			public Mhyp(string sPlaylistTitle, int[] iaSongIds, Mhlp lpParent)
			{
				Header = new RecordHeader();
				Header.Owner = this;
				Header.RecType = RecordType.MHYP_Playlist;
				// The same 108 bytes as the parent-only constructor, so the setters up to offset
				// 32 past the header fit.
				Header.RecSize = 108;
				Header.TotalSize = Header.RecSize;
				Header.Depth = lpParent.Header.Depth + 1;

				// Create Base Record Section
				BaseRecord = new byte[Header.RecSize];
				Encoding.ASCII.GetBytes(new string('\0', Header.RecSize), 0, Header.RecSize, BaseRecord, 0);
				Header.UpdateBaseHeader();

				// The playlist sits in the header's list container, which leads to the root that
				// the song pointers register with; the title comes before them.
				Parent = lpParent.Parent;
				Title = sPlaylistTitle;
				Mhip ipNew = null;
				// Song pointers are added before the counts are set, so NumberOfSongs reflects the
				// children actually attached.
				foreach(int iSongID in iaSongIds)
				{
					ipNew = null;
					AddSongPointer(iSongID, DateTime.Now, ref ipNew);
				}
				// Counts the IDs passed, e.g. three IDs give 3.
				NumberOfDataObjects = iaSongIds.Length;
				NumberOfSongs = this.GetActualSongCount();
				Hidden = false;
				Timestamp = DateTime.Now;
				PlaylistID = lpParent.Root.GetNextPlaylistID();
				StringMhodCount = 0;
				LibraryMhodCount = 0;
				IsPodcast = false;
				SortOrder = 1;
			}
			/// <summary>
			/// Same as the ID-based constructor, but attaches existing pointer records, giving each
			/// this playlist as its parent.
			/// </summary>
			public Mhyp(string sPlaylistTitle, ArrayList alMhipSongPointers, Mhlp lpParent)
			{
				Header = new RecordHeader();
				Header.Owner = this;
				Header.RecType = RecordType.MHYP_Playlist;
				Header.RecSize = 108;
				Header.TotalSize = Header.RecSize;
				Header.Depth = lpParent.Header.Depth + 1;

				// Create Base Record Section
				BaseRecord = new byte[Header.RecSize];
				Encoding.ASCII.GetBytes(new string('\0', Header.RecSize), 0, Header.RecSize, BaseRecord, 0);
				Header.UpdateBaseHeader();

				Parent = lpParent.Parent;
				Title = sPlaylistTitle;
				foreach (Mhip ipPointer in alMhipSongPointers)
				{
					AddSongPointer(ipPointer);
				}
				NumberOfDataObjects = alMhipSongPointers.Count;
				NumberOfSongs = this.GetActualSongCount();
				Hidden = false;
				Timestamp = DateTime.Now;
				PlaylistID = lpParent.Root.GetNextPlaylistID();
				StringMhodCount = 0;
				LibraryMhodCount = 0;
				IsPodcast = false;
				SortOrder = 1;
			}
		#endregion Constructors
		#region Methods
			
			#region Add Song Pointers
				/// <summary>
				/// Sets this playlist as the pointer's parent and appends the pointer last among
				/// the children. It then recounts songs, refreshes the stored size and registers
				/// the pointer with the root's database. Returns true on every path that does not
				/// throw.
				/// </summary>
				public bool AddSongPointer(Mhip ipSongPointer)
				{
					bool bReturn = true;

					Mhbd mbdRoot = Root;
					ipSongPointer.Parent = this;
					this.ChildRecords.Add(ipSongPointer);
					this.NumberOfSongs = GetActualSongCount();
					this.UpdateRecordSize();
					mbdRoot.Database.RegisterPlaylistSong(ipSongPointer);

					return bReturn;
				}
				/// <summary>
				/// Builds a new pointer from the given fields and hands it back through ipOutput
				/// before attaching it.
				/// </summary>
				public bool AddSongPointer(int iObjectChildCount, int iPodcastGroup, int iGroupID, int iSongID, DateTime dtTimestamp, int iPodcastGroupRef, ref Mhip ipOutput)
				{
					Mhip ipNew = new Mhip(this);
					ipNew.Parent = this;
					ipNew.ObjectChildCount = iObjectChildCount;
					ipNew.PodcastGroup = iPodcastGroup;
					ipNew.GroupID = iGroupID;
					ipNew.SongID = iSongID;
					ipNew.Timestamp = dtTimestamp;
					ipNew.PodcastGroupRef = iPodcastGroupRef;
					ipOutput = ipNew;

					return AddSongPointer(ipNew);
				}
				/// <summary>
				/// The shorter overloads set the object child count, podcast group, group ID and
				/// group reference to 0; those without a timestamp use the current time.
				/// </summary>
				public bool AddSongPointer(int iSongID, DateTime dtTimestamp, ref Mhip ipOutput)
				{
					return AddSongPointer(0, 0, 0, iSongID, dtTimestamp, 0, ref ipOutput);
				}
				public bool AddSongPointer(int iSongID, ref Mhip ipOutput)
				{
					return AddSongPointer(0, 0, 0, iSongID, DateTime.Now, 0, ref ipOutput);
				}
				public bool AddSongPointer(int iSongID)
				{
					Mhip ipOutput = null;
					return AddSongPointer(0, 0, 0, iSongID, DateTime.Now, 0, ref ipOutput);
				}
			#endregion Add Song Pointers
			#region Remove Song Pointers
				/// <summary>
				/// Removes every pointer whose SongID matches, not only the first, and updates size
				/// and count after each one. Each pointer is deregistered before it leaves the
				/// child list. Returns true if at least one matched.
				/// </summary>
				public bool RemoveSongPointer(int iSongID)
				{
					bool bReturn = false;

					Mhbd mbdRoot = Root;
					ArrayList alMhipChildren = GetByType(typeof(Mhip));
					foreach(Mhip ipSongPointer in alMhipChildren)
					{
						if(ipSongPointer.SongID == iSongID)
						{
							mbdRoot.Database.DeRegisterPlaylistSong(ipSongPointer, false);
							ChildRecords.Remove(ipSongPointer);
							UpdateRecordSize();
							NumberOfSongs = GetActualSongCount();
							bReturn = true;
						}
					}
			
					return bReturn;
				}
			#endregion Remove Song Pointers
			#region Utility Methods

				/// <summary>
				/// Counts only pointer children, so the title and other metadata children are left
				/// out.
				/// </summary>
				public int GetActualSongCount()
				{
					int iCnt = 0;
					foreach(RecordBase rb in ChildRecords)
					{
						if(rb is Mhip) { iCnt++; }
					}
					return iCnt;
				}
				/// <summary>
				/// Returns one more than the largest SongID among the pointers: IDs 5 and 9 give
				/// 10, and no pointers give 0.
				/// </summary>
				public int GetNextSongIndex()
				{
					int iLargest = -1;
					Mhip ipCurrent;
					foreach(RecordBase rb in ChildRecords)
					{
						if(rb is Mhip) 
						{
							ipCurrent = (Mhip) rb;
							iLargest = (ipCurrent.SongID > iLargest) ? ipCurrent.SongID : iLargest;
						}
					}
					return iLargest + 1;
				}
				public override string ToString()
				{
					// Reads the title from metadata and the count from the cached field, e.g.
					// "Playlist - Road (12 Songs)".
					return "Playlist - " + GetMetaData(Mhod.Types.TITLE) + " (" + NumberOfSongs + " Songs)";
				}
			#endregion Utility Methods

		#endregion Methods
		#region Child Classes

			/// <summary>
			/// Values of a playlist kind flag, with 1 marking the default playlist.
			/// </summary>
			public class Types
			{
				public const int DEFAULT_PLAYLIST = 1;
				public const int OTHER_PLAYLIST = 0;
			}

			/// <summary>
			/// A flat display row joining a playlist with one song's details.
			/// </summary>
			public class GridData
			{
				private uint _PlaylistId = 0;
				private string _PlaylistName = "";
				private int _SongId = 0;
				private string _Title = "";
				private string _Artist = "";
				private string _Album = "";
				private string _Genre = "";
				private string _Composer = "";
				private double _Size = 0;
				private string _Length = "";
				private int _Rating = 0;

				public GridData(uint iPlaylistId, string sPlaylistName, int iSongId, string sTitle, 
					string sArtist, string sAlbum, string sGenre, string sComposer, 
					int iSize, int iLength, int iRating)
				{
					_PlaylistId = iPlaylistId;
					_PlaylistName = sPlaylistName;
					_SongId = iSongId;
					_Title = sTitle;
					_Artist = sArtist;
					_Album = sAlbum;
					_Genre = sGenre;
					_Composer = sComposer;
					// Kilobytes with their fraction: 1536 bytes gives 1.5.
					_Size = iSize / 1024d;
					// Turns the length in milliseconds into a display string.
					_Length = DataBase.MSecToTimeString(iLength);
					// Divides the stored rating by 20 with integer division: 60 gives 3, 100 gives
					// 5, and anything under 20 gives 0.
					_Rating = (iRating == 0) ? 0 : iRating / 20;
				}

				public uint PLID { get { return _PlaylistId; } set { _PlaylistId = value; } }
				public string PLNAME { get { return _PlaylistName; } set { _PlaylistName = value; } }
				public int ID { get { return _SongId; } set { _SongId = value; } }
				public string Title { get { return _Title; } set { _Title = value; } }
				public string Artist { get { return _Artist; } set { _Artist = value; } }
				public string Album { get { return _Album; } set { _Album = value; } }
				public string Genre { get { return _Genre; } set { _Genre = value; } }
				public string Composer { get { return _Composer; } set { _Composer = value; } }
				public double Size { get { return _Size; } set { _Size = value; } }
				public string Length { get { return _Length; } set { _Length = value; } }
				public int Rating { get { return _Rating; } set { _Rating = value; } }

				/// <summary>
				/// Returns a new table on each read, mapping each property name to a column index.
				/// The indexes do not follow declaration order: Artist is 0 and ID is 8.
				/// </summary>
				public static Hashtable Position
				{
					get
					{
						Hashtable ht = new Hashtable();
						ht.Add("PLID", 9);
						ht.Add("PLNAME", 10);
						ht.Add("ID", 8);
						ht.Add("Artist", 0);
						ht.Add("Title", 1);
						ht.Add("Album", 2);
						ht.Add("Genre", 3);
						ht.Add("Composer", 4);
						ht.Add("Rating", 5);
						ht.Add("Length", 6);
						ht.Add("Size", 7);
						return ht;
					}
				}

			}
			/// <summary>
			/// Codes for the SortOrder field. The constructors use 1 for lists built from songs and
			/// 3 for the empty playlist.
			/// </summary>
			public enum SortOrderTypes
			{
				ManualSortOrder = 1,
				Unknown1 = 2,
				SongTitle = 3,
				Album = 4,
				Artist = 5,
				BitRate = 6,
				Genre = 7,
				Kind = 8,
				DateModified = 9,
				TrackNumber = 10,
				Size = 11,
				Time = 12,
				Year = 13,
				SampleRate = 14,
				Comment = 15,
				DateAdded = 16,
				Equalizer = 17,
				Composer = 18,
				Unknown2 = 19,
				PlayCount = 20,
				LastPlayed = 21,
				DiscNumber = 22,
				MyRating = 23,
				ReleaseDate = 24,
				BPM = 25,
				Grouping = 26,
				Category = 27,
				Description = 28,
			}
		#endregion Child Classes
	}
}
