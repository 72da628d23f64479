/*
 * Draws a coloured box and a line of text for the Status value. The dependency property's change
 * callback redraws the box whenever a binding or setter changes Status.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Jalnovel.WPF.Resources.Controls
{
    /// <summary>
    /// Shows the reader or card status that the page binds to Status.
    /// </summary>
    public partial class StatusBox : UserControl
    {
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(
            nameof(Status), typeof(StatusBoxStatusName), typeof(StatusBox),
            new PropertyMetadata(StatusBoxStatusName.IDLE, (d, e) => ((StatusBox)d).Show()));

        public StatusBox()
        {
            InitializeComponent();
            // WPF does not call the change callback for the default IDLE value, so the first
            // drawing happens here; it must come after InitializeComponent, since Show uses box
            // and statusText.
            Show();
        }

        public StatusBoxStatusName Status
        {
            get => (StatusBoxStatusName)GetValue(StatusProperty);
            set => SetValue(StatusProperty, value);
        }

        private void Show()
        {
            // Each status maps to one colour and one text; IDLE, and any value outside the enum's
            // names, falls to the grey "Idle" default.
            switch (Status)
            {
                case StatusBoxStatusName.CONNECTED:
                    Set(Brushes.Green, "Connected");
                    break;
                case StatusBoxStatusName.DISCONNECTED:
                    Set(Brushes.Red, "Disconnected");
                    break;
                case StatusBoxStatusName.Red:
                    Set(Brushes.Red, "Waiting for the reader");
                    break;
                case StatusBoxStatusName.Amber:
                    Set(Brushes.Orange, "Card detected");
                    break;
                case StatusBoxStatusName.Green:
                    Set(Brushes.Green, "Ready: place a card on the reader");
                    break;
                default:
                    Set(Brushes.Gray, "Idle");
                    break;
            }
        }

        private void Set(Brush colour, string text)
        {
            box.Background = colour;
            statusText.Text = text;
        }
    }
}
