/*
 * Holds one 558-byte song entry of the SD file, keeping each field both as its own byte array and
 * inside BaseRecord so the two stay in step. The first constructor builds a fresh entry with
 * default values. The second copies an entry out of a whole file buffer at a given offset and
 * moves that offset past it, which is how Mhbd.ProcessChildRecords walks the songs one after
 * another. Integer fields take three bytes each, decoded and encoded through ByteArrayToInt32 and
 * Int32ToByteArray, and each setter also writes its bytes into BaseRecord at the field's fixed
 * offset.
 */
using System;
using garrolor.ipod.itunes.@record;

namespace garrolor.ipod.itunes.itunessd {
    /// <summary>
    /// Song Record
    /// </summary>
    public class Mhit : RecordBase {
        #region - Declarations -

        /// <summary>
        /// Byte layout of an entry: eleven three-byte fields at offsets 0, 3, 6 and so on up to 30,
        /// then the 522-byte file name at 33 to 554, then one flag byte each at 555, 556 and 557,
        /// so 33 + 522 + 3 = 558 bytes.
        /// </summary>
        private byte[] _baSizeOfEntry = new byte[3];
        private byte[] _baUnknown1 = new byte[3];
        private byte[] _baStartTime = new byte[3];
        private byte[] _baUnknown2 = new byte[3];
        private byte[] _baUnknown3 = new byte[3];
        private byte[] _baStopTime = new byte[3];
        private byte[] _baUnknown4 = new byte[3];
        private byte[] _baUnknown5 = new byte[3];
        private byte[] _baVolume = new byte[3];
        private byte[] _baFileType = new byte[3];
        private byte[] _baUnknown6 = new byte[3];
        private byte[] _baFileName = new byte[522];
        private byte _bShuffleFlag = 0;
        private byte _bBookmarkFlag = 0;
        private byte _bUnknownFlag = 0;

        #endregion

        #region - Properties -
        /// <summary>
        /// Each integer property works the same way: the getter decodes the stored three bytes, and
        /// the setter replaces the array and passes it with the field's offset to UpdateBaseRecord,
        /// so the value written out changes along with the value read back here.
        /// </summary>
        public int SizeOfRecord {
            get {
                return ByteArrayToInt32(_baSizeOfEntry);
            }
            set {
                _baSizeOfEntry = Int32ToByteArray(value);
                UpdateBaseRecord(_baSizeOfEntry, 0);
            }
        }
        public int Unknown1 {
            get {
                return ByteArrayToInt32(_baUnknown1);
            }
            set {
                _baUnknown1 = Int32ToByteArray(value);
                UpdateBaseRecord(_baUnknown1, 3);
            }
        }
        public int StartTime {
            get {
                return ByteArrayToInt32(_baStartTime);
            }
            set {
                _baStartTime = Int32ToByteArray(value);
                UpdateBaseRecord(_baStartTime, 6);
            }
        }
        public int Unknown2 {
            get {
                return ByteArrayToInt32(_baUnknown2);
            }
            set {
                _baUnknown2 = Int32ToByteArray(value);
                UpdateBaseRecord(_baUnknown2, 9);
            }
        }
        public int Unknown3 {
            get {
                return ByteArrayToInt32(_baUnknown3);
            }
            set {
                _baUnknown3 = Int32ToByteArray(value);
                UpdateBaseRecord(_baUnknown3, 12);
            }
        }
        public int StopTime {
            get {
                return ByteArrayToInt32(_baStopTime);
            }
            set {
                _baStopTime = Int32ToByteArray(value);
                UpdateBaseRecord(_baStopTime, 15);
            }
        }
        public int Unknown4 {
            get {
                return ByteArrayToInt32(_baUnknown4);
            }
            set {
                _baUnknown4 = Int32ToByteArray(value);
                UpdateBaseRecord(_baUnknown4, 18);
            }
        }
        public int Unknown5 {
            get {
                return ByteArrayToInt32(_baUnknown5);
            }
            set {
                _baUnknown5 = Int32ToByteArray(value);
                UpdateBaseRecord(_baUnknown5, 21);
            }
        }
        public int Volume {
            get {
                return ByteArrayToInt32(_baVolume);
            }
            set {
                _baVolume = Int32ToByteArray(value);
                UpdateBaseRecord(_baVolume, 24);
            }
        }
        public int FileType {
            get {
                return ByteArrayToInt32(_baFileType);
            }
            set {
                _baFileType = Int32ToByteArray(value);
                UpdateBaseRecord(_baFileType, 27);
            }
        }
        public int Unknown6 {
            get {
                return ByteArrayToInt32(_baUnknown6);
            }
            set {
                _baUnknown6 = Int32ToByteArray(value);
                UpdateBaseRecord(_baUnknown6, 30);
            }
        }
        /// <summary>
        /// The name is always 522 bytes, because StringToByteArray is given that length, and it is
        /// written at offset 33, ending just before the flag byte at 555.
        /// </summary>
        public string FileName {
            get {
                return ByteArrayToString(_baFileName);
            }
            set {
                _baFileName = StringToByteArray(value, 522);
                UpdateBaseRecord(_baFileName, 33);
            }
        }
        /// <summary>
        /// Only a stored byte of exactly 1 reads as true, so any other value, such as 2, reads as
        /// false. The setter writes straight into BaseRecord at index 555, so BaseRecord must
        /// already exist and be at least 556 bytes long.
        /// </summary>
        public bool Shuffle {
            get {
                if (_bShuffleFlag != 1) return false;
                
                return true;
            }
            set {
                // BitConverter.GetBytes lays out the Int32 1 or 0 in machine byte order, and
                // element 0 is taken as the flag byte.
                _bShuffleFlag = BitConverter.GetBytes(value ? 1 : 0)[0];
                BaseRecord[555] = _bShuffleFlag;
            }
        }
        public bool Bookmark {
            get {
                if (_bBookmarkFlag != 1) return false;

                return true;
            }
            set {
                _bBookmarkFlag = BitConverter.GetBytes(value ? 1 : 0)[0];
                BaseRecord[556] = _bBookmarkFlag;
            }
        }
        public bool UnknownFlag {
            get {
                if (_bUnknownFlag != 1) return false;

                return true;
            }
            set {
                _bUnknownFlag = BitConverter.GetBytes(value ? 1 : 0)[0];
                BaseRecord[557] = _bUnknownFlag;
            }
        }
        #endregion

        #region - Constructors -
        /// <summary>
        /// BaseRecord has to be created before any setter below runs, because each setter writes
        /// its bytes into it.
        /// </summary>
        public Mhit() : base() {
            // Size fixed to 0x022E
            int iSizeOfEntry = 558;

            // Create the base record
            BaseRecord = new byte[iSizeOfEntry];
            // The copy of 558 NUL characters leaves every byte zero, so any field the setters
            // below do not touch starts out as zero.
            Array.Copy(System.Text.Encoding.ASCII.GetBytes(new string('\0', iSizeOfEntry)), 0, BaseRecord, 0, iSizeOfEntry);

            // Set some initial data
            SizeOfRecord = iSizeOfEntry;
            // These defaults are written as they stand; a new entry starts with shuffle on and
            // bookmark and the third flag off.
            Unknown1 = 5940481;
            StartTime = 0;
            Unknown2 = 0;
            Unknown3 = 0;		
            StopTime = 0;
            Unknown4 = 0;
            Unknown5 = 0;
            Volume = 0x00000064;
            FileType = 2;
            Unknown6 = 512;
            FileName = "";
            // Shuffle / Bookmark / ... Flags
            Shuffle = true;
            Bookmark = false;
            UnknownFlag = false;
        }
        /// <summary>
        /// Common constructor
        /// </summary>
        public Mhit(ref byte[] baRecord, ref int iRecordOffset, ref DataBase dbase, RecordBase rbParent) {
            // No bounds check is made here. If fewer than 558 bytes remain after iRecordOffset, an
            // Array.Copy throws, and Mhbd.Open catches that and returns false.
            Parent = rbParent;

            //Load contents all at once
            Array.Copy(baRecord, iRecordOffset, _baSizeOfEntry, 0, 3);
            Array.Copy(baRecord, iRecordOffset+3, _baUnknown1, 0, 3);
            Array.Copy(baRecord, iRecordOffset+6, _baStartTime, 0, 3);
            Array.Copy(baRecord, iRecordOffset+9, _baUnknown2, 0, 3);
            Array.Copy(baRecord, iRecordOffset+12, _baUnknown3, 0, 3);
            Array.Copy(baRecord, iRecordOffset+15, _baStopTime, 0, 3);
            Array.Copy(baRecord, iRecordOffset+18, _baUnknown4, 0, 3);            
            Array.Copy(baRecord, iRecordOffset+21, _baUnknown5, 0, 3);
            Array.Copy(baRecord, iRecordOffset+24, _baVolume, 0, 3);		
            Array.Copy(baRecord, iRecordOffset+27, _baFileType, 0, 3);
            Array.Copy(baRecord, iRecordOffset+30, _baUnknown6, 0, 3);
            Array.Copy(baRecord, iRecordOffset+33, _baFileName, 0, 522);
            // The three flag bytes are copied raw, and the flag getters then treat only the value
            // 1 as true.
            _bShuffleFlag = baRecord[iRecordOffset + 555];
            _bBookmarkFlag = baRecord[iRecordOffset + 556];
            _bUnknownFlag = baRecord[iRecordOffset + 557];

            // The entry length is taken as 558 whatever the stored SizeOfRecord says, so
            // BaseRecord always holds exactly this slice of the buffer.
            BaseRecord = new byte[558];
            Array.Copy(baRecord, iRecordOffset, BaseRecord, 0, 558); 
           
            // The new offset goes back through the ref parameter, so an entry at offset 18 sends
            // the caller on to 576. ProcessChildRecords's loop only makes progress because of this
            // step.
            iRecordOffset = iRecordOffset + BaseRecord.Length;
        }
        #endregion

        #region - Public Methods -
        public override string ToString() {
            return "Song - " + FileName;
        }
        #endregion
    }
}
