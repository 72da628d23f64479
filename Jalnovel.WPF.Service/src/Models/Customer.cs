/*
 * Holds one customer record as deserialized from the customers API;
 * CustomersApi.GetByResellerAsync drops entries whose IsArchived is true.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Jalnovel.WPF.Service.Models
{
    public class Customer
    {
        public UInt16 CustomerId { get; set; }
        public int? EnterpriseId { get; set; }
        public int? ResellerId { get; set; }

        public string Name { get; set; }
        public bool IsArchived { get; set; }
        public bool UseCustomCards { get; set; }
    }
}
