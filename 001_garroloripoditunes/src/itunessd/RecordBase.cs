using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using First.Commons.Property;

namespace garrolor.ipod.itunes.itunessd
{
	/// <summary>
	/// Description of RecordBase.
	/// </summary>
	public class RecordBase : IDisposable
	{
		//Attributes
		private ArrayList _alChildRecords = new ArrayList();
		private RecordBase _brParent = null;
		private object _oTag = null;
		private byte[] _baBaseRecord = null;

		bool _bDisposed = false;

		//Properties
		public System.Collections.ArrayList ChildRecords
		{
			get { return (this._alChildRecords); }
			// Replacing the list also changes what ChildCount, Save and Dispose see.
			set { this._alChildRecords = value; }
		}
		public int ChildCount
		{
			get	{ return (this._alChildRecords.Count);	}
		}
		public RecordBase Parent
		{
			get { return this._brParent; }
			set { this._brParent = value; }
		}
		public object Tag
		{
			get { return this._oTag; }
			set { this._oTag = value; }
		}
		public Mhbd Root
		{
			get { return GetRoot(); }
		}
		public byte[] BaseRecord
		{
			get { return this._baBaseRecord; }
			set { this._baBaseRecord = value; }
		}
		public virtual int IconIndex
		{
			get
			{
				return 4;
			}
		}

		//Methods
		/// <summary>
		/// Called to dispose the RecordBase.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Disposes the object.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
		{
			if (!this._bDisposed)
			{
				// Children are disposed only on the Dispose() path. The finalizer leaves them
				// alone, since they may already have been finalized.
				if (disposing)
				{
					// Free other state (managed objects).
					foreach (RecordBase rb in this.ChildRecords)
						rb.Dispose();

					this.ChildRecords.Clear();
				}
			}
			this._bDisposed = true;
		}
		/// <summary>
		/// Called by the garbage collector to dispose the object.
		/// </summary>
		~RecordBase()
		{
			// Simply call Dispose(false).
			Dispose(false);
		}
		/// <summary>
		/// Reads all bytes from a stream into a byte[] array.
		/// </summary>
		/// <param name="stream">The stream to read the data from.</param>
		/// <returns></returns>
		public static byte[] ReadAllBytes(Stream stream)
		{
			byte[] buffer = new byte[32768];
			int read;
			byte[] byReturn;

			using (MemoryStream ms = new MemoryStream())
			{
				// Reads from the stream's current position until Read returns 0, in 32 KB chunks.
				while (true)
				{
					read = stream.Read(buffer, 0, buffer.Length);
					if (read <= 0)
					{
						byReturn = ms.ToArray();
						break;
					}
					ms.Write(buffer, 0, read);
				}
			}

			return (byReturn);
		}
		/// <summary>
		/// Recursively saves the entire iTunesDB to file.
		/// </summary>
		/// <param name="bwItunesDb"></param>
		/// <returns></returns>
		public bool Save(ref BinaryWriter bwItunesDb)
		{
			bool bResult = true;
			// Writes in preorder, so a record's own bytes always come before its children's.
			bwItunesDb.Write(BaseRecord);

			for (int i = 0; i < this.ChildRecords.Count; i++)
			{
				bResult = ((RecordBase)this.ChildRecords[i]).Save(ref bwItunesDb);
				// A false from any child stops the walk, and the remaining siblings are not
				// written.
				if (!bResult)
					break;
			}

			return (bResult);
		}

		#region UpdatingBaseRecords
		//Updating BaseRecord
		/// <summary>
		/// Updates a BaseRecord with a long value.
		/// </summary>
		/// <param name="iValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(long iValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = BitConverter.GetBytes(iValue);
			// Writes in machine byte order and overwrites bBytes.Length bytes in place. The record
			// never grows, and Array.Copy throws if the value runs past its end.
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a ulongvalue.
		/// </summary>
		/// <param name="iValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(ulong iValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = BitConverter.GetBytes(iValue);
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a int value.
		/// </summary>
		/// <param name="iValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(int iValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = BitConverter.GetBytes(iValue);
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a short value.
		/// </summary>
		/// <param name="iValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(short iValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = BitConverter.GetBytes(iValue);
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a ushort value.
		/// </summary>
		/// <param name="iValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(ushort iValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = BitConverter.GetBytes(iValue);
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a sbyte value.
		/// </summary>
		/// <param name="sbValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(sbyte sbValue, int iOffset)
		{
			bool bReturn = true;
			// Writes the one byte of the value.
			byte[] bBytes = new byte[] { (byte)sbValue };
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a uint value.
		/// </summary>
		/// <param name="uiValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(uint uiValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = BitConverter.GetBytes(uiValue);
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a string value.
		/// </summary>
		/// <param name="sValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(string sValue, int iOffset)
		{
			bool bReturn = true;
			byte[] bBytes = new byte[sValue.Length];
			// Writes one ASCII byte per character, with '?' for anything outside ASCII. No
			// terminator or padding is added.
			Encoding.ASCII.GetBytes(sValue, 0, sValue.Length, bBytes, 0);
			Array.Copy(bBytes, 0, this.BaseRecord, iOffset, bBytes.Length);
			return bReturn;
		}
		/// <summary>
		/// Updates a BaseRecord with a byte array value.
		/// </summary>
		/// <param name="baValue"></param>
		/// <param name="iOffset"></param>
		/// <returns></returns>
		public bool UpdateBaseRecord(byte[] baValue, int iOffset)
		{
			bool bReturn = true;
			Array.Copy(baValue, 0, this.BaseRecord, iOffset, baValue.Length);
			return bReturn;
		}
		#endregion

		//Data conversions
		/// <summary>
		/// Returns the Int32 represented by a 3 elem byte array.
		/// </summary>
		/// <param name="baValue"></param>
		/// <returns></returns>
		public int ByteArrayToInt32(byte[] baValue)
		{
			int iReturn = 0;
			if (baValue.Length == 3)
			{
				// Big-endian three-byte value: {0x01, 0x02, 0x03} gives 0x010203 = 66051. Any
				// length other than 3 gives 0.
				iReturn = baValue[2] + (baValue[1] << 8) + (baValue[0] << 16);
			}

			return (iReturn);
		}
		/// <summary>
		/// Returns a byte[3] represented by an integer.
		/// </summary>
		/// <param name="iValue"></param>
		/// <returns></returns>
		public byte[] Int32ToByteArray(int iValue)
		{
			byte[] baReturn = new byte[3];
			// BitConverter uses machine byte order, which is little-endian on Windows, so index 0
			// holds the lowest byte.
			byte[] baValue = BitConverter.GetBytes(iValue);
			for (int i = 0; i < baValue.Length && i < 3; i++)
			{
				// Reverses the low three bytes into big-endian order and drops the top byte: 66051
				// becomes {1, 2, 3}. This inverts ByteArrayToInt32 for 0 to 16777215.
				baReturn[2 - i] = baValue[i];
			}

			return (baReturn);
		}
		/// <param name="baString"></param>
		/// <returns></returns>
		public string ByteArrayToString(byte[] baString)
		{
			//Just an encoding hack to get round the use of nulls in string.
			ArrayList alBytes = new ArrayList();
			foreach (byte by in baString)
			{
				// Drops every zero byte, so two-byte text such as "A\0B\0" reads as "AB".
				if (by != '\0')
					alBytes.Add(by);
			}
			byte[] baAltered = (byte[])alBytes.ToArray(typeof(byte));
			return Encoding.ASCII.GetString(baAltered); 
		}
		/// <param name="sValue"></param>
		/// <param name="iPadding"></param>
		/// <returns></returns>
		public byte[] StringToByteArray(string sValue, int iPadding)
		{
			string sPaddedString = "";
			int i;
			for (i = 0; i < sValue.Length; i++)
			{
				// Each character is followed by a zero byte, two bytes per character.
				sPaddedString += sValue[i] + "\0";
			}
			if (sPaddedString.Length > iPadding)
			{
				// Cuts to iPadding bytes, then zero-fills: ("AB", 6) gives 41 00 42 00 00 00, and
				// ("AB", 3) gives 41 00 42.
				sPaddedString = sPaddedString.Substring(0, iPadding);
			}
			byte[] baReturn = Encoding.ASCII.GetBytes(sPaddedString + new string('\0', iPadding - sPaddedString.Length));
			return baReturn;
		}
		#region Troubleshooting
		public void PropertyNodes(TreeNode tnParent)
		{
			// Add the Properties node.
			TreeNode tnProperties = new TreeNode("Properties");
			tnParent.Nodes.Add(tnProperties);

			// Add all the properties.
			string[] saProperties = DynaAccessUtils.GetPropertyNames(this);
			foreach(string strProperty in saProperties)
			{
				try
				{
					// A property whose getter throws is skipped, so the list can be shorter than
					// saProperties.
					TreeNode tnPropertyName = new TreeNode(strProperty + " = " + DynaAccessUtils.GetProperty(this, strProperty));
					tnPropertyName.ImageIndex = 1;
					tnPropertyName.SelectedImageIndex = 1;
					// The node's Tag keeps the property name for later lookup.
					tnPropertyName.Tag = strProperty;
					tnProperties.Nodes.Add(tnPropertyName);
				}
				catch (Exception)
				{
				}
			}
		}
		#endregion
		/// <summary>
		/// Returns the Root record by traversing up the tree.
		/// </summary>
		/// <returns></returns>
		private Mhbd GetRoot()
		{
			RecordBase rbSearch = this;
			// Walks Parent links until an Mhbd is found. A chain that ends without one, or the
			// 10000-step cap on a cyclic parent chain, gives null.
			for (int iCount = 0; rbSearch != null && !(rbSearch is Mhbd) && iCount < 10000; rbSearch = rbSearch.Parent, iCount++);

			if (rbSearch is Mhbd)
				return ((Mhbd)rbSearch);
			else
				return (null);
		}
	}
}
