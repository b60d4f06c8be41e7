/*
 * Chooses where documents are saved during first-run setup. The DocumentsSaveLocation setter and
 * the IsDefaultLocationSelected setter both write Settings.Default.DocumentsSaveLocation and save
 * immediately, so every change is persisted with no separate save step.
 */
using Prism.Mvvm;
using Ixnetec.SignPro.Properties;
using System;
using System.IO;

namespace Ixnetec.SignPro.ViewModels.PageComponents.Fte
{
    using Settings = Ixnetec.SignPro.Properties.Settings;

    public class SelectLibraryFtePageViewModel : BindableBase
    {
        private string _documentsSaveLocation;

        private bool _isDefaultLocationSelected;

        public SelectLibraryFtePageViewModel()
        {
            // Creating this view model overwrites any stored location in settings, even one kept
            // from an earlier run.
            DocumentsSaveLocation = DefaultFolderLocation;
            IsDefaultLocationSelected = true;
        }

        public string DocumentsSaveLocation
        {
            get => _documentsSaveLocation;
            set
            {
                // Settings are written and saved even when SetProperty finds the value unchanged.
                SetProperty(ref _documentsSaveLocation, value);
                Settings.Default.DocumentsSaveLocation = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// This is the user's Personal (Documents) folder with a SignProPDF subfolder appended. It
        /// is recomputed on each read and the folder is not created here.
        /// </summary>
        public string DefaultFolderLocation => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SignProPDF");

        public bool IsDefaultLocationSelected
        {
            get => _isDefaultLocationSelected;
            set
            {
                SetProperty(ref _isDefaultLocationSelected, value);
                // This writes the default folder when the default is selected. It runs after
                // DocumentsSaveLocation in the constructor, so the saved value ends up as
                // DefaultFolderLocation.
                if (value)
                {
                    Settings.Default.DocumentsSaveLocation = DefaultFolderLocation;
                    Settings.Default.Save();
                }
            }
        }
    }
}
