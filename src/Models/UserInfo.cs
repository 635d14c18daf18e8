/*
 * Entity row for a registered user's profile, keyed by Id. The user list formats StartDate as
 * yyyy-MM-dd and matches totals by PhoneNumber.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class UserInfo
    {
        [Key]
        [Required]
        public int Id { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Address { get; set; }
        public string ProfileName { get; set; }
        public DateTime StartDate { get; set; }
        public string TokenNo { get; set; }
    }
}
