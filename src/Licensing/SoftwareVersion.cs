/*
 * Represents a software version, which keys identify by a 16-bit CRC of its version text.
 * SetKeysVersionsAllowed must run first to fill the allowed list that FindById, FindByText and
 * IsValidVersion search.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace RTLS.Api.Licensing
{
	public class SoftwareVersion
	{
		private readonly Version _version;
		private static SoftwareVersion[] _keysVersionsAllowed;

		public SoftwareVersion() {}

		public SoftwareVersion(Version version)
		{
			_version = version;
		}

		internal static SoftwareVersion[] KeysVersionsAllowed
		{
			get { return _keysVersionsAllowed; }
		}

		public ushort Id => VeltebexKeyIdMaker.GetId(Text);

		public string Text => SoftwareInformation.ToVeltebexVersionString(Version);

		public Version Version => _version;

		/// <summary>
		/// IndexOf compares with Equals, which this class doesn't override, so only the instances
		/// held in the allowed list count; a version built by FindById's fallback search reports
		/// false.
		/// </summary>
		public bool IsValidVersion => Array.IndexOf(_keysVersionsAllowed, this) > -1;

		/// <summary>
		/// Build number divided by 100 and truncated, so build 205 gives stage value 2.
		/// </summary>
		public DevelopmentStage Stage => (DevelopmentStage)(_version.Build / 100);

		public static void SetKeysVersionsAllowed(IEnumerable<string> versions)
		{
			// Each string must parse as a System.Version; new Version throws on malformed text.
			_keysVersionsAllowed = versions.Select(v => new SoftwareVersion(new Version(v))).ToArray();
		}

		public static SoftwareVersion FindById(ushort id)
		{
			SoftwareVersion result = Array.Find(KeysVersionsAllowed, delegate(SoftwareVersion version)
			{
				return version.Id.Equals(id);
			});

			if (result != null)
			{
				return result;
			}

			// When no allowed version matches, each i from 0 to 9999 is written with at least
			// three digits and a dot before the last two (5 becomes 0.05, 1234 becomes 12.34); the
			// first whose text id equals id is returned as that major.minor version, and null if
			// none does.
			for (int i = 0; i < 10000; i++)
			{
				var versionString = new StringBuilder(i.ToString("000", CultureInfo.InvariantCulture));
				versionString.Insert(versionString.Length - 2, ".");

				if (id == VeltebexKeyIdMaker.GetId(versionString.ToString()))
				{
					string str = versionString.ToString();
					string[] split = str.Split('.');
					var version = new Version(Convert.ToInt32(split[0], CultureInfo.InvariantCulture), Convert.ToInt32(split[1], CultureInfo.InvariantCulture));
					return new SoftwareVersion(version);
				}
			}

			return result;
		}

		public static SoftwareVersion FindByText(string value)
		{
			return Array.Find(KeysVersionsAllowed, delegate(SoftwareVersion version)
			{
				return version.Text.Equals(value, StringComparison.OrdinalIgnoreCase);
			});
		}

		public string ToLongVersionString()
		{
			return SoftwareInformation.ToLongVersionString(Version);
		}
	}
}
