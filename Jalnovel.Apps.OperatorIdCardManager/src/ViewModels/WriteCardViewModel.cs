/*
 * Backs the page that writes an operator record to a card, or links the card's UID to an operator
 * through the API. The rows come from the API manager's operator list, and the filter text is also
 * kept on the API manager, which the getter falls back to while the local field is null. Loaded
 * subscribes to CardChanged and Back unsubscribes; each card change updates the status, the card
 * ID and each row's enabled flag on the UI thread. Writing stops the reader's background task,
 * works inside a CardReaderTransaction, initialises a blank card when needed, picks the card
 * format from the detected type, and restarts the task afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalnovel.Apps.OperatorIdCardManager.Models;
using Jalnovel.Apps.OperatorIdCardManager.Pages;
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.RFID.Driver;
using Jalnovel.WPF.Core.DesignPattern;
using Jalnovel.WPF.Core.ViewModels;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Service.Models;
using Serilog;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    internal class WriteCardViewModel : ViewModelBase, IWriteCardViewModel
	{
		private readonly IApiManager _apiManager;
		private readonly ICardReaderContext _cardReaderContext;
		private readonly ILogger _logger;
		private readonly IPageManager _pageManager;
		private object gridSelectedItem;
		/// <summary>
		/// Starts as IDLE until Loaded reads the reader for the first time.
		/// </summary>
		private StatusBoxStatusName cardStatus;
		private string cardId;
		private string filterText;


		public WriteCardViewModel(IPageManager pageManager, IApiManager apiManager, ICardReaderContext cardReaderContext, ILogger logger)
        {
			this.cardStatus = StatusBoxStatusName.IDLE;
			this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this._pageManager = pageManager ?? throw new ArgumentNullException(nameof(pageManager));
			this._apiManager = apiManager ?? throw new ArgumentNullException(nameof(apiManager));
			this._cardReaderContext = cardReaderContext ?? throw new ArgumentNullException(nameof(cardReaderContext));
        }

		/// <summary>
		/// The same collection the API manager holds, so Refresh and card changes act on the rows
		/// shown in the grid.
		/// </summary>
		public ObservableCollection<Operator> OperatorList => this._apiManager.OperatorList;

		public StatusBoxStatusName CardStatus
		{
			get => this.cardStatus;
			set
			{
				this.cardStatus = value;
				this.OnPropertyChanged(nameof(this.CardStatus));
			}
		}

		public string CardId
		{
			get => this.cardId;
			set
			{
				this.cardId = value;
				this.OnPropertyChanged(nameof(this.CardId));
			}
		}
		/// <summary>
		/// The first read, or any read after null was set, fills the field from the API manager's
		/// stored text.
		/// </summary>
		public string FilterText
		{
			get
			{
				if (this.filterText == null)
				{
					this.filterText = this._apiManager.FilterText;
				}

				return this.filterText;
			}
			set
			{
				// An unchanged value skips storing it, the change notification and refiltering.
				if (this.filterText != value)
				{
					this.filterText = value;
					this._apiManager.FilterText = value;
					this.OnPropertyChanged(nameof(this.FilterText));
					this.OperatorFilterTextChanged();
				}
			}
		}

		/// <summary>
		/// Passes the field, which the FilterText setter has just updated.
		/// </summary>
		private void OperatorFilterTextChanged()
		{
			this._apiManager.PopulateFilteredOperatorList(this.filterText);
		}

		public object GridSelectedItem
		{
			get => this.gridSelectedItem;
			set
			{
				this.gridSelectedItem = value;
				this.OnPropertyChanged(nameof(this.GridSelectedItem));
			}
		}
		public ICommand BackCommand => new DelegateCommand(() => this.Back());

		public ICommand CurrentCellChangedCommand => new DelegateCommand(() => this.CurrentCellChanged());

		public ICommand RefreshCommand => new DelegateCommand(() => this.Refresh());

		public ICommand WriteCardCommand => new DelegateCommand(() => this.WriteCard());

		public ICommand AllocateCardCommand => new DelegateCommand(() => this.AllocateCard());

		/// <summary>
		/// Validates every row so that errors already in the loaded data show up at once.
		/// </summary>
		public void BindOperators()
		{
			foreach (Operator op in this.OperatorList)
			{
				op.Validate();
			}
		}

		/// <summary>
		/// Subscribes first, then validates, then reads the card so the enabled flags match the
		/// card on the reader when the page opens.
		/// </summary>
		public void Loaded()
		{
			this._cardReaderContext.CardChanged += this.CardStatusContext_CardChanged;
			this.BindOperators();
			this.UpdateCardStatusBox();
		}
		/// <summary>
		/// Unsubscribes before leaving so this view model stops reacting to card changes.
		/// </summary>
		private void Back()
		{
			this._cardReaderContext.CardChanged -= this.CardStatusContext_CardChanged;
			this._pageManager.ShowWelcomePage();
		}

		private void CardStatusContext_CardChanged(object sender, EventArgs e)
		{
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)this.UpdateCardStatusBox);
		}

		/// <summary>
		/// Revalidates only the selected row when the current cell moves; nothing happens without a
		/// selection.
		/// </summary>
		private void CurrentCellChanged()
		{
			var op = (Operator)this.gridSelectedItem;
			if (op != null)
			{
				op.Validate();
			}
		}

		/// <summary>
		/// async void: the rows are revalidated only after the reload finishes.
		/// </summary>
		private async void Refresh()
		{
			await this._apiManager.InitializeOperatorsAsync();
			this.BindOperators();
		}

		private void UpdateCardStatusBox()
		{
			this.CardStatus = this._cardReaderContext.CardDetected ? StatusBoxStatusName.CONNECTED : StatusBoxStatusName.DISCONNECTED;
			// CardId is null whenever no card is detected, which the branch below uses to disable
			// every row.
			this.CardId = this.CardStatus == StatusBoxStatusName.CONNECTED ? this._cardReaderContext.CardUID : null;

			if (this.CardId != null)
			{
				// Set the colours of the operators to indicate enabled/disabled (if a custom ID is assigned then disable)
				foreach (Operator op in this.OperatorList)
				{
					// A row is disabled when its custom card ID equals the card on the reader:
					// with card "04A1" present, the operator holding "04A1" is disabled and the
					// others are enabled.
					op.IsEnabled = this.CardId != op.CustomCardId;
				}
			}
			else
			{
				// With no card on the reader no row can be acted on, so all are disabled.
				foreach (Operator op in this.OperatorList)
				{
					op.IsEnabled = false;
				}
			}
		}

		private async void AllocateCard()
		{
			// With no grid row selected there is no operator to allocate the card to.
			var operatorRow = this.GridSelectedItem as Operator;
			// With no grid row selected there is no operator to allocate the card to.
			if (operatorRow == null) return;
			string warnMessage = $"Are you sure you want to assign card id {this.CardId} to operator {operatorRow.FirstName} {operatorRow.LastName}?";

			// Check to see if the card ID is already assigned so that the operator can be updated
			Operator existingAllocation = this.OperatorList.Where(x => x.CustomCardId == this.CardId).FirstOrDefault();
			if (existingAllocation != null)
				warnMessage += $" The card will be removed from its currently assigned operator";

			WriteMessageBox warn = new WriteMessageBox(warnMessage);
			warn.ShowDialog();

			// YesButtonClicked is static on WriteMessageBox and is read after the modal ShowDialog
			// has returned.
			if (WriteMessageBox.YesButtonClicked)
			{
				//Write the CardID to the operator
				if(string.IsNullOrEmpty(this.CardId))
				{
					// CardId can become empty while the dialog is open if the card is taken off
					// the reader.
					var msgWin = new MessageWindow("Allocation", "Unable to assign the card, was the card removed from the reader?" + Environment.NewLine + 
						"Ensure the card is placed on to the reader and try again", string.Empty, MessageType.INFORMATION);
					msgWin.Show();
				}
				else if(await this._apiManager.AllocateCustomCardToOperatorAsync(operatorRow.OperatorId, this.CardId))
				{
					// Local rows change only after the API reports success; a false result leaves
					// them unchanged and shows nothing.
					operatorRow.CustomCardId = this.CardId;
					string secondaryMessage = string.Empty;

					// Show the existing operator allocation has been removed
					if (existingAllocation != null)
					{
						secondaryMessage = " Before using the card to sign out HAVwear please ensure the Docking Station is power cycled.";
						// The earlier holder is cleared locally to match the move.
						existingAllocation.CustomCardId = null;
					}

					var msgWin = new MessageWindow("Allocation", $"The card {this.CardId} has been successfully assigned." + secondaryMessage, string.Empty, MessageType.INFORMATION);
					msgWin.Show();


				}
			}
		}

		/// <summary>
		/// Needs a selected row that passes validation; either failure returns before any
		/// confirmation or card access.
		/// </summary>
		private void WriteCard()
		{
			string message = string.Empty;
			var operatorRecord = this.GridSelectedItem as Operator;

			// If an operator is selected from the grid, do validation before attempting the write
			if(operatorRecord != null)
			{
				operatorRecord.Validate();
				if (operatorRecord.HasErrors)
				{
					var msgWin1 = new MessageWindow("ERROR", "Invalid data", 
						"Please check that EAV and ELV levels are correct, and that Operator first and last name are not greater than 16 characters", 
						MessageType.WARNING);
					msgWin1.Show();
					return;
				}
			}
			else
			{
				// With no grid row selected there is no record to write.
				return;
			}

			var warn = new WriteMessageBox(string.Format("Are you sure you want to write the record for {0} {1} on the card?", operatorRecord.FirstName, operatorRecord.LastName));
			warn.ShowDialog();

			if (WriteMessageBox.YesButtonClicked)
			{
				// The reader's background task is stopped for the write, and StartTask at the end
				// of this branch resumes it once the transaction is disposed.
				this._cardReaderContext.KillTask();
				using (CardReaderTransaction transaction = new CardReaderTransaction(this._cardReaderContext))
				{
					//Initialise the Jalnovel card
					if (this._cardReaderContext.CardDetected && this._cardReaderContext.CardType == CardTypeName.UNINITIALISED)
					{
						try
						{
							JalnovelCard jalnovelCard = new JalnovelCard();
							jalnovelCard.InitialiseCard(this._cardReaderContext);
							// Re-detects the type so the check below sees the card as initialised;
							// if initialising throws, the error is logged and shown and the check
							// below still runs.
							this._cardReaderContext.DetectCardType();
						}
						catch (Exception e)
						{
							this._logger.Error("An exception has occurred:");
							this._logger.Error(e.ToString());

							var msgWin = new MessageWindow("ERROR", "There was a problem initialising the card", e.Message, MessageType.WARNING);
							msgWin.Show();
						}
					}

					if (this._cardReaderContext.CardType == CardTypeName.JALNOVEL ||
						this._cardReaderContext.CardType == CardTypeName.MIFARE_CLASSIC ||
						this._cardReaderContext.CardType == CardTypeName.CSCS)
					{
						try
						{
							// Any exception from the write, including a missing card, is logged
							// and shown here instead of reaching the command.
							this.WriteOperatorInfo(operatorRecord);
							MessageWindow MsgWin = new MessageWindow("SUCCESS", "The card has been updated", string.Empty, MessageType.INFORMATION);
							MsgWin.Show();
							// Marks the row complete and disables it.
							operatorRecord.Content = "Complete";
							operatorRecord.IsEnabled = false;
						}
						catch (Exception e)
						{
							this._logger.Error("An exception has occurred:");
							this._logger.Error(e.ToString());

							var msgWin = new MessageWindow("ERROR", "There was a problem writing the card", e.Message, MessageType.WARNING);
							msgWin.Show();
						}
					}
					else
					{
						MessageWindow MsgWin = null;
						// NONE and any unlisted type report no card; NOT_READABLE and
						// UNINITIALISED report an uninitialised card.
						switch (this._cardReaderContext.CardType)
						{
							case CardTypeName.NONE:
							default:
								MsgWin = new MessageWindow("ERROR", "No card detected", string.Empty, MessageType.WARNING);
								break;
							case CardTypeName.NOT_READABLE:
							case CardTypeName.UNINITIALISED:
								MsgWin = new MessageWindow("ERROR", "The card has not been initialised", string.Empty, MessageType.WARNING);
								break;
						}

						//show the window
						MsgWin.Show();
					}
				}

				this._cardReaderContext.StartTask();
			}
		}

		/// <summary>
		/// Picks the card format from the detected type; MIFARE Classic and Jalnovel cards share
		/// one layout.
		/// </summary>
		private void WriteOperatorInfo(Operator operatorRecord)
		{
			// Without a card this throws an ApplicationException, which WriteCard catches and
			// shows.
			if (this._cardReaderContext.CardDetected)
			{
				try
				{
					switch (this._cardReaderContext.CardType)
					{
						case CardTypeName.MIFARE_CLASSIC:
						case CardTypeName.JALNOVEL:
							// MIFARE Classic and Jalnovel cards both take the record through
							// JalnovelCard.
							JalnovelCard jalnovelCard = new JalnovelCard(operatorRecord);
							jalnovelCard.Write(this._cardReaderContext);
							break;
						case CardTypeName.CSCS:
							// CSCS cards are updated through CSCSCard, which also receives the API
							// manager.
							CSCSCard cscsCard = new CSCSCard(this._apiManager, this._cardReaderContext);
							cscsCard.Update(this._cardReaderContext, operatorRecord);
							break;

						// These types write nothing and return normally; WriteCard only calls this
						// method for the three writable types.
						case CardTypeName.NONE:
							break;

						case CardTypeName.NOT_READABLE:
							break;

						case CardTypeName.UNINITIALISED:
							break;
					}
				}
				catch (Exception)
				{
					throw;
				}
			}
			else
			{
				throw new ApplicationException("No card detected");
			}
		}
	}
}
