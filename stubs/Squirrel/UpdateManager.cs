// Stand-in for Squirrel.Windows, which no registry serves: only the members that the program's
// update check calls. UpdateApp reads the RELEASES list at the update address (a folder or an
// http address) and answers with the newest release when it is newer than the running program,
// otherwise null. Downloading and applying the package is left to the real updater.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private readonly string updateUrl;

        public UpdateManager(string urlOrPath)
        {
            updateUrl = urlOrPath;
        }

        public async Task<ReleaseEntry> UpdateApp()
        {
            string releases;
            if (updateUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || updateUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (var client = new HttpClient())
                {
                    releases = await client.GetStringAsync(updateUrl.TrimEnd('/') + "/RELEASES").ConfigureAwait(false);
                }
            }
            else
            {
                releases = File.ReadAllText(Path.Combine(updateUrl, "RELEASES"));
            }

            var current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            var newest = releases.Split('\n').Select(ReleaseEntry.Parse).Where(r => r != null).OrderByDescending(r => r.Version).FirstOrDefault();
            return newest != null && newest.Version > current ? newest : null;
        }

        /// <summary>
        /// Starts the program again and ends this one.
        /// </summary>
        public static void RestartApp()
        {
            Process.Start(Assembly.GetEntryAssembly().Location);
            Environment.Exit(0);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A line of the RELEASES list: "SHA1 Name-1.2.3-full.nupkg size".
    /// </summary>
    public class ReleaseEntry
    {
        public string Filename { get; private set; }

        public Version Version { get; private set; }

        internal static ReleaseEntry Parse(string line)
        {
            var parts = line.Trim().Split(' ');
            var match = parts.Length == 3 ? Regex.Match(parts[1], @"-(\d+(\.\d+){1,3})-(full|delta)\.nupkg$", RegexOptions.IgnoreCase) : Match.Empty;
            return match.Success ? new ReleaseEntry { Filename = parts[1], Version = new Version(match.Groups[1].Value) } : null;
        }
    }
}
