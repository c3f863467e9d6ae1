namespace SoldaNia
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Contains the GUI functions which are not directly bound to MVVM model.
    /// </summary>
    internal class GUI_Helper
    {
        /// <summary>
        /// Returns a TreeViewItem given the related item.
        /// </summary>
        /// <param name="theTreeControl"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static TreeViewItem FindItemNode(TreeView theTreeControl, object item)
        {
            // Searches the whole tree depth-first and returns the container of the first node
            // whose data item is the same reference as item; returns null when it is not found or
            // its container could not be generated.
            TreeViewItem foundItem = null;
            if (theTreeControl == null || theTreeControl.Items == null) return null;
            if (item == null) return null;
            foreach (object i in theTreeControl.Items)
            {
                foundItem = theTreeControl.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem;
                if (foundItem != null)
                {
                    // Reference comparison, so an equal but distinct object never matches.
                    if (i == item)
                    {
                        break;
                    }
                    else
                    {
                        foundItem = FindItemNodeInChildren(foundItem, item);
                        if (foundItem != null)
                        {
                            break;
                        }
                    }
                }
            }
            return foundItem;
        }

        /// <summary>
        /// Returns a TreeViewItem given an DataContext
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static TreeViewItem FindItemNodeInChildren(TreeViewItem parent, object item)
        {
            TreeViewItem foundItem = null;
            // Children only get containers once the parent is expanded; UpdateLayout makes the
            // generator create them now instead of on a later layout pass.
            bool wasExpanded = parent.IsExpanded;
            if (!wasExpanded)
            {
                parent.IsExpanded = true; // treeviewitem object should be generated
                parent.UpdateLayout();
            }
            foreach (object i in parent.Items) // for each node in the tree
            {
                foundItem = parent.ItemContainerGenerator.ContainerFromItem(i) as TreeViewItem;
                // Stops the whole level, not just this child, so later siblings are left
                // unsearched.
                if (foundItem == null)
                {
                    // generation of the object is delayed, return what we got and revert to the original expansion status
                    break;
                }

                if (i == item && foundItem != null)
                {
                    break;
                }
                else
                {
                    // search in the subtree of this node
                    foundItem = FindItemNodeInChildren(foundItem, item);
                    if (foundItem != null)
                    {
                        break;
                    }
                }
            }

            // A miss restores the original collapsed state; a hit leaves every ancestor on the
            // path expanded so the found node is reachable.
            if (foundItem == null && parent.IsExpanded != wasExpanded)
                parent.IsExpanded = wasExpanded;
            if (foundItem != null)
                parent.IsExpanded = true;
            return foundItem;
        }

        /// <summary>
        /// Retrieve the closest TreeViewItem for any DependecyObject
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static TreeViewItem VisualUpwardSearch(System.Windows.DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        /// <summary>
        /// Do a downward search for an GUI element with certain type
        /// </summary>
        /// <param name="element"></param>
        /// <param name="type"></param>
        /// <returns>The first GUI element in the visual tree that is type of 'type'</returns>
        public static Visual GetDescendantByType(Visual element, System.Type type)
        {
            if (element == null) return null;
            // Exact type match only; a subclass of type is not returned.
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            // Templated parts do not exist in the visual tree until the template is applied.
            if (element as FrameworkElement != null)
            {
                (element as FrameworkElement).ApplyTemplate();
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }
            return foundElement;
        }
    }
}
