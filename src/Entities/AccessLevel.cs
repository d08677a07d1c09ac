/*
 * Holds an access level: a name paired with an integer level value.
 */
namespace RTLS.Api.Entities
{
    public class AccessLevel : BaseEntity
    {
        public string Name { get; set; }
        public int LevelValue { get; set; }
    }
}
