using System;
namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// Summary description for Mhlp.
	/// </summary>
	public class Mhlp : RecordBase
	{
		#region instance variables
		private int _iNumberOfPlaylists = 0;
		#endregion instance variables
		#region properties
		public int NumberOfPlaylists 
		{
			get{return _iNumberOfPlaylists;}
			set
			{
				_iNumberOfPlaylists = value;
				// The count is written at offset 8 of the record, and the false argument is passed
				// on to UpdateBaseRecord.
				UpdateBaseRecord(_iNumberOfPlaylists, 8, false);
			}
		}
		#endregion properties
		#region constructors
		public Mhlp() : base()
		{		
		}
		public Mhlp(RecordBase rbParent) : base()
		{
			Header = new RecordHeader();
			Header.Owner = this;
			Header.RecType = RecordType.MHLP_Playlist_Header;
			Header.RecSize = 0x0C;
			Header.TotalSize = Header.RecSize;
			Header.Depth = rbParent.Header.Depth + 1;
						
			BaseRecord = new Byte[Header.RecSize];
			System.Text.Encoding.ASCII.GetBytes(new string( '\0', Header.RecSize), 0, Header.RecSize, BaseRecord, 0);
			Header.UpdateBaseHeader();
			// For a new record the count is set after the header is written, over its total size.
			NumberOfPlaylists = 0;
		}
		
		public Mhlp(RecordHeader rhHeader, ref Byte[] baRecord, ref int iOffset, ref DataBase dbase, RecordBase rbParent, bool bProcessChildren) : base()
		{
			Header = rhHeader;
			Parent = rbParent;
			BaseRecord = new Byte[Header.RecSize];
			Array.Copy	(baRecord, iOffset, BaseRecord, 0, Header.RecSize);
						
			//Obtain DWORD values from base record
			_iNumberOfPlaylists = Header.TotalSize;
			// The header's total-size slot holds the count, so the playlists that follow are not
			// children of this record.
			Header.TotalSize = Header.RecSize;
			if (bProcessChildren)
			{
				ProcessChildRecords(ref baRecord, ref iOffset, Header.RecSize, ref dbase);
			}
		}

		#endregion constructors

		#region methods
		public bool UpdatePlaylistCount()
		{
			bool bReturn = true;
			
			// This requires Parent to be an Mhsd; any other parent makes the cast throw. The
			// result is always true.
			int iCountOfPlaylists = ((Mhsd)this.Parent).GetChildCount(typeof(Mhyp));
			this.NumberOfPlaylists = iCountOfPlaylists;
			
			return bReturn;
		}
		public override string ToString()
		{
			return "Playlist Header (" + this.NumberOfPlaylists + " playlists)";
		}

		#endregion methods
	}
}
