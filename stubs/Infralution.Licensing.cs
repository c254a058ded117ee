// Stand-in for the Infralution.Licensing library, which no registry serves. It cannot check the
// maker's signatures, so it accepts no licence key: ValidateLicenseKey always returns null and the
// provider finds no valid licence.
using System;
using System.ComponentModel;

namespace Infralution.Licensing
{
	public class EncryptedLicense : License
	{
		private string _sKey = "";
		private string _sProductInfo = "";

		public EncryptedLicense(string sKey, string sProductInfo)
		{
			_sKey = sKey;
			_sProductInfo = sProductInfo;
		}

		public override string LicenseKey
		{
			get { return _sKey; }
		}

		public string ProductInfo
		{
			get { return _sProductInfo; }
		}

		public override void Dispose()
		{
		}
	}

	public class EncryptedLicenseProvider : LicenseProvider
	{
		private static string _sParameters = "";

		public static void SetParameters(string sParameters)
		{
			_sParameters = sParameters;
		}

		/// <summary>
		/// The maker's signature check is not available, so every key is refused.
		/// </summary>
		public EncryptedLicense ValidateLicenseKey(string sKey)
		{
			return null;
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			return null;
		}
	}
}
