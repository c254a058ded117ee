/*
 * Detects and shuts down iTunes processes by matching process names case-insensitively. The helper
 * process is ignored when checking and killed outright when closing. The main process is asked to
 * close its window and is force-killed if it is still running after about 25 seconds.
 */
using System;
using System.Diagnostics;

namespace virtualipod.Utils
{
	/// <summary>
	/// Summary description for ITunes.
	/// </summary>
	public class ITunes
	{
		public ITunes()
		{
		}

		public static bool iTunesRunning()
		{
			bool bResult = false;
			Process[] procs = Process.GetProcesses();

			foreach(Process proc in procs)
			{
				// Matches by substring. Any name containing "itunes" counts unless it also
				// contains "ituneshelper".
				if(proc.ProcessName.ToLower().IndexOf("itunes") > -1 &&
					proc.ProcessName.ToLower().IndexOf("ituneshelper") == -1)
				{
					bResult = true;
					break;
				}
			}

			return bResult;
		}


		public static bool iTunesClose()
		{
			bool bResult = false;
			Process[] procs = Process.GetProcesses();

			foreach(Process proc in procs)
			{
				if(proc.ProcessName.ToLower().IndexOf("ituneshelper") > -1)
				{
					proc.Kill();
				}
				else if(proc.ProcessName.ToLower().IndexOf("itunes") > -1)
				{
					proc.CloseMainWindow();
					DateTime dtWait = DateTime.Now;
					while(!proc.HasExited && dtWait.AddSeconds(25) > DateTime.Now)
						System.Threading.Thread.Sleep(1000);

					if(!proc.HasExited)
					{
						proc.Kill();
						System.Threading.Thread.Sleep(5000);
					}
					// The result reflects the last matched iTunes process. With no match it stays
					// false.
					bResult = !iTunesRunning();
				}
			}

			return bResult;
		}

	}
}
