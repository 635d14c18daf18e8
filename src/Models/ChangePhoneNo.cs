/*
 * Carries an old and a new phone number as a pair.
 */
using System.Buffers.Text;
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class ChangePhoneNo
    {
        public string OldPhoneNo { get; set; }
        public string NewPhoneNo { get; set; }
    }
}
