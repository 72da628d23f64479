using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Security.Models;
using Jalnovel.WPF.Service.Api;
using Jalnovel.WPF.Service.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Jalnovel.Apps.OperatorIdCardManager.Service
{
	/// <summary>
	/// A service that interacts with the Web API
	/// </summary>
	public class ApiManager: IApiManager
	{
		/// <summary>
		/// Stores a reference to the logger object.
		/// </summary>
		private ILogger _logger;
		/// <summary>
		/// Master copy of the loaded operators; OperatorList only ever shows this list or a
		/// filtered subset of it, so filtering never needs another API call.
		/// </summary>
		List<Operator> _operatorModels;
		public event EventHandler CustomerSelectionChangedEvent;
		public event EventHandler OperatorsInitialized;

		public ApiManager(ILogger logger)
		{
			_logger = logger;
			ResellerList = new ObservableCollection<Reseller>();
			CustomerList = new ObservableCollection<Customer>();
			OperatorList = new ObservableCollection<Operator>();
			_operatorModels = new List<Operator>();
		}

		/// <summary>
		/// Gets or sets the id of the customer we will pull the operators for.
		/// </summary>
		public ushort CustomerID { get; set; }

		public ObservableCollection<Customer> CustomerList { get; set; }

		public ObservableCollection<Operator> OperatorList { get; set; }

		public int ResellerID { get; set; }

		public ObservableCollection<Reseller> ResellerList { get; set; }

		public string FilterText { get; set; }

		public List<Operator> AllOperators { get { return _operatorModels; } }

		/// <summary>
		/// Does nothing while no operators are loaded. A null or empty filter restores the full
		/// list; otherwise the match is a case-insensitive substring test on first name, last name
		/// or operator id.
		/// </summary>
		public void PopulateFilteredOperatorList(string filterText = null)
		{
			if(_operatorModels.Count > 0)
			{
				OperatorList.Clear();
				if(!String.IsNullOrEmpty(filterText))
				{ 			
					var filteredOperatorModels = new List<Operator>();
					if(!String.IsNullOrEmpty(filterText)) 
					{ 
						// Blank names are skipped, but OperatorId is used without a null check, so
						// every operator is expected to carry one.
						filteredOperatorModels = _operatorModels.Where(x => (!String.IsNullOrEmpty(x.FirstName) && x.FirstName.ToLower().Contains(filterText.ToLower())) || (!String.IsNullOrEmpty(x.LastName) && x.LastName.ToLower().Contains(filterText.ToLower())) || x.OperatorId.ToLower().Contains(filterText.ToLower())).ToList();
					} 

					foreach(var operatorModel in filteredOperatorModels)
					{ 
						OperatorList.Add(operatorModel);
					} 			
				} 
				else
				{
					PopulateFullOperatorList();
				}
			}			
		}

		/// <summary>
		/// Initializes the list of all customers
		/// </summary>
		public async Task InitializeCustomersAsync()
		{
			CustomerList.Clear();
			// With resellers loaded but the placeholder (id 0) still selected, the customer list
			// stays empty. When no resellers were loaded at all, every customer visible to the
			// token is fetched instead.
			if(ResellerList.Count > 0 && ResellerID == 0 )
			{
				return;
			}

			// Populate the CustomerList.
			try
			{
				List<Customer> apiModels;
				if(ResellerID > 0)
				{
					apiModels = await CustomersApi.GetByResellerAsync(Identity.AccessToken, ResellerID);
				}
				else
				{
					apiModels = await CustomersApi.GetAsync(Identity.AccessToken);
				}
				
				// The list is sorted by name before any placeholder is inserted, so the
				// placeholder always ends up first.
				foreach (Customer model in apiModels.OrderBy(c => c.Name))
				{
					CustomerList.Add(model);
				}
			}
			catch (HttpRequestException ex)
			{
				string message = ex.Message;
				if (ex.InnerException != null)
				{
					message += " - " + ex.InnerException.Message;
				}

				// Log the error message.
				_logger.Error("An HttpRequestException exception has occurred:");
				_logger.Error(ex.ToString());

				MessageWindow errorWin = new MessageWindow("Error", "There was a problem retrieving the Customer information", message, MessageType.Error);
				errorWin.Show();
			}

			// Automatically select the customer if there is only one.
			if (CustomerList.Count == 1)
			{
				//select the first customer id
				CustomerID = CustomerList.First().CustomerId;
			}
			else
			{
				//Insert Select message if more than one item found
				if (CustomerList.Count > 0)
				{
					// The placeholder uses id 0, which InitializeOperatorsAsync treats as "no
					// customer selected".
					CustomerList.Insert(0, new Customer() { CustomerId = 0, Name = "Select customer" });
				}
				// Also resets the selection when the list is empty, for example after the fetch
				// above failed.
				CustomerID = 0;    //Set default to 0;  
			}


			// Initialise the operators list.
			await InitializeOperatorsAsync();
		}

		/// <summary>
		/// Initializes the list of Operators
		/// </summary>
		public async Task InitializeOperatorsAsync()
		{
			// Clear the list of Operators.
			OperatorList.Clear();
			// Both lists are cleared first so a failed or skipped load never leaves the previous
			// customer's operators on screen.
			_operatorModels.Clear();

			if (CustomerID != 0)
			{
				// Populate the OperatorList.
				bool faulted = false;

				try
				{
					// Get all the Operators from the API.
					IEnumerable<Operator> apiModels = await OperatorsApi.GetAsync(Identity.AccessToken, CustomerID);

					// Populate the OperatorList.
					foreach (Operator model in apiModels.OrderBy(o => o.FirstName))
					{
						_operatorModels.Add(model);
					}

					PopulateFullOperatorList();
				}
				catch (HttpRequestException ex)
				{
					string message = ex.Message;
					if (ex.InnerException != null)
					{
						message += " - " + ex.InnerException.Message;
					}

					// Log the error message.
					_logger.Error("An HttpRequestException exception has occurred:");
					_logger.Error(ex.ToString());

					MessageWindow errorWin = new MessageWindow("Error", "There was a problem retrieving the Operator information", message, MessageType.Error);
					errorWin.Show();
					faulted = true;
				}

				// The "no operators" message only appears after a successful call; a failed call
				// has already shown its own error.
				if (!faulted && OperatorList.Count == 0)
				{
					MessageWindow errorWin = new MessageWindow("Error", "There are no Operators available", string.Empty, MessageType.Error);
					errorWin.Show();
				}

				// Raised on every path, including failure, so listeners always learn whether a
				// customer is selected.
				OperatorsInitialized?.Invoke(this, new ApiUpdateEventArgs { CustomerSelected = true });
			}
			else
			{
				OperatorsInitialized?.Invoke(this, new ApiUpdateEventArgs { CustomerSelected = false }); 
			}		
		}

		/// <summary>
		/// Fetch the list of all resellers that the user has permission to use.
		/// </summary>
		public async Task InitializeResellersAsync()
		{
			// Only HttpRequestException from the fetch is handled inline; any other exception,
			// including one while filling the list, falls to the outer catch. Both paths still go
			// on to load customers.
			ResellerList.Clear();
			try
			{
				// Get all the Resellers from the API.
				var apiModels = new List<Reseller>();
				var failed = false;
				try
				{
					apiModels = await ResellersApi.GetAsync(Identity.AccessToken);
				}
				catch(HttpRequestException ex)
				{
					_logger.Error(string.Format("An HttpRequestException exception has occurred fetching Resellers: {0}", ex));
					string message = ex.Message;
					if (ex.InnerException != null)
					{
						message += " - " + ex.InnerException.Message;
					}
					MessageWindow errorWin = new MessageWindow("Error", "There was a problem retrieving the Resellers information", message, MessageType.Error);
					errorWin.Show();
					// With the reseller list empty, InitializeCustomersAsync will then fall back
					// to fetching all customers.
					ResellerID = 0;
					failed = true;
				}
				if (!failed)
				{
					// Populate the ResellerList.
					foreach (var model in apiModels.OrderBy(r => r.Name))
					{
						ResellerList.Add(model);
					}

					// Automatically select the Reseller if there is only one, or insert the placeholder if there are multiple.
					if (ResellerList.Count == 1)
					{
						// Select the one that is available to the user.
						ResellerID = ResellerList.First().ResellerId;
					}
					else if (ResellerList.Count > 1)
					{
						// Insert Select message if more than one item found.
						ResellerList.Insert(0, new Reseller() { ResellerId = 0, Name = "Select reseller " });
					}
				}
			}
			catch (Exception ex)
			{
				// Log the exception.
				_logger.Error(string.Format("An exception has occurred fetching Resellers: {0}", ex));

				// Tell the user.
				MessageWindow errorWin = new MessageWindow("Unexpected Error", "Unable to retrieve your Reseller information", string.Empty, MessageType.Error);
				errorWin.Show();
			}

			// Loading runs as a chain: resellers, then customers, then operators.
			await InitializeCustomersAsync();
		}

		/// <summary>
		/// Attempts to assign the specified custom card ID to the specified Operator.
		/// </summary>
		/// <param name="operatorExternalId">The external ID of the operator to assign the custom card ID to.</param>
		/// <param name="customCardId">The custom card ID to assign to the operator.</param>
		/// <returns>True, if the card has been assigned to the operator, false otherwise.</returns>
		public async Task<bool> AllocateCustomCardToOperatorAsync(string operatorExternalId, string customCardId)
		{
			// The card is allocated under the current CustomerID, so a customer must be selected
			// first.
			var response = await OperatorsApi.AllocateCustomCardToOperator(Identity.AccessToken, CustomerID, operatorExternalId, customCardId);

			// A 409 means the card is taken; it gets its own message and no log entry, and the
			// method returns false.
			if (response.StatusCode == HttpStatusCode.Conflict)
			{
				// The tag has already been assigned to another operator.
				MessageWindow errorWin = new MessageWindow("Assignment Error", $"The card {customCardId} has already been assigned to another operator", string.Empty, MessageType.Error);
				errorWin.Show();
			}
			else if (response.StatusCode != HttpStatusCode.OK)
			{
				string error = await response.Content.ReadAsStringAsync();
				_logger.Error(string.Format("An exception has occurred while trying to assign a custom card to an operator: {0}, {1}", response.StatusCode, error));
				MessageWindow errorWin = new MessageWindow("Unexpected Error", "The card could not be assigned", string.Empty, MessageType.Error);
				errorWin.Show();
			}

			// If the tag has been assigned, return true.
			return (response.StatusCode == HttpStatusCode.OK);
		}

		/// <summary>
		/// Failures are only logged, never shown or rethrown, so this call cannot interrupt the
		/// user.
		/// </summary>
		public async Task LogAppUserVersionAsync()
		{
			try
			{
				Version appVersion = Assembly.GetEntryAssembly().GetName().Version;
				var appVersionString = string.Format("{0}.{1} {2}",
					appVersion.Major, appVersion.Minor, appVersion.Build);
				var response = await AppUserVersionApi.LogAppUserVersion(Identity.AccessToken, CustomerID, "CardManager", appVersionString);

				if (response.StatusCode != HttpStatusCode.OK)
				{
					string error = await response.Content.ReadAsStringAsync();
					_logger.Error(string.Format("An exception has occurred while trying to log the app version to Analytics: {0}, {1}", response.StatusCode, error)); 
				}
			}
			catch (Exception ex)
			{
				_logger.Error("An exception has occurred while trying to log the app version to Analytics: " + ex.Message);	
			}		
		}

		/// <summary>
		/// The customer name is only passed on when a customer is selected.
		/// </summary>
		public void RaiseCustomerSelectionChanged(bool customerSelected, string customerName = null)
		{
			if(customerSelected)
				CustomerSelectionChangedEvent?.Invoke(this, new ApiUpdateEventArgs { CustomerSelected = true, CustomerName = customerName });
			else
				CustomerSelectionChangedEvent?.Invoke(this, new ApiUpdateEventArgs { CustomerSelected = false });
		}

		#region Private Methods

		/// <summary>
		/// Clears first so a repeated call cannot duplicate entries.
		/// </summary>
		private void PopulateFullOperatorList()
		{
			OperatorList.Clear();
			foreach (var model in _operatorModels)
			{
				OperatorList.Add(model);
			}
		}

	#endregion
}
}
