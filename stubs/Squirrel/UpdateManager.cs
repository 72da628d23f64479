// Stand-in for Squirrel.Windows, which no registry serves: only the members that the program's
// update check calls. UpdateApp reads the RELEASES list at the update address (a folder or an
// http address); when its newest full release is newer than the running program, it takes that
// package from beside RELEASES, unpacks the files under its lib/net45/ into app-<version> beside
// the running program's folder (the updater's layout: <root>/app-1.2.0/) and answers with the
// release, otherwise null. RestartApp starts the program from the newest app-* folder. Delta
// packages, shortcuts and install hooks are left to the real updater.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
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
            var releases = Encoding.UTF8.GetString(await Download("RELEASES").ConfigureAwait(false));
            var running = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var newest = releases.Split('\n').Select(ReleaseEntry.Parse).Where(r => r != null && !r.IsDelta).OrderByDescending(r => r.Version).FirstOrDefault();
            if (newest == null || newest.Version <= running.GetName().Version)
            {
                return null;
            }

            var target = Path.Combine(Root(running.Location), "app-" + newest.Version);
            using (var package = new ZipArchive(new MemoryStream(await Download(newest.Filename).ConfigureAwait(false))))
            {
                foreach (var entry in package.Entries.Where(e => e.FullName.StartsWith("lib/net45/", StringComparison.OrdinalIgnoreCase) && e.Name.Length > 0))
                {
                    var file = Path.Combine(target, entry.FullName.Substring("lib/net45/".Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    entry.ExtractToFile(file, true);
                }
            }

            return newest;
        }

        /// <summary>
        /// Starts the program of the same file name from the newest app-* folder (this one where
        /// none is newer) and ends this one.
        /// </summary>
        public static void RestartApp()
        {
            var running = Assembly.GetEntryAssembly();
            var program = Path.GetFileName(running.Location);
            var newest = Directory.GetDirectories(Root(running.Location), "app-*")
                .Select(folder => Version.TryParse(Path.GetFileName(folder).Substring(4), out var version) ? Tuple.Create(version, Path.Combine(folder, program)) : null)
                .Where(app => app != null && app.Item1 > running.GetName().Version && File.Exists(app.Item2))
                .OrderByDescending(app => app.Item1)
                .FirstOrDefault();
            Process.Start(newest?.Item2 ?? running.Location);
            Environment.Exit(0);
        }

        /// <summary>
        /// The folder that holds the running program's app-* folder.
        /// </summary>
        private static string Root(string program) => Path.GetDirectoryName(Path.GetDirectoryName(program));

        /// <summary>
        /// A file beside RELEASES: from the update folder, or from the same http address.
        /// </summary>
        private async Task<byte[]> Download(string fileName)
        {
            if (updateUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || updateUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (var client = new HttpClient())
                {
                    return await client.GetByteArrayAsync(updateUrl.TrimEnd('/') + "/" + fileName).ConfigureAwait(false);
                }
            }

            return File.ReadAllBytes(Path.Combine(updateUrl, fileName));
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

        public bool IsDelta { get; private set; }

        internal static ReleaseEntry Parse(string line)
        {
            var parts = line.Trim().Split(' ');
            var match = parts.Length == 3 ? Regex.Match(parts[1], @"-(\d+(\.\d+){1,3})-(full|delta)\.nupkg$", RegexOptions.IgnoreCase) : Match.Empty;
            return match.Success ? new ReleaseEntry { Filename = parts[1], Version = new Version(match.Groups[1].Value), IsDelta = match.Groups[3].Value.Equals("delta", StringComparison.OrdinalIgnoreCase) } : null;
        }
    }
}
