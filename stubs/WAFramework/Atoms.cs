// Stand-in for WAFramework's atoms, the small editors a NovaWork view is made of (WAFramework can't be had).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WAFramework
{
    public class Atom : UserControl
    {
        /// <summary>Tells the view that holds this atom that the user changed a value.</summary>
        protected void Modified()
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(this);
            while (parent != null && !(parent is NovaWork))
            {
                parent = LogicalTreeHelper.GetParent(parent);
            }
            (parent as NovaWork)?.AtomModified();
        }

        protected TextBox BoundTextBox(string path)
        {
            TextBox box = new TextBox();
            box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            box.TextChanged += (s, e) => { if (box.IsKeyboardFocusWithin) Modified(); };
            return box;
        }

        protected CheckBox BoundCheckBox(string label, string path)
        {
            CheckBox box = new CheckBox { Content = label };
            box.SetBinding(CheckBox.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
            box.Click += (s, e) => Modified();
            return box;
        }
    }

    /// <summary>Name and description of the preset.</summary>
    public class PresetMetadataAtom : Atom
    {
        public PresetMetadataAtom()
        {
            StackPanel panel = new StackPanel();
            panel.Children.Add(new Label { Content = "Name" });
            panel.Children.Add(BoundTextBox("Metadata.Name"));
            panel.Children.Add(new Label { Content = "Description" });
            panel.Children.Add(BoundTextBox("Metadata.Description"));
            Content = panel;
        }
    }

    /// <summary>Admin-only settings: whether the preset is private, and whether it is the default.</summary>
    public class AdminToolsAtom : Atom
    {
        public AdminToolsAtom()
        {
            Visibility = Visibility.Collapsed;
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(BoundCheckBox("Private", "IsPrivate"));
            panel.Children.Add(BoundCheckBox("Default", "IsDefault"));
            Content = panel;
        }
    }

    /// <summary>Vendor-only setting: whether the preset is the default of its component.</summary>
    public class AdminDefaultAtom : Atom
    {
        public AdminDefaultAtom()
        {
            Visibility = Visibility.Collapsed;
            Content = BoundCheckBox("Default", "IsDefault");
        }
    }

    public class SeparatorAtom : UserControl
    {
        public event RoutedEventHandler ExpandButtonClick;

        public SeparatorAtom()
        {
            Button expand = new Button { Content = "...", HorizontalAlignment = HorizontalAlignment.Right };
            expand.Click += (s, e) => ExpandButtonClick?.Invoke(this, e);
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(expand, Dock.Right);
            panel.Children.Add(expand);
            panel.Children.Add(new Separator());
            Content = panel;
        }
    }
}
