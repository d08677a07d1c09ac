/*
 * Derives a 16-bit id from a string with the same reflected CRC as LicenseKey.GetCRC, fixed to
 * polynomial 0xA081; dividing by 2 is the right shift, and "0" gives 0x1410.
 */
namespace RTLS.Api.Licensing
{
	public static class VeltebexKeyIdMaker
	{
		public static ushort GetId(string value)
		{
			return CRCCalc(value, 0xA081);
		}

		private static ushort CRCCalc(string inputValue, ushort polynomial)
		{
			ushort resultado = 0;

			for (int i = 0; i < inputValue.Length; i++)
			{
				ushort b = inputValue[i];
				resultado ^= b;
				for (int j = 0; j < 8; j++)
				{
					b = (ushort)(resultado & 1);
					if (b == 1)
					{
						resultado = (ushort)(resultado / 2);
						resultado ^= polynomial;
					}
					else
					{
						resultado = (ushort)(resultado / 2);
					}
				}
			}

			return resultado;
		}
	}
}
