/*
 * Builds a right-aligned pair of "+" and "-" buttons and re-raises their clicks as AddButtonClick
 * and RemoveButtonClick. The sender is the header itself, so a handler can tell which header was
 * used. The two visibility properties pass straight through to the buttons, which lets a page hide
 * either one.
 */
using System.Windows;
using System.Windows.Controls;

namespace ProfileManager
{
    /// <summary>
    /// The head of a component page: its Add and Remove buttons.
    /// </summary>
    public class GroupHeader : UserControl
    {
        private readonly Button addButton = new Button { Content = "+", MinWidth = 24, Margin = new Thickness(0, 0, 4, 0) };
        private readonly Button removeButton = new Button { Content = "-", MinWidth = 24 };

        public event RoutedEventHandler AddButtonClick;
        public event RoutedEventHandler RemoveButtonClick;

        public GroupHeader()
        {
            // The button's event args are passed on unchanged; only the sender is replaced.
            addButton.Click += (s, e) => AddButtonClick?.Invoke(this, e);
            removeButton.Click += (s, e) => RemoveButtonClick?.Invoke(this, e);
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            panel.Children.Add(addButton);
            panel.Children.Add(removeButton);
            Content = panel;
        }

        public Visibility AddButtonVisibility
        {
            get { return addButton.Visibility; }
            set { addButton.Visibility = value; }
        }

        public Visibility RemoveButtonVisibility
        {
            get { return removeButton.Visibility; }
            set { removeButton.Visibility = value; }
        }
    }
}
