// Stand-in for MahApps.Metro's TreeHelper (TryFindParent), which is not served here.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace MahApps.Metro.Controls
    {
    public static class TreeHelper
        {
        /// <summary>
        /// The element itself or its nearest ancestor of type T (visual tree first, then logical
        /// tree), or null.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
            {
            for (var current = child; current != null; current = GetParent(current))
                if (current is T found)
                    return found;
            return null;
            }

        private static DependencyObject GetParent(DependencyObject child)
            {
            if (child is ContentElement contentElement)
                return ContentOperations.GetParent(contentElement) ?? LogicalTreeHelper.GetParent(contentElement);
            if (child is Visual || child is Visual3D)
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            return LogicalTreeHelper.GetParent(child);
            }
        }
    }
