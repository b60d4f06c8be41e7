using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// Singleton browser-style history. _history holds the visited states, and _currentState is the
    /// cursor into it. Back and Next move the cursor. Jump and Manage drop the forward entries when
    /// they branch to a different view. MainWindow must be set before any navigation method runs.
    /// </summary>
    class NovaStateMachine
    {
        private static NovaStateMachine _instance = null;
        private Collection<NovaState> _history;
        private NovaState _currentState;

        public NovaState CurrentState
        {
            get { return _currentState; }
        }

        public class NovaState
        {
            public NovaView View { get; set; }
            public Guid Component { get; set; }
            public Preset Preset { get; set; }
            public string SemanticPath { get; set; }
        }

        public MainWindow MainWindow { get; set; }

        public static NovaStateMachine Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NovaStateMachine();
                }
                return _instance;
            }
        }
        private NovaStateMachine()
        {
            _history = new Collection<NovaState>();
            _currentState = null;
        }

        public void Back()
        {
            // IndexOf gives -1 when no state is current, so Back does nothing then, and also at
            // the first entry.
            int currentIndex = _history.IndexOf(_currentState);
            if (currentIndex > 0)
            {
                CheckStateResult result = NovaUtil.CheckState(_history[currentIndex - 1].Component);
                if (result != CheckStateResult.NoAccess)
                {
                    // The cursor must move before DisplayPresetList and SwitchView, because both
                    // read _currentState.Preset. On NoAccess the cursor stays where it is.
                    _currentState = _history[currentIndex - 1];
                    CheckNavButtons();
                    UpdateBreadCrumb(_currentState.SemanticPath);
                    DisplayPresetList(_currentState.Component, false, result == CheckStateResult.New, _currentState.SemanticPath);
                    SwitchView(_currentState.View, _currentState.SemanticPath);
                }
            }
        }

        public void Next()
        {
            // With no current state, currentIndex is -1, so this moves to the first entry if the
            // history is not empty.
            int currentIndex = _history.IndexOf(_currentState);
            if (currentIndex < _history.Count - 1)
            {
                CheckStateResult result = NovaUtil.CheckState(_history[currentIndex + 1].Component);
                if (result != CheckStateResult.NoAccess)
                {
                    _currentState = _history[currentIndex + 1];
                    CheckNavButtons();
                    UpdateBreadCrumb(_currentState.SemanticPath);
                    DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New, _currentState.SemanticPath);
                    SwitchView(_currentState.View, _currentState.SemanticPath);
                }
            }
        }

        public void Jump(Guid guid, string semanticPath)
        {
            // If the user declines saving the selected preset, navigation is cancelled with no
            // change to history or view.
            if (!this.MainWindow.CheckForSaving(this.MainWindow.PresetListBox.SelectedItem as Preset, this.MainWindow.PresetListBox)) return;

            // An unknown guid makes this dictionary lookup throw before any state changes.
            NovaView newView = NovaUtil.Instance.Views[guid];

            if (_currentState != null)
            {
                bool existsInHistory = false;
                bool forward = false;
                    // While walking the history, forward turns true on reaching the current entry.
                    // A match at or after the current entry is therefore shown as forward
                    // movement, and an earlier match as backward. Only the first entry with the
                    // same view is used.
                    foreach (NovaState iterState in _history)
                    {
                        if (iterState == _currentState) forward = true;
                        if (iterState.View == newView) 
                        {
                            existsInHistory = true;
                            // We already had this View in the history, so we are going to goto it. But we don't save it first!
                            CheckStateResult result = NovaUtil.CheckState(iterState.Component);
                            // Even on NoAccess, existsInHistory stays true, so nothing is appended
                            // and the Jump does nothing.
                            if (result == CheckStateResult.NoAccess) break;

                            _currentState = iterState;
                            DisplayPresetList(_currentState.Component, forward, result == CheckStateResult.New, _currentState.SemanticPath);
                            SwitchView(newView, _currentState.SemanticPath);
                            CheckNavButtons();
                            break;
                        }
                    }

                if (!existsInHistory)
                {
                    // The history does not contain this View.
                    int currentIndex = _history.IndexOf(_currentState);

                    if (currentIndex != _history.Count - 1)
                    {
                        // We are not on the last position in the history.
                        if (_history[currentIndex + 1].View != newView)
                        {
                            // We did not need the saved history anyway, so delete it.
                            while (_history.Count != currentIndex + 1)
                            {
                                _history.RemoveAt(_history.Count - 1);
                            }

                            // We are done with history cleanup, so we can now check if we are allowed to see the new guid stuff.
                            CheckStateResult result = NovaUtil.CheckState(guid);

                            if (result != CheckStateResult.NoAccess)
                            {
                                // We are allowed to see the stuff, so we go there. No saving, we want the presets saved :-)
                                _currentState = AddHistory(guid, null, semanticPath);
                                DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New, _currentState.SemanticPath);
                                SwitchView(newView, _currentState.SemanticPath);
                                CheckNavButtons();
                            }
                        }
                        else
                        {
                            // Apparently the history contain exactly what we need next, so we are going to be nice and not clean it :-)
                            CheckStateResult result = NovaUtil.CheckState(_history[currentIndex + 1].Component);

                            if (result != CheckStateResult.NoAccess)
                            {
                                // We are allowed to see the history, so we go there. No saving, we want the presets saved :-)
                                _currentState = _history[currentIndex + 1];
                                DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New, _currentState.SemanticPath);
                                SwitchView(newView, _currentState.SemanticPath);
                                CheckNavButtons();
                            }                            
                        }
                    }
                    else
                    {
                        // We are on the last position on the history.
                        CheckStateResult result = NovaUtil.CheckState(guid);
                        if (result != CheckStateResult.NoAccess)
                        {
                            // We are allowed to see the stuff, so we go there. No saving, we want the presets saved :-)
                            _currentState = AddHistory(guid, null, semanticPath);
                            DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New, _currentState.SemanticPath);
                            SwitchView(newView, _currentState.SemanticPath);
                            CheckNavButtons();
                        }
                    }
                }
            }
            else
            {
                // This is the first navigation, so the history is empty and the new state becomes
                // entry 0.
                CheckStateResult result = NovaUtil.CheckState(guid);
                if (result != CheckStateResult.NoAccess)
                {
                    _currentState = AddHistory(guid, null, semanticPath);
                    SwitchView(_currentState.View, _currentState.SemanticPath);
                    DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New, _currentState.SemanticPath);
                }
            }
        }

        public void Manage(Guid guid, Preset selectedPreset, bool createNew, string semanticPath)
        {
            if (!this.MainWindow.CheckForSaving(this.MainWindow.PresetListBox.SelectedItem as Preset, this.MainWindow.PresetListBox)) return;

            NovaView newView = NovaUtil.Instance.Views[guid];
            // With no current state and an empty history, -1 equals Count - 1, so the append
            // branch is taken.
            int currentIndex = _history.IndexOf(_currentState);
            
            if (currentIndex != _history.Count - 1)
            {
                // We are not on the last position in the history.
                if (_history[currentIndex + 1].View != newView)
                {
                    // We did not need the saved history anyway, so delete it.
                    while (_history.Count != currentIndex + 1)
                    {
                        _history.RemoveAt(_history.Count - 1);
                    }

                    // We are done with history cleanup, so we can now check if we are allowed to see the new guid stuff.
                    CheckStateResult result = NovaUtil.CheckState(guid);
                    if (result != CheckStateResult.NoAccess)
                    {
                        // We are allowed to see the stuff, so we go there. No saving, we want the presets saved :-)
                        _currentState = AddHistory(guid, selectedPreset, semanticPath);
                        // A New check result forces creation of a new preset whatever createNew
                        // says.
                        DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New ? true : createNew, _currentState.SemanticPath);
                        SwitchView(newView, semanticPath);
                        if (result == CheckStateResult.New || createNew)
                        {
                            // ScrollUp runs only when a new preset is being created, so the list
                            // shows the selected item.
                            this.MainWindow.ScrollUp(selectedPreset);
                        }
                        CheckNavButtons();
                        UpdateBreadCrumb(_currentState.SemanticPath);
                    }
                }
                else
                {
                    // Apparently the history contain exactly what we need next, so we are going to be nice and not clean it :-)
                    CheckStateResult result = NovaUtil.CheckState(_history[currentIndex + 1].Component);
                    if (result != CheckStateResult.NoAccess)
                    {
                        // We are allowed to see the history, so we go there. No saving, we want the presets saved :-)
                        _currentState = _history[currentIndex + 1];
                        // The reused entry's stored preset is overwritten with the one passed in,
                        // even when that is null.
                        _currentState.Preset = selectedPreset;
                        DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New ? true : createNew, _currentState.SemanticPath);
                        SwitchView(newView, _currentState.SemanticPath);
                        if (result == CheckStateResult.New || createNew)
                        {
                            this.MainWindow.ScrollUp(selectedPreset);
                        }
                        CheckNavButtons();
                        UpdateBreadCrumb(_currentState.SemanticPath);
                    }
                }
            }
            else
            {
                // We are on the last position on the history.
                CheckStateResult result = NovaUtil.CheckState(guid);
                if (result != CheckStateResult.NoAccess)
                {
                    // We are allowed to see the stuff, so we go there. No saving, we want the presets saved :-)
                    _currentState = AddHistory(guid, selectedPreset, semanticPath);
                    DisplayPresetList(_currentState.Component, true, result == CheckStateResult.New ? true : createNew, _currentState.SemanticPath);
                    SwitchView(newView, semanticPath);
                    if (result == CheckStateResult.New || createNew)
                    {
                        this.MainWindow.ScrollUp(selectedPreset);
                    }
                    CheckNavButtons();
                    UpdateBreadCrumb(_currentState.SemanticPath);
                }
            }
        }

        private void CheckNavButtons()
        {
            int currentIndex = _history.IndexOf(_currentState);
            // With a single entry, both buttons end up disabled.
            if (currentIndex == 0)
            {
                this.MainWindow.BackButton.IsEnabled = false;
            }
            else
            {
                this.MainWindow.BackButton.IsEnabled = true;
            }
            if (currentIndex == _history.Count - 1)
            {
                this.MainWindow.NextButton.IsEnabled = false;
            }
            else
            {
                this.MainWindow.NextButton.IsEnabled = true;
            }
        }

        private void UpdateBreadCrumb(string semanticPath)
        {
            string newBreadCrumb = string.Empty;

            // Each '/' segment is matched case-insensitively against view crumbs, and the first
            // matching view wins. Segments with no match are skipped. For example, "a/b" becomes
            // "NameA\NameB\" with a trailing separator.
            string[] paths = semanticPath.Split('/');

            foreach (string path in paths)
            {
                foreach (KeyValuePair<Guid, NovaView> iter in NovaUtil.Instance.Views)
                {
                    if (iter.Value.Crumb != null && iter.Value.Crumb.SemanticName.ToLower().Equals(path.ToLower()))
                    {
                        newBreadCrumb = newBreadCrumb + iter.Value.Crumb.Name + "\\";
                        break;
                    }
                }
            }

            this.MainWindow.SelectCrumb(newBreadCrumb);
        }

        private NovaState AddHistory(Guid guid, Preset preset, string semanticPath)
        {
            // This always appends at the end. Callers truncate first, so the new entry lands right
            // after the current one.
            NovaState newState = new NovaState() { View = NovaUtil.Instance.Views[guid], Component = guid, Preset = preset, SemanticPath = semanticPath };
            _history.Add(newState);
            return newState;
        }

        public void SwitchView(NovaView view, string semanticPath)
        {
            // When the current state holds no preset, a fresh default-based preset is built from
            // the current component and pushed into the view. _currentState must therefore be set
            // before this call.
            if (_currentState.Preset == null)
            {
                Preset newPreset = NovaUtil.CreateNewDefaultBasedPreset(_currentState.Component);
                view.GuiHandler.SetPreset(newPreset, true);
            }

            this.MainWindow.ManagementTabControl.SelectedIndex = view.TabIndex;
        }

        private void DisplayPresetList(Guid component, bool forward, bool createNew, string semanticPath)
        {
            this.MainWindow.CheckEditMode();
            MainWindowViewModel model = this.MainWindow.DataContext as MainWindowViewModel;

            NovaUtil.RefreshPresetCollection(model.PresetList, component, false);
            this.MainWindow.CurrentPresetListTitle.Content = NovaUtil.Instance.Views[component].Crumb.Name;
            if (createNew)
            {
                this.MainWindow.CreateNewPresetByComponent(component);
            }
            else
            {
                // Temporary presets are not reselected. In that case the first list item is
                // selected instead, and an empty list leaves the selection unchanged.
                if (_currentState.Preset != null && !_currentState.Preset.IsTemporary)
                {
                    this.MainWindow.PresetListBox.SelectedItem = Util.SelectPresetInList(model.PresetList, _currentState.Preset);
                }
                else
                {
                    if (this.MainWindow.PresetListBox.Items.Count > 0) this.MainWindow.PresetListBox.SelectedIndex = 0;
                }
            }
        }
    }
}
