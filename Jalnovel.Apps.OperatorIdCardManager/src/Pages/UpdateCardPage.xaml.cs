/*
 * Shows the card update page, bound to the view model passed to its constructor.
 */
using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using System.Windows.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
    /// <summary>
    /// Interaction logic for UpdateCardPage.xaml
    /// </summary>
    public partial class UpdateCardPage : UserControl
	{
		public UpdateCardPage(IUpdateCardViewModel model)
		{
			this.DataContext = model;			
			InitializeComponent();
			// Runs after InitializeComponent, so the page's controls exist when the model loads.
			model.Loaded();
		}

	}

	
}
