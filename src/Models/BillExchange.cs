/*
 * A bill exchange record: phone number, SIM card type and amount, keyed by the phone number.
 */
using KgAndPoint.Repository;
using Microsoft.AspNetCore.Authorization;
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class BillExchange
    {
        [Key]
        public string PhoneNumber { get; set; }
        public string SimCardType { get; set; }
        public double Amount { get; set; }
    }
}
