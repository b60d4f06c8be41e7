/*
 * Builds the About dialog's text and links: VersionName joins a resource label, the executing
 * assembly's version and the process bitness, and each of the two commands opens the same
 * EulaAndTermsView popup with a different string argument.
 */
using Prism.Commands;
using Prism.Mvvm;
using Ixnetec.SignPro.Helpers;
using Ixnetec.SignPro.Properties;
using System;
using System.Reflection;

namespace Ixnetec.SignPro.ViewModels.Dialogs
{
    public class ApiAboutViewModel : BindableBase
    {
        public ApiAboutViewModel()
        {
            // Each command wraps a parameterless method, and both calls differ only in passing
            // "eula" or "privacy" as the second argument.
            NavigateToEulaViewCommand = new DelegateCommand(NavigateToEulaView);
            NavigateToThirdPartyViewCommand = new DelegateCommand(NavigateToThirdPartyView);
        }

        private void NavigateToEulaView()
        {
            DisplayPopupHelper.Display("EulaAndTermsView", "eula", false);
        }

        private void NavigateToThirdPartyView()
        {
            DisplayPopupHelper.Display("EulaAndTermsView", "privacy", false);
        }

        public string VersionName
        {
            get
            {
                // This tests the running process, not the OS, so a 32-bit process on 64-bit
                // Windows shows "(x86)".
                string platformSuffix = Environment.Is64BitProcess ? @"(x64)" : @"(x86)";
                return
                    $"{Resources.SingProVersionName} {Assembly.GetExecutingAssembly().GetName().Version} {platformSuffix}";
            }
        }

        public DelegateCommand NavigateToEulaViewCommand { get; set; }

        public DelegateCommand NavigateToThirdPartyViewCommand { get; set; }
    }
}
