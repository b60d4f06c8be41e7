using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Linq;
using WAFramework;

namespace ProfileManager
{
    /// <summary>
    /// One component's view: its preset type, its tab in the main window (negative: none), the page
    /// that edits it, its semantic name and its crumb in the navigation tree.
    /// </summary>
    public class NovaView
    {
        public Type PresetType { get; set; }
        public int TabIndex { get; set; }
        public NovaWork GuiHandler { get; set; }
        public string Semantic { get; set; }
        public NovaCrumb Crumb { get; set; }
    }

    /// <summary>
    /// A node of the navigation tree (the breadcrumb): a component reached by its semantic name.
    /// </summary>
    public class NovaCrumb
    {
        public NovaCrumb()
        {
            Crumbs = new ObservableCollection<NovaCrumb>();
        }

        public string Name { get; set; }
        public Guid Component { get; set; }
        public string SemanticName { get; set; }
        public ObservableCollection<NovaCrumb> Crumbs { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public enum CheckStateResult
    {
        New,
        Existing,
        NoAccess
    }

    /// <summary>
    /// A link of a loaded preset tree: the child preset under its parent preset, and the link above.
    /// </summary>
    public class LinkData
    {
        public Guid ParentId { get; set; }
        public Preset Parent { get; set; }
        public Preset Child { get; set; }
    }

    public class MainWindowViewModel
    {
        public MainWindowViewModel()
        {
            PresetList = new ObservableCollection<Preset>();
            NavTree = NovaUtil.Instance.Crumbs;
        }

        public ObservableCollection<Preset> PresetList { get; private set; }
        public NovaCrumb NavTree { get; private set; }
    }

    static class Util
    {
        public static DependencyObject TryFindParentByType(DependencyObject element, Type type)
        {
            while (element != null && !type.IsInstanceOfType(element))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return element;
        }

        /// <summary>The list's preset with the same id, or null.</summary>
        public static Preset SelectPresetInList(ObservableCollection<Preset> presetList, Preset preset)
        {
            return preset == null ? null : presetList.FirstOrDefault(p => p.Id == preset.Id);
        }
    }
}
