/*
 * Wraps one object in a tree node with no children. No deeper tree is built.
 */
namespace ElbeZo_Office_Plugin_Library.Model
{
    public static class TreeBuilder
    {
        public static TreeNode<VPObject> ConvertToTreeNodes(VPObject vpObject)
        {
            return new TreeNode<VPObject> { Value = vpObject };
        }
    }
}
