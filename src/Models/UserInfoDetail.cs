/*
 * Flattened user row for the admin list: profile fields, StartDate as text, and TotalPoints merged
 * from TotalPoint.
 */
namespace KgAndPoint.Models
{
    public class UserInfoDetail
    {
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string ProfileName { get; set; }
        public string StartDate { get; set; }
        public double TotalPoints { get; set; }
    }
}
