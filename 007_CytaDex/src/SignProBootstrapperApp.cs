/*
 * Custom Burn bootstrapper application. Run refuses a second instance or an unelevated run whose
 * display is not Full, and shows the install window for Full or Passive display. It then starts
 * detection and pumps the WPF dispatcher until shutdown, may start the program registered for the
 * document type, and quits with the model's result, or with -1 after logging any exception. A
 * named mutex taken in IsAlreadyRunning is held until Run ends.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using CytaDex.Models;
using CytaDex.ViewModels;
using CytaDex.Views;
// Burn's managed host looks for this attribute in the assembly that BootstrapperCore.config names.
[assembly: BootstrapperApplication(typeof(CytaDex.SignProBootstrapperApp))]



namespace CytaDex
{
    public class SignProBootstrapperApp : BootstrapperApplication
    {
        /// <summary>
        /// Set to the UI thread's dispatcher at the start of Run so other code can reach it.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get;
            set;
        }
        private Mutex m_SingleInstMutex = null;

        /// <summary>
        /// Run the custom bootstrapper application.
        /// </summary>
        protected override void Run()
        {
            Dispatcher = Dispatcher.CurrentDispatcher;

            try
            {
                Model model = new(this);
                InstallViewModel viewModel = new(model);

                // A second instance is let through only as an embedded uninstall for an upgrade or
                // update relation. IsAlreadyRunning is still called first, so the mutex is
                // requested and the other window may be raised either way.
                if (IsAlreadyRunning() && (Command.Action != LaunchAction.Uninstall || Command.Display != Display.Embedded
                    || (Command.Relation != RelationType.Upgrade && Command.Relation != RelationType.Update)))
                {
                    string msg = "Already runnnig. Action={0} Display={1} Relation={2}";
                    throw new Exception(string.Format(msg, Command.Action, Command.Display, Command.Relation));
                }

                // Any display mode other than Full needs the bundle to be running elevated
                // already.
                if ((Command.Display != Display.Full) && (this.Engine.NumericVariables["WixBundleElevated"] == 0))
                {
                    throw new Exception("/quiet or /passive execution must be launched elevated");
                }

                if (model.Command.Display == Display.Full || model.Command.Display == Display.Passive)
                {
                    InstallView dlg = new(viewModel);
                    model.SetViewWindow(dlg);

                    if ((model.Command.Action == LaunchAction.Uninstall)
                        && (model.Command.Display == Display.Full) && !viewModel.ConfirmUninstall())
                    {
                        throw new Exception("Uninstall cancelled by user");
                    }

                    dlg.Show();
                }

                // Detection starts before the dispatcher loop, and Dispatcher.Run blocks until the
                // dispatcher is shut down.
                Engine.Detect();

                Dispatcher.Run();

                if (model.LaunchApp == true)
                {
                    if (Registry.GetValue(@"HKEY_CLASSES_ROOT\signpro.pdf\shell\open\command", "", null) is String reg)
                    {
                        // The value is expected to start with a quoted path. For "C:\x.exe" "%1"
                        // the closing quote is at index 9, so end is 10 and the substring keeps
                        // the quoted path without its arguments.
                        int end = reg.IndexOf('"', 1) + 1;
                        Process.Start(reg.Substring(0, end));
                    }
                }

                Engine.Quit(model.FinalResult);
            }
            catch (Exception e)
            {
                Engine.Log(LogLevel.Standard, e.ToString());
                Engine.Quit(-1);
            }

            // Reached on success and on failure alike, and closes the handle opened in
            // IsAlreadyRunning.
            if (m_SingleInstMutex != null)
            {
                m_SingleInstMutex.Close();
                m_SingleInstMutex = null;
            }
        }

        private bool IsAlreadyRunning()
        {
            // The mutex lets only one instance of the installation application run at a time;
            // other instances detect it and bring the running one to the front or show a message
            // without causing two UIs to appear on top of each other.
            bool isNew = false;
            // Requests initial ownership; isNew is false when the named mutex already existed,
            // meaning another instance holds it.
            m_SingleInstMutex = new Mutex(true, "SingProMBA-D1B842FE-4D96-4A6F-9FA8-4252E62FAB83", out isNew);

            if (isNew == false)
            {
                string title = ProductNameInserter.Convert(CytaDex.Properties.Resources.StrCaption);
                // FindWindow matches the exact caption, so the running instance's window must show
                // the same product-substituted title.
                IntPtr hWnd = FindWindow(null, title);
                if (hWnd != IntPtr.Zero)
                {
                    SetForegroundWindow(hWnd);
                }
                else
                {
                    if (Command.Display == Display.Full)
                    {
                        MessageBox.Show(ProductNameInserter.Convert(CytaDex.Properties.Resources.StrAlreadyRunning),
                            title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                // Returns true whether the existing window was raised or a warning was shown.
                return true;
            }

            return false;
        }

        [DllImport("USER32.DLL")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("USER32.DLL")]
        public static extern IntPtr FindWindow(string className, string windowName);
    }
}
