/*
 * Carries a single Secret string setting.
 */
namespace RTLS.Api.Helpers
{
    public class AppSettings
    {
        public string Secret { get; set; }
    }
}
