/*
 * Keeps name/value pairs in per-user, per-assembly isolated storage files by serializing an
 * AppItems list with BinaryFormatter. Reading limits deserialization to AppItems and AppItem
 * through AppItemsBinder. Writing replaces the whole file. The static helpers build on these: one
 * saves a file holding a single pair, and the other searches a file for a key and returns an empty
 * string on any failure.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;


namespace virtualipod.Utils
{
	[Serializable]
	public class AppItem
	{
		public string Name;
		/// <summary>
		/// Holds any serializable object. getValue returns its ToString() text.
		/// </summary>
		public object Value;

		public AppItem()
		{
		}

		public  AppItem(string name, object value)
		{
			this.Name = name;
			this.Value = value;
		}
	}

	[Serializable]
	public class AppItems : System.Collections.ArrayList
	{
		public AppItems()
		{
		}
	}

	internal sealed class AppItemsBinder : SerializationBinder
	{
		/// <summary>
		/// The assembly name is ignored. Any other type name throws, and ReadAppCollection wraps
		/// that in an ApplicationException.
		/// </summary>
		public override Type BindToType(string assemblyName, string typeName)
		{
			if(typeName == typeof(AppItems).FullName)
				return typeof(AppItems);
			if(typeName == typeof(AppItem).FullName)
				return typeof(AppItem);
			throw new SerializationException("Unexpected type: " + typeName);
		}
	}

	public class IsoStorage
	{
		public AppItems ReadAppCollection(string filename)
		{
			try
			{
				IsolatedStorageFile isoFile = IsolatedStorageFile.GetStore(
					IsolatedStorageScope.User |
					IsolatedStorageScope.Assembly, null, null );
				// FileMode.Open throws when the file is absent, so a missing file also ends in the
				// wrapped exception.
				Stream istream = new IsolatedStorageFileStream(filename, FileMode.Open, isoFile);

				IFormatter formatter = new BinaryFormatter();
				formatter.Binder = new AppItemsBinder();
				AppItems obj = (AppItems)formatter.Deserialize(istream);
				istream.Close();
				return obj;
			}
			catch(Exception ex)
			{
				throw new ApplicationException("ReadAppCollection failed", ex);
			}
		}

		public void WriteAppCollection(string filename, AppItems appCollection )
		{
			try
			{
				IsolatedStorageFile isoFile = IsolatedStorageFile.GetStore(
					IsolatedStorageScope.User |
					IsolatedStorageScope.Assembly, null, null );
				Stream ostream = new IsolatedStorageFileStream(filename, FileMode.Create, isoFile);

				IFormatter formatter = new BinaryFormatter();
				formatter.Serialize(ostream, appCollection);

				ostream.Close();
			}
			catch(Exception ex)
			{
				throw new ApplicationException("WriteAppCollection failed.", ex);
			}
		}

		public static bool writeValue(string sKey, string sValue, string isoFile)
		{
			bool bResult = true;

			try
			{
				AppItems vAppItems = new AppItems();
				// Each call writes a new one-item list to the file, so any keys stored there
				// earlier are lost.
				vAppItems.Add(new AppItem(sKey, sValue));
				IsoStorage iso = new IsoStorage();
				iso.WriteAppCollection(isoFile, vAppItems);
			}
			catch(Exception)
			{
				bResult = false;
			}

			return bResult;
		}

		public static string getValue(string sKey, string isoFile)
		{
			string sResult = "";
			try
			{
				IsoStorage iso = new IsoStorage();
				AppItems vAppItems = iso.ReadAppCollection(isoFile);

				foreach(AppItem vAppItem in vAppItems)
				{
					// Keys match case-insensitively and the first match wins. A null Name or Value
					// throws, and the catch leaves the empty result.
					if(vAppItem.Name.ToLower() == sKey.ToLower())
					{
						sResult = vAppItem.Value.ToString();
						break;
					}
				}
			}
			catch(Exception) {}

			return sResult;
		}
	}
}
