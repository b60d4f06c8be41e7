/*
 * Starts a WPF profile editor from star-separated command-line arguments: it decides whether the
 * printer is local or reached over the network, checks a signed license file and an encrypted
 * customization file, then builds the main window and the component views inside it. OnStartup
 * runs first; it parses the arguments into `parameters`, sets the static paths, endpoint address
 * and service client, and stops early if a license key or the licensed-machine query fails.
 * AppStartup then validates the OEM id and port, may launch an external activation client, creates
 * default presets, shows the window and settles admin mode. The static fields FilesPath, Remote,
 * OEMID and Port are shared state that the license, customization and activation helpers read, so
 * those helpers only build the right paths and arguments once both startup stages have filled them
 * in. GetKey returns a license value only after checking an RSA signature against the key that
 * DecodeRSAPublicKey parses by hand.
 */
using System;
using System.Linq;
using System.Windows;
using System.Security.Cryptography;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.ServiceModel;
using ServiceClient.WAFService;
using WAFramework;
using WAFramework.Component;
using NovaPDFComponent;
using NovaPDFComponent.NovaProfileComponentNamespace;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.LinksComponentNamespace;
using NovaPDFComponent.EmailsComponentNamespace;
using NovaPDFComponent.SMTPComponentNamespace;
using NovaPDFComponent.EmailRecipientsComponentNamespace;
using NovaPDFComponent.SendEmailsComponentNamespace;
using NovaPDFComponent.AdvancedOptionsComponentNamespace;
using NovaPDFComponent.AfterSaveActionComponentNamespace;
using NovaPDFComponent.BookmarksComponentNamespace;
using NovaPDFComponent.ContentCompressionComponentNamespace;
using NovaPDFComponent.DocumentInfoComponentNamespace;
using NovaPDFComponent.FontsComponentNamespace;
using NovaPDFComponent.ImageConversionComponentNamespace;
using NovaPDFComponent.ImageDownsamplingComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SaveOptionsComponentNamespace;
using NovaPDFComponent.SecurityComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using NovaPDFComponent.ViewerOptionsComponentNamespace;
using NovaPDFComponent.ContentComponentNamespace;
using NovaPDFComponent.LayoutComponentNamespace;
using CryptUtil;
using Ops;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Windows.Interop;
using System.Drawing;
using System.Management;
using Microsoft.Win32;
using System.Text;


namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        #region private members

        /// <summary>
        /// Filled by ReadCommandLineParameters in OnStartup and stays null when no arguments were
        /// given; AppStartup reads it on its first line, outside its try block, so it depends on
        /// OnStartup having parsed the arguments.
        /// </summary>
        private CommandLineParameter parameters;

        private int _selectedLanguageCode;
        
        private int _selectedNeutralLanguageCode;
        /// <summary>
        /// Holds the CPN entry of the decrypted customization file, read by GetProductName; it
        /// stays empty when there is no OEM id, the header is wrong or no CPN line exists.
        /// </summary>
        public static string ProductName;
        /// <summary>
        /// Loaded in OnStartup once the language is set; every message box in this class takes its
        /// caption and text from it, and the static GetKey reads it only when a license file has a
        /// bad header.
        /// </summary>
        public static ResourceDictionary _resources;
        /// <summary>
        /// OnStartup resets this to false before parsing, and ReadCommandLineParameters sets it to
        /// true when a "layout" argument is present; AppStartup then ORs it into
        /// LayoutEditorControl.ShowSDKValues.
        /// </summary>
        private bool showLayoutValues;
        /// <summary>
        /// Set by LoadCTMData from the CRB entry, where only the value "1" counts as true; together
        /// with a decoded Icon it selects the custom window icon.
        /// </summary>
        private bool rebranded;
        #endregion
        
        #region public members
        /// <summary>
        /// Created in OnStartup before any dialog can appear; every message box in this class is
        /// placed at its WindowTop and WindowLeft.
        /// </summary>
        public static UserPreferences UserPrefs;
        /// <summary>
        /// Built by LoadCTMData from the hex-encoded CII entry; it stays null when that entry is
        /// absent, and the embedded icon is then used.
        /// </summary>
        public static BitmapImage Icon;
        public static string RemoteAddress = null;
        /// <summary>
        /// Copied from the parsed arguments only after AppStartup has validated OEM id and port, so
        /// checkCTM, LoadCTMData, CreateDefaults and the activation launchers read null if they run
        /// earlier.
        /// </summary>
        public static string OEMID = null;
        /// <summary>
        /// Same lifetime as OEMID; CreateDefaults chooses its endpoint from this value, and the
        /// activation launchers pass it as the /port argument.
        /// </summary>
        public static string Port = null;
        /// <summary>
        /// Starts as the raw printer argument; for a network printer OnStartup replaces it with
        /// only the part after the server name.
        /// </summary>
        public static string PrinterName = String.Empty;
        /// <summary>
        /// Base folder for the .lic, .act and .ctm files. The local form ends in a backslash and
        /// the OEM id subfolder is appended later, while the remote form already contains the
        /// per-host Config folder and has no trailing backslash, which is why every path builder
        /// branches on Remote or IsClientPrinter.
        /// </summary>
        public static string FilesPath = String.Empty;
        public static string WindowHandle = String.Empty;
        /// <summary>
        /// True only when the printer argument begins with a backslash; it switches the file paths
        /// and suppresses automatic activation and the reactivation check.
        /// </summary>
        public static bool Remote = false;
        /// <summary>
        /// When true, AppStartup treats the session as admin mode and CreateComponents shows the
        /// admin default controls on every visible tab.
        /// </summary>
        public static bool VendorMode = false;
        public static string ActiveProfile = String.Empty;
        /// <summary>
        /// Set just before AppStartup raises the product key button's click and shuts the
        /// application down after a failed activation or blacklist check.
        /// </summary>
        public static bool licenseFailed = false;
        /// <summary>
        /// Filled by LoadCTMData from the CEO entry; when this or the SDK flag is set, AppStartup
        /// skips the reactivation check.
        /// </summary>
        public static bool IsOEMVersion = false;
        /// <summary>
        /// Created in OnStartup with an explicit address when a port was passed, otherwise from the
        /// named endpoint configuration alone; OnStartup uses it only for the licensed-machine
        /// query.
        /// </summary>
        private WAFServiceContract client;
        #endregion

        #region protected
        /// <summary>
        /// First startup stage. base.OnStartup raises the Startup event, so every return before
        /// that call keeps Startup handlers such as AppStartup from running; a missing argument
        /// list ends the process with exit code 1.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if ((e.Args != null) && e.Args.Count() > 0)
            {
                
                // The accent color is set before any window is created, so every dialog shown in
                // later startup steps already uses it.
                FirstFloor.ModernUI.Presentation.AppearanceManager.Current.AccentColor = System.Windows.Media.Color.FromRgb(162, 0, 37);
                showLayoutValues = false;

                //parse parameters
                parameters = ReadCommandLineParameters(e);

                // Local default; the network branch below replaces it with a per-user folder keyed
                // by OEM id, host and port.
                FilesPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Softland\novaPDF 8\";

                // Stays "localhost" for a local printer, so RemoteAddress still gets a full URL in
                // that case.
                String ipAddress = "localhost";
                PrinterName = parameters.PrinterName;
                UserPrefs = new UserPreferences();

                // Logging must be initialized before the first WriteLog call; the version line
                // logs only major, minor and build, for example "8.1.200".
                ServiceClient.Utils.TryInitializeLogging();
                Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"INFO", "OnStartup: Profile Manager version: " + version.Major+"."+version.Minor+"."+version.Build);

                // The language resources must load before _resources is read; if SetLanguage fails
                // the process exits with code 1 and no dialog, since no strings are available.
                if (!UtilOps.SetLanguage(parameters.OemID, "/ProfileManager;component/Resources.xaml"))
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "OnStartup: Languge could not be set");
                    Shutdown(1);
                    return;
                }

                _resources = new ResourceDictionary();
                _resources.Source = new Uri("/ProfileManager;component/Resources.xaml", UriKind.RelativeOrAbsolute);

                // A network printer arrives as "\\server\printer". For "\\srv01\PDF", server
                // becomes "srv01\PDF", ipAddress becomes "srv01" and PrinterName becomes "PDF".
                if (parameters.PrinterName.StartsWith("\\"))
                {
                    //Network Connection

                    String server = parameters.PrinterName.Substring(2);
                    ipAddress = server.Substring(0, server.IndexOf(@"\"));

                    // Example: OEM id "X", host "srv01" and port "8080" give a folder ending in
                    // "X\srv01_8080\Config" under the roaming application data folder, so each
                    // server and port keeps separate license files.
                    FilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Softland\novaPDF 8\" + parameters.OemID + @"\" + ipAddress + "_" + parameters.Port + @"\Config";


                    // These global values tell the framework whether it runs against a remote host
                    // and which host and port to use; the local branch sets only "isServer".
                    WAFramework.WafGlobalInformation.Instance.SetValue("isServer", false);
                    WAFramework.WafGlobalInformation.Instance.SetValue("host", ipAddress);
                    WAFramework.WafGlobalInformation.Instance.SetValue("port", parameters.Port);
                    Remote = true;

                    PrinterName = server.Substring(server.IndexOf(@"\") + 1);

                    AboutWindow.IsClientPrinter = true;
                }
                else
                {
                    // AboutWindow.IsClientPrinter always mirrors Remote, and LoadCTMData and
                    // checkCTM use it instead of Remote to pick the file path.
                    AboutWindow.IsClientPrinter = false;
                    WAFramework.WafGlobalInformation.Instance.SetValue("isServer", true);
                }

                RemoteAddress = "http://" + ipAddress + ":" + parameters.Port + "/WafService/Soap";

                // GetProductName builds its file path from Remote and FilesPath, so it can only
                // run after the local or network branch above has set both.
                ProductName = GetProductName();

                // With a port the client talks to the computed RemoteAddress; without one the
                // address comes from the endpoint configuration named
                // "BasicHttpBinding_WAFServiceContract".
                if (parameters.Port != null && parameters.Port != String.Empty)
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", RemoteAddress);
                }
                else
                {
                    client = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                }


                String fileToCheck = String.Empty;

                // Remote path: "<FilesPath>\<oem>.lic"; local path: "<FilesPath><oem>\<oem>.lic",
                // since only the local FilesPath ends with a backslash.
                if (Remote)
                {
                    fileToCheck =FilesPath + @"\" + parameters.OemID + ".lic";
                }
                else
                {
                    fileToCheck = FilesPath + parameters.OemID + @"\" + parameters.OemID + ".lic";
                }

                // GetKey returns an empty string for a missing, unsigned or unreadable file, so
                // only an explicit "0" blocks startup here. The dialog is modal, and returning
                // skips base.OnStartup, so the main window is never built.
                if (GetKey("pdfManageProfiles", fileToCheck) == "0")
                {

                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "WARNING", "OnStartup: Profiles management is not allowed");
                        
                    MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["NoProfileMngmtMessage"].ToString() };
                    reloadMess.Top = UserPrefs.WindowTop;
                    reloadMess.Left = UserPrefs.WindowLeft;
                    reloadMess.ShowDialog();
                    return;
                }

                // Only a null reply counts as a failure here; it leads to the damaged-license
                // dialog and a return before base.OnStartup.
                ServiceClient.WAFService.Licences licences = client.GetLicensedMachines(parameters.OemID);

                if (licences == null)
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "OnStartup: GetLicensedMachines returned null");
                    MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["DamagedLicenseInfo"].ToString() };
                    reloadMess.Top = UserPrefs.WindowTop;
                    reloadMess.Left = UserPrefs.WindowLeft;
                    reloadMess.ShowDialog();
                    return;
                }

                // Reached only after every check above passed; this raises Startup and so starts
                // the second stage.
                base.OnStartup(e);
            }
            else
            {
                // Reached when no command-line arguments were passed at all; the process exits
                // with code 1.
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR", "OnStartup: Invalid or unexisting arguments");
                Shutdown(1);
            }
        }
        #endregion

        #region events handlers
        [LoaderOptimizationAttribute(LoaderOptimization.MultiDomain)]
        private void AppStartup(object sender, StartupEventArgs e)
        {
            // Copied before the try block, so this line relies on OnStartup having already filled
            // `parameters`.
            WindowHandle = parameters.WindowHandle;

            try
            {
                bool adminMode = false;

                // Same license path rule as in OnStartup; the ".act" activation file checked below
                // lives next to it with only the extension changed.
                String tmpFilePath = String.Empty;

                if (Remote)
                {
                    tmpFilePath= FilesPath + @"\" + parameters.OemID + ".lic";
                }
                else
                {
                    tmpFilePath = FilesPath + parameters.OemID + @"\" + parameters.OemID+".lic";
                }

                // The license's KMI value must equal the OEM id passed on the command line; an
                // unreadable or unsigned file yields an empty string, which fails this test for
                // any non-empty id.
                if (GetKey("KMI", tmpFilePath) == parameters.OemID)
                {
                  

                    // Both values must be non-empty; otherwise the else branch shows the
                    // StartRequirements message.
                    if (parameters.OemID != String.Empty && parameters.Port != String.Empty)
                    {
                        try
                        {
                            // The converted number is discarded; the call only validates the port.
                            // "abc" throws a FormatException and "99999999999" an
                            // OverflowException, and both reach the catch below, but an in-range
                            // number such as "70000" passes.
                            Convert.ToInt32(parameters.Port);
                        }
                        catch
                        {
                            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid port");

                            MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["PortError"].ToString() };
                            reloadMess.Top = UserPrefs.WindowTop;
                            reloadMess.Left = UserPrefs.WindowLeft;
                            reloadMess.ShowDialog();
                            return;
                        }

                        // The arguments become static only here, after validation, because the
                        // helpers called from now on build paths and arguments from OEMID and
                        // Port.
                        OEMID = parameters.OemID;

                        Port = parameters.Port;

                        WAFramework.WafGlobalInformation.Instance.SetValue("oemID", OEMID);


                        // checkCTM looks only at the customization file's header; a missing file
                        // throws from inside it and ends in the outer catch rather than in this
                        // dialog.
                        if (!checkCTM())
                        {
                            MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["CTMFileErrorMessage"].ToString() };
                            reloadMess.Top = UserPrefs.WindowTop;
                            reloadMess.Left = UserPrefs.WindowLeft;
                            reloadMess.ShowDialog();
                            return;
                        }


                        // Admin mode comes from mode "adm" or VendorMode; mode "sdk" or the
                        // "layout" argument makes the layout editor show its SDK values.
                        adminMode = (parameters.Mode == "adm" || VendorMode);
                        LayoutEditor.LayoutEditorControl.ShowSDKValues = (parameters.Mode == "sdk") || showLayoutValues;

                        // For non-trial licenses: when KOV is "1" and the activation check fails,
                        // or the blacklist check fails, the activation route below is taken;
                        // otherwise, if KOV is "1" and there is no ".act" file next to the local
                        // license, an online activation is attempted.
                        if (!UtilOps.IsTrial(parameters.OemID))
                        {
                            if ((UtilOps.GetKey(parameters.OemID, "KOV", FileType.License) == "1" && (!UtilOps.ValidActivationLicense(parameters.OemID))) || !UtilOps.ValidBlackListLicense(parameters.OemID))
                            {
                                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid activation or blacklisted license. Will start activation client");
                                licenseFailed = true;  
                                AboutWindow aw = new AboutWindow(String.Empty, null);
                                
                                // Raising the button's Click routed event runs its click handler
                                // directly, without the about window ever being shown.
                                aw.ProductKeyButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

                                Application.Current.Shutdown();
                            }
                            else if (!System.IO.File.Exists(tmpFilePath.Replace(".lic", ".act")) && UtilOps.GetKey(parameters.OemID, "KOV", FileType.License) == "1" && !Remote)
                            {
                                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "AppStartup: License is not trial anymore, it has activation flag, but the there is no activation file. Will try to make online activation");
                                    // TryOnlineActivation waits for the activation process to
                                    // exit, so startup pauses on the UI thread until that
                                    // finishes.
                                    TryOnlineActivation();
                            }
                        }


                        // A new database gets the system's default presets first.
                        CreateDefaults();

                        // Window_Closed is attached here, and the window is created after the
                        // default presets so that it starts against a populated preset store.
                        MainWindow window = new MainWindow();
                        window.Closed += new EventHandler(Window_Closed);

                        // license has been applied
                        NovaUtil.Instance.ApplyLicense();
                            // generate name/guid dictionaries for the current language
                        NovaUtil.Instance.GenerateDictionaries();
                        

                        // Order matters: tabs are hidden before the window is shown, GUI handlers
                        // are set before CreateComponents calls into each view's GuiHandler, and
                        // DelayedInit runs after the components exist.
                        window.HideUnnecessaryTabs();

                        window.Show();

                        window.SetGuiHandlers();
                        CreateComponents(window, adminMode);

                        window.DelayedInit();

                        // An admin password equal to the hash of the empty string means none was
                        // set, so admin mode is granted without a prompt. Otherwise a modal
                        // PasswordWindow owned by the main window decides; any result other than
                        // true closes the main window and ends startup.
                        if (adminMode) 
                        {
                            String sstored = NovaUtil.GetPassword();
                            String sempty = NovaUtil.GetHash(String.Empty);
                            
                            if (sstored == sempty)
                            {
                                NovaUtil.Instance.AdminMode = true;
                            }
                            else
                            {
                                PasswordWindow passWindow = new PasswordWindow();

                                passWindow.Owner = window;

                                bool? ok = passWindow.ShowDialog();

                                // The second test adds nothing, since a nullable bool equal to
                                // true is never null; false and null both take the else branch.
                                if (ok == true && ok != null)
                                {
                                    NovaUtil.Instance.AdminMode = true;
                                }
                                else
                                {
                                    window.Close();
                                    return;
                                }
                            }
                        }
                      
                        // The profile view is opened at path "profile/" only after admin mode is
                        // settled; DelayedLink follows this jump.
                        NovaStateMachine.Instance.Jump(NovaUtil.Instance.ComponentGuids[typeof(NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent)],  "profile/");

                        window.DelayedLink();


                        // ActiveProfile is set just before SelectActiveProfile is called.
                        ActiveProfile = parameters.ActiveProfile;

                        window.SelectActiveProfile(); 

                        window.Title = _resources["MainWindowTitle"].ToString();

                        // The title prefix uses the raw printer argument, not the trimmed static
                        // PrinterName, so "\\srv01\PDF" gives "\\srv01\PDF - " followed by the
                        // base title.
                        if (parameters.PrinterName != null && parameters.PrinterName != String.Empty)
                        {
                            window.Title = parameters.PrinterName + " - " + window.Title;
                        }

                        bool isSdk = false;

                        // The returned success flag is not read; if the header is wrong both
                        // outputs stay false and the reactivation branch below can still run.
                        LoadCTMData(out isSdk, out IsOEMVersion);

                        if (!IsOEMVersion && !isSdk)
                        {
                            
                            // The KTR value is read and discarded.
                            GetKey("KTR", tmpFilePath);
                            
                            // Reactivation is checked only when KLT is not "7" and the printer is
                            // local, and CheckReactivation blocks until the activation client
                            // exits.
                            bool isTry = GetKey("KLT", tmpFilePath) == "7";

                            if (!isTry && !Remote)
                            {
                                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "INFO", "AppStartup: Check if reactivation is needed");
                                
                                CheckReactivation(false,false);
                            }
                        }
                        
                        // The custom icon from the customization file is used only when the CRB
                        // flag was "1" and a CII image was decoded; otherwise the first frame of
                        // the embedded .ico resource is used.
                        if(rebranded && Icon!=null)
                        {
                            (this.MainWindow as MainWindow).Icon = Icon;
                        }
                        else
                        {
                            IconBitmapDecoder ibd = new IconBitmapDecoder(new Uri("pack://application:,,,/ProfileManager;component/Images/novapdf.ico", UriKind.RelativeOrAbsolute), BitmapCreateOptions.None, BitmapCacheOption.Default);
                            (this.MainWindow as MainWindow).Icon = ibd.Frames[0];
                        }
                    }
                    else
                    {
                        // Reached when the OEM id or port argument is empty.
                        ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid oemid and/or port");
                        MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["StartRequirements"].ToString() };
                        reloadMess.Top = UserPrefs.WindowTop;
                        reloadMess.Left = UserPrefs.WindowLeft;
                        reloadMess.ShowDialog();
                        return;
                    }
                }
                else
                {
                    // Reached when the license's KMI value differs from the OEM id argument,
                    // including when the license could not be read or verified.
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "AppStartup: Invalid oemid - different from the one in license file");
                    MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = _resources["InvalidOEMID"].ToString() };
                    reloadMess.Top = UserPrefs.WindowTop;
                    reloadMess.Left = UserPrefs.WindowLeft;
                    reloadMess.ShowDialog();
                    return;
                }

            }
            catch (Exception ex)
            {
                // Catches anything thrown during the second stage, such as a missing customization
                // file or an undecodable icon, and shows a fixed English message instead of a
                // resource string.
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR", "AppStartup: Exception caught - "+ex.Message);
                MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) { MessageCaption = _resources["MainWindowTitle"].ToString(), MessageText = "There was en error loading the Profile Manager" };
                reloadMess.Top = UserPrefs.WindowTop;
                reloadMess.Left = UserPrefs.WindowLeft;
                reloadMess.ShowDialog();
                
            }
        }

        /// <summary>
        /// Launches the external activation client in automatic mode. If the registry key is
        /// missing nothing is started; otherwise the arguments look like "/oem=X /port=8080
        /// /autoact /source=ProfileManagerAutoactivation" and the call blocks until that process
        /// exits.
        /// </summary>
        public void TryOnlineActivation()
        {
            string subkeyName = @"SOFTWARE\Prilaria\novaPDF 8";

            // OpenSubKey returns null when the key does not exist, which is the only case that
            // skips the launch.
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkeyName);
            if (regKey != null)
                {
                    // The client executable is expected in the folder stored in the DriverPath
                    // value.
                    string filePath = regKey.GetValue("DriverPath").ToString() + @"\ActivationClient.exe";

                    ProcessStartInfo info = new ProcessStartInfo()
                    {
                        FileName = filePath,
                        Arguments = "/oem=" + OEMID +
                                    " /port=" + Port +
                                    " /autoact" +
                                    " /source=ProfileManagerAutoactivation"
                    };

                    Process localProcess = Process.Start(info);
                    
                    localProcess.WaitForExit();
                }
        }

        /// <summary>
        /// Reads the UTF-16 customization file, checks the "NCTM#01" header, decrypts the rest and
        /// applies KEY=VALUE lines. Only CEK, CEO, CRB and CII are used; other keys are ignored.
        /// Both outputs start as false and change only when a line with that key is present, where
        /// "1" means true and any other value false. A wrong header is logged and returns false
        /// with the outputs untouched.
        /// </summary>
        private bool LoadCTMData(out bool IsSDKVersion, out bool IsOEMVersion)
        {
            bool returnValue = true;
            String ctmFile= String.Empty;

            IsSDKVersion = false;IsOEMVersion = false;

            // IsClientPrinter equals Remote, so the path follows the same local and remote rule
            // used for the license file.
            if (AboutWindow.IsClientPrinter)
            {
                ctmFile= System.IO.File.ReadAllText(FilesPath + @"\" + OEMID + ".ctm", Encoding.Unicode);            
            }
            else
            {
                ctmFile = System.IO.File.ReadAllText(FilesPath + OEMID + @"\" + OEMID + ".ctm", Encoding.Unicode);            
            }

            if (ctmFile.StartsWith("NCTM#"))
            {
                if (ctmFile.StartsWith("NCTM#01"))
                {
                    // Substring(7) drops the seven-character "NCTM#01" header before decryption.
                    ctmFile = NovaCryptUtil.DecryptString(ctmFile.Substring(7), "<CTM_DECRYPTION_KEY>");

                    // Lines are split on '\n' only; Trim on key and value removes any trailing
                    // '\r'. The value is the text between the first and second '=', so "CPN=a=b"
                    // yields "a".
                    foreach (string line in ctmFile.Split('\n'))
                    {
                        if (line.Contains('='))
                        {
                            String key = line.Split('=')[0].Trim();
                            String val = line.Split('=')[1].Trim();

                            switch (key)
                            {
                                case "CEK":

                                    IsSDKVersion= (val=="1")?true:false;

                                    break;
                                case "CEO":

                                    IsOEMVersion= (val=="1")?true:false;

                                    break; 
                                case "CRB":

                                     rebranded= (val=="1")?true:false;

                                    break; 
                                case "CII":

                                    // CII carries the image as a hex string, decoded two
                                    // characters per byte by StringToByteArray.
                                    byte[] b2 = StringToByteArray(val);

                                    System.IO.MemoryStream stream = new System.IO.MemoryStream(b2);
                                    stream.Seek(0, System.IO.SeekOrigin.Begin);

                                    Icon = new BitmapImage();

                                    Icon.BeginInit();

                                    System.IO.MemoryStream stream1 = new System.IO.MemoryStream(b2);
                                    stream1.Seek(0, System.IO.SeekOrigin.Begin);

                                    // The returned image is not kept; this call throws when GDI+
                                    // cannot read the bytes, which stops loading before the
                                    // BitmapImage is finished, and that exception propagates out
                                    // to AppStartup.
                                    System.Drawing.Image.FromStream(stream1);

                                    // The first stream, still at position 0, becomes the image
                                    // source; BeginInit and EndInit bracket the source assignment
                                    // so the image decodes once.
                                    Icon.StreamSource = stream;
                                    Icon.EndInit();

                                    break;                                
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR","LoadCTMData: Invalid CTM file version (content does not starts with NCTM#01)");
                    returnValue = false;
                }
            }
            else
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR","LoadCTMData: Invalid CTM file version (content does not starts with NCTM#)");
                returnValue = false;
            }

            return returnValue;

        }

        /// <summary>
        /// Parses a hex string two characters per byte by taking each even index. Example: "0AFF"
        /// uses indices 0 and 2, giving "0A"=10 and "FF"=255. An empty string gives an empty array,
        /// an odd length makes the last Substring throw, and a non-hex character throws a
        /// FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {           

            return Enumerable.Range(0, hex.Length)
             .Where(x => x % 2 == 0)
             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
             .ToArray();

        
        }

        /// <summary>
        /// Launches the activation client silently and waits for it. Called with (false, false) and
        /// OEM id "X" on port "8080", the arguments are "/oem=X /port=8080 /silent
        /// /tryManualReactivation /source=ProfileManagerReactivationLink"; with force set,
        /// "/forceReactivation" and "ProfileManagerCheckSilentReactivation" are used instead. Being
        /// static, it reads the OEMID and Port statics, so it needs AppStartup to have set them.
        /// </summary>
        public static void CheckReactivation(bool showReactivationStatus, bool forceReactivation)
        {
            string subkeyName = @"SOFTWARE\Prilaria\novaPDF 8";
            
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(subkeyName);
            if (regKey != null)
            {
                string filePath = regKey.GetValue("DriverPath").ToString() + @"\ActivationClient.exe";

                string reactivationSource = forceReactivation ? "ProfileManagerCheckSilentReactivation" : "ProfileManagerReactivationLink";

                ProcessStartInfo info = new ProcessStartInfo()
                {                
                    FileName = filePath,
                    Arguments = "/oem=" + OEMID + 
                                " /port=" + Port+
                                " /silent" + 
                                (forceReactivation ? " /forceReactivation" : " /tryManualReactivation") +
                                " /source=" + reactivationSource
                };

                // The status flag is appended last, after the source argument.
                if (showReactivationStatus)
                {
                    info.Arguments += " /showReactivationStatus";
                }

                Process localProcess = Process.Start(info);
                localProcess.WaitForExit();
                
            }
        }

        /// <summary>
        /// Returns the CPN value from the decrypted customization file, stopping at the first CPN
        /// line. An empty OEM id, a wrong header or a missing CPN line all give an empty string; a
        /// missing file throws out of this method.
        /// </summary>
        private String GetProductName()
        {
            String productName = String.Empty;
            String ctmFileContent = String.Empty;

            if (parameters.OemID != null && parameters.OemID != String.Empty)
            {
                String ctmFile = String.Empty;
                // Uses Remote directly, since this runs in OnStartup where Remote has just been
                // set; the later readers use IsClientPrinter, which holds the same value.
                if (Remote)
                {
                    ctmFile = FilesPath + @"\" + parameters.OemID + ".ctm";
                }
                else{
                    ctmFile = FilesPath + parameters.OemID + @"\" + parameters.OemID + ".ctm";
                }

                String content = System.IO.File.ReadAllText(ctmFile, Encoding.Unicode);
                if (content.StartsWith("NCTM#"))
                {
                    if (content.StartsWith("NCTM#01"))
                    {
                        // Header check and decryption match LoadCTMData: the seven header
                        // characters are removed first.
                        content = CryptUtil.NovaCryptUtil.DecryptString(content.Substring(7), "<CTM_DECRYPTION_KEY>");
                        string[] lines = content.Split('\n');
                        foreach (string line in lines)
                        {
                            if (line.Contains('='))
                            {
                                String key = line.Split('=')[0].Trim();
                                String val = line.Split('=')[1].Trim();

                                switch (key)
                                {
                                    case "CPN":
                                        {
                                            productName = val;

                                            return productName;
                                        }
                                }
                            }
                        }
                    }
                    else
                    {
                        ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetProductName: Invalid CTM file version (content does not starts with NCTM#01)");
                    }
                }
                else
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "GetProductName: Invalid CTM file version (content does not starts with NCTM#)");

                }
            }
            return productName;
        }

        /// <summary>
        /// Checks only that the customization file starts with "NCTM#01"; its content is not
        /// decrypted here. The path uses the OEMID static, so it must run after AppStartup has
        /// copied the OEM id.
        /// </summary>
        private Boolean checkCTM()
        {
            String ctmFile=String.Empty;

            if (AboutWindow.IsClientPrinter)
            {
                ctmFile= System.IO.File.ReadAllText(FilesPath + @"\" + OEMID + ".ctm", Encoding.Unicode);            
            }
            else
            {
                ctmFile = System.IO.File.ReadAllText(FilesPath + OEMID + @"\" + OEMID + ".ctm", Encoding.Unicode);            
            }

            if (ctmFile.StartsWith("NCTM#"))
            {
                if (ctmFile.StartsWith("NCTM#01"))
                {
                    return true;
                }
                else
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR","checkCTM: Invalid CTM file version (content does not starts with NCTM#01)");
                    return false;
                }
            }
            else
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR","checkCTM: Invalid CTM file version (content does not starts with NCTM#)");
                return false;
            }
        }

        #endregion
        #region functions

        /// <summary>
        /// Rebuilds one string from the arguments, joined by single spaces, then splits it on '*'.
        /// The arguments "oemid=X*printer=My" and "Printer" become "oemid=X*printer=My Printer", so
        /// a space inside a value survives. Keys are matched case-insensitively and values keep
        /// their case; a later duplicate overwrites an earlier one, and unknown keys are ignored.
        /// </summary>
        private CommandLineParameter ReadCommandLineParameters(StartupEventArgs e)
        {
            // Every field except WindowHandle gets a starting value here; FormName starts as "A4"
            // and the rest as empty strings, so the empty-string checks in AppStartup work when an
            // argument is omitted.
            CommandLineParameter parameters = new CommandLineParameter()
            {
                OemID = String.Empty,
                Port = String.Empty,
                Mode = String.Empty,
                SaveGUID = String.Empty,
                NewGUID = String.Empty,
                FormName = "A4",
                FilePath = String.Empty,
                PrinterName = String.Empty,
                ActiveProfile = String.Empty
            };

            String cmdl = String.Empty;
            foreach (string s in e.Args)
                cmdl += s + " ";
            cmdl = cmdl.TrimEnd();

            foreach (string s in cmdl.Split('*'))
            {
                // Only the text between the first and second '=' is kept as the value; "layout"
                // needs no value, while other known keys read v[1] and so need an '='.
                string[] v = s.Trim().Split('=');

                switch (v[0].ToLower())
                {
                    case "oemid":
                        parameters.OemID = v[1];
                        break;

                    case "port":
                        parameters.Port = v[1];
                        break;

                    case "mode":
                        parameters.Mode = v[1];
                        break;

                    case "newguid":
                        parameters.NewGUID = v[1];
                        break;

                    case "saveguid":
                        parameters.SaveGUID = v[1];
                        break;

                    case "path":
                        parameters.FilePath = v[1];
                        break;

                    case "form":
                        parameters.FormName = v[1];
                        break;

                    case "printer":
                        parameters.PrinterName = v[1];
                        break;

                    case "window":
                        parameters.WindowHandle = v[1];
                        break;

                    case "active":
                        parameters.ActiveProfile = v[1];
                        break;

                    // This writes the instance field directly instead of the returned object,
                    // which is why OnStartup resets the field before calling this method.
                    case "layout":
                        showLayoutValues = true;
                        break;

                    default:
                        break;
                }
            }
            return parameters;
        }

        /// <summary>
        /// Asks the service whether a default preset exists for this OEM and, if not, builds and
        /// saves the full set of system default presets. It creates its own service client,
        /// choosing the endpoint from the Port static the same way OnStartup does. Any exception is
        /// shown as a connection error and swallowed, so AppStartup goes on to build the window.
        /// </summary>
        private void CreateDefaults()
        {
            WAFServiceContract remote;

            if (Port != null && Port != String.Empty)
            {
                remote = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", RemoteAddress);
            }
            else
            {
                remote = new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }

            try
            {
                // The profile component's GUID is read from a freshly created component instance;
                // the whole preset tree is created only when this check returns false.
                Boolean checkDefault = remote.CheckDefaultPreset(new NovaPDFComponent.NovaProfileComponentNamespace.NovaProfileComponent().GUID, OEMID);

                if (!checkDefault)
                {
                    // Every preset is marked as a public system default with a new random GUID;
                    // only the profile preset is also marked as root.
                    NovaProfilePreset novaProfileDefault = new NovaProfilePreset() { IsDefault = true, IsRoot = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    novaProfileDefault.Default();

                    BordersPreset outBorder = new BordersPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    outBorder.Default();

                    LinksPreset links = new LinksPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    links.Default();

                    EmailsPreset email = new EmailsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    email.Default();

                    SMTPPreset smtp = new SMTPPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    smtp.Default();

                    EmailRecipientsPreset recipients = new EmailRecipientsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    recipients.Default();

                    SendEmailsPreset sendEmailPreset = new SendEmailsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    sendEmailPreset.Default();

                    AdvancedOptionsPreset advOption = new AdvancedOptionsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    advOption.Default();

                    AfterSaveActionPreset afterSave = new AfterSaveActionPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    afterSave.Default();

                    BookmarksPreset bookmarks = new BookmarksPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    bookmarks.Default();

                    ContentCompressionPreset compression = new ContentCompressionPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    compression.Default();

                    DocumentInfoPreset docInfo = new DocumentInfoPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    docInfo.Default();

                    FontsPreset fonts = new FontsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    fonts.Default();

                    ImageConversionPreset imgConv = new ImageConversionPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    imgConv.Default();

                    ImageDownsamplingPreset imgDown = new ImageDownsamplingPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    imgDown.Default();

                    ImageWatermarksPreset imgWatermark = new ImageWatermarksPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    imgWatermark.Default();

                    OverlaysPreset overlays = new OverlaysPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    overlays.Default();

                    SaveOptionsPreset save = new SaveOptionsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    save.Default();

                    SecurityPreset security = new SecurityPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    security.Default();

                    SignaturesPreset sign = new SignaturesPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    sign.Default();

                    TextWatermarksPreset textWatermark = new TextWatermarksPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    textWatermark.Default();

                    ViewerOptionsPreset viewer = new ViewerOptionsPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    viewer.Default();

                    // Content and layout are the only presets flagged as temporary.
                    ContentPreset content = new ContentPreset()
                    {
                        IsDefault = true,
                        IsPrivate = false,
                        Creator = PresetCreator.SYSTEM,
                        Id = Guid.NewGuid(),
                        IsTemporary = true
                    };
                    content.Default();

                    LayoutsPreset layout = new LayoutsPreset()
                    {
                        IsDefault = true,
                        IsPrivate = false,
                        Creator = PresetCreator.SYSTEM,
                        Id = Guid.NewGuid(),
                        IsTemporary = true
                    };
                    layout.Default();
                    // The form size is assigned after Default(), so these values replace whatever
                    // Default() set.
                    layout.FormWidth = 210000;
                    layout.FormHeight = 297000;

                    // A second, separate borders preset: the first one belongs to the links preset
                    // and this one to the layout.
                    BordersPreset innerBorder = new BordersPreset() { IsDefault = true, IsPrivate = false, Creator = PresetCreator.SYSTEM, Id = Guid.NewGuid() };
                    innerBorder.Default();

                    // The reference tree: links use the outer border; send-email uses SMTP,
                    // template and recipients; the profile references 14 presets including
                    // content; content references layout, and layout the inner border. Image and
                    // text watermarks, overlays and signatures are not referenced by any preset
                    // here.
                    links.AddReference("border", outBorder);

                    sendEmailPreset.AddReference("smtp", smtp);
                    sendEmailPreset.AddReference("email template", email);
                    sendEmailPreset.AddReference("email recipient", recipients);

                    novaProfileDefault.AddReference("link", links);
                    novaProfileDefault.AddReference("send email", sendEmailPreset);
                    novaProfileDefault.AddReference("viewer option", viewer);
                    novaProfileDefault.AddReference("after save action", afterSave);
                    novaProfileDefault.AddReference("advanced option", advOption);
                    novaProfileDefault.AddReference("content compression", compression);
                    novaProfileDefault.AddReference("document info", docInfo);
                    novaProfileDefault.AddReference("image conversion", imgConv);
                    novaProfileDefault.AddReference("image downsampling", imgDown);
                    novaProfileDefault.AddReference("save option", save);
                    novaProfileDefault.AddReference("security", security);
                    novaProfileDefault.AddReference("font", fonts);
                    novaProfileDefault.AddReference("bookmark", bookmarks);
                    novaProfileDefault.AddReference("content", content);
                    content.AddReference("layout", layout);
                    layout.AddReference("border", innerBorder);

                    // Saving starts only after every AddReference call, so each preset is saved
                    // with all of its references already attached.
                    NovaUtil.Instance.SavePreset(smtp, false);
                    NovaUtil.Instance.SavePreset(outBorder, false);
                    NovaUtil.Instance.SavePreset(email, false);
                    NovaUtil.Instance.SavePreset(recipients, false);
                    NovaUtil.Instance.SavePreset(links, true);
                    NovaUtil.Instance.SavePreset(sendEmailPreset, true);
                    NovaUtil.Instance.SavePreset(viewer, false);
                    NovaUtil.Instance.SavePreset(afterSave, false);
                    NovaUtil.Instance.SavePreset(advOption, false);
                    NovaUtil.Instance.SavePreset(compression, false);
                    NovaUtil.Instance.SavePreset(docInfo, false);
                    NovaUtil.Instance.SavePreset(imgConv, false);
                    NovaUtil.Instance.SavePreset(imgDown, false);
                    NovaUtil.Instance.SavePreset(save, false);
                    NovaUtil.Instance.SavePreset(security, false);
                    NovaUtil.Instance.SavePreset(fonts, false);
                    NovaUtil.Instance.SavePreset(bookmarks, false);
                    NovaUtil.Instance.SavePreset(content, true);
                    NovaUtil.Instance.SavePreset(innerBorder, false);
                    NovaUtil.Instance.SavePreset(novaProfileDefault, true);
                    NovaUtil.Instance.SavePreset(imgWatermark, true);
                    NovaUtil.Instance.SavePreset(textWatermark, true);
                    NovaUtil.Instance.SavePreset(overlays, true);
                    NovaUtil.Instance.SavePreset(sign, true);
                }
            }
            catch (Exception e)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName (new StackFrame(true).GetFileName()), new StackFrame(true).GetFileLineNumber(), "ERROR", "CreateDefaults: Exception caught - "+e.Message);
                MessageBoxWindow reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK) {MessageCaption=_resources["MainWindowTitle"].ToString(), MessageText= _resources["ServerConnectionErrorMessage"].ToString()};
                reloadMess.Top = UserPrefs.WindowTop;
                reloadMess.Left = UserPrefs.WindowLeft;
                reloadMess.ShowDialog();
            }
        }

        /// <summary>
        /// Sets up every view whose TabIndex is above -1: wires its pre-modify handler to the
        /// window's ModifyChanged, initializes and applies its component with no restrictions, and
        /// shows or hides admin defaults by VendorMode. In admin mode each qualifying view also
        /// shows its admin tools, and the window's admin buttons are made visible; if no view
        /// qualifies those buttons are left as they were.
        /// </summary>
        private void CreateComponents(MainWindow w, bool adminMode) 
        {
            foreach (NovaView v in NovaUtil.Instance.Views.Values)
            {
                if (v.TabIndex > -1)
                {
                    v.GuiHandler.PreModifyHandler = new Component.PreModifyEventHandler(w.ModifyChanged);
                    v.GuiHandler.InitComponents(true);
                    v.GuiHandler.ApplyComponent();
                    v.GuiHandler.ApplyRestrictions(null);
                    if (VendorMode) 
                    {
                        v.GuiHandler.ShowAdminDefault();
                    }
                    else
                    {
                        v.GuiHandler.HideAdminDefault();
                    }

                    if (adminMode)
                    {
                        v.GuiHandler.ShowAdminTools();
                        w.ResetFactoryOption.Visibility = Visibility.Visible;
                        w.ChangeAdminPass.Visibility = Visibility.Visible;
                        w.ImportProfilesButton.Visibility = Visibility.Visible;
                        w.ImportProfilesSeparator.Visibility = Visibility.Visible;
                        w.ExportProfilesButton.Visibility = Visibility.Visible;
                    }
                }
            }
        }
        #endregion
        private void Window_Closed(object sender, EventArgs e)
        {
        }

        public static String GetKey(String code, String filePath)
        {
            String retVal = String.Empty;
            String[] lines = null;
            try
            {
                // A missing or unreadable file throws and lands in the catch below, so callers see
                // an empty string rather than an exception.
                lines = File.ReadAllLines(filePath, Encoding.Unicode);

                if (lines == null || lines.Count() == 0)
                {
                    return retVal;
                }

                if (lines[0].StartsWith("SLIC#"))
                {
                    if (lines[0].StartsWith("SLIC#01"))
                    {
                        // The seven-character "SLIC#01" header is cut off, leaving only the Base64
                        // payload.
                        lines[0] = lines[0].Substring(7);

                        String content = Encoding.UTF8.GetString(Convert.FromBase64String(lines[0]));
                        // If the key cannot be parsed this is null, and VerifyHash then throws
                        // into the catch, giving an empty string.
                        RSACryptoServiceProvider rsa = DecodeRSAPublicKey();

                        SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
                        UTF8Encoding ByteConverter = new UTF8Encoding();

                        byte[] plainBytes = ByteConverter.GetBytes(content);

                        byte[] hashedBytes = sha1.ComputeHash(plainBytes);
                        // A file with only one line fails here with an index exception, which the
                        // catch turns into an empty string.
                        byte[] encryptedData = Convert.FromBase64String(lines[1]);

                        bool res = rsa.VerifyHash(hashedBytes, CryptoConfig.MapNameToOID("SHA1"), encryptedData);
                        // A failed signature is not logged; the method simply returns an empty
                        // string.
                        if (res)
                        {
                            StringReader reader = new StringReader(content);
                            string line = reader.ReadLine();
                            while (line != null)
                            {
                                if (line.StartsWith(code))
                                {
                                    retVal = line.Substring(line.IndexOf('=') + 1).Trim();
                                    break;
                                }
                                line = reader.ReadLine();
                            }
                        }
                    }
                    else
                    {
                        ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR","GetKey: Invalid License file version (content does not starts with SLIC#01)");

                        Window reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                        {
                            MessageText = _resources["InvalidOEMID"].ToString(),
                            MessageCaption = _resources["MainWindowTitle"].ToString(),
                            Top = UserPrefs.WindowTop,
                            Left = UserPrefs.WindowLeft
                        };
                        // Show is non-modal, so the caller continues at once; since startup calls
                        // GetKey several times, a file with a bad header can open several of these
                        // boxes.
                        reloadMess.Show();
                    }

                }
                else
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR", "GetKey: Invalid License file version (content does not starts with SLIC#)");

                    Window reloadMess = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                    {
                        MessageText = _resources["InvalidOEMID"].ToString(),
                        MessageCaption = _resources["MainWindowTitle"].ToString(),
                        Top = UserPrefs.WindowTop,
                        Left = UserPrefs.WindowLeft
                    };
                    reloadMess.Show();
                }

            }
            catch (Exception e)
            {
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient,System.IO.Path.GetFileName (new StackFrame(true).GetFileName()),new StackFrame(true).GetFileLineNumber(),"ERROR","GetKey: Exception caught - " +e.Message);
                return retVal;
            }
            return retVal;
        }

        /// <summary>
        /// Parses the embedded DER public key by hand: an outer SEQUENCE, an algorithm block
        /// compared byte for byte with SeqOID, a BIT STRING with zero unused bits, an inner
        /// SEQUENCE, then the modulus and exponent INTEGERs. Lengths after 0x81 or 0x82 are skipped
        /// without being checked. Any unexpected tag returns null, and the finally block closes the
        /// reader and its stream.
        /// </summary>
        public static RSACryptoServiceProvider DecodeRSAPublicKey()
        {
            // encoded OID sequence for  PKCS #1 rsaEncryption szOID_RSA_RSA = "1.2.840.113549.1.1.1"
            byte[] SeqOID = new byte[15] { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };

            // --------- Set up stream to read the ASN.1 encoded SubjectPublicKeyInfo blob  ------
            byte[] x509key =
                Convert.FromBase64String("MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA2+eCXJsjpT48znitovh5p97GefnM42Whn9l7T9D1Fgl3lVZb5DkPLrwy49ftlBJioja+65QGr1AW3HTmd/NRGm7PhBwD6KgeEpgj4G4sdfOQ+ejThoUenHr/R9PQeavFjz9yK782+erK97ISH/8+UTUaS9Z4lOYlNbNjUEqWlAn6uLYsXKX+vCG7cytTIV8EpshsSdxiokRZs7cBh7MeyFDwBFeOnPMWNfBacw8YnDrayd1Hd9sMsWx7DYNPKSnoZou684zQLPSApB2NngUf9abovm/4vsFX8NsMzTU/NHdP8a70PXp/UYhtMjLEYFx8ywmGwoBxOU7rqLxkNXH4TQIDAQAB");

            MemoryStream mem = new MemoryStream(x509key);
            BinaryReader binr = new BinaryReader(mem);    //wrap Memory Stream with BinaryReader for easy reading
            byte bt = 0;
            ushort twobytes = 0;

            try
            {
                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();    //advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();   //advance 2 bytes
                else
                    return null;

                // ReadBytes returns fewer bytes if the stream ends early, and the length check in
                // CompareBytearrays then rejects it.
                byte[] seq = binr.ReadBytes(15);       //read the Sequence OID
                if (!CompareBytearrays(seq, SeqOID))    //make sure Sequence for OID is correct
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
                    binr.ReadByte();    //advance 1 byte
                else if (twobytes == 0x8203)
                    binr.ReadInt16();   //advance 2 bytes
                else
                    return null;

                bt = binr.ReadByte();
                if (bt != 0x00)     //expect null byte next
                    return null;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8130) //data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();    //advance 1 byte
                else if (twobytes == 0x8230)
                    binr.ReadInt16();   //advance 2 bytes
                else
                    return null;

                twobytes = binr.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                // Example: "02 81 81" sets lowbyte to 0x81, so modsize is 129; a leading zero byte
                // then reduces it to 128 modulus bytes.
                if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
                    lowbyte = binr.ReadByte();  // read next bytes which is bytes in modulus
                else if (twobytes == 0x8202)
                {
                    highbyte = binr.ReadByte(); //advance 2 bytes
                    lowbyte = binr.ReadByte();
                }
                else
                    return null;
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };   //reverse byte order since asn.1 key uses big endian order
                int modsize = BitConverter.ToInt32(modint, 0);

                // PeekChar reads without advancing, so the zero byte is consumed only when it is
                // present.
                int firstbyte = binr.PeekChar();
                if (firstbyte == 0x00)
                {   //if first byte (highest order) of modulus is zero, don't include it
                    binr.ReadByte();    //skip this null byte
                    modsize -= 1;   //reduce modulus buffer size by 1
                }

                byte[] modulus = binr.ReadBytes(modsize);   //read the modulus bytes

                if (binr.ReadByte() != 0x02)            //expect an Integer for the exponent data
                    return null;
                int expbytes = (int)binr.ReadByte();        // should only need one byte for actual exponent data (for all useful values)
                // The exponent length is read as one short-form byte, so this handles exponents of
                // up to 127 bytes.
                byte[] exponent = binr.ReadBytes(expbytes);

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                RSAParameters rsaKeyInfo = new RSAParameters();
                rsaKeyInfo.Modulus = modulus;
                rsaKeyInfo.Exponent = exponent;
                // Only modulus and exponent are imported, so the returned provider holds a public
                // key and can verify signatures but not create them.
                rsa.ImportParameters(rsaKeyInfo);
                return rsa;
            }

            finally { binr.Close(); }
        }

        /// <summary>
        /// Compares two arrays element by element after checking their lengths, returning false at
        /// the first difference; two empty arrays compare equal.
        /// </summary>
        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
            {
                return false;
            }
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                {
                    return false;
                }
                i++;
            }
            return true;
        }
    }
}
