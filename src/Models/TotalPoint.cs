/*
 * Entity row with a phone number's points total; the user list matches it by PhoneNumber.
 */
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class TotalPoint
    {
        [Key]
        public int Id { get; set; }
        public string PhoneNumber { get; set; }
        public double TotalPoints { get; set; }
    }
}
