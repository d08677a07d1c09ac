/*
 * Gives each deriving entity a long Id marked as its primary key.
 */
using System.ComponentModel.DataAnnotations;

namespace RTLS.Api.Entities
{
    public abstract class BaseEntity
    {
        [Key]
        public long Id { get; set; }
    }
}
