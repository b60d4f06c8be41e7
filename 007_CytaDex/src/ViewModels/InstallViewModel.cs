/*
 * Drives a setup program's user interface from a bootstrapper engine. It subscribes to the
 * engine's detect, plan, apply, cache, execute and files-in-use callbacks and turns them into
 * bindable state (InstallState, DetectState, Progress, Message) and commands. The constructor
 * prepares engine variables in a fixed order: platform check, command-line variables, install
 * language, license text, then the admin config path. Later, detection may plan an action on its
 * own. PlanComplete starts apply, and ApplyComplete records the final result and may close the
 * dispatcher. Cancellation is cooperative: ConfirmCancel sets Canceled, and each progress-style
 * callback, under lock(this), answers Result.Cancel from then on.
 */
namespace CytaDex.ViewModels
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Threading;
	using System.Windows.Input;
	using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
	using Microsoft.Tools.WindowsInstallerXml.UX;
	using Models;
	using Microsoft.Win32;
	using Properties;
	using Views;

	/// <summary>
	/// Model data for the theme.
	/// </summary>
	public class InstallViewModel : PropertyNotifyBase
	{
		/// <summary>
		/// Overall phase of the run. Its setter also drives the status text through
		/// LocalizedPackageName.
		/// </summary>
		private InstallationState installState;
		private DetectionState detectState;
		private bool canceled;

		private string package;
		private string message;

		/// <summary>
		/// Number of apply phases reported by ApplyPhaseCount; totalProgress divides the summed
		/// cache and execute percentages by it.
		/// </summary>
		private int progressPhases;
		private int progress;
		private int cacheProgress;
		private int executeProgress;

		/// <summary>
		/// Product code of the related bundle reported with an Upgrade relation; PlanRelatedBundle
		/// leaves that bundle's requested state untouched.
		/// </summary>
		private string updateBundleId;

		private const string SignProLCID = "LCID";
		/// <summary>
		/// Once any files-in-use prompt ends in Ignore, this stays true, and all later files-in-use
		/// callbacks are ignored without showing a dialog.
		/// </summary>
		private bool filesInUseIgnored = false;

		/// <summary>
		/// Per package or container id, how many times ResolveSource has been called; it caps
		/// download attempts.
		/// </summary>
		private Dictionary<string, int> downloadRetries = new Dictionary<string, int>();
		/// <summary>
		/// Per package id, the state kept between repeated files-in-use callbacks so that the
		/// dialog is not shown twice for one request.
		/// </summary>
		private Dictionary<string, FilesInUseInfo> filesInUse = new Dictionary<string, FilesInUseInfo>();

		/// <summary>
		/// Coarse progress of the whole run. Each name is also used as a resource key for the
		/// status text.
		/// </summary>
		public enum InstallationState
		{
			Initializing,
			Detecting,
			Waiting,
			Planning,
			Applying,
			Applied,
			Failed,
			RestartRequired,
		};

		/// <summary>
		/// How the installed product relates to this bundle. Absent disables the Uninstall and
		/// Repair commands.
		/// </summary>
		public enum DetectionState
		{
			Unknown,
			Absent,
			Present,
			Newer,
			Older,
		};

		/// <summary>
		/// The setup steps below read engine variables written by earlier ones. For example,
		/// parseCommandLine must run before setInstallLanguage and getLicense, which read Language
		/// and LicFile. Any step that calls Error throws InstallationException, so the constructor
		/// itself can fail.
		/// </summary>
		public InstallViewModel(Model model)
			: base()
		{
			this.Model = model;

			this.InstallState = InstallationState.Initializing;

			// wire up event handlers into the engine
			this.WireUpEventHandlers();
			this.WireUpCommandHandlers(model);

			checkPlatform();
			parseCommandLine();
			setInstallLanguage();
			getLicense();
			checkAdminConfig();
		}

		/// <summary>
		/// Maps supported culture names to Windows LCIDs. zh-SG shares zh-CN's 2052, and zh-HK and
		/// zh-MO share zh-TW's 1028, so the 16 names give 13 distinct LCIDs.
		/// </summary>
		private class LanguageSupport
		{
			private static Dictionary<string, int> languages = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
			{
				{ "de-DE", 1031 }, { "en-US", 1033 }, { "es-ES", 1034 }, { "fr-FR", 1036 },
				{ "it-IT", 1040 }, { "ja-JP", 1041 }, { "ko-KR", 1042 }, { "nl-NL", 1043 },
				{ "pl-PL", 1045 }, { "pt-BR", 1046 }, { "ru-RU", 1049 }, { "zh-CN", 2052 },
				{ "zh-TW", 1028 }, { "zh-SG", 2052 }, { "zh-HK", 1028 }, { "zh-MO", 1028 }
			};

			/// <summary>
			/// One culture per supported LCID, for the welcome page's language list.
			/// </summary>
			public static IEnumerable<CultureInfo> Cultures => languages.Values.Distinct().Select(CultureInfo.GetCultureInfo);

			/// <summary>
			/// Treats an LCID as supported only if the runtime knows it and it is one of the
			/// table's values. An unknown LCID makes GetCultureInfo throw, which ends in false.
			/// </summary>
			public static bool IsSupported(int lcid)
			{
				try
				{
					CultureInfo ci = CultureInfo.GetCultureInfo(lcid);
					if (ci !=null && LanguageSupport.languages.ContainsValue(ci.LCID))
						return true;
				}
				catch (Exception)
				{

				}
				return false;
			}

			/// <summary>
			/// Looser than GetSupportedLCID. Besides an exact name, any key sharing the two-letter
			/// language counts. "fr-CA" is supported through fr-FR, and plain "zh" is supported
			/// because five keys start with "zh".
			/// </summary>
			public static bool IsSupported(string name)
			{
				if (languages.ContainsKey(name))
					return true;

				try
				{
					CultureInfo ci = CultureInfo.GetCultureInfo(name);
					if (ci != null)
						return languages.Where(item => item.Key.StartsWith(ci.TwoLetterISOLanguageName)).Select(item => item.Value).Count() > 0;
				}
				catch (Exception)
				{

				}
				return false;
			}


			/// <summary>
			/// Returns the LCID for an exact name, or the one LCID for a language whose two-letter
			/// code matches exactly one key; otherwise 0. "pt-PT" gives 1046 via pt-BR, but "zh"
			/// matches five keys and gives 0. A name the runtime rejects also gives 0.
			/// </summary>
			public static int GetSupportedLCID(string name)
			{
				if (languages.ContainsKey(name))
					return languages[name];

				try
				{
					CultureInfo ci = CultureInfo.GetCultureInfo(name);
					var list = languages.Where(item => item.Key.StartsWith(ci.TwoLetterISOLanguageName)).Select(item => item.Value);
					list?.Count();
					if (list != null && list.Count() == 1)
						return list.First();
				}
				catch (Exception)
				{

				}
				return 0;
			}
		}

		/// <summary>
		/// Per-package record: callCount counts files-in-use callbacks, and result keeps the answer
		/// last chosen in the dialog.
		/// </summary>
		private class FilesInUseInfo
		{
			public int callCount;
			public Result result;
		}

		/// <summary>
		/// All of the view model's reaction to the engine comes through these subscriptions. The
		/// handlers run on the engine's callback thread, so UI work in them is marshalled to
		/// SignProBootstrapperApp.Dispatcher.
		/// </summary>
		private void WireUpEventHandlers()
		{
			this.Model.BootstrapperApplication.DetectPackageComplete += new EventHandler<DetectPackageCompleteEventArgs>(this.DetectPackageComplete);
			this.Model.BootstrapperApplication.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(this.PlanPackageBegin);
			this.Model.BootstrapperApplication.PlanComplete += new EventHandler<PlanCompleteEventArgs>(this.PlanComplete);

			this.Model.BootstrapperApplication.ApplyComplete += new EventHandler<ApplyCompleteEventArgs>(this.ApplyComplete);
			this.Model.BootstrapperApplication.ApplyBegin += new EventHandler<ApplyBeginEventArgs>(this.ApplyBegin);
			this.Model.BootstrapperApplication.Progress += new EventHandler<ProgressEventArgs>(this.ApplyProgress);
			this.Model.BootstrapperApplication.ExecutePackageBegin += new EventHandler<ExecutePackageBeginEventArgs>(this.ExecutePackageBegin);
			this.Model.BootstrapperApplication.ExecutePackageComplete += new EventHandler<ExecutePackageCompleteEventArgs>(this.ExecutePackageComplete);
			this.Model.BootstrapperApplication.ExecuteMsiMessage += new EventHandler<ExecuteMsiMessageEventArgs>(this.ExecuteMsiMessage);

			this.Model.BootstrapperApplication.DetectRelatedBundle += new EventHandler<DetectRelatedBundleEventArgs>(this.DetectRelatedBundle);
			this.Model.BootstrapperApplication.PlanRelatedBundle += new EventHandler<PlanRelatedBundleEventArgs>(this.PlanRelatedBundle);
			this.Model.BootstrapperApplication.DetectBegin += new EventHandler<DetectBeginEventArgs>(this.DetectBegin);
            this.Model.BootstrapperApplication.DetectComplete += new EventHandler<DetectCompleteEventArgs>(this.DetectComplete);
            this.Model.BootstrapperApplication.ResolveSource += new EventHandler<ResolveSourceEventArgs>(this.ResolveSource);
			this.Model.BootstrapperApplication.ApplyPhaseCount += new EventHandler<ApplyPhaseCountArgs>(this.ApplyPhaseCount);
			this.Model.BootstrapperApplication.CacheAcquireProgress += new EventHandler<CacheAcquireProgressEventArgs>(this.CacheAcquireProgress);
			this.Model.BootstrapperApplication.CacheComplete += new EventHandler<CacheCompleteEventArgs>(this.CacheComplete);
			this.Model.BootstrapperApplication.ExecuteProgress += new EventHandler<ExecuteProgressEventArgs>(this.ExecuteProgress);
			this.Model.BootstrapperApplication.ExecuteFilesInUse += new EventHandler<ExecuteFilesInUseEventArgs>(this.ExecuteFilesInUse);
			this.Model.BootstrapperApplication.Shutdown += new EventHandler<ShutdownEventArgs>(this.Shutdown);
			this.Model.BootstrapperApplication.RegisterBegin += new EventHandler<RegisterBeginEventArgs>(this.RegisterBegin);
		}

		private void Shutdown(object sender, ShutdownEventArgs e)
		{
		}

		/// <summary>
		/// Uninstall and Repair are enabled unless detection found the product absent. Cancel is
		/// enabled only while applying and not yet canceled. LaunchApp records the launch wish in
		/// the model before shutting the dispatcher down.
		/// </summary>
		private void WireUpCommandHandlers(Model model)
		{
			this.InstallCommand = new RelayCommand(param => model.PlanAction(LaunchAction.Install));

			this.UninstallCommand = new RelayCommand(
				param => model.PlanAction(LaunchAction.Uninstall),
				param => this.detectState != DetectionState.Absent);

			this.RepairCommand = new RelayCommand(
				param => model.PlanAction(LaunchAction.Repair),
				param => this.detectState != DetectionState.Absent);

			this.CancelCommand = new RelayCommand(
				param => this.ConfirmCancel(),
				param => this.InstallState == InstallationState.Applying && !this.Canceled);

			this.CloseCommand = new RelayCommand(
				param => SignProBootstrapperApp.Dispatcher.InvokeShutdown());

			this.LaunchAppCommand = new RelayCommand(
				param => { this.LaunchApp = true; SignProBootstrapperApp.Dispatcher.InvokeShutdown(); },
				param => this.CanLaunchApp);
		}

		#region Command methods

		/// <summary>
		/// Rejects a bundle built for x64 on a 32-bit OS, and one built for x86 on a 64-bit OS;
		/// Error always throws.
		/// </summary>
		private void checkPlatform()
		{
			if (Model.Engine.StringVariables["TargetPlatform"] == "x64" && !Environment.Is64BitOperatingSystem)
				Error(Properties.Resources.StrWrongPlatform32.Convert());

			if (Model.Engine.StringVariables["TargetPlatform"] == "x86" && Environment.Is64BitOperatingSystem)
				Error(Properties.Resources.StrWrongPlatform64.Convert());
		}

		/// <summary>
		/// Turns each name=value argument into an engine string variable; for example,
		/// Language=de-DE sets Language. Arguments starting with / or -, or lacking '=', are only
		/// logged. Only the parts before the first and second '=' are used.
		/// </summary>
		private void parseCommandLine()
		{
			Command cmdline = Model.BootstrapperApplication.Command;
			foreach (string arg in cmdline.GetCommandLineArgs())
			{
				if (arg.StartsWith("/") || arg.StartsWith("-") || !arg.Contains("="))
				{
					Model.LogMessage(LogLevel.Verbose, "Unknown command line option '"+arg+"' ignored");
					continue;
				}

				string[] values = arg.Split("=".ToCharArray());

				Model.LogMessage(LogLevel.Verbose, "Setting command line option " + values[0]+"="+ values[1]);
				Model.Engine.StringVariables[values[0]] = values[1];
			}
		}

		/// <summary>
		/// Chooses the UI language in order of precedence. A nonzero LCID variable from an existing
		/// install wins, mapped to a supported language if needed; it may not be combined with a
		/// Language variable. Otherwise a Language variable is used. Failing both, the registry
		/// value is used, then the current UI culture, then en-US (1033). InstallationException
		/// passes through unchanged, and any other exception becomes an Error.
		/// </summary>
		private void setInstallLanguage()
		{
			try
			{
				CultureInfo current = Thread.CurrentThread.CurrentUICulture;

				//Already installed version of SignPro
				int initialLCID = (int)Model.Engine.NumericVariables[InstallViewModel.SignProLCID];
				if (initialLCID != 0 && Model.Engine.StringVariables.Contains("Language"))
					Error(Resources.StrErrorLcidAndLanguage);
				else if (initialLCID != 0 && !LanguageSupport.IsSupported(initialLCID))
				{
					// An installed but unsupported LCID is mapped through its two-letter language.
					// An Austrian German LCID gives "de", which maps to 1031.
					int lcid = LanguageSupport.GetSupportedLCID(CultureInfo.GetCultureInfo(initialLCID).TwoLetterISOLanguageName);

					if (lcid == 0)
						Error(string.Format(Resources.StrErrorBadLCID, initialLCID));
					else
						initialLCID = lcid;

				}
				else if(Model.Engine.StringVariables.Contains("Language"))
				{
					string cli = Model.Engine.StringVariables["Language"];
					// This sets the thread's culture from the Language variable right away.
					// setInstallLanguage(int) at the end sets the UI culture again from the chosen
					// LCID.
					Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo(cli);
					initialLCID = LanguageSupport.GetSupportedLCID(cli);

					if (initialLCID == 0)
						Error(string.Format(Resources.StrErrorBadLanguage, cli));
				}

				if (initialLCID == 0)
				{
					try
					{
						object languageIdValue = null;
						// The value is read from a product key under HKLM through the 32-bit
						// registry view. If present, it is converted to an int and used without a
						// support check.
						using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
						using (RegistryKey regKey = baseKey?.OpenSubKey(@"Software\Ixnetec\signpro\", false))
							languageIdValue = regKey?.GetValue(SignProLCID, null);

						if (languageIdValue != null)
						{
							initialLCID = Convert.ToInt32(languageIdValue);
						}
						else
						{
							// Falls back to the current UI culture, and then to en-US when that
							// culture's language is missing or ambiguous in the table.
							initialLCID = LanguageSupport.GetSupportedLCID(current.Name);
							if (initialLCID == 0)
								initialLCID = CultureInfo.GetCultureInfo("en-US").LCID;
						}
					}
					catch (Exception ex)
					{
						// A registry or conversion failure is only traced, so initialLCID can stay
						// 0 and is passed on as 0.
						Trace.WriteLine(String.Format("Exception: {0}", ex));
					}

				}
				Trace.WriteLine(String.Format("Result: lcid={0}", initialLCID));
				this.setInstallLanguage(initialLCID);
			}
			catch (InstallationException)
			{
				throw;
			}
			catch (Exception ex)
			{
				Error(String.Format(Resources.StrErrorException, ex.Message), ex);
			}
		}
	
		/// <summary>
		/// Stores the chosen LCID in the engine's LCID variable, then makes it the UI culture of
		/// this thread and the default for new threads. Resource lookups afterward use that
		/// language.
		/// </summary>
		public void setInstallLanguage(int lcid)
		{
			Model.Engine.NumericVariables[InstallViewModel.SignProLCID] = lcid;
			Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(lcid);
			CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.GetCultureInfo(lcid);
		}

		/// <summary>
		/// Loads the license text from the file named by LicFile, trimmed, but only when no License
		/// variable was given. A read failure is logged and leaves License as it was.
		/// </summary>
		private void getLicense()
		{
			string lf = "";
			try
			{
				if (Model.Engine.StringVariables["License"].Length == 0 && Model.Engine.StringVariables.Contains("LicFile"))
				{
					lf = Model.Engine.StringVariables["LicFile"];
					Model.Engine.StringVariables["License"] = File.ReadAllText(lf).Trim();
				}
			}
			catch (Exception ex)
			{
				Model.LogMessage(LogLevel.Standard, string.Format("Exception reading license file '{0}': {1}", lf, ex.Message));
			}
		}

		/// <summary>
		/// Resolves a relative adminConfig path against the process's current directory, so the
		/// stored value no longer depends on the working directory. An empty value is left as is.
		/// </summary>
		private void checkAdminConfig()
		{
			string adminConfig = Model.Engine.StringVariables["adminConfig"];
			if (adminConfig.Length > 0)
			{
				Model.Engine.StringVariables["adminConfig"] = Path.GetFullPath(adminConfig);
			}
		}
		#endregion

		#region Properties on the view model for data binding

		public ICommand InstallCommand
		{
			get;
			private set;
		}

		public ICommand UninstallCommand
		{
			get;
			private set;
		}

		public ICommand RepairCommand
		{
			get;
			private set;
		}


		public ICommand CloseCommand
		{
			get;
			private set;
		}

		public ICommand CancelCommand
		{
			get;
			private set;
		}

		public ICommand LaunchAppCommand
		{
			get;
			private set;
		}

		public Model Model
		{
			get;
			private set;
		}

		public String LocalizedPackageName
		{
			get
			{
				return this.package;
			}

			set
			{
				if (this.package != value)
				{
					this.package = value;
					this.OnPropertyChanged("LocalizedPackageName");
				}
			}
		}

		/// <summary>
		/// Changing the state also replaces LocalizedPackageName with the resource named after the
		/// state. GetString returns null when no such resource exists.
		/// </summary>
		public InstallationState InstallState
		{
			get
			{
				return installState;
			}

			set
			{
				if (this.installState != value)
				{
					this.installState = value;
					this.LocalizedPackageName = Resources.ResourceManager.GetString(value.ToString());
					this.OnPropertyChanged("InstallState");
				}
			}
		}

		/// <summary>
		/// Shares LocalizedPackageName with InstallState, so whichever of the two changed last sets
		/// the displayed text.
		/// </summary>
		public DetectionState DetectState
		{
			get
			{
				return this.detectState;
			}

			set
			{
				if (this.detectState != value)
				{
					this.detectState = value;
					this.LocalizedPackageName = Resources.ResourceManager.GetString(value.ToString());
					this.OnPropertyChanged("DetectState");
				}
			}
		}

		public String Message
		{
			get { return message; }
			set
			{
				if (message != value)
				{
					message = value;
					OnPropertyChanged("Message");
				}
			}
		}

		public bool Canceled
		{
			get
			{
				return this.canceled;
			}

			set
			{
				if (this.canceled != value)
				{
					this.canceled = value;
					this.OnPropertyChanged("Canceled");
				}
			}
		}

		public bool CreateDesktopIcon
		{
			get { return this.Model.CreateDesktopIcon; }
			set
			{
				this.Model.CreateDesktopIcon = value;
				this.OnPropertyChanged("CreateDesktopIcon");
			}
		}

		public bool InstallKiosk
		{
			get { return this.Model.InstallKiosk; }
			set
			{
				this.Model.InstallKiosk = value;
				this.OnPropertyChanged("InstallKiosk");
			}
		}

		public bool LaunchApp
		{
			get { return this.Model.LaunchApp; }
			set
			{
				this.Model.LaunchApp = value;
				this.OnPropertyChanged("LaunchApp");
			}
		}

		/// <summary>
		/// True only when the planned action installs or repairs and apply is running or finished.
		/// </summary>
		public bool CanLaunchApp
		{
			get
			{
				bool ret = (this.Model.PlannedAction == LaunchAction.Install || this.Model.PlannedAction == LaunchAction.Repair)
					&& (installState == InstallationState.Applied || installState == InstallationState.Applying);
				return ret;
			}
		}

		public bool StuDriver
		{
			get { return this.Model.StuDriver; }
			set
			{
				this.Model.StuDriver = value;
				this.OnPropertyChanged("StuDriver");
			}
		}

		public bool InstallNovaPDF
		{
			get { return this.Model.InstallNovaPDF; }
			set
			{
				this.Model.InstallNovaPDF = value;
				this.OnPropertyChanged("InstallNovaPDF");
			}
		}

		public bool ShowNovaPDFOption
		{
			get { return this.Model.ShowNovaPDFOption; }
		}

		/// <summary>
		/// Every read and write is logged to the engine log at Standard level.
		/// </summary>
		public bool StuDriverPresent
		{
			get
			{
				Model.Engine.Log(LogLevel.Standard,string.Format("StuDriverPresent = {0}", this.Model.StuDriverPresent));
				return this.Model.StuDriverPresent;
			}
			set
			{
				Model.Engine.Log(LogLevel.Standard,string.Format("StuDriverPresent set to {0}",value));
				this.Model.StuDriverPresent = value;
				this.OnPropertyChanged("StuDriverPresent");
			}
		}

		public int Progress
		{
			get { return this.progress; }
			set
			{
				this.progress = value;
				this.OnPropertyChanged("Progress");
			}
		}

		/// <summary>
		/// The languages the welcome page offers; its values are LCIDs for setInstallLanguage.
		/// </summary>
		public static IEnumerable<CultureInfo> Languages => LanguageSupport.Cultures;

		public string MsgBoxCaption
		{
			get { return Resources.StrCaption.Convert(); }
		}
		#endregion

		#region DUtil event handlers
		protected void DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
		{
		}

		/// <summary>
		/// For an Upgrade relation, it records the related bundle's version and product code, and
		/// maps the operation. A minor update or major upgrade gives Newer, a downgrade gives Older
		/// (DetectComplete then aborts), no operation gives Present, and anything else gives
		/// Absent. A Detect relation marks the driver both present and selected.
		/// </summary>
		private void DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
		{
			this.Model.LogMessage(LogLevel.Verbose, string.Format("DetectRelatedBundle {0} relation={1} operation={2} result={3}", e.ProductCode, e.RelationType, e.Operation, e.Result));

			if (e.RelationType == RelationType.Upgrade)
			{
				this.Model.Engine.VersionVariables["SignProUpgradeVersion"] = e.Version;
				this.updateBundleId = e.ProductCode;
				switch (e.Operation)
				{
					case RelatedOperation.MinorUpdate:
					case RelatedOperation.MajorUpgrade:
						this.DetectState = DetectionState.Newer;
						break;
					case RelatedOperation.Downgrade:
						this.DetectState = DetectionState.Older;
						break;
					case RelatedOperation.None:
						this.DetectState = DetectionState.Present;
						break;
					default:
						this.DetectState = DetectionState.Absent;
						break;
				}
			}
			else if (e.RelationType == RelationType.Detect)
			{
				StuDriverPresent = StuDriver = true;
			}
		}

		private void DetectBegin(object sender, DetectBeginEventArgs e)
		{
			this.Model.LogMessage(LogLevel.Verbose, string.Format("DetectBegin Installed={0} PackageCount={1}", e.Installed, e.PackageCount));
			this.InstallState = InstallationState.Detecting;
			// Baseline from the engine's own installed flag; DetectRelatedBundle may replace it
			// afterward.
			this.DetectState = e.Installed ? DetectionState.Present : DetectionState.Absent;
		}

		private void DetectComplete(object sender, DetectCompleteEventArgs e)
		{
			this.Model.LogMessage(LogLevel.Verbose, string.Format("DetectComplete DetectState={0} InstallState ={1}", this.DetectState, this.InstallState));
			this.InstallState = InstallationState.Waiting;


			// Uninstall and Repair from the command line are planned whatever the detection
			// status; only the other actions depend on success.
			if (Model.Command.Action == LaunchAction.Uninstall)
			{
				Model.LogMessage("Invoking automatic plan for uninstall");
				Model.PlanAction(LaunchAction.Uninstall);
			}
			else if (Model.Command.Action == LaunchAction.Repair)
			{
				Model.LogMessage("Invoking automatic plan for repair");
				Model.PlanAction(LaunchAction.Repair);
			}
			else if (Hresult.Succeeded(e.Status))
			{
				if (this.DetectState == DetectionState.Older)
				{
					Model.LogMessage("Newer version detected, aborting");
					// The dialog and shutdown must run on the UI dispatcher. FinalResult -1 marks
					// this abort as a failure for the exit code.
					SignProBootstrapperApp.Dispatcher.BeginInvoke((Action) (() =>
					{
						if (Model.Command.Display == Display.Full)
						{
							MessageBox.Show(Model.theView, Resources.StrDowngrade.Convert(), MsgBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
						}
						Model.FinalResult = -1;
						SignProBootstrapperApp.Dispatcher.InvokeShutdown();
					}));
				}

				// Without full UI nobody can press Install, so the action from the command line is
				// planned as soon as detection succeeds and no newer version is installed.
				else if (Model.Command.Display != Display.Full) // start install process in unattended mode
				{
					Model.LogMessage("Invoking automatic plan for non-interactive mode.");
					Model.PlanAction(Model.Command.Action);
				}
			}
		}

        protected void PlanPackageBegin(object sender, PlanPackageBeginEventArgs e)
        {
            // When "update containing" StuDriver, do not uninstall driver

			if (e.PackageId.Equals("pkgStuDriver", StringComparison.Ordinal)) // StuDriver
			{
				switch (Model.PlannedAction)
				{
					case LaunchAction.Cache:
					case LaunchAction.Install:
					case LaunchAction.Modify:
					case LaunchAction.UpdateReplace:
					case LaunchAction.UpdateReplaceEmbedded:
						break;

					case LaunchAction.Uninstall:
						e.State = RequestState.None; // Do not uninstall as it is still in use by the system. Will be pushed out by Windows Update
						break;

					case LaunchAction.Repair:
						e.State = StuDriverPresent ? RequestState.Repair : RequestState.None;   //Do nothing when there is no driver as this will install one potentially consuming the one time upgrade.
						break;
				}
			}
			else if (e.PackageId.Equals("NetFx40Web") && Model.PlannedAction == LaunchAction.Repair)
			{
				e.State = RequestState.None;   //NetFx40Web dynamically check versions of core .NET installation. Setting it to None prevents it from overriding attempts to repair it. BUGZIL:32125.
			}
		}

		/// <summary>
		/// Related bundles other than the upgrade recorded during detection are requested only when
		/// the driver was chosen but is not present yet; otherwise nothing is done to them.
		/// </summary>
		private void PlanRelatedBundle(object sender, PlanRelatedBundleEventArgs e)
		{
			this.Model.LogMessage(LogLevel.Verbose, string.Format("PlanRelatedBundle BundleId={0} State={1} Result={2}", e.BundleId, e.State, e.Result));
			if (e.BundleId != this.updateBundleId)
			{
				e.State = StuDriver && !StuDriverPresent ? RequestState.Present : RequestState.None;
			}
		}

		/// <summary>
		/// Plan has completed. Launch apply if it all went well.
		/// </summary>
		protected void PlanComplete(object sender, PlanCompleteEventArgs e)
		{
			this.Model.LogMessage(LogLevel.Verbose, string.Format("PlanComplete: Status={0} InstallState={1}", e.Status, this.InstallState));

			// Success moves to Applying before ApplyAction, so CancelCommand and CanLaunchApp see
			// the new state during apply.
			if (Hresult.Succeeded((int)e.Status))
			{
				this.InstallState = InstallationState.Applying;

				// Now that we've planned successfully we can start the execution of the plan.
				Model.ApplyAction();
			}
			else
				this.InstallState = InstallationState.Failed;
		}

		private void ApplyPhaseCount(object sender, ApplyPhaseCountArgs e)
		{
			this.progressPhases = e.PhaseCount;
		}

		/// <summary>
		/// Applying is about to begin
		/// </summary>
		protected void ApplyBegin(object sender, ApplyBeginEventArgs e)
		{
		}

		/// <summary>
		/// Answering Cancel here is how a user cancel reaches the engine; the lock keeps the
		/// Canceled read in step with ConfirmCancel.
		/// </summary>
		private void ApplyProgress(object sender, ProgressEventArgs e)
		{
			lock (this)
				e.Result = this.Canceled ? Result.Cancel : Result.Ok;
		}

		/// <summary>
		/// Applying is complete
		/// </summary>
		protected void ApplyComplete(object sender, ApplyCompleteEventArgs e)
		{
			try
			{
				this.Model.Engine.Log(LogLevel.Verbose, string.Format("ApplyComplete Restart={0} Result={1} Status={2}", e.Restart, e.Result, e.Status));
				// The engine status is kept as the final result whatever happens below.
				this.Model.FinalResult = e.Status;
				bool shutdown = false;

				// A restart is requested only if the command line does not forbid it. In full UI
				// the user must say Yes, and only then does the window close. Without UI, a
				// restart is requested without asking.
				if (e.Restart == ApplyRestart.RestartRequired)
				{
					if (Model.Command.Restart != Restart.Never)
					{
						if (Model.Command.Display == Display.Full)
						{
							if (InvokeMessageBox(Model.theView, Resources.StrRestartReqd.Convert(),
								MsgBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
							{
								e.Result = Result.Restart;
								shutdown = true;
							}
						}
						else
						{
							e.Result = Result.Restart;
						}
					}
				}

				// Without full UI, nobody can press Close, so the window is always closed once
				// apply completes.
				if (this.Model.Command.Display != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Display.Full)
					shutdown = true;


				// Restart takes precedence. A canceled run counts as Failed even if the engine
				// reports success.
				if (e.Restart == ApplyRestart.RestartRequired)
					this.InstallState = InstallationState.RestartRequired;
				else if (!this.Canceled && Hresult.Succeeded(e.Status))
					this.InstallState = InstallationState.Applied;
				else // when rolling back the install it's normal to get here too.
					this.InstallState = InstallationState.Failed;

				this.Model.Engine.Log(LogLevel.Verbose, string.Format("InstallState={0}", this.InstallState));

				if (shutdown)
				{
					this.Model.Engine.Log(LogLevel.Verbose, "Invoke Shutdown to automatically close the window");
					// InvokeShutdown is queued with BeginInvoke so that this engine callback
					// returns first.
					SignProBootstrapperApp.Dispatcher.BeginInvoke((Action)(() => { SignProBootstrapperApp.Dispatcher.InvokeShutdown(); }));
				}
			}
			catch (Exception)
			{
			}
		}

		protected void RegisterBegin(object sender, RegisterBeginEventArgs e)
		{
		}

		/// <summary>
		/// Setup might go to the network and read source lists from the web site
		/// </summary>
		protected void ResolveSource(object sender, ResolveSourceEventArgs e)
		{
			// Counts calls per id. If a download source exists, calls with counts 0, 1 and 2
			// request Download, and the fourth call answers Ok. Without a download source, the
			// first call points the payload at the bundle's original source folder and retries;
			// later calls answer Ok.
			int retries;
			downloadRetries.TryGetValue(e.PackageOrContainerId, out retries);

			downloadRetries[e.PackageOrContainerId] = retries + 1;

			if (retries < 3 && !string.IsNullOrEmpty(e.DownloadSource))
			{
				e.Result = Result.Download;
			}
			else if (retries == 0)
			{
				string originalSource = this.Model.Engine.StringVariables["WixBundleOriginalSource"];
				Model.Engine.Log(LogLevel.Verbose, "Setting local source for " + e.PackageOrContainerId + " to '" + originalSource + "' (WixBundleOriginalSource)");
				Model.Engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, originalSource);
				Model.Engine.Log(LogLevel.Verbose, "Retry to resolve source for " + e.PackageOrContainerId);
				e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Retry;
			}
			else
			{
				e.Result = Result.Ok;
			}
		}

		/// <summary>
		/// Before executing each package we update the current package name and increment the package counter.
		/// </summary>
		protected void ExecutePackageBegin(object sender, ExecutePackageBeginEventArgs e)
		{
			if (this.Canceled)
			{
				e.Result = Result.Cancel;
			}
			else
			{
				// Resource keys are the package id up to the first dot: "A.B" looks up "A". Ids
				// with no dot, or starting with one, are looked up whole.
				int nIndex = e.PackageId.IndexOf('.');
				this.LocalizedPackageName = Resources.ResourceManager.GetString(nIndex <= 0 ? e.PackageId : e.PackageId.Substring(0, nIndex));
				e.Result = Result.Ok;
			}
		}

		/// <summary>
		/// When each package is complete we indicate so. If the user has chosen to cancel we'll tell the BA
		/// that we're too busy to immediately cancel, but could when the next PackageBegin arrives.
		/// </summary>
		protected void ExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs e)
		{
			lock (this)
				e.Result = this.Canceled ? Result.Cancel : Result.Ok;
		}


		/// <summary>
		/// Show list of applications using files to be replaced.
		/// The user may use the Retry response to let Windows Installer shut down
		/// the applications.
		/// </summary>
		protected void ExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
		{
			Model.LogMessage(LogLevel.Verbose, string.Format(string.Format("ExecuteFilesInUse: {0} - {1} file(s)", e.PackageId, e.Files.Count)));
			foreach (string filename in e.Files)
				Model.LogMessage(LogLevel.Verbose, string.Format("  " + filename));

			// No dialog is shown if an earlier prompt was ignored, if the list names this
			// program's own caption or a second fixed process name, or when the UI is not full.
			if (filesInUseIgnored || e.Files.Contains(Resources.StrCaption.Convert()) || e.Files.Contains("novaPDF Server") || Model.Command.Display != Display.Full)
			{
				e.Result = Result.Ignore;
            }
			else
			{
				FilesInUseInfo info;

				if (filesInUse.ContainsKey(e.PackageId))
					info = filesInUse[e.PackageId];
				else
					info = filesInUse[e.PackageId] = new FilesInUseInfo();

				// Even counts (0, 2, …) show the dialog; each odd count replays the answer stored
				// on the previous call.
				int callcount = info.callCount++;
				// after the first FilesInUse notification subsequent calls are always
				// Result.Ignore, so we need to remember the result to that this dialog
				// is not requested gain (but the initial Result that has been requested).
				if (callcount % 2 == 0)
				{
					List<string> fileList = new List<string>();
					foreach (string file in e.Files)
					{
						int x;
						// Empty entries and entries that parse as integers are dropped, so only
						// names are shown; if none remain, the files are ignored.
						if (file.Length > 0 && !int.TryParse(file, out x))
							fileList.Add(file);
					}

					if (fileList.Count == 0)
						e.Result = Result.Ignore;
					else
					{
						// The dialog must run on the UI dispatcher; Wait blocks the engine thread
						// until the user answers. Closing the dialog without a positive result
						// counts as Ignore.
						var request = SignProBootstrapperApp.Dispatcher.BeginInvoke((Func<Result>)(() =>
						{
							var filesInUseWin = new FilesInUseDialog(this.Model.theView, fileList);
							filesInUseWin.ShowDialog();
							return filesInUseWin.DialogResult == true ? filesInUseWin.SelectedOption : Result.Ignore;
						}));
						request.Wait();
						e.Result = info.result = (Result)request.Result;
					}
				}
				else
				{
					e.Result = info.result;
				}
			}

			if (e.Result == Result.Ignore)
				filesInUseIgnored = true;

			Model.LogMessage(LogLevel.Verbose, string.Format("ExecuteFilesInUse result={0}", e.Result));
		}

		private void ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
		{
			// Only ActionStart messages update the status line; every message also carries the
			// cancel answer back to the engine.
			lock (this)
			{
				if (e.MessageType == InstallMessage.ActionStart)
					this.Message = e.Message;

				e.Result = this.Canceled ? Result.Cancel : Result.Ok;
			}
		}

		/// <summary>
		/// Raised when progress is made while caching a payload.
		/// </summary>
		private void CacheAcquireProgress(object sender, CacheAcquireProgressEventArgs e)
		{
			// Cache and execute each report 0–100; Progress combines them through totalProgress
			// under the same lock as the cancel check.
			lock (this)
			{
				this.cacheProgress = e.OverallPercentage;
				this.Progress = this.totalProgress();
				e.Result = this.Canceled ? Result.Cancel : Result.Ok;
			}
		}

		/// <summary>
		/// Raised when progress is made while executing a package.
		/// </summary>
		private void ExecuteProgress(object sender, ExecuteProgressEventArgs e)
		{
			lock (this)
			{
				this.executeProgress = e.OverallPercentage;
				this.Progress = this.totalProgress();
				e.Result = this.Canceled ? Result.Cancel : Result.Ok;

			}
		}

		private void CacheComplete(object sender, CacheCompleteEventArgs e)
		{
			Debug.WriteLine("CacheComplete");
			lock (this)
			{
				// Caching is counted as fully done, even if the last acquire progress reported
				// less.
				this.cacheProgress = 100;
				this.Progress = this.totalProgress();
			}
		}

		/// <summary>
		/// Averages the two phase percentages over the phase count. With 2 phases, cache 100 and
		/// execute 50 give 75. With 1 phase, only execute reports, so the result is that
		/// percentage.
		/// </summary>
		private int totalProgress()
		{
			return (this.cacheProgress + this.executeProgress) / this.progressPhases;
		}

		private void Refresh()
		{
			CommandManager.InvalidateRequerySuggested();
		}

		#endregion

		#region UI
		/// <summary>
		/// Runs the message box on the UI dispatcher and blocks the caller until it closes, so
		/// engine callbacks can ask synchronous questions. Without an owner window, the box is
		/// unowned. A failure to show the box is logged and returns None, which callers treat as
		/// not Yes.
		/// </summary>
		private MessageBoxResult InvokeMessageBox(Window owner, string msg, string caption, MessageBoxButton btn, MessageBoxImage img)
		{
			var request = SignProBootstrapperApp.Dispatcher.BeginInvoke((Func<MessageBoxResult>)(() =>
			{
				try
				{
					Model.LogMessage("InvokeMessageBox(msg=" + msg + ", caption=" + caption + ")");
					if (owner != null)
						return MessageBox.Show(owner, msg, caption, btn, img);
					else
						return MessageBox.Show(msg, caption, btn, img);
				}
				catch (Exception ex)
				{
					Model.LogMessage(string.Format("InvokeMessageBox Exception {0}", ex));
					return MessageBoxResult.None;
				}
			}));
			request.Wait();
			return (MessageBoxResult)request.Result;
		}

		/// <summary>
		/// True only when the user answers Yes.
		/// </summary>
		public bool ConfirmUninstall()
		{
			string prompt = Resources.StrConfirmUninstall.Convert();
			return InvokeMessageBox(Model.theView, prompt, MsgBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes;
		}

		/// <summary>
		/// While apply is running and not yet canceled, the user is asked. Yes sets Canceled, which
		/// later progress callbacks turn into Result.Cancel. In any other state it returns true
		/// without asking.
		/// </summary>
		public bool ConfirmCancel()
		{
			bool doCancel = false;
			if (this.InstallState == InstallationState.Applying && !this.Canceled)
			{
				if (InvokeMessageBox(Model.theView, Resources.StrConfirmCancel, MsgBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
				{
					this.Model.LogMessage("Cancelled by user");
					this.Canceled = doCancel = true;
				}
			}
			else
			{
				doCancel = true;
			}
			return doCancel;
		}

		/// <summary>
		/// Shows the message only with full UI, but always throws, so callers never continue past
		/// it.
		/// </summary>
		private void Error(string msg, Exception ex = null)
		{
			if (Model.Command.Display == Display.Full)
				InvokeMessageBox(Model.theView, msg, MsgBoxCaption, MessageBoxButton.OK, MessageBoxImage.Error);
			throw new InstallationException(msg, ex);
		}
		#endregion

	}
}
