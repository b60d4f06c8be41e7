using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace CytaDex.Models
{
    /// <summary>
    /// Main object model for SignPro / SigLite / MDHQ / etc
    /// </summary>
    public class Model
    {
        public enum ErrorCode
        {
            /// <summary>
            /// Negative, so it cannot collide with zero, which is used for success.
            /// </summary>
            Downgrade = -1
        };

        private IntPtr hWnd = IntPtr.Zero;

        #region SignPro Bundle variable keys
        private const string SignProVersionVariable = "WixBundleVersion";

        #region Numeric settings
        private const string SignProCreateIcon = "CreateDesktopIcon";
        private const string SignProLaunchApp = "LaunchSignPro";
        /// <summary>
        /// Any of these three variables being non-zero makes StuDriver read as true.
        /// </summary>
        private const string SignProStuDriver = "StuDriver";
        private const string SignProStuDriver32 = "StuDriver32";
        private const string SignProStuDriver64 = "StuDriver64";
        private const string SignProInstallKiosk = "InstallKiosk";
        /// <summary>
        /// Opt-out flag: 0 or absent means install, and non-zero means skip.
        /// </summary>
        private const string SignProNoNovaPDF = "NoPdfPrint";
        #endregion

        #endregion

        /// <summary>
        /// Constructor of class Model.
        /// </summary>
        public Model(BootstrapperApplication bootstrapperApp)
        {
            BootstrapperApplication = bootstrapperApp;
            hWnd = IntPtr.Zero;
        }

        /// <summary>
        /// BootStrapper app instance
        /// </summary>
        public BootstrapperApplication BootstrapperApplication { get; private set; }

        /// <summary>
        /// Bootstrap command being run by WiX
        /// e.g. Install, Uninstall, Repair etc
        /// </summary>
        public Command Command => BootstrapperApplication.Command;

        /// <summary>
        /// Main Engine of the BA for Querying etc
        /// </summary>
        public Engine Engine => BootstrapperApplication.Engine;

        /// <summary>
        /// Value to be returned when the app exits
        /// </summary>
        public int FinalResult { get; set; }

        /// <summary>
        /// Action planned by WiX when it calls OnPlan...
        /// </summary>
        public LaunchAction PlannedAction { get; set; }

        /// <summary>
        /// Plan a bootstrap action e.g. Install/Uninstall/Layout etc
        /// </summary>
        /// <param name="action"></param>
        public void PlanAction(LaunchAction action)
        {
            // Recorded before Plan is called, so that plan and apply callbacks raised during
            // planning see the action being planned.
            PlannedAction = action;
            BootstrapperApplication.Engine.Plan(action);
        }

        /// <summary>
        /// Once the manifest is complete, we can begin processing the actual components that were contained inside the manifest. In response to the callbacks to the OnExecute... event handlers, methods of Bootstrapper.Engine are used to install packages, checks if the computer needs to be restarted, and prompt the user. 
        /// </summary>
        public void ApplyAction()
        {
            // Passes IntPtr.Zero when SetViewWindow has not been called.
            BootstrapperApplication.Engine.Apply(hWnd);
        }

        /// <summary>
        /// Flags the StuDriver for being installed
        /// This is to facilitate the StuDriver kernel/filter driver install at the start to prevent repeated UAC prompts later
        /// </summary>
        public bool StuDriverPresent { get; set; }

        /// <summary>
        /// Main WPF view window of the application BA
        /// </summary>
        public Window theView { get; private set; }
        /// <summary>
        /// Sets the main WPF view window of the application BA
        /// </summary>
        public void SetViewWindow(Window view)
        {
            // The handle is taken when the window is set. If the window has no native handle yet,
            // Handle is IntPtr.Zero and Apply gets no parent window.
            hWnd = new WindowInteropHelper(view).Handle;
            theView = view;
        }

        private Version version;

        /// <summary>
        /// Version of the SignPro Setup Bundle
        /// </summary>
        public Version Version
        {
            get
            {
                if (version == null)
                {
                    // Read once and cached. Later changes to the bundle variable are not seen once
                    // this has been read.
                    version = this.Engine.VersionVariables[SignProVersionVariable];
                }
                return version;
            }
        }
        public void LogMessage(string message)
        {
            LogMessage(LogLevel.Standard, message);
        }
        public void LogMessage(LogLevel level, string message)
        {
            BootstrapperApplication.Engine.Log(level, message);
        }

        #region Numeric variables

        /// <summary>
        /// Whether the user wants to create a desktop icon for the application
        /// </summary>
        public bool CreateDesktopIcon
        {
            get
            {
                bool bRetVal = false;

                // A missing variable reads as false rather than throwing. Any non-zero value
                // counts as true.
                if (Engine.NumericVariables.Contains(SignProCreateIcon))
                    bRetVal = Engine.NumericVariables[SignProCreateIcon] != 0;

                return bRetVal;
            }
            set
            {
                // Writing creates the variable if it is absent. After that, the getter no longer
                // falls back to its default.
                Engine.NumericVariables[SignProCreateIcon] = value == true ? 1L : 0L;
            }
        }

        /// <summary>
        /// Whether the user wants to install as a kiosk-enabled 
        /// </summary>
        public bool InstallKiosk
        {
            get
            {
                bool bRetVal = false;

                if (Engine.NumericVariables.Contains(SignProInstallKiosk))
                    bRetVal = Engine.NumericVariables[SignProInstallKiosk] != 0;

                return bRetVal;
            }
            set
            {
                Engine.NumericVariables[SignProInstallKiosk] = value == true ? 1L : 0L;
            }
        }

        /// <summary>
        /// Whether the user wants to launch the applicationfrom chain
        /// </summary>
        public bool LaunchApp
        {
            get
            {
                bool bRetVal = false;

                if (Engine.NumericVariables.Contains(SignProLaunchApp))
                {
                    bRetVal = Engine.NumericVariables[SignProLaunchApp] != 0;
                }
                return bRetVal;
            }
            set
            {
                Engine.NumericVariables[SignProLaunchApp] = value == true ? 1L : 0L;
            }
        }

        /// <summary>
        /// Whether the user wants to install the STU tablet driver
        /// </summary>
        public bool StuDriver
        {
            get
            {
                bool bRetVal = false;

                if (Engine.NumericVariables.Contains(SignProStuDriver))
                    bRetVal = Engine.NumericVariables[SignProStuDriver] != 0;

                bool bInstall32 = false;
                if (Engine.NumericVariables.Contains(SignProStuDriver32))
                    bInstall32 = Engine.NumericVariables[SignProStuDriver32] != 0;

                bool bInstall64 = false;
                if (Engine.NumericVariables.Contains(SignProStuDriver64))
                    bInstall64 = Engine.NumericVariables[SignProStuDriver64] != 0;

                // Returns true if any one of the three variables is non-zero. Setting false
                // clears the 32-bit and 64-bit variables as well as the generic one.
                return (bRetVal || bInstall32 || bInstall64);
            }
            set
            {
                Engine.NumericVariables[SignProStuDriver] = value == true ? 1L : 0L;
                if (!value)
                {
                    if (Engine.NumericVariables.Contains(SignProStuDriver32))
                        Engine.NumericVariables[SignProStuDriver32] = 0L;
                    if (Engine.NumericVariables.Contains(SignProStuDriver64))
                        Engine.NumericVariables[SignProStuDriver64] = 0L;
                }
            }
        }

        /// <summary>
        /// Whether the user wants to install NovaPDF
        /// We exclude it by default on ARM64 machines as it doesn't work.
        /// </summary>
        public bool InstallNovaPDF
        {
            get
            {
                bool bRetVal = true;

                // ARM64 doesn't support NovaPDF BA, so default is No if it's on ARM
                Architecture arch = RuntimeInformation.OSArchitecture;
                // The ARM check is made before the engine variable is read, so on 32-bit ARM and
                // ARM64 this always returns false, even when the user has set the variable to 0.
                if (arch == Architecture.Arm || arch == Architecture.Arm64)
                    bRetVal = false;

                // If not on ARM64, if the variable is present the user can change the default
                else if (Engine.NumericVariables.Contains(SignProNoNovaPDF))
                    bRetVal = (Engine.NumericVariables[SignProNoNovaPDF] == 0);

                return bRetVal;
            }
            set
            {
                // The stored value is inverted: true writes 0 and false writes 1, because the
                // bundle variable records opting out. Setting true on ARM still leaves the getter
                // returning false.
                Engine.NumericVariables[SignProNoNovaPDF] = value == true ? 0L : 1L;
            }
        }

        /// <summary>
        /// Whether to show the option to install NovaPDF. Useful as it is a build setting
        /// as it's only excluded on SigLite and MDHQ
        /// </summary>
        public bool ShowNovaPDFOption
        {
            get
            {
                // Always false, so the PDF option is never offered from here, whatever the value
                // of InstallNovaPDF.
                return false;
            }
        }
        #endregion
    }
}
