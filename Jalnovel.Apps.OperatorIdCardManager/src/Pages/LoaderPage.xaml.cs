using System.Windows.Controls;

namespace Jalnovel.Apps.OperatorIdCardManager.Pages
{
    /// <summary>
    /// The page shown while the resellers load.
    /// </summary>
    public partial class LoaderPage : UserControl
    {
        public LoaderPage()
        {
            InitializeComponent();
        }
    }
}
