/*
 * Ties the main window's tabs, preset list, breadcrumb and filters to NovaUtil.Instance and
 * NovaStateMachine.Instance. The selection and crumb handlers read each view's GuiHandler, which
 * SetGuiHandlers assigns. Selecting, editing, saving and cancelling move the window between edit
 * states, and the _changed and _addedNew flags record unsaved work, which CheckForSaving settles
 * before the user leaves the preset. Tab and crumb choices both go through
 * Breadcrumb_CrumbSelected, which jumps the state machine and then redraws the breadcrumb.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using WAFramework;
using NovaPDFComponent.ImageWatermarksComponentNamespace;

namespace ProfileManager
{
    /// <summary>
    /// The main window's set-up, edit states and handlers.
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>Hides the tabs of the components the licence leaves out (they have no crumb).</summary>
        public void HideUnnecessaryTabs()
        {
            foreach (NovaView view in NovaUtil.Instance.Views.Values)
            {
                // A view that has a tab but no crumb is outside the navigation tree, so its tab is
                // collapsed; a view with a negative index has no tab to hide.
                if (view.TabIndex > -1 && view.Crumb == null)
                {
                    ((TabItem)ManagementTabControl.Items[view.TabIndex]).Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>Gives each view the page of its tab, hooks the pages to this window's handlers
        /// and hands the window to the state machine.</summary>
        public void SetGuiHandlers()
        {
            NovaStateMachine.Instance.MainWindow = this;
            // While ApplyFilters is true, FilterPreset tests the name box and the public/private
            // boxes; while it is false, every preset passes.
            ApplyFilters = true;
            foreach (NovaView view in NovaUtil.Instance.Views.Values)
            {
                if (view.TabIndex > -1)
                {
                    // The tab's content has to be a NovaWork page, or this cast throws.
                    view.GuiHandler = (NovaWork)((TabItem)ManagementTabControl.Items[view.TabIndex]).Content;
                    view.GuiHandler.SetEventHandlers(PresetSelection_Changed, NewButton_Click, DeleteButton_Click);
                }
            }
        }

        /// <summary>A page reports that the user changes the shown preset.</summary>
        public void ModifyChanged(object sender, EventArgs e)
        {
            // This is the flag that CheckForSaving tests; CheckEditMode clears it after a save, a
            // cancel or a reset.
            _changed = true;
            StateEditExisting();
        }

        private void PresetSelection_Changed(object sender, RoutedEventArgs e)
        {
            // Choosing a different preset inside a page counts as an edit of the preset that is
            // shown.
            ModifyChanged(sender, e);
        }

        /// <summary>With unsaved changes, asks whether to save them: yes saves, no drops them.</summary>
        public bool CheckForSaving(Preset preset, ListBox list)
        {
            if (!_changed && !_addedNew)
            {
                return true;
            }
            MessageBoxWindow box = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
            {
                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                MessageText = App._resources["SaveChangesMessage"].ToString(),
                Owner = this
            };
            // Closing the box without answering counts as No and drops the edits. Either way the
            // method returns true, so the caller goes on.
            if (box.ShowDialog() == true)
            {
                Save(preset);
            }
            else
            {
                Cancel(preset);
            }
            return true;
        }

        public void CheckEditMode()
        {
            // Clearing both flags ends the edit, so a later CheckForSaving does not prompt.
            _changed = false;
            _addedNew = false;
        }

        public void ScrollUp(Preset preset)
        {
            if (preset != null)
            {
                PresetListBox.ScrollIntoView(preset);
            }
        }

        public void SelectCrumb(string crumbPath)
        {
            breadcrumb.SelectPath(crumbPath);
        }

        /// <summary>Reloads the current component's presets and selects the preset (or the first).</summary>
        public void RefreshPresetList(Preset preset)
        {
            MainWindowViewModel viewModel = DataContext as MainWindowViewModel;
            // The list is refilled for the current state's component, and the earlier selection is
            // then found again by id rather than by reference.
            NovaUtil.RefreshPresetCollection(viewModel.PresetList, NovaStateMachine.Instance.CurrentState.Component, false);
            Preset selected = Util.SelectPresetInList(viewModel.PresetList, preset);
            if (selected != null)
            {
                PresetListBox.SelectedItem = selected;
                ScrollUp(selected);
            }
            else if (PresetListBox.Items.Count > 0)
            {
                // When the preset is null or no longer in the list, as after cancelling a new
                // preset, the first preset is selected; an empty list leaves nothing selected.
                PresetListBox.SelectedIndex = 0;
            }
        }

        /// <summary>The image of a watermark, for its size in device-independent pixels.</summary>
        public BitmapSource GetImageWatermark(ImageWatermarksPreset preset)
        {
            // The path is made absolute against the current directory, so a relative ImageFile
            // depends on where the process runs.
            return new BitmapImage(new Uri(Path.GetFullPath(preset.ImageFile)));
        }

        private bool IsReadOnly(Preset preset)
        {
            // Vendor mode can edit everything. Otherwise vendor presets are always read-only, and
            // outside admin mode so are default and public presets; a private, non-default user
            // preset stays editable.
            return !App.VendorMode && (preset.Creator == PresetCreator.Vendor || (!NovaUtil.Instance.AdminMode && (preset.IsDefault || !preset.IsPrivate)));
        }

        private void PresetListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NovaStateMachine.NovaState state = NovaStateMachine.Instance.CurrentState;
            Preset preset = PresetListBox.SelectedItem as Preset;
            // Selection events bubble up from child controls, so only the list's own events are
            // handled, and only once a state exists.
            if (state == null || e.OriginalSource != PresetListBox)
            {
                return;
            }
            if (preset == null)
            {
                StateUnselected();
                return;
            }
            state.Preset = preset;
            state.View.GuiHandler.SetPreset(preset, false);
            if (IsReadOnly(preset))
            {
                StateReadOnly();
            }
            else
            {
                StateSelected();
            }
        }

        private void Save(Preset preset)
        {
            // With nothing selected, nothing is saved and the flags stay set.
            if (preset == null)
            {
                return;
            }
            NovaUtil.Instance.SavePreset(preset, true);
            CheckEditMode();
            NovaUtil.Instance.BroadcastSaveMessage();
            RefreshPresetList(preset);
        }

        /// <summary>Drops the edits by reloading the list; a new preset was never stored, so it goes.</summary>
        private void Cancel(Preset preset)
        {
            // _addedNew has to be read before CheckEditMode clears it. When it was set, null is
            // passed, so RefreshPresetList selects the first preset.
            bool addedNew = _addedNew;
            CheckEditMode();
            RefreshPresetList(addedNew ? null : preset);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Save(PresetListBox.SelectedItem as Preset);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel(PresetListBox.SelectedItem as Preset);
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // Back and Next leave the current preset, so unsaved work is settled first.
            if (CheckForSaving(PresetListBox.SelectedItem as Preset, PresetListBox))
            {
                NovaStateMachine.Instance.Back();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            if (CheckForSaving(PresetListBox.SelectedItem as Preset, PresetListBox))
            {
                NovaStateMachine.Instance.Next();
            }
        }

        /// <summary>Goes to the crumb's component under the crumb's semantic path; a crumb without a
        /// page (content, layout: no tab) only opens its children.</summary>
        private void Breadcrumb_CrumbSelected(NovaCrumb crumb)
        {
            // The chain runs from the tree's root down to the crumb. Null means the crumb is not
            // in the current tree, and nothing happens.
            List<NovaCrumb> chain = CrumbChain(NovaUtil.Instance.Crumbs, crumb);
            if (chain == null)
            {
                return;
            }
            if (NovaUtil.Instance.Views[crumb.Component].GuiHandler != null)
            {
                // For crumbs with semantic names a and b, the jump path is "a/b/", while the
                // breadcrumb gets their display names joined with '\'.
                NovaStateMachine.Instance.Jump(crumb.Component, string.Concat(chain.Select(c => c.SemanticName + "/")));
            }
            SelectCrumb(string.Concat(chain.Select(c => c.Name + "\\")));
        }

        /// <summary>
        /// Depth-first search by reference that returns the path from node down to target, both
        /// included, or null when target is not below node. The list is built as the recursion
        /// unwinds, with each ancestor inserted at the front.
        /// </summary>
        private static List<NovaCrumb> CrumbChain(NovaCrumb node, NovaCrumb target)
        {
            if (node == null)
            {
                return null;
            }
            if (node == target)
            {
                return new List<NovaCrumb> { node };
            }
            foreach (NovaCrumb child in node.Crumbs)
            {
                List<NovaCrumb> chain = CrumbChain(child, target);
                if (chain != null)
                {
                    chain.Insert(0, node);
                    return chain;
                }
            }
            return null;
        }

        /// <summary>A tab chosen by the user is reached like its crumb.</summary>
        private void ManagementTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NovaStateMachine.NovaState state = NovaStateMachine.Instance.CurrentState;
            // The guard ignores events from inner controls and events before any state exists. It
            // also stops the re-entry caused by the reset at the end, since that selects the
            // state's own tab.
            if (e.OriginalSource != ManagementTabControl || state == null || ManagementTabControl.SelectedIndex == state.View.TabIndex)
            {
                return;
            }
            NovaView view = NovaUtil.Instance.Views.Values.FirstOrDefault(v => v.TabIndex == ManagementTabControl.SelectedIndex);
            if (view != null && view.Crumb != null)
            {
                Breadcrumb_CrumbSelected(view.Crumb);
            }
            // Whatever the jump did, the selected tab is set back to the current state's tab, so
            // the tab control always follows the state machine.
            ManagementTabControl.SelectedIndex = NovaStateMachine.Instance.CurrentState.View.TabIndex;
        }

        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel viewModel = DataContext as MainWindowViewModel;
            if (viewModel == null)
            {
                return;
            }
            ICollectionView view = CollectionViewSource.GetDefaultView(viewModel.PresetList);
            view.Filter = FilterPreset;
            view.Refresh();
        }

        private bool FilterPreset(object item)
        {
            Preset preset = item as Preset;
            if (!ApplyFilters)
            {
                return true;
            }
            // An empty name box matches every preset, and a null name counts as empty; the test
            // ignores case, so "sec" matches "Security". A private preset then needs the private
            // box checked, and a public one the public box.
            bool nameMatches = nameFilterBox.Text.Length == 0 || (preset.Metadata.Name ?? string.Empty).IndexOf(nameFilterBox.Text, StringComparison.OrdinalIgnoreCase) >= 0;
            return nameMatches && (preset.IsPrivate ? privateFilterBox.IsChecked == true : publicFilterBox.IsChecked == true);
        }

        private void ClearFilterButton_Click(object sender, RoutedEventArgs e)
        {
            nameFilterBox.Text = string.Empty;
            publicFilterBox.IsChecked = true;
            privateFilterBox.IsChecked = true;
            Filter_Changed(sender, e);
        }

        private void HelpOption_Click(object sender, RoutedEventArgs e)
        {
            // The help file is looked for beside the entry executable, under the same name with a
            // .chm extension; if it is missing, the click does nothing.
            string helpFile = Path.ChangeExtension(System.Reflection.Assembly.GetEntryAssembly().Location, ".chm");
            if (File.Exists(helpFile))
            {
                Process.Start(helpFile);
            }
        }

        private void AboutOption_Click(object sender, RoutedEventArgs e)
        {
            about = new AboutWindow(App.ProductName, Icon) { Owner = this };
            about.ShowDialog();
        }

        private void ImportProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved edits are settled first, and no import window is opened while
            // ImportProfilesWindow.IsOpened is true.
            if (CheckForSaving(PresetListBox.SelectedItem as Preset, PresetListBox) && !ImportProfilesWindow.IsOpened)
            {
                new ImportProfilesWindow(this) { Owner = this }.ShowDialog();
            }
        }

        private void ExportProfilesButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ExportProfilesWindow.IsOpened)
            {
                new ExportProfilesWindow(Icon) { Owner = this }.ShowDialog();
            }
        }

        private bool Confirm(string messageKey)
        {
            MessageBoxWindow box = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
            {
                MessageCaption = App._resources["MainWindowTitle"].ToString(),
                MessageText = App._resources[messageKey].ToString(),
                Owner = this
            };
            // Yes gives true; No, or closing the box, gives false.
            return box.ShowDialog() == true;
        }

        private void ResetFactory_Click(object sender, RoutedEventArgs e)
        {
            if (Confirm("ConfirmResetFactoryMessage"))
            {
                CheckEditMode();
                NovaUtil.ResetFactory();
            }
        }

        private void ResetDefaults_Click(object sender, RoutedEventArgs e)
        {
            if (Confirm("ConfirmResetDefaultsMessage"))
            {
                CheckEditMode();
                NovaUtil.ResetDefaults();
            }
        }

        private void ChangeAdminPass_Click(object sender, RoutedEventArgs e)
        {
            if (new PasswordWindow(true) { Owner = this }.ShowDialog() == true)
            {
                new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                {
                    MessageCaption = App._resources["MainWindowTitle"].ToString(),
                    MessageText = App._resources["PasswordChangedMessage"].ToString(),
                    Owner = this
                }.ShowDialog();
            }
        }
    }
}
