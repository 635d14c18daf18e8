/*
 * Data annotations for administrators. AdminInfo holds the profile and a soft-delete flag.
 * AdminLogin holds the hashed password under the same Id, which the sign-in page checks.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace KgAndPoint.Models
{
    public class AdminInfo
    {
        [Key]
        public int Id { get; set; }
        [Required]
        public string PhoneNo { get; set; }
        public string Email { get; set; }
        public string StartDate { get; set; }
        [Required]
        public string Username { get; set; }
        /// <summary>
        /// Sign-in treats only "Yes" as deleted, so null or any other value counts as active.
        /// </summary>
        public string IsDelete { get; set; }

    }

    public class AdminLogin
    {
        [Key]
        [ForeignKey("Id")]
        public int Id { get; set; }
        public string Password { get; set; }
    }
}
