using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalnovel.WPF.Core.DesignPattern;
using Jalnovel.WPF.Core.ViewModels;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.RFID.Driver;
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.Apps.OperatorIdCardManager.Models;
using Serilog;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <inheritdoc cref="IViewCardViewModel" />
    public class ViewCardViewModel : ViewModelBase, IViewCardViewModel, IDisposable
    {
        private readonly ICardReaderContext _cardReaderContext;
        private readonly IPageManager _pageManager;
        private readonly IApiManager _apiManager;
        private readonly ILogger _logger;
        private StatusBoxStatusName cardStatus;
        private string cardId;
        private CardTypeName cardType;
        private Visibility allocatedToVisibility;
        private string allocatedTo;

        private CardTypeName currentCardType;
        private string eav;
        private string elv;
        private CSCSCard cscsCard = new CSCSCard();

        /// <summary>
        /// Replaced with a new model each time a card is read in ReadLegacyCardOperator.
        /// </summary>
        private JalnovelCard jalnovelCard = new JalnovelCard();

        /// <summary>
        /// Create an instance of the ViewCardViewModel
        /// </summary>
        /// <param name="pageManager">The page manager</param>
        /// <param name="cardReaderContext">The card reader context. Provides monitoring card insertion/removal events and card interaction methods</param>
        /// <param name="apiManager">The api manager. Provides access to the api service</param>
        /// <param name="logger">The application logger</param>
        public ViewCardViewModel(IPageManager pageManager, ICardReaderContext cardReaderContext,
            IApiManager apiManager, ILogger logger)
        {
            _cardReaderContext = cardReaderContext ?? throw new ArgumentNullException(nameof(cardReaderContext));
            _pageManager = pageManager ?? throw new ArgumentNullException(nameof(pageManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _apiManager = apiManager ?? throw new ArgumentNullException(nameof(apiManager));
            // The allocation row stays hidden until an operator is found for the card.
            allocatedToVisibility = Visibility.Collapsed;
        }

        /// <inheritdoc cref="IViewCardViewModel.AllocatedTo" />
        public string AllocatedTo
        {
            get => allocatedTo;
            set
            {
                allocatedTo = value;
                OnPropertyChanged(nameof(AllocatedTo));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.AllocatedToVisibility" />
        public Visibility AllocatedToVisibility
        {
            get => allocatedToVisibility;
            set
            {
                allocatedToVisibility = value;
                OnPropertyChanged(nameof(AllocatedToVisibility));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.CardStatus" />
        public StatusBoxStatusName CardStatus
        {
            get => cardStatus;
            set
            {
                cardStatus = value;
                OnPropertyChanged(nameof(CardStatus));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.CardId" />
        public string CardId
        {
            get => cardId;
            set
            {
                cardId = value;
                OnPropertyChanged(nameof(CardId));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.CardType" />
        public CardTypeName CardType
        {
            get => cardType;
            set
            {
                cardType = value;
                OnPropertyChanged(nameof(CardType));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.EAV" />
        public string EAV
        {
            get => eav;
            set
            {
                eav = value;
                OnPropertyChanged(nameof(EAV));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.ELV" />
        public string ELV
        {
            get => elv;
            set
            {
                elv = value;
                OnPropertyChanged(nameof(ELV));
            }
        }

        /// <inheritdoc cref="IViewCardViewModel.CancelCommand" />
        public ICommand CancelCommand => new DelegateCommand(Cancel);

        /// <inheritdoc cref="IViewCardViewModel.RefreshCommand" />
        public ICommand RefreshCommand => new DelegateCommand(Refresh);

        /// <inheritdoc cref="IDisposable.Dispose" />
        public void Dispose()
        {
            _cardReaderContext.CardChanged -= CardStatusContext_CardChanged;
        }

        /// <inheritdoc cref="IViewCardViewModel.Loaded" />
        public void Loaded()
        {
            _cardReaderContext.CardChanged += CardStatusContext_CardChanged;
            // Refresh reads straight away so that a card already on the reader is shown on load.
            Refresh();
        }

        /// <summary>
        /// Card Status context change handler
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event data.</param>
        private void CardStatusContext_CardChanged(object sender, EventArgs e)
        {
            // Card change events come from the reader's thread, so Refresh is queued onto the UI
            // dispatcher.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(Refresh));
        }

        /// <summary>
        /// Refresh the status of the page
        /// </summary>
        private void Refresh()
        {
            CardStatus = _cardReaderContext.CardDetected
                ? StatusBoxStatusName.Amber
                : StatusBoxStatusName.Green;

            if (CardStatus == StatusBoxStatusName.Green)
            {
                // CardId goes back to null so the next card is handled by the first-read branch
                // below.
                CardId = null;
                CardType = CardTypeName.None;
                AllocatedToVisibility = Visibility.Collapsed;
                AllocatedTo = string.Empty;
                EAV = string.Empty;
                ELV = string.Empty;

                return;
            }

            // if there's no Uid persisted and uids from the card reader
            if (CardId == null && !string.IsNullOrEmpty(_cardReaderContext.CardUID))
            {
                CardId = _cardReaderContext.CardUID;
                CardType = ReadCardType();
                FindAssignedOperator(CardId);
                return;
            }

            // If there's been a change, persist the UID and fill the card data
            if (CardId != _cardReaderContext.CardUID)
            {
                CardId = _cardReaderContext.CardUID;
                CardType = ReadCardType();
                FindAssignedOperator(CardId);
            }
        }

        /// <summary>
        /// If a readable card is detected, try to find it in the Custom Card Id field
        /// If it is not found, check for the legacy card format
        /// </summary>
        /// <param name="customCardId">The card id to search with</param>
        private void FindAssignedOperator(string customCardId)
        {
            // The lookup by custom card id comes first and needs no read of the card's data.
            // Operators with a null CustomCardId are skipped, so a null CardId cannot match them.
            var foundOperator = _apiManager.AllOperators
                .Where(x => x.CustomCardId == CardId && x.CustomCardId != null).FirstOrDefault();

            if (foundOperator is not null)
            {
                AllocatedToVisibility = Visibility.Visible;
                AllocatedTo = foundOperator.FirstName + " " + foundOperator.LastName;
                EAV = foundOperator.EavLevel.ToString();
                ELV = foundOperator.ElvLevel.ToString();
                return;
            }

            // The card's data is read only when no operator has this UID as its custom card id.
            var readCardOperator = ReadLegacyCardOperator();
            // The fields are cleared first, so a card with no readable operator, or whose operator
            // id is not in AllOperators, ends up with the row hidden rather than showing stale
            // values.
            AllocatedToVisibility = Visibility.Collapsed;
            AllocatedTo = string.Empty;
            EAV = string.Empty;
            ELV = string.Empty;

            // Custom Card Id was not found, attempt to read the card and check for operator
            if (readCardOperator is not null)
            {
                // fill the operator name and details
                var opDetails = _apiManager.AllOperators
                    .Where(x => x.OperatorId == readCardOperator.OperatorId).SingleOrDefault();

                if (opDetails is not null)
                {
                    AllocatedToVisibility = Visibility.Visible;
                    // The name shown comes from the card, while the levels come from the API
                    // record.
                    AllocatedTo = readCardOperator.Name;
                    EAV = opDetails.EavLevel.ToString();
                    ELV = opDetails.ElvLevel.ToString();
                }
            }
        }

        /// <summary>
        /// Read the card type from the card only.
        /// </summary>        
        /// <returns>CardTypeName</returns>
        private CardTypeName ReadCardType()
        {
            // Polling is stopped while the type is read, and restarted after any error dialog has
            // been closed.
            _cardReaderContext.KillTask();
            var cardType = CardTypeName.None;

            MessageWindow errorMessageWindow = null;

            // The transaction is disposed both here and in finally, so Dispose is called twice.
            using var cardTransaction = new CardReaderTransaction(_cardReaderContext);
            try
            {
                if (_cardReaderContext.CardDetected)
                {
                    cardType = _cardReaderContext.CardType;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("An exception has occurred attempting to read a card:");
                _logger.Error(ex.ToString());
                errorMessageWindow = new MessageWindow(
                    "ERROR",
                    "Error reading the card",
                    ex.Message,
                    MessageType.Error);
            }
            finally
            {
                cardTransaction.Dispose();
            }

            // After a read error this returns None.
            errorMessageWindow?.ShowDialog();
            _cardReaderContext.StartTask();
            return cardType;
        }

        /// <summary>
        /// Class used to contain the operator details for a card
        /// </summary>
        private class OperatorDetail
        {
            public string Name { get; set; }
            public string OperatorId { get; set; }
        }

        /// <summary>
        /// Connect to the card and attempt to read operator data
        /// </summary>
        /// <returns></returns>
        private OperatorDetail ReadLegacyCardOperator()
        {
            OperatorDetail details = null;
            _cardReaderContext.KillTask();

            MessageWindow errorMessageWindow = null;

            // Like the other card reads, this stops polling and takes a transaction. Any exception
            // is shown in a modal dialog and null is returned.
            using var cardTransaction = new CardReaderTransaction(_cardReaderContext);
            try
            {
                if (_cardReaderContext.CardDetected)
                {
                    currentCardType = _cardReaderContext.CardType;
                    if (_cardReaderContext.CardType == CardTypeName.Cscs)
                    {
                        cscsCard = new CSCSCard();
                        cscsCard.Fill(_cardReaderContext);
                        // The Any check ensures that GetCscsWrittenCustomerOperator finds an
                        // operator, so op is not null below.
                        if (ValidateWrittenOperatorCustomerCscsCard(cscsCard.Operators))
                        {
                            var op = GetCscsWrittenCustomerOperator(cscsCard.Operators);
                            details = new OperatorDetail();
                            details.Name = cscsCard.FirstName + " " + cscsCard.LastName;
                            details.OperatorId = op.OperatorId;
                        }
                    }
                    else if (_cardReaderContext.CardType == CardTypeName.Mifare
                             || _cardReaderContext.CardType == CardTypeName.Desfire)
                    {
                        jalnovelCard = new JalnovelCard();
                        jalnovelCard.Fill(_cardReaderContext);
                        // The single slot on a Mifare or Desfire card must belong to the signed-in
                        // customer.
                        if (ValidateWrittenOperatorCustomer(new List<MifareOperator>
                                { jalnovelCard.Operator1 }))
                        {
                            details = new OperatorDetail();
                            details.Name = jalnovelCard.FirstName + " " + jalnovelCard.LastName;
                            details.OperatorId = jalnovelCard.Operator1.OperatorId;
                        }
                    }
                }
                else
                {
                    currentCardType = CardTypeName.None;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("An exception has occurred:");
                _logger.Error(ex.ToString());
                errorMessageWindow = new MessageWindow(
                    "ERROR",
                    "Error reading the card",
                    ex.Message,
                    MessageType.Error);
            }
            finally
            {
                cardTransaction.Dispose();
            }

            errorMessageWindow?.ShowDialog();
            _cardReaderContext.StartTask();
            return details;
        }

        /// <summary>
        /// Check for the existence of an Operator for the Customer on a Jalnovel card
        /// </summary>
        /// <param name="cardOperators">The Jalnovel card operator list</param>
        /// <returns>True if a result is found, otherwise false</returns>
        private bool ValidateWrittenOperatorCustomer(List<MifareOperator> cardOperators)
        {
            // All is used here but Any is used for CSCS cards. For this one-element list the two
            // give the same result, but All returns true for an empty list.
            return cardOperators.All(co => co.CustomerId == _apiManager.CustomerID);
        }

        /// <summary>
        /// Check for the existence of an Operator for the Customer on an CSCS card
        /// </summary>
        /// <param name="cardOperators">The CSCS card operator list</param>
        /// <returns>True if a result is found, otherwise false</returns>
        private bool ValidateWrittenOperatorCustomerCscsCard(List<MifareOperator> cardOperators)
        {
            return cardOperators.Any(co => co.CustomerId == _apiManager.CustomerID);
        }

        /// <summary>
        /// Get the CSCS operator of the current customer
        /// </summary>
        /// <param name="cardOperators">The card operator list</param>
        /// <returns>The operator for the current customer or null if not found</returns>
        private MifareOperator GetCscsWrittenCustomerOperator(List<MifareOperator> cardOperators)
        {
            foreach (var op in cardOperators)
            {
                // Returns the first match, which is the same operator that UpdateCardViewModel
                // picks with First.
                if (op.CustomerId == _apiManager.CustomerID)
                    return op;
            }

            return null;
        }

        /// <summary>
        /// Cancel the view operation. Unregisters the card coming and going event handler
        /// so that it's only interested in the view screen while it's on display
        /// </summary>
        private void Cancel()
        {
            _cardReaderContext.CardChanged -= CardStatusContext_CardChanged;
            _pageManager.ShowWelcomePage();
        }
    }
}
