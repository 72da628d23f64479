/*
 * Holds a manufacturer's id and name, as read by ManufacturersApi.GetAsync.
 */
namespace Jalnovel.WPF.Service.Models
{
    public class Manufacturer
    {
        public int ManufacturerId { get; set; }
        public string Name { get; set; }
    }
}
