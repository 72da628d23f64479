/*
 * Keeps the single page shown in the main window and switches it on request. Each Show method
 * resolves a page from the application container and assigns it to CurrentControl. That setter
 * disposes the outgoing page's view model and raises a change notification, so the bound view
 * swaps its content.
 */
using System;
using System.Windows.Controls;
using Jalnovel.Apps.OperatorIdCardManager.Pages;
using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using Jalnovel.WPF.Core.ViewModels;
using Jalnovel.WPF.Resources.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager
{
    public class PageManager : ViewModelBase, IPageManager
    {
        #region Fields

        private UserControl currentControl;

        #endregion

        #region Properties

        public UserControl CurrentControl
        {
            get
            { return currentControl; }
            set
            {
                // The page being replaced lets go of the reader's card events.
                (currentControl?.DataContext as IDisposable)?.Dispose();
                // Disposal happens before the field changes, while the outgoing page is still held
                // in currentControl; the new value may be null.
                currentControl = value;
                OnPropertyChanged(nameof(CurrentControl));
            }
        }

        #endregion

        public void ShowAllocateCardPage()
        {
            CurrentControl = App.Container.GetInstance<AllocatePage>();
        }

        public void ShowLoaderPage()
        {
            CurrentControl = App.Container.GetInstance<LoaderPage>();
        }

        public void ShowUpdateCardPage()
        {
            CurrentControl = App.Container.GetInstance<UpdateCardPage>();
        }

        public void ShowViewCardPage()
        {
            CurrentControl = App.Container.GetInstance<ViewCardPage>();
        }

        public void ShowWelcomePage()
        {
            CurrentControl = App.Container.GetInstance<WelcomePage>();
        }

        public void ShowWriteCardPage()
        {
            CurrentControl = App.Container.GetInstance<WriteCardPage>();
        }
    }
}
