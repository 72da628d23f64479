using System;
using System.Net.Http;
using System.Windows.Forms;

namespace Jalnovel.WPF.Service.Jalnovel
{
    /// <summary>
    /// Provides environment information for the application
    /// </summary>
    public static class JalnovelEnvironment
    {
        /// <summary>
        /// Gets the state of whether the installed <see cref="System.Windows.Forms.WebBrowser"/> control is
        /// version 9 or later.
        /// </summary>
        public static bool BrowserIsCompatible
        {
            get
            {
                // A new control is created, and disposed, on every read, so cache the result rather
                // than calling this repeatedly.
                using var browser = new WebBrowser();

                // Version 9 or later counts as compatible; a major version of 8 returns false.
                return browser.Version.Major >= 9;
            }
        }
    }
}
