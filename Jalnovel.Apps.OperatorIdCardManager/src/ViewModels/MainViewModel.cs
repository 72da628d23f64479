/*
 * Drives the main window around login, idle time and access-token lifetime. The constructor hooks
 * the API manager's events and a login web view. When the browser is compatible, OnLoaded shows
 * that view modally, and its Done event runs Login_Done, which authorises the user, shows a loader
 * while resellers load, then shows the welcome page and starts the idle timer. Two timers fire off
 * the UI thread: one counts idle minutes that any key or mouse press resets, restarting the app
 * after about an hour; the other refreshes the access token once half its lifetime has passed and
 * restarts if refresh fails after expiry.
 */
using Jalnovel.Apps.OperatorIdCardManager.Service;
using Jalnovel.WPF.Core.DesignPattern;
using Jalnovel.WPF.Core.ViewModels;
using Jalnovel.WPF.Resources.Controls;
using Jalnovel.WPF.Security.Controls;
using Jalnovel.WPF.Security.Core;
using Jalnovel.WPF.Security.Models;
using Thinktecture.IdentityModel.Client;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalnovel.RFID.Driver;
using Serilog;
using Jalnovel.Apps.OperatorIdCardManager.Pages;

namespace Jalnovel.Apps.OperatorIdCardManager.ViewModels
{
    public class MainViewModel : ViewModelBase, IMainViewModel
    {
        #region Fields

        private readonly IApiManager _apiManager;
        private readonly ICardReaderContext _cardReaderContext;
        private readonly ILogger _logger;

        private string customerLabel;
        private Visibility customerLabelVisibility = Visibility.Collapsed;

        /// <summary>
        /// Ticks every 60 s; together with appIdleCounter it measures minutes without input.
        /// </summary>
        private Timer idleDetectTimer;
        /// <summary>
        /// Minutes counted since the last key or mouse press; read and written only on the UI
        /// thread, because timer ticks are marshalled through the dispatcher.
        /// </summary>
        private uint appIdleCounter;

        private LoginWebView login;
        private string operatorsLabel;
        private Visibility operatorsLabelVisibility = Visibility.Collapsed;
        private string token;
        private Timer tokenTimer;
        private string userName;
        #endregion

        #region Properties

        public IPageManager PageManager { get; set; }

        public string CustomerLabel
        {
            get
            { return customerLabel; }
            set
            {
                customerLabel = value;
                OnPropertyChanged(nameof(CustomerLabel));
            }
        }

        public Visibility CustomerLabelVisibility
        {
            get
            { return customerLabelVisibility; }

            set
            {
                customerLabelVisibility = value;
                OnPropertyChanged(nameof(CustomerLabelVisibility));
            }
        }

        public string OperatorsLabel
        {
            get
            { return operatorsLabel; }
            set
            {
                operatorsLabel = value;
                OnPropertyChanged(nameof(OperatorsLabel));
            }
        }

        public Visibility OperatorsLabelVisibility
        {
            get
            { return operatorsLabelVisibility; }
            set
            {
                operatorsLabelVisibility = value;
                OnPropertyChanged(nameof(OperatorsLabelVisibility));
            }
        }

        public string Token
        {
            get
            {
                return token;
            }
            set
            {
                token = value;
                OnPropertyChanged(nameof(Token));
            }
        }

        public string UserName
        {
            get
            {
                return userName;
            }
            set
            {
                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public ICommand CloseCommand => new DelegateCommand(Close);

        public ICommand HomeCommand => new DelegateCommand(Home);

        public ICommand InfoCommand => new DelegateCommand(Info);

        #endregion



        #region Construction

        public MainViewModel(IPageManager pageManager, IApiManager apiManager, ICardReaderContext cardReaderContext, ILogger logger)
        {
            PageManager = pageManager ?? throw new ArgumentNullException(nameof(pageManager));
            _apiManager = apiManager ?? throw new ArgumentNullException(nameof(apiManager));
            _cardReaderContext = cardReaderContext ?? throw new ArgumentNullException(nameof(cardReaderContext));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Subscribed before login, so label updates are seen from the first API load.
            _apiManager.OperatorsInitialized += OnOperatorsInitialized;
            _apiManager.CustomerSelectionChangedEvent += OnCustomerSelectionChanged;

            // The login view is created once per view model; its Done event carries the
            // authorisation response into Login_Done.
            login = new LoginWebView(_logger);
            login.Done += Login_Done;
        }

        public async void Login_Done(object sender, AuthorizeResponse e)
        {
            _logger.Information("Login Done called, initializing user identity");
            // Identity setup sets App.IsUserAuthenticated, which the branch below reads.
            await InitializeIdentityAsync(e);

            if (App.IsUserAuthenticated)
            {
                // The loader page is shown before the reseller request is awaited, so it stays up
                // while that call runs; InitializeApp then replaces it with the welcome page.
                PageManager.ShowLoaderPage();
                _logger.Information("Login Done, user successfully authenticated, contacting api to Initialize Resellers");
                await _apiManager.InitializeResellersAsync();
                InitializeApp();
                await _apiManager.LogAppUserVersionAsync();
            }
            else
            {
                _logger.Information("Login Done, user is not authenticated");
            }
        }

        public void OnLoaded()
        {
            // Preview events tunnel down from the window, so every key or mouse press reaches the
            // idle reset before any control handles it.
            App.Current.MainWindow.PreviewKeyDown += (sender, e) => Window_PreviewKeyDown(sender);
            App.Current.MainWindow.PreviewMouseDown += Window_PreviewMouseDown;
            if (Jalnovel.WPF.Service.Jalnovel.JalnovelEnvironment.BrowserIsCompatible)
            {
                // The main window owns the modal login dialog.
                login.Owner = App.Current.MainWindow;
                RequestLogin();
            }
            else
            {

                Window messageWindow = new MessageWindow("Invalid Browser", "Internet Explorer 9 or greater is required", "Please upgrade your browser and try again.", MessageType.Warning);
                messageWindow.ShowActivated = true;

                messageWindow.Show();
            }
        }

        public void RequestLogin()
        {
            var url = Identity.GetIdentityRequestUrl();

            _logger.Information("Requesting user login from url " + url);
            login.Start(new Uri(url), new Uri(IdentityConstants.CallbackUri));
            login.Activate();
            _logger.Information("Proceeding to show login dialog.");
            // ShowDialog blocks until the login window closes; Login_Done runs when the view
            // raises Done.
            login.ShowDialog();
        }

        #endregion

        #region Command-Methods

        private void Close()
        {
            _cardReaderContext.KillTask();
            App.Current.Shutdown();
        }

        private void Home()
        {
            if (App.IsUserAuthenticated)
            {
                PageManager.ShowWelcomePage();
            }
        }

        /// <summary>
        /// Yields inactivity timer event messages to the UI queue
        /// </summary>
        private void IdleDetectTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread; BeginInvoke queues the work on the UI thread
            // without waiting.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(IdleDetectTimerWorkItem));
        }


        private void IdleDetectTimerWorkItem()
        {

            // The counter rises once per tick and is reset by input, so with no input ticks 1 to
            // 60 raise it from 0 to 60 and the 61st tick meets the limit, about 61 minutes idle.
            if (appIdleCounter >= 60)
            {
                // The timer is stopped and the counter cleared before restarting, so no later tick
                // runs the restart again.
                idleDetectTimer.Enabled = false;
                appIdleCounter = 0;
                // Restart asks Windows Forms to launch a new instance; Shutdown then ends this WPF
                // one.
                System.Windows.Forms.Application.Restart();
                App.Current.Shutdown();
                return;
            }

            appIdleCounter++;
        }

        private void Info()
        {
            Version v = Assembly.GetEntryAssembly().GetName().Version;


            Window messageWindow = new MessageWindow("INFO", $"Current version: {v.Major}.{v.Minor} build {v.Build}", string.Empty);
            messageWindow.Show();
        }

        #endregion

        #region Helper-Methods

        private void InitializeApp()
        {
            PageManager.ShowWelcomePage();

            // 60000 ms gives one tick per minute; the timer is created here, so idle detection
            // starts only after a successful login.
            idleDetectTimer = new System.Timers.Timer(60000);
            idleDetectTimer.Elapsed += IdleDetectTimer_Elapsed;
            idleDetectTimer.Enabled = true;
        }



        private async Task InitializeIdentityAsync(AuthorizeResponse e)
        {
            try
            {
                if (await Identity.AuthorizeAsync(e))
                {
                    // On success the flag, the user label and the token refresh timer are set up
                    // together; the return skips the failure message.
                    App.IsUserAuthenticated = true;
                    UserName = "User: " + Identity.UserIdToken.Name;
                    SetupTokenTimer();
                    return;
                }
                var messageWindow = new MessageWindow("Error", "Authorisation Failed", string.Empty, MessageType.Warning);
                messageWindow.Show();
            }
            catch (Exception ex)
            {
                // Failures are logged and shown as a failed authorisation; IsUserAuthenticated
                // stays false and Login_Done takes the not-authenticated branch.
                _logger.Information("Unexpected error while trying to authenticate the user: " + ex.Message);
                new MessageWindow("Error", "Authorisation Failed", ex.Message, MessageType.Warning).Show();
            }
        }



        /// <summary>
        /// called when the customer has been changed so the operators labelled need to be updated
        /// </summary>
        private void OnCustomerSelectionChanged(object sender, EventArgs e)
        {
            // Raisers of this event must pass ApiUpdateEventArgs; any other type throws
            // InvalidCastException here.
            var ae = (ApiUpdateEventArgs)e;
            if(ae.CustomerSelected) {
                CustomerLabel = string.Format("Company: {0}", ae.CustomerName);
                CustomerLabelVisibility = Visibility.Visible;
            }
            else {
                // Deselecting sets the API manager's customer id to 0 and hides the label, leaving
                // the old text in CustomerLabel.
                _apiManager.CustomerID = 0;
                CustomerLabelVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// called when the application starts downloaded the list of operators to update the UI labelling
        /// </summary>
        private void OnOperatorsInitialized(object sender, EventArgs e)
        {
            var ae = (ApiUpdateEventArgs)e;
            if(ae.CustomerSelected) {
                // The count is taken from OperatorList at the moment the event is handled.
                OperatorsLabel = $"Operators: {_apiManager.OperatorList.Count}";
                OperatorsLabelVisibility = Visibility.Visible;
            }
            else
                OperatorsLabelVisibility = Visibility.Collapsed;
        }

        private void SetupTokenTimer()
        {
            tokenTimer = new Timer();
            // Minutes are converted to milliseconds for the timer; for example, a 5-minute setting
            // gives 300000 ms.
            tokenTimer.Interval = IdentityConstants.TokenExpirationCheckMinutes * 60 * 1000;
            tokenTimer.Elapsed += TokenTimer_Elapsed;
            tokenTimer.Enabled = true;
            tokenTimer.Start();
        }

        /// <summary>
        /// insert a message into the UI to display
        /// </summary>
        [Conditional("DEBUG")]
        private void ShowTokenInfo(string status)
        {
            // Because of [Conditional("DEBUG")], every call is removed from release builds, so
            // Token changes only in debug builds; the assignment is queued to the UI thread
            // because callers run on the timer thread.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Token = status));
        }

        private void TokenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Refresh starts once half the token's lifetime has passed: NotBefore 10:00 and
            // Expires 11:00 give 3600 s, half is 1800 s, so from 10:30 each tick tries a refresh.
            var duration = Identity.UserAccessToken.Expires - Identity.UserAccessToken.NotBefore;
            var halfDuration = duration.TotalSeconds / 2;

            if (Identity.UserAccessToken.Expires.AddSeconds(-halfDuration) < DateTime.Now)
            {
                // .Result blocks this timer thread until the refresh completes.
                if (Identity.RefreshUserAccessToken().Result)
                {
                    var message = $"Access token will expire at {Identity.UserAccessToken.Expires.ToString("dd/MM/yyyy HH:mm:ss")}";
                    ShowTokenInfo(message);
                }
                else
                {
                    // A failed refresh before expiry does nothing, and the next tick tries again;
                    // only an expired token ends the session.
                    if (Identity.UserAccessToken.Expires <= DateTime.Now)
                    {

                        // MessageBox.Show blocks this timer thread until the user closes the box,
                        // and the restart follows.
                        MessageBox.Show("Token Expired");
                        System.Windows.Forms.Application.Restart();
                        // Shutdown may be called only on the UI thread, not on this timer's.
                        App.Current.Dispatcher.Invoke(() => App.Current.Shutdown());

                    }

                }
            }
            else
            {
                var message = $"Access token expires in {(int)(Identity.UserAccessToken.Expires - DateTime.Now).TotalSeconds} seconds";
                ShowTokenInfo(message);
            }
        }
        #endregion

        private void Window_PreviewKeyDown(object sender)
        {
            // Any key press starts the idle count over.
            appIdleCounter = 0;
        }
        private void Window_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            appIdleCounter = 0;
        }
    }
}
