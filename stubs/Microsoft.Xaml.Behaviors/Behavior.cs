// Stands in for Microsoft.Xaml.Behaviors' Behavior and Behavior<T> (Microsoft.Xaml.Behaviors.Wpf).
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Code attached to an element from XAML through Interaction.Behaviors.
    /// </summary>
    public abstract class Behavior : Animatable, IAttachedObject
    {
        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>
        /// The library throws when a behavior is attached to a second element or to one of the
        /// wrong type, but this stub checks neither.
        /// </summary>
        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected new T AssociatedObject => (T)base.AssociatedObject;
    }
}
