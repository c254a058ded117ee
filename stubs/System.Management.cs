// Stand-in for System.Management (WMI), whose Mono build throws NotImplementedException. It holds
// only the members that the code calls: the Win32_LogicalDisk FreeSpace and Size queries are
// answered from System.IO.DriveInfo for the disk that holds the device id, and the event watcher
// polls the set of drives and raises EventArrived when it changes.
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
	/// <summary>
	/// Query and scope objects here only hold what they are given. The searcher parses its query
	/// text itself, and the event watcher reads nothing from its query but WithinInterval.
	/// </summary>
	public class SelectQuery
	{
		private string _sQueryString;

		public SelectQuery(string sQueryString)
		{
			_sQueryString = sQueryString;
		}

		public string QueryString
		{
			get { return _sQueryString; }
		}
	}

	public class ManagementObjectSearcher
	{
		private static readonly Regex _rxDiskQuery = new Regex(
			@"^\s*SELECT\s+(?<props>[\w\s,]+?)\s+FROM\s+Win32_LogicalDisk\s+WHERE\s+deviceID\s*=\s*'(?<id>(?:[^'\\]|\\.)*)'\s*$",
			RegexOptions.IgnoreCase);
		private string _sQuery;

		public ManagementObjectSearcher(string sQuery)
		{
			_sQuery = sQuery;
		}

		public ManagementObjectSearcher(SelectQuery sq) : this(sq.QueryString)
		{
		}

		/// <summary>
		/// One object for the logical disk that holds the device id: on Windows "E:" is held by
		/// "E:\", elsewhere by the longest mount point that the id starts with ("/T" by "/").
		/// </summary>
		public ManagementObjectCollection Get()
		{
			// Unlike WMI, which runs any WQL, the stub understands only a select of properties
			// from one Win32_LogicalDisk by deviceID. Any other query throws ManagementException
			// here.
			Match m = _rxDiskQuery.Match(_sQuery);
			if (!m.Success)
			{
				throw new ManagementException("Unsupported query: " + _sQuery);
			}
			string sDeviceId = Regex.Replace(m.Groups["id"].Value, @"\\(.)", "$1");

			DriveInfo diHolder = null;
			foreach (DriveInfo di in DriveInfo.GetDrives())
			{
				string sRoot = di.Name.TrimEnd('\\');
				if (sDeviceId.StartsWith(sRoot, StringComparison.OrdinalIgnoreCase)
					&& (diHolder == null || di.Name.Length > diHolder.Name.Length))
				{
					diHolder = di;
				}
			}

			ArrayList alObjects = new ArrayList();
			if (diHolder != null)
			{
				ManagementObject mo = new ManagementObject();
				mo.Properties.Add("DeviceID", sDeviceId);
				foreach (string sProperty in m.Groups["props"].Value.Split(','))
				{
					string sName = sProperty.Trim();
					if (string.Equals(sName, "FreeSpace", StringComparison.OrdinalIgnoreCase))
					{
						mo.Properties.Add(sName, (ulong)diHolder.AvailableFreeSpace);
					}
					else if (string.Equals(sName, "Size", StringComparison.OrdinalIgnoreCase))
					{
						mo.Properties.Add(sName, (ulong)diHolder.TotalSize);
					}
				}
				alObjects.Add(mo);
			}
			return new ManagementObjectCollection(alObjects);
		}
	}

	public class ManagementObjectCollection : IEnumerable
	{
		private ArrayList _alObjects;

		internal ManagementObjectCollection(ArrayList alObjects)
		{
			_alObjects = alObjects;
		}

		public IEnumerator GetEnumerator()
		{
			return _alObjects.GetEnumerator();
		}
	}

	public class ManagementObject
	{
		private PropertyDataCollection _properties = new PropertyDataCollection();

		public PropertyDataCollection Properties
		{
			get { return _properties; }
		}
	}

	public class PropertyDataCollection
	{
		private Hashtable _htProperties = new Hashtable(StringComparer.OrdinalIgnoreCase);

		internal void Add(string sName, object oValue)
		{
			_htProperties[sName] = new PropertyData(oValue);
		}

		public PropertyData this[string sName]
		{
			get
			{
				if (!_htProperties.ContainsKey(sName))
				{
					throw new ManagementException("Not found: " + sName);
				}
				return (PropertyData)_htProperties[sName];
			}
		}
	}

	public class PropertyData
	{
		private object _oValue;

		internal PropertyData(object oValue)
		{
			_oValue = oValue;
		}

		public object Value
		{
			get { return _oValue; }
		}
	}

	public class ManagementException : SystemException
	{
		public ManagementException(string sMessage) : base(sMessage)
		{
		}
	}

	public class ManagementOperationObserver
	{
	}

	public class ConnectionOptions
	{
		private bool _bEnablePrivileges;

		public bool EnablePrivileges
		{
			get { return _bEnablePrivileges; }
			set { _bEnablePrivileges = value; }
		}
	}

	public class ManagementScope
	{
		private string _sPath;
		private ConnectionOptions _options = new ConnectionOptions();

		public ManagementScope(string sPath)
		{
			_sPath = sPath;
		}

		public ConnectionOptions Options
		{
			get { return _options; }
		}
	}

	public class WqlEventQuery
	{
		private string _sEventClassName;
		private TimeSpan _tsWithinInterval;
		private string _sCondition;

		public string EventClassName
		{
			get { return _sEventClassName; }
			set { _sEventClassName = value; }
		}

		public TimeSpan WithinInterval
		{
			get { return _tsWithinInterval; }
			set { _tsWithinInterval = value; }
		}

		public string Condition
		{
			get { return _sCondition; }
			set { _sCondition = value; }
		}
	}

	public class EventArrivedEventArgs : EventArgs
	{
	}

	public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

	public class ManagementEventWatcher
	{
		private ManagementScope _scope;
		private WqlEventQuery _query;
		private Thread _tPoll;

		public event EventArrivedEventHandler EventArrived;

		public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
		{
			_scope = scope;
			_query = query;
		}

		/// <summary>
		/// Polls the set of drives every WithinInterval on a background thread and raises
		/// EventArrived whenever it differs from the last poll.
		/// </summary>
		public void Start()
		{
			// Unlike the WMI watcher, the stub ignores the scope and the query's EventClassName
			// and Condition. Its arguments carry no event object, and the polling thread keeps
			// running until the process ends.
			string sLast = string.Join("|", Directory.GetLogicalDrives());
			_tPoll = new Thread(delegate()
			{
				while (true)
				{
					Thread.Sleep(_query.WithinInterval);
					string sNow = string.Join("|", Directory.GetLogicalDrives());
					if (sNow != sLast)
					{
						sLast = sNow;
						EventArrivedEventHandler handler = EventArrived;
						if (handler != null)
						{
							handler(this, new EventArrivedEventArgs());
						}
					}
				}
			});
			_tPoll.IsBackground = true;
			_tPoll.Start();
		}
	}
}
