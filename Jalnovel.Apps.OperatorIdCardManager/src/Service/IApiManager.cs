using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Jalnovel.WPF.Service.Models;

namespace Jalnovel.Apps.OperatorIdCardManager.Service
{
    /// <summary>
    /// This is the interface for the ApiManager, as written in the coding standard.
    /// </summary>
    public interface IApiManager
    {
        /// <summary>
        /// Description:    Used for storing the customerID from the customer selection box.
        /// </summary>
        ushort CustomerID { get; set; }

        /// <summary>
        /// Customers loaded by InitializeCustomersAsync; the welcome page binds to this collection.
        /// </summary>
        ObservableCollection<Customer> CustomerList { get; set; }

        /// <summary>
        /// Description:    Triggers when the customer selection has been changed in the welcome screen.
        /// </summary>
        event System.EventHandler CustomerSelectionChangedEvent;

        /// <summary>
        /// Description:    Attempts to contact the configured API to retrieve a list of customers.
        /// Returns:        Returns response from contacting the API.
        /// </summary>
        Task InitializeCustomersAsync();

        /// <summary>
        /// Description:    Retrieves and Initialises a list of operators for the selected customer and reseller.
        /// </summary>
        Task InitializeOperatorsAsync();

        /// <summary>
        /// Description:    Attempts to contact the configured API to retrieve a list of resellers.
        /// Returns:        Returns response from contacting the API.
        /// </summary>
        Task InitializeResellersAsync();

        /// <summary>
        /// Sends a POST to the API gateway with the User Name, Version and Customer ID.
        /// </summary>
        Task LogAppUserVersionAsync();

        /// <summary>
        /// Description:    Attempts to contact the configured API to update an operator record and allocate a custom card ID to them.
        /// input:          Takes the operator's ExternalId, in order to identify the operator, and a custom card ID for assignment.
        /// Returns:        Returns a true or a false if we got a successful http response from the API.
        /// </summary>
        Task<bool> AllocateCustomCardToOperatorAsync(string operatorExternalId, string customCardId);

        /// <summary>
        /// Description:    Used for storing the value in the filter text box.
        /// </summary>
        string FilterText { get; set; }

        /// <summary>
        /// Description:    A list containing all available operators.
        /// </summary>
        List<Operator> AllOperators { get; }

        /// <summary>
        /// Description:    Populates the OperatorList data grid. Adding items to the list when the filter criteria is met.
        /// </summary>
        void PopulateFilteredOperatorList(string filterText = null);

        /// <summary>
        /// Description:    A list containing all available operators (that match the filter criteria).
        /// </summary>
        ObservableCollection<Operator> OperatorList { get; set; }

        /// <summary>
        /// Description:    Triggers when a list of operators have been retrieved from the API.
        /// </summary>
        event System.EventHandler OperatorsInitialized;

        /// <summary>
        /// Description:    Raises the CustomerSelectedChangedEvent which implicitly calls the event handler on the
        ///                 WelcomeViewModel and WriteCardPage.
        /// </summary>
        void RaiseCustomerSelectionChanged(bool customerSelected, string customerName = null);

        /// <summary>
        /// Description:    Used for storing the resellerID from the reseller selection box.
        /// </summary>
        int ResellerID { get; set; }

        /// <summary>
        /// Resellers loaded by InitializeResellersAsync; a reseller is chosen before customers and
        /// operators are loaded for it.
        /// </summary>
        ObservableCollection<Reseller> ResellerList { get; set; }


    }
}
