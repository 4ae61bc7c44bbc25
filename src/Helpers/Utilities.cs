using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Ax5Helpers
{
    public static class Utilities
    {
        public static string GetApplicationRootPath() => Path.GetDirectoryName(typeof(Utilities).Assembly.Location);

        public static string GetAssemblyVersion() => typeof(Utilities).Assembly.GetName().Version.ToString();

        public static bool IsNull(string text) => string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// Skip(1) drops the executable path, and the match ignores case, so "/I" matches "/i".
        /// </summary>
        public static bool CheckCommandLineArgument(string argument) =>
            Environment.GetCommandLineArgs().Skip(1).Any(a => a.Equals(argument, StringComparison.OrdinalIgnoreCase));

        public static void Invoke(Control control, Action action)
        {
            // Runs the action on the control's UI thread when called from another thread, blocking
            // until it finishes; otherwise runs it inline.
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        //SHA-256 de las líneas "ruta relativa" y "SHA-256 del archivo", en orden ordinal de ruta
        public static Task<string> ComputeFolderHash(string folder) => Task.Run(() =>
        {
            LogHelp.Debug("ComputeFolderHash()");
            // Forcing exactly one trailing separator lets Substring(root.Length) strip the root
            // whether or not the caller passed one.
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var files = Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'))
                .OrderBy(f => f, StringComparer.Ordinal);
            var listing = new StringBuilder();
            using (var sha = SHA256.Create())
            {
                foreach (var file in files)
                    using (var stream = File.OpenRead(root + file))
                        listing.Append(file).Append('\n').Append(ToHex(sha.ComputeHash(stream))).Append('\n');
                LogHelp.Debug("\\ComputeFolderHash");
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(listing.ToString())));
            }
        });

        private static string ToHex(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
    }
}
