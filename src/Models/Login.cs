/*
 * Entity keyed by an integer Id that stores a password string and nothing else.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Helpers;

namespace KgAndPoint.Models
{
    public class Login 
    {
        [Key]
        [ForeignKey("PhoneNumber")]
        public int Id { get; set; }
        public string Password { get; set; }
    }
}
