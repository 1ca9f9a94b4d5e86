/*
 * Plain error record with a code, a numeric status and a message.
 */
namespace Plugin.MLoca.Models
{
    public class ErrorInfo
    {
        public string Code { get; set; }
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }
}
