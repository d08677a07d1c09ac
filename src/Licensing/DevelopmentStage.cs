/*
 * The enum takes its values from int constants, and a string class repeats the same numbers as
 * text. Code needing a constant of either type sees the same stage, e.g. Beta is 1 and "1".
 */
namespace RTLS.Api.Licensing
{
    public enum DevelopmentStage
    {
        Alpha = DevelopmentStageConst.Alpha,
        Beta = DevelopmentStageConst.Beta,
        ReleaseCandidate = DevelopmentStageConst.ReleaseCandidate,
        PublicRelease = DevelopmentStageConst.PublicRelease
    }

    public static class DevelopmentStageConst
    {
        public const int Alpha = 0;

        public const int Beta = 1;

        public const int ReleaseCandidate = 2;

        public const int PublicRelease = 3;
    }

    /// <summary>
    /// Kept in step with DevelopmentStageConst by hand; nothing in the code links the two classes.
    /// </summary>
    public static class DevelopmentStageConstString
    {
        public const string Alpha = "0";

        public const string Beta = "1";

        public const string ReleaseCandidate = "2";

        public const string PublicRelease = "3";
    }
}
