/*
 * User summary with points, kyats and an integer notification switch; PointExchange embeds it.
 */
namespace KgAndPoint.Models
{
    public class UserInfoReturn
    {
        public string PhoneNumber { get; set; }
        public string ProfileName { get; set; }
        public double TotalPoints { get; set; }
        public double kyats { get; set; }
        public int isNotiOn { get; set; }
    }
}
