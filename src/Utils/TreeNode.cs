/*
 * A generic tree node that is itself the list of its children. AddChild sets the child's parent
 * link, and Level counts the steps up to the root, so the root has level 0.
 */
using System.Collections.Generic;

namespace TeltaLix.Utils
{
    public class TreeNode<T> : List<TreeNode<T>>
    {
        public TreeNode(T data)
        {
            Data = data;
        }

        public TreeNode<T> Parent { get; private set; }
        public T Data { get; }

        public void AddChild(TreeNode<T> child)
        {
            child.Parent = this;
            base.Add(child);
        }

        public List<TreeNode<T>> Children => this;

        public bool IsRoot => Parent == null;

        public bool IsLeaf => Children.Count == 0;

        public int Level => this.IsRoot ? 0 : Parent.Level + 1;
    }
}
