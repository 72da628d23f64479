/*
 * Drives the start page: it mirrors the API manager's reseller and customer lists and selections,
 * shows whether a reader is connected, and routes the user to the view, update, write and allocate
 * pages. The constructor restores earlier reseller and customer choices from the IDs held by the
 * API manager, so those IDs are state shared with other pages. WelcomePageLoaded subscribes to the
 * reader's CardChanged event, and each path that leaves for another page unsubscribes first.
 * Changing reseller reloads customers, and changing customer reloads operators before the card
 * buttons are refreshed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.RFID.Driver;
using Jalnovel.WPF.Core.DesignPattern;
using Jalnovel.WPF.Core.ViewModels;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Service.Models;
using Customer = Jalnovel.WPF.Service.Models.Customer;
using Reseller = Jalnovel.WPF.Service.Models.Reseller;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    internal class WelcomeViewModel : ViewModelBase, IWelcomeViewModel
	{
		private readonly IApiManager _apiManager;
		private readonly ICardReaderContext _cardReaderContext;
		private readonly IPageManager _pageManager;
		private Customer customerListSelectedItem;
		/// <summary>
		/// Stays IDLE until WelcomePageLoaded reads the reader state for the first time.
		/// </summary>
		private StatusBoxStatusName readerStatus = StatusBoxStatusName.IDLE;
		private Reseller resellerListSelectedItem;
		private Visibility writeCardVisibility;
		private Visibility allocateCardVisibility;

		/// <summary>
		/// Selectors and buttons start hidden and the bind methods may reveal the selectors.
		/// Resellers are bound first because an unmatched reseller zeroes CustomerID, and
		/// BindCustomersList then looks for a customer with ID 0.
		/// </summary>
		public WelcomeViewModel(IPageManager pageManager, IApiManager apiManager, ICardReaderContext cardReaderContext)
        {
	        this._pageManager = pageManager ?? throw new ArgumentNullException(nameof(pageManager));
	        this._apiManager = apiManager ?? throw new ArgumentNullException(nameof(apiManager));
	        this._cardReaderContext = cardReaderContext ?? throw new ArgumentNullException(nameof(cardReaderContext));
            ResellerSelectorVisibility = Visibility.Collapsed;
            CustomerSelectorVisibility = Visibility.Collapsed;
            this.allocateCardVisibility = Visibility.Collapsed;
			this.writeCardVisibility = Visibility.Collapsed;
			this.BindResellerList();
            this.BindCustomersList();
        }
		/// <summary>
		/// Returns the API manager's collection itself, so reloads done through the manager show up
		/// here without a separate notification.
		/// </summary>
		public ObservableCollection<Customer> CustomerList => this._apiManager.CustomerList;

		public Customer CustomerListSelectedItem
		{
			get => this.customerListSelectedItem;
			set
			{
				// Setting the same value again skips both the ID write and the change
				// notification.
				if (this.customerListSelectedItem == value) return;

				this.customerListSelectedItem = value;
				// A cleared selection stores 0, which Write and Allocate treat as no company
				// chosen when there is more than one customer.
				this._apiManager.CustomerID = value?.CustomerId ?? 0;
				this.OnPropertyChanged(nameof(this.CustomerListSelectedItem));
			}
		}

		public Visibility WriteCardVisibility
		{
			get => this.writeCardVisibility;
			set
			{
				this.writeCardVisibility = value;
				this.OnPropertyChanged(nameof(this.WriteCardVisibility));
			}
		}

		public Visibility AllocateCardVisibility
		{
			get => this.allocateCardVisibility;
			set
			{
				this.allocateCardVisibility = value;
				this.OnPropertyChanged(nameof(this.AllocateCardVisibility));
			}
		}

		/// <summary>
		/// Raises no change notification, so a binding only sees the values set during
		/// construction.
		/// </summary>
		public Visibility CustomerSelectorVisibility { get; set; }

		public StatusBoxStatusName ReaderStatus
		{
			get =>  this.readerStatus;
			set
			{
				this.readerStatus = value;
				this.OnPropertyChanged(nameof(this.ReaderStatus));
			}
		}

		public ObservableCollection<Reseller> ResellerList => this._apiManager.ResellerList;

		public Reseller ResellerListSelectedItem
		{
			get => this.resellerListSelectedItem;
			set
			{
				if (this.resellerListSelectedItem == value) return;

				this.resellerListSelectedItem = value;
				this._apiManager.ResellerID = value?.ResellerId ?? 0;
				this.OnPropertyChanged(nameof(this.ResellerListSelectedItem));
			}
		}

		public Visibility ResellerSelectorVisibility { get; set; }

		/// <summary>
		/// Each read of a command property builds a new DelegateCommand.
		/// </summary>
		public ICommand CustomerSelectionChangedCommand =>new DelegateCommand(() => this.CustomerSelectionChanged());

		public ICommand ResellerSelectionChangedCommand => new DelegateCommand(() => this.ResellerSelectionChanged());

		public ICommand UpdateCommand => new DelegateCommand(() => this.Update());

		public ICommand WriteCommand => new DelegateCommand(() => this.Write());

		public ICommand ViewCommand => new DelegateCommand(() => this.View());

		public ICommand AllocateCommand => new DelegateCommand(() => this.Allocate());

		/// <summary>
		/// Calling this more than once without leaving the page adds the handler again, so each
		/// card change would update the status box twice.
		/// </summary>
		public void WelcomePageLoaded()
		{
			this._cardReaderContext.CardChanged += this.CardStatusContext_CardChanged;
			this.UpdateCardStatusBox();
			this.UpdateViewCardControls();
		}

		/// <summary>
		/// Any non-empty customer list shows the selector, unlike resellers, which need more than
		/// one entry.
		/// </summary>
		private void BindCustomersList()
		{
			//Bind the customers list if populated
			if (CustomerList.Count > 0)
			{
				// SingleOrDefault throws if two customers share the stored ID; with no match the
				// stale ID is cleared below.
				var matchCustomer = CustomerList.SingleOrDefault(c => c.CustomerId == this._apiManager.CustomerID);
				if (matchCustomer != null)
				{
					CustomerListSelectedItem = matchCustomer;
				}
				else
				{
					this._apiManager.CustomerID = 0;
					CustomerListSelectedItem = null;
				}
				CustomerSelectorVisibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// With zero or one reseller both selectors stay hidden here and the stored reseller ID is
		/// left untouched.
		/// </summary>
		private void BindResellerList()
		{
            //Bind the resellers list if populated
            if (this.ResellerList.Count > 1)
            {
                // Throws if two resellers share the stored ID.
                var matchReseller = this.ResellerList.SingleOrDefault(c => c.ResellerId == this._apiManager.ResellerID);
                if (matchReseller != null)
                {
                    this.ResellerListSelectedItem = matchReseller;
                }
                else
                {
                    // With no matching reseller, the reseller and company IDs are reset, because a
                    // company belongs to the reseller it was loaded under.
                    this._apiManager.ResellerID = 0;
                    this._apiManager.CustomerID = 0;
                    this.ResellerListSelectedItem = null;
                }

                this.ResellerSelectorVisibility = Visibility.Visible;
                // The customer selector is shown too, even when the customer list is still empty.
                this.CustomerSelectorVisibility = Visibility.Visible;
            }
        }

		/// <summary>
		/// Posts the update through the application dispatcher, so the ReaderStatus change reaches
		/// the view on the UI thread whichever thread raised the event.
		/// </summary>
		private void CardStatusContext_CardChanged(object sender, EventArgs e)
		{
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)this.UpdateCardStatusBox);
		}

		/// <summary>
		/// async void, so the command returns as soon as the await starts and the buttons are
		/// refreshed only after the operators are loaded.
		/// </summary>
		private async void CustomerSelectionChanged()
		{
			if (CustomerListSelectedItem != null)
			{
				this._apiManager.CustomerID = CustomerListSelectedItem.CustomerId;
				// Listeners get the selected company's name along with a true flag.
				this._apiManager.RaiseCustomerSelectionChanged(true, CustomerListSelectedItem.Name);
			}
			else
			{
				// A false flag with no name tells listeners that no company is selected.
				this._apiManager.RaiseCustomerSelectionChanged(false, null);
			}
			// Awaited, so the controls below are updated once the operator list has loaded.
			await this._apiManager.InitializeOperatorsAsync();
			this.UpdateViewCardControls();
		}

		/// <summary>
		/// The list is cleared in place so bound controls empty at once, and CustomerID is zeroed
		/// before the reload so an old company cannot stay selected under the new reseller.
		/// </summary>
		private async void ResellerSelectionChanged()
		{
            this.CustomerList.Clear();
            this._apiManager.CustomerID = 0;
            await this._apiManager.InitializeCustomersAsync();
			// Selects whichever customer matches CustomerID after the reload, or null when none
			// does.
			this.CustomerListSelectedItem = this._apiManager.CustomerList.SingleOrDefault(c => c.CustomerId == this._apiManager.CustomerID);
		}

		private void UpdateCardStatusBox()
		{
			// Reports whether a reader is present, not whether a card is on it; the action methods
			// check CardDetected separately.
			this.ReaderStatus = this._cardReaderContext.ReaderDetected ? StatusBoxStatusName.CONNECTED : StatusBoxStatusName.DISCONNECTED;
		}

		private void UpdateViewCardControls()
		{
			// Only a selected company shows the write and allocate buttons; clearing the selection
			// leaves the visibilities as they were.
			if (this.CustomerListSelectedItem != null)
			{
				this.AllocateCardVisibility = Visibility.Visible;
				this.WriteCardVisibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Needs a card on the reader; without one a warning opens without blocking and the page
		/// stays put.
		/// </summary>
		private void Update()
        {
			if (!this._cardReaderContext.CardDetected)
			{
				MessageWindow MsgWin = new MessageWindow("ERROR", "No card detected", string.Empty, MessageType.WARNING);

				//show the window
				MsgWin.Show();
				return;
			}

			// Unsubscribing before navigating stops this page from reacting to card changes while
			// another page is shown.
			this._cardReaderContext.CardChanged -= this.CardStatusContext_CardChanged;
			this._pageManager.ShowUpdateCardPage();
		}
		
		private void View()
        {
			if (!this._cardReaderContext.CardDetected)
			{
				MessageWindow MsgWin = new MessageWindow("ERROR", "No card detected", string.Empty, MessageType.WARNING);

				//show the window
				MsgWin.Show();
				return;
			}

            this._cardReaderContext.CardChanged -= this.CardStatusContext_CardChanged;
            this._pageManager.ShowViewCardPage();
		}

		/// <summary>
		/// A company is required only when there is more than one customer; with zero or one
		/// customer an ID of 0 passes on to the operator check.
		/// </summary>
		private void Write()
		{
			if (this._apiManager.CustomerList.Count > 1 && this._apiManager.CustomerID == 0)
			{
				MessageWindow MsgWin = new MessageWindow("ERROR", "Please select a company before writing a card", string.Empty, MessageType.WARNING);

				//show the window
				MsgWin.Show();
			}
			else
			{
				// Checks the current OperatorList, while Allocate checks AllOperators.
				if (this._apiManager.OperatorList.Count > 0)
				{
					this._cardReaderContext.CardChanged -= this.CardStatusContext_CardChanged;
					this._pageManager.ShowWriteCardPage();
				}
				else
				{
					MessageWindow MsgWin = new MessageWindow("ERROR", "No Operators have been received", string.Empty, MessageType.WARNING);

					//show the window
					MsgWin.Show();
				}
			}
		}

		private void Allocate()
		{
			// Same company rule as Write: it blocks only when more than one customer exists and
			// none is selected.
			if (this._apiManager.CustomerList.Count > 1 && this._apiManager.CustomerID == 0)
			{
				MessageWindow MsgWin = new MessageWindow("ERROR", "Please select a company before allocating a card", string.Empty, MessageType.WARNING);

				//show the window
				MsgWin.Show();
			}
			else
			{
				//Load the page if the operator list is populated
				if (this._apiManager.AllOperators.Count > 0)
				{
					// Unsubscribed before navigating, as in the other page-changing commands.
					this._cardReaderContext.CardChanged -= this.CardStatusContext_CardChanged;
					this._pageManager.ShowAllocateCardPage();
				}
				else
				{
					MessageWindow MsgWin = new MessageWindow("ERROR", "No Operators have been received", string.Empty, MessageType.WARNING);

					//show the window
					MsgWin.Show();
				}
			}
		}
    }
}
