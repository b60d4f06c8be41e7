using System;
using System.Windows;
using WAFramework.Component;

namespace ProfileManager
{
    /// <summary>
    /// The program's component page: the framework's view, navigated by NovaStateMachine. A page
    /// without InitComponents of its own gets its component from ComponentType.
    /// </summary>
    public class NovaWork : WAFramework.NovaWork
    {
        public Type ComponentType { get; set; }

        public override void InitComponents(bool enableManagement)
        {
            if (ComponentType == null)
            {
                return;
            }
            IsAppChanging = true;
            RootComponent = (Component)Activator.CreateInstance(ComponentType);
            RootComponent.InitView();
            RootComponent.PreModifyEvent += PreModifyHandler;
            RootComponent.PostModifyEvent += PostModifyValue;
            IsAppChanging = false;
        }

        /// <summary>The semantic path the page is shown under (that of the current state).</summary>
        public string SemanticPath
        {
            get
            {
                NovaStateMachine.NovaState state = NovaStateMachine.Instance.CurrentState;
                return state != null && state.View.GuiHandler == this ? state.SemanticPath : string.Empty;
            }
        }

        /// <summary>Manage: edits the preset chosen in the selection atom.</summary>
        protected void PresetManage_Click(object sender, RoutedEventArgs e)
        {
            NovaStateMachine.Instance.Manage(RootComponent.GUID, (sender as SelectionAtom)?.SelectedPreset, false, SemanticPath);
        }

        /// <summary>New: creates a preset of the component.</summary>
        protected void PresetNew_Click(object sender, RoutedEventArgs e)
        {
            NovaStateMachine.Instance.Manage(RootComponent.GUID, null, true, SemanticPath);
        }

        /// <summary>Fills the selection atom's list when it opens.</summary>
        protected void ComboBox_Expanded(object sender, RoutedEventArgs e)
        {
            NovaUtil.RefreshComboBoxContent(RootComponent);
        }

        /// <summary>Shows or hides the page's editors.</summary>
        protected void GroupHeader_Expand(object sender, RoutedEventArgs e)
        {
            if (FindName("LocalPanel") is UIElement panel)
            {
                panel.Visibility = panel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
