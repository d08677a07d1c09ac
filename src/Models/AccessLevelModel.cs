/*
 * Carries an access level's id and name plus its integer level value.
 */
namespace RTLS.Api.Models
{
    public class AccessLevelModel
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int LevelValue { get; set; }
    }
}
