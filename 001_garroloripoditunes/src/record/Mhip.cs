/*
 * Holds one playlist entry that points to a song by ID, either built empty for a new playlist
 * entry or parsed from the raw database bytes. Each setter writes its value into BaseRecord at a
 * fixed offset after the header. The parsing constructor reads the same fields from the same
 * offsets and can go on to parse any nested records. ToString resolves the song through the root's
 * index.
 */
using System;
using System.IO;
using System.Text;

namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Playlist item record pointing to a song.
	/// </summary>
	public class Mhip : RecordBase
	{
		#region Internal Fields
		
		private int _iObjectChildCount		= 0;
		private int _iPodcastGroup			= 0;
		private int _iGroupID				= 0;
		private int _iSongID				= 0;
		private uint _uiTimestamp			= 0;
		private int	_iPodcastGroupRef		= 0;
		#endregion
		
		#region Constructors
		
		/// <summary>
		/// Leaves Header and BaseRecord unset, so the setters cannot be used on an instance built
		/// this way.
		/// </summary>
		public Mhip()
		{
		}

		/// <summary>
		/// Builds a zeroed 36-byte pointer one level deeper than its parent. The setters below then
		/// write zeros and the minimum date into the buffer.
		/// </summary>
		public Mhip(RecordBase rbParent)
		{
			Header						= new RecordHeader();
			Header.Owner				= this;
			Header.RecType				= RecordType.MHIP_Song_Pointer;
			Header.RecSize				= 36;
			Header.TotalSize			= Header.RecSize;
			Header.Depth				= rbParent.Header.Depth + 1;

			BaseRecord					= new byte[Header.RecSize];
			Encoding.ASCII.GetBytes(new string('\0',Header.RecSize),0,Header.RecSize,BaseRecord,0);
			Header.UpdateBaseHeader();
			
			ObjectChildCount			= 0;
			PodcastGroup				= 0;
			GroupID						= 0;
			SongID						= 0;
			Timestamp					= DateTime.MinValue;
			PodcastGroupRef				= 0;
		}
		public Mhip(RecordHeader rhHeader, ref byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent,bool bProcessChildren)
		{
			Header						= rhHeader;
			Parent						= rbParent;

			// Record Header offset + Header length
			int i					= iOffset + RecordHeader.HeaderSize;

			// Checked before copying, so a corrupt size throws InvalidDataException instead of an
			// out-of-range copy, or of field reads past a record shorter than its 36 bytes.
			if (Header.RecSize < 36 || iOffset < 0 || Header.RecSize > baRecord.Length - iOffset)
			{
				throw new InvalidDataException("mhip record size " + Header.RecSize + " at offset " + iOffset + " exceeds data length " + baRecord.Length);
			}

			BaseRecord				= new byte[Header.RecSize];
			Array.Copy(baRecord,iOffset,BaseRecord,0,Header.RecSize);

			// Backing fields are filled directly, so BaseRecord stays a byte-for-byte copy of the
			// input.
			_iObjectChildCount		= BitConverter.ToInt32(baRecord,i);
			_iPodcastGroup			= BitConverter.ToInt32(baRecord,i+4);
			_iGroupID				= BitConverter.ToInt32(baRecord,i+8);
			_iSongID				= BitConverter.ToInt32(baRecord,i+12);
			_uiTimestamp			= BitConverter.ToUInt32(baRecord,i+16);
			_iPodcastGroupRef		= BitConverter.ToInt32(baRecord,i+20);

			if (bProcessChildren)
			{
				// iOffset is passed by reference so that child parsing advances it.
				ProcessChildRecords(ref baRecord, ref iOffset, Header.RecSize, ref dbase);
			}
		}
		#endregion
	
		#region Properies

		public int ObjectChildCount
		{
			get {return _iObjectChildCount;}
			set {_iObjectChildCount = value; UpdateBaseRecord(_iObjectChildCount,0);}
		}
		public int PodcastGroup
		{
			get {return _iPodcastGroup;}
			set {_iPodcastGroup = value; UpdateBaseRecord(_iPodcastGroup,4);}
		}
		public int GroupID
		{
			get {return _iGroupID;}
			set {_iGroupID = value; UpdateBaseRecord(_iGroupID,8);}
		}
		public int SongID
		{
			get {return _iSongID;}
			set {_iSongID = value; UpdateBaseRecord(_iSongID,12);}
		}
		public DateTime Timestamp
		{
			get {return FromMacDate(_uiTimestamp);}
			// Stored as a 32-bit Mac-epoch value through ToMacDate, and converted back by
			// FromMacDate on read.
			set {_uiTimestamp = ToMacDate(value); UpdateBaseRecord(_uiTimestamp,16);}
		}
		public int PodcastGroupRef
		{
			get {return _iPodcastGroupRef;}
			set {_iPodcastGroupRef = value; UpdateBaseRecord(_iPodcastGroupRef,20);}
		}


		#endregion
		
		#region Overrides

		public override string ToString()
		{
			string sTitle			= "Unknown";
			Mhit   itSong;
			if (Root != null)
			{
				// The null check makes a song missing from the index fall back to "Unknown".
				itSong = (Mhit)Root.Database.SongsById[_iSongID];
				if (itSong != null)
				{
					sTitle			= itSong.GetMetaData(Mhod.Types.TITLE);
				}
			}
			return "Song Pointer - " + _iSongID + " - " + sTitle;
		}
		#endregion
	}
}
