// Stands in for Microsoft.Xaml.Behaviors' Interaction (Microsoft.Xaml.Behaviors.Wpf): the attached
// behaviour and trigger lists of an element, and maps the XAML namespace
// http://schemas.microsoft.com/xaml/behaviors.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public static class Interaction
    {
        // Registered under other names than Behaviors and Triggers, so that XAML fills the list
        // that the getter makes instead of setting the property.
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction),
                new PropertyMetadata((d, e) => ((BehaviorCollection)e.NewValue).Attach(d)));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction),
                new PropertyMetadata((d, e) => ((TriggerCollection)e.NewValue).Attach(d)));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
                obj.SetValue(BehaviorsProperty, behaviors = new BehaviorCollection());
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
                obj.SetValue(TriggersProperty, triggers = new TriggerCollection());
            return triggers;
        }
    }

    /// <summary>
    /// An object that works on the one element it is attached to.
    /// </summary>
    public interface IAttachedObject
    {
        void Attach(DependencyObject dependencyObject);

        void Detach();
    }

    /// <summary>
    /// A list of attached objects: each item is attached to the list's element once it has one,
    /// and detached when it is removed. As a Freezable held by the element, it lets bindings in
    /// its items reach the element's DataContext.
    /// </summary>
    public abstract class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
    {
        private DependencyObject _associatedObject;

        internal AttachableCollection()
        {
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            foreach (var item in this)
                item.Attach(associatedObject);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_associatedObject == null)
                return;
            if (e.OldItems != null)
                foreach (T item in e.OldItems)
                    item.Detach();
            if (e.NewItems != null)
                foreach (T item in e.NewItems)
                    item.Attach(_associatedObject);
        }
    }

    public sealed class BehaviorCollection : AttachableCollection<Behavior>
    {
        internal BehaviorCollection()
        {
        }
    }

    public sealed class TriggerCollection : AttachableCollection<EventTrigger>
    {
        internal TriggerCollection()
        {
        }
    }
}
