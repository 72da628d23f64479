using Jalnovel.Apps.OperatorIdCardManager.ViewModels;
using System.Windows;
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
