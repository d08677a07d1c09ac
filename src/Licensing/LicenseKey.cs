/*
 * Checks a license made of a company name, an alphanumeric serial number and a 20-hex-digit
 * software key, and decodes from the key a product, a version and an optional expiry. The Company,
 * SerialNumber and SoftwareKey setters validate on assignment and throw the invalid-license-key
 * exception, so the serial must be set before the key; IsValid caches the outcome of Validate plus
 * SoftwareInformation.ValidateKey until ResetValidLicense. Inside the key, four 4-digit fields are
 * XORed with a fifth mask field and then matched against CRC-16 values or product and version ids.
 * FromRegistry reads a license from the registry and SaveToRegistry hands one to regproducts.exe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;

namespace RTLS.Api.Licensing
{
	public class LicenseKey
	{
		#region Constant and Fields

		/// <summary>
		/// A decoded expiry may lie at most this many days after today; a later one makes the key
		/// invalid.
		/// </summary>
		private const int MaxExpirateDays = 365;
		/// <summary>
		/// Shared by all instances; set through SetDefaultProduct and required by the parameterless
		/// constructor and so by FromRegistry.
		/// </summary>
		private static ProductInformation defaultProduct;
		private string _company;
		private DateTime? _expirationDate;
		private ProductInformation _productCode;
		private string _serialNumber;
		private string _softwareKey;
		private SoftwareVersion _softwareVersion;
		/// <summary>
		/// Cache behind IsValid: null until first read, then true or false until ResetValidLicense
		/// clears it.
		/// </summary>
		private bool? _isValid;

		#endregion

		#region Constructors

		/// <summary>
		/// Starts an empty key bound to the default product; throws InvalidOperationException if
		/// SetDefaultProduct has not been called yet.
		/// </summary>
		public LicenseKey()
		{
			if (defaultProduct == null)
			{
				throw new InvalidOperationException("There is not a default product code configured.");
			}

			_productCode = defaultProduct;
		}

		/// <summary>
		/// Assigns through the validating setters in this order, because the software key check
		/// reads the serial number; any failing value throws the invalid-license-key exception and
		/// no object is returned.
		/// </summary>
		public LicenseKey(string company, string serialNumber, string softwareKey)
		{
			Company = company;
			SerialNumber = serialNumber;
			SoftwareKey = softwareKey;
		}

		/// <summary>
		/// Copies only the raw company, serial and key fields without running any check, so
		/// product, version and expiry stay unset until Validate is called on the copy.
		/// </summary>
		public LicenseKey(LicenseKey key)
		{
			_company = key.Company;
			_serialNumber = key.SerialNumber;
			_softwareKey = key.SoftwareKey;
		}

		#endregion

		#region Properties

		public string Company
		{
			get { return _company; }
			set
			{
				_company = value;
				ValidateCompany();
			}
		}

		public DateTime? ExpirationDate
		{
			get { return _expirationDate; }
		}

		/// <summary>
		/// True whenever no expiry was decoded, which also holds before the key has been validated.
		/// </summary>
		public bool NeverExpires => !_expirationDate.HasValue;

		public ProductInformation ProductCode
		{
			get { return _productCode; }
		}

		public string SerialNumber
		{
			get { return _serialNumber; }
			set
			{
				_serialNumber = value;
				ValidateSerialNumber();
			}
		}

		public string SoftwareKey
		{
			get { return _softwareKey; }
			set
			{
				// Stored upper-cased before validation; ValidateSoftwareKey later strips dashes
				// and spaces from this stored value too.
				_softwareKey = value.ToUpperInvariant();
				ValidateSoftwareKey();
			}
		}

		public SoftwareVersion SoftwareVersion
		{
			get { return _softwareVersion; }
		}

		#endregion

		#region VeltebexLicenseKey6 Members

		/// <summary>
		/// Runs the checks only on the first read; only the invalid-license-key exception becomes
		/// false, while any other exception propagates and leaves the cache empty so the next read
		/// retries.
		/// </summary>
		public bool IsValid
		{
			get
			{
				if (!_isValid.HasValue)
				{
					try
					{
						Validate();
						SoftwareInformation.ValidateKey(this);
						_isValid = true;
					}
					catch (VeltebexInvalidLicenseKeyException)
					{
						_isValid = false;
					}
				}

				return _isValid.Value;
			}
		}

		/// <summary>
		/// Must be called before the parameterless constructor or FromRegistry is used.
		/// </summary>
		public static void SetDefaultProduct(ProductInformation defaultProductInformation)
		{
			defaultProduct = defaultProductInformation;
		}

		/// <summary>
		/// Re-runs all three checks; the software key check also re-decodes product, version and
		/// expiry, so calling it refreshes those properties.
		/// </summary>
		public void Validate()
		{
			ValidateCompany();
			ValidateSerialNumber();
			ValidateSoftwareKey();
		}

		/// <summary>
		/// The setters don't clear the cache, so after changing any field this must be called for
		/// IsValid to reflect the new values.
		/// </summary>
		public void ResetValidLicense()
		{
			_isValid = null;
		}

		/// <summary>
		/// Reads the CompanyName, SerialNumber and SoftwareKey values from the path under
		/// HKEY_LOCAL_MACHINE. A missing subkey, a construction that throws the invalid-license-key
		/// exception, or PlatformNotSupportedException leaves the caller with an empty
		/// default-product key rather than an error.
		/// </summary>
		[SupportedOSPlatform("windows")]
		public static LicenseKey FromRegistry(string regKeyPath)
		{
			var key = new LicenseKey();

			try
			{
				// Opens the 32-bit registry view explicitly, so on 64-bit Windows the path is
				// resolved as a 32-bit process would see it.
				RegistryKey rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

				using (RegistryKey subkey = rk.OpenSubKey(regKeyPath))
				{
					if (subkey != null)
					{
						var companyRegistry = subkey.GetValue("CompanyName") as string;
						var serialNumberRegistry = subkey.GetValue("SerialNumber") as string;
						var softwareKeyRegistry = subkey.GetValue("SoftwareKey") as string;

						try
						{
							key = new LicenseKey(companyRegistry, serialNumberRegistry, softwareKeyRegistry);
						}
						catch (VeltebexInvalidLicenseKeyException)
						{
							key = new LicenseKey();
						}
					}
				}
			}
			catch (Exception e) when (e is VeltebexInvalidLicenseKeyException || e is PlatformNotSupportedException)
			{
			}

			return key;
		}

		/// <summary>
		/// Builds a command line of quoted, escaped arguments (the command, the product name, the
		/// given args, then the company name) and runs regproducts.exe from the application base
		/// directory. It sleeps one second per check for at most three checks; a process still
		/// running is then killed, and both a timeout and a non-zero exit code throw
		/// InvalidOperationException.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		internal static void RunRegProducts(string commandName, params string[] args)
		{
			var commandLine = new StringBuilder();

			commandLine.AppendFormat("\"{0}\" ", EscapeArgument(commandName));
			commandLine.AppendFormat("\"{0}\" ", EscapeArgument(SoftwareInformation.ProductName));

			foreach (string str in args)
			{
				commandLine.AppendFormat("\"{0}\" ", EscapeArgument(str));
			}

			commandLine.AppendFormat("\"{0}\" ", EscapeArgument(SoftwareInformation.CompanyName));

			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regproducts.exe");
			Process proc = Process.Start(path, commandLine.ToString());

			int i = 0;

			while (!proc.HasExited && (i++ < 3))
			{
				Thread.Sleep(1000);
			}

			if (!proc.HasExited)
			{
				proc.Kill();
				throw new InvalidOperationException();
			}

			if (proc.ExitCode != 0)
			{
				throw new InvalidOperationException();
			}
		}

		/// <summary>
		/// Escapes a value for use inside double quotes: each quote gets a backslash and the
		/// backslashes before it are doubled, and trailing backslashes are doubled so they don't
		/// escape the closing quote. For example a\"b becomes a\\\"b, c:\ becomes c:\\, and null
		/// becomes empty.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			string escaped = Regex.Replace(value ?? string.Empty, @"(\\*)""", @"$1$1\""");
			return Regex.Replace(escaped, @"(\\+)$", "$1$1");
		}

		/// <summary>
		/// Runs regproducts.exe with /instlic, the product name, the key, serial and company in
		/// that order, and the software company name last.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public void SaveToRegistry()
		{
			RunRegProducts("/instlic", new string[] { SoftwareKey, SerialNumber, Company });
		}

		#endregion

		/// <summary>
		/// Computes a reflected 16-bit CRC over the first size characters, starting from zero: each
		/// character code is XORed in, then eight right shifts each XOR in the polynomial when the
		/// bit shifted out was 1. With 0xA081 it matches VeltebexKeyIdMaker.GetId; for "0" the
		/// value 0x30 shifts down to 0x0003, then 0xA080, ending at 0x1410.
		/// </summary>
		private static ushort GetCRC(string puch, ushort size, int polinomio)
		{
			var x = default(ushort);
			ushort b, i;
			var crc = default(ushort);

			for (b = 0; b < size; b++)
			{
				crc = (ushort)(crc ^ puch[b]);

				for (i = 0; i < 8; i++)
				{
					x = crc;

					if (Convert.ToBoolean(x & 1))
					{
						crc = (ushort)((crc >> 1) ^ polinomio);
					}
					else
					{
						crc >>= 1;
					}
				}
			}

			return crc;
		}

		private void ValidateSoftwareKey()
		{
			// An empty key fails before the format check.
			if (string.IsNullOrEmpty(_softwareKey))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InformationNotFound);
			}

			// Accepts five groups of four hex digits separated by single dashes or by single
			// spaces, or 20 hex digits run together; any other length or separator is rejected.
			if (!Regex.IsMatch(_softwareKey, $@"{"(^([0-9A-Fa-f]{4}[-]{1}[0-9A-Fa-f]{4}[-]{1}[0-9A-Fa-f]{4}[-]{1}[0-9A-Fa-f]{4}[-]{1}[0-9A-Fa-f]{4})$)|"}{"(^([0-9A-Fa-f]{4}[ ]{1}[0-9A-Fa-f]{4}[ ]{1}[0-9A-Fa-f]{4}[ ]{1}[0-9A-Fa-f]{4}[ ]{1}[0-9A-Fa-f]{4})$)|"}{"(^([0-9A-Fa-f]{20})$)"}"))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InvalidFormatKey);
			}

			// The serial number feeds the checksums below, so the key can't be checked without it.
			if (string.IsNullOrEmpty(_serialNumber))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_IncorrectKeySoftware);
			}

			// Removes separators, leaving 20 hex digits read as five 4-digit fields at offsets 0,
			// 4, 8, 12 and 16; the field at 12 is the mask for the other four.
			_softwareKey = _softwareKey.Replace("-", string.Empty).Replace(" ", string.Empty);
			// The field at offset 8 XORed with the mask must equal the serial's CRC with
			// polynomial 0xA081. Example: serial "0" has CRC 0x1410, so with mask 1111 the field
			// must be 0501.
			ushort factorKeys = Convert.ToUInt16(_softwareKey.Substring(8, 4), 16);
			ushort crcGeneratedfromSerialItself = GetCRC(_serialNumber, (ushort)_serialNumber.Length, 0xA081);
			ushort factorKeys2 = GetFactorKey();
			factorKeys ^= factorKeys2;

			if (crcGeneratedfromSerialItself != factorKeys)
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InvalidSerialNumber);
			}

			// The product field XORed with the mask gives a product id; FindById falls back to
			// Lite for an unknown id, so both an unknown id and Lite itself are rejected.
			ushort factorKeys3 = Convert.ToUInt16(_softwareKey.Substring(0, 4), 16);
			ushort factorKeys4 = GetFactorKey();
			factorKeys3 ^= factorKeys4;
			_productCode = ProductInformation.FindById(factorKeys3);

			if (ProductCode.Equals(ProductInformation.Lite))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InvalidKeyProduct);
			}

			// The version field XORed with the mask gives a version id; a null result from
			// FindById ends in the invalid-version exception below.
			ushort factorKeys5 = Convert.ToUInt16(_softwareKey.Substring(4, 4), 16);
			ushort factorKeys6 = GetFactorKey();
			factorKeys5 ^= factorKeys6;
			_softwareVersion = SoftwareVersion.FindById(factorKeys5);

			if (_softwareVersion != null)
			{
				// The expiry field is unmasked with a CRC (polynomial 0xA6DF) of serial, product
				// code and version text joined, so the same field read under another serial,
				// product or version yields a different day count.
				string licenseString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}{2}", _serialNumber, _productCode.Code, _softwareVersion.Text);
				ushort crcGeneratedFromKeyData = GetCRC(licenseString, (ushort)licenseString.Length, 0xA6DF);
				ushort dataFromOriginalKey = Convert.ToUInt16(_softwareKey.Substring(16, 4), 16);
				dataFromOriginalKey ^= crcGeneratedFromKeyData;

				// The decoded value counts days from initDate, and zero means no expiry. Example:
				// 20000 with today 19800 days after initDate leaves 200 days, within the limit, so
				// expiry is 20000 days after initDate; 20200 would leave 400 and be rejected.
				var initDate = new DateTime(1970, 1, 1);
				var todayDate = DateTime.Now;
				var dif = todayDate.Subtract(initDate);

				var diasTotais = dataFromOriginalKey - dif.Days;

				if (dataFromOriginalKey == 0)
				{
					_expirationDate = null;
				}
				else
				{
					if (diasTotais <= MaxExpirateDays)
					{
						_expirationDate = new DateTime(1970, 1, 1).AddDays(dataFromOriginalKey);
					}
					else
					{
						throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InvalidDays);
					}
				}

				// A past expiry passes the limit check, since the remaining-day count is then
				// negative, so an expired key still validates and only its product code changes
				// here.
				if (_expirationDate.HasValue && (_expirationDate.Value <= DateTime.Today))
				{
					//If the software key has expired, lets switch to lite mode.
					_productCode = ProductInformation.FindById(0x29E);
				}
			}
			else
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InvalidVersion);
			}
		}

		private void ValidateCompany()
		{
			if (string.IsNullOrEmpty(_company))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InformationNotFound);
			}
		}

		/// <summary>
		/// The serial must be non-empty and contain only ASCII letters and digits.
		/// </summary>
		private void ValidateSerialNumber()
		{
			if (string.IsNullOrEmpty(_serialNumber))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InformationNotFound);
			}

			if (!Regex.IsMatch(_serialNumber, "^[0-9A-Za-z]+$"))
			{
				throw new VeltebexInvalidLicenseKeyException(Strings.LicenseKey_InvalidSerialNumber);
			}
		}

		/// <summary>
		/// Reads the mask field at offset 12; the offsets only hold once separators have been
		/// stripped from the key.
		/// </summary>
		private ushort GetFactorKey()
		{
			return Convert.ToUInt16(_softwareKey.Substring(12, 4), 16);
		}
	}
}
