using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
    /// <summary>
    /// Interaction logic for AllocatePage.xaml
    /// </summary>
    public partial class AllocatePage : UserControl
	{
		public AllocatePage(IWriteCardViewModel model)
		{
			// The DataContext is set before InitializeComponent so bindings resolve against the
			// view model as they are created.
			this.DataContext = model;
			InitializeComponent();
			// Loaded runs each time a page is constructed.
			model.Loaded();
		}

		private void OperatorGrid_CurrentCellChanged(object sender, System.EventArgs e)
		{
			((IWriteCardViewModel)DataContext).CurrentCellChangedCommand.Execute(null);
		}

		/// <summary>
		/// A row's button selects its row before its command runs, as the command reads the selection.
		/// </summary>
		private void OperatorGrid_Click(object sender, RoutedEventArgs e)
		{
			operatorGrid.SelectedItem = ((FrameworkElement)e.OriginalSource).DataContext;
		}
    }
}
