/*
 * Pairs a numeric status code with its message; PointExchange embeds it.
 */
namespace KgAndPoint.Models
{
    public class ExStatusMsg
    {
        public int StatusCode { get; set; }
        public string StatusMsg { get; set; }
    }
}
