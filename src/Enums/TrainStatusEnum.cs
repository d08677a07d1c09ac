/*
 * Training progress states, numbered 0 to 2 in declaration order.
 */
namespace RTLS.Api.Enums
{
    public enum TrainStatusEnum
    {
        NotStarted,
        NotEnded,
        Ended,
    }
}
