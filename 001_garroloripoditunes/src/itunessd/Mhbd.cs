using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using garrolor.ipod.itunes.@record;

namespace garrolor.ipod.itunes.itunessd {
    /// <summary>
    /// Header Information
    /// </summary>
    public class Mhbd : RecordBase {
        #region - Declarations -

        //Store a reference to the database for this sd
        public DataBase _dbase = null;

        //Queue used to list songs that have been transfered to the ipod
        private Queue _transferQueue = new Queue();

        //Physical path of SD
        private string _sPath = "";

        private bool _bIsDirty = false;

        private bool _bIsSaving = false;

        //Last modify time of the database
        private DateTime _dtModified = DateTime.MinValue;

        private byte[] _baNumSongs = new byte[3];
        private byte[] _baUnknown1 = new byte[3];
        private byte[] _baHeaderSize = new byte[3];
        private byte[] _baUnknown2 = new byte[9];

        #endregion

        #region - Properties -
        public int ChildRecordCount {
            // The song count is stored in 3 bytes at offset 0 of the header.
            get {
                return ByteArrayToInt32(_baNumSongs);
            }
            set {
                _baNumSongs = Int32ToByteArray(value);
                UpdateBaseRecord(_baNumSongs, 0);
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
        public int HeaderSize {
            get {
                return ByteArrayToInt32(_baHeaderSize);
            }
            set {
                _baHeaderSize = Int32ToByteArray(value);
                UpdateBaseRecord(_baHeaderSize, 6);
            }
        }
        public byte[] Unknown2 {
            get {
                return _baUnknown2;
            }
            set {
                _baUnknown2 = value;
                UpdateBaseRecord(value, 9);
            }
        }
        public DataBase Database {
            get {
                return _dbase;
            }
            set {
                _dbase = value;
            }
        }
        public string Path {
            get {
                return _sPath;
            }
            set {
                _sPath = value;
            }
        }
        public Queue TransferQueue {
            get {
                return _transferQueue;
            }
            set {
                _transferQueue = value;
            }
        }
        public bool IsDirty {
            get {
                return _bIsDirty;
            }
            set {
                _bIsDirty = value;
            }
        }
        public bool IsSaving {
            get {
                return _bIsSaving;
            }
            set {
                _bIsSaving = value;
            }
        }
        /// <summary>
        /// Database Last Modified
        /// </summary>
        public DateTime LastModified {
            get {
                return _dtModified;
            }
            set {
                _dtModified = value;
            }
        }
        #endregion

        #region - Constructors -
        public Mhbd() : base () {

        }
        #endregion

        #region - Public Methods -
        /// <summary>
        /// Open the iTunes SD
        /// </summary>
        public bool Open(string sDBFile) {
            bool bStatus = true;

            //Set up the DataBase
            Database = new DataBase(null);

            //Clear out the queue
            TransferQueue.Clear();

            //Clear the child records if any
            foreach (RecordBase mhit in ChildRecords) {
                // Old songs are disposed and cleared before the new file is read, so a failed open
                // leaves an empty song list, not the previous one.
                mhit.Dispose();
            }
            ChildRecords.Clear();

            // A missing file is not an error: the header and songs stay cleared and true is
            // returned.
            if (File.Exists(sDBFile)) {
                Path = sDBFile;
                LastModified = File.GetLastWriteTime(Path);

                try {
                    byte[] baByte;
                    using (FileStream fsSD = new FileStream(Path, FileMode.Open, FileAccess.Read)) {
                        //Read the contents of the sd in
                        baByte = ReadAllBytes(fsSD);
                    }

                    //Determine the chunklength
                    Array.Copy(baByte, 0, _baNumSongs, 0, 3);
                    Array.Copy(baByte, 3, _baUnknown1, 0, 3);
                    Array.Copy(baByte, 6, _baHeaderSize, 0, 3);
                    Array.Copy(baByte, 9, _baUnknown2, 0, 9);
                                                              
                    // Offset 0 is used so BaseRecord holds the header starting at its first byte,
                    // covering the 18 fields read above plus any extra bytes up to HeaderSize.
                    // HeaderSize comes from the file itself, so a header size larger than the file
                    // makes the copy below throw, and Open then returns false.
                    BaseRecord = new byte[HeaderSize];

                    Array.Copy(baByte, 0, BaseRecord, 0, HeaderSize);
                    // Song records start right after the header and run to the end of the file, so
                    // any bytes left after the header must be whole 558-byte songs.
                    ProcessChildRecords(ref baByte, HeaderSize, baByte.Length, ref _dbase);
                    baByte = null;                                  
                }
                catch(Exception) {
                    // Any read or parse failure is reduced to false, and songs parsed before the
                    // failure stay in ChildRecords.
                    bStatus = false;
                }
            }
            return bStatus;
        }
        /// <summary>
        /// Iterate through the child records adding them and any child records they may have
        /// to the records collection.
        /// </summary>
        protected void ProcessChildRecords(ref byte[] baRecord, int iRecordSize, int iTotalSize, ref DataBase dbase) {
            int i = iRecordSize;
            while (i < iTotalSize) {
                // The Mhit constructor moves i past the record it reads; that is the only thing
                // that advances this loop.
                Mhit theSong = new Mhit(ref baRecord, ref i, ref dbase, this);
                ChildRecords.Add(theSong);
            }
        }

        public bool AddSong(Mhit itSong) {
            bool bStatus = true;
            ChildRecords.Add(itSong);
            // The stored count is rewritten from the list size after every add or remove, so the
            // header count always matches the songs held.
            ChildRecordCount = ChildRecords.Count;
            return bStatus;
        }

        public bool DeleteSong(Mhit itSong) {
            bool bStatus = true;
            // Removing a song not in the list is ignored, and true is still returned.
            ChildRecords.Remove(itSong);
            ChildRecordCount = ChildRecords.Count;
            return bStatus;
        }

        public bool DeleteSong(string sPath) {
            bool bStatus = false;
            Mhit deleteSong = null;
            // Paths are matched with ':' turned into '/', so "Music:F00:a.mp3" looks up the song
            // named "Music/F00/a.mp3"; only the first exact match is removed.
            sPath = sPath.Replace(":", "/");

            foreach (Mhit song in ChildRecords) {
                if (song.FileName == sPath) {
                    deleteSong = song;
                    break;
                }
            }

            if (deleteSong != null) {
                ChildRecords.Remove(deleteSong);
                ChildRecordCount = ChildRecords.Count;
                bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Save the iTunes SD
        /// </summary>
        public bool Save(string sDBFile) {
            bool bStatus = false;

            // If the target folder does not exist, nothing is written and false is returned.
            if (Directory.Exists(System.IO.Path.GetDirectoryName(sDBFile))) {
                IsSaving = true;

                FileStream fsSD;
                BinaryWriter bwSD;
                try {
                    // FileMode.Create truncates an existing file, so a save that fails part way
                    // can leave a shortened database.
                    using (fsSD = new FileStream(sDBFile, FileMode.Create, FileAccess.Write)) {
                        bwSD = new BinaryWriter(fsSD);

                        bStatus = Save(ref bwSD);
                    }
                    // This reads the time from Path, not sDBFile, so saving to another file
                    // records the time of the file that was opened.
                    LastModified = File.GetLastWriteTime(this.Path);
                    IsDirty = true;
                }
                catch(Exception) {
                    bStatus = false;
                }
                finally {
                    // IsSaving is cleared in finally so it never stays set after a save that
                    // throws.
                    IsSaving = false;
                }
            }
            return bStatus;
        }
        public bool Save() {
            return this.Save(Path);
        }
        /// <summary>
        /// Display some basic info about the SD header
        /// </summary>
        public override string ToString() {
            return "SD Header (" + ChildRecordCount + " songs)";
        }
        #endregion
    }
}
