/*
 * Drives the main window of a profile manager, where presets are listed, created, copied and
 * deleted. The constructor restores the window's size and position from the user preferences and
 * sets up a global Help command. DelayedInit then puts a MainWindowViewModel into DataContext, and
 * SelectActiveProfile and the button handlers read their PresetList from it, so DelayedInit has to
 * run first. The State* methods set which toolbar buttons and filter controls are enabled. The
 * New, Copy and Delete handlers change PresetList and then call one of these State* methods. The
 * preview handlers on the preset list check CheckForSaving before they change the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WAFramework;
using LayoutEditor;
using NovaPDFComponent;
using NovaPDFComponent.BordersComponentNamespace;
using NovaPDFComponent.EmailRecipientsComponentNamespace;
using NovaPDFComponent.EmailsComponentNamespace;
using NovaPDFComponent.FontsComponentNamespace;
using NovaPDFComponent.ImageWatermarksComponentNamespace;
using NovaPDFComponent.LinksComponentNamespace;
using NovaPDFComponent.OverlaysComponentNamespace;
using NovaPDFComponent.SendEmailsComponentNamespace;
using NovaPDFComponent.SignaturesComponentNamespace;
using NovaPDFComponent.TextWatermarksComponentNamespace;
using ProfileManager.Pages;
using ProfileManager.Groups;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridCellEventArgs = System.Windows.Controls.DataGridCellEditEndingEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;

namespace ProfileManager
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window
	{
        /// <summary>
        /// Two imports of the same ReadString entry point, one from a 32-bit native library and one
        /// from a 64-bit one; a process can only load the library that matches its own bitness.
        /// </summary>
        [DllImport("NovaImportx86.dll", EntryPoint = "ReadString")]
        private static extern int ReadString_x86([MarshalAs(UnmanagedType.LPWStr)]string wszVal, [MarshalAs(UnmanagedType.LPWStr)]out string p_pstrValue);
        [DllImport("NovaImportx64.dll", EntryPoint = "ReadString")]
        private static extern int ReadString_x64([MarshalAs(UnmanagedType.LPWStr)] string wszVal, [MarshalAs(UnmanagedType.LPWStr)] out string p_pstrValue);
        /// <summary>
        /// Picks the import from Environment.Is64BitProcess, so a 32-bit process never tries to
        /// load the 64-bit library, which would fail with a BadImageFormatException. The native
        /// return code and out string are passed back unchanged.
        /// </summary>
        public static int ReadString([MarshalAs(UnmanagedType.LPWStr)] string wszVal, [MarshalAs(UnmanagedType.LPWStr)] out string p_pstrValue)
        {
            if (Environment.Is64BitProcess)
                return ReadString_x64(wszVal, out p_pstrValue);
            else
                return ReadString_x86(wszVal, out p_pstrValue);
        }
        
        /// <summary>
        /// The saved height, width, top and left are applied before InitializeComponent, so the
        /// window is built at its restored size and position.
        /// </summary>
        public MainWindow()
		{			
			this.Height = App.UserPrefs.WindowHeight;
			this.Width = App.UserPrefs.WindowWidth;
			this.Top = App.UserPrefs.WindowTop;
			this.Left = App.UserPrefs.WindowLeft;

			// Any exception from InitializeComponent or from the command registration is logged
			// and shown in a message box. The constructor then returns normally instead of
			// rethrowing.
			try
			{
                // The Help binding is registered on the Window class, not on this instance, so the
                // Help command (F1 by default) in any window of the application raises a Click on
                // this window's HelpOption menu item and runs the same code as the menu entry.
                InitializeComponent();

                //add a global/class command
                CommandManager.RegisterClassCommandBinding(typeof(Window), new CommandBinding(ApplicationCommands.Help,
                    (commandSender, commandArgs) => HelpOption.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent))));
            }
			catch (Exception ex)
			{
                // The StackFrame is built with file information so the log can name the source
                // file and line; without debug symbols these come back as null and 0.
                ServiceClient.Utils.WriteLog(ServiceClient.Utils.LogClient, 
                    Path.GetFileName((new StackFrame(true)).GetFileName()), 
                    (new StackFrame(true)).GetFileLineNumber(), "ERROR", "MainWindow: Exception caught - " + ex.Message);

				MessageBoxWindow box = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
				{
					MessageCaption = App._resources["MainWindowTitle"].ToString(),
					MessageText = "There was en error initializing Profile Manager's UI components"
				};
				box.ShowDialog();
				box.Owner = this;
			}
		}

        /// <summary>
        /// Creates the view model and binds it both as DataContext and as the breadcrumb root,
        /// using its NavTree. It then adjusts the management toolbars.
        /// </summary>
        public void DelayedInit()
		{
            MainWindowViewModel viewModel = new MainWindowViewModel();

            DataContext = viewModel;
			breadcrumb.Root = viewModel.NavTree;

            // The group headers on the send-emails and email-recipients pages lose their Add and
            // Remove buttons; Collapsed also removes the space those buttons would take.
            ManagementSendEmailsPage.GroupHeader.AddButtonVisibility = Visibility.Collapsed;
            ManagementSendEmailsPage.GroupHeader.RemoveButtonVisibility = Visibility.Collapsed;

            ManagementEmailRecipientsPage.GroupHeader.AddButtonVisibility = Visibility.Collapsed;
            ManagementEmailRecipientsPage.GroupHeader.RemoveButtonVisibility = Visibility.Collapsed;

            // Each management action has a semantic node; a node flagged Hidden hides its toolbar
            // button. Hidden keeps the button's layout space, so the remaining buttons do not
            // shift.
            CTLUtil.ContentType newItem = NovaUtil.Instance.GetSemanticNode("management actions/new");
            CTLUtil.ContentType copyItem = NovaUtil.Instance.GetSemanticNode("management actions/copy");
            CTLUtil.ContentType deleteItem = NovaUtil.Instance.GetSemanticNode("management actions/delete");

            if (newItem.Hidden)
            {
                this.NewButton.Visibility = Visibility.Hidden;
            }

            if (copyItem.Hidden)
            {
                this.CopyButton.Visibility = Visibility.Hidden;
            }

            if (deleteItem.Hidden)
            {
                this.DeleteButton.Visibility = Visibility.Hidden;
            }
        }

		/// <summary>
		/// Selects the preset whose Id equals App.ActiveProfile. An empty or unparseable value, or
		/// an Id that is not in PresetList, leaves the selection as it is. If several presets share
		/// the Id, the first match in list order is chosen.
		/// </summary>
		public void SelectActiveProfile()
		{
            MainWindowViewModel viewModel = DataContext as MainWindowViewModel;

            Guid maybeActiveProfile = Guid.Empty;

            if (App.ActiveProfile != string.Empty && Guid.TryParse(App.ActiveProfile, out maybeActiveProfile))
            {
                IEnumerable<WAFramework.Preset> query = from p in viewModel.PresetList
                                                        where p.Id == maybeActiveProfile
                                                        select p;

                if (query.Count() > 0)
                {
                    PresetListBox.SelectedItem = query.ToList()[0];
                }
            }
		}

		/// <summary>
		/// Runs a second linking pass over every registered view once all views exist, calling
		/// DelayedLink on each view's GUI handler.
		/// </summary>
		public void DelayedLink()
		{
            foreach (NovaView nv in NovaUtil.Instance.Views.Values)
			{
				// this skips over the pseudo views that end up with a -1 tabIndex (i.e. search nodes)
				if (nv.TabIndex > -1)
					nv.GuiHandler.DelayedLink();
			}
		}

		/// <summary>
		/// No preset is selected: the editor of the current state's view is disabled and New is the
		/// only enabled action. The filters stay usable.
		/// </summary>
		public void StateUnselected()
		{
            NovaStateMachine.Instance.CurrentState.View.GuiHandler.Enable(false);
			NewButton.IsEnabled = true;
			CopyButton.IsEnabled = false;
			DeleteButton.IsEnabled = false;
			SaveButton.IsEnabled = false;
			CancelButton.IsEnabled = false;
            nameFilterBox.IsEnabled = true;
            publicFilterBox.IsEnabled = true;
            privateFilterBox.IsEnabled = true;
            ClearFilterButton.IsEnabled = true;
		}

        /// <summary>
        /// Same as StateUnselected except that Copy is enabled too. The delete handlers call it
        /// after they reset the view to a default preset, so that preset can be copied but not
        /// deleted.
        /// </summary>
        public void StateReadOnly()
        {
            NovaStateMachine.Instance.CurrentState.View.GuiHandler.Enable(false);
            NewButton.IsEnabled = true;
            CopyButton.IsEnabled = true;
            DeleteButton.IsEnabled = false;
            SaveButton.IsEnabled = false;
            CancelButton.IsEnabled = false;
            nameFilterBox.IsEnabled = true;
            publicFilterBox.IsEnabled = true;
            privateFilterBox.IsEnabled = true;
            ClearFilterButton.IsEnabled = true;
        }

        /// <summary>
        /// Prepares a just-added preset for editing. It sets _addedNew, selects the item and
        /// scrolls to it, then switches to the edit layout. The item has to be in PresetList
        /// already, which both create methods ensure by adding it first.
        /// </summary>
        public void StateEditNew(Preset item)
		{
			// set up for a new profile create event
			_addedNew = true;

            if(PresetListBox.Items.Count >0)
                PresetListBox.SelectedItem = item;

            ScrollUp(item);
            StateEditExisting();
            // _changed is cleared last, after the selection and state changes above, so a newly
            // created preset starts out as unchanged.
            _changed = false;
        }

		/// <summary>
		/// A preset is selected: the editor is enabled and New, Copy and Delete are available. Save
		/// and Cancel stay disabled until editing starts.
		/// </summary>
		public void StateSelected()
		{
            NovaStateMachine.Instance.CurrentState.View.GuiHandler.Enable(true);
            NewButton.IsEnabled = true;
			CopyButton.IsEnabled = true;
			DeleteButton.IsEnabled = true;
			SaveButton.IsEnabled = false;
			CancelButton.IsEnabled = false;
            nameFilterBox.IsEnabled = true;
            publicFilterBox.IsEnabled = true;
            privateFilterBox.IsEnabled = true;
            ClearFilterButton.IsEnabled = true;
        }

		/// <summary>
		/// While editing, only Save and Cancel are enabled and all filter controls are locked, so
		/// the list cannot be filtered or changed in the middle of an edit. The editor's enabled
		/// state is left as it is.
		/// </summary>
		public void StateEditExisting()
		{
			NewButton.IsEnabled = false;
			CopyButton.IsEnabled = false;
			DeleteButton.IsEnabled = false;
			SaveButton.IsEnabled = true;
			CancelButton.IsEnabled = true;
            nameFilterBox.IsEnabled = false;
            publicFilterBox.IsEnabled = false;
            privateFilterBox.IsEnabled = false;
            ClearFilterButton.IsEnabled = false;
        }

		/// <summary>
		/// Gives preset a name that is not yet in presetList. It uses futureName as is if no name
		/// matches it, and otherwise appends the lowest free " (n)" starting at 2. For example,
		/// with "Default", "Default (2)" and "Default (4)" present, numberList is {2, 4} and the
		/// result is "Default (3)". With only "Default (2)" present the result is also "Default
		/// (3)". Matching is case-sensitive.
		/// </summary>
		private void AutoNumberPreset(Preset preset, string futureName, ObservableCollection<Preset> presetList)
		{
			//escape some characters in the search
			string regexFutureName = futureName;

			// Backslash is escaped first, so the backslashes added by the later replacements are
			// not doubled again.
			regexFutureName = regexFutureName.Replace("\\", "\\\\");
			regexFutureName = regexFutureName.Replace("(", "\\(");
			regexFutureName = regexFutureName.Replace(")", "\\)");
			regexFutureName = regexFutureName.Replace("+", "\\+");
			regexFutureName = regexFutureName.Replace("?", "\\?");
			regexFutureName = regexFutureName.Replace("*", "\\*");
			regexFutureName = regexFutureName.Replace("{", "\\{");
			regexFutureName = regexFutureName.Replace("}", "\\}");
			regexFutureName = regexFutureName.Replace("[", "\\[");
			regexFutureName = regexFutureName.Replace("]", "\\]");
			regexFutureName = regexFutureName.Replace("|", "\\|");
			regexFutureName = regexFutureName.Replace("^", "\\^");
			regexFutureName = regexFutureName.Replace("$", "\\$");
			regexFutureName = regexFutureName.Replace(".", "\\.");

			// get a list of presets whose name match the preset name
			IEnumerable<string> presetNumberingList = (from p in presetList
													   where Regex.IsMatch(p.Metadata.Name, "^(" + regexFutureName + ")(\\s\\([0-9]+\\))?$")
													   select p.Metadata.Name);

			// The pattern accepts the exact name, optionally followed by one space and a
			// parenthesised number, so "Default" and "Default (7)" match but "Default copy" does
			// not.
			List<string> numberingList = presetNumberingList.ToList();

			if (numberingList.Count == 0)
			{
				// the name is fresh so assign it
				preset.Metadata.Name = futureName;
			}
			else
			{
				List<int> numberList = new List<int>();
				
				foreach (string item in numberingList)
				{
					//check to see if we can parse numbers
					string[] splitItem = item.Split('(', ')');

					int number;

					int itemCount = splitItem.Count();

					// Matches without a numeric suffix, such as the bare name, add nothing here.
					if (itemCount > 2 && int.TryParse(splitItem[itemCount - 2], out number) && splitItem[itemCount-1] == string.Empty)
						numberList.Add(number);
				}

				// Counting starts at 2 because the bare name counts as the first copy.
				for (int i = 2; i < Int32.MaxValue; i++)
				{
					// find the first number that is not in the list
					if (!numberList.Contains(i))
					{
						preset.Metadata.Name = futureName + " (" + i.ToString() + ")";
						break;
					}
				}
			}
		}

		/// <summary>
		/// ApplyFilters is switched off while the preset is created and switched back on
		/// afterwards.
		/// </summary>
		private void NewButton_Click(object sender, RoutedEventArgs e)
		{			
            MainWindow.ApplyFilters = false;
            CreateNewPresetByComponent(NovaStateMachine.Instance.CurrentState.Component);
            MainWindow.ApplyFilters = true;
        }

		/// <summary>
		/// Builds a default preset for the current state's component and marks it private. Outside
		/// vendor mode, a name or description that is a resource key is replaced by its resource
		/// text, and that text is the base for numbering. The preset is added to PresetList before
		/// StateEditNew, because StateEditNew selects it in the list box.
		/// </summary>
		public void CreateNewPresetByComponent(System.Guid component)
		{
            Preset newPreset = NovaUtil.CreateNewDefaultBasedPreset(component);
            newPreset.IsPrivate = true;

            var viewModel = DataContext as MainWindowViewModel;

            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Name))
                AutoNumberPreset(newPreset, App._resources[newPreset.Metadata.Name].ToString(), viewModel.PresetList);
            else
                AutoNumberPreset(newPreset, newPreset.Metadata.Name, viewModel.PresetList);

           if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Description))
                newPreset.Metadata.Description = App._resources[newPreset.Metadata.Description].ToString();

            viewModel.PresetList.Add(newPreset);

            StateEditNew(newPreset);
        }
		/// <summary>
		/// Follows the same steps as CreateNewPresetByComponent but also returns the created preset
		/// to the caller.
		/// </summary>
		public Preset CreateNewPresetByComponentTest(System.Guid component)
		{
            Preset newPreset = NovaUtil.CreateNewDefaultBasedPreset(component);
            newPreset.IsPrivate = true;

            var viewModel = DataContext as MainWindowViewModel;

            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Name))
                AutoNumberPreset(newPreset, App._resources[newPreset.Metadata.Name].ToString(), viewModel.PresetList);
            else
                AutoNumberPreset(newPreset, newPreset.Metadata.Name, viewModel.PresetList);

            if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Description))
                newPreset.Metadata.Description = App._resources[newPreset.Metadata.Description].ToString();

            viewModel.PresetList.Add(newPreset);

            StateEditNew(newPreset);

            return newPreset;
        }

		/// <summary>
		/// Loads a fresh preset from the selected preset's stored data and names it after the
		/// source plus " - Copy", numbered if needed, for example "Letter - Copy (2)". Unlike New,
		/// the copy is saved at once and the list is refreshed, with no edit state.
		/// </summary>
		private void CopyButton_Click(object sender, RoutedEventArgs e)
		{            
            if (PresetListBox.SelectedItems.Count > 0)
			{
				// get the selected preset preset
				Preset selectedPreset = (PresetListBox.SelectedItem as Preset);

				// make a copy (can't make an assumption it's the same as activePreset)
				Preset newPreset = NovaUtil.Instance.LoadPreset(selectedPreset.Id, true);
                   
               if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Name))
		            AutoNumberPreset(newPreset, App._resources[newPreset.Metadata.Name].ToString() + " - Copy", (DataContext as MainWindowViewModel).PresetList);
                else
				    AutoNumberPreset(newPreset, newPreset.Metadata.Name + " - Copy", (DataContext as MainWindowViewModel).PresetList);

                // Only in admin mode does the copy take the source's private/public flag;
                // otherwise it keeps the flag LoadPreset gave it.
                if (NovaUtil.Instance.AdminMode)
                    newPreset.IsPrivate = selectedPreset.IsPrivate;

                if (!App.VendorMode && App._resources.Contains(newPreset.Metadata.Description))
                    newPreset.Metadata.Description = App._resources[newPreset.Metadata.Description].ToString();
                    
                // update the serviceUtil clone and save it                
				NovaUtil.Instance.SavePreset(newPreset, true);

				// refresh the list and ensure the new item shows
				RefreshPresetList(newPreset);
			}
		}

		/// <summary>
		/// Checks in order whether the selected preset may be deleted. A user-created default in
		/// vendor mode, a user-created preset in admin mode outside vendor mode, or a default or
		/// public preset for a non-admin each get a message and stop the method. Otherwise the
		/// preset is deleted through one of three dialogs, and on confirmation the same cleanup
		/// follows.
		/// </summary>
		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			if (PresetListBox.SelectedItems.Count > 0)
			{
				// get the selected presett preset
				Preset selectedPreset = (PresetListBox.SelectedItem as Preset);

                if (App.VendorMode && selectedPreset.Creator == PresetCreator.User && selectedPreset.IsDefault)
                {
                    MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["DeleteVendorDefault"] as string
                    };
                    msg.Owner = this;
                    msg.ShowDialog();
                    return;
				}

         
                if (NovaUtil.Instance.AdminMode && selectedPreset.Creator == PresetCreator.User && !App.VendorMode)
                {
                    MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                    {
                        MessageCaption = App._resources["MainWindowTitle"].ToString(),
                        MessageText = App._resources["DeleteMessageOnDefault"] as string
                    };
                    msg.Owner = this;
                    msg.ShowDialog();
                    return;
                }

                if (!NovaUtil.Instance.AdminMode)
                {
                    if (selectedPreset.IsDefault || !selectedPreset.IsPrivate)
                    {
                        MessageBoxWindow msg = new MessageBoxWindow(MessageBoxWindow.MessageType.Information, MessageBoxWindow.BoxType.OK)
                        {
                            MessageCaption = App._resources["MainWindowTitle"].ToString(),
                            MessageText = App._resources["DeleteMessageOnDefault"] as string
                        };
                        msg.Owner = this;
                        msg.ShowDialog();
                        return;
                    }
                }

                MainWindowViewModel viewModel = DataContext as MainWindowViewModel;
                // A null printer list skips the active-profile branch and goes to the general
                // DeleteBox path.
                Collection<String> listOfPrintersWhereActiveProfile =  NovaUtil.GetPrintersWhereActiveProfile(selectedPreset.Id.ToString());

                // A public root preset that is the active profile of printers gets its own
                // dialogs, because those printers need a profile to fall back on.
                if ( selectedPreset.IsRoot && !selectedPreset.IsPrivate && listOfPrintersWhereActiveProfile != null)
                {
                    // When only one profile exists there is nothing to switch the printers to, so
                    // after a Yes their active profile is set to null. A No leaves everything
                    // unchanged.
                    if (NovaUtil.GetProfilesCount() == 1)
                    {
                        MessageBoxWindow mbw = new MessageBoxWindow(MessageBoxWindow.MessageType.Question, MessageBoxWindow.BoxType.YesNo)
                        {
                            MessageCaption = App._resources["MainWindowTitle"].ToString(),
                            MessageText = App._resources["ConfirmDeleteActiveProfileMessage"] as string
                        };

                        mbw.Owner = this;

                        bool? result = mbw.ShowDialog();

                        if (result == true)
                        {
                            NovaUtil.UpdatePrintersActiveProfile(listOfPrintersWhereActiveProfile, null);
                            NovaUtil.RemoveAndReplacePreset(selectedPreset.Id, selectedPreset.Id);
                            viewModel.PresetList.Remove(selectedPreset);
                            StateUnselected();
                            NovaUtil.Instance.BroadcastSaveMessage();

                            String semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                            NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);

                            StateReadOnly();
                            LayoutEditor.LayoutEditorControl.ListsRefresher.Refresh();
                            LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();
                            return;
                        }
                    }
                    else
                    {
                        // Lists the public profiles other than the one being deleted and passes
                        // them to ActiveProfileDeleteWindow as choices for the affected printers.
                        ObservableCollection<ServiceClient.WAFService.Preset> publicProfiles = new ObservableCollection<ServiceClient.WAFService.Preset>();
                        Collection<ServiceClient.WAFService.Preset> existingProfiles = NovaUtil.GetPublicProfiles();

                        foreach (ServiceClient.WAFService.Preset profile in existingProfiles)
                        {
                            if (profile.Id != selectedPreset.Id)
                                publicProfiles.Add(profile);
                        }

                        ActiveProfileDeleteWindow delControl = new ActiveProfileDeleteWindow(listOfPrintersWhereActiveProfile, selectedPreset.Id.ToString(), publicProfiles, this.Icon);
                        delControl.Title = App._resources["MainWindowTitle"].ToString();
                        delControl.Owner = this;
                        bool? result = delControl.ShowDialog();

                        if (result == true)
                        {
                            NovaUtil.RemoveAndReplacePreset(selectedPreset.Id, selectedPreset.Id);
                            viewModel.PresetList.Remove(selectedPreset);
                            StateUnselected();
                            NovaUtil.Instance.BroadcastSaveMessage();

                            String semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                            NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);

                            StateReadOnly();
                            LayoutEditor.LayoutEditorControl.ListsRefresher.Refresh();
                            LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();
                            return;
                        }
                    }
                }
            
                else
                {
                    // repurpose the presets dialog (as this delete dialog)                
                    DeleteBox box = new DeleteBox(Icon)
                    {
                        Owner = this,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    };

                    // Set only when the deleted preset is used by a public profile. It makes the
                    // chosen replacement public and saves it before the swap.
                    bool shouldMakeOtherItemPrivate = false;

                    //check if profile is used
                    if (NovaUtil.IsPresetUsed(selectedPreset.Id))
                    {
                        //if profile is Image Watermarks/Text Watermarks/Overlays/Signature 
                        //we apply the same logic as before  
                        if (!(selectedPreset is ImageWatermarksPreset || selectedPreset
                            is TextWatermarksPreset || selectedPreset is OverlaysPreset
                            || selectedPreset is SignaturesPreset))
                        {
                            //selecting list of presets to replace the one convenient and used profile
                            //the profiles that are already into the profile  should not be displayed
                            //the vendor default shouldn't be replaced
                            foreach (Preset preset in viewModel.PresetList)
                            {
                                // Replacement candidates are every other preset in the list except
                                // user-created defaults; by De Morgan the condition keeps a preset
                                // unless it is both user-created and default.
                                if (preset != selectedPreset)
                                {
                                    if (preset.Creator != PresetCreator.User || !preset.IsDefault)
                                    {
                                        box.PresetList.Add(preset);
                                    }
                                }
                            }
                            
                            //check if the profile is used into a vendor profile
                            if (NovaUtil.IsPresetUsedByPublicProfile(selectedPreset.Id))
                            {
                                // Shows a warning on the dialog and flags the replacement to be
                                // made public.
                                box.WarningPrivatePublicTextBlock.Visibility = Visibility.Visible;
                                
                                //selected profile should be changed from private to public
                                shouldMakeOtherItemPrivate = true;
                            }
                        }

                        //show box with delete watermark messages
                        else
                        {
                            // Image and text watermarks, overlays and signatures that are in use
                            // get the UsedPreset text in front of the confirmation. The replace
                            // controls are hidden, and on Yes the preset is removed with no
                            // replacement.
                            box.ConfirmDeletePresetTextBlock.Text = App._resources["UsedPreset"].ToString() + box.ConfirmDeletePresetTextBlock.Text;
                            box.ReplaceLabel.Visibility = Visibility.Hidden;
                            box.ReplaceComboBox.Visibility = Visibility.Hidden;
                        }
                    }
                    //hide replace profile dropdown , when profile is not used
                    else
                    {
                        // An unused preset needs no replacement, so the replace controls are
                        // hidden.
                        box.ReplaceLabel.Visibility = Visibility.Hidden;
                        box.ReplaceComboBox.Visibility = Visibility.Hidden;
                    }

                    bool? result = box.ShowDialog();

                    //test condition
                    if (result == true)
                    {
                        //special behavior when profile is watermark
                        if (selectedPreset is ImageWatermarksPreset || selectedPreset
                          is TextWatermarksPreset || selectedPreset is OverlaysPreset
                          || selectedPreset is SignaturesPreset)
                        {
                            NovaUtil.RemovePreset(selectedPreset.Id);
                        }
                        else
                        {
                            //if the selected preset is null the second wanted preset is the selected one
                            Preset presetToUpdate = box.SelectedPreset != null ? box.SelectedPreset : selectedPreset;

                            // If the user picked no replacement, presetToUpdate is the deleted
                            // preset itself, and that preset is the one made public and saved.
                            if (shouldMakeOtherItemPrivate)
                            {
                                presetToUpdate.IsPrivate = false;
                                //save public profile
                                NovaUtil.Instance.SavePreset(presetToUpdate, true);
                            }
                          
                            NovaUtil.RemoveAndReplacePreset(selectedPreset.Id, presetToUpdate.Id);
                        }
                       
                        // The cleanup matches the other two delete paths: remove from the list,
                        // change state, broadcast the save, show the default contextual preset for
                        // the current view, then refresh the layout editor's lists and clear its
                        // actions.
                        viewModel.PresetList.Remove(selectedPreset);
                        StateUnselected();
                        NovaUtil.Instance.BroadcastSaveMessage();

                        // Because the current view now shows a default preset, StateReadOnly is
                        // applied after the intermediate StateUnselected.
                        String semanticPath = NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SemanticPath;
                        NovaUtil.Instance.Views[NovaStateMachine.Instance.CurrentState.Component].GuiHandler.SetPreset(NovaUtil.GetDefaultContextualPreset(semanticPath), true);

                        StateReadOnly();
						LayoutEditor.LayoutEditorControl.ListsRefresher.Refresh();
						LayoutEditor.LayoutEditorControl.ActionsCleaner.ClearActions();
					}
                }
            }
		}

		/// <summary>
		/// Hit-tests the mouse position and walks up to the enclosing ListBoxItem. Clicks outside
		/// items or on the already selected item pass through to the ListBox.
		/// </summary>
		private void PreviewMouseDownHandler(object sender, RoutedEventArgs e)
		{
            ListBox listBox = (sender as ListBox);
            MainWindowViewModel viewModel = (DataContext as MainWindowViewModel);
            HitTestResult res = VisualTreeHelper.HitTest(sender as Visual, Mouse.GetPosition(listBox));
            ListBoxItem listBoxItem = Util.TryFindParentByType(res.VisualHit, typeof(ListBoxItem)) as ListBoxItem;

            if (listBoxItem != null)
            {
				if (!listBoxItem.IsSelected)
				{
                    Preset preset = (Preset)listBoxItem.DataContext;

                    // The new item is selected only if CheckForSaving allows leaving the current
                    // preset. The event is still marked handled, so the ListBox never selects the
                    // item on its own. Focus moves to the clicked item even when the selection is
                    // refused.
                    if (CheckForSaving((listBox.SelectedItem as Preset), listBox))
                    {
                        PresetListBox.SelectedItem = Util.SelectPresetInList(viewModel.PresetList, preset);
                    }
                    listBoxItem.Focus();
                    e.Handled = true;
                }     
            }
		}

        /// <summary>
        /// Replaces the list's own keyboard navigation so every move first passes through
        /// CheckForSaving. Page Up and Page Down move ten items and clamp at the ends; for example,
        /// with 25 items at index 20, Page Down goes to 24. Tab is left unhandled so focus can
        /// leave the list; every other key is swallowed.
        /// </summary>
        private void PreviewKeyDownHandler(object sender, RoutedEventArgs e)
        {
            KeyEventArgs ke = e as KeyEventArgs;
            ListBox listBox = (sender as ListBox);
            MainWindowViewModel viewModel = (DataContext as MainWindowViewModel);

            switch (ke.Key)
            {
                case Key.Up:
                    // At index 0, Up does nothing and CheckForSaving is not called, because &&
                    // short-circuits.
                    if (listBox.SelectedIndex>0 && CheckForSaving((listBox.SelectedItem as Preset), listBox))
                        PresetListBox.SelectedIndex = PresetListBox.SelectedIndex-1;
                    e.Handled = true;
                    break;
                case Key.Down:
                    if (listBox.SelectedIndex < listBox.Items.Count - 1 && CheckForSaving((listBox.SelectedItem as Preset), listBox))
                        PresetListBox.SelectedIndex = PresetListBox.SelectedIndex + 1;
                    e.Handled = true;
                    break;
                case Key.Prior:
                    if (listBox.SelectedIndex != 0 && CheckForSaving((listBox.SelectedItem as Preset), listBox))
                    {
                        if ((listBox.SelectedIndex - 10) >= 0)
                            PresetListBox.SelectedIndex -= 10;
                        else
                            PresetListBox.SelectedIndex = 0;
                    }
                    e.Handled = true;
                    break;
                case Key.Next:
                    if (listBox.SelectedIndex <listBox.Items.Count - 1 && CheckForSaving((listBox.SelectedItem as Preset), listBox))
                    {
                        if ((listBox.SelectedIndex + 10) <= listBox.Items.Count - 1)
                            PresetListBox.SelectedIndex += 10;
                        else
                            PresetListBox.SelectedIndex = listBox.Items.Count -1;
                    }
                    e.Handled = true;
                    break;
                case Key.Home:
                    if (listBox.SelectedIndex != 0 && CheckForSaving((listBox.SelectedItem as Preset), listBox))
                        PresetListBox.SelectedIndex = 0;
                    e.Handled = true;
                    break;
                case Key.End:
                    if (listBox.SelectedIndex < listBox.Items.Count - 1 && CheckForSaving((listBox.SelectedItem as Preset), listBox))
                        PresetListBox.SelectedIndex = listBox.Items.Count - 1;
                    e.Handled = true;
                    break;
                case Key.Tab:
                    return;

                default:
                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// Set by StateEditNew to mark the selected preset as newly created rather than loaded.
        /// </summary>
        private bool _addedNew;
        /// <summary>
        /// Cleared by StateEditNew once a new preset has been set up for editing.
        /// </summary>
        private bool _changed;
        private bool _shouldJump;
        private NovaCrumb _deletedNovaCrumb;
        private AboutWindow about;

        public static ResourceDictionary _resources;

        /// <summary>
        /// Static, so one value is shared by every MainWindow. NewButton_Click turns it off during
        /// creation and back on afterwards.
        /// </summary>
        public static bool ApplyFilters;
    }
}
