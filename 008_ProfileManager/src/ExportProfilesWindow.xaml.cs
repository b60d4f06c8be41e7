/*
 * Lets the user pick a source database, list its users, and export the chosen profiles and presets
 * into a new file. Choosing a source, by browsing or with the default radio button, runs
 * LoadPresets. LoadPresets creates the service client on first use and fills UsersList and the
 * list view with one ExportProfile per user, each marked for export. OkButton_Click checks the
 * paths and options and copies the source file to the target. It then reads public trees and each
 * marked user's private trees from the source through the same client and saves them into the
 * target. The static IsOpened flag records whether a window is open.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ServiceClient.WAFService;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for ExportProfilesWindow.xaml
    /// </summary>
    public partial class ExportProfilesWindow : Window, INotifyPropertyChanged
    {
        #region Fields

        private bool exportDefault;
        private string fileName;
        private string exportToFileName;
        private bool exportPublic;
        private bool exportPrivate;

        /// <summary>
        /// Backing list for the user rows. LoadPresets fills it in the same order as UsersListView,
        /// and OkButton_Click reads ToBeExported from this list, not from the view.
        /// </summary>
        private List<ExportProfile> usersList;
        /// <summary>
        /// Static, so every instance shares it: the constructor sets it to true and Window_Closing
        /// sets it to false.
        /// </summary>
        public static bool IsOpened;

        /// <summary>
        /// The client is created only in LoadPresets and then reused. OkButton_Click calls it
        /// without creating it, so an export relies on LoadPresets having run first.
        /// </summary>
        private WAFServiceContract client;

        #endregion
        #region Properties

        public bool ExportDefault
        {
            get { return exportDefault; }
            set
            {
                exportDefault = value;
                OnPropertyChanged("ExportDefault");
            }
        }

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value; 
                OnPropertyChanged("FileName");
            }
        }

        public string ExportToFileName
        {
            get { return exportToFileName; }
            set
            {
                exportToFileName = value; 
                OnPropertyChanged("ExportToFileName");
            }
        }

        public bool ExportPublic
        {
            get { return exportPublic; }
            set 
            { 
                exportPublic = value;
                OnPropertyChanged("ExportPublic");
            }
        }

        public bool ExportPrivate
        {
            get { return exportPrivate; }
            set 
            { 
                exportPrivate = value; 
                OnPropertyChanged("ExportPrivate");
            }
        }

        public List<ExportProfile> UsersList
        {
            get { return usersList; }
            set
            {
                usersList = value; 
                OnPropertyChanged("UsersList");
            }
        }
        #endregion

        public ExportProfilesWindow(ImageSource icon)
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this window's own properties, which report
            // changes through OnPropertyChanged.
            this.DataContext = this;

            IsOpened = true;
            UsersList = new List<ExportProfile>();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Title = App._resources["ExportProfilesWindowTitle"].ToString();
            // All three options start enabled, so by default every kind of item found is exported.
            ExportDefault = true;
            ExportPublic = true;
            ExportPrivate = true;

            Icon = icon;
        }

        #region EventHandling
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached; otherwise the change goes
        /// unreported.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region EventHandlers

        private void BrowseExportFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new Microsoft.Win32.OpenFileDialog();
                // CheckFileExists is off, so the dialog accepts any name; OkButton_Click later
                // rejects a source file that does not exist.
                dialog.CheckFileExists = false;
                dialog.Filter = "Database Files |*.db";
                var result = dialog.ShowDialog();

                if (result == true)
                {
                    FileName = dialog.FileName;
                    // Any exception from listing users through the service is caught below and
                    // shown as a message, and FileName keeps the chosen path.
                    LoadPresets();
                }
            }
            catch (Exception exception)
            {
                MessageBox.Show("Error in browse : " + exception.Message);
            }
        }

        private void LoadPresets()
        {
            // Both collections are cleared first, so loading a new source replaces the user rows
            // instead of appending to them. Any exception from clearing the view is ignored.
            UsersList.Clear();
            try{UsersListView.Items.Clear();}catch{}
            if (client == null)
            {
               // With a non-empty App.Port the client targets App.RemoteAddress. With a null or
               // empty port it uses only the named endpoint configuration.
               if(App.Port != null && App.Port != string.Empty)
                   client =
                       new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract",
                                                               App.RemoteAddress);
               else
                    client =
                       new WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
            }
            

            // Each user becomes an ExportProfile with ToBeExported set to true. The same instance
            // goes into both UsersList and the view, so a binding that changes the flag changes
            // what OkButton_Click reads.
            var users = client.GetAllUsers(FileName);
            foreach (var user in users)
            {
                var profile = new ExportProfile
                {
                    ToBeExported = true, 
                    UserId = user.Id,
                    UserName = user.Name, 
                    Domain = user.Domain
                };
                UsersList.Add(profile);
                UsersListView.Items.Add(profile);
            }

            this.DataContext = this;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Rejects an empty or missing source and an empty target, and a target that contains a
            // dot must end in .nvd. For example, "backup" passes and later becomes "backup.nvd",
            // while "backup.db" is rejected. This is the only branch that returns without closing
            // the window.
            if (FileName == null || FileName == string.Empty || !File.Exists(FileName) ||
                ExportToFileName == null || ExportToFileName==string.Empty || 
                ExportToFileName.Contains('.') && !ExportToFileName.EndsWith(".nvd"))
            {
                MessageBox.Show(App._resources["ExportFilesErrorMessage"].ToString(),
                                App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            else if (!ExportPublic && !ExportPrivate ||
                !ExportPublic && ExportPrivate && (UsersList == null || UsersList.Count == 0 || UsersList.Count(user => user.ToBeExported) == 0))
            {
                MessageBox.Show(App._resources["NothingToBeExportedMessage"].ToString(),
                                App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                try
                {
                // This appends the extension to the property itself, so the bound value the user
                // sees changes as well.
                if (!ExportToFileName.EndsWith(".nvd")) ExportToFileName += ".nvd";

                // The target is created and closed, then overwritten with a full copy of the
                // source. It therefore starts with everything in the source before the two service
                // calls below run against the copy.
                var f = File.Create(ExportToFileName);
                f.Close();
                File.Copy(FileName, ExportToFileName, true);
                client.ResetFactoryCustomPath(ExportToFileName);
                client.RemoveLicensingDataCustomPath(ExportToFileName);

                if (ExportPublic)
                {
                    // Public items are always read from the source path and written to the target
                    // path.
                    var publicProfiles = client.GetAllPublicProfilesCustomPath(FileName);
                    var publicPresets = client.GetAllPublicPresetsCustomPath(FileName);
                    // The message appears only when there are no public profiles or presets and
                    // private export would find no marked user. If some users are marked, no
                    // message is shown and the private section below still runs.
                    if ((publicProfiles == null || publicProfiles.Count == 0) &&
                        (publicPresets == null || publicPresets.Count == 0) &&
                        (!ExportPrivate || ExportPrivate && (UsersList == null || UsersList.Count == 0 || UsersList.Count(user=>user.ToBeExported) == 0)))
                    {
                        MessageBox.Show(App._resources["NothingToBeExportedMessage"].ToString(),
                            App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        if (publicProfiles != null)
                        foreach (var profile in publicProfiles)
                        {
                            var data = client.LoadPresetTreeCustomPath(profile.Id, FileName);
                            var user = client.GetUserCustomPath(profile.Owner, FileName);
                            // Each saved tree gets a new User built from its owner's record in the
                            // source, copying only Domain, Name and Id.
                            data.User = new User {Domain = user.Domain, Name = user.Name, Id = user.Id};
                            client.SavePresetTreeCustomPath(data, ExportToFileName);
                        }

                        if (publicPresets != null)
                        foreach (var preset in publicPresets)
                        {
                            var data = client.LoadPresetTreeCustomPath(preset.Id, FileName);
                            var user = client.GetUserCustomPath(preset.Owner, FileName);
                            data.User = new User { Domain = user.Domain, Name = user.Name, Id = user.Id };
                            client.SavePresetTreeCustomPath(data, ExportToFileName);
                        }
                    }
                }

                if (ExportPrivate)
                {
                    // Only users whose ToBeExported is true are read. Each user's private trees
                    // come from GetAllPrivatePresetsCustomPath called with that user's Id.
                    foreach (var user in UsersList)
                    {
                        if (user.ToBeExported)
                        {
                            var privateProfiles = client.GetAllPrivatePresetsCustomPath(FileName, user.UserId);
                            if (privateProfiles != null)
                            foreach (var profile in privateProfiles)
                            {
                                var data = client.LoadPresetTreeCustomPath(profile.Id, FileName);
                                var dbUser = client.GetUserCustomPath(profile.Owner, FileName);
                                data.User = new User
                                {
                                    Domain = dbUser.Domain,
                                    Name = dbUser.Name,
                                    Id = dbUser.Id
                                };
                                client.SavePresetTreeCustomPath(data, ExportToFileName);

                                // Presets inside a private tree whose IsPrivate is false are also
                                // loaded and saved as separate trees, each with its own owner
                                // attached.
                                foreach (var preset in data.Presets)
                                {
                                    if (preset.IsPrivate == false)
                                    {
                                        var presetData = client.LoadPresetTreeCustomPath(preset.Id, FileName);
                                        var presetUser = client.GetUserCustomPath(preset.Owner, FileName);
                                        presetData.User = new User
                                                              {
                                                                  Domain = presetUser.Domain,
                                                                  Name = presetUser.Name,
                                                                  Id = presetUser.Id
                                                              };
                                        client.SavePresetTreeCustomPath(presetData, ExportToFileName);
                                    }
                                }
                                
                            }
                        }
                    }
                }

              
                }
                catch (Exception exception)
                {
                    // After an error the window still closes, and anything already written to the
                    // target stays in it.
                    MessageBox.Show("Error in export : " + exception.Message);
                }
            }
            // Reached after the nothing-to-export message, after a finished export, or after a
            // caught error.
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsOpened = false;
        }

        private void SelectAllUsersButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the view's selection changes here; the ToBeExported flags in UsersList keep
            // their values.
            if (UsersListView.HasItems)
            {
                UsersListView.SelectAll();
            }
        }

        private void UnselectAllUsersButton_Click(object sender, RoutedEventArgs e)
        {
            if (UsersListView.HasItems)
            {
                UsersListView.UnselectAll();
            }
        }

        /// <summary>
        /// Only the target path is set here; the .nvd extension and the file creation are handled
        /// in OkButton_Click.
        /// </summary>
        private void ExportToBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.CheckFileExists = false;
            dialog.Filter = "Database Files |*.nvd";
            var result = dialog.ShowDialog();

            if (result == true)
            {
                ExportToFileName = dialog.FileName;
            }
        }
        #endregion

        private void exportDefaultRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Builds the default source path under the common application data folder from a fixed
            // vendor folder, a folder named with the entry assembly's major version, and App.OEMID
            // used twice. For example, with OEMID "A" the path ends in "A\A.db". Users are loaded
            // at once.
            FileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Prilaria\\novaPDF " + System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "\\" + App.OEMID + "\\" + App.OEMID + ".db";
            LoadPresets();
        }
    }

    /// <summary>
    /// Row model for one user in the export list. Every setter raises PropertyChanged, so bound
    /// controls see each change.
    /// </summary>
    public class ExportProfile : INotifyPropertyChanged
    {
        #region EventHandling
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region Fields
        private string userName;
        private string domain;
        private bool toBeExported;
        /// <summary>
        /// Id of the user in the source database. During export it is passed to
        /// GetAllPrivatePresetsCustomPath.
        /// </summary>
        private Guid userId;
        #endregion
        #region Properties
        public string UserName
        {
            get { return userName; }
            set 
            {
                userName = value; 
                OnPropertyChanged("UserName");
            }
        }

        public string Domain
        {
            get { return domain; }
            set 
            { 
                domain = value; 
                OnPropertyChanged("Domain");
            }
        }

        public bool ToBeExported
        {
            get { return toBeExported; }
            set 
            { 
                toBeExported = value; 
                OnPropertyChanged("ToBeExported");
            }
        }

        public Guid UserId
        {
            get { return userId; }
            set
            {
                userId = value; 
                OnPropertyChanged("UserId");
            }
        }
        #endregion
    }
}
