using System;
using System.Text;
using System.Data;

namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Summary description for Mhlt.
	/// </summary>
	public class Mhlt : RecordBase
	{
		/// <summary>
		/// Writes the count into the record bytes at offset 8, so the field and BaseRecord stay in
		/// step; set it through this property, not the backing field.
		/// </summary>
		public int NumberOfSongs{
			set{
				_iNumberOfSongs = value;
				this.UpdateBaseRecord(_iNumberOfSongs,8,false);
			}
			get{
				return _iNumberOfSongs;
			}
		}

        private int _iNumberOfSongs = 0;
		
		/// <summary>
		/// Default constructor
		/// </summary>
		public Mhlt(){}

		/// <summary>
		/// Used to create a new Mhlt record
		/// </summary>
		/// <param name="rbParent"></param>
		public Mhlt(RecordBase rbParent)
		{
			this.Header = new RecordHeader();
			this.Header.Owner = this;
			this.Header.RecType = RecordType.MHLT_Song_Header;

			// The fixed part of this record is 12 bytes and holds no data past its header, so
			// total size starts equal to record size.
			this.Header.RecSize = 12;
			this.Header.TotalSize = Header.RecSize;
			this.Header.Depth = rbParent.Header.Depth + 1;

			BaseRecord = new byte[Header.RecSize];
			// Fills the new record with zero bytes so that unset fields read back as zero.
			Encoding.ASCII.GetBytes(new String('\0',Header.RecSize),0,Header.RecSize,BaseRecord,0);
			
			Header.UpdateBaseHeader();

			// Set after the header is written, because both write the bytes at offset 8.
			this.NumberOfSongs = 0;	
		}

        /// <summary>
		/// Main constructor accepting MHDB data
		/// </summary>
		/// <param name="rhHeader">Record Header Class</param>
		/// <param name="baRecord">Byte representation of record</param>
		/// <param name="iOffset">Last position in data block</param>
		/// <param name="dbase">Reference to database object</param>
		/// <param name="rbParent">Parent RecordBase object</param>
		/// <param name="bProcessChildren">True to read children recrods into memory</param>
		public Mhlt(RecordHeader rhHeader, ref byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent, bool bProcessChildren)
		{
			this.Header = rhHeader;
			this.Parent = rbParent;
            this.BaseRecord = new byte[Header.RecSize];

			Array.Copy(baRecord,iOffset,BaseRecord,0,Header.RecSize);
			
			// For this record type the header's total-size slot holds the song count rather than a
			// byte length, so it is read as the count here.
			this._iNumberOfSongs = Header.TotalSize;
			// The slot is then reset to the header length so that size sums over the tree are not
			// thrown off by the count.
			Header.TotalSize = Header.RecSize;

			if( bProcessChildren )
				ProcessChildRecords(ref baRecord,ref iOffset,Header.RecSize,ref dbase);
		}

		/// <summary>
		/// Adds a song to header
		/// </summary>
		/// <param name="itSong"></param>
		/// <returns></returns>
		public bool AddSong(Mhit itSong)
		{
			bool bReturn = true;
			ChildRecords.Add(itSong);
			
			Mhit.GridData grid = new Mhit.GridData(
				itSong.UniqueSongId,
				itSong.Title,
				itSong.Artist,
				itSong.Album,
				itSong.Genre,
				itSong.Composer,
				itSong.FileSizeBytes,
				itSong.SongLength,
				itSong.Rating
				);

			// These four collections are filled together; a later step that removes a song has to
			// take it out of all of them.
			Root.Database.Songs.Add(itSong); 
			Root.Database.SongsById.Add(itSong.UniqueSongId,itSong);
			Root.Database.SongGrid.Add(grid);
			Root.Database.SongsByHash.Add(itSong.HashKey);

			// Recomputes the size after the child is added so that parent totals include the new
			// song.
			UpdateRecordSize();
	
			return bReturn;
		}
		/// <summary>
		/// Builds a new song record from the given values, hands it back through itOutput and then
		/// adds it through the overload above.
		/// </summary>
		public bool AddSong( int iNoofMhodRecs, int iUniqueSongId, bool bVisible, 
			byte iCompilation, byte iRating, DateTime dtLastModified, 
			int iFileSizeBytes, int iSongLength, int iTrack, 
			int iSongs, int iYear, int iBitRate, ushort iSampleRate, int iVolume, 
			int iStartTime, int iStopTime, int iSoundCheck, int iPlayCount, 
			DateTime dtLastPlayed, int iCDNumber, int iCDs, int iUserId,
			DateTime dtDateAdded, int iBookmark, ulong iDbId, bool bChecked,
            int iAppRating, short iBPM, ref Mhit itOutput)
		{
			Mhit itRecord = new Mhit( this );

			itRecord.NoofMhodRecs = iNoofMhodRecs;			
			itRecord.UniqueSongId = iUniqueSongId;
			itRecord.Visible = bVisible;
			itRecord.Compilation = iCompilation;
			itRecord.Rating = iRating;
			itRecord.LastModified = dtLastModified;
			itRecord.FileSizeBytes = iFileSizeBytes;
			itRecord.SongLength = iSongLength;
			itRecord.Track = iTrack;
			itRecord.Songs = iSongs;
			itRecord.Year = iYear;
			itRecord.BitRate = iBitRate;
			itRecord.SampleRate = iSampleRate;
			itRecord.Volume = iVolume;
			itRecord.StartTime = iStartTime;
			itRecord.StopTime = iStopTime;
			itRecord.SoundCheck = iSoundCheck;
			itRecord.PlayCount = iPlayCount;
			// The single play count is stored in both play-count fields.
			itRecord.PlayCount2 = iPlayCount;
			itRecord.LastPlayed = dtLastPlayed;
			itRecord.CDNumber = iCDNumber;
			itRecord.CDs = iCDs;
			itRecord.UserId = iUserId;
			itRecord.DateAdded = dtDateAdded;
			itRecord.Bookmark = iBookmark;
			itRecord.DBId = iDbId;
			itRecord.Checked = bChecked;
            itRecord.AppRating = iAppRating;
            itRecord.BPM = iBPM;
			
			itOutput = itRecord;

            return AddSong( itRecord );
		}


		/// <summary>
		/// Counts the songs held by the parent list and writes that count into the record. The
		/// parent must be an Mhsd, or the cast throws.
		/// </summary>
		public bool UpdateSongCount()
		{
			bool bReturn = true;

			int iSongs = ((Mhsd)Parent).GetChildCount(typeof(Mhit));
			this.NumberOfSongs = iSongs;
			
			return bReturn;
		}


		/// <summary>
		/// To String() override.
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			return "Song Header (" + NumberOfSongs + " songs)";
		}
	}
}
