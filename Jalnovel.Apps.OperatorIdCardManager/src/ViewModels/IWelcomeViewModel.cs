using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Jalnovel.RFID.Driver;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Service.Models;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <summary>
    /// View model for the start page, where the reader status is shown and a reseller then a
    /// customer are chosen before moving to the view or write pages.
    /// </summary>
    public interface IWelcomeViewModel
    {

        /// <summary>
        /// Customers for the selected reseller, exposed read-only to the page.
        /// </summary>
        ObservableCollection<Customer> CustomerList { get; }

        /// <summary>
        /// The chosen customer; changing it is expected to drive CustomerSelectionChangedCommand.
        /// </summary>
        Customer CustomerListSelectedItem { get; set; }

        /// <summary>
        /// Description:    A list containing all resellers retrieved from the API.
        /// </summary>
        ObservableCollection<Reseller> ResellerList { get; }

        /// <summary>
        /// Description:    Returns the selected reseller from the combo box.
        /// </summary>
        Reseller ResellerListSelectedItem { get; set; }

        /// <summary>
        /// Description:    Handles the selection changed event in the customer selection combo box.
        /// </summary>
        ICommand CustomerSelectionChangedCommand { get; }

        /// <summary>
        ///Executes on selection changed
        /// </summary>
        ICommand ResellerSelectionChangedCommand { get; }

        /// <summary>
        /// Description:    Handles the click event for the view button.
        /// </summary>
        ICommand ViewCommand { get; }

        /// <summary>
        /// Description:    Handles the click event for the write button.
        /// </summary>
        ICommand WriteCommand { get; }

        /// <summary>
        ///Stores the status of the reader.
        /// </summary>
        StatusBoxStatusName ReaderStatus { get; set; }

        /// <summary>
        ///Fires when management has loaded all customers onto the welcome page.
        /// </summary>
        void WelcomePageLoaded();
    }
}
