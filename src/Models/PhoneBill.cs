/*
 * Entity for a stored top-up card: SIM type, amount, PIN code and expiration date, each with its
 * own validation message. The list page sorts and purges by ExpirationDate.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class PhoneBill
    {
        [Key]
        public int ID { get; set; }

        [Required(ErrorMessage = "Please select sim card type.")]
        public string Simtype { get; set; }

        [Required(ErrorMessage = "Please select amount.")]
        public int Amount { get; set; }

        [Required(ErrorMessage = "Please insert Pin Number.")]
        public string PinCode { get; set; }

        [Required(ErrorMessage = "Date is not valid.")]
        public DateTime ExpirationDate { get; set; }
    }
}
