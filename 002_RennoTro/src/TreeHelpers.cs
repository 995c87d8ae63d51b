/*
 * Extension methods that walk a visual tree upward from an element, using VisualTreeHelper to
 * reach each parent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RennoTro
{
    internal static class TreeHelpers
    {
        /// <summary>
        /// Lazily yields each ancestor, from the nearest parent to the root, without the node
        /// itself. It stops early at any parent that is not a FrameworkElement.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            var parent = node.GetVisualParent();

            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
