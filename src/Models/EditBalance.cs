/*
 * Carries a SIM type with an amount and a count; it has no key.
 */
using System.Buffers.Text;
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class EditBalance
    {
        public string SimType { get; set; }
        public double Amount { get; set; }
        public int Count { get; set; }
    }
}
