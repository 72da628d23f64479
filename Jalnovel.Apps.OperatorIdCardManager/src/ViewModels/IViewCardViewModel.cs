using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalnovel.RFID.Driver;
using Jalnovel.WPF.Resources.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <summary>
    /// View model for the read-only page that shows what is stored on a presented card.
    /// </summary>
    public interface IViewCardViewModel
    {
        /// <summary>
        /// Reader or card state shown in the status box on this page.
        /// </summary>
        StatusBoxStatusName CardStatus { get; set; }

        /// <summary>
        /// Description:    Stores the ID of the card.
        /// </summary>
        string CardId { get; set; }

        /// <summary>
        /// Description:    Stores the type of card. Will be "Unknown" by default.
        /// </summary>
        CardTypeName CardType { get; set; }

        /// <summary>
        ///  Holds the external id of the operator that this card has been allocated to.
        /// </summary>
        string AllocatedTo { get; }

        /// <summary>
        /// Description:    Stores the Contractor Access Validity (EAV).
        /// </summary>
        string EAV { get; set; }

        /// <summary>
        /// Description:    Stores the Labourer Validity (ELV).
        /// </summary>
        string ELV { get; set; }

        /// <summary>
        ///  Determines whether to show the AllocatedTo label.
        /// </summary>
        Visibility AllocatedToVisibility { get; }

        /// <summary>
        /// Description:    Handles the click event for the cancel button.
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Description:    Handles the click event for the refresh button.
        /// </summary>
        ICommand RefreshCommand { get; }

        /// <summary>
        /// Description:    Determines which events should be enabled and which ones shouldn't depending on what the current state of the light is.
        /// </summary>
        void Loaded();
    }
}
