using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace virtualipod.Utils
{
	/// <summary>
	/// Summary description for Device.
	/// </summary>
	public class Device
	{
		public const Int32 FILE_SHARE_READ = 0x00000001;
		public const Int32 FILE_SHARE_WRITE = 0x00000002;
		public const UInt32 GENERIC_READ = 0x80000000;
		public const UInt32 GENERIC_WRITE = 0x40000000;
		public const UInt32 FSCTL_LOCK_VOLUME = 0x00090018;
		public const UInt32 FSCTL_DISMOUNT_VOLUME = 0x00090020;
		private const Int32 IOCTL_STORAGE_EJECT_MEDIA = 0x2D4808;
		private const Int32 IOCTL_STORAGE_MEDIA_REMOVAL = 0x2D4804;
		public const Int32 OPEN_EXISTING = 3;
		public const Int32 OPEN_ALWAYS = 4;
		public const Int32 INVALID_HANDLE_VALUE = -1;

		// setup Win32 API calls
		[DllImport("kernel32", SetLastError=true)]
		static extern bool DeviceIoControl
			(IntPtr FileHandle, // Handle to file or device
			 uint dwIoControlCode, // Operation to be performed
			 IntPtr lpInBuf, // Pointer to input buffer
			 uint nInBufSize, // Size of input buffer in bytes
			 byte[] lpOutBuf, // Pointer to output buffer
			 uint nOutBufSize, // Size of output buffer in bytes
			 out uint lpBytesReturned, // Number of bytes returned
			 IntPtr lpOverlapped); // OVERLAPPED structure

		[DllImport("kernel32")]
		static extern IntPtr CreateFile
			(string lpFileName, 
			 uint dwDesiredAccess,
			 Int32 dwShareMode,
			 IntPtr lpSecurityAttributes,
			 Int32 dwCreationDisposition,
			 Int32 dwFlagsAndAttributes,
			 IntPtr hTemplateFile);

		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool CloseHandle(IntPtr handle);
        
		/// <summary>
		/// This overload takes byte[] input and serves the removal and eject calls; the uint one
		/// above serves the FSCTL calls.
		/// </summary>
		[DllImport("kernel32.dll", ExactSpelling = true, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool DeviceIoControl(
			IntPtr hDevice,
			Int32 dwIoControlCode,
			byte[] lpInBuffer,
			Int32 nInBufferSize,
			byte[] lpOutBuffer,
			Int32 nOutBufferSize,
			out Int32 lpBytesReturned,
			IntPtr lpOverlapped);

		public Device()
		{
		}

		/// <summary>
		/// Locks, dismounts, permits removal and ejects the volume, e.g. "e:" opens "\\.\E:". Each
		/// failing step closes the handle and returns false.
		/// </summary>
		public static bool Eject(string sDrive)
		{
			// attempt at multiple times to lock the volume
			int idx;
			bool bResult = false;
			string sVolume = "\\\\.\\" + sDrive.ToUpper();
			const uint access = GENERIC_READ | GENERIC_WRITE;
			const Int32 shareMode = FILE_SHARE_READ | FILE_SHARE_WRITE;
			const Int32 creationDisposition = OPEN_EXISTING;
			IntPtr lpSecurityAttributes = IntPtr.Zero;
			IntPtr lpTemplateFile = IntPtr.Zero;
			IntPtr hFile;
			{
				IntPtr lpInBuf = IntPtr.Zero;
				byte[] lpOutBuf = new byte[0];
				IntPtr lpOverlapped = IntPtr.Zero;

				hFile = CreateFile(sVolume, 
					access,
					shareMode,
					lpSecurityAttributes,
					creationDisposition, 
					0, 
					lpTemplateFile);

				if (hFile == (IntPtr)INVALID_HANDLE_VALUE) 
				{
					// failed to open file
					return false;
				}


				// Locking fails while other handles have files open on the volume, so it retries
				// up to 20 times at 500 ms, about 10 seconds in all.
				for (idx = 1; idx <= 20 ; idx++)
				{
					uint lpBytesReturned = 0;
					bResult = DeviceIoControl (hFile, 
						FSCTL_LOCK_VOLUME, 
						lpInBuf,
						0, 
						lpOutBuf,
						0, 
						out lpBytesReturned, 
						lpOverlapped);
					if (bResult)
						break;
					Thread.Sleep(500); // wait a bit before trying again
				}

				if (!bResult)
				{
					// could not lock drive - giving up
					CloseHandle(hFile);
					return false;
				}

				// dismount drive
				uint dummy = 0;
				bResult = DeviceIoControl (hFile, 
					FSCTL_DISMOUNT_VOLUME, 
					lpInBuf,
					0, 
					lpOutBuf,
					0, 
					out dummy, 
					lpOverlapped);

				if (!bResult)
				{
					// could not dismount
					CloseHandle(hFile);
					return false;
				}
			}

			// allow media removal

			byte[] lpRemovalBuffer;
			// One byte of 0 is the removal input with prevention set to false, which lifts any
			// removal lock before the eject.
			lpRemovalBuffer = new byte[1];
			lpRemovalBuffer[0] = 0;

			int bytesReturned = 0;
			bResult = DeviceIoControl (hFile, 
				IOCTL_STORAGE_MEDIA_REMOVAL, //0x2D4804; 
				lpRemovalBuffer, 
				1, 
				null,
				0, 
				out bytesReturned, 
				IntPtr.Zero);

			if (!bResult)
			{
				// could not allow media removal
				CloseHandle(hFile);
				return false;
			}

			// eject media

			bytesReturned = 0;
			// Runs on the same handle, which still holds the volume lock.
			bResult = DeviceIoControl (hFile, 
				IOCTL_STORAGE_EJECT_MEDIA, //0x2D4808; 
				null, 
				0,
				null, 
				0, 
				out bytesReturned, 
				IntPtr.Zero);

			if (!bResult)
			{
				// could not eject media
				CloseHandle(hFile);
				return false;
			}




			// A failed close reports false even after a successful eject; closing also releases
			// the volume lock.
			return CloseHandle(hFile);
		}

	}
}
