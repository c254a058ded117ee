/*
 * Mhod models one metadata record whose 28 bytes of fixed fields follow a RecordHeader. Those
 * bytes are read differently depending on the Type int stored first: UTF-16 strings for types up
 * to 14, ASCII URLs, chapter data, smart-playlist settings and rules, playlist index summaries, or
 * a playlist position. Most properties keep a private copy of their value, and their setters write
 * the same value into BaseRecord through UpdateBaseRecord at a fixed offset, so the byte buffer
 * and the fields stay in step. The parsing constructor copies the whole record and fills only the
 * fields that belong to the Type it finds, reading straight from the source array rather than
 * through the setters. The creating constructor builds a zero-filled record with default fixed
 * fields; setting Data afterwards grows BaseRecord to hold the string and updates LengthBytes,
 * while DataTypes maps type codes to the display names used by ToString.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.IO;

namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Summary description for Mhod.
	/// </summary>
	public class Mhod : RecordBase
	{
		#region FIELD LOCALS
		/// <summary>
		/// _iType selects which of the overlapping field sets below is meaningful; the reading
		/// constructor parses only the set that matches it.
		/// </summary>
		private int _iType = 0;
		private int _iUnknown1 = 0;
		private int _iUnknown2 = 0;
		private int _iPosition = 0;
		private int _iLengthBytes = 0;
		private int _iUnknown3 = 0;
		private int _iUnknown4 = 0;
		/// <summary>
		/// Holds the string as decoded from UTF-16 when read, or, after Data is set, with a '\0'
		/// after each character, so that its Length equals the UTF-16 byte count.
		/// </summary>
		private string _sData = "";
		#endregion

		#region SPL_DATA FIELD LOCALS
		/// <summary>
		/// The SPL_DATA, SPL_RULE and PL_Position fields are written at offsets from 12 upward, the
		/// same offsets used by Position, LengthBytes, Unknown3 and Unknown4; which interpretation
		/// applies depends on Type.
		/// </summary>
		private byte _iSPL_DATA_LiveUpdate = 0;
		private byte _iSPL_DATA_CheckRules = 0;
		private byte _iSPL_DATA_CheckLimits = 0;
		private byte _iSPL_DATA_LimitType = 0;
		private byte _iSPL_DATA_LimitSort = 0;
		private int _iSPL_DATA_LimitValue = 0;
		private byte _iSPL_DATA_MatchCheckOnly = 0;
		private byte _iSPL_DATA_LimitSortOpposite = 0;
		#endregion

		#region SPL_RULE_DATA FIELD LOCALS
		private int _iSPL_RULE_RuleIdentifier = 0;
		private int _iSPL_RULE_Unknown5 = 0;
		private int _iSPL_RULE_NoofRules = 0;
		private int _iSPL_RULE_RuleOperator = 0;
		private string _sSPL_RULE_Padding = "";
		private string _sSPL_RULE_Rules = "";
		#endregion

		#region PLAYLIST_INDEX_DATA FIELD LOCALS
		private int _iPL_INDEX_IndexType = 0;
		private int _iPL_INDEX_NoofEntries = 0;
		private string _sPL_INDEX_Padding = "";
		private int[] _baPL_INDEX_Indexes = null;
		#endregion

        #region PLAYLIST_POSITION FIELD LOCALS
        private int _iPL_Position = 0;
        #endregion

		/// <summary>
		/// Filled by the DataTypes getter the first time it is read while empty; each instance has
		/// its own table.
		/// </summary>
		private Hashtable _types = new Hashtable();

		/// <summary>
		/// Byte length of the seven fixed 4-byte fields, Type through Unknown4, at offsets 0 to 24;
		/// string data begins right after them, at data offset 28.
		/// </summary>
		private int _iMhodRecSize = 28;

		#region Types enumeration
		/// <summary>
		/// Types enumeration
		/// </summary>
		public class Types
		{
			/// <summary>
			/// Codes stored in the first int of the record. The reading constructor and ToString
			/// treat every value up to DESCRIPTION (14) as a UTF-16 string, including the unlisted
			/// 10 and 11 and zero.
			/// </summary>
			public static int TITLE					= 1;
			public static int WHERE_ON_IPOD			= 2;
			public static int ALBUM					= 3;
			public static int ARTIST				= 4;
			public static int GENRE					= 5;
			public static int FILETYPE				= 6;
			public static int EQ					= 7;
			public static int COMMENT				= 8;
			public static int CATEGORY				= 9;
			public static int COMPOSER				= 12;
			public static int GROUP					= 13;
			public static int DESCRIPTION			= 14;
			public static int PODCAST_ENCL_URL		= 15;
			public static int PODCAST_RSS_URL		= 16;
			public static int CHAPTER_DATA			= 17;
			public static int SUBTITLE				= 18;
			public static int SPL_SMART_PLAYLIST_DATA = 50;
			public static int SPL_SMART_PLAYLIST_RULE = 51;
			public static int PL_INDEX				= 52;
			public static int PL_PLAYLIST			= 100;

		}

		/// <summary>
		/// SmartPlayList rule definities
		/// </summary>
	    public class SPL
	    {
	        public class RuleOperators
	        {
	            public static int AND  = 0;
	            public static int OR   = 1;
	        }

	        /// <summary>
	        /// Each action code is a distinct power of two, as are the StringActions codes.
	        /// </summary>
	        public class NumericActions
	        {
	            public static int EQ		= 1;
	            public static int GT		= 0x10;
	            public static int LT		= 0x40;
	            public static int RANGE		= 0x100;
	            public static int WITHIN	= 0x200;
	        }

	        public class StringActions
	        {
	            public static int IS		= 0x01;
	            public static int CONTAINS  = 0x02;
	            public static int STARTSWITH= 0x04;
	            public static int ENDWITH   = 0x08;
	        }

	        public class WithinKey
	        {
		        /// <summary>
		        /// The values equal 86400, 7 × 86400 and 365 × 86400 / 12, that is a day, a week
		        /// and a twelfth of a 365-day year counted in seconds.
		        /// </summary>
		        public static int DAY		= 0x15180;
		        public static int WEEK		= 0x93A80;
		        public static int MONTH		= 0x2819A0;
	        }

	        public class Fields
	        {
                public static int TITLE         =  0x02;
                public static int ALBUM         =  0x03;
	            public static int ARTIST		=  0x04;
	            public static int bitrate		=  0x05;
                public static int srate         =  0x06;
	            public static int year			=  0x07;
	            public static int GENRE		    =  0x08;
                public static int FDESC         =  0x09;
                public static int changetime    =  0x0A;
                public static int tracknum      =  0x0B;
                public static int size          =  0x0C;
                public static int time          =  0x0D;
                public static int COMMENT       =  0x0E;
                public static int addtime       =  0x10;
                public static int COMPOSER      =  0x12;
                public static int playcount     =  0x16;
                public static int lastplay      =  0x17;
                public static int cdnum         =  0x18;
                public static int rating        =  0x19;
                public static int compilation   =  0x1F;
                public static int bpm           =  0x23;
                public static int GROUP         =  0x27;
                public static int playlist      =  0x28;
	        }

	        public class CheckRule
	        {
	            /// <summary>
	            /// BOTH (3) equals LIMIT (1) | SPL (2).
	            /// </summary>
	            public static int LIMIT  = 1;
	            public static int SPL    = 2;
	            public static int BOTH   = 3;
	        }

	        public class LimitType
	        {
	            public static int MINUTE    = 0x01;
                public static int MEGABYTE  = 0x02;
	            public static int SONG      = 0x03;
	            public static int HOUR      = 0x04;
	            public static int GIGABYTE  = 0x05;
	        }

	        public class LimitSort
	        {

	            /// <summary>
	            /// Several names share a value, for example MOST_RECENT and ADDTIME_HIGH are both
	            /// 0x10, and each _LOW value is the negative of its _HIGH value.
	            /// </summary>
	            public static int RANDOM        = 2;
	            public static int TITLE         = 3;
	            public static int ALBUM         = 4;
	            public static int ARTIST        = 5;
	            public static int GENRE         = 6;

	            public static int MOST_RECENT       = 0x10;
                public static int MOST_PLAYED       = 0x14;
                public static int MOST_RECENT_PLAYED= 0x15;
                public static int HIGHEST_RATING    = 0x17;

                public static int ADDTIME_HIGH      = 0x10;
                public static int ADDTIME_LOW       = -0x10;
                public static int PLAYCOUNT_HIGH    = 0x14;
                public static int PLAYCOUNT_LOW     = -0x14;
                public static int LASTPLAY_HIGH     = 0x15;
                public static int LASTPLAY_LOW      = -0x15;
                public static int RATING_HIGH       = 0x17;
                public static int RATING_LOW        = -0x17;
	        }

            public class IndexTypes
            {
                public static int TITLE = 0x03;
                public static int ALBUM = 0x04;
                public static int ARTIST = 0x05;
                public static int GENRE = 0x07;
                public static int COMPOSER = 0x12;
            }
        }


		#endregion

		#region public PROPERTIES
		/// <summary>
		/// Type of data
		/// </summary>
		public int Type{
			// Writes at offset 0, the same data offset the reading constructor takes Type from;
			// the other setters pair with the reader's offsets in the same way, such as Position
			// at 12.
			set{
				_iType = value;
				UpdateBaseRecord(value,0);
			}
			get{
				return _iType;
			}
		}
		/// <summary>
		/// Data item type unknown data
		/// </summary>
		public int Unknown1{
			get{
				return _iUnknown1;
			}
			set{
				_iUnknown1 = value;
				UpdateBaseRecord(value,4);

			}
		}

		/// <summary>
		/// Integer as padding in data structures.
		/// </summary>
		public int Unknown2{
			set{
				_iUnknown2 = value;
				UpdateBaseRecord(value,8);
			}
			get{
				return _iUnknown2;
			}

		}

		/// <summary>
		/// Position of string item in the record
		/// </summary>
		public int Position{
			set{
				_iPosition = value;
				UpdateBaseRecord(value,12);
			}
			get{
				return _iPosition;
			}
		}
		/// <summary>
		/// Length of the string value in bytes
		/// </summary>
		public int LengthBytes{
			get{
				return _iLengthBytes;
			}
			set{
				_iLengthBytes = value;
				UpdateBaseRecord(value,16);
			}

		}

		/// <summary>
		/// Second Padding Integer used in data structures
		/// </summary>
		public int Unknown3{
			set{
				_iUnknown3 = value;
				UpdateBaseRecord(value,20);
			}
			get{
				return _iUnknown3;
			}
		}

		/// <summary>
		/// Third Integer used as padding in data records.
		/// </summary>
		public int Unknown4{
			get{
				return _iUnknown4;
			}
			set{
				_iUnknown4 = value;
				UpdateBaseRecord(value,24);
			}

		}

		/// <summary>
		/// String Value Property
		/// </summary>
		public string Data{
			// Strips every '\0', so a stored "H\0i\0" comes back as "Hi".
			get{
				return _sData.Replace("\0","");
			}
			set{
                // A value with '\0' after its first character is taken as already padded. Anything
                // else is padded with a '\0' after each character, including the empty string
                // (IndexOf gives -1) and one starting with '\0'; for example, "Hi" becomes
                // "H\0i\0", length 4.
                if (value.IndexOf("\0") > 0) 
                {
                    _sData = value;
                }
                else
                {
                    _sData = "";
                    for( int i = 0;i < value.Length; i++)
                        _sData += value.Substring(i,1) + "\0";
                }

				// For "Hi", the new buffer is header size plus 28 fixed bytes plus 4 string bytes.
				// The header and fixed fields are copied over first, so BaseRecord must already
				// hold at least that prefix.
				int iTotalSize = (_iMhodRecSize + RecordHeader.HeaderSize) + _sData.Length;
				byte[] baTemp = new byte[iTotalSize];
				Array.Copy(Encoding.ASCII.GetBytes(new String('\0',iTotalSize)),0,baTemp,0,iTotalSize);

				// copy the header and fields of the baserecord to pad it out.
				Array.Copy( BaseRecord,0,baTemp,0,_iMhodRecSize + RecordHeader.HeaderSize );

				byte[] baString = new byte[_sData.Length];
				// Two bytes a character (UTF-16, low byte first), as long as the padded form.
				Encoding.Unicode.GetBytes(Data,0,Data.Length,baString,0);
				// The string bytes land right after the fixed fields, at header size + 28, which
				// is where the reading constructor looks for them.
				Array.Copy( baString,0, baTemp, _iMhodRecSize + RecordHeader.HeaderSize, _sData.Length );

				BaseRecord = baTemp;
				// Set only after BaseRecord is replaced, so the byte count is written into the new
				// buffer rather than the discarded one.
				LengthBytes = _sData.Length;

				// Called last, once BaseRecord has its final length.
				UpdateRecordSize();
			}
		}

		#region SPL_DATA RECORD PROPERTIES

		public bool SPL_DATA_LiveUpdate
		{
			// Each flag takes one byte and is written as one byte.
			set
			{
				// BitConverter.GetBytes(int) uses machine byte order; on a little-endian machine
				// the low byte comes first, so this stores 1 for true and 0 for false.
				_iSPL_DATA_LiveUpdate = BitConverter.GetBytes(value == true ? 1 : 0)[0];
				UpdateBaseRecord((sbyte)_iSPL_DATA_LiveUpdate,12);
			}
			get
			{
				// Only a byte of exactly 1 reads as true; any other non-zero byte parsed from a
				// file reads as false. The same holds for the other flag getters.
				if( _iSPL_DATA_LiveUpdate == 1 )
					return true;
				return false;
			}
		}

		public bool SPL_DATA_CheckRules
		{
			set
			{
				_iSPL_DATA_CheckRules = BitConverter.GetBytes(value == true ? 1 : 0)[0];
				UpdateBaseRecord((sbyte)_iSPL_DATA_CheckRules,13);
			}
			get
			{
				if( _iSPL_DATA_CheckRules == 1 )
					return true;
				return false;
			}
		}

		public bool SPL_DATA_CheckLimits
		{
			set
			{
				_iSPL_DATA_CheckLimits = BitConverter.GetBytes(value == true ? 1 : 0)[0];
				UpdateBaseRecord((sbyte)_iSPL_DATA_CheckLimits,14);
			}
			get
			{
				if( _iSPL_DATA_CheckLimits == 1 )
					return true;

				return false;
			}
		}

		/// <summary>
		/// A single byte at 15, sized for codes such as SPL.LimitType (1 to 5).
		/// </summary>
		public byte SPL_DATA_LimitType
		{
			set
			{
				_iSPL_DATA_LimitType = value;
				UpdateBaseRecord((sbyte)_iSPL_DATA_LimitType,15);
			}
			get
			{
				return _iSPL_DATA_LimitType;
			}
		}

		public byte SPL_DATA_LimitSort
		{
			set
			{
				_iSPL_DATA_LimitSort = value;
				UpdateBaseRecord((sbyte)_iSPL_DATA_LimitSort,16);
			}
			get
			{
				return _iSPL_DATA_LimitSort;
			}
		}

		/// <summary>
		/// A full int at offset 20, after bytes 17 to 19, which no property writes.
		/// </summary>
		public int SPL_DATA_LimitValue
		{
			set
			{
				_iSPL_DATA_LimitValue = value;
				UpdateBaseRecord(value,20);
			}
			get
			{
				return _iSPL_DATA_LimitValue;
			}
		}

		/// <summary>
		/// Reads and writes the byte kept in _iSPL_DATA_MatchCheckOnly at offset 24.
		/// </summary>
		public bool SPL_DATA_MatchChecked
		{
			set
			{
				_iSPL_DATA_MatchCheckOnly = BitConverter.GetBytes(value == true ? 1 : 0)[0];
				UpdateBaseRecord((sbyte)_iSPL_DATA_MatchCheckOnly,24);
			}
			get
			{
				if( _iSPL_DATA_MatchCheckOnly == 1 )
					return true;
				
				return false;
			}
		}

		public bool SPL_DATA_LimitSortOpposite
		{
			set
			{
				_iSPL_DATA_LimitSortOpposite = BitConverter.GetBytes(value == true ? 1 : 0)[0];
				UpdateBaseRecord((sbyte)_iSPL_DATA_LimitSortOpposite,25);
			}
			get
			{
				if( _iSPL_DATA_LimitSortOpposite == 1 )
					return true;

				return false;
			}
		}
		#endregion

		#region SPL_RULE PROPERTIES
		public int SPL_RULE_RuleIdentifier
		{
			set
			{
				_iSPL_RULE_RuleIdentifier = value;
				UpdateBaseRecord(value,12);
			}
			get
			{
				return _iSPL_RULE_RuleIdentifier;
			}
		}

		public int SPL_RULE_Unknown5
		{
			set
			{
				_iSPL_RULE_Unknown5 = value;
				UpdateBaseRecord(value,16);
			}
			get
			{
				return _iSPL_RULE_Unknown5;
			}
		}

		public int SPL_RULE_NumberOfRules
		{
			set
			{
				_iSPL_RULE_NoofRules = value;
				UpdateBaseRecord(value,20);
			}
			get
			{
				return _iSPL_RULE_NoofRules;
			}
		}

		public int SPL_RULE_RuleOperator
		{
			set
			{
				_iSPL_RULE_RuleOperator = value;
				UpdateBaseRecord(value,24);
			}
			get
			{
				return _iSPL_RULE_RuleOperator;
			}
		}

		public int SPL_RULE_Padding{
			set
			{

			}
		}

		
		public int SPL_RULE_Rules{
			set
			{

			}
		}
		#endregion

		#region PLAYLIST_INDEX
		/// <summary>
		/// Shares offset 12 with Position; ToString prints it for PL_PLAYLIST (100) records.
		/// </summary>
		public int PL_Position
		{
			set
			{
				this._iPL_Position = value;
				UpdateBaseRecord(value,12);	
			}
			get{
				return _iPL_Position;
			}
		}

		#endregion

		/// <summary>
		/// The current Hashtable of data types.  Users can change or add data types.
		/// </summary>
		public Hashtable DataTypes{
			get{
    
				// Defaults are added only while the table is empty, so the Add calls never meet a
				// duplicate key. A table set empty through the setter is refilled with these
				// defaults on the next read.
				if( _types.Count == 0 ) 
				{
					_types.Add(Types.TITLE,"Title");
					_types.Add(Types.WHERE_ON_IPOD,"Path");
					_types.Add(Types.ALBUM,"Album");
					_types.Add(Types.ARTIST,"Artist");
					_types.Add(Types.GENRE,"Genre");
					_types.Add(Types.FILETYPE,"File Type");
					_types.Add(Types.EQ,"EQ");
					_types.Add(Types.COMMENT,"Comment");
					_types.Add(Types.CATEGORY,"Category");
					_types.Add(Types.COMPOSER,"Composer");
					_types.Add(Types.GROUP,"Group");
					_types.Add(Types.DESCRIPTION,"Description");
					_types.Add(Types.PODCAST_ENCL_URL,"Podcast Enclosure URL");
					_types.Add(Types.PODCAST_RSS_URL,"Podcast RSS URL");
					_types.Add(Types.CHAPTER_DATA,"Chapter Data");
                    _types.Add(Types.SUBTITLE, "Subtitle");
					_types.Add(Types.SPL_SMART_PLAYLIST_DATA,"SPL Data");
					_types.Add(Types.SPL_SMART_PLAYLIST_RULE,"SPL Rule");
					_types.Add(Types.PL_INDEX,"Playlist Index");
					_types.Add(Types.PL_PLAYLIST,"Playlist Position");
				}

				return _types;
			}
			set{
				_types = value;
			}
		}

		#endregion

		#region CONSTRUCTORS

        /// <summary>
		/// Default constructor
		/// </summary>
		public Mhod(){}

		/// <summary>
		/// Used to create a new Mhod data record.
		/// </summary>
		/// <param name="rbParent">Parent RecordBase</param>
		public Mhod(RecordBase rbParent)
		{
			this.Header = new RecordHeader();
			this.Header.Owner = this;
			this.Header.RecType = RecordType.MHOD_MetaData;

			// RecSize first covers the header plus the fixed fields, so BaseRecord is allocated at
			// full length; TotalSize keeps that length.
			this.Header.RecSize = RecordHeader.HeaderSize + _iMhodRecSize;
			this.Header.TotalSize = Header.RecSize;
			this.Header.Depth = rbParent.Header.Depth + 1;

			BaseRecord = new byte[Header.RecSize];
			Encoding.ASCII.GetBytes(new String('\0',Header.RecSize),0,Header.RecSize,BaseRecord,0);

			// RecSize is then set to 24 before the header is written, so the header carries 24
			// while TotalSize and the buffer keep the full length.
			Header.RecSize = 24;
			Header.UpdateBaseHeader();

			// Fixed fields are written after the header, with Position defaulting to 1 and the
			// rest 0. Type 0 falls in the string range but has no DataTypes name, so ToString
			// gives "0 = " until Type or Data change.
			this.Type = 0;
			this.Unknown1 = 0;
			this.Unknown2 = 0;
			this.Position = 1;
			this.LengthBytes = 0;
			this.Unknown3 = 0;
			this.Unknown4 = 0;
		}

		/// <summary>
		/// Main constructor
		/// </summary>
		/// <param name="rhHeader">Record Header Class</param>
		/// <param name="baRecord">Byte representation of record</param>
		/// <param name="iOffset">Last position in data block</param>
		/// <param name="dbase">Reference to database object</param>
		/// <param name="rbParent">Parent RecordBase object</param>
		/// <param name="bProcessChildren">True to read children recrods into memory</param>
		public Mhod(RecordHeader rhHeader, ref byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent, bool bProcessChildren)
		{
			this.Header = rhHeader;
			this.Parent = rbParent;
			// iOffset points at the record's header; the data offsets below are counted from just
			// past it.
			int iDataOffset = iOffset + RecordHeader.HeaderSize;

			// Copies TotalSize bytes, so any string or payload is kept in BaseRecord along with
			// the header.
			BaseRecord = new byte[Header.TotalSize];
			Array.Copy(baRecord,iOffset,BaseRecord,0,Header.TotalSize);
			
			//re-read standard header, as it is common to all mhod
			this._iType = BitConverter.ToInt32(baRecord,iDataOffset);
			this._iUnknown1 = BitConverter.ToInt32(baRecord,iDataOffset + 4);
			this._iUnknown2 = BitConverter.ToInt32(baRecord,iDataOffset + 8);

			// Type decides which fields are parsed; SUBTITLE (18) and any code with no branch here
			// keep only the first three ints, leaving Data empty.
			if( this.Type <= Types.DESCRIPTION )
			{
				this._iPosition = BitConverter.ToInt32(baRecord,iDataOffset + 12);				//24
				this._iLengthBytes = BitConverter.ToInt32(baRecord,iDataOffset + 16);
				this._iUnknown3 = BitConverter.ToInt32(baRecord,iDataOffset + 20);
				this._iUnknown4 = BitConverter.ToInt32(baRecord,iDataOffset + 24);

				// LengthBytes is a byte count, so 4 bytes decode to two characters; the decoded
				// string carries no interleaved '\0'.
				this._sData = Encoding.Unicode.GetString(baRecord,iDataOffset + 28,LengthBytes);
			}
			else if( this.Type == Types.PODCAST_ENCL_URL || this.Type == Types.PODCAST_RSS_URL )
			{
				// Reads TotalSize − 24 bytes as ASCII, starting 12 bytes into the data area; for
				// TotalSize 100 that is 76 bytes.
				this._sData = Encoding.ASCII.GetString(baRecord,iDataOffset + 12,Header.TotalSize - 12 - 12);
			}
			else if( this.Type == Types.CHAPTER_DATA )
			{
				// Starts 3 bytes later than the URL case and reads TotalSize − 27 bytes; for
				// TotalSize 100 that is 73 bytes from data offset 15.
				this._sData = Encoding.ASCII.GetString(baRecord,iDataOffset + 12 + 3,Header.TotalSize - 12 - 15);
			}
			else if( this.Type == Types.SPL_SMART_PLAYLIST_DATA )
			{
				// Flags are single bytes at 12 to 16 and 24 to 25, with LimitValue as an int at
				// 20, matching the offsets the SPL_DATA setters write.
				this._iSPL_DATA_LiveUpdate = baRecord[iDataOffset + 12];
				this._iSPL_DATA_CheckRules = baRecord[iDataOffset + 13];
				this._iSPL_DATA_CheckLimits = baRecord[iDataOffset + 14];
				this._iSPL_DATA_LimitType = baRecord[iDataOffset + 15];
				this._iSPL_DATA_LimitSort = baRecord[iDataOffset + 16];
				this._iSPL_DATA_LimitValue = BitConverter.ToInt32(baRecord,iDataOffset + 20);
				this._iSPL_DATA_MatchCheckOnly = baRecord[iDataOffset + 24];
				this._iSPL_DATA_LimitSortOpposite = baRecord[iDataOffset + 25];
			}
			else if( this.Type == Types.SPL_SMART_PLAYLIST_RULE )
			{
				this._iSPL_RULE_RuleIdentifier = BitConverter.ToInt32(baRecord,iDataOffset + 12);
				this._iSPL_RULE_Unknown5 = BitConverter.ToInt32(baRecord,iDataOffset + 16);
				this._iSPL_RULE_NoofRules = BitConverter.ToInt32(baRecord,iDataOffset + 20);
				this._iSPL_RULE_RuleOperator = BitConverter.ToInt32(baRecord,iDataOffset + 24);
			}
			else if( this.Type == Types.PL_INDEX )
			{
				// Only the index kind and entry count are parsed; ToString reports the count.
				this._iPL_INDEX_IndexType = BitConverter.ToInt32(baRecord,iDataOffset + 12);
				this._iPL_INDEX_NoofEntries = BitConverter.ToInt32(baRecord,iDataOffset + 16);
			}
            else if( this.Type == Types.PL_PLAYLIST )
            {
                _iPL_Position = BitConverter.ToInt32(baRecord,iDataOffset + 12);
            }
			
			// Passes TotalSize as the length, where Mhlt and Mhsd pass RecSize.
			if( bProcessChildren )
				ProcessChildRecords(ref baRecord,ref iOffset, Header.TotalSize,ref dbase);
		}

		#endregion

		#region PUBLIC METHODS
		/// <summary>
		/// Overridden ToString() method
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			string sReturn="";
			// Reading DataTypes here fills the default names if the table is empty; a code without
			// a name is printed as its number, for example "20 = ".
			if( DataTypes[this.Type] != null )
				sReturn = Convert.ToString(DataTypes[this.Type]) + " = ";
			else
				sReturn = Type + " = ";

			// String-like types append Data with the '\0' padding removed; for Type 1 and Data
			// "Hi" the result is "Title = Hi".
			if( this.Type <= Types.DESCRIPTION )
			{
				sReturn += this.Data;
			}
			else if( this.Type == Types.PODCAST_ENCL_URL || this.Type == Types.PODCAST_RSS_URL )
			{
				sReturn += this.Data;
			}
			else if( this.Type == Types.CHAPTER_DATA )
			{
				sReturn += this.Data;
			}
			else if( this.Type == Types.SPL_SMART_PLAYLIST_DATA )
			{
				sReturn += "SPL Data";
			}
			else if( this.Type == Types.SPL_SMART_PLAYLIST_RULE )
			{
				sReturn += "" + _iSPL_RULE_NoofRules + " rules";
			}
			else if( this.Type == Types.PL_INDEX )
			{
				sReturn += "" + _iPL_INDEX_NoofEntries + " indexes";
			}
			else if( this.Type == Types.PL_PLAYLIST )
			{
				sReturn += _iPL_Position;
			}

			// Types with no branch return only the label, for example "Subtitle = ".
			return sReturn;
		}
		#endregion
	}
}
