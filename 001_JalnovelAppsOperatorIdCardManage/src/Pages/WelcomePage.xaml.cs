using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using Serilog;
using System.Windows.Controls;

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
	}
}
