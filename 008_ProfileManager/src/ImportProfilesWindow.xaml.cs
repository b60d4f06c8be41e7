/*
 * Reads an export file, lists the profiles and presets it holds, and imports the ones the user
 * chooses. ReadImportFile fills ProfilesList and the list view: a .nve file sets Version7 and is
 * parsed locally with IniParser, while a .nvd file sets Version8 and is read through the WAF
 * service client, which also compares each item's save date in the file with the one on the
 * server. OkButton_Click then either hands the filtered parser to the parent window or saves each
 * selected preset tree through the service, asking first when something existing would be
 * overwritten. Both steps share the parser, the client, ImportingVersion and ProfilesList, so a
 * successful read has to come before an import. Two value converters turn the public flag and the
 * Status value into resource text for display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using ServiceClient.WAFService;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Interaction logic for ImportProfilesWindow.xaml
    /// </summary>
    public partial class ImportProfilesWindow : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property name, and does nothing when there are no
        /// subscribers. Every property setter below calls it, which is how bindings against this
        /// window (its DataContext is the window itself) pick up new values.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds the same ImportProfile objects that ReadImportFile also adds to
        /// PublicProfilesListView.Items, so a change made to an item through the list view is seen
        /// when OkButton_Click walks this list. Items are added to the existing list, so
        /// PropertyChanged fires only when the whole list is replaced.
        /// </summary>
        public List<ImportProfile> ProfilesList
        {
            get
            {
                return this.profilesList;
            }
            set
            {
                this.profilesList = value;
                this.OnPropertyChanged("ProfilesList");
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
                this.OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// Copied once from NovaUtil in the constructor. It decides whether the public/private
        /// buttons can be used and, in a Version7 import, whether checked public profiles are kept.
        /// </summary>
        public bool IsAdminMode
        {
            get
            {
                return this.isAdminMode;
            }
            set
            {
                this.isAdminMode = value;
                this.OnPropertyChanged("IsAdminMode");
            }
        }

        /// <summary>
        /// When true, every listed item that is not a profile is imported whatever its ToBeImported
        /// flag says. It starts as true.
        /// </summary>
        public bool ImportAllPresets
        {
            get
            {
                return this.importAllPresets;
            }
            set
            {
                this.importAllPresets = value;
                this.OnPropertyChanged("ImportAllPresets");
            }
        }

        /// <summary>
        /// When true, imported preset trees are given the signed-in Windows user with a newly
        /// generated ID instead of the owner recorded in the file.
        /// </summary>
        public bool ImportAsCurrentUser
        {
            get
            {
                return this.importAsCurrentUser;
            }
            set
            {
                this.importAsCurrentUser = value;
                this.OnPropertyChanged("ImportAsCurrentUser");
            }
        }

        /// <summary>
        /// Set from the file extension in ReadImportFile, and selects the branch taken by
        /// OkButton_Click and by the selection handler.
        /// </summary>
        public Version ImportingVersion
        {
            get
            {
                return this.importingVersion;
            }
            set
            {
                this.importingVersion = value;
                this.OnPropertyChanged("ImportingVersion");
            }
        }

        /// <summary>
        /// Owning window: supplies the icon and the selected preset, and reloads its preset list
        /// after an import.
        /// </summary>
        private MainWindow parent;
        /// <summary>
        /// Set only by a Version7 read; the import and the public/private handlers read and change
        /// its profiles and keyPairs.
        /// </summary>
        private IniParser parser;
        private List<ImportProfile> profilesList;
        private string fileName;
        private bool isAdminMode;
        private bool importAllPresets;
        private bool importAsCurrentUser;
        private Version importingVersion;
        /// <summary>
        /// Static, so it is shared by all instances: the constructor sets it and Window_Closing
        /// clears it.
        /// </summary>
        public static bool IsOpened = false;

        /// <summary>
        /// Created on the first Version8 read and reused by later reads and by the import.
        /// </summary>
        private ServiceClient.WAFService.WAFServiceContract client;
        /// <summary>
        /// Maps a vendor preset's original ID to the new ID it receives during a Version8 import;
        /// rebuilt at the start of each import.
        /// </summary>
        private Dictionary<Guid, Guid> modifiedPresets;

        /// <summary>
        /// Both public/private buttons start disabled and stay so until an admin selects a profile
        /// read from a Version7 file. ImportAllPresets starts true and ImportAsCurrentUser false.
        /// </summary>
        public ImportProfilesWindow(MainWindow parent)
        {
            this.InitializeComponent();
            this.DataContext = this;

            this.parent = parent;
            ProfilesList = new List<ImportProfile>();

            IsAdminMode = NovaUtil.Instance.AdminMode;

            PublicProfileButton.IsEnabled = false;
            PrivateProfileButton.IsEnabled = false;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The resource string is a format pattern whose placeholder receives the major version
            // number of the entry assembly.
            this.Title = string.Format(App._resources["ImportProfilesWindowTitle"].ToString(),
                                       System.Reflection.Assembly.GetEntryAssembly().GetName().Version.Major.ToString());

            IsOpened = true;
            ImportAsCurrentUser = false;
            ImportAllPresets = true;
            Icon = parent.Icon;
        }

        /// <summary>
        /// Only a confirmed dialog changes FileName and re-reads the file; cancelling leaves the
        /// current list as it is. Any exception ends in a message box and the window stays open.
        /// </summary>
        private void BrowseImportFileButton_Click(object sender, RoutedEventArgs e)
        {
           try
            {
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                // The first filter entry accepts both extensions; ReadImportFile later chooses the
                // reading path from which one the name ends with.
                openFileDialog.Filter = "All versions |*.nve;*.nvd|Versions 5-7 |*.nve|Versions 8-9 |*.nvd";
                if (openFileDialog.ShowDialog() == true)
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: user selected " + openFileDialog.FileName);
                    FileName = openFileDialog.FileName;
                    // OK is enabled only after a successful read, so an import always works on a
                    // freshly filled ProfilesList.
                    if (ReadImportFile())
                    {
                        OkButton.IsEnabled = true;
                    }
                }

                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: end");

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in browse : " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the list from FileName and returns true on success. It returns false when the
        /// file does not exist or when the service gives no profile collection; in both cases the
        /// list has already been emptied and OK disabled.
        /// </summary>
        private bool ReadImportFile()
        {
            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: before ProfilesList.Clear()");

            try
            {
                // Each clear has its own try block, so a failure here is only reported and the
                // read goes on.
                ProfilesList.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show("ProfilesList - " + ex.Message);
            }

            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: before PublicProfilesListView.Items.Clear()");
            
            try
            {
                PublicProfilesListView.Items.Clear();
            }
            catch (Exception ex)
            {
                MessageBox.Show("PublicProfilesListView - " + ex.Message);
            }

            // All three buttons are disabled before reading, so a failed read leaves nothing that
            // can act on stale data.
            OkButton.IsEnabled = false;
            PublicProfileButton.IsEnabled = false;
            PrivateProfileButton.IsEnabled = false;
            if (File.Exists(FileName))
            {
                // EndsWith is case-sensitive here. A name that ends in neither extension keeps
                // whatever ImportingVersion held before, and the branch below follows that value.
                if (FileName.EndsWith(".nve"))
                {
                    ImportingVersion = Version.Version7;
                }
                else if (FileName.EndsWith(".nvd"))
                {
                    ImportingVersion = Version.Version8;
                }
                if (ImportingVersion == Version.Version7)
                {
                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "BrowseImportFileButton_Click: before IniParser");
                    // parser.profiles pairs each profile name with a flag, which seeds IsPublic.
                    // The "PublicProfile" key of the profile's section then overwrites it, and
                    // only the exact text "1" counts as public.
                    parser = new IniParser(FileName);
                    foreach (KeyValuePair<string, bool> profile in parser.profiles)
                    {
                        ImportProfile importProfile = new ImportProfile
                        {
                            ToBeImported = true,
                            ProfileName = profile.Key,
                            IsPublic = profile.Value,
                            IsProfile = true
                        };
                        ProfilesList.Add(importProfile);
                        PublicProfilesListView.Items.Add(importProfile);
                        IniParser.SectionPair key = new IniParser.SectionPair { Key = "PublicProfile", Section = importProfile.ProfileName };
                        importProfile.IsPublic = (parser.keyPairs[key].ToString() == "1") ? true : false;
                    }
                }
                else
                {
                    // Without a port set, the client uses the binding's configured endpoint; with
                    // one, it is pointed at App.RemoteAddress.
                    if (client == null)
                    {
                        if (App.Port != null && App.Port != String.Empty)
                            client = new ServiceClient.WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract", App.RemoteAddress);
                        else
                            client = new ServiceClient.WAFService.WAFServiceContractClient("BasicHttpBinding_WAFServiceContract");
                    }

                    // Profiles are read first and are all checked by default. A null result means
                    // the file could not be read through the service, so the method stops after
                    // showing the error.
                    Collection<ServiceClient.WAFService.Preset> presets = client.GetAllPublicProfilesCustomPath(FileName);

                    if (presets == null)
                    {
                        MessageBox.Show(App._resources["ImportFromNetworkError"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

                    foreach (ServiceClient.WAFService.Preset preset in presets)
                    {
                        ImportProfile importProfile = new ImportProfile
                        {
                            ToBeImported = true,
                            ProfileName = preset.Name,
                            IsPublic = true,
                            ID = preset.Id,
                            IsProfile = true,
                            UserId = preset.Owner,
                            UserName = client.GetUserCustomPath(preset.Owner, FileName).Name,
                            Data = preset.Data,
                            IsVendor = preset.IsVendor
                        };

                        // Status compares the item with the server copy of the same ID. With no
                        // server copy it is New; otherwise the file's save date is compared with
                        // the server's, for example a local 200 against a server 150 gives Newer,
                        // 150 against 200 gives Older, and equal dates give Unchanged.
                        ServiceClient.WAFService.Preset p = client.GetPreset(importProfile.ID, App.OEMID);
                        if (p != null)
                        {
                            Int64 localDate = client.GetLastSaveDateCustomPath(importProfile.ID, FileName);
                            Int64 serverDate = client.GetLastSaveDate(importProfile.ID, App.OEMID);
                            if (localDate > serverDate)
                                importProfile.Status = Status.Newer;
                            else if (localDate < serverDate)
                                importProfile.Status = Status.Older;
                            else
                                importProfile.Status = Status.Unchanged;
                        }
                        else
                        {
                            importProfile.Status = Status.New;
                        }

                        ProfilesList.Add(importProfile);
                        PublicProfilesListView.Items.Add(importProfile);
                    }

                    // Public presets start unchecked. Vendor presets from this call are not listed
                    // at all.
                    presets = client.GetAllPublicPresetsCustomPath(FileName);

                    if (presets != null)
                    {
                        foreach (ServiceClient.WAFService.Preset preset in presets)
                        {
                            ImportProfile importProfile = new ImportProfile
                            {
                                ToBeImported = false,
                                ProfileName = preset.Name,
                                IsPublic = true,
                                ID = preset.Id,
                                IsProfile = false,
                                UserId = preset.Owner,
                                UserName = client.GetUserCustomPath(preset.Owner,FileName).Name,
                                Data = preset.Data,
                                IsVendor = preset.IsVendor
                            };

                            if (!importProfile.IsVendor)
                            {
                                ServiceClient.WAFService.Preset p = client.GetPreset(importProfile.ID, App.OEMID);
                                if (p != null)
                                {
                                    Int64 localDate = client.GetLastSaveDateCustomPath(importProfile.ID, FileName);
                                    Int64 serverDate = client.GetLastSaveDate(importProfile.ID, App.OEMID);
                                    if (localDate > serverDate)
                                        importProfile.Status = Status.Newer;
                                    else if (localDate < serverDate)
                                        importProfile.Status = Status.Older;
                                    else
                                        importProfile.Status = Status.Unchanged;
                                }
                                else
                                {
                                    importProfile.Status = Status.New;
                                }

                                ProfilesList.Add(importProfile);
                                PublicProfilesListView.Items.Add(importProfile);
                            }
                        }
                    }

                    // Private presets are all listed, vendor ones included. Only those that are
                    // profiles start checked, and IsProfile comes from the preset itself rather
                    // than being fixed.
                    presets = client.GetAllPrivatePresetsCustomPath(FileName, Guid.Empty);

                    if (presets != null)
                    {
                        foreach (ServiceClient.WAFService.Preset preset in presets)
                        {
                            ImportProfile importProfile = new ImportProfile
                            {
                                ToBeImported = false,
                                ProfileName = preset.Name,
                                IsPublic = false,
                                ID = preset.Id,
                                IsProfile = preset.IsProfile,
                                UserId = preset.Owner,
                                UserName = client.GetUserCustomPath(preset.Owner, FileName).Name,
                                Data = preset.Data,
                                IsVendor = preset.IsVendor
                            };

                            if (preset.IsProfile)
                            {
                                importProfile.ToBeImported = true;
                            }

                                ServiceClient.WAFService.Preset p = client.GetPreset(importProfile.ID, App.OEMID);
                                if (p != null)
                                {
                                    Int64 localDate = client.GetLastSaveDateCustomPath(importProfile.ID, FileName);
                                    Int64 serverDate = client.GetLastSaveDate(importProfile.ID, App.OEMID);
                                    if (localDate > serverDate)
                                        importProfile.Status = Status.Newer;
                                    else if (localDate < serverDate)
                                        importProfile.Status = Status.Older;
                                    else
                                        importProfile.Status = Status.Unchanged;
                                }
                                else
                                {
                                    importProfile.Status = Status.New;
                                }

                                ProfilesList.Add(importProfile);
                                PublicProfilesListView.Items.Add(importProfile);
                        }
                    }
                }
            }
            else
            {
                // Shown when FileName does not name an existing file, whichever way the read was
                // started.
                MessageBox.Show(string.Format(App._resources["FileNotFoundError"].ToString()), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                OkButton.IsEnabled = false;
                return false;
            }

            // Reached after either reading path completes; an empty file still counts as success.
            return true;
        }

        /// <summary>
        /// Imports the checked items in the way that fits ImportingVersion. Any exception ends in a
        /// message box and the window stays open. selectedPreset is captured first so the parent
        /// can restore it after refreshing.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                WAFramework.Preset selectedPreset = parent.PresetListBox.SelectedItem as WAFramework.Preset;
                int count = 0;

                // The Version7 import works by removing from parser.profiles what must not be
                // imported, then letting the parent read what is left.
                if (ImportingVersion == Version.Version7 && parser != null)
                {
                    foreach (ImportProfile importProfile in ProfilesList)
                    {
                        // Unchecked profiles are removed. Checked public profiles are counted, and
                        // for a non-admin they are removed too, so only an admin can import a
                        // public profile from this file type.
                        if (!importProfile.ToBeImported)
                        {
                            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Do not import profile " + importProfile.ProfileName);
                            parser.profiles.Remove(importProfile.ProfileName);
                        }
                        else
                        {
                            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Import profile " + importProfile.ProfileName);

                            IniParser.SectionPair key = new IniParser.SectionPair { Key = "PublicProfile", Section = importProfile.ProfileName };
                            if (parser.keyPairs[key].ToString() == "1")
                            {
                                count++;
                                if (!IsAdminMode)
                                {
                                    parser.profiles.Remove(importProfile.ProfileName);
                                    
                                }
                            }

                            ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Public Profile - " + parser.keyPairs[key].ToString());
                        }
                    }

                    ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, System.IO.Path.GetFileName(new System.Diagnostics.StackFrame(true).GetFileName()), new System.Diagnostics.StackFrame(true).GetFileLineNumber(), "INFO", "OkButton_Click: Before reading profiles");				
                    // The parent reads the filtered parser, then refreshes its list with the
                    // earlier selection and this window closes.
                    parent.ReadProfiles(parser, this);

                    parent.RefreshPresetList(selectedPreset);

                    this.Close();
                }
                else if (ImportingVersion == Version.Version8)
                {
                    // && binds tighter than ||, so the message appears when the list is empty, or
                    // when no profile is checked and either presets are not imported as a whole or
                    // none of the listed items is a non-vendor preset.
                    if (ProfilesList == null || ProfilesList.Count == 0 || ProfilesList.Count(preset => preset.IsProfile && preset.ToBeImported) == 0 && (!ImportAllPresets || (ImportAllPresets && ProfilesList.Count(preset => !preset.IsProfile && !preset.IsVendor) == 0)))
                    {
                        MessageBox.Show(App._resources["NothingToBeImportedMessage"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    // One pass over the selected items records whether any profile would overwrite
                    // a server copy (Newer or Older), whether any profile is New, and the names of
                    // presets that would overwrite a server copy, each ID once.
                    Dictionary<Guid, string> existingPresets = new Dictionary<Guid, string>();
                    bool isProfileInList = false;
                    bool isNewProfileInList = false;
                    foreach (ImportProfile importProfile in ProfilesList)
                    {
                        // The same selection rule is used again in the import loop: a checked
                        // item, or any non-profile item when ImportAllPresets is on.
                        if (importProfile.ToBeImported || (ImportAllPresets && !importProfile.IsProfile))
                        {
                            if (!isProfileInList && importProfile.IsProfile)
                            {
                                if (importProfile.Status == Status.Newer || importProfile.Status == Status.Older)
                                {
                                    isProfileInList = true;
                                }
                            }
                            if (!isNewProfileInList && importProfile.IsProfile && importProfile.Status == Status.New)
                            {
                                isNewProfileInList = true;
                            }
                            if (!importProfile.IsProfile && importProfile.Status != Status.Unchanged && importProfile.Status != Status.New && !existingPresets.Keys.Contains(importProfile.ID))
                            {
                                existingPresets.Add(importProfile.ID, importProfile.ProfileName);
                            }
                        }
                    }

                    // Joins the names with ';' in the dictionary's enumeration order, for example
                    // three entries A, B, C give "A;B;C". Only whether the result is empty is used
                    // below.
                    string presetList = string.Empty;
                    if (existingPresets.Count > 0)
                    {
                        for (int i = 0; i < existingPresets.Count - 1; i++)
                        {
                            presetList += existingPresets.ElementAt(i).Value + ";"; 
                        }
                        presetList += existingPresets.ElementAt(existingPresets.Count-1).Value;
                    }

                    MessageBoxResult result = MessageBoxResult.None;

                    // Three prompts cover the combinations: presets only, profiles and presets, or
                    // profiles only. When nothing would be overwritten, no prompt is shown and
                    // result stays None.
                    if (!isProfileInList && presetList != string.Empty)
                    {
                        result = MessageBox.Show(string.Format(App._resources["ConfirmOverwiteImportedPresets"].ToString()), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question);
                    }
                    else if (isProfileInList && presetList != string.Empty)
                    {
                        result = MessageBox.Show(string.Format(App._resources["ConfirmOverwiteImportedProfilesPresets"].ToString()), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question);
                    }
                    else if (isProfileInList && presetList == string.Empty)
                    {
                        result = MessageBox.Show(App._resources["ConfirmOverwiteImportedProfiles"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.YesNo, MessageBoxImage.Question);
                    }

                    // Without a prompt, a new profile in the selection is enough to import. After a
                    // prompt, only a Yes answer imports.
                    if ((isNewProfileInList && result == MessageBoxResult.None) || result == MessageBoxResult.Yes)
                    {
                        // A selection whose only changes are New presets, with no New profile and
                        // nothing to overwrite, shows no prompt and ends in the nothing-to-import
                        // message.
                        modifiedPresets = new Dictionary<Guid, Guid>();

                        foreach (ImportProfile importProfile in ProfilesList)
                        {
                            if (importProfile.ToBeImported || (ImportAllPresets && !importProfile.IsProfile))
                            {
                                // Skips only items that are both vendor presets and Unchanged;
                                // every other selected item has its tree loaded from the file and
                                // saved.
                                if (importProfile.Status != Status.Unchanged || !importProfile.IsVendor)
                                {
                                    // The whole preset tree for the item's ID is loaded from the
                                    // file, and its User is replaced before saving.
                                    ServiceClient.WAFService.PresetTreeData presetTree = client.LoadPresetTreeCustomPath(importProfile.ID, FileName);

                                    if (ImportAsCurrentUser)
                                    {
                                        ServiceClient.WAFService.User user = new ServiceClient.WAFService.User
                                        {
                                            Domain = Environment.UserDomainName,
                                            Name = Environment.UserName,
                                            Id = Guid.NewGuid()
                                        };
                                        presetTree.User = user;
                                    }
                                    else
                                    {
                                        // The owner is looked up in the file by the item's UserId,
                                        // and its domain, name and ID are copied into a fresh User
                                        // object.
                                        ServiceClient.WAFService.User importUser = client.GetUserCustomPath(importProfile.UserId, FileName);
                                        ServiceClient.WAFService.User user = new ServiceClient.WAFService.User
                                        {
                                            Domain = importUser.Domain,
                                            Name = importUser.Name,
                                            Id = importUser.Id
                                        };
                                        presetTree.User = user;
                                    }

                                    // A vendor item is saved as a normal one: the item's flag is
                                    // cleared, and each vendor preset in its tree gets a new ID,
                                    // reusing one already assigned earlier in this import. Every
                                    // link in the tree that points at the old ID is rewritten to
                                    // the new one.
                                    if (importProfile.IsVendor)
                                    {
                                        importProfile.IsVendor = false;
                                        foreach (ServiceClient.WAFService.Preset p in presetTree.Presets)
                                        {
                                            if (p.IsVendor)
                                            {
                                                p.IsVendor = false;
                                                // newId holds the preset's ID before replacement,
                                                // which is the key used in modifiedPresets and the
                                                // value matched in the links.
                                                Guid newId = p.Id;
                                                p.Id = modifiedPresets.ContainsKey(newId) ? modifiedPresets[newId] : Guid.NewGuid();
                                                foreach (ServiceClient.WAFService.Link link in presetTree.Links)
                                                {
                                                    if (link.ParentId == newId)
                                                        link.ParentId = p.Id;
                                                    if (link.ChildId == newId)
                                                        link.ChildId = p.Id;
                                                }
                                                // A vendor preset shared by several trees keeps the
                                                // one new ID it got in the first of them.
                                                modifiedPresets[newId] = p.Id;
                                            }
                                        }
                                    }

                                    // Each tree is saved on its own, so an exception partway
                                    // through leaves the earlier trees already saved.
                                    client.SaveCompletePresetTree(presetTree, App.OEMID);
                                }
                            }
                        }

                        // Sends the full old-to-new ID map once all trees are saved; it is sent
                        // even when no vendor preset was changed and the map is empty.
                        client.UpdateLinksModifiedPresets(modifiedPresets, App.OEMID);

                        parent.RefreshPresetList(selectedPreset);
                        this.Close();
                    }
                    else
                    {
                        // Reached when a prompt was answered No, or when no prompt was shown and
                        // no New profile was selected.
                        MessageBox.Show(App._resources["NothingToBeImportedMessage"].ToString(), App._resources["MainWindowTitle"].ToString(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in import button " + ex.Message);
            }
        }

        /// <summary>
        /// Splits the bytes into 1024-byte blocks and feeds each block's result into the next as
        /// its starting value. For 2500 bytes the blocks are 1024, 1024 and 452; for exactly 2048
        /// the loop runs once and the second block goes through the check after it. An empty array
        /// returns 0.
        /// </summary>
        public UInt32 ComputeCRC32(byte[] fileBytes)
        {
            int length = fileBytes.Length;
            UInt32 crc = 0;
            int startIndex=0;
            while (length > 1024)
            {
                crc = GetCheckSum(crc, fileBytes, startIndex, 1024);
                length -= 1024;
                startIndex += 1024;
            }
            if (length > 0)
            {
                crc = GetCheckSum(crc, fileBytes, startIndex, length);
            }
            return crc;
        }

        /// <summary>
        /// Adds the data as 32-bit words read in the platform's byte order, then adds any remaining
        /// 1 to 3 bytes one at a time. Each time the running sum comes out lower than the previous
        /// value, a 32-bit overflow happened and is counted. The count is added back at the end and
        /// the result is bit-inverted.
        /// </summary>
        private UInt32 GetCheckSum(UInt32 startCRC, byte[] bytes, int startIndex, int count)
        {
            UInt32 sum = startCRC;
            UInt32 previousValue = 0;
            UInt32 wrapCount = 0;
            while (count > 3)
            {
                sum += BitConverter.ToUInt32(bytes, startIndex);
                startIndex += 4;
                count -= 4;
                // Overflow check, for example a sum of 0xFFFFFFFF plus 2 wraps to 1, which is
                // below the previous value, so wrapCount becomes 1.
                if (sum < previousValue)
                {
                    wrapCount++;
                }
                previousValue = sum;
            }

            while (count > 0)
            {
                sum += bytes[startIndex];
                startIndex++;
                count--;
                if (sum < previousValue)
                {
                    wrapCount++;
                }
                previousValue = sum;
            }
            // Adding the counted carries back is an end-around carry. The final ~ means that a
            // block whose sum plus carries is 0 yields 0xFFFFFFFF.
            sum += wrapCount;

            return ~sum;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Non-admins never get the public/private panel. For admins the buttons change only for a
        /// Version7 file, where the state comes from the selected profile's "PublicProfile" value
        /// in the parser; a Version8 selection leaves them as they are.
        /// </summary>
        private void PublicProfilesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (!IsAdminMode)
            {
                PublicPrivateButtons.IsEnabled = false;
                return;
            }

            if (ImportingVersion == Version.Version7)
            {
                ImportProfile selectedProfile = (sender as ListView).SelectedItem as ImportProfile;
                if (selectedProfile == null)
                    return;

                IniParser.SectionPair key = new IniParser.SectionPair { Key = "PublicProfile", Section = selectedProfile.ProfileName };
                string value = parser.keyPairs[key].ToString();
                // Only "0" enables making the profile public; any other value, "1" included,
                // enables making it private instead.
                if (value == "0")
                {
                    PublicProfileButton.IsEnabled = true;
                    PrivateProfileButton.IsEnabled = false;
                }
                else
                {
                    PublicProfileButton.IsEnabled = false;
                    PrivateProfileButton.IsEnabled = true;

                }
            }

        }

        /// <summary>
        /// Marks the selected profile public, both in the parser that a Version7 import passes to
        /// the parent and in the listed item. In this class the button is enabled only from the
        /// Version7 branch of the selection handler and from the private button's handler, so a
        /// parser and a selection exist then.
        /// </summary>
        private void PublicProfileButton_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SectionPair key = new IniParser.SectionPair { Key = "PublicProfile", Section = (PublicProfilesListView.SelectedItem as ImportProfile).ProfileName };
            parser.keyPairs[key] = "1";
            ProfilesList[getProfile(key.Section)].IsPublic = true;
            PublicProfileButton.IsEnabled = false;
            PrivateProfileButton.IsEnabled = true;

        }

        /// <summary>
        /// Mirror of the public handler: writes "0" to the parser, clears IsPublic on the listed
        /// item, and swaps which button is enabled.
        /// </summary>
        private void PrivateProfileButton_Click(object sender, RoutedEventArgs e)
        {
            IniParser.SectionPair key = new IniParser.SectionPair { Key = "PublicProfile", Section = (PublicProfilesListView.SelectedItem as ImportProfile).ProfileName };
            parser.keyPairs[key] = "0";
            ProfilesList[getProfile(key.Section)].IsPublic = false;
            PublicProfileButton.IsEnabled = true;
            PrivateProfileButton.IsEnabled = false;
        }

        /// <summary>
        /// Returns the index of the first entry whose name matches exactly, compared ordinally and
        /// case-sensitively, or -1 when none matches.
        /// </summary>
        public int getProfile(string name)
        {
            for(int i=0;i<ProfilesList.Count;i++)
            {
                if (ProfilesList[i].ProfileName.Equals(name))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Clears the static flag on every close, whichever button or path started it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            IsOpened = false;
        }

        /// <summary>
        /// Re-reads the file currently named by FileName without opening a dialog, and enables OK
        /// only on success.
        /// </summary>
        private void LoadFileButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ReadImportFile())
                {
                    OkButton.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in load : " + ex.Message);
            }
        }

        private void ImportFileNameTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Every key-up reaching this handler is marked handled, not only Return.
            e.Handled = true;

            // Return reloads from FileName; a failed or throwing read moves focus to the browse
            // button.
            if (sender is TextBox && e.Key == Key.Return)
            {
                try
                {
                    if (ReadImportFile())
                    {
                        OkButton.IsEnabled = true;
                    }
                    else
                    {
                        BrowseImportFileButton.Focus();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error in load : " + ex.Message);
                    BrowseImportFileButton.Focus();
                }
            }
        }
    }

    /// <summary>
    /// One-way converter that shows a boolean public flag as the public or private button text;
    /// null or false gives the private text.
    /// </summary>
    public class BoolToStringTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // The value is cast directly to bool, so a non-null value of another type throws
                // here.
                if((bool)value)
                {
                    return App._resources["PublicProfileButton"].ToString();
                }
                return App._resources["PrivateProfileButton"].ToString();
            }
            else
            {
                return App._resources["PrivateProfileButton"].ToString();
            }
        }

        /// <summary>
        /// Conversion back is not supported; returning UnsetValue leaves the source value
        /// unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// One-way converter from a Status value to its resource text; null, or a value matching none
    /// of the four cases, gives the Unchanged text.
    /// </summary>
    public class IntToStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                switch ((Status)value)
                {
                    case Status.Newer:
                        return App._resources["NewerProfile"].ToString();

                    case Status.Older:
                        return App._resources["OlderProfile"].ToString();

                    case Status.Unchanged:
                        return App._resources["UnchangedProfile"].ToString();

                    case Status.New:
                        return App._resources["NewProfile"].ToString();
                }
            }
            // Reached for null and for any Status outside the four handled cases.
            return App._resources["UnchangedProfile"].ToString();
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }



}
