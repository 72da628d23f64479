using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalnovel.WPF.Core.DesignPattern;
using Jalnovel.WPF.Core.ViewModels;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.RFID.Driver;
using Jalnovel.Apps.OperatorIdCardManager.Models;
using Serilog;
using Jalnovel.Apps.OperatorIdCardManager.Service;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <inheritdoc cref="IUpdateCardViewModel"/>
    internal class UpdateCardViewModel : ViewModelBase, IUpdateCardViewModel, IDisposable
    {
        private readonly ILogger _logger;
        private readonly IPageManager _pageManager;

        private readonly IApiManager _apiManager;
        private readonly ICardReaderContext _cardReaderContext;

        /// <summary>
        /// Incremented on every card status refresh and only read by the debug output, so it counts
        /// change events rather than distinct cards.
        /// </summary>
        private int cardChangeFired;

        private StatusBoxStatusName cardStatus = StatusBoxStatusName.Red;
        private string cscsId;
        private CardTypeName currentCardType;
        private string currentUID;

        private string debugText;
        private string eav;
        private string errorsText;
        private string elv;
        private string firstName;
        private string lastName;
        private MifareOperator mifareOperator;
        private string operatorId;

        /// <summary>
        /// Starts as an empty model so that the EAV and ELV setters and the debug output have an
        /// object to touch before any card has been read.
        /// </summary>
        private CSCSCard cscsCard = new CSCSCard();

        // Visibility to be initialised to Collapsed, otherwise the screen will be locked until the reader detects a card
        private Visibility cscsIdVisibility = Visibility.Collapsed;

        private Visibility cscsTextBoxVisibility = Visibility.Collapsed;
        private JalnovelCard jalnovelCard = new JalnovelCard();
        private bool updateIsEnabled = true;

        /// <summary>
        /// Update ViewModel constructor
        /// </summary>
        /// <param name="pageManager">The application page manager</param>
        /// <param name="apiManager">The application api manager</param>
        /// <param name="cardReaderContext">The card reader context. Provides monitoring card insertion/removal events and card interaction methods</param>
        /// <param name="logger">The application logger.</param>
        public UpdateCardViewModel(IPageManager pageManager, IApiManager apiManager, ICardReaderContext cardReaderContext,
            ILogger logger)
        {
            _apiManager = apiManager ?? throw new ArgumentNullException(nameof(apiManager));

            _cardReaderContext = cardReaderContext
                                 ?? throw new ArgumentNullException(nameof(cardReaderContext));

            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _pageManager = pageManager ?? throw new ArgumentNullException(nameof(pageManager));
        }

        /// <inheritdoc cref="IUpdateCardViewModel.CardStatus"/>
        public StatusBoxStatusName CardStatus
        {
            get => cardStatus;
            set
            {
                cardStatus = value;
                OnPropertyChanged(nameof(CardStatus));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.CscsId"/>
        public string CscsId
        {
            get => cscsId;
            set
            {
                cscsId = value;
                OnPropertyChanged(nameof(CscsId));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.CscsIdVisibility"/>
        public Visibility CscsIdVisibility
        {
            get => cscsIdVisibility;
            set
            {
                cscsIdVisibility = value;
                OnPropertyChanged(nameof(CscsIdVisibility));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.CscsTextBoxVisibility"/>
        public Visibility CscsTextBoxVisibility
        {
            get => cscsTextBoxVisibility;
            set
            {
                cscsTextBoxVisibility = value;
                OnPropertyChanged(nameof(CscsTextBoxVisibility));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.DebugText"/>
        public string DebugText
        {
            get => debugText;
            set
            {
                debugText = value;
                OnPropertyChanged(nameof(DebugText));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.EAV"/>
        public string EAV
        {
            get => eav;
            set
            {
                eav = value;
                OnPropertyChanged(nameof(EAV));
                // The typed input is pushed straight into the model that Update later writes, so
                // what is on screen and what gets written stay in step. Text that does not parse
                // as a ushort (0 to 65535) is kept for display but leaves the model value as it
                // was, so ValuesAreValid must run before any write.
                switch (currentCardType)
                {
                    case CardTypeName.Mifare:
                    case CardTypeName.Desfire:
                        if (ushort.TryParse(value, out var resultR))
                            jalnovelCard.Operator1.EAV = resultR;
                        break;

                    // On a CSCS card mifareOperator is the operator that CardUIUpdateFromModel
                    // picked out of cscsCard.Operators for this customer, so this setter only
                    // works after a successful fill has set it.
                    case CardTypeName.Cscs:
                        if (ushort.TryParse(value, out var result))
                            mifareOperator.EAV = result;
                        break;
                }
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.ELV"/>
        public string ELV
        {
            get => elv;
            set
            {
                elv = value;
                OnPropertyChanged(nameof(ELV));
                // Follows the same rules as the EAV setter: unparseable text reaches the screen
                // but not the model.
                switch (currentCardType)
                {
                    case CardTypeName.Mifare:
                    case CardTypeName.Desfire:
                        if (ushort.TryParse(value, out var result))
                            jalnovelCard.Operator1.ELV = result;
                        break;

                    case CardTypeName.Cscs:
                        if (ushort.TryParse(value, out var resultC))
                            mifareOperator.ELV = resultC;
                        break;
                }
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.ErrorsText"/>
        public string ErrorsText
        {
            get => errorsText;
            set
            {
                errorsText = value;
                OnPropertyChanged(nameof(ErrorsText));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.FirstName"/>
        public string FirstName
        {
            get => firstName;
            set
            {
                firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.LastName"/>
        public string LastName
        {
            get => lastName;
            set
            {
                lastName = value;
                OnPropertyChanged(nameof(LastName));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.OperatorId"/>
        public string OperatorId
        {
            get => operatorId;
            set
            {
                operatorId = value;
                OnPropertyChanged(nameof(OperatorId));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.UpdateIsEnabled"/>
        public bool UpdateIsEnabled
        {
            get => updateIsEnabled;
            set
            {
                updateIsEnabled = value;
                OnPropertyChanged(nameof(UpdateIsEnabled));
            }
        }

        /// <inheritdoc cref="IUpdateCardViewModel.CancelCommand"/>
        public ICommand CancelCommand => new DelegateCommand(Cancel);

        /// <inheritdoc cref="IUpdateCardViewModel.RefreshCommand"/>
        public ICommand RefreshCommand => new DelegateCommand(Refresh);

        /// <inheritdoc cref="IUpdateCardViewModel.UpdateCommand"/>
        public ICommand UpdateCommand => new DelegateCommand(Update);

        /// <inheritdoc cref="IDisposable.Dispose" />
        public void Dispose()
        {
            _cardReaderContext.CardChanged -= CardStatusContext_CardChanged;
            // The models are dropped after unsubscribing, so a change event that is already queued
            // on the dispatcher can still run UpdateCardStatusBox after disposal.
            cscsCard = null;
            jalnovelCard = null;
        }

        /// <inheritdoc cref="IUpdateCardViewModel.Loaded" />
        public void Loaded()
        {
            _cardReaderContext.CardChanged += CardStatusContext_CardChanged;
            // Runs once straight away so that a card already lying on the reader is read without
            // waiting for a change event.
            UpdateCardStatusBox();
        }

        /// <summary>
        /// Cancel the update operation. Unregisters the card coming and going event handler
        /// so that it's only interested in the update screen while it's on display
        /// </summary>
        private void Cancel()
        {
            _cardReaderContext.CardChanged -= CardStatusContext_CardChanged;
            _pageManager.ShowWelcomePage();
        }

        /// <summary>
        /// Card Status context change handler
        /// </summary>
        /// <param name="sender">The object raising the event.</param>
        /// <param name="e">The event data.</param>
        private void CardStatusContext_CardChanged(object sender, EventArgs e)
        {
            // The reader raises CardChanged off the UI thread, so the work is queued onto the
            // dispatcher before any bound property is touched.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(UpdateCardStatusBox));
        }

        /// <summary>
        /// Card to UI model. Refreshes the UI input fields from the card, loaded into the intermediate model
        /// This can be called from a manual refresh
        /// </summary>
        private void CardUIUpdateFromModel()
        {
            MifareOperator myOperator = null;

            switch (currentCardType)
            {
                case CardTypeName.Mifare:
                case CardTypeName.Desfire:

                    // Mifare and Desfire cards hold a single operator slot, and it is used without
                    // any check on its customer; TryCardUIUpdateFromModel checks it before this
                    // method is called.
                    myOperator = jalnovelCard.Operator1;
                    FirstName = jalnovelCard.FirstName;
                    LastName = jalnovelCard.LastName;
                    break;

                case CardTypeName.Cscs:

                    // there may be more than one operator, although that is highly unlikely
                    myOperator = cscsCard.Operators.First(o => o.CustomerId == _apiManager.CustomerID);

                    FirstName = cscsCard.FirstName;
                    LastName = cscsCard.LastName;
                    CscsId = cscsCard.CscsId.ToString();
                    break;
            }

            // Must be set before EAV and ELV are assigned below, because for a CSCS card their
            // setters write into mifareOperator.
            mifareOperator = myOperator;
            OperatorId = mifareOperator.OperatorId;
            EAV = mifareOperator.EAV.ToString();
            ELV = mifareOperator.ELV.ToString();
        }

        /// <summary>
        /// Clear UI Properties
        /// </summary>
        private void ClearProperties()
        {
            // Setting EAV and ELV to empty does not change the card models, because an empty
            // string fails ushort.TryParse in their setters.
            FirstName = string.Empty;
            LastName = string.Empty;
            CscsId = string.Empty;
            OperatorId = string.Empty;
            EAV = string.Empty;
            ELV = string.Empty;
        }

        /// <summary>
        /// Read the card and create the intermediate model from the card data.
        /// </summary>
        private void FillCard()
        {
            // The background card polling task is stopped for the whole read so it cannot use the
            // reader at the same time; it is restarted only after any error dialog has closed.
            _cardReaderContext.KillTask();

            MessageWindow errorMessageWindow = null;
            CscsIdVisibility = Visibility.Collapsed;
            CscsTextBoxVisibility = Visibility.Collapsed;

            // The transaction is disposed both by the using declaration and by the finally block,
            // so CardReaderTransaction.Dispose runs twice on every path.
            using var cardTransaction = new CardReaderTransaction(_cardReaderContext);
            try
            {
                // A card type other than Cscs, Mifare, Desfire or Unknown falls through with no
                // message, and UpdateIsEnabled keeps its previous value.
                if (_cardReaderContext.CardDetected)
                {
                    currentCardType = _cardReaderContext.CardType;
                    if (_cardReaderContext.CardType == CardTypeName.Cscs)
                    {
                        // A new model is made, and filled, for each read so that nothing from a
                        // previously presented card carries over; it keeps the API manager that
                        // Update needs for the current customer.
                        cscsCard = new CSCSCard(_apiManager, _cardReaderContext);
                        CscsIdVisibility = Visibility.Visible;
                        CscsTextBoxVisibility = Visibility.Visible;
                        UpdateIsEnabled = true;
                        // The CSCS visibility fields are set before validation, so the CSCS id
                        // fields stay visible even when validation then rejects the card.
                        errorMessageWindow = TryCardUIUpdateFromModel(cscsCard.Operators);
                    }
                    else if (_cardReaderContext.CardType == CardTypeName.Mifare
                             || _cardReaderContext.CardType == CardTypeName.Desfire)
                    {
                        jalnovelCard = new JalnovelCard();
                        jalnovelCard.Fill(_cardReaderContext);
                        UpdateIsEnabled = true;
                        errorMessageWindow = TryCardUIUpdateFromModel(new List<MifareOperator>
                            { jalnovelCard.Operator1 });
                    }
                    else if (_cardReaderContext.CardType == CardTypeName.Unknown)
                    {
                        // The card has not initialised yet so prevent entering eav/elv
                        UpdateIsEnabled = false;
                        errorMessageWindow = new MessageWindow("ERROR", "Empty Card",
                            "This card has not been initialised.", MessageType.Error);
                    }
                }
                else
                {
                    currentCardType = CardTypeName.None;
                    UpdateIsEnabled = false;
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

            // The dialog is modal and is shown after the transaction has ended, so the reader is
            // not held while the user reads the message.
            errorMessageWindow?.ShowDialog();
            _cardReaderContext.StartTask();
        }

        /// <summary>
        /// Validate the card operators and update the screen
        /// </summary>
        /// <param name="cardOperators">The operators to validate</param>
        /// <returns>A MessageWindow that is normally null, but contains an error if validations fail</returns>
        private MessageWindow TryCardUIUpdateFromModel(List<MifareOperator> cardOperators)
        {
            MessageWindow messageWindow = null;

            // The customer check comes first so a card from another company gets its own message.
            // The second check takes the customer's operator that CardUIUpdateFromModel shows, so
            // another customer's operator on the same card grants nothing. Ids are compared
            // ignoring case.
            if (cardOperators.Any(co => co.CustomerId == _apiManager.CustomerID))
            {
                var customerOperatorId = cardOperators.First(co => co.CustomerId == _apiManager.CustomerID).OperatorId;
                // ReSharper disable once SimplifyLinqExpressionUseAll
                if (_apiManager.OperatorList.Any(
                        ol => ol.OperatorId.Equals(customerOperatorId, StringComparison.InvariantCultureIgnoreCase)))
                {
                    CardUIUpdateFromModel();
                }
                else
                {
                    UpdateIsEnabled = false;
                    messageWindow = new MessageWindow("ERROR", "Card Read Error",
                        "You have not been granted permission to view this operator.", MessageType.Error);
                }
            }
            else
            {
                UpdateIsEnabled = false;
                messageWindow = new MessageWindow("ERROR", "Card Read Error",
                    "This card does not contain any Operator information for your company.", MessageType.Error);
            }
            return messageWindow;
        }

        /// <summary>
        /// Inform the user that a card has been written
        /// </summary>
        private void NotifyCardWriteSuccess()
        {
            var successMessageWindow =
                new MessageWindow("SUCCESS", "The card has been updated", string.Empty, MessageType.AllGood);
            // This window is non-modal, unlike the read error dialogs, so polling restarts without
            // waiting for the user.
            successMessageWindow.Show();
        }

        /// <summary>
        /// Refresh the status of the card and loaded model
        /// </summary>
        private void Refresh()
        {
            try
            {
                // FillCard handles read errors itself; this catch only sees failures from outside
                // its try block, such as in KillTask, StartTask or while showing the dialog.
                FillCard();
            }
            catch (Exception ex)
            {
                _logger.Error("An exception has occurred:");
                _logger.Error(ex.ToString());
                var errorMessageWindow = new MessageWindow(
                    "ERROR",
                    "Card Read Error",
                    ex.Message,
                    MessageType.Error);
                errorMessageWindow.Show();
            }
        }

        /// <summary>
        /// Update the card from the intermediate model
        /// </summary>
        private void Update()
        {
            // Validation runs before the polling task is stopped, so invalid input never touches
            // the reader.
            if (!ValuesAreValid()) return;

            _cardReaderContext.KillTask();
            using var cardTransaction = new CardReaderTransaction(_cardReaderContext);
            {
                try
                {
                    // When no card is detected nothing is written and no message is shown to the
                    // user.
                    if (_cardReaderContext.CardDetected)
                    {
                        // The type saved by the last FillCard decides which model gets written.
                        // The card now on the reader is not compared with it by UID.
                        if (currentCardType == CardTypeName.Mifare || currentCardType == CardTypeName.Desfire)
                        {
                            jalnovelCard.Update(_cardReaderContext);
                            NotifyCardWriteSuccess();
                        }
                        else if (currentCardType == CardTypeName.Cscs)
                        {
                            cscsCard.Update(_cardReaderContext);
                            NotifyCardWriteSuccess();
                        }
                        else
                        {
                            var errorMessageWindow = new MessageWindow(
                                "ERROR",
                                "Error updating the card",
                                "Unknown card type",
                                MessageType.Error);
                            errorMessageWindow.Show();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("An exception has occurred:");
                    _logger.Error(ex.ToString());
                    var errorMessageWindow = new MessageWindow(
                        "ERROR",
                        "Error updating the card",
                        ex.Message,
                        MessageType.Error);
                    errorMessageWindow.Show();
                }
                finally
                {
                    cardTransaction.Dispose();
                }
            }
            // Because this is outside the try block, polling restarts whether the write worked or
            // failed.
            _cardReaderContext.StartTask();
        }

        /// <summary>
        /// Update the card status box
        /// </summary>
        private void UpdateCardStatusBox()
        {
            cardChangeFired++;
            // Amber means a card is present and Green means no card. Clearing the fields on Green
            // leaves the current UID in place.
            CardStatus = _cardReaderContext.CardDetected ? StatusBoxStatusName.Amber : StatusBoxStatusName.Green;

            if (CardStatus == StatusBoxStatusName.Green) ClearProperties();

            // if there's no Uid persisted and uids from the card reader
            if (currentUID == null && !string.IsNullOrEmpty(_cardReaderContext.CardUID))
            {
                // persist the UID
                currentUID = _cardReaderContext.CardUID;
                // fill the card data
                FillCard();
                return;
            }

            // If there's been a change, persist the UID and fill the card data
            if (currentUID != _cardReaderContext.CardUID)
            {
                currentUID = _cardReaderContext.CardUID;
                FillCard();
            }
        }

        /// <summary>
        /// Check the values before using them.
        /// Writes error fields or crashes will result.
        /// </summary>
        /// <returns>True if all values are valid, false if not</returns>
        private bool ValuesAreValid()
        {
            var valuesAreValid = true;
            var errorText = string.Empty;

            // All checks run even after a failure, so every problem is reported together, one per
            // line, in ErrorsText.
            if (string.IsNullOrEmpty(EAV) || string.IsNullOrEmpty(ELV))
            {
                errorText += "Enter values for EAV and ELV\n";
                valuesAreValid = false;
            }

            ushort currentInputEAV = 0;
            ushort currentInputELV = 0;

            if (!ushort.TryParse(EAV, out currentInputEAV))
            {
                errorText += "EAV value is not in the correct format\n";
                valuesAreValid = false;
            }

            if (!ushort.TryParse(ELV, out currentInputELV))
            {
                errorText += "ELV value is not in the correct format\n";
                valuesAreValid = false;
            }

            // When parsing fails TryParse leaves both values at 0, so this check also fails and
            // adds a message. For example, with EAV "250" and ELV "200" this message appears,
            // while EAV "100" and ELV "400" passes.
            if (currentInputEAV >= currentInputELV)
            {
                errorText += "EAV must be less than ELV\n";
                valuesAreValid = false;
            }
            ErrorsText = errorText;
            return valuesAreValid;
        }

        /// <summary>
        /// Debug updating from MifareOperator
        /// </summary>
        [Conditional("DEBUG")]
        private void WriteDebug()
        {
            var sb = new StringBuilder();

            if(_cardReaderContext.CardDetected)
            {
                sb.AppendLine($"Card Type: {currentCardType}");
                sb.AppendLine($"Card UID: {_cardReaderContext.CardUID}");
                sb.AppendLine($"Current UID: {currentUID}");
                sb.AppendLine($"Card Changes: {cardChangeFired}");

                if (currentCardType == CardTypeName.Mifare)
                {
                    // Every non-Mifare type, including Desfire, gets the CSCS security check here.
                    sb.AppendLine($"Secured: {jalnovelCard.Sector0IsSecured(_cardReaderContext)}");
                }
                else
                    sb.AppendLine($"Secured: {cscsCard.CheckCardSecurity(_cardReaderContext)}");
                sb.AppendLine($"Time: {DateTime.Now.ToString()}");
            }

            DebugText = sb.ToString();
        }
    }
}
