using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalnovel.WPF.Resources.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <summary>
    /// View model for the page that rewrites data on a card already read from the reader.
    /// </summary>
    public interface IUpdateCardViewModel
    {
        /// <summary>
        /// Reader or card state shown in the status box on this page.
        /// </summary>
        StatusBoxStatusName CardStatus { get; set; }

        /// <summary>
        /// Visibility pairs switch between showing the CSCS ID as text and as an editable text box.
        /// </summary>
        Visibility CscsIdVisibility { get; set; }

        Visibility CscsTextBoxVisibility { get; set; }

        string CscsId { get; set; }

        string DebugText { get; set; }

        /// <summary>
        /// EAV and ELV are held as strings as shown and edited on the page.
        /// </summary>
        string EAV { get; set; }

        string ELV { get; set; }

        /// <summary>
        /// Validation or write errors to show to the user; DebugText carries extra diagnostic
        /// output.
        /// </summary>
        string ErrorsText { get; set; }

        string FirstName { get; set; }

        string LastName { get; set; }

        string OperatorId { get; set; }

        /// <summary>
        /// Controls whether the update button can be pressed.
        /// </summary>
        bool UpdateIsEnabled { get; set; }
        
        /// <summary>
        /// Description:    Handles the click event for the cancel button.
        /// </summary>
        ICommand CancelCommand { get; }

        /// <summary>
        /// Description:    Handles the refresh event for the refresh button.
        /// </summary>
        ICommand RefreshCommand { get; }

        /// <summary>
        /// Description:    Handles the click event for the update button.
        /// </summary>
        ICommand UpdateCommand { get; }

        /// <summary>
        /// Description:    This is code that should run every time the page loads.
        /// </summary>
        void Loaded();
    }
}
