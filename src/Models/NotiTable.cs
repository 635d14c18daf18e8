/*
 * Entity row for one notification to a phone number, with read and delete flags, dates, PIN number
 * and time stamp all stored as strings.
 */
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class NotiTable
    {
        [Key]
        public int Id { get; set; }
        public string PhoneNumber { get; set; }
        public string NotiMsg { get; set; }
        public string IsRead { get; set; }
        public string IsDelete { get; set; }
        public string NotiDate { get; set; }
        public string PinNumber { get; set; }
        public string TimeStp { get; set; }
    }
}
