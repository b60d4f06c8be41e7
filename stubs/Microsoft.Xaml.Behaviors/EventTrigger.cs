// Stands in for Microsoft.Xaml.Behaviors' EventTrigger, TriggerAction and InvokeCommandAction
// (Microsoft.Xaml.Behaviors.Wpf): an element's event handed to a command.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Runs its actions, with the event's arguments, each time the element raises the named event.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventTrigger : Animatable, IAttachedObject
    {
        private static readonly DependencyPropertyKey ActionsPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(Actions), typeof(TriggerActionCollection), typeof(EventTrigger), null);

        private static readonly MethodInfo OnEventMethod =
            typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);

        private DependencyObject _source;
        private string _eventName;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
            // Held as a property value, so the actions' bindings reach the element's DataContext.
            SetValue(ActionsPropertyKey, new TriggerActionCollection());
        }

        /// <summary>
        /// The element's event; it may be set before or after the trigger is attached.
        /// </summary>
        public string EventName
        {
            get => _eventName;
            set
            {
                Unhook();
                _eventName = value;
                Hook();
            }
        }

        public TriggerActionCollection Actions => (TriggerActionCollection)GetValue(ActionsPropertyKey.DependencyProperty);

        public void Attach(DependencyObject dependencyObject)
        {
            _source = dependencyObject;
            Hook();
        }

        public void Detach()
        {
            Unhook();
            _source = null;
        }

        private void Hook()
        {
            if (_source == null || _eventName == null)
                return;
            _event = _source.GetType().GetEvent(_eventName)
                     ?? throw new ArgumentException($"{_source.GetType().Name} has no event {_eventName}.");
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, OnEventMethod);
            _event.AddEventHandler(_source, _handler);
        }

        private void Unhook()
        {
            _event?.RemoveEventHandler(_source, _handler);
            _event = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
                action.CallInvoke(e);
        }

        protected override Freezable CreateInstanceCore() => new EventTrigger();
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        internal TriggerActionCollection()
        {
        }
    }

    public abstract class TriggerAction : Animatable
    {
        internal void CallInvoke(object parameter) => Invoke(parameter);

        /// <summary>
        /// Runs the action; the parameter is the event's arguments.
        /// </summary>
        protected abstract void Invoke(object parameter);

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    /// <summary>
    /// Executes the command, when it can execute, with no parameter, the event's arguments
    /// (PassEventArgsToCommand) or a property path into them (EventArgsParameterPath).
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool PassEventArgsToCommand { get; set; }

        /// <summary>
        /// Dotted property names, read one after the other from the event's arguments.
        /// </summary>
        public string EventArgsParameterPath { get; set; }

        protected override void Invoke(object parameter)
        {
            object commandParameter = null;
            if (!string.IsNullOrEmpty(EventArgsParameterPath))
            {
                commandParameter = parameter;
                foreach (var name in EventArgsParameterPath.Split('.'))
                    commandParameter = commandParameter?.GetType().GetProperty(name).GetValue(commandParameter);
            }
            else if (PassEventArgsToCommand)
            {
                commandParameter = parameter;
            }

            var command = Command;
            if (command != null && command.CanExecute(commandParameter))
                command.Execute(commandParameter);
        }
    }
}
