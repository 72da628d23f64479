/*
 * Holds one reseller record as deserialized by ResellersApi.GetAsync, including its archived flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Jalnovel.WPF.Service.Models
{
    public class Reseller
    {
        public int ResellerId { get; set; }

        public string Name { get; set; }

        public bool IsHavRiskReseller { get; set; }
        public bool IsArchived { get; set; }
    }
}
