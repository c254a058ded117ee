using System;

namespace virtualipod
{
	/// <summary>
	/// The Tag of a device's tab and controls: the drive string that keys main.htDevices, and
	/// whether the device sits on the left (players) or the right (virtual copies).
	/// </summary>
	public class DeviceInfo
	{
		private string _sDrive = "";
		private bool _bIsLeft = false;

		public DeviceInfo(string sDrive, bool bIsLeft)
		{
			_sDrive = sDrive;
			_bIsLeft = bIsLeft;
		}

		public string Drive
		{
			get { return _sDrive; }
		}

		public bool IsLeft
		{
			get { return _bIsLeft; }
		}
	}
}
