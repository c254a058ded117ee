using System;
using System.Collections;
using System.Text;
using System.Data;

namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Summary description for Mhsd.
	/// </summary>
	public class Mhsd : RecordBase
	{
        #region Local Variables
        private Mhyp _ypMasterPlaylist = null;
        private int _iListType = 0;
        #endregion

        #region List Types
        public class ListTypes
		{
			public static int TrackList		= 1;
            public static int PlayList      = 2;
            public static int PodcastList   = 3;
        }
		#endregion
		
		#region Public Properties
		/// <summary>
		/// Type of list in Mhsd
		/// </summary>
		public int ListType{
			set{
				_iListType = value;
                UpdateBaseRecord(value,0);
			}
			get{
				return _iListType;
			}
		}

		/// <summary>
		/// Header record for Songs. 
		/// </summary>
		public Mhlt SongHeader{
			get{
				return (Mhlt)GetFirstOccuranceOf(typeof(Mhlt));
			}
		}
		/// <summary>
		/// Header record for playlist.
		/// </summary>
		public Mhlp PlaylistHeader{
			get{
				return (Mhlp)GetFirstOccuranceOf(typeof(Mhlp));
			}
		}

        /// <summary>
        /// Master playlist for all songs.
        /// </summary>
        public Mhyp MasterPlaylist{
			get{
				Mhyp p = _ypMasterPlaylist;

				if( p == null )
				{
					ArrayList al = GetByType(typeof(garrolor.ipod.itunes.record.Mhyp));
					if( al.Count > 0 )
					{					
						p = (Mhyp)al[0];
						_ypMasterPlaylist = p;
					}
				}

				return p;
			}
		}

        /// <summary>
        /// Any list other than the master list forwards to it, so the count always comes from the
        /// master list.
        /// </summary>
        public int ActualSongCount {
            get {
                if( this != Root.MasterList )
                    return Root.MasterList.ActualSongCount;

                // Counts the song records held in this list.
                ArrayList aMhits = this.GetByType(typeof(Mhit));

                return aMhits.Count;
            }
        }

		#endregion
		#region Constructors
		/// <summary>
		/// Default Constructor
		/// </summary>
		public Mhsd(){}

		/// <summary>
		/// Constructor to create new MHSD record.
		/// </summary>
		/// <param name="rbParent">Parent Record</param>
		public Mhsd(RecordBase rbParent)
		{
			this.Header = new RecordHeader();
			this.Header.Owner = this;
			this.Header.RecType = RecordType.MHSD_List_Holder;
			this.Header.RecSize = 16;
			this.Header.TotalSize = Header.RecSize;
			this.Header.Depth = rbParent.Header.Depth + 1;

			BaseRecord = new byte[Header.RecSize];
			Encoding.ASCII.GetBytes(new String('\0',Header.RecSize),0,Header.RecSize,BaseRecord,0);

			Header.UpdateBaseHeader();

			// A new list container defaults to the playlist type.
			this.ListType = ListTypes.PlayList;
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
		public Mhsd(RecordHeader rhHeader, ref byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent, bool bProcessChildren)
		{
			this.Header = rhHeader;
            this.Parent = rbParent;
			int iDataOffset = iOffset + RecordHeader.HeaderSize;

            this.BaseRecord = new byte[Header.RecSize];
            Array.Copy(baRecord,iOffset,BaseRecord,0,Header.RecSize);

			this._iListType = BitConverter.ToInt32(baRecord,iDataOffset);
			
			if( bProcessChildren )
				ProcessChildRecords(ref baRecord,ref iOffset, Header.RecSize,ref dbase);
		}
		#endregion

		

		#region Public Methods
		/// <summary>
		/// Add's a playlist to the database
		/// </summary>
		/// <param name="sTitle">Playlist Title</param>
		/// <returns></returns>
		public bool AddPlaylist(string sTitle,ref Mhyp ypOutput)
		{
			bool bReturn = true;

			Mhyp mhypRecord = new Mhyp( this );
			mhypRecord.Parent = this;
			mhypRecord.LibraryMhodCount = 0;
			mhypRecord.NumberOfDataObjects = 1;
            mhypRecord.AddMetaData(Mhod.Types.TITLE,sTitle);
			
			ChildRecords.Add(mhypRecord);
			
			mhypRecord.UpdateRecordSize();

			ypOutput = mhypRecord;

			// The playlist header must already be in this container, or the call below throws on
			// null.
			PlaylistHeader.UpdatePlaylistCount();
			UpdateRecordSize();
			return bReturn;
		}

		/// <summary>
		/// Adds a song to this list.  Also adds a Mhip record to master playlist for overall count.
		/// </summary>
		/// <param name="iSongId"></param>
		/// <returns></returns>
		public bool AddSongPointer(int iSongId,ref Mhip ipOutput)
		{
			bool bReturn = true;

			// Add to master record
			Mhip mhipRecord = new Mhip( MasterPlaylist );
			mhipRecord.Parent = MasterPlaylist;
			mhipRecord.SongID = iSongId;
			mhipRecord.Timestamp = DateTime.Now;

			MasterPlaylist.ChildRecords.Add(mhipRecord);
			ipOutput = mhipRecord;

			MasterPlaylist.NumberOfSongs = MasterPlaylist.GetChildCount(typeof(garrolor.ipod.itunes.record.Mhip));
			mhipRecord.UpdateRecordSize();

			return bReturn;
		}

		/// <summary>
		/// Adds a track and an MHIP record to thte master playlist.
		/// </summary>
		/// <param name="itSongRecord">The Mhit record to add</param>
		public bool AddSong(ref Mhit itSongRecord, bool bAllocateNewID)
		{
			bool bReturn = false;
            Mhbd oRoot = Root;

            // A fresh id is assigned when asked, when the id is zero, or when it clashes with an
            // existing song, so that the id lookup stays unique.
            if (bAllocateNewID || itSongRecord.UniqueSongId == 0 || oRoot.Database.SongsById.ContainsKey(itSongRecord.UniqueSongId))
            {
                itSongRecord.UniqueSongId = oRoot.GetUniqueSongId();
            }

            if (bAllocateNewID || itSongRecord.DBId == 0 || oRoot.Database.SongsByDbId.ContainsKey(itSongRecord.DBId))
            {
                itSongRecord.DBId = oRoot.GetNextDBId();
            }

			// Get Song Count
			Mhlt mhltRecord = this.SongHeader;

			// Without a song header the song is not added and the method returns false.
			if( mhltRecord != null )
			{
				itSongRecord.Header.Owner = itSongRecord;	// do this as the itSOngRecord was create in a separate class
				itSongRecord.Parent = this;					// set the parent here, now we have a valid root chain.
				ChildRecords.Add( itSongRecord );

				// update the count of mhlts
				mhltRecord.NumberOfSongs = this.GetChildCount(typeof(garrolor.ipod.itunes.record.Mhit));
				itSongRecord.UpdateRecordSize();
				
				// Every song list gets a pointer entry for the new song in its own master
				// playlist.
				foreach( Mhsd mhsdRecord in Root.SongLists )
				{
					Mhip ipTemp = null;
					mhsdRecord.AddSongPointer(itSongRecord.UniqueSongId, ref ipTemp);
				}

				oRoot.Database.RegisterSong( itSongRecord );

                if (oRoot.IsShuffle && oRoot.iTunesSD != null)
                {
                    garrolor.ipod.itunes.itunessd.Mhit itS = new garrolor.ipod.itunes.itunessd.Mhit();
                    itS.Parent = oRoot.iTunesSD;
                    // Shuffle entries use slashes where the song path uses colons.
                    itS.FileName = itSongRecord.WhereOnIPod.Replace(":","/");
                    
                    oRoot.iTunesSD.AddSong(itS);

                    
                }
				bReturn = true;
			}

			return bReturn;
		}

		/// <summary>
		/// To String() override.
		/// </summary>
		/// <returns>String</returns>
		public override string ToString()
		{
			return "List Container";
		}

		#endregion
	}
}
