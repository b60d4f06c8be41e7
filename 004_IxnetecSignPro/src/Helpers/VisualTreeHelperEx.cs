using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Ixnetec.SignPro.Helpers
{
    /// <summary>
    /// Searches below an element in the visual tree, depth first.
    /// </summary>
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The first descendant of the type, or null.
        /// </summary>
        public static T FindDescendantByType<T>(DependencyObject element) where T : DependencyObject
        {
            foreach (T descendant in FindVisualChildren<T>(element))
            {
                return descendant;
            }

            return null;
        }

        /// <summary>
        /// Every descendant of the type; nothing for a null element.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T match)
                {
                    yield return match;
                }

                foreach (T descendant in FindVisualChildren<T>(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
