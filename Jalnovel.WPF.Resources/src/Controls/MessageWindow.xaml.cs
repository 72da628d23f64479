/*
 * Shows a titled window with a message, its detail and an OK button that closes it, with a bar
 * coloured by the message type.
 */
using System.Windows;
using System.Windows.Media;

namespace Jalnovel.WPF.Resources.Controls
{
    /// <summary>
    /// A window showing a message, its detail and an OK button, coloured by the message type.
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Without a type, the window shows as Information.
        /// </summary>
        public MessageWindow(string title, string message, string detail)
            : this(title, message, detail, MessageType.Information)
        {
        }

        public MessageWindow(string title, string message, string detail, MessageType type)
        {
            InitializeComponent();
            Title = title;
            messageText.Text = message;
            detailText.Text = detail;
            // Information, and any value not tested here, falls through to steel blue; WARNING
            // shares Warning's value and shows orange.
            typeBar.Background = type == MessageType.Error ? Brushes.Red
                : type == MessageType.Warning ? Brushes.Orange
                : type == MessageType.AllGood ? Brushes.Green
                : Brushes.SteelBlue;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
