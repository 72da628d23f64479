using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using System.Windows.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
    /// <summary>
    /// Interaction logic for WriteCardPage.xaml
    /// </summary>
    public partial class WriteCardPage : UserControl
	{
		public WriteCardPage(IWriteCardViewModel model)
		{
			this.DataContext = model;
			InitializeComponent();
			// Loaded is called after the view model has been attached and the controls built.
			model.Loaded();
		}
    }
}
