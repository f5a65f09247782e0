/*
 * Generic tree node holding a value and a child list that starts empty.
 */
using System.Collections.Generic;

namespace ElbeZo_Office_Plugin_Library.Model
{
    public class TreeNode<T>
    {
        public T Value { get; set; }
        public List<TreeNode<T>> Children { get; } = new List<TreeNode<T>>();
    }
}
