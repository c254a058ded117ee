/*
 * Backs up and restores the iPod database file by copying it to a file beside it. It asks the user
 * before overwriting or restoring and reports progress on the main form's info panel. Both
 * operations take the database lock through WaitForLock before copying. They release it in a
 * finally block, and only when it was taken, so an exception during the copy does not leave the
 * lock held. Each operation returns a bool instead of throwing, and exceptions during the copy
 * become false.
 */
using System;
using System.Windows.Forms;
using System.IO;
using garrolor.ipod.itunes.record;
using garrolor.ipod.itunes;
using virtualipod;

namespace virtualipod.Utils
{
	/// <summary>
	/// Summary description for Data.
	/// </summary>
	public class Data
	{
		public Data()
		{
		}

		/// <summary>
		/// Copies the database to "&lt;path&gt;.bak" beside it. Returns false on a declined
		/// overwrite, too little free space, a lock that is not taken, a copy that does not
		/// appear, or any exception.
		/// </summary>
		public static bool BackupDatabase(Mhbd iTunesDB, virtualipod.main MainForm)
		{
			string sDatabase = iTunesDB.Path;
			string sBackup = sDatabase + ".bak";

			bool bBackup = false;

			// An existing backup is replaced only after the user confirms. When there is no
			// backup, the copy goes ahead without asking.
			if(File.Exists(sBackup))
			{
				bBackup = (OKCancelDialog.ShowMessage("Backup Already Exists",
					"Backup already exists!" +
					"\n\n" +
					"Do you wish to overwrite it?", null) == DialogResult.OK);
			}
			else
				bBackup = true;

			if(bBackup)
			{
				FileInfo fiDatabase = new FileInfo(sDatabase);
				// The free space reported by the database object must cover the full database
				// size. For example, a 5,000,000-byte database with 4,000,000 free bytes stops the
				// backup here.
				if(iTunesDB.FreeBytes < fiDatabase.Length)
				{
					MessageDialog.ShowMessage("Not Enough Space",
						"Not enough space on iPod to make backup!", null);
					bBackup = false;
				}
			}

			if(bBackup)
			{
				// Lets pending window messages run so the dismissed dialog repaints before the
				// lock wait and the copy block the UI thread.
				Application.DoEvents();
				bool bLock = false;
				try
				{
					bLock = iTunesDB.Database.WaitForLock();
                    if (bLock)
					{
						MainForm.infoPanel.SetStatus("Backing up \"" + iTunesDB.DeviceName + "\" Database...");
						MainForm.Refresh();
						File.Copy(sDatabase, sBackup, true);

						// The copy is checked only by whether the file exists. Its size and
						// content are not compared.
						if(File.Exists(sBackup))
						{
							MainForm.infoPanel.SetStatus("\"" + iTunesDB.DeviceName + "\" Database Backup\n" +
								"Completed Successfully!");
						}
						else
						{
							MainForm.infoPanel.SetStatus("\"" + iTunesDB.DeviceName + "\" Database Backup\n" +
								"FAILED!");
							bBackup = false;
						}
					}
					else
					{
						bBackup = false;
					}
				}
				catch(Exception)
				{
					bBackup = false;
				}
				finally
				{
                    if (bLock)
					{
						iTunesDB.Database.UnLock();
					}
				}
			}

			return bBackup;
		}

		/// <summary>
		/// Picks the master backup (".DO_NOT_DELETE") or the ordinary ".bak" copy and asks for
		/// confirmation, with wording that depends on which one. It returns true only when the lock
		/// is taken and the copy completes.
		/// </summary>
		public static bool RestoreDatabase(Mhbd iTunesDB, virtualipod.main MainForm, bool bFromMasterBackup)
		{
			bool bRestore = false;
			string sDatabase = iTunesDB.Path;
			string sBackup = bFromMasterBackup ? sDatabase + ".DO_NOT_DELETE" : sDatabase + ".bak";

			if(File.Exists(sBackup))
			{
				bool bPerformRestore = false;
				if(bFromMasterBackup)
				{
					bPerformRestore = (OKCancelDialog.ShowMessage("RESTORE MASTER BACKUP?",
						"Are you certain you wish to restore from your MASTER backup?" +
						"\n\n" +
						"This will revert your ipod back to its original state " +
						"(before you installed Virtual iPod)!!", null) == DialogResult.OK);
				}
				else
				{
					bPerformRestore = (OKCancelDialog.ShowMessage("Restore Previous Backup?",
						"Are you certain you wish to restore to a previously backed up version of your iPod database?", null) == DialogResult.OK);
				}

				if(bPerformRestore)
				{
					Application.DoEvents();
					bool bLock = false;

					try
					{
						bLock = iTunesDB.Database.WaitForLock();
                        // If the lock is not taken, no status is shown and the result stays false.
                        if (bLock)
						{
							MainForm.infoPanel.SetStatus("Restoring \"" + iTunesDB.DeviceName + "\" Database Backup...");
							MainForm.Refresh();
							// Overwrites the live database. The backup file is left in place, so
							// the same backup can be restored again.
							File.Copy(sBackup, sDatabase, true);
							MainForm.infoPanel.SetStatus("Restore Completed Successfully");
							bRestore = true;
						}
					}
					catch(Exception)
					{
						bRestore = false;
					}
					finally
					{
                        if (bLock)
						{
							iTunesDB.Database.UnLock();
						}
					}
				}
			}
			else
				MessageDialog.ShowMessage("No Backup Found!",
					"No backup was found on iPod!", null);

			return bRestore;
		}
	}
}
