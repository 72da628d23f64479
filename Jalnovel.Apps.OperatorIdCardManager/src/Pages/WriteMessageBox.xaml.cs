/*
 * Yes/cancel dialog whose answer is kept in a static flag, so callers read YesButtonClicked after
 * the window has closed.
 */
using System;
using System.Windows;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
	/// <summary>
	/// Interaction logic for WriteMessageBox.xaml
	/// </summary>
	public partial class WriteMessageBox : Window
	{
		public WriteMessageBox()
		{
			InitializeComponent();
		}

		public WriteMessageBox(string message)				// Default message window.
		{
			InitializeComponent();

			YesButtonClicked = false;

			messageLbl.Text = message;
		}

		public WriteMessageBox(string message, string btnYesText, string btnCancelText)
		{
			InitializeComponent();

			YesButtonClicked = false;

			messageLbl.Text = message;
			btnYes.Content = btnYesText;
			btnCancel.Content = btnCancelText;
		}

		/// <summary>
		/// Static, so all instances share one result; the message constructors reset it to false,
		/// but the parameterless one leaves the last answer in place.
		/// </summary>
		public static Boolean YesButtonClicked { get; set; }

		private void BtnYes_Click(object sender, RoutedEventArgs e)
		{
			YesButtonClicked = true;
			this.Close();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			YesButtonClicked = false;
			this.Close();
		}
	}
}
