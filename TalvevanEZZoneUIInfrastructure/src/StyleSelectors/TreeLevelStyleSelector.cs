/*
 * Picks a WPF style for a tree item by its nesting depth. SelectStyle counts the TreeViewItem
 * ancestors of the container up to the enclosing TreeView. It then returns the first
 * TreeLevelStyles entry whose Level equals that depth, or DefaultStyle when no entry matches or
 * the container is not a TreeViewItem.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Talvevan.EZZone.UI.Infrastructure.StyleSelectors
{
    public class TreeLevelStyle
    {
        public int Level { get; set; }
        public Style Style { get; set; }
    }

    public class TreeLevelStyleSelector : StyleSelector
    {
        public Style DefaultStyle { get; set; }

        private List<TreeLevelStyle> treeLevelStyles = new List<TreeLevelStyle>();
        public List<TreeLevelStyle> TreeLevelStyles
        {
            get
            {
                return this.treeLevelStyles;
            }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            var treeItem = container as TreeViewItem;
            if (treeItem != null)
            {
                var level = GetLevel(treeItem);
                // If two entries share a level, the earliest in the list wins.
                var levelStyle = TreeLevelStyles
                    .Where(l => l.Level == level)
                    .FirstOrDefault();
                if (levelStyle != null)
                    return levelStyle.Style;
            }

            return DefaultStyle;
        }

        private static int GetLevel(TreeViewItem item)
        {
            // Top-level items count as 1. An item directly under the TreeView has no TreeViewItem
            // ancestor, and each TreeViewItem found on the way up adds one, so its child gets 2.
            int level = 1;
            if (item != null)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(item);
                while (!(parent is TreeView) && parent != null)
                {
                    if (parent is TreeViewItem)
                        ++level;
                    parent = VisualTreeHelper.GetParent(parent);
                }
            }

            return level;
        }

    }
}
