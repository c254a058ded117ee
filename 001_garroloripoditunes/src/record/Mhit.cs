/*
 * Models one song-track record: a fixed 244-byte block made of a 12-byte header and fields at
 * fixed body offsets, with its text metadata held in Mhod child records. The parsing constructor
 * copies the raw bytes into BaseRecord and reads each field from the caller's buffer, walking the
 * children only when asked. The other constructor builds a zeroed record and fills it by calling
 * the setters in turn. Each fixed-field setter stores its value and then rewrites the same slot in
 * BaseRecord through UpdateBaseRecord, so the field and the byte image stay in step. Helpers
 * derive the track's file path, a hash key, file copies and a flat GridData row for display.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Summary description for Mhit.
	/// </summary>
	/// 
	public class Mhit : RecordBase
	{
		#region instance Variables
	
		/// <summary>
		/// Each of these fields mirrors one slot of the record body. The parsing constructor fills
		/// them straight from the bytes; after that, they change only through the matching setters,
		/// which also rewrite the bytes.
		/// </summary>
		private int _iNoofMhodRecs = 0;
		private int _iUniqueSongId = 0;
		private int _iVisible = 0;
		/// <summary>
		/// A parsed record replaces this "0" with the four ASCII characters at body offset 12. The
		/// new-record constructor never sets FileFormat, so for a new record the field reads "0"
		/// while its four bytes stay zero.
		/// </summary>
		private string _sFileFormat = "0";
		private short _iSongType = 0;
		private byte _iCompilation = 0;
		private byte _iRating = 0;
		
		private uint _uiLastModified = 0;
		private int _iFileSizeBytes = 0;
		private int _iSongLength = 0;
		private int _iTrack = 0;
		private int _iSongs = 0;
		private int _iYear = 0;
		private int _iBitRate = 0;
		private ushort _iSampleRate = 0;
		private int _iVolume = 0;
		private int _iStartTime = 0;
		private int _iStopTime = 0;
		private int _iSoundCheck = 0;
		private int _iPlayCount = 0;
		private int _iPlayCount2 = 0;
		private uint _uiLastPlay = 0;
		
		private int _iCdNum = 0;
		private int _iCds = 0;
		private int _iUserId = 0;
		private uint _uiDateAdded = 0;
		private int _iBookmark = 0;
		/// <summary>
		/// Eight-byte identifier at body offset 100; DBId2 at offset 156 is read and written the
		/// same way.
		/// </summary>
		private ulong _iDbId = 0;
		private byte _iChecked = 0;
		private int _iAppRating = 0;
		private short _iBPM = 0;
		private short _iArtworkCount = 0;
		/// <summary>
		/// The new-record constructor gives this slot at offset 114 a default of -1 rather than 0.
		/// </summary>
		private short _iUnknown9 = 0;
		private int _iArtworkSize = 0;
		private int _iUnknown11 = 0;
		private int _iSampleRate2 = 0;
		private uint _uiDateReleased = 0;

		private int _iUnknown14 = 0;
		private int _iUnknown15 = 0;
		private int _iUnknown16 = 0;
		private int _iUnknown17 = 0;
		private int _iUnknown18 = 0;
		private byte _iFlag1 = 0;
		private byte _iSkipShuffle = 0;
		private byte _iRememberPos = 0;
		private byte _iFlag4 = 0;
		private ulong _iDbId2 = 0;
		private int _iUnknown20 = 0;
		private int _iUnknown21 = 0;
		private int _iUnknown22 = 0;
		private int _iSongSamples = 0;
		private int _iUnknown24 = 0;
		private int _iUnknown25 = 0;
		private int _iUnknown26 = 0;
		private int _iUnknown27 = 0;
		private int _iUnknown28 = 0;
		private int _iUnknown29 = 0;
		private int _iUnknown30 = 0;
		private int _iUnknown31 = 0;
		private int _iUnknown32 = 0;
		private int _iUnknown33 = 0;
		private int _iUnknown34 = 0;
		private int _iUnknown35 = 0;
		private int _iUnknown36 = 0;

		/// <summary>
		/// Not part of the record bytes. Playlists copies this list into an array, PlaylistArray
		/// hands out the list itself, and the PlaylistArray setter is the only place here that
		/// replaces it.
		/// </summary>
		private ArrayList _alPlaylists = new ArrayList();

		#endregion instance variables
		#region properties
		/// <summary>
		/// Written at body offset 0, the first slot after the header. The setter only stores the
		/// count; it does not add or remove any Mhod children, so keeping the two in agreement is
		/// up to the caller.
		/// </summary>
		public int NoofMhodRecs
		{
			get{return _iNoofMhodRecs;}
			set
			{ 
				_iNoofMhodRecs =  value; 
				UpdateBaseRecord(value, 0);
			}
		}
		public int UniqueSongId
		{
			get{return _iUniqueSongId;}
			set
			{ 
				// The old id is saved before the field changes, because the index cleanup below
				// has to look it up.
				int iOldId = _iUniqueSongId;
				_iUniqueSongId =  value; 
				UpdateBaseRecord(_iUniqueSongId, 4);
				// Index upkeep runs only when the record has a Parent. The new-record constructor
				// does not assign Parent itself, and the parsing constructor sets the fields
				// directly, so neither of them registers the song here.
				if(this.Parent != null)
				{
					// The index is keyed by the new id; this song's entry under its earlier id goes.
					if (Root.Database.SongsById[iOldId] == this)
						Root.Database.SongsById.Remove(iOldId);
					// Removing the entry under the new id before Add keeps Add from meeting a
					// duplicate key. A different record that already held this id loses its index
					// entry to this one.
					Root.Database.SongsById.Remove(_iUniqueSongId);
					Root.Database.SongsById.Add(_iUniqueSongId, this);
				}
			}
		}
		/// <summary>
		/// Stored as a 4-byte int at offset 8. Reading gives true only for exactly 1, so a parsed
		/// value such as 2 reads as false. Writing stores 1 or 0.
		/// </summary>
		public bool Visible
		{
			get{ return _iVisible == 1;	}
			set {	_iVisible = value ? 1 : 0;
					UpdateBaseRecord(_iVisible, 8); }
		}
		/// <summary>
		/// The parser reads exactly four ASCII bytes at offset 12. The field itself keeps whatever
		/// string was passed in.
		/// </summary>
		public string FileFormat
		{
			get{return _sFileFormat;}
			set
			{ 
				_sFileFormat = value;
				UpdateBaseRecord(_sFileFormat, 12);
			}
		}
		public short SongType
		{
			get{return _iSongType;}
			set
			{ 
				_iSongType = value;
				UpdateBaseRecord(_iSongType, 16);
			}
		}
		/// <summary>
		/// Compilation and Rating are single bytes at offsets 18 and 19. The sbyte cast selects the
		/// sbyte overload of UpdateBaseRecord and keeps the bit pattern: 200 becomes -56, which is
		/// still 0xC8 and parses back as 200.
		/// </summary>
		public byte Compilation
		{
			get{return _iCompilation;}
			set
			{ 
				_iCompilation = value;
				UpdateBaseRecord( (sbyte) _iCompilation, 18);
			}
		}
		public byte Rating
		{
			get{return _iRating;}
			set
			{ 
				_iRating = value;
				UpdateBaseRecord( (sbyte) _iRating, 19);
			}
		}
		/// <summary>
		/// The field keeps the unsigned 32-bit value from ToMacDate, written at offset 92, and the
		/// getter converts it back with FromMacDate on every read. LastModified, LastPlayed and
		/// DateReleased follow the same pattern at offsets 20, 76 and 128.
		/// </summary>
		public DateTime DateAdded
		{
			get{return FromMacDate(_uiDateAdded);}
			set
			{ 
				_uiDateAdded = this.ToMacDate( value );
				UpdateBaseRecord(_uiDateAdded, 92);
			}
		}
		public int FileSizeBytes
		{
			get{return _iFileSizeBytes;}
			set
			{ 
				_iFileSizeBytes = value;
				UpdateBaseRecord(value, 24);
			}
		}
		public int SongLength
		{
			get{return _iSongLength;}
			set
			{ 
				_iSongLength = value;
				UpdateBaseRecord(value, 28);
			}
		}
		public int Track
		{
			get{return _iTrack;}
			set
			{ 
				_iTrack = value;
				UpdateBaseRecord(value, 32);
			}
		}
		public int Songs
		{
			get{return _iSongs;}
			set
			{ 
				_iSongs = value;
				UpdateBaseRecord(value, 36);
			}
		}
		public int Year
		{
			get{return _iYear;}
			set
			{ 
				_iYear = value;
				UpdateBaseRecord(value, 40);
			}
		}
		public int BitRate
		{
			get{return _iBitRate;}
			set
			{ 
				_iBitRate = value;
				UpdateBaseRecord(value, 44);
			}
		}
		/// <summary>
		/// Two bytes at offset 50. No field covers bytes 48 and 49, so a parsed record keeps
		/// whatever they held in its copied BaseRecord.
		/// </summary>
		public ushort SampleRate
		{
			get{return _iSampleRate;}
			set
			{ 
				_iSampleRate = value;
				UpdateBaseRecord(value, 50);
			}
		}
		public int Volume
		{
			get{return _iVolume;}
			set
			{ 
				_iVolume = value;
				UpdateBaseRecord(value, 52);
			}
		}
		public int StartTime
		{
			get{return _iStartTime;}
			set
			{ 
				_iStartTime = value;
				UpdateBaseRecord(_iStartTime, 56);
			}
		}
		public int StopTime
		{
			get{return _iStopTime;}
			set
			{ 
				_iStopTime = value;
				UpdateBaseRecord(_iStopTime, 60);
			}
		}
		public int SoundCheck
		{
			get{return _iSoundCheck;}
			set
			{ 
				_iSoundCheck = value;
				UpdateBaseRecord(value, 64);
			}
		}
		public int PlayCount
		{
			get{return _iPlayCount;}
			set
			{ 
				_iPlayCount = value;
				UpdateBaseRecord(value, 68);
			}
		}
		public int PlayCount2
		{
			get{return _iPlayCount2;}
			set
			{ 
				_iPlayCount2 = value;
				UpdateBaseRecord(value, 72);
			}
		}
		public DateTime LastPlayed
		{
			get{return FromMacDate(_uiLastPlay);}
			set
			{ 
				_uiLastPlay = this.ToMacDate( value );
				UpdateBaseRecord(_uiLastPlay, 76);
			}
		}
		public int CDNumber
		{
			get{return _iCdNum;}
			set
			{ 
				_iCdNum = value;
				UpdateBaseRecord(value, 80);
			}
		}
		public int CDs
		{
			get{return _iCds;}
			set
			{ 
				_iCds = value;
				UpdateBaseRecord(value, 84);
			}
		}
		public int UserId
		{
			get{return _iUserId;}
			set
			{ 
				_iUserId = value;
				UpdateBaseRecord(value, 88);
			}
		}
		public DateTime LastModified
		{
			get{return FromMacDate(_uiLastModified);}
			set
			{ 
				_uiLastModified = this.ToMacDate( value );
				UpdateBaseRecord(_uiLastModified, 20);
			}
		}
		public int Bookmark
		{
			get{return _iBookmark;}
			set
			{ 
				_iBookmark = value;
				UpdateBaseRecord(value, 96);
			}
		}
		public ulong DBId
		{
			get{return _iDbId;}
			set
			{ 
				_iDbId = value;
				UpdateBaseRecord(value, 100);
			}
		}
		/// <summary>
		/// BitConverter.GetBytes on the int 1 or 0 gives four bytes; on a little-endian machine the
		/// first of them is 1 or 0, and that byte goes to offset 108. The shuffle and
		/// playback-position flags at offsets 153 and 154 use the same idiom.
		/// </summary>
		public bool Checked
		{
			get{ return _iChecked == 1;	}
			set {	_iChecked =  BitConverter.GetBytes(value ? 1 : 0)[0];
					UpdateBaseRecord((sbyte)_iChecked, 108); }
		}
		/// <summary>
		/// The field is an int, but only one byte is written, so values outside 0 to 255 do not
		/// survive a reparse. For example, 300 is written as 44.
		/// </summary>
		public int AppRating
		{
			get{return _iAppRating;}
			set
			{ 
				_iAppRating = value;
				// One byte at offset 109, as the parser reads it.
				UpdateBaseRecord((sbyte)value, 109);
			}
		}
		public short BPM
		{
			get{return _iBPM;}
			set
			{ 
				_iBPM = value;
				// The BPM occupies offsets 110 and 111, just after AppRating's byte.
				UpdateBaseRecord(value, 110);
			}
		}
		public short ArtworkCount
		{
			get{return _iArtworkCount;}
			set
			{ 
				_iArtworkCount = value;
				UpdateBaseRecord(value, 112);
			}
		}
		public short Unknown9
		{
			get{return _iUnknown9;}
			set
			{ 
				_iUnknown9 = value;
				UpdateBaseRecord(value, 114);
			}
		}
		public int ArtworkSize
		{
			get{return _iArtworkSize;}
			set
			{ 
				_iArtworkSize = value;
				UpdateBaseRecord(value, 116);
			}
		}
		public int Unknown11
		{
			get{return _iUnknown11;}
			set
			{ 
				_iUnknown11 = value;
				UpdateBaseRecord(value, 120);
			}
		}
		public int SampleRate2
		{
			get{return _iSampleRate2;}
			set
			{ 
				_iSampleRate2 = value;
				UpdateBaseRecord(value, 124);
			}
		}
		public DateTime DateReleased
		{
			get{return FromMacDate(_uiDateReleased);}
			set
			{ 
				_uiDateReleased = this.ToMacDate( value );
				UpdateBaseRecord(_uiDateReleased, 128);
			}
		}
		public int Unknown14
		{
			get{return _iUnknown14;}
			set
			{ 
				_iUnknown14 = value;
				UpdateBaseRecord(value, 132);
			}
		}
		public int Unknown15
		{
			get{return _iUnknown15;}
			set
			{ 
				_iUnknown15 = value;
				UpdateBaseRecord(value, 136);
			}
		}
		public int Unknown16
		{
			get{return _iUnknown16;}
			set
			{ 
				_iUnknown16 = value;
				UpdateBaseRecord(value, 140);
			}
		}
		public int Unknown17
		{
			get{return _iUnknown17;}
			set
			{ 
				_iUnknown17 = value;
				UpdateBaseRecord(value, 144);
			}
		}
		public int Unknown18
		{
			get{return _iUnknown18;}
			set
			{ 
				_iUnknown18 = value;
				UpdateBaseRecord(value, 148);
			}
		}
		/// <summary>
		/// Flag1 to Flag4 cover the four single bytes at offsets 152 to 155; the two middle bytes
		/// are exposed as booleans.
		/// </summary>
		public byte Flag1
		{
			get{return _iFlag1;}
			set
			{ 
				_iFlag1 = value;
				UpdateBaseRecord((sbyte) _iFlag1, 152);
			}
		}
		public bool SkipWhenShuffling
		{
			get{ return _iSkipShuffle == 1;	}
			set {	_iSkipShuffle =  BitConverter.GetBytes( value ? 1 : 0)[0];
					UpdateBaseRecord((sbyte)_iSkipShuffle, 153); }
		}
		public bool RememberPlaybackPos
		{
			get{ return _iRememberPos == 1;	}
			set {	_iRememberPos =  BitConverter.GetBytes(value ? 1 : 0)[0];
					UpdateBaseRecord((sbyte)_iRememberPos, 154); }
		}
		public byte Flag4
		{
			get{return _iFlag4;}
			set
			{ 
				_iFlag4 = value;
				UpdateBaseRecord((sbyte) _iFlag4, 155);
			}
		}
		public ulong DBId2
		{
			get{return _iDbId2;}
			set
			{ 
				_iDbId2 = value;
				UpdateBaseRecord(value, 156);
			}
		}
		public int Unknown20
		{
			get{return _iUnknown20;}
			set
			{ 
				_iUnknown20 = value;
				UpdateBaseRecord(value, 164);
			}
		}
		public int Unknown21
		{
			get{return _iUnknown21;}
			set
			{ 
				_iUnknown21 = value;
				UpdateBaseRecord(value, 168);
			}
		}
		public int Unknown22
		{
			get{return _iUnknown22;}
			set
			{ 
				_iUnknown22 = value;
				UpdateBaseRecord(value, 172);
			}
		}
		public int SongSamples
		{
			get{return _iSongSamples;}
			set
			{ 
				_iSongSamples = value;
				UpdateBaseRecord(value, 176);
			}
		}
		public int Unknown24
		{
			get{return _iUnknown24;}
			set
			{ 
				_iUnknown24 = value;
				UpdateBaseRecord(value, 180);
			}
		}
		public int Unknown25
		{
			get{return _iUnknown25;}
			set
			{ 
				_iUnknown25 = value;
				UpdateBaseRecord(value, 184);
			}
		}
		public int Unknown26
		{
			get{return _iUnknown26;}
			set
			{ 
				_iUnknown26 = value;
				UpdateBaseRecord(value, 188);
			}
		}
		public int Unknown27
		{
			get{return _iUnknown27;}
			set
			{ 
				_iUnknown27 = value;
				UpdateBaseRecord(value, 192);
			}
		}
		public int Unknown28
		{
			get{return _iUnknown28;}
			set
			{ 
				_iUnknown28 = value;
				UpdateBaseRecord(value, 196);
			}
		}
		public int Unknown29
		{
			get{return _iUnknown29;}
			set
			{ 
				_iUnknown29 = value;
				UpdateBaseRecord(value, 200);
			}
		}
		public int Unknown30
		{
			get{return _iUnknown30;}
			set
			{ 
				_iUnknown30 = value;
				UpdateBaseRecord(value, 204);
			}
		}
		public int Unknown31
		{
			get{return _iUnknown31;}
			set
			{ 
				_iUnknown31 = value;
				UpdateBaseRecord(value, 208);
			}
		}
		public int Unknown32
		{
			get{return _iUnknown32;}
			set
			{ 
				_iUnknown32 = value;
				UpdateBaseRecord(value, 212);
			}
		}
		public int Unknown33
		{
			get{return _iUnknown33;}
			set
			{ 
				_iUnknown33 = value;
				UpdateBaseRecord(value, 216);
			}
		}
		public int Unknown34
		{
			get{return _iUnknown34;}
			set
			{ 
				_iUnknown34 = value;
				UpdateBaseRecord(value, 220);
			}
		}
		public int Unknown35
		{
			get{return _iUnknown35;}
			set
			{ 
				_iUnknown35 = value;
				UpdateBaseRecord(value, 224);
			}
		}
		public int Unknown36
		{
			get{return _iUnknown36;}
			set
			{ 
				_iUnknown36 = value;
				UpdateBaseRecord(value, 228);
			}
		}
		public string PhysicalPath
		{
			get
			{
				// Returns an empty string when Root.Path is empty. Otherwise Root.Path must
				// contain "\ipod_control" in any letter case: if IndexOf returns -1, Substring
				// throws.
				if( Root.Path.Length > 0)
				{
					string whereonipod = this.GetMetaData( Mhod.Types.WHERE_ON_IPOD );
					// Example: with Root.Path "E:\iPod_Control\db" and a location
					// ":iPod_Control:Music:F01:a.mp3", the prefix is "E:" and the result is
					// "E:\iPod_Control\Music\F01\a.mp3".
					return Root.Path.Substring(0, Root.Path.ToLower().IndexOf("\\ipod_control")) + whereonipod.Replace(@":", @"\");
				}
				else
				{
					return "";
				}
			}
		}
		public string HashKey
		{
			get
			{
				// Joins title, artist and size with hyphens before hashing, as in
				// "Intro-Band-4096". Tracks that agree on all three values get the same key, and a
				// hyphen inside a title can make two different triples produce the same text.
				return DataBase.MD5Hash( this.Title + "-" + this.Artist + "-" + this.FileSizeBytes );
			}
		}
		public Mhyp[] Playlists
		{
			get 
			{
				// ToArray builds a new array on each call, so changes to that array do not reach
				// the list. An element that is not an Mhyp makes the call throw
				// InvalidCastException.
				return (Mhyp[])this._alPlaylists.ToArray( typeof(Mhyp) ) ;

			}
		}
		public ArrayList PlaylistArray
		{
			// Unlike Playlists, this returns the live list, and the setter swaps in a different
			// list object.
			get {return _alPlaylists;}
			set {_alPlaylists = value;}
		}


		#region Metadata
		/// <summary>
		/// Each text property reads or writes the Mhod child of one type through GetMetaData and
		/// SetMetaData. None of them writes BaseRecord directly.
		/// </summary>
		public string Title
		{
			get{return GetMetaData(record.Mhod.Types.TITLE);}
			set{SetMetaData(record.Mhod.Types.TITLE, value);}
		}
		public string Album
		{
			get{return GetMetaData(record.Mhod.Types.ALBUM);}
			set{SetMetaData(record.Mhod.Types.ALBUM, value);}
		}
		public string Artist
		{
			get{return GetMetaData(record.Mhod.Types.ARTIST);}
			set{SetMetaData(record.Mhod.Types.ARTIST, value);}
		}
		public string Comment
		{
			get{return GetMetaData(record.Mhod.Types.COMMENT);}
			set{SetMetaData(record.Mhod.Types.COMMENT, value);}
		}
		public string Composer
		{
			get{return GetMetaData(record.Mhod.Types.COMPOSER);}
			set{SetMetaData(record.Mhod.Types.COMPOSER, value);}
		}
		public string EQ
		{
			get{return GetMetaData(record.Mhod.Types.EQ);}
			set{SetMetaData(record.Mhod.Types.EQ, value);}
		}
		public string FileType
		{
			get{return GetMetaData(record.Mhod.Types.FILETYPE);}
			set{SetMetaData(record.Mhod.Types.FILETYPE, value);}
		}
		public string Genre
		{
			get{return GetMetaData(record.Mhod.Types.GENRE);}
			set{SetMetaData(record.Mhod.Types.GENRE, value);}
		}
		public string Group
		{
			get{return GetMetaData(record.Mhod.Types.GROUP);}
			set{SetMetaData(record.Mhod.Types.GROUP, value);}
		}
		public string Description
		{
			get{return GetMetaData(record.Mhod.Types.DESCRIPTION);}
			set{SetMetaData(record.Mhod.Types.DESCRIPTION, value);}
		}
		public string PodcastEnclosureURL
		{
			get{return GetMetaData(record.Mhod.Types.PODCAST_ENCL_URL);}
			set{SetMetaData(record.Mhod.Types.PODCAST_ENCL_URL, value);}
		}
		public string PodcastRssURL
		{
			get{return GetMetaData(record.Mhod.Types.PODCAST_RSS_URL);}
			set{SetMetaData(record.Mhod.Types.PODCAST_RSS_URL, value);}
		}
		public string ChapterData
		{
			get{return GetMetaData(record.Mhod.Types.CHAPTER_DATA);}
			set{SetMetaData(record.Mhod.Types.CHAPTER_DATA, value);}
		}
		public string Subtitle
		{
			get{return GetMetaData(record.Mhod.Types.SUBTITLE);}
			set{SetMetaData(record.Mhod.Types.SUBTITLE, value);}
		}
		//playlist position on the device
		public string PlaylistIndex
		{
			get{return GetMetaData(record.Mhod.Types.PL_INDEX);}
			set{SetMetaData(record.Mhod.Types.PL_INDEX, value);}
		}
		public string WhereOnIPod
		{
			get{return GetMetaData(record.Mhod.Types.WHERE_ON_IPOD);}
			set{SetMetaData(record.Mhod.Types.WHERE_ON_IPOD, value);}
		}
		#endregion metadata
		#endregion properties
		#region constructors
		/// <summary>
		/// Leaves Header and BaseRecord unassigned in this class.
		/// </summary>
		public Mhit() : base()
		{
		}
		/// <summary>
		/// Constructor for a new, empty song track record (mhit) below the given parent record.
		/// </summary>
		/// <param name="rbParent"></param>
		public Mhit(RecordBase rbParent) : base()
		{
			// A new 244-byte record: 12 header bytes plus the body offsets 0 to 231 used by the
			// setters.
			Header			= new RecordHeader();
			Header.Owner	= this;
			Header.RecType	= RecordType.MHIT_Song;
			Header.RecSize	= 244;
			Header.TotalSize = Header.RecSize;
			// rbParent supplies only the depth, one level below the parent; Parent itself is not
			// assigned here.
			Header.Depth	= rbParent.Header.Depth + 1;
										
			BaseRecord		= new Byte[Header.RecSize];
												
			Encoding.ASCII.GetBytes(new string('\0', Header.RecSize), 0, Header.RecSize, BaseRecord, 0);
												
			// The header bytes are written first, then the setters below fill the body slots of
			// the zeroed buffer.
			Header.UpdateBaseHeader();
										
			// Most of these calls write zero into bytes that are already zero. The ones that
			// change the buffer are Visible (1), Unknown9 (-1) and the four dates, whose bytes
			// come from ToMacDate(DateTime.MinValue).
			NoofMhodRecs = 0;			//no metadata as of yet
			UniqueSongId = 0;			// this may make the song unplayable
			Visible = true;				// This song can be shown on the playlists
			Rating = 0;
			LastModified = DateTime.MinValue;		// file modified time
			FileSizeBytes = 0;					
			SongLength = 0;						
			Track = 0;							
			Songs = 0;							
			Year = 0;							
			BitRate = 0;							
			SampleRate = 0;							
			Volume = 0;							
			StartTime = 0;							
			StopTime = 0;							
			SoundCheck = 0;							
			PlayCount = 0;							
			PlayCount2 = 0;							
			LastPlayed = DateTime.MinValue;						
			CDNumber = 0;						
			CDs = 0;							
			UserId = 0;							
			DateAdded  = DateTime.MinValue;						
			Bookmark = 0;						
			DBId = 0;								
			Checked = false;						
			AppRating = 0;						
			BPM = 0;							
			ArtworkCount = 0;						
			Unknown9 = -1;						
			ArtworkSize = 0;						
			Unknown11 = 0;
			SampleRate2 = 0;						 				
			DateReleased = DateTime.MinValue;					
			Unknown14 = 0;						
			Unknown15 = 0;						
			Unknown16 = 0;						
			Unknown17 = 0;						
			Unknown18 = 0;						
			Flag1 = 0;							
			SkipWhenShuffling = false;					
			RememberPlaybackPos = false;					
			Flag4 = 0;							

			DBId2 = 0;								
			Unknown20 = 0;						
			Unknown21 = 0;						
			Unknown22 = 0;						
			SongSamples = 0;						
			Unknown24 = 0;						
			Unknown25 = 0;						
			Unknown26 = 0;						
			Unknown27 = 0;						
			Unknown28 = 0;						
			Unknown29 = 0;						
			Unknown30 = 0;						
			Unknown31 = 0;						
			Unknown32 = 0;						
			Unknown33 = 0;						
			Unknown34 = 0;						
			Unknown35 = 0;						
			Unknown36 = 0;						
		}

		/// <summary>
		/// Parses a record whose header the caller has already read. BaseRecord gets a copy of
		/// RecSize bytes starting at iOffset, header included. Each field is read from the caller's
		/// buffer at iOffset plus 12 plus its body offset: for iOffset 1000, FileSizeBytes comes
		/// from bytes 1036 to 1039.
		/// </summary>
		public Mhit(RecordHeader rhHeader, ref byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent, bool bProcessChildren) 
		{
			Header = rhHeader;
			// The fields below are assigned directly rather than through the setters, so parsing
			// neither rewrites BaseRecord nor touches the SongsById index.
			Parent = rbParent;
			//skip the 12 byte record header
			int iRecordOffset = iOffset + RecordHeader.HeaderSize;
			BaseRecord = new Byte[Header.RecSize];
			// Array.Copy throws if fewer than RecSize bytes remain after iOffset, so a truncated
			// buffer fails here before any field is read.
			Array.Copy(baRecord, iOffset, BaseRecord, 0, Header.RecSize);

			//Obtain DWORD values from base record
			_iNoofMhodRecs		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 0);
			_iUniqueSongId		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 4);
			_iVisible			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 8);
			// Four raw bytes decoded as ASCII text, including any null characters.
			_sFileFormat		= System.Text.Encoding.ASCII.GetString(baRecord, iRecordOffset + 12, 4);
			_iSongType			= System.BitConverter.ToInt16( baRecord, iRecordOffset	 + 16);//2
			_iCompilation		= baRecord[iRecordOffset	 + 18];//1
			_iRating			= baRecord[iRecordOffset	 + 19];//1
			_uiLastModified		= System.BitConverter.ToUInt32( baRecord, iRecordOffset + 20);
			_iFileSizeBytes		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 24);
			_iSongLength		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 28);
			_iTrack				= System.BitConverter.ToInt32( baRecord, iRecordOffset + 32);
			_iSongs				= System.BitConverter.ToInt32( baRecord, iRecordOffset + 36);
			_iYear				= System.BitConverter.ToInt32( baRecord, iRecordOffset + 40);
			_iBitRate			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 44);
			_iSampleRate		= System.BitConverter.ToUInt16( baRecord, iRecordOffset	 + 50);//2
			_iVolume			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 52);
			_iStartTime			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 56);
			_iStopTime			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 60);
			_iSoundCheck		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 64);
			_iPlayCount			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 68);
			_iPlayCount2		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 72);
			_uiLastPlay			= System.BitConverter.ToUInt32( baRecord, iRecordOffset + 76);
			_iCdNum				= System.BitConverter.ToInt32( baRecord, iRecordOffset + 80);
			_iCds				= System.BitConverter.ToInt32( baRecord, iRecordOffset + 84);
			_iUserId			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 88);
			_uiDateAdded		= System.BitConverter.ToUInt32( baRecord, iRecordOffset + 92);
			_iBookmark			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 96);
			_iDbId				= System.BitConverter.ToUInt64( baRecord, iRecordOffset + 100);//8
			_iChecked			= baRecord[iRecordOffset + 108];//1
			// A single byte widened into the int field, so a parsed AppRating is always between 0
			// and 255.
			_iAppRating			= baRecord[iRecordOffset + 109];//1
			_iBPM				= System.BitConverter.ToInt16( baRecord, iRecordOffset	 + 110);
			_iArtworkCount		= System.BitConverter.ToInt16( baRecord, iRecordOffset	 + 112);
			_iUnknown9			= System.BitConverter.ToInt16( baRecord, iRecordOffset	 + 114);
			_iArtworkSize		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 116);
			_iUnknown11			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 120);
			_iSampleRate2		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 124);
			_uiDateReleased		= System.BitConverter.ToUInt32( baRecord, iRecordOffset + 128);
			
			_iUnknown14			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 132);
			_iUnknown15			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 136);
			_iUnknown16			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 140);
			_iUnknown17			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 144);
			_iUnknown18			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 148);
			_iFlag1				= baRecord[iRecordOffset	 + 152];//1
			_iSkipShuffle		= baRecord[iRecordOffset	 + 153];//1
			_iRememberPos		= baRecord[iRecordOffset	 + 154];//1
			_iFlag4				= baRecord[iRecordOffset	 + 155];//1
			_iDbId2				= System.BitConverter.ToUInt64( baRecord, iRecordOffset + 156);
			_iUnknown20			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 164);
			_iUnknown21			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 168);
			_iUnknown22			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 172);
			_iSongSamples		= System.BitConverter.ToInt32( baRecord, iRecordOffset + 176);
			_iUnknown24			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 180);
			_iUnknown25			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 184);
			_iUnknown26			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 188);
			_iUnknown27			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 192);
			_iUnknown28			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 196);
			_iUnknown29			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 200);
			_iUnknown30			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 204);
			_iUnknown31			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 208);
			_iUnknown32			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 212);
			_iUnknown33			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 216);
			_iUnknown34			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 220);
			_iUnknown35			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 224);
			_iUnknown36			= System.BitConverter.ToInt32( baRecord, iRecordOffset + 228);
			
			// Child records are walked only on request. ProcessChildRecords receives the buffer
			// and iOffset by reference, together with this record's RecSize.
			if (bProcessChildren)
			{
				ProcessChildRecords(ref baRecord, ref iOffset, Header.RecSize, ref dbase);
			}

		}


		#endregion constructors
		#region methods
		//copies this track's file to the location of the given track
		public bool CopyFile(Mhit itDestination)
		{
			// Copies this track's file to the path that itDestination's PhysicalPath produces.
			return Mhit.CopyFile(this, itDestination);
		}
		
		public static bool CopyFile(Mhit itSrc, Mhit itDest)
		{
			return Mhit.CopyFile(itSrc, itDest.PhysicalPath);
		}
		public static bool CopyFile(Mhit itSrc, string sDest)
		{
			bool bReturn = false;

			string sSourceFile = itSrc.PhysicalPath;
			string sDestinationFile = sDest;
			
			// Returns false without doing anything when the source file is missing or the
			// destination is empty. An empty Root.Path gives an empty PhysicalPath, which leads to
			// the same result.
			if(File.Exists(sSourceFile) && sDestinationFile.Length > 0)
			{
				string sPath = Path.GetDirectoryName(sDestinationFile);
				if (!Directory.Exists(sPath))
				{
					// CreateDirectory also creates any missing parent folders, but only the
					// deepest folder gets Hidden added to its existing attributes.
					Directory.CreateDirectory(sPath);
					DirectoryInfo di = new DirectoryInfo(sPath);
					di.Attributes = File.GetAttributes(sPath) | FileAttributes.Hidden;
				}

				// An existing destination is left untouched, so the overwrite flag of true matters
				// only if the file appears between this check and the copy.
				if (!File.Exists(sDestinationFile))
					File.Copy(sSourceFile, sDestinationFile, true);
			
				// The result reports whether the destination exists afterwards, so it is also true
				// when a file was already there and nothing was copied.
				bReturn = File.Exists(sDestinationFile);
			}

			return bReturn;
		}

		/// <summary>
		/// Returns the id and title, for example "42 - Intro".
		/// </summary>
		public override string ToString()
		{
			string sReturn = "";
			sReturn += this.UniqueSongId;
			sReturn += " - ";
			sReturn += this.GetMetaData( Mhod.Types.TITLE );
			return sReturn;
		}
		#endregion methods

		/// <summary>
		/// A flat row of display values taken from a track. It holds copies and has no link back to
		/// the record bytes.
		/// </summary>
		public class GridData
		{

		
			#region instance variables
			private int _SongId = 0;
			private string _Title="";
			private string _Artist="";
			private string _Album="";
			private string _Genre="";
			private string _Composer="";
			/// <summary>
			/// Holds kilobytes as a double, not bytes.
			/// </summary>
			private double _Size=0;
			private string _Length="";
			private int _Rating = 0;
			#endregion instance variables
			#region properties
			public int ID
			{
				get{return _SongId;}
				set{_SongId = value;}
			}
			public string Title
			{
				get{return _Title;}
				set{_Title = value;}
			}
			public string Artist
			{
				get{return _Artist;}
				set{_Artist = value;}
			}
			public string Album
			{
				get{return _Album;}
				set{_Album = value;}
			}
			public string Genre
			{
				get{return _Genre;}
				set{_Genre = value;}
			}			
			public string Composer
			{
				get{return _Composer;}
				set{_Composer = value;}
			}
			public double Size
			{
				get{return _Size;}
				set{_Size = value;}
			}
			public string Length
			{
				get{return _Length;}
				set{_Length = value;}
			}
			public int Rating
			{
				get{return _Rating;}
				set{_Rating = value;}
			}
			#endregion properties
			#region constructors

			/// <summary>
			/// Converts the values as it stores them: size into kilobytes, length into text through
			/// DataBase.MSecToTimeString, and rating into stars by integer division, so 100 gives 5
			/// and 50 gives 2.
			/// </summary>
			public GridData(int iSongId, string sTitle, string sArtist, string sAlbum, string sGenre, string sComposer, int iSize, int iLength, int iRating)
			{
				_SongId = iSongId;
				_Title = sTitle;
				_Artist = sArtist;
				_Album = sAlbum;
				_Genre = sGenre;
				_Composer = sComposer;
				// 1536 bytes gives 1.5.
				_Size = iSize / 1024d; //bytes to kb
				_Length = DataBase.MSecToTimeString(iLength);
				//stored rating to number of stars
				_Rating = (iRating == 0 ? 0 : iRating / 20);
			}
			#endregion constructors
			#region properties (static)
			/// <summary>
			/// Maps each column name to its grid index, with Artist first at 0 and ID last at 8. A
			/// new Hashtable is built on every read, so changing one does not affect later reads.
			/// </summary>
			public static System.Collections.Hashtable Position
			{
				get
				{
					Hashtable hPositions = new Hashtable();
					hPositions.Add( "ID", 8);
					hPositions.Add( "Artist", 0);
					hPositions.Add( "Title", 1);
					hPositions.Add( "Album", 2);
					hPositions.Add( "Genre", 3);
					hPositions.Add( "Composer", 4);
					hPositions.Add( "Rating", 5);
					hPositions.Add( "Length", 6);
					hPositions.Add( "Size", 7);
					
					return hPositions;
				}
			}
			#endregion properties (static)
		}


	}
}
