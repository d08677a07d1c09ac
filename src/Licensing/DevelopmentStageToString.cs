/*
 * Turns a development stage into its display suffix: Alpha, beta or RC, an empty string for a
 * public release, and null for any value outside these four stages.
 */
namespace RTLS.Api.Licensing
{
	public static class DevelopmentStageToString
	{
		public static string ToString(DevelopmentStage stage)
		{
			return ToString((int)stage);
		}

		public static string ToString(int stage)
		{
			switch (stage)
			{
				case (int)DevelopmentStage.Alpha:
					return "Alpha";
				case (int)DevelopmentStage.Beta:
					return "beta";
				case (int)DevelopmentStage.ReleaseCandidate:
					return "RC";
				case (int)DevelopmentStage.PublicRelease:
					return string.Empty;
			}

			return null;
		}
	}
}
