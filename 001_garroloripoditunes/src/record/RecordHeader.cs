using System;
using System.IO;
using System.Text;

namespace garrolor.ipod.itunes.record
{
	/// <summary>
	/// A RecordHeader is a 12 byte struct that is part of a parent RecordBase
	/// that identifies the first 12 bytes as being the type, the length of
	/// the rest of the RecordBase, and the total length of the RecordBase
	/// plus all of it's ChildRecords.
	/// </summary>
	public class RecordHeader
	{
		public const int HeaderSize = 12;

		// Static Classes for Types/Structure of Records
		public class Offset
		{
			public const int TYPE = 0;			// 4 byte record identifier
			public const int RECORD_SIZE = 4;	// Bytes for just the Header, BaseRecord and Added Records immediately after this one
			public const int TOTAL_SIZE = 8;	// RECORD_SIZE + All Child Records
		}

		#region Columns
			private RecordBase _owner;
			private string _recType = "";			// (| 0)?
			private int _recSize = 0;				// (| 4)?
			private int _totalSize = 0;				// (| 8)?
			private int _depth = 0;					// 4 Space indend
		#endregion Columns
		#region Constructors
			public RecordHeader() {}
			/// <summary>
			/// Reads the 12 header bytes and then seeks back by the same amount, so the stream is
			/// left at the start of the record for the caller to read it whole.
			/// </summary>
			public RecordHeader(ref BinaryReader r)
			{
				byte[] bRecType = r.ReadBytes(4);
				byte[] bRecSize = r.ReadBytes(4);
				byte[] bTotalSize = r.ReadBytes(4);
				_recType = Encoding.ASCII.GetString(bRecType);
				_recSize = BitConverter.ToInt32(bRecSize, 0);
				_totalSize = BitConverter.ToInt32(bTotalSize, 0);
				r.BaseStream.Seek(HeaderSize * -1, SeekOrigin.Current);
			}
			public RecordHeader(ref byte[] record, int iOffset)
			{
				// Byte layout: a 4-byte ASCII tag at 0, RecSize at 4 and TotalSize at 8, both
				// little-endian on the usual platforms.
				_recType = Encoding.ASCII.GetString(record, iOffset, 4);
				_recSize = BitConverter.ToInt32(record, iOffset + 4);
				_totalSize = BitConverter.ToInt32(record, iOffset + 8);
			}
		#endregion Constructors
		#region Properties

			public RecordBase Owner { get { return _owner; } set { _owner = value; } }
			public string RecType { get { return _recType; } set { _recType = value; } }
			public int RecSize { get { return _recSize; } set { _recSize = value; } }
			public int TotalSize { get { return _totalSize; } set { _totalSize = value; } }
			/// <summary>
			/// Sums the BaseRecord length of the owner and all its descendants recursively; Owner
			/// must be set, or a NullReferenceException is thrown.
			/// </summary>
			public int ActualSize
			{
				get 
				{ 
					int iReturn = Owner.BaseRecord.Length;
					foreach (RecordBase rb in Owner.ChildRecords)
					{
						iReturn += rb.Header.ActualSize;
					}
					return iReturn;
				}
			}
			public int Depth { get { return _depth; } set {_depth = value; } }
		#endregion Properties
		#region Methods
			public bool UpdateBaseHeader()
			{
				bool bReturn = true;
				// Grows a too-short BaseRecord to exactly 12 bytes, so that the three header
				// writes fit; any earlier contents are discarded.
				if(Owner.BaseRecord.Length < RecordHeader.HeaderSize)
				{
					Owner.BaseRecord = new byte[RecordHeader.HeaderSize];
				}
				this.Owner.UpdateBaseRecord(RecType, Offset.TYPE, false);
				this.Owner.UpdateBaseRecord(RecSize, Offset.RECORD_SIZE, false);
				this.Owner.UpdateBaseRecord(TotalSize, Offset.TOTAL_SIZE, false);
				
				return bReturn;
			}

		#endregion Methods
	}
}
