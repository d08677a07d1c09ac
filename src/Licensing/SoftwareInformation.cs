/*
 * Reports the running program's version, formats version numbers for display, and holds the
 * license key in one lazily created shared instance. The license is read from a registry path
 * built from the static CompanyName and ProductName, so both should be set before License is first
 * read. Assigning a non-null key calls its SaveToRegistry before caching it. ValidateKey checks a
 * key against CurrentVersion and today's date and reports failure by throwing
 * VeltebexInvalidLicenseKeyException.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Globalization;

namespace RTLS.Api.Licensing
{
    public class SoftwareInformation
    {
        static SoftwareInformation _instance;

        LicenseKey _license;

        private SoftwareInformation()
        {
        }

        public static string CompanyName { get; set; }

        public static string ProductName { get; set; }

        public static SoftwareVersion CurrentVersion
        {
            get
            {
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                // Without an entry assembly, the version falls back to 0.0.
                Version version = entryAssembly != null ? entryAssembly.GetName().Version : new Version();

                SoftwareVersion currentVersion = new SoftwareVersion(version);
                return currentVersion;
            }
        }

        public static SoftwareInformation Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SoftwareInformation();
                }
                return _instance;
            }
        }

        public LicenseKey License
        {
            get
            {
                // A key is reloaded whenever none is cached or the cached one has no SoftwareKey,
                // so assigning null makes the next read go back to the registry.
                if (_license == null || _license.SoftwareKey == null)
                {
                    _license = LicenseKey.FromRegistry(RegistryKeyName);
                }
                return _license;
            }
            [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
            set
            {
                if (value != null)
                {
                    value.SaveToRegistry();
                }
                _license = value;
            }
        }

        public static string ToVeltebexVersionString(string version)
        {
            return ToVeltebexVersionString(new Version(version));
        }

        public static string ToVeltebexVersionString(Version version)
        {
            // Minor is padded to two digits, so 3.7 becomes "3.07"; build and revision are
            // dropped.
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1:00}", version.Major, version.Minor);
        }

        public static string ToLongVersionString(string version)
        {
            return ToLongVersionString(new Version(version));
        }

        public static string ToLongVersionString(Version version)
        {
            string shortString = ToVeltebexVersionString(version);
            // The build number carries a stage index in its hundreds and a stage number below 100:
            // for 2.5.203, 2 goes to DevelopmentStageToString and, when that gives text, 3 is
            // appended after it.
            string devStage = DevelopmentStageToString.ToString(version.Build / 100);
            if (string.IsNullOrEmpty(devStage))
            {
                return shortString;
            }

            return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", shortString, devStage, version.Build % 100);
        }

        static string RegistryKeyName
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Software\\{0}\\{1}\\License", CompanyName, ProductName);
            }
        }

        public static void ValidateKey(LicenseKey license)
        {
            // A key for an older version is rejected only when its version also fails
            // IsValidVersion.
            if (CurrentVersion.Version > license.SoftwareVersion.Version && !license.SoftwareVersion.IsValidVersion)
            {
                throw new VeltebexInvalidLicenseKeyException(Strings.SoftwareInformation_InvalidKey);
            }

            // Expiry is inclusive, so a key whose ExpirationDate is today already fails.
            if (!license.NeverExpires && DateTime.Today >= license.ExpirationDate)
            {
                throw new VeltebexInvalidLicenseKeyException(Strings.SoftwareInformation_KeyExpired);
            }
        }

        public void ValidateKey()
        {
            ValidateKey(this.License);
        }
    }
}
