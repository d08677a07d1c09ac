namespace RTLS.Api.Models
{
    /// <summary>
    /// Error body of a refused request, read by clients as {"message": ...}.
    /// </summary>
    public class ErrorResultModel<T>
    {
        public ErrorResultModel(T message)
        {
            Message = message;
        }

        public T Message { get; set; }
    }
}
