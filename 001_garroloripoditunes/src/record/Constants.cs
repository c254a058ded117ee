/*
 * Holds fixed names for finding the device's files: a folder name for virtual copies and the
 * relative paths of the database and state files under iPod_Control.
 */
namespace garrolor.ipod.itunes.@record {
    public class Constants {
        public Constants() {

        }
        /// <summary>
        /// Folder below a drive root that holds the virtual copies, one folder each.
        /// </summary>
        public const string PATH_VPODS = "vPods";
        /// <summary>
        /// These paths are relative to the device root, with no leading separator, and are written
        /// with backslash separators.
        /// </summary>
        public class FileNames {
            public const string ITUNES_DB = "iPod_Control\\iTunes\\iTunesDB";
            public const string ITUNES_SD = "iPod_Control\\iTunes\\iTunesSD";
            public const string ITUNES_LOCK = "iPod_Control\\iTunes\\iTunesLock";
            public const string ARTWORK_DB = "iPod_Control\\iTunes\\ArtworkDB";
            public const string ITUNES_STATS = "iPod_Control\\iTunes\\iTunesStats";
            public const string ITUNES_SHUFFLE = "iPod_Control\\iTunes\\iTunesShuffle";
            public const string ITUNES_PSTATE = "iPod_Control\\iTunes\\iTunesPState";
            public const string ITUNES_EQ_PRESETS = "iPod_Control\\iTunes\\iTunesEQPresets";
            public const string PLAY_COUNTS = "iPod_Control\\iTunes\\Play Counts";
        }
    }
}
