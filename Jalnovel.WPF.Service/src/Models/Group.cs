/*
 * Holds a group's name, the only data this model carries.
 */
namespace Jalnovel.WPF.Service.Models
{
    public class Group
    {
        public string Name { get; set; }
    }
}
