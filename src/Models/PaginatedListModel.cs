/*
 * Page envelope with page number, page count, page size, total and page row counts, and an untyped
 * Result.
 */
namespace RTLS.Api.Models
{
    public class PaginatedListModel
    {
        public int Page { get; set; }
        public int Pages { get; set; }
        public int RowsPerPage { get; set; }
        public int TotalRows { get; set; }  
        public int PageRows { get; set; }
        public object Result { get; set; }  
    }
}
