using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using First.Commons.Property;

namespace garrolor.ipod.itunes.record
{
	public class RecordBase : IDisposable
	{
		#region Member Declarations
		private ArrayList			_alChildRecords = new ArrayList();
		private RecordHeader		_rhHeader = null;
		private RecordBase			_brParent   = null;
		private object				_oTag = null;
		private	bool				_bNodeState = false;
		private bool				_bDisposed = false;
		private Hashtable			_htMetaData = null;
		private byte[]				_baBaseRecord = null;
		#endregion

		#region Properties
		public ArrayList ChildRecords
		{
			set{_alChildRecords = value;}
			get{return _alChildRecords;}
		}
		public int ChildCount
		{
			get{return _alChildRecords.Count;}
		}
		public RecordHeader Header
		{
			get{return _rhHeader;}
			set{_rhHeader = value;}
		}
		public RecordBase Parent
		{
			get{return _brParent;}
			set{_brParent = value;}
		}
		public object Tag
		{
			get{return _oTag;}
			set{_oTag = value;}
		}
		public bool NodeState
		{
			get{return _bNodeState;}
			set{_bNodeState = value;}
		}
		public Mhbd Root {
			get {
				return GetRoot();
			}
		}
		
		/// <summary>
		/// The table is rebuilt from Mhod children only while it is empty, so if there are no Mhod
		/// children it is rescanned on every read.
		/// </summary>
		public Hashtable MetaData{
			get{
				if(_htMetaData == null) {
					_htMetaData = new Hashtable();
				}
				if(_htMetaData.Count == 0) {
					for(int i=0;i<ChildRecords.Count;i++) {
						object oRecord = ChildRecords[i];
						if(oRecord.GetType() == typeof(Mhod)) {
							// Removing first means a repeated Mhod type keeps the data of the last
							// such child instead of throwing on a duplicate key.
							_htMetaData.Remove(((Mhod)oRecord).Type);
							_htMetaData.Add(((Mhod)oRecord).Type, ((Mhod)oRecord).Data);
						}
					}
				}
				return _htMetaData;
			}
			set {
				_htMetaData = value;
			}
		}
		
		/// <summary>
		/// Returns the byte array that represents this record
		/// </summary>
		public byte[] BaseRecord{
			get{return _baBaseRecord;}
			set{_baBaseRecord = value;}
		}
		#endregion
		
		/// <summary>
		/// Records not listed here, such as the root, use icon 0.
		/// </summary>
		public int IconIndex {
			get{
				int iIconIndex = 0;
				switch(Header.RecType) {
					case RecordType.MHSD_List_Holder:
						iIconIndex = 8;
						break;
					case RecordType.MHLT_Song_Header:
						iIconIndex = 6;
						break;
					case RecordType.MHIT_Song:
						iIconIndex = 4;
						break;
					case RecordType.MHOD_MetaData:
						iIconIndex = 7;
						break;
					case RecordType.MHLP_Playlist_Header:
						iIconIndex = 5;
						break;
					case RecordType.MHYP_Playlist:
						iIconIndex = 9;
						break;
					case RecordType.MHIP_Song_Pointer:
						iIconIndex = 3;
						break;
				}
			
				return iIconIndex;
			}
		}
		
		private Mhbd GetRoot()						
		{
			// walk up the parents to the root mhbd
			RecordBase rbParent = this;
			int iCounter = 0;
			// The step limit stops a cycle in the parent links from looping forever; it then
			// returns null, as does a chain that ends without an Mhbd.
			while (rbParent != null && !(rbParent is Mhbd) && iCounter < 10000)
			{
				rbParent = rbParent.Parent;
				iCounter++;
			}

			if (rbParent is Mhbd)
				return (Mhbd)rbParent;
			return null;
		}
		public RecordBase()
		{
		}

		public void Dispose()
		{
			// Dispose of the managed and unmanaged resources
			Dispose(true);

			// Signal the garbage collector not to call our finalizer
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Children are disposed only on the explicit path, since during finalization they may
		/// already have been collected.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_bDisposed)
			{
				if (disposing)
				{
					// Dispose Managed Resources
					// (objects that implement IDisposable)
					foreach (RecordBase rb in ChildRecords)
						rb.Dispose();
					ChildRecords.Clear();
				}
			}

			_bDisposed = true;
		}

		~RecordBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// This is a recusive function that processes a child record
		/// which may itself contain child records
		/// </summary>
		/// <param name="baRecord">A byte array containing the records raw bytes</param>
		/// <param name="iOffset">The start offset of this record</param>
		/// <param name="iRecordSize">The size of this record</param>
		protected void ProcessChildRecords(ref byte[] baRecord, ref int iOffset, 
											int iRecordSize, ref DataBase dbase) {
			// must indicate the end of this record, which cannot lie past the end of the data
			long lEndOffset = (long)iOffset + Header.TotalSize;
			// The end is computed as a long so a large TotalSize cannot overflow int, then clamped
			// to the buffer length so the loop never reads past the data.
			int iEndOffset = (int)Math.Min(lEndOffset, baRecord.Length);

			// move the start offset passed the base record
			iOffset = iOffset + iRecordSize;

			while (iOffset < iEndOffset)
			{
				RecordBase rbNew = null;
				int iChildStart = iOffset;

				// get the header for the next record
				RecordHeader rhNew = new RecordHeader(ref baRecord, iOffset);
				rhNew.Depth = Header.Depth + 1;

				// which record type?
				switch (rhNew.RecType)
				{
					case RecordType.MHSD_List_Holder:
						UpdateProgress(iOffset, typeof(Mhsd));
						rbNew = new Mhsd(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						break;
                    case RecordType.MHLT_Song_Header:
                        UpdateProgress(iOffset, typeof(Mhlt));
						rbNew = new Mhlt(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						break;
                    case RecordType.MHIT_Song:
                        UpdateProgress(iOffset, typeof(Mhit));
						rbNew = new Mhit(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						// Songs are registered as they are parsed, so this record must already
						// have an Mhbd ancestor reachable through Parent.
						Root.Database.RegisterSong((Mhit)rbNew);
						break;
                    case RecordType.MHOD_MetaData:
                        UpdateProgress(iOffset, typeof(Mhod));
						rbNew = new Mhod(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						break;									 
                    case RecordType.MHLP_Playlist_Header:
                        UpdateProgress(iOffset, typeof(Mhlp));
						rbNew = new Mhlp(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						break;
                    case RecordType.MHYP_Playlist:
                        UpdateProgress(iOffset, typeof(Mhyp));
						rbNew = new Mhyp(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						break;
                    case RecordType.MHIP_Song_Pointer:
                        UpdateProgress(iOffset, typeof(Mhip));
						rbNew = new Mhip(rhNew, ref baRecord, ref iOffset, ref dbase, this, true);
						break;									 
				}

				// Without this check an unknown type or a child that did not move the offset would
				// leave the loop on the same bytes forever.
				if (rbNew == null || iOffset <= iChildStart)
					throw new InvalidDataException("Unrecognised or empty record at offset " + iChildStart);

				rhNew.Owner = rbNew;

				// attach this child to its owner
				ChildRecords.Add(rbNew);
			}
			// Yields the rest of the time slice so other ready threads can run after each block of
			// children.
			System.Threading.Thread.Sleep(0);
		}
	
		/// <summary>
		/// Progress lives on the root, so this needs an Mhbd ancestor; a detached record has no
		/// root to report to.
		/// </summary>
		private void UpdateProgress(int iOffset, System.Type tType) {
			Root.CurrentOffset = iOffset;
			Root.CurrentType = tType;
		}
		
		/// <summary>
		/// Writes the raw record bytes and then the children depth-first, the same order they were
		/// parsed; stops at the first child that returns false.
		/// </summary>
		public bool Save(ref BinaryWriter bwItunesDb)
		{
			bool bRetVal = true;

			bwItunesDb.Write(BaseRecord);

			for (int i = 0; i < ChildRecords.Count; i++)
			{
				bRetVal = ((RecordBase)ChildRecords[i]).Save(ref bwItunesDb);
				if (!bRetVal)
					break;
			}

			return bRetVal;
		}
	
		public virtual bool AddRecord(RecordBase rbChild) {
			bool bRetVal = true;	
			ChildRecords.Add(rbChild);
			UpdateRecordSize();			
			return bRetVal;
		}
		
		/// <summary>
		/// Use when adding records to recalculate the record
		/// total size which iTunes uses to determine where one
		/// record ends and the next one starts.
		/// </summary>		
		public bool UpdateRecordSize() {
			bool bRetVal = true;
			
			// Recomputes this record first and then each ancestor in turn, so every enclosing
			// total includes the change.
			UpdateTotalSize(Header.ActualSize, false);
			
			if (Parent != null) {
				Parent.UpdateRecordSize();
			}
			return bRetVal;
		}
		
		public bool UpdateTotalSize(int iNewSize, bool bTraverse) {
			bool bRetVal = true;
			// For an Mhlt under an Mhlt the stored value is a count of the parent's Mhit children,
			// not a byte size.
			if (this is Mhlt && Parent is Mhlt) {
				iNewSize = 0;
				foreach (RecordBase rb in Parent.ChildRecords) {
					if (rb is Mhit) {
						iNewSize++;
					}
				}
			}
            Header.TotalSize = iNewSize;			
			// The total size is the 4-byte field at byte 8 of the raw record, in machine byte
			// order.
			Array.Copy(BitConverter.GetBytes(Header.TotalSize), 0, BaseRecord, RecordHeader.Offset.TOTAL_SIZE, 4);		
			// Traversing assumes a parent exists.
			if (bTraverse) {
				Parent.UpdateRecordSize();
			}	
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(long iValue, int iOffset) {
			return UpdateBaseRecord(iValue, iOffset, true);
		}
		
        /// <summary>
        /// When bFromHeaderEnd is true the offset counts from byte 12, so an offset of 4 writes at
        /// byte 16. The width written is the value type's size: 8 bytes for long.
        /// </summary>
        public bool UpdateBaseRecord(long iValue, int iOffset, bool bFromHeaderEnd) {
            bool bRetVal = true;
			byte[] baTemp = BitConverter.GetBytes(iValue);
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
                Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);    
            }
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(ulong iValue, int iOffset) {
			return UpdateBaseRecord(iValue, iOffset, true);
		}
		
        public bool UpdateBaseRecord(ulong iValue, int iOffset, bool bFromHeaderEnd) {
            bool bRetVal = true;
			byte[] baTemp = BitConverter.GetBytes(iValue);
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(int iValue, int iOffset) {
			return UpdateBaseRecord(iValue, iOffset, true);
		}
		
		public bool UpdateBaseRecord(int iValue, int iOffset, bool bFromHeaderEnd) {
            bool bRetVal = true;
			byte[] baTemp = BitConverter.GetBytes(iValue);
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(short iValue, int iOffset) {
			return UpdateBaseRecord(iValue, iOffset, true);
		}
		
        public bool UpdateBaseRecord(short iValue, int iOffset, bool bFromHeaderEnd) {
            bool bRetVal = true;
			byte[] baTemp = BitConverter.GetBytes(iValue);
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(ushort iValue, int iOffset) {
			return UpdateBaseRecord(iValue, iOffset, true);
		}
		
        public bool UpdateBaseRecord(ushort iValue, int iOffset, bool bFromHeaderEnd) {
            bool bRetVal = true;
			byte[] baTemp = BitConverter.GetBytes(iValue);
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
        public bool UpdateBaseRecord(sbyte sbValue, int iOffset) {
            return UpdateBaseRecord(sbValue, iOffset, true);
        }
		
        /// <summary>
        /// Writes the one byte of the value.
        /// </summary>
        public bool UpdateBaseRecord(sbyte sbValue, int iOffset, bool bFromHeaderEnd) {
            bool bRetVal = true;
			byte[] baTemp = new byte[] { (byte)sbValue };
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(uint uiValue, int iOffset) {
			return UpdateBaseRecord(uiValue, iOffset, true);
		}
		
		public bool UpdateBaseRecord(uint uiValue, int iOffset, bool bFromHeaderEnd) {
			bool bRetVal = true;
			byte[] baTemp = BitConverter.GetBytes(uiValue);
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
		public bool UpdateBaseRecord(string sValue, int iOffset) {
			return UpdateBaseRecord(sValue, iOffset, true);
		}
		
		/// <summary>
		/// One ASCII byte per character, with no terminator or length prefix; characters outside
		/// ASCII are written as '?'.
		/// </summary>
		public bool UpdateBaseRecord(string sValue, int iOffset, bool bFromHeaderEnd) {
			bool bRetVal = true;
			byte[] baTemp = new byte[sValue.Length];
			System.Text.Encoding.ASCII.GetBytes(sValue, 0, sValue.Length, baTemp, 0);			
            if (bFromHeaderEnd) {
                Array.Copy(baTemp, 0, BaseRecord, iOffset + RecordHeader.HeaderSize, baTemp.Length);
            } else {
			    Array.Copy(baTemp, 0, BaseRecord, iOffset, baTemp.Length);
            }
			return bRetVal;
		}
		
		/// <summary>
		/// Returns null when the destination is an Mhod or the type is not recognised.
		/// </summary>
		public virtual RecordBase CopyRecord(RecordBase rbDest) {
			RecordBase rbNew = null;
			int iOffset = 0;
			
			if (rbDest.Header.RecType != RecordType.MHOD_MetaData) {			
				// get the header for the next record
				RecordHeader rhNew = new RecordHeader(ref _baBaseRecord, iOffset);
				rhNew.Depth = rbDest.Header.Depth + 1;
				Mhbd mhbd = rbDest.GetRoot();
		
				// which record type?
				switch (rhNew.RecType)
				{
					case RecordType.MHSD_List_Holder:
						rbNew = new Mhsd(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;
					case RecordType.MHLT_Song_Header:
						rbNew = new Mhlt(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;
					case RecordType.MHIT_Song:
						rbNew = new Mhit(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;
					case RecordType.MHOD_MetaData:
						rbNew = new Mhod(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;									 
					case RecordType.MHLP_Playlist_Header:
						rbNew = new Mhlp(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;
					case RecordType.MHYP_Playlist:
						rbNew = new Mhyp(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;
					case RecordType.MHIP_Song_Pointer:
						rbNew = new Mhip(rhNew, ref _baBaseRecord, ref iOffset, ref mhbd._dbase, this, false);
						break;									 
				}
				
				if(rbNew != null) {
					rhNew.Owner = rbNew;
					// Parent is reset to the destination here, then each child copies itself into
					// the new record, which adds it and updates sizes up the tree.
					rbNew.Parent = rbDest;
					foreach (RecordBase rb in ChildRecords) {
						rb.CopyRecord(rbNew);
					}
				
					// attach this child to its owner
					rbDest.ChildRecords.Add(rbNew);
					rbDest.UpdateRecordSize();
				}
			}
			return rbNew;
		}
		
		/// <summary>
		/// Mac time counts seconds from 1904-01-01; 2082844800 is the gap to 1970-01-01, so
		/// 2082844800 gives 1970-01-01 and 0 gives 1904-01-01.
		/// </summary>
		public DateTime FromMacDate(uint uiMacTimestamp)
		{
			DateTime dt = new DateTime(1970,1,1);
			int UTCAdj = 2082844800; //number of seconds to add to unix time for result to be mac time

			//convert from unix time to DateTime structure
			dt      = dt.AddSeconds(uiMacTimestamp);
			dt      = dt.AddSeconds(UTCAdj *(-1));       

			return dt;
		}

		public uint ToMacDate(DateTime dtDate)
		{
			int UTCAdj = 2082844800; //number of seconds to add to unix time for result to be mac time
			uint uiRetVal = 0;
			// Year 1 covers DateTime.MinValue, which maps to 0.
			if (dtDate.Year > 1)
			{				
				// Seconds since 1970-01-01; 1970-01-01 yields 0 + 2082844800.
				long seconds = (dtDate.Ticks / TimeSpan.TicksPerSecond) - (new DateTime(1970,1,1).Ticks / TimeSpan.TicksPerSecond);
				long intermediateresult = seconds + UTCAdj;

				// Throws OverflowException when the result is outside the uint range.
				uiRetVal = Convert.ToUInt32(intermediateresult);
			}
			return uiRetVal;
		}
		
		/// <summary>
		/// Children are removed without being disposed, then sizes are recalculated up the tree.
		/// </summary>
		public bool Clear() {
			bool bRetVal = true;
			ChildRecords.Clear();
			UpdateRecordSize();
			return bRetVal;
		}
		
		/// <summary>
		/// Only exact type matches count; subclasses are not included.
		/// </summary>
		public int GetChildCount(System.Type tRecordType) {
			int iCounter = 0;
			foreach (RecordBase rbCandidate in ChildRecords) {
				if (rbCandidate.GetType() == tRecordType) {
					iCounter++;					
				}
			}
			return iCounter;
		}
		
		public RecordBase GetFirstOccuranceOf(System.Type tRecordType) {
			RecordBase rbRetVal = null;
			foreach (RecordBase rbCandidate in ChildRecords) {
				if (rbCandidate.GetType() == tRecordType) {
					rbRetVal = rbCandidate;
					break;					
				}
			}
			return rbRetVal;
		}
		
		public ArrayList GetByType(System.Type tRecordType) {
			ArrayList arrayList = new ArrayList();
			for(int i=0; i < ChildRecords.Count; i++) {
				RecordBase rb = (RecordBase)ChildRecords[i];
				if(rb.GetType() == tRecordType) {
					arrayList.Add(rb);
				}
			}
			return arrayList;
		}
		
		/// <summary>
		/// Returns an empty string when the key is absent.
		/// </summary>
		public string GetMetaData(object key){
			string result = "";
			if(MetaData.ContainsKey(key)) {
				result = MetaData[key].ToString();
			}
			return result;
		}
		
		/// <summary>
		/// Updates every Mhod child of that type; when the type is not yet present a new Mhod is
		/// added instead.
		/// </summary>
		public bool SetMetaData(int iRecordType, string sValue) {
			bool bRetVal = true;
			if(MetaData.ContainsKey(iRecordType)) {
				MetaData[iRecordType] = sValue;
				foreach (RecordBase rbCandidate in ChildRecords) {
					if(rbCandidate.GetType() == typeof(Mhod)) {
						Mhod mhod = (Mhod)rbCandidate;
						if(mhod.Type == iRecordType) {
							mhod.Data = sValue;
						}
					}
				}
			} else {
				AddMetaData(iRecordType, sValue);
			}

			return bRetVal;
		}
		
		public bool AddMetaData(int iRecordType, string sValue) {
			Mhod odNew = null;
			return AddMetaData(iRecordType, sValue, out odNew);
		}
		
		public bool AddMetaData(int iRecordType, string sValue, out Mhod odNew) {
			bool bRetVal = true;
			
			odNew = new Mhod(this);
			odNew.Parent = this;
			odNew.Type = iRecordType;
			odNew.Data = sValue;
			MetaData.Remove(iRecordType);
			MetaData.Add(iRecordType, sValue);
			bRetVal = AddRecord(odNew);
			
			// An Mhit keeps its Mhod count in sync after each addition.
			if(GetType() == typeof(Mhit)) {
				int iRecordCounter = 0;
				foreach (RecordBase rbCandidate in ChildRecords) {
					if(rbCandidate.GetType() == typeof(Mhod)) {
						iRecordCounter++;
					}
				}				
				((Mhit)this).NoofMhodRecs = iRecordCounter;
			}
			
			return bRetVal;
		}
		
		public void PropertyNodes(TreeNode tnParent) {
			TreeNode tnProperties = new TreeNode("Properties");
			tnParent.Nodes.Add(tnProperties);
			
			string[] bindableProps = DynaAccessUtils.GetPropertyNames(this.Header);
			foreach (string strProp in bindableProps) {
				// A property whose getter throws is skipped so one bad value does not stop the
				// listing.
				try {
					TreeNode tnChild = new TreeNode(strProp + " = " + DynaAccessUtils.GetProperty(this.Header, strProp));
					tnChild.ImageIndex = 1;
					tnChild.SelectedImageIndex = 1;
					tnProperties.Nodes.Add(tnChild);
				} catch (Exception) {					
				}
			}
			
			{	string[] ownProps = DynaAccessUtils.GetPropertyNames(this);
				foreach (string strProp in ownProps) {
				try {
					TreeNode tnChild = new TreeNode(strProp + " = " + DynaAccessUtils.GetProperty(this, strProp));
					tnChild.ImageIndex = 1;
					tnChild.SelectedImageIndex = 1;
					// Own properties carry their name in Tag; header properties do not.
					tnChild.Tag = strProp;
					tnProperties.Nodes.Add(tnChild);
				} catch (Exception) {					
				}
			}	}
		}
	}
}
