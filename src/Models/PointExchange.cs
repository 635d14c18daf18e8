/*
 * Bundles a status code and message with a user's summary info.
 */
namespace KgAndPoint.Models
{
    public class PointExchange
    {
        public ExStatusMsg StatusMsgObj { get; set; }
        public UserInfoReturn UserInfo { get; set; }
    }
}
