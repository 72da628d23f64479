using System.ComponentModel;
using System.Windows.Input;
using Jalnovel.RFID.Driver;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Service.Models;
using System.Collections.ObjectModel;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <summary>
    /// View model for the page listing the customer's operators, from which a card is written or a
    /// custom card ID allocated to the selected operator.
    /// </summary>
    public interface IWriteCardViewModel
    {
        /// <summary>
        /// Binds the page to the operator list held by the API manager, typically after
        /// OperatorsInitialized has been raised.
        /// </summary>
        void BindOperators();

        /// <summary>
        /// Reader or card state shown in the status box on this page.
        /// </summary>
        StatusBoxStatusName CardStatus { get; set; }

        /// <summary>
        /// Description:    Stores the ID of the card.
        /// </summary>
        string CardId { get; set; }

        /// <summary>
        /// Description:    Stores the current selection of the view table.
        /// </summary>
        object GridSelectedItem { get; set; }

        /// <summary>
        /// Description:    This code should run when the page first loads.
        /// </summary>
        void Loaded();

        /// <summary>
        /// Description:    A list of operators retrieved from the API.
        /// </summary>
        ObservableCollection<Operator> OperatorList { get; }

        /// <summary>
        /// Description:    Handles the click event for the back button.
        /// </summary>
        ICommand BackCommand { get; }

        /// <summary>
        /// Description:    Handles the selection changed event for the view up grid.
        /// </summary>
        ICommand CurrentCellChangedCommand { get; }

        /// <summary>
        /// Description:    Handles the click event for the refresh button.
        /// </summary>
        ICommand RefreshCommand { get; }

        /// <summary>
        /// Description:    Handles the click event for the write button inside the WriteCardPage.
        /// </summary>
        ICommand WriteCardCommand { get; }

        /// <summary>
        /// Description:    A command for allocating custom card IDs to operators.
        /// </summary>
        ICommand AllocateCardCommand { get; }
    }
}
