/*
 * Entity row relating a kilogram amount to points and kyats; all three values are marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class KilogramAndPoint
    {
        [Key]
        public int Id { get; set; }
        [Required]
        public double Kilogram { get; set; }
        [Required]
        public double Points { get; set; }
        [Required]
        public double Kyats { get; set; }
    }
}
