/*
 * A startup agent that keeps a local "Launcher" folder in step with server metadata and then
 * starts it. The constructor sets the UI culture, builds the main form and its overlay layer,
 * applies fonts, handles the /i install argument and shows the window. It then starts an async
 * chain: check connectivity, fetch version and payload metadata, compare the launcher folder hash,
 * download and extract the package if needed, verify the hash again, and start the launcher. Each
 * step shows its own error and returns false or null, which stops the chain and leaves the exit
 * button visible. All status text goes through Info, Error and Progress.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SyviMex.Languages;
using Ax5Helpers;
using Ax5Helpers.Entities;
using Newtonsoft.Json;

namespace SyviMex
{
    public class BusinessLogic
    {
        #region VARIABLES

        /// <summary>
        /// Main form. Closing it closes the layer and ends the application.
        /// </summary>
        private Main _main;
        /// <summary>
        /// Overlay placed at the main form's left-bottom corner. It holds every status, progress,
        /// loader, exit and version control updated here.
        /// </summary>
        private Layer _layer;
        private Dictionary<string, Font> _fonts;
        /// <summary>
        /// Filled by UpdateAndRunLauncher and passed to VerifyLauncher. It stays null if the
        /// metadata request fails.
        /// </summary>
        private Metadata _metadata;
        private Strings langStrings;
        /// <summary>
        /// Held in a field so the one-shot timer started in RunLauncher is not garbage-collected
        /// before it fires.
        /// </summary>
        private System.Threading.Timer _timer;
        #endregion

        /// <summary>
        /// Only the synchronous part of setup, up to the first await in UpdateAndRunLauncher, is
        /// covered by this try. A failure there shows the localized fatal message and ends the
        /// process with exit code 1.
        /// </summary>
        public BusinessLogic()
        {
            LogHelp.Debug("BusinessLogic.Constructor()");
            try
            {
                var culture = Thread.CurrentThread.CurrentUICulture.Name;
                // Turns a neutral culture name into a specific culture, so "es" becomes es-ES,
                // before the string table is loaded for that name.
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(culture);
                langStrings = new Strings(culture);

                // InitControls must run before InitFonts, because InitFonts sets fonts and text on
                // _layer.
                InitControls();
                InitFonts();
                ParseCommandlineArguments();

                ShowUI();
                UpdateAndRunLauncher();
            }
            catch (Exception ex)
            {
                LogHelp.Error("Error grave: ", ex);
                MessageBox.Show(langStrings.Lang["errorGrave"], "Talrefen - Agent",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
            }
            LogHelp.Debug("\\BusinessLogic.Constructor");
        }

        /// <summary>
        /// Each step awaits the previous one and returns early on failure. The failing step has
        /// already put its error message on the layer.
        /// </summary>
        private async void UpdateAndRunLauncher()
        {
            LogHelp.Debug("UpdateAndRunLauncher()");
            //Genera una tarea async y espera hasta que termine antes de continuar
            var connected = await VerifyConnection();
            if (!connected) return;
            //Genera una tarea async y espera hasta que termine antes de continuar
            _metadata = await RetrieveMetadata();
            if (_metadata == null) return;
            //Genera una tarea async y espera hasta que termine antes de continuar
            var launcherState = await VerifyLauncher(_metadata);
            if (!launcherState) return;
            RunLauncher();
            LogHelp.Debug("\\UpdateAndRunLauncher");
        }

        /// <summary>
        /// The check runs on a worker task. Opening the URL's response stream counts as connected.
        /// Any exception, such as DNS failure, timeout or an error status, is logged, shown and
        /// returned as false.
        /// </summary>
        private async Task<bool> VerifyConnection()
        {
            LogHelp.Debug("(async) VerifyConnection()");
            Info(langStrings.Lang["verificandoConexion"]);
            //Todo proceso en on thread diferente al cibtrol UI es asyncrono
            return await TaskEx.Run(async () =>
            {
                try
                {
                    using (var client = new WebClient())
                    using (await client.OpenReadTaskAsync(new Uri("http://google.com/generate_204")))
                        return true;
                }
                catch
                {
                    LogHelp.Error("Sin conexión a internet");
                    Error(langStrings.Lang["error.sinInternet"]);
                    return false;
                }
            });
        }

        /// <summary>
        /// Makes two requests in sequence: versions, then payloads. Each body is deserialized into
        /// its half of Metadata. Any request or JSON failure returns null, so the chain never sees
        /// partial metadata.
        /// </summary>
        private async Task<Metadata> RetrieveMetadata()
        {
            LogHelp.Debug("(async) RetrieveMetadata()");
            Info(langStrings.Lang["solicitandoInfo"]);
            try
            {
                var request = new RestRequest();
                var response = await request.MakeRequest("http://api.gamelauncher.example/api/versions");
                var body = response.Body();
                var metadata = new Metadata
                {
                    Versions = JsonConvert.DeserializeObject<MetadataVersions>(body)
                };

                response = await request.MakeRequest("http://api.gamelauncher.example/api/payloads");
                body = response.Body();
                metadata.Payloads = JsonConvert.DeserializeObject<MetadataPayloads>(body);

                return metadata;
            }
            catch (Exception ex)
            {
                LogHelp.Error("Error grave: ", ex);
                Error(langStrings.Lang["errorApi"]);
                return null;
            }
        }

        private async Task<bool> VerifyLauncher(Metadata metadata)
        {
            LogHelp.Debug("(async) VerifyLauncher()");
            Info(langStrings.Lang["buscandoAct"]);
            try
            {
                var root = Utilities.GetApplicationRootPath();
                var launcherDir = Path.Combine(root, "Launcher");
                // A missing folder is treated as out of date and goes straight to download,
                // without hashing.
                var isUpToDate = Directory.Exists(launcherDir);

                if (isUpToDate)
                {
                    var hash = await Utilities.ComputeFolderHash(launcherDir);
                    // The comparison ignores case, so a folder hash "AB12" matches a metadata hash
                    // "ab12".
                    isUpToDate &= hash.Equals(metadata.Versions.Launcher.Hash, StringComparison.InvariantCultureIgnoreCase);
                }

                if (!isUpToDate)
                {
                    var payload = await DownloadLauncher(metadata.Payloads.Launcher);
                    // Passing true shows the exit button briefly. DeployLauncher's own Info call
                    // hides it again right away.
                    Info(langStrings.Lang["descargaFinalizada"], true);
                    await DeployLauncher(payload);
                    // The folder is hashed again after extraction. A mismatch throws, which the
                    // catch below turns into the verification error and a false result.
                    if (!(await Utilities.ComputeFolderHash(launcherDir)).Equals(metadata.Versions.Launcher.Hash, StringComparison.InvariantCultureIgnoreCase))
                        throw new InvalidDataException("Hash del launcher descargado");
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelp.Error("Error grave: ", ex);
                Error(langStrings.Lang["noFuePosibleVerificar"]);
                return false;
            }
        }

        private async Task<string> DownloadLauncher(string url)
        {
            LogHelp.Debug("(async) DownloadLauncher()");
            var workspacePath = Path.Combine(Utilities.GetApplicationRootPath(), "Download");

            // Only DoDone assigns this. If the downloader never raises OnDone, the method returns
            // an empty string.
            var payload = string.Empty;
            void DoStart(object s, string t)
            {
                Progress(langStrings.Lang["progressDescargando"], 0);
            }
            void DoProgress(object s, long position, long total, string status)
            {
                // For example, position 1 of total 8 gives 12.5, which Math.Round's default
                // to-even rounding turns into 12.
                var percent = Convert.ToInt32(Math.Round(position * 100d / total, 0));
                // The status suffix is appended in parentheses only when the downloader supplies
                // one.
                var appendix = Utilities.IsNull(status) ? string.Empty : $" ({status})";
                Progress(langStrings.Lang["progressDescargandoDatos"] + $" {percent}%{appendix}", percent);
            }
            void DoDone(object s, string p)
            {
                Progress(langStrings.Lang["progressDescargandoCompletado"], 100);
                payload = p;
            }

            if (!Directory.Exists(workspacePath))
                Directory.CreateDirectory(workspacePath);

            // The workspace folder is created above because the downloader is given it as its base
            // path.
            var downloader = new Downloader(workspacePath)
            {
                ProgressTrigger = 256000,
                BufferLength = 5120,
            };
            downloader.OnStart += DoStart;
            downloader.OnProgress += DoProgress;
            downloader.OnDone += DoDone;
            await downloader.Download(url, workspacePath);
            return payload;
        }

        /// <summary>
        /// Empties the launcher folder but keeps the folder itself, so no files from the previous
        /// install remain beside the newly extracted ones. The work runs off the UI thread.
        /// </summary>
        private async Task DeployLauncher(string payloadPath)
        {
            LogHelp.Debug("(async) DeployLauncher()");
            Info(langStrings.Lang["instalandoLauncher"]);
            var launcherPath = Path.Combine(Utilities.GetApplicationRootPath(), "Launcher");

            await TaskEx.Run(() =>
            {
                if (Directory.Exists(launcherPath))
                {
                    var dirInfo = new DirectoryInfo(launcherPath);
                    foreach (var f in dirInfo.GetFiles())
                        f.Delete();
                    foreach (var d in dirInfo.GetDirectories())
                        d.Delete(true);
                }
                using (var zfile = ZipFile.Read(payloadPath))
                    zfile.ExtractAll(launcherPath);
            });
        }

        private void RunLauncher()
        {
            LogHelp.Debug("RunLauncher()");
            Info(langStrings.Lang["inicandoApp"]);

            // A due time of 1000 ms with an infinite period makes the callback run once. It starts
            // the launcher with /noupdate and then exits this process with code 0.
            _timer = new System.Threading.Timer(s =>
            {
                var launcherAssembly = Path.Combine(Utilities.GetApplicationRootPath(), "Launcher", "Ax5Launcher.exe");
                Process.Start(launcherAssembly, "/noupdate");
                LogHelp.Debug("\\RunLauncher");
                Environment.Exit(0);
            }, null, 1000, Timeout.Infinite);
        }

        /// <summary>
        /// Only /i is recognized. It records install data and then closes any running installer.
        /// </summary>
        private void ParseCommandlineArguments()
        {
            LogHelp.Debug("ParseCommandlineArguments()");

            if (Utilities.CheckCommandLineArgument("/i"))
            {
                InitializeRegistry();
                CloseInstaller();
            }

            LogHelp.Debug("\\ParseCommandlineArguments");
        }

        private void CloseInstaller()
        {
            LogHelp.Debug("CloseInstaller()");

            const string InstallerProcessExe = "Ax5Installer";
            // The first lookup is by process name. If it finds nothing, every process is scanned
            // for a main module whose original filename matches.
            var processes = Process.GetProcessesByName(InstallerProcessExe)?.ToList();
            if (processes == null || processes.Count() == 0)
            {
                processes = new List<Process>();
                foreach (var p in Process.GetProcesses())
                {
                    try
                    {
                        // Reading another process's module can throw, for example on access denied
                        // or an exited process, and a null name throws on Equals. The empty catch
                        // skips such processes.
                        var name = p?.MainModule?.FileVersionInfo?.OriginalFilename;
                        if (name.Equals("Ax5Installer.exe"))
                            processes.Add(p);
                    }
                    catch { }
                }
            }

            if (processes != null && processes.Count > 0)
                processes.ForEach(f => f.Kill());

            LogHelp.Debug("\\CloseInstaller");
        }

        private void InitializeRegistry()
        {
            LogHelp.Debug("InitializeRegistry()");
            // Stores the application root as the install path and this assembly's version in the
            // registry through RegistryHelp.
            var path = Utilities.GetApplicationRootPath();
            RegistryHelp.SetInstallPath(path);

            var version = Utilities.GetAssemblyVersion();
            RegistryHelp.SetAgentVersion(version);
            LogHelp.Debug("\\InitializeRegistry");
        }

        private void InitControls()
        {
            LogHelp.Debug("InitControls()");
            _main = new Main();
            _layer = new Layer(_main.Left, _main.Bottom);

            // Closing the main form also closes the overlay and ends the message loop, so neither
            // window outlives the other.
            _main.FormClosed += (s, e) =>
            {
                LogHelp.Debug("Main.FormClosed()");
                _layer.Close();
                Application.Exit();
            };
            // Activating the main form brings the overlay forward with it.
            _main.Activated += (s, e) => _layer.Activate();

            // The layer's exit button routes through the main form's close, so the FormClosed
            // handler above does the shutdown.
            _layer.ExitControl.Click += (s, e) => _main.Close();
            LogHelp.Debug("\\InitControls");
        }

        private void InitFonts()
        {
            LogHelp.Debug("InitFonts()");
            _fonts = new Dictionary<string, Font>
            {
                { "Raleway-12pt", FontHelp.GetRaleway(12) },
                { "Noto-8pt", FontHelp.GetNoto(8) }

            };

            // Both keys must be present in _fonts, or the indexer throws during construction.
            _layer.StatusControl.Font = _fonts["Raleway-12pt"];
            _layer.VersionControl.Font = _fonts["Noto-8pt"];
            _layer.VersionControl.Text = VersionHelp.GetVersion();
            LogHelp.Debug("\\InitFonts");
        }

        private void ShowUI()
        {
            LogHelp.Debug("Show()");

            _main.Show();
            _layer.Show();
            LogHelp.Debug("\\Show");
        }


        private void Error(string message)
        {
            // Error state: the progress bar is reset and hidden, the loader is hidden, and the
            // exit button is shown so the user can leave.
            Utilities.Invoke(_layer, () =>
            {
                _layer.ProgressControl.Value = 0;
                _layer.ProgressControl.Hide();
                _layer.LoaderControl.Hide();
                _layer.ExitControl.Show();
                _layer.StatusControl.Text = message;
            });
        }

        /// <summary>
        /// The exit flag chooses between showing the exit button and showing the loading indicator.
        /// The progress bar is always reset and hidden.
        /// </summary>
        private void Info(string message, bool exit = false)
        {
            Utilities.Invoke(_layer, () =>
            {
                _layer.ProgressControl.Value = 0;
                _layer.ProgressControl.Hide();

                if (exit)
                {
                    _layer.LoaderControl.Hide();
                    _layer.ExitControl.Show();
                }
                else
                {
                    _layer.ExitControl.Hide();
                    _layer.LoaderControl.Show();
                }

                _layer.StatusControl.Text = message;
            });
        }

        private void Progress(string message, int percentage)
        {
            // Shows only the progress bar, with both the loader and the exit button hidden, and
            // sets the bar to the given percentage.
            Utilities.Invoke(_layer, () =>
            {
                _layer.ProgressControl.Value = percentage;
                _layer.ProgressControl.Show();
                _layer.LoaderControl.Hide();
                _layer.ExitControl.Hide();

                // The text is reassigned only when it differs ignoring case, so repeated progress
                // ticks with the same message leave the label alone.
                if (!_layer.StatusControl.Text.Equals(message, StringComparison.InvariantCultureIgnoreCase))
                    _layer.StatusControl.Text = message;
            });
        }
    }
}
