/*
 * Rebuilds the bar's contents each time a path is shown. SelectPath walks the crumb names from
 * Root down through each matched crumb's children, adds one button per crumb found and, when the
 * deepest one has children, a combo box of them. Setting Root shows just the root crumb. The
 * buttons and the combo box only raise CrumbSelected and never change the bar's path themselves,
 * so a handler has to call SelectPath to move it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ProfileManager
{
    /// <summary>
    /// The navigation bar: a button for each crumb of the selected path, and a list of the last
    /// crumb's children. Choosing one raises CrumbSelected.
    /// </summary>
    public class BreadcrumbBar : UserControl
    {
        private readonly StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };

        public event Action<NovaCrumb> CrumbSelected;

        public BreadcrumbBar()
        {
            Content = panel;
        }

        private NovaCrumb root;

        /// <summary>The navigation tree; its root crumb is shown first.</summary>
        public NovaCrumb Root
        {
            get { return root; }
            set
            {
                root = value;
                // A null root gives an empty path, so the panel is only cleared.
                SelectPath(value == null ? string.Empty : value.Name + "\\");
            }
        }

        /// <summary>Shows the path given as crumb names ending in '\', e.g. "Profile\Security\".</summary>
        public void SelectPath(string path)
        {
            panel.Children.Clear();
            List<NovaCrumb> crumbs = new List<NovaCrumb>();
            NovaCrumb current = null;
            foreach (string name in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The first name is matched only against Root, and each later name against the
                // previous match's children. The loop does not stop at a match, so when several
                // children share a name the last one wins.
                IEnumerable<NovaCrumb> candidates = current == null ? new[] { Root } : (IEnumerable<NovaCrumb>)current.Crumbs;
                current = null;
                foreach (NovaCrumb crumb in candidates)
                {
                    if (crumb != null && crumb.Name == name)
                    {
                        current = crumb;
                    }
                }
                if (current == null)
                {
                    // Matching stops at the first unknown name: with a root named Profile,
                    // "Profile\Nope\Security\" shows only the Profile button and no combo box.
                    break;
                }
                crumbs.Add(current);
            }
            foreach (NovaCrumb crumb in crumbs)
            {
                Button button = new Button { Content = crumb.Name + " \\", Margin = new Thickness(0, 0, 2, 0) };
                NovaCrumb target = crumb;
                button.Click += (s, e) => CrumbSelected?.Invoke(target);
                panel.Children.Add(button);
            }
            NovaCrumb last = crumbs.Count > 0 ? crumbs[crumbs.Count - 1] : null;
            if (last != null && last.Crumbs.Count > 0)
            {
                ComboBox children = new ComboBox { ItemsSource = last.Crumbs, MinWidth = 150 };
                children.SelectionChanged += (s, e) => { if (children.SelectedItem is NovaCrumb crumb) CrumbSelected?.Invoke(crumb); };
                panel.Children.Add(children);
            }
        }
    }
}
