// Stand-in for WAFramework's NovaWork, the base view of one component (WAFramework can't be had).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WAFramework.Component;

namespace WAFramework
{
    public class NovaWork : UserControl
    {
        public bool IsAppChanging { get; set; }

        public Component.Component RootComponent { get; set; }

        public Component.Component.PreModifyEventHandler PreModifyHandler { get; set; }

        public virtual void InitComponents(bool enableManagement)
        {
        }

        public virtual void SetEventHandlers(RoutedEventHandler select, RoutedEventHandler add, RoutedEventHandler remove)
        {
        }

        protected void PostModifyValue(object sender, System.EventArgs e)
        {
        }

        /// <summary>Shows the component's presets in the view's selection atoms.</summary>
        public void ApplyComponent()
        {
            foreach (SelectionAtom atom in Atoms<SelectionAtom>(this))
            {
                atom.ItemsSource = RootComponent == null ? null : RootComponent.Presets;
            }
        }

        public void ApplyRestrictions(object restrictions)
        {
        }

        public void DelayedLink()
        {
        }

        public void ShowAdminDefault()
        {
            SetVisibility<AdminDefaultAtom>(Visibility.Visible);
        }

        public void HideAdminDefault()
        {
            SetVisibility<AdminDefaultAtom>(Visibility.Collapsed);
        }

        public void ShowAdminTools()
        {
            SetVisibility<AdminToolsAtom>(Visibility.Visible);
        }

        public void Enable(bool enable)
        {
            IsEnabled = enable;
        }

        /// <summary>Shows the preset in the view; the atoms bind to it.</summary>
        public void SetPreset(Preset preset, bool resetChanges)
        {
            IsAppChanging = true;
            DataContext = preset;
            IsAppChanging = false;
        }

        /// <summary>Reports a user change made in one of the view's atoms.</summary>
        internal void AtomModified()
        {
            if (IsAppChanging)
            {
                return;
            }
            if (RootComponent != null)
            {
                RootComponent.Modify();
            }
            else
            {
                PreModifyHandler?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private void SetVisibility<T>(Visibility visibility) where T : UIElement
        {
            foreach (T atom in Atoms<T>(this))
            {
                atom.Visibility = visibility;
            }
        }

        internal static IEnumerable<T> Atoms<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (child is T found)
                {
                    yield return found;
                }
                if (child is DependencyObject element)
                {
                    foreach (T nested in Atoms<T>(element))
                    {
                        yield return nested;
                    }
                }
            }
        }
    }
}
