using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace virtualipod.Utils
{
	/// <summary>
	/// Summary description for HDD.
	/// </summary>
	public class HDD
	{
		[DllImport("kernel32.dll", SetLastError=true)]
		static extern bool GetVolumeInformation
			(string lpRootPathName,
			 StringBuilder lpVolumeNameBuffer,
			 int nVolumeNameSize,
			 out uint lpVolumeSerialNumber,
			 out uint lpMaximumComponentLength,
			 out uint lpFileSystemFlags,
			 StringBuilder lpFileSystemNameBuffer,
			 int nFileSystemNameSize);

		public HDD()
		{
		}

		/// <summary>
		/// The serial number of the system volume as eight hex digits, the machine identity that
		/// product activation binds a licence key to.
		/// </summary>
		public static string GetSerial()
		{
			uint uiSerial, uiMaxLength, uiFlags;
			GetVolumeInformation(Path.GetPathRoot(Environment.SystemDirectory), null, 0,
				out uiSerial, out uiMaxLength, out uiFlags, null, 0);
			return uiSerial.ToString("X8");
		}
	}
}
