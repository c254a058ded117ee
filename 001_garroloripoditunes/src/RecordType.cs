/*
 * Holds the four-character ASCII type tags that open each record's 12-byte header, so code can set
 * and compare RecType against shared constants.
 */
namespace garrolor.ipod.itunes
{
	/// <summary>
	/// Contains known itunes record type identifiers.
	/// </summary>
	public class RecordType
	{
		public const string MHBD_Database_Header = "mhbd";
		public const string MHSD_List_Holder = "mhsd";
		public const string MHLT_Song_Header = "mhlt";
		public const string MHIT_Song = "mhit";
		public const string MHLP_Playlist_Header = "mhlp";
		public const string MHYP_Playlist = "mhyp";
		public const string MHIP_Song_Pointer = "mhip";
		public const string MHOD_MetaData = "mhod";
	}
}
