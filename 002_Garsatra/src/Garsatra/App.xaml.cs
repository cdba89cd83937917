/*
 * Starts the desktop application. After a single-instance check, it sets up Sentry error reporting
 * and keeps the updater's settings and file manifest under the local application data folder. It
 * runs the external updater in forced mode when those files call for it. It then loads the library
 * assembly, creates GarsatraRun by reflection, hooks its NeedShutdown event to Handle_Shutdown and
 * invokes Run with the parsed command line. A forced update, or a failure while creating
 * GarsatraRun or running it, ends in CheckUpdater(true) followed by killing the process.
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
using System.Windows.Threading;
using Core.Executable;
using Core.Executable.Helpers;
using Garsatra.Alert;
using Garsatra.Properties;
using Garsatra.Updater;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NativeHelpers;
using Sentry;
using Sentry.Protocol;

namespace Garsatra
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App
	{
		/// <summary>
		/// Stays null until the library type is resolved, and Handle_UnhandledException checks for
		/// that.
		/// </summary>
		private static Type GarsatraRunType { get; set; }


		private static readonly string ApplicationName = Assembly.GetEntryAssembly()?.GetName().Name;
		private static readonly string GarsatraFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garsatra");
		/// <summary>
		/// Updater.exe, settings.json and files.json all live under this folder.
		/// </summary>
		private readonly string _updaterPath = Path.Combine(GarsatraFolder, "Updater");
		
		protected override async void OnStartup(StartupEventArgs e)
		{
			var parameters = CmdLineArgumentsReader.ParseCommandLineArguments(e.Args);

			if (OneInstanceProtector.IsAllowedToStart())
			{
				var version = Assembly.GetExecutingAssembly().GetName().Version;
				var sentry = SentrySdk.Init(o =>
				{
					o.Dsn = new Dsn("https://SENTRY_PUBLIC_KEY@sentry.example/5");
					o.Release = $"{version.Major}.{version.Minor}.{version.Build}";
					o.Environment = "release";
				});
				
				SentrySdk.ConfigureScope(scope =>
				{
					scope.User = new User {Username = Environment.UserName };
				});
				
				// Disposes the handle returned by Init when the process exits.
				AppDomain.CurrentDomain.ProcessExit += delegate(object sender, EventArgs args)
				{
					sentry.Dispose();
				};
				
				var settingsPath = Path.Combine(_updaterPath, "settings.json");
				try
				{
					if (!Directory.Exists(_updaterPath))
					{
						Directory.CreateDirectory(_updaterPath);
					}
					
					if (File.Exists(settingsPath))
					{
						using (var file = File.OpenText(settingsPath))
						using (JsonTextReader reader = new JsonTextReader(file))
						{
							// A root that is not an object makes this cast throw, which leads to
							// the catch below that rewrites the default settings.
							JObject json = (JObject) await JToken.ReadFromAsync(reader);
							// Only a true "forceupdate" value forces the updater and ends this
							// process; a missing or false flag lets startup continue.
							if (json.TryGetValue("forceupdate", out var token) && token.Value<bool>())
							{
								await CheckUpdater(true);
								Process.GetCurrentProcess().Kill();
							}
						}
					}
					else
					{
						JObject json = new JObject(new JProperty("channel", "stable"));
						File.WriteAllText(settingsPath, json.ToString());
					}
				}
				catch(Exception ex)
				{
					// Any failure while reading or parsing resets the settings to the stable
					// channel and reports the error.
					JObject json = new JObject(new JProperty("channel", "stable"));
					File.WriteAllText(settingsPath, json.ToString());
					LogManager.SendError(ex);
				}

				try
				{
					string filesPath = Path.Combine(_updaterPath, "files.json");
					bool needStartUpdater = false;
					if (File.Exists(filesPath))
					{
						var jsonFile = File.ReadAllText(filesPath);
						var json = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonFile);
						// The manifest maps file paths to expected MD5 hashes. One missing file or
						// one hash mismatch is enough: for example, {"lib.dll": ...} with lib.dll
						// deleted forces an update.
						if (json.Any(item => !File.Exists(item.Key) || HardwareInfoHelper.CalculateMD5(item.Key) != item.Value))
						{
							needStartUpdater = true;
						}

						if (needStartUpdater)
						{
							await CheckUpdater(true);
							Process.GetCurrentProcess().Kill();
						}
					}
				}
				catch(Exception ex)
				{
					LogManager.SendError(ex);
				}

				try
				{
					// This regular check starts the updater without "/nsup" when it exists, and
					// startup continues.
					await CheckUpdater();
				}
				catch {}
			}
			else
			{
				Shutdown();
				return;
			}
			
			try
			{
				PerMonitorDPIHelper.SetPerMonitorDPIAware();
			}
			catch {}

			// A null assembly shows an error window, puts the email the user enters into the
			// Sentry scope, reports the failure and kills the process.
			var assembly = ApplicationResolver.GetLibraryAssembly();
			if (assembly == null)
			{
				var wnd = new AlertManagerWeb(Garsatra.Properties.Resources.ErrorWindow_Title, Garsatra.Properties.Resources.ErrorWindow,
							Garsatra.Properties.Resources.ErrorWindow_Feedback, "OK", OpenGuide);

				wnd.ShowDialog();
				
				SentrySdk.ConfigureScope(scope =>
				{
					scope.User.Email = wnd.UserEmail;
				});

				SentrySdk.CaptureException(new Exception("Can't load garsatra library"));
				Process.GetCurrentProcess().Kill();
				return;
			}

			try
			{
				var type = assembly.GetType("Garsatra.GarsatraRun");

				GarsatraRunType = type;
				
				var instance = Activator.CreateInstance(type);

				var runMethod = type.GetMethod("Run");
				
				var needShutdownEvent = type.GetEvent("NeedShutdown");
				// Binds by method name, so renaming Handle_Shutdown or changing its signature
				// makes CreateDelegate throw here.
				needShutdownEvent.AddEventHandler(instance, Delegate.CreateDelegate(needShutdownEvent.EventHandlerType, this, "Handle_Shutdown"));

				// The parsed arguments become Run's single argument; if type has no Run method,
				// nothing runs.
				runMethod?.Invoke(instance, new object[] { parameters });
			}
			catch (FileNotFoundException)
			{
				await CheckUpdater(true);
				Process.GetCurrentProcess().Kill();
			}
			catch (TargetInvocationException)
			{
				await CheckUpdater(true);
				Process.GetCurrentProcess().Kill();
			}
		}


		private void Handle_Shutdown(object sender, EventArgs e)
		{
			// Releases the single-instance guard before shutting down, so a later launch is
			// allowed to start.
			OneInstanceProtector.Release();
			Current.Shutdown();
		}

		/// <summary>
		/// Logs and swallows every exception, so awaiting this method never throws into OnStartup.
		/// </summary>
		private async Task CheckUpdater(bool forceUpdate = false)
		{
			try
			{
				var updaterPath = Path.Combine(_updaterPath, "Updater.exe");
				
				if (!Directory.Exists(_updaterPath))
				{
					Directory.CreateDirectory(_updaterPath);
				}

				if (!File.Exists(updaterPath))
				{
					// Runs only when Updater.exe is absent, and downloads just the first listed
					// item.
					var response = await UpdaterRequest.Send();
					var updaterResponse = JsonConvert.DeserializeObject<UpdaterResponse>(response);
					if (updaterResponse.Items.Count > 0)
					{
						var item = updaterResponse.Items.FirstOrDefault();
						if (item == null) return;
						// The trailing separator stops a sibling folder such as "Updater2" from
						// matching the prefix, and a Filename such as "..\x.exe" that resolves
						// outside the folder is skipped.
						var basePath = Path.GetFullPath(_updaterPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
						var targetPath = Path.GetFullPath(Path.Combine(basePath, item.Filename));
						if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) return;
						using (var webClient = new WebClient())
						{
							webClient.DownloadFile(item.Url, targetPath);
						}
					}
				}

				// Starts only a file named Updater.exe, so a downloaded item with another name is
				// not launched.
				if (File.Exists(updaterPath))
				{
					var processStartInfo = new ProcessStartInfo(updaterPath) {UseShellExecute = true};
					if (forceUpdate)
					{
						processStartInfo.Arguments = "/nsup";
					}
					Process.Start(processStartInfo);
				}
			}
			catch (Exception ex)
			{
				LogManager.SendError(ex);
			}
		}

		private static void OpenGuide()
		{
			Process.Start("https://guide.example/windows-how-to-completely-reinstall");
		}
		
		private void Handle_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			try
			{
				// Creates a new GarsatraRun instead of the running one, only to call GetUserEmail.
				var instance = GarsatraRunType != null ? Activator.CreateInstance(GarsatraRunType) : null;
				var method = GarsatraRunType?.GetMethod("GetUserEmail");
				var result = method?.Invoke(instance, null);
				
				// Only a string result shows the dialog; null or any other type skips it and goes
				// straight to reporting.
				switch (result)
				{
					case string email:
						if (!string.IsNullOrWhiteSpace(email))
						{
							SentrySdk.ConfigureScope(scope =>
							{
								scope.User.Email = email;
							});
							
							var wnd = new AlertManagerWeb(Garsatra.Properties.Resources.ErrorWindow_Title, Garsatra.Properties.Resources.ErrorWindow,
								Garsatra.Properties.Resources.ErrorWindow_Feedback, "OK", OpenGuide, email);

							wnd.ShowDialog();

							// The scope email is replaced only when the user changed the prefilled
							// address.
							if (email != wnd.UserEmail)
							{
								SentrySdk.ConfigureScope(scope =>
								{
									scope.User.Email = wnd.UserEmail;
								});
							}
						}
						else
						{
							var wnd = new AlertManagerWeb(Garsatra.Properties.Resources.ErrorWindow_Title, Garsatra.Properties.Resources.ErrorWindow,
								Garsatra.Properties.Resources.ErrorWindow_Feedback, "OK", OpenGuide);

							wnd.ShowDialog();

							SentrySdk.ConfigureScope(scope =>
							{
								scope.User.Email = wnd.UserEmail;
							});
						}

						break;
				}

				SentrySdk.CaptureException(e.Exception);
				// Writes the full exception to the Windows event log under the entry assembly's
				// name, with event id 1000.
				EventLog.WriteEntry(ApplicationName, e.Exception.ToString(), EventLogEntryType.Error, 1000);
			}
			catch (Exception exception)
			{
				// Failures inside this handler are only printed to the console.
				Console.WriteLine(exception.ToString());
			}
		}
	}
}
