/*
 * Keeps the in-memory index of one database's songs and playlists, plus the lookup tables and grid
 * rows built from them. RegisterSong and DeRegisterSong keep the song list, the three hashtables,
 * the hash-key lists and the song grid in step. The playlist methods fill and trim the playlist
 * grid by looking up each pointer's song in SongsById, so a song must be registered before its
 * playlist rows can appear. Lock, UnLock and WaitForLock manage a lock file beside the owner's
 * database file and need a non-null Owner, and static helpers format durations and build hash
 * strings.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using garrolor.ipod.itunes.itunessd;

namespace garrolor.ipod.itunes.@record {
    public class DataBase {
        #region - Declarations -
        //Owning iTunesDB
        private Mhbd _bdOwner = null;
        //Internal storage
        private ArrayList _alMhyp = new ArrayList();
        /// <summary>
        /// Songs are kept in registration order, and RegisterSong moves a song that is registered
        /// again to the end.
        /// </summary>
        private ArrayList _alMhit = new ArrayList();
        //Internal storage for the grid of songs
        private ArrayList _alMhitGrid = new ArrayList();
        //Internal storage for the grid of playlists
        private ArrayList _alMhypGrid = new ArrayList();
        /// <summary>
        /// Holds one copy of each registered hash key. Keys registered more than once are also
        /// recorded in _alHashMHitDup, which nothing here ever prunes.
        /// </summary>
        private ArrayList _alHashMHit = new ArrayList();
        private ArrayList _alHashMHitDup = new ArrayList();
        //Quick lookup tables
        private Hashtable _htMhit = new Hashtable();
        /// <summary>
        /// Together with _htMhit, which is keyed by UniqueSongId, these are keyed by DBId and by
        /// the song's full physical path. Hashtable.Add throws on a repeated key, which is why
        /// RegisterSong removes before it adds.
        /// </summary>
        private Hashtable _htDbId = new Hashtable();
        private Hashtable _htSongFile = new Hashtable();
        #endregion

        #region - Properties -
        public Mhbd Owner {
            get {
                return _bdOwner;
            }
            set {
                _bdOwner = value;
            }
        }
        /// <summary>
        /// Like the other collection setters, this swaps in a new collection, so anything still
        /// holding the old one no longer sees changes made here.
        /// </summary>
        public ArrayList Playlists {
            get {
                return _alMhyp;
            }
            set {
                _alMhyp = value;
            }
        }
        /// <summary>
        /// Songs used to populate the grid in the playlist editor
        /// </summary>
        public ArrayList SongGrid {
            get {
                return _alMhitGrid;
            }
            set {
                _alMhitGrid = value;
            }
        }
        /// <summary>
        /// Playlist songs used to populate the grid in the playlist editor
        /// </summary>
        public ArrayList PlaylistGrid {
            get {
                return _alMhypGrid;
            }
            set {
                _alMhypGrid = value;
            }
        }
        public ArrayList Songs {
            get {
                return _alMhit;
            }
            set {
                _alMhit = value;
            }
        }
        public Hashtable SongsById {
            get {
                return _htMhit;
            }
            set {
                _htMhit = value;
            }
        }
        public ArrayList SongsByHash {
            get {
                return _alHashMHit;
            }
            set {
                _alHashMHit = value;
            }
        }
        public ArrayList DuplicateSongsByHash {
            get {
                return _alHashMHitDup;
            }
            set {
                _alHashMHitDup = value;
            }
        }
        public Hashtable SongsByDbId {
            get {
                return _htDbId;
            }
            set {
                _htDbId = value;
            }
        }
        public Hashtable SongsByFile {
            get {
                return _htSongFile;
            }
            set {
                _htSongFile = value;
            }
        }
        #endregion

        #region - Public Methods -
        /// <summary>
        /// ArrayList.Contains scans the whole list, so this check takes longer as the number of
        /// songs grows.
        /// </summary>
        public bool SongExists(string sSongHashKey) {
            return SongsByHash.Contains(sSongHashKey);
        }
        /// <summary>
        /// The text is encoded as ASCII, so each non-ASCII character becomes '?' before hashing.
        /// The sixteen digest bytes are then joined as decimal numbers with no separator, giving 16
        /// to 48 digits, and byte runs such as 1,23 and 12,3 both produce "123".
        /// </summary>
        public static string MD5Hash(string sText) {
            MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
            ASCIIEncoding enc = new ASCIIEncoding();
            byte[] bs = enc.GetBytes(sText);
            bs = x.ComputeHash(bs);
            string sTemp = "";
            for (int i = 0; i <= bs.Length - 1; i++) {
                sTemp = sTemp + bs[i].ToString();
            }
            return sTemp;
        }
        /// <summary>
        /// Get the db playlist with the specified playlist id
        /// </summary>
        /// <param name="uiPlaylistID">Unique Playlist ID</param>
        public Mhyp GetPlaylistById(uint uiPlaylistID) {
            Mhyp theReturnedPlaylist=null;

            foreach (Mhyp thePlaylist in this.Playlists) {
                if (thePlaylist.PlaylistID == uiPlaylistID) {
                    theReturnedPlaylist = thePlaylist;
                    break;
                }
            }
            return theReturnedPlaylist;
        }
        /// <summary>
        /// Returns the first song in Songs with a matching key, or null if none has it.
        /// DeRegisterSong calls this after removing the song itself.
        /// </summary>
        public Mhit GetSongByHash(string sHashKey) {
            Mhit theReturnedSong = null;

            foreach (Mhit theSong in Songs) {
                if (theSong.HashKey == sHashKey) {
                    theReturnedSong = theSong;
                    break;
                }
            }
            return theReturnedSong;
        }
        /// <summary>
        /// String.Replace changes every "iTunesDB" in the path, folder names included. OpenWrite
        /// creates the file when it is missing and opens it when present, the stream is closed at
        /// once, and the result reports whether the file now exists.
        /// </summary>
        public bool Lock() {
            string sFile = Owner.Path.Replace("iTunesDB", "iTunesLock");

            FileStream fsLock = File.OpenWrite(sFile);
            fsLock.Close();

            return File.Exists(sFile);
        }
        /// <summary>
        /// File.Delete does not throw when the file is absent. The result is whether the lock file
        /// still exists, so a successful unlock returns false.
        /// </summary>
        public bool UnLock() {
            string sFile = Owner.Path.Replace("iTunesDB", "iTunesLock");

            File.Delete(sFile);

            return File.Exists(sFile);
        }
        /// <summary>
        /// Checks every 100 ms for up to 30 seconds, about 300 checks, while Owner.IsLocked stays
        /// true. It returns false if the wait runs out, and otherwise returns the result of Lock.
        /// </summary>
        public bool WaitForLock() {
            bool bReturnValue = false;
            DateTime dt = DateTime.Now;

            while (Owner.IsLocked && dt.AddSeconds(30) > DateTime.Now) {                
                //Sleep for 1/10 of a second and then check to see if the lock has been removed
                Thread.Sleep(100);
            }

            if (!Owner.IsLocked) {
                //Ok, we are unlocked, lock the db
                bReturnValue = this.Lock();
            }

            return bReturnValue;
        }
        #endregion

        #region - Constructors -
        /// <summary>
        /// Mhbd.Open passes null here, and the lock methods then throw when they read Owner.Path or
        /// Owner.IsLocked unless Owner is set later.
        /// </summary>
        public DataBase(Mhbd iTunesDB) {
            Owner = iTunesDB;
        }
        #endregion

        #region - Private Methods -
        /// <summary>
        /// Builds text from the hour, minute and second parts of the TimeSpan, and once a larger
        /// unit appears each smaller one follows even when zero. 3,725,000 ms gives "1 hr 2 mins 5
        /// secs" and 3,600,000 gives "1 hr 0 mins 0 secs", while anything under 1000 ms or negative
        /// gives "". Whole days are dropped, so 90,000,000 ms (25 hours) gives "1 hr 0 mins 0
        /// secs".
        /// </summary>
        public static string MSecToTimeString(int iMilliseconds) {
            // An int multiplied by the long TicksPerMillisecond is computed as a long, so large
            // inputs do not overflow here.
            TimeSpan ts = new TimeSpan(iMilliseconds * TimeSpan.TicksPerMillisecond);
            string sReturn = "";

            if (ts.Hours > 0) {
                if (ts.Hours == 1) {
                    sReturn = sReturn + ts.Hours + " hr";
                }
                else {
                    sReturn = sReturn + ts.Hours + " hrs";
                }
            }
            if (ts.Minutes > 0 || sReturn.Length > 0) {
                if (sReturn.Length > 0) {
                    sReturn = sReturn + " ";
                }
                if (ts.Minutes == 1) {
                    sReturn = sReturn + ts.Minutes + " min";
                }
                else {
                    sReturn = sReturn + ts.Minutes + " mins";
                }
            }
            if (ts.Seconds > 0 || sReturn.Length > 0) {
                if (sReturn.Length > 0) {
                    sReturn = sReturn + " ";
                }
                if (ts.Seconds == 1) {
                    sReturn = sReturn + ts.Seconds + " sec";
                }
                else {
                    sReturn = sReturn + ts.Seconds + " secs";
                }
            }
            return sReturn;
        }
        /// <summary>
        /// A new row is built on every call from the song's current values, so rows already in
        /// SongGrid do not follow later edits.
        /// </summary>
        public Mhit.GridData GetSongGridData(Mhit itSong) {
            return new Mhit.GridData(
                itSong.UniqueSongId, 
                itSong.Title, 
                itSong.Artist, 
                itSong.Album, 
                itSong.Genre, 
                itSong.Composer, 
                itSong.FileSizeBytes, 
                itSong.SongLength,
                itSong.Rating);
        }
        /// <summary>
        /// This provides the grid data stucture for the playlist editor
        /// </summary>
        public Mhyp.GridData GetPlaylistGridData(Mhip ipSongPointer) {
            // The cast throws InvalidCastException if the pointer's parent is not a Mhyp. The
            // Hashtable indexer returns null for an unknown SongID, which leaves the result null.
            Mhyp mhypPlaylist = (Mhyp)ipSongPointer.Parent;
            Mhit mhitSong = (Mhit)SongsById[ipSongPointer.SongID];

            Mhyp.GridData gridReturn = null;

            if (mhitSong != null) {
                gridReturn = new Mhyp.GridData(
                    mhypPlaylist.PlaylistID,
                    mhypPlaylist.Title,
                    mhitSong.UniqueSongId,
                    mhitSong.Title,
                    mhitSong.Artist,
                    mhitSong.Album,
                    mhitSong.Genre,
                    mhitSong.Composer,
                    mhitSong.FileSizeBytes,
                    mhitSong.SongLength,
                    mhitSong.Rating);
            }
            return gridReturn;
        }
        /// <summary>
        /// Only the first playlist with that ID is used, and an unknown ID gives an empty list.
        /// Pointers whose songs are not registered are skipped.
        /// </summary>
        public ArrayList GetPlaylistGridData(uint uiPlaylistID) {
            ArrayList alRet = new ArrayList();

            foreach (Mhyp mhypPlaylist in Playlists) {
                if (mhypPlaylist.PlaylistID == uiPlaylistID) {
                    ArrayList songRecords = mhypPlaylist.GetByType(typeof(Mhip));

                    foreach (Mhip song in songRecords) {
                        Mhyp.GridData gdSong = GetPlaylistGridData(song);
                        if (gdSong != null) {
                            alRet.Add(gdSong);
                        }
                    }
                    break;
                }
            }

            return alRet;
        }
        /// <summary>
        /// Always returns true, and the same playlist can be added more than once.
        /// </summary>
        public bool RegisterPlaylist(Mhyp ypPlaylist) {
            bool bRet = true;
            Playlists.Add(ypPlaylist);
            return bRet;
        }
        public bool DeRegisterPlaylist(Mhyp ypPlaylist) {
            bool bRet = true;
            Playlists.Remove(ypPlaylist);
            return bRet;
        }
        public bool DeRegisterPlaylist(uint uiPlaylistID) {
            bool bRet = true;

            // The break right after Remove stops the foreach from going on over a changed list,
            // which would throw. Only the first playlist with that ID is removed.
            foreach (Mhyp ypPlaylist in Playlists) {
                if (ypPlaylist.PlaylistID == uiPlaylistID) {
                    Playlists.Remove(ypPlaylist);
                    break;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Each store drops the song before adding it again, so registering a song twice keeps one
        /// entry per key instead of Hashtable.Add throwing.
        /// </summary>
        public bool RegisterSong(Mhit itSong) {
            bool bRet = true;

            //Update the song grid
            Mhit.GridData gdSong = GetSongGridData(itSong);
            // ArrayList.Remove compares with Equals, so the earlier row goes only if GridData
            // compares by value; otherwise the new object matches nothing.
            SongGrid.Remove(gdSong);
            SongGrid.Add(gdSong);             
            
            //Update song arrays
            Songs.Remove(itSong);
            Songs.Add(itSong);
            //Update song hash ids
            SongsById.Remove(itSong.UniqueSongId);
            SongsById.Add(itSong.UniqueSongId, itSong);
            //Update song file ids, keyed by the full path as the file system lists it
            SongsByFile.Remove(Path.GetFullPath(itSong.PhysicalPath));
            SongsByFile.Add(Path.GetFullPath(itSong.PhysicalPath), itSong);
            //Update song hash keys
            if (SongsByHash.Contains(itSong.HashKey) && !DuplicateSongsByHash.Contains(itSong.HashKey)) {
                DuplicateSongsByHash.Add(itSong.HashKey);
            }
            SongsByHash.Remove(itSong.HashKey);
            SongsByHash.Add(itSong.HashKey);
            //Update song db ids
            SongsByDbId.Remove(itSong.DBId);
            SongsByDbId.Add(itSong.DBId, itSong);

            return bRet;
        }
        public bool DeRegisterSong(Mhit itSong) {
            bool bRet = true;
            
            //Look through the grid data and remove from there too
            foreach (Mhit.GridData gdSong in SongGrid) {
                // The break after Remove keeps the loop from going on over the changed list.
                if (gdSong.ID == itSong.UniqueSongId) {
                    SongGrid.Remove(gdSong);
                    break;
                }
            }
            SongsById.Remove(itSong.UniqueSongId);
            SongsByFile.Remove(Path.GetFullPath(itSong.PhysicalPath));
            SongsByDbId.Remove(itSong.DBId);
            // The song leaves Songs before the hash check, so GetSongByHash can find only other
            // songs that share the key.
            Songs.Remove(itSong);
            // The hash stays listed while another song still has it; only a duplicated hash can
            // have one.
            if (!DuplicateSongsByHash.Contains(itSong.HashKey) || GetSongByHash(itSong.HashKey) == null) {
                SongsByHash.Remove(itSong.HashKey);
            }
            return bRet;
        }
        public bool RegisterPlaylistSong(Mhip ipSongPointer) {
            bool bRet = true;         
            Mhyp.GridData gridData = GetPlaylistGridData(ipSongPointer);

            // The grid data is null when the song is not registered, and then no row is added.
            if (gridData != null) {
                // Nothing stops the same pointer from adding a second row.
                PlaylistGrid.Add(gridData);
            }
            return bRet;
        }
        /// <summary>
        /// With bAllPlaylists set, each row for this song is removed whatever its playlist;
        /// otherwise only rows of the pointer's own playlist go. In the condition, &amp;&amp; binds
        /// tighter than ||.
        /// </summary>
        public bool DeRegisterPlaylistSong(Mhip ipSongPointer, bool bAllPlaylists) {
            bool bRet = true;
            Mhyp mhypPlaylist = (Mhyp)ipSongPointer.Parent;

            // The loop runs backwards so RemoveAt does not shift rows still to be checked, which
            // lets every matching row go in one pass.
            for (int i = PlaylistGrid.Count - 1; i >= 0; i--) {
                Mhyp.GridData gdRecord = (Mhyp.GridData)PlaylistGrid[i];
                if (bAllPlaylists && gdRecord.ID == ipSongPointer.SongID
                    || gdRecord.ID == ipSongPointer.SongID && gdRecord.PLID == mhypPlaylist.PlaylistID) {
                    PlaylistGrid.RemoveAt(i);
                }
            }
            return bRet;
        }
        #endregion
    }
}
