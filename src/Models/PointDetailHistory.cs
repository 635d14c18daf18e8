/*
 * Entity row for one point-history entry of a phone number, holding kilograms, points, a
 * TotalPoint value, description, date, location and tokens. The detail page lists these per phone.
 */
using System.ComponentModel.DataAnnotations;

namespace KgAndPoint.Models
{
    public class PointDetailHistory
    {
        [Key]
        public int Id { get; set; }
        public string PhoneNumber { get; set; }
        public double Kilogram { get; set; }
        public double Point { get; set; }
        public double TotalPoint { get; set; }
        public string Description { get; set; }
        public string Date { get; set; }
        public string Location { get; set; }
        public string Tokens { get; set; }
    }
}
