using System;
using System.Windows;
using System.Windows.Controls;
using Serilog;
using Thinktecture.IdentityModel.Client;

namespace Jalnovel.WPF.Security.Controls
{
    /// <summary>
    /// A window with an embedded browser showing the sign-in page; when the browser reaches the
    /// callback address it raises Done with that address's authorize response and closes.
    /// </summary>
    public class LoginWebView : Window
    {
        private readonly ILogger logger;
        private readonly WebBrowser browser = new WebBrowser();
        private Uri callbackUri;

        public LoginWebView(ILogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Title = "Sign in";
            Width = 800;
            Height = 700;
            Content = browser;
            browser.Navigating += Browser_Navigating;
        }

        public event EventHandler<AuthorizeResponse> Done;

        public void Start(Uri startUri, Uri callbackUri)
        {
            this.callbackUri = callbackUri;
            browser.Navigate(startUri);
        }

        private void Browser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            if (e.Uri == null || !e.Uri.AbsoluteUri.StartsWith(callbackUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            e.Cancel = true;
            logger.Information("Sign-in callback reached");
            Done?.Invoke(this, new AuthorizeResponse(e.Uri.AbsoluteUri));
            Close();
        }
    }
}
