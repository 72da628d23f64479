using System.Windows.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <summary>
    /// Use this for providing the ability to select a new page.
    /// </summary>
    public interface IPageManager
    {
        /// <summary>
        /// The control currently shown in the main window; each Show method replaces it, and only
        /// one page is visible at a time.
        /// </summary>
        UserControl CurrentControl { get; set; }

        /// <summary>
        ///  Select the loader page
        /// </summary>
        void ShowLoaderPage();

        /// <summary>
        ///  Select the update card page
        /// </summary>
        void ShowUpdateCardPage();

        /// <summary>
        ///  Select the welcome page
        /// </summary>
        void ShowWelcomePage();

        /// <summary>
        ///  Select the write card page
        /// </summary>
        void ShowWriteCardPage();

        /// <summary>
        ///  Select the view card page
        /// </summary>
        void ShowViewCardPage();

        /// <summary>
        ///  Select the allocate card page.
        /// </summary>
        void ShowAllocateCardPage();
    }
}
