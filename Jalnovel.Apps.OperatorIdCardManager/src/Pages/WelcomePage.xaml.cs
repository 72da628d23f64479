using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using Serilog;
using System.Windows.Controls;
using System.Windows.Input;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage : UserControl
    {
		public WelcomePage(IWelcomeViewModel model)
		{
			// Bindings need the view model in place before InitializeComponent runs.
			this.DataContext = model;			
			InitializeComponent();
			// WelcomePageLoaded runs on every construction of this page.
			model.WelcomePageLoaded();
		}

		private void ResellerSelectorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			RunOnUserChange((ComboBox)sender, ((IWelcomeViewModel)DataContext).ResellerSelectionChangedCommand);
		}

		/// <summary>
		/// Runs for every change, the view model's own included: only this command shows the company.
		/// </summary>
		private void CustomerSelectorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			((IWelcomeViewModel)DataContext).CustomerSelectionChangedCommand.Execute(null);
		}

		/// <summary>
		/// Runs the command only for a selection the user made, not for one the view model set.
		/// </summary>
		private static void RunOnUserChange(ComboBox list, ICommand command)
		{
			if (list.IsDropDownOpen || list.IsKeyboardFocusWithin)
			{
				command.Execute(null);
			}
		}
	}
}
