/*
 * Writes an exception's message and stack trace to the Windows event log as an Information entry
 * under the exception's Source.
 */
using System;

namespace virtualipod.Utils
{
	/// <summary>
	/// Summary description for Event.
	/// </summary>
	public class Event
	{
		public Event()
		{
		}

		public static void Write(Exception ex)
		{
			System.Diagnostics.EventLog.WriteEntry(ex.Source, 
				ex.Message + "\n-----------" +
				" TRACE " +
				"------------\n" + ex.StackTrace,
				System.Diagnostics.EventLogEntryType.Information);
		}
	}
}
