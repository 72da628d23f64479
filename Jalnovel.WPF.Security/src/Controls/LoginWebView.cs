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
        private bool done;

        public LoginWebView(ILogger logger)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            Title = "Sign in";
            Width = 800;
            Height = 700;
            Content = browser;
            // A redirect to the callback may show only once it has been followed, so both events are watched.
            browser.Navigating += (sender, e) => e.Cancel = Complete(e.Uri);
            browser.Navigated += (sender, e) => Complete(e.Uri);
        }

        public event EventHandler<AuthorizeResponse> Done;

        public void Start(Uri startUri, Uri callbackUri)
        {
            this.callbackUri = callbackUri;
            browser.Navigate(startUri);
        }

        private bool Complete(Uri uri)
        {
            if (done || uri == null || !uri.AbsoluteUri.StartsWith(callbackUri.AbsoluteUri, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            done = true;
            logger.Information("Sign-in callback reached");
            Done?.Invoke(this, new AuthorizeResponse(uri.AbsoluteUri));
            Close();
            return true;
        }
    }
}
