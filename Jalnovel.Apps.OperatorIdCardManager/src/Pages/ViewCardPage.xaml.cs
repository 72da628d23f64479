/*
 * Shows the card view page; the constructor binds the given view model as data context, builds the
 * XAML, then calls the model's Loaded.
 */
using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using Jalnovel.WPF.Service.Models;
using System.Windows.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
    /// <summary>
    /// Interaction logic for ViewCardPage.xaml
    /// </summary>
    public partial class ViewCardPage : UserControl
	{
		public ViewCardPage(IViewCardViewModel model)
		{
			this.DataContext = model;			
			InitializeComponent();
			// Called last, once the page's controls exist.
			model.Loaded();
		}
    }
}
