/*
 * Carries phone number, email, address and profile name only, without dates or points.
 */
namespace KgAndPoint.Models
{
    public class UserInformation
    {
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string ProfileName { get; set; }
    }
}
