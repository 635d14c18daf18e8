/*
 * Carries a phone number, a weight code and a description; it has no key.
 */
namespace KgAndPoint.Models
{
    public class TopUpPoint
    {
        public string PhoneNumber { get; set; }
        public string WeightCode { get; set; }
        public string Description { get; set; }
    }
}
