using System.Windows;
using System.Windows.Input;
using Thinktecture.IdentityModel.Client;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    /// <summary>
    /// Shell view model holding the signed-in user, the token and the header labels shown above
    /// every page.
    /// </summary>
    public interface IMainViewModel
    {
        ICommand CloseCommand { get; }

        /// <summary>
        /// Text and visibility of the header label naming the selected customer.
        /// </summary>
        string CustomerLabel { get; set; }

        Visibility CustomerLabelVisibility { get; set; }

        ICommand HomeCommand { get; }

        ICommand InfoCommand { get; }

        /// <summary>
        /// Callback for the sign-in flow; receives the authorize response from which the token and
        /// user name are taken.
        /// </summary>
        void Login_Done(object sender, AuthorizeResponse e);

        /// <summary>
        ///  Should mimic all normal constructors.
        ///  Adds a PropertyChanged EventHandler which will raise a NotifyPropertyChanged event when
        ///  it changes.
        /// </summary>
        void OnLoaded();

        /// <summary>
        /// Text and visibility of the header label about the loaded operators.
        /// </summary>
        string OperatorsLabel { get; set; }

        Visibility OperatorsLabelVisibility { get; set; }

        /// <summary>
        /// Starts the sign-in flow whose result arrives through Login_Done.
        /// </summary>
        void RequestLogin();

        /// <summary>
        /// Access token used for API calls; set after sign-in.
        /// </summary>
        string Token { get; set; }

        string UserName { get; set; }
    }
}
