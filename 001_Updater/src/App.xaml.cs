/*
 * Checks for and applies updates to both this updater and the Garsatra app under
 * LocalApplicationData, using server listings of UpdaterItem entries. OnStartup reads flags from
 * the command line or from settings.json, pings the service, then runs SelfUpdateCheck before
 * GarsatraUpdateCheck, because a self-update relaunches the updater and ends this process. The app
 * check either repairs the installed build through IntegrityCheck and then applies a diff from the
 * installed version, or installs a full build. Each item goes through GetAction and DoAction and
 * is checked against its MD5 hash. Several paths end by starting another process and killing this
 * one, so no later step runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Core.Executable;
using Core.Executable.Helpers;
using Entities.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Updater.Helpers;
using Updater.Helpers.Exceptions;
using Updater.Helpers.Requests;
using Updater.Properties;
using Sentry;

namespace Updater
{
    /// <summary>
    ///     Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Root for everything the updater manages; item filenames and ignore list entries are
        /// paths relative to this folder, e.g. "App/Garsatra.exe.config".
        /// </summary>
        private readonly static string GarsatraFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garsatra");
        /// <summary>
        /// Holds this updater's settings.json, files.json and the backup of the previous updater
        /// executable.
        /// </summary>
        private readonly string updaterPath = Path.Combine(GarsatraFolder, "Updater");
        
        /// <summary>
        /// Install folder of the app; GarsatraUpdateCheck treats the app as installed only when
        /// this folder has subfolders and contains Garsatra.Library.dll.
        /// </summary>
        private readonly string appPath = Path.Combine(GarsatraFolder, "App");

        /// <summary>
        /// Release channel passed to GetFullReleaseRequest; set by /beta, or read from
        /// settings.json when no arguments are given.
        /// </summary>
        private string channel = "stable";

        /// <summary>
        /// Name the old updater executable is moved to before a new one is downloaded, so it can be
        /// moved back if the new file fails verification.
        /// </summary>
        private const string BackupName = "Updater.exe.bak";

        /// <summary>
        /// Optional token forwarded to every request and to a relaunched updater.
        /// </summary>
        private string accessToken;
        /// <summary>
        /// True means apply updates now; false means only notify the app. /nsup sets it and
        /// /nopopups clears it, so whichever of the two comes later wins.
        /// </summary>
        private bool forceUpdate;
        private bool useIgnoreList;
        /// <summary>
        /// Makes the updater close the app at startup and hides the UpdateWindow during a forced
        /// update.
        /// </summary>
        private bool quiet;
        /// <summary>
        /// Makes DownloadUpdater wait for the new updater to exit before this process ends.
        /// </summary>
        private bool fromInstaller;
        /// <summary>
        /// Stops the app from being started again after items are applied.
        /// </summary>
        private bool noAutoStart;

        /// <summary>
        /// Files kept as they are locally even when their hash differs; entries are compared with
        /// item.Filename, so they use the same relative form. DoAction honours the list only with
        /// /ignore, while NeedRestart and WriteLocalHashes always apply it.
        /// </summary>
        private readonly string[] ignoreList =
        {
            "App/Garsatra.exe.config"
        };

        protected override async void OnStartup(StartupEventArgs e)
        {
            Version v = Assembly.GetExecutingAssembly().GetName().Version;
            IDisposable sentry = SentrySdk.Init(o =>
            {
                o.Dsn = new Dsn("https://PUBLIC_KEY@sentry.updates.example/PROJECT_ID");
                o.Release = $"{v.Major}.{v.Minor}.{v.Build}";
                o.Environment = "release";
            });

            // Disposing the SDK when the process exits flushes events that are still queued.
            AppDomain.CurrentDomain.ProcessExit += (sender, args) => sentry.Dispose();
            SentrySdk.ConfigureScope(scope => { scope.User = new Sentry.Protocol.User {Username = Environment.UserName}; });

            Dispatcher.UnhandledException += Handle_UnhandledException;

            int index;

            // Any command-line argument turns off reading settings.json, so a relaunch has to pass
            // every flag it needs, as DownloadUpdater does.
            if (e.Args.Length > 0)
            {
                for (index = 0; index < e.Args.Length; index++)
                {
                    string param = e.Args[index];

                    if (param == "/ignore")
                    {
                        useIgnoreList = true;
                    }
                    else if (param == "/quiet")
                    {
                        quiet = true;
                    }
                    else if (param == "/access_token" && e.Args.Length > index + 1)
                    {
                        accessToken = e.Args[index + 1];
                        index++;
                    }
                    else if (param == "/beta")
                    {
                        channel = "beta";
                    }
                    else if (param == "/nsup")
                    {
                        forceUpdate = true;
                    }
                    else if (param == "/nopopups")
                    {
                        forceUpdate = false;
                    }
                    else if (param == "/fromInstaller")
                    {
                        fromInstaller = true;
                    }
                    else if (param == "/noautostart")
                    {
                        noAutoStart = true;
                    }
                }
            }
            else
            {
                // With no arguments the channel comes from settings.json; if the key is missing,
                // the default "stable" is added and written back. A missing file keeps the default
                // and creates nothing.
                string filePath = Path.Combine(updaterPath, "settings.json");

                if (File.Exists(filePath))
                {
                    JObject settings;
                    bool needWrite = false;

                    using (StreamReader file = File.OpenText(filePath))
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        settings = (JObject) await JToken.ReadFromAsync(reader);
                        if (settings.TryGetValue("channel", out JToken value))
                        {
                            channel = value.ToString();
                        }
                        else
                        {
                            settings.Add("channel", channel);
                            needWrite = true;
                        }
                    }

                    // The write happens after the reader is disposed, so the file is no longer
                    // held open.
                    if (needWrite)
                    {
                        File.WriteAllText(filePath, settings.ToString());
                    }
                }
            }

            // Quiet runs close the app before any network check.
            if (quiet)
            {
                KillGarsatra();
            }

            // When the service cannot be reached, the updater exits without checking or changing
            // anything.
            try
            {
                await PingRequest.Send();
            }
            catch
            {
                Shutdown();
                return;
            }

            // The self-update runs first because DownloadUpdater may start a new updater and kill
            // this process; the app check then runs in the new updater.
            await SelfUpdateCheck(accessToken);
            await GarsatraUpdateCheck(forceUpdate, accessToken);

            Shutdown();
        }

        /// <summary>
        /// Only prints the exception; e.Handled stays unset, so the dispatcher's default handling
        /// still follows.
        /// </summary>
        private void Handle_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Console.WriteLine(e.Exception);
        }

        /// <summary>
        /// Matches by process name without extension and kills only the first match; any other
        /// instances keep running.
        /// </summary>
        private static void KillGarsatra()
        {
            Process garsatra = Process.GetProcesses().FirstOrDefault(p => p.ProcessName == "Garsatra");

            garsatra?.Kill();
        }

        /// <summary>
        /// Passing false adds /updateready. The current process is killed right after the start, so
        /// no caller continues past this call.
        /// </summary>
        private void RunGarsatra(bool runAfterUpdate)
        {
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(appPath, "Garsatra.exe")) {UseShellExecute = true};

            if (!runAfterUpdate)
            {
                psi.Arguments = "/updateready";
            }

            Process.Start(psi);
            Process.GetCurrentProcess().Kill();
        }

        private void ContactSupport()
        {
            Process.Start("mailto:support@updates.example");
        }

        /// <summary>
        /// Removes the backup left by an earlier self-update; a failed delete is only logged.
        /// </summary>
        private void DeleteBackup()
        {
            string backupFile = Path.Combine(updaterPath, BackupName);

            if (File.Exists(backupFile))
            {
                try
                {
                    File.Delete(backupFile);
                }
                catch (Exception ex)
                {
                    LogManager.SendError(ex);
                }
            }
        }

        /// <summary>
        /// Compares the exact string from HardwareInfoHelper.CalculateMD5 with the expected hash.
        /// On a mismatch it deletes the file so no bad copy stays on disk, then throws
        /// InvalidDataException for the caller to log or pass on.
        /// </summary>
        private static void VerifyDownloadedFile(string filePath, string expectedHash)
        {
            if (HardwareInfoHelper.CalculateMD5(filePath) == expectedHash)
            {
                return;
            }

            File.Delete(filePath);
            throw new InvalidDataException($"Hash mismatch for downloaded file {Path.GetFileName(filePath)}");
        }

        /// <summary>
        /// Replaces this updater with the given item and relaunches it with the current flags;
        /// every path that gets past verification ends this process.
        /// </summary>
        private void DownloadUpdater(UpdaterItem updater)
        {
            DeleteBackup();

            // Rebuilds the flags so the new updater behaves like this run, e.g. a quiet beta run
            // with token tok gives /access_token "tok" /quiet /beta. /fromInstaller is not passed
            // on.
            string args = string.Empty;

            if (!string.IsNullOrWhiteSpace(accessToken))
            {
                args = "/access_token \"" + accessToken + "\"";
            }

            if (useIgnoreList)
            {
                args += " /ignore";
            }

            if (quiet)
            {
                args += " /quiet";
            }

            if (noAutoStart)
            {
                args += " /noautostart";
            }

            if (channel == "beta")
            {
                args += " /beta";
            }

            if (forceUpdate)
            {
                args += " /nsup";
            }

            string destPath = Path.Combine(updaterPath, updater.Filename);

            // An existing file with the expected hash is already current, so it is started at
            // once. Otherwise it is moved to the backup name to make room for the download; if the
            // move fails, it is logged and the download still goes ahead.
            if (File.Exists(destPath))
            {
                string md5 = HardwareInfoHelper.CalculateMD5(destPath);

                if (md5 != updater.Hash)
                {
                    try
                    {
                        File.Move(destPath, Path.Combine(updaterPath, BackupName));
                    }
                    catch (Exception ex)
                    {
                        LogManager.SendError(ex);
                    }
                }
                else
                {
                    Process.Start(new ProcessStartInfo(destPath) {UseShellExecute = true, Arguments = args});
                    Process.GetCurrentProcess().Kill();
                }
            }


            using (WebClient client = new WebClient())
            {
                client.DownloadFile(updater.Url, destPath);
            }

            // On a hash mismatch VerifyDownloadedFile has already deleted the new file, so the
            // backup is moved back and this run carries on with the old updater.
            try
            {
                VerifyDownloadedFile(destPath, updater.Hash);
            }
            catch (Exception ex)
            {
                LogManager.SendError(ex);

                string backupFile = Path.Combine(updaterPath, BackupName);

                if (File.Exists(backupFile) && !File.Exists(destPath))
                {
                    try
                    {
                        File.Move(backupFile, destPath);
                    }
                    catch (Exception moveEx)
                    {
                        LogManager.SendError(moveEx);
                    }
                }

                return;
            }

            // From the installer, the new updater runs with no window and this process waits for
            // it to exit before ending; otherwise the new updater is started normally and this
            // process ends at once.
            if (fromInstaller)
            {
                Process process = Process.Start(new ProcessStartInfo(destPath)
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    Arguments = args
                });

                // If no process was started, returns without killing this process, so OnStartup
                // goes on to the app check.
                if (process == null)
                {
                    return;
                }

                process.WaitForExit();
                process.Close();
            }
            else
            {
                Process.Start(new ProcessStartInfo(destPath) {UseShellExecute = true, Arguments = args});
            }

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Installs the .NET Framework version named in item.Filename when the installed one is
        /// older. Returns true only when the installer was started and has exited; failures are
        /// logged and return false.
        /// </summary>
        private bool DownloadFramework(UpdaterItem item)
        {
            try
            {
                Version installedFramework = SystemInfoHelper.GetNetFrameworkVersion();
                Version.TryParse(item.Filename, out Version frameworkFromInfo);

                if (installedFramework < frameworkFromInfo)
                {
                    string tempPath = Path.Combine(GarsatraFolder, "Temp");
                    // The installer is cached in Temp under a name built from the version, e.g.
                    // Filename "4.8" gives "Microsoft .NET Framework 4.8.exe".
                    string frameworkInstaller = Path.Combine(tempPath, $"Microsoft .NET Framework {item.Filename}.exe");

                    if (!Directory.Exists(tempPath))
                    {
                        Directory.CreateDirectory(tempPath);
                    }

                    // A cached installer with the right hash is reused; a stale one is deleted and
                    // downloaded again.
                    if (File.Exists(frameworkInstaller))
                    {
                        string md5 = HardwareInfoHelper.CalculateMD5(frameworkInstaller);

                        if (md5 != item.Hash)
                        {
                            try
                            {
                                File.Delete(frameworkInstaller);

                                using (WebClient client = new WebClient())
                                {
                                    if (!Directory.Exists(Path.GetDirectoryName(frameworkInstaller)))
                                    {
                                        Directory.CreateDirectory(
                                            Path.GetDirectoryName(frameworkInstaller) ??
                                            throw new InvalidOperationException());
                                    }

                                    client.DownloadFile(item.Url, frameworkInstaller);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.SendError(ex);
                            }
                        }
                    }
                    else
                    {
                        using (WebClient client = new WebClient())
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(frameworkInstaller)))
                            {
                                Directory.CreateDirectory(
                                    Path.GetDirectoryName(frameworkInstaller) ?? throw new InvalidOperationException());
                            }

                            client.DownloadFile(item.Url, frameworkInstaller);
                        }
                    }

                    // Throws on a bad download, and the outer catch turns that into false.
                    VerifyDownloadedFile(frameworkInstaller, item.Hash);

                    // Runs elevated through the runas verb with silent, no-restart arguments, and
                    // blocks until setup exits.
                    Process process = Process.Start(new ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = frameworkInstaller,
                        Arguments = "/q /norestart",
                        Verb = "runas"
                    });

                    if (process == null)
                    {
                        return false;
                    }

                    process.WaitForExit();
                    process.Close();

                    return true;
                }
            }
            catch (Exception e)
            {
                LogManager.SendError(e);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Shows progress unless quiet, then closes the app so its files can be replaced.
        /// </summary>
        private void PrepareForUpdate()
        {
            if (!quiet)
            {
                UpdateWindow window = new UpdateWindow();
                window.Show();
            }

            KillGarsatra();
        }

        /// <summary>
        /// Sets the forceupdate flag, then starts the app with /updateready, since forceUpdate is
        /// false on every path that calls this, and ends this process.
        /// </summary>
        private void SendNotification()
        {
            WriteForceFlag();
            RunGarsatra(forceUpdate);
        }

        /// <summary>
        /// Sets forceupdate to true in settings.json, creating the file with channel "stable" when
        /// it is missing; errors are only logged.
        /// </summary>
        private void WriteForceFlag()
        {
            string filePath = Path.Combine(updaterPath, "settings.json");

            try
            {
                if (File.Exists(filePath))
                {
                    JObject settings;
                    using (StreamReader file = File.OpenText(filePath))
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        settings = (JObject) JToken.ReadFrom(reader);
                        if (settings.TryGetValue("forceupdate", out JToken value))
                        {
                            settings["forceupdate"] = true;
                        }
                        else
                        {
                            settings.Add("forceupdate", true);
                        }
                    }

                    File.WriteAllText(filePath, settings.ToString());
                }
                else
                {
                    JObject settings = new JObject(
                        new JProperty("channel", "stable"),
                        new JProperty("forceupdate", true));

                    File.WriteAllText(filePath, settings.ToString());
                }
            }
            catch (Exception e)
            {
                LogManager.SendError(e);
            }
        }

        /// <summary>
        /// Stores the version being replaced under "previous", using the same read-modify-write
        /// steps as WriteForceFlag.
        /// </summary>
        private void WritePreviousVersion(string version)
        {
            string filePath = Path.Combine(updaterPath, "settings.json");

            try
            {
                if (File.Exists(filePath))
                {
                    JObject settings;
                    using (StreamReader file = File.OpenText(filePath))
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        settings = (JObject) JToken.ReadFrom(reader);
                        if (settings.TryGetValue("previous", out JToken value))
                        {
                            settings["previous"] = version;
                        }
                        else
                        {
                            settings.Add("previous", version);
                        }
                    }

                    File.WriteAllText(filePath, settings.ToString());
                }
                else
                {
                    JObject settings = new JObject(
                        new JProperty("channel", "stable"),
                        new JProperty("previous", version));

                    File.WriteAllText(filePath, settings.ToString());
                }
            }
            catch (Exception e)
            {
                LogManager.SendError(e);
            }
        }

        /// <summary>
        /// Drops forceupdate after a forced update in which no item failed; the file is rewritten
        /// only when the key was present. A missing file is created holding only the channel.
        /// </summary>
        private void RemoveForceUpdateFlag()
        {
            string filePath = Path.Combine(updaterPath, "settings.json");

            try
            {
                if (File.Exists(filePath))
                {
                    JObject settings;
                    bool needWrite = false;

                    using (StreamReader file = File.OpenText(filePath))
                    using (JsonTextReader reader = new JsonTextReader(file))
                    {
                        settings = (JObject) JToken.ReadFrom(reader);
                        if (settings.TryGetValue("forceupdate", out JToken value))
                        {
                            settings.Property("forceupdate")?.Remove();
                            needWrite = true;
                        }
                    }

                    if (needWrite)
                    {
                        File.WriteAllText(filePath, settings.ToString());
                    }
                }
                else
                {
                    JObject settings = new JObject(new JProperty("channel", "stable"));

                    File.WriteAllText(filePath, settings.ToString());
                }
            }
            catch (Exception e)
            {
                LogManager.SendError(e);
            }
        }

        /// <summary>
        /// Maps the one-character action code from the server to UpdaterActions; null, blank or
        /// unknown codes give Unknown.
        /// </summary>
        private UpdaterActions GetAction(string action)
        {
            if (string.IsNullOrWhiteSpace(action))
            {
                return UpdaterActions.Unknown;
            }

            switch (action)
            {
                case "+":
                    return UpdaterActions.AddFile;
                case "-":
                    return UpdaterActions.RemoveFile;
                case "f":
                    return UpdaterActions.UpdateFramework;
                case "i":
                    return UpdaterActions.RunMsi;
                case "e":
                    return UpdaterActions.RunExe;
                default:
                    return UpdaterActions.Unknown;
            }
        }

        /// <summary>
        /// Applies one item. AddFile keeps a file whose hash matches and otherwise downloads and
        /// verifies it; RemoveFile deletes it; UpdateFramework runs DownloadFramework. Other action
        /// codes change nothing here. Download and hash errors pass up to the caller's loop.
        /// </summary>
        private void DoAction(UpdaterItem item, IEnumerable<string> ignoreList)
        {
            if (GetAction(item.Action) == UpdaterActions.AddFile)
            {
                string filePath = Path.Combine(GarsatraFolder, item.Filename);

                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? throw new InvalidOperationException());
                }

                if (File.Exists(filePath))
                {
                    string md5 = HardwareInfoHelper.CalculateMD5(filePath);

                    if (md5 != item.Hash)
                    {
                        // With /ignore, a listed file that differs is left untouched.
                        if (useIgnoreList && ignoreList.Contains(item.Filename))
                        {
                            return;
                        }

                        // A failed delete is logged and the download is still attempted over the
                        // existing file.
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch (Exception ex)
                        {
                            LogManager.SendError(ex);
                        }
                    }
                    else
                    {
                        return;
                    }
                }


                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(item.Url, filePath);
                }

                VerifyDownloadedFile(filePath, item.Hash);
            }

            if (GetAction(item.Action) == UpdaterActions.RemoveFile)
            {
                string filePath = Path.Combine(GarsatraFolder, item.Filename);

                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception ex)
                    {
                        LogManager.SendError(ex);
                    }
                }
            }

            if (GetAction(item.Action) == UpdaterActions.UpdateFramework)
            {
                DownloadFramework(item);
            }
        }

        /// <summary>
        /// Decides whether one item needs a repair of the installed build. A missing AddFile file
        /// is downloaded here and counts as a change; an existing one counts only when it is not
        /// ignored and its hash differs. An existing RemoveFile target counts, and a framework item
        /// counts when DownloadFramework installed it.
        /// </summary>
        private bool NeedRestart(UpdaterItem item, IEnumerable<string> ignoreList)
        {
            if (GetAction(item.Action) == UpdaterActions.AddFile)
            {
                string filePath = Path.Combine(GarsatraFolder, item.Filename);

                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath) ?? throw new InvalidOperationException());
                }

                if (File.Exists(filePath))
                {
                    if (ignoreList.Contains(item.Filename))
                    {
                        return false;
                    }

                    string md5 = HardwareInfoHelper.CalculateMD5(filePath);

                    return md5 != item.Hash;
                }

                using (WebClient client = new WebClient())
                {
                    client.DownloadFile(item.Url, filePath);
                }

                VerifyDownloadedFile(filePath, item.Hash);

                return true;
            }

            if (GetAction(item.Action) == UpdaterActions.RemoveFile)
            {
                string filePath = Path.Combine(GarsatraFolder, item.Filename);

                if (File.Exists(filePath))
                {
                    return true;
                }
            }

            if (GetAction(item.Action) == UpdaterActions.UpdateFramework)
            {
                return DownloadFramework(item);
            }

            return false;
        }

        /// <summary>
        /// Records the expected hash of each AddFile item not on the ignore list in files.json,
        /// keyed by full path under GarsatraFolder. Duplicate filenames make ToDictionary throw,
        /// which is logged and leaves the file unwritten.
        /// </summary>
        private void WriteLocalHashes(IEnumerable<UpdaterItem> items, IEnumerable<string> ignoreList)
        {
            try
            {
                Dictionary<string, string> hashes = items
                    .Where(item => GetAction(item.Action) == UpdaterActions.AddFile)
                    .Where(item => !ignoreList.Contains(item.Filename))
                    .ToDictionary(item => Path.Combine(GarsatraFolder, item.Filename), item => item.Hash);

                File.WriteAllText(Path.Combine(updaterPath, "files.json"), JsonConvert.SerializeObject(hashes));
            }
            catch (Exception e)
            {
                LogManager.SendError(e);
            }
        }

        /// <summary>
        /// Any error here is swallowed without being logged.
        /// </summary>
        private void DeleteLocalHashes()
        {
            try
            {
                string hashesFilePath = Path.Combine(updaterPath, "files.json");

                if (File.Exists(hashesFilePath))
                {
                    File.Delete(hashesFilePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Installs the full release of the channel. Forced runs close the app, apply every item
        /// and clear the force flag only if no item failed. Non-forced runs notify the app through
        /// SendNotification, which ends this process before any item is applied.
        /// </summary>
        private async Task DownloadBuild(bool forceUpdate, string accessToken = null)
        {
            DeleteLocalHashes();

            // Passes null as the build, where IntegrityCheck passes the installed version.
            string result = await GetFullReleaseRequest.Send(channel, null, accessToken);
            UpdaterResponse updateResult = JsonConvert.DeserializeObject<UpdaterResponse>(result);

            if (!Directory.Exists(appPath))
            {
                try
                {
                    Directory.CreateDirectory(appPath);
                }
                catch (Exception ex)
                {
                    LogManager.SendError(ex);
                }
            }

            bool success = false;
            bool startAfterUpdate = false;

            // An empty item list leaves success and startAfterUpdate false, so nothing is applied
            // or restarted.
            if (updateResult.Items.Count > 0)
            {
                if (forceUpdate)
                {
                    PrepareForUpdate();
                    success = true;
                }
                else
                {
                    SendNotification();
                }

                if (!noAutoStart)
                {
                    startAfterUpdate = true;
                }
            }

            foreach (UpdaterItem item in updateResult.Items)
            {
                try
                {
                    DoAction(item, ignoreList);
                }
                catch (Exception e)
                {
                    LogManager.SendError(e);
                    // One failed item keeps forceupdate set in settings.json; the remaining items
                    // are still processed.
                    success = false;
                }
            }

            if (success)
            {
                RemoveForceUpdateFlag();
            }

            if (startAfterUpdate)
            {
                RunGarsatra(true);
            }
        }

        /// <summary>
        /// Compares the installed build with the server's file list for that build. A
        /// TransportException carrying NotFound leads to a full DownloadBuild instead. Other
        /// transport errors leave updateResult null and skip the check, and any other exception
        /// goes up to GarsatraUpdateCheck.
        /// </summary>
        private async Task IntegrityCheck(bool forceUpdate, string build, string accessToken = null)
        {
            UpdaterResponse updateResult = null;

            try
            {
                string result = await GetFullReleaseRequest.Send(channel, build, accessToken);
                updateResult = JsonConvert.DeserializeObject<UpdaterResponse>(result);
            }
            catch (Exception e)
            {
                switch (e)
                {
                    case TransportException exception:

                        if (exception.Message.Contains("Received exception with HTTP status code: NotFound"))
                        {
                            await DownloadBuild(forceUpdate, accessToken);
                            return;
                        }

                        break;
                    default:
                        throw;
                }
            }

            if (!Directory.Exists(appPath))
            {
                try
                {
                    Directory.CreateDirectory(appPath);
                }
                catch (Exception ex)
                {
                    LogManager.SendError(ex);
                }
            }



            // needRestart holds the result for the last item checked, so the loop stops at the
            // first item that needs repair and later items are not checked.
            bool needRestart = false;

            if (updateResult != null)
            {
                foreach (UpdaterItem item in updateResult.Items)
                {
                    try
                    {
                        needRestart = NeedRestart(item, ignoreList);

                        if (needRestart)
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.SendError(e);
                    }
                }

                // Written whether or not a repair follows, so files.json matches the listing for
                // the installed build.
                WriteLocalHashes(updateResult.Items, ignoreList);

                // A repair closes the app, applies every item again and restarts the app;
                // RunGarsatra ends this process, so the diff step in GarsatraUpdateCheck does not
                // run.
                if (needRestart)
                {
                    KillGarsatra();

                    foreach (UpdaterItem item in updateResult.Items)
                    {
                        try
                        {
                            DoAction(item, ignoreList);
                        }
                        catch (Exception e)
                        {
                            LogManager.SendError(e);
                        }
                    }

                    RunGarsatra(true);
                }
            }
        }

        /// <summary>
        /// Fetches the latest updater item; only the first item is used.
        /// </summary>
        private async Task SelfUpdateCheck(string accessToken = null)
        {
            DeleteBackup();

            string result = await SelfUpdateRequest.Send(accessToken);

            UpdaterResponse updaterResult = JsonConvert.DeserializeObject<UpdaterResponse>(result);

            if (updaterResult.Items.Count > 0)
            {
                UpdaterItem updaterItem = updaterResult.Items.FirstOrDefault();

                if (updaterItem == null)
                {
                    LogManager.SendError(new Exception("Can't get updater from response.Items"));
                    return;
                }

                // When running from updaterPath with that file present, the updater is replaced
                // only if its hash differs. When running from anywhere else, or with the file
                // absent, the updater is always installed into updaterPath.
                if (Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) == updaterPath && File.Exists(Path.Combine(updaterPath, updaterItem.Filename)))
                {
                    if (HardwareInfoHelper.CalculateMD5(Path.Combine(updaterPath, updaterItem.Filename)) !=
                        updaterItem.Hash)
                    {
                        DownloadUpdater(updaterItem);
                    }
                }
                else
                {
                    DownloadUpdater(updaterItem);
                }
            }
            else
            {
                LogManager.SendError(new Exception("Can't find updater in SelfUpdateRequest"));
            }
        }

        /// <summary>
        /// With an installed app, the version comes from the FileVersion of Garsatra.Library.dll;
        /// the build is repaired first, then the diff from that version is applied. Without
        /// subfolders in appPath or without that library, a full build is installed with
        /// forceUpdate true, whatever the flag says.
        /// </summary>
        private async Task GarsatraUpdateCheck(bool forceUpdate, string accessToken = null)
        {
            if (Directory.Exists(appPath) && Directory.GetDirectories(appPath).Length != 0)
            {
                string libPath = Path.Combine(appPath, "Garsatra.Library.dll");

                if (File.Exists(libPath))
                {
                    FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(libPath);
                    string version = fileInfo.FileVersion;

                    try
                    {
                        await IntegrityCheck(forceUpdate, version, accessToken);
                    }
                    catch (Exception ex)
                    {
                        // A failed integrity check stops here, so no diff is applied on top of a
                        // build in an unknown state.
                        LogManager.SendError(ex);
                        return;
                    }

                    try
                    {
                        string result = await GetDiffUpdateRequest.Send(version, accessToken);
                        UpdaterResponse updateResult = JsonConvert.DeserializeObject<UpdaterResponse>(result);

                        bool success = false;
                        bool startAfterUpdate = false;

                        if (updateResult.Items.Count > 0)
                        {
                            // ProductVersion is saved before any change, so the version being
                            // replaced stays recorded.
                            WritePreviousVersion(fileInfo.ProductVersion);

                            if (forceUpdate)
                            {
                                PrepareForUpdate();
                                success = true;
                            }
                            else
                            {
                                SendNotification();
                            }

                            if (!noAutoStart)
                            {
                                startAfterUpdate = true;
                            }
                        }

                        foreach (UpdaterItem item in updateResult.Items)
                        {
                            try
                            {
                                DoAction(item, ignoreList);
                            }
                            catch (Exception e)
                            {
                                LogManager.SendError(e);
                                success = false;
                            }
                        }

                        // files.json described the build before the diff, so it is removed here;
                        // the next IntegrityCheck writes it again.
                        DeleteLocalHashes();

                        if (success)
                        {
                            RemoveForceUpdateFlag();
                        }

                        if (startAfterUpdate)
                        {
                            RunGarsatra(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.SendError(ex);
                    }

                    // Returns after the diff path, so the full install below runs only when no app
                    // is installed.
                    return;
                }
            }

            await DownloadBuild(true, accessToken);
        }
    }
}
