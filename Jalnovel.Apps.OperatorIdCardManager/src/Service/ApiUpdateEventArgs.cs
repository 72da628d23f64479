/*
 * Event data carrying a customer name and whether a customer is selected.
 */
using System;

namespace Jalnovel.Apps.OperatorIdCardManager.Service
{
    public class ApiUpdateEventArgs : EventArgs
    {
        public string CustomerName { get; internal set; }

        public bool CustomerSelected { get; set; }
    }
}
