using System.Collections.Generic;
using System.Text;

namespace weltanex.Common
{
    /// <summary>
    /// One node of the parse tree: its type, its text (printed before the children) and a free
    /// info field the rewriter uses as a marker ("SKIP", "NOT USED", "changed", a join kind, ...).
    /// </summary>
    public class TreeNode
    {
        public Tokens NodeType { get; set; }
        public string NodeValue { get; set; }
        public string NodeInfo { get; set; }
        public TreeNodeCollection children = new TreeNodeCollection();

        public TreeNode(Tokens type) : this(type, "", "") { }

        public TreeNode(Tokens type, string value) : this(type, value, "") { }

        public TreeNode(Tokens type, string value, string info)
        {
            NodeType = type;
            NodeValue = value ?? "";
            NodeInfo = info ?? "";
        }

        /// <summary>Copies the node with its own list of the same children.</summary>
        public TreeNode(TreeNode source) : this(source, source.NodeInfo) { }

        /// <summary>Copies the node with its own list of the same children, and sets its info.</summary>
        public TreeNode(TreeNode source, string info) : this(source.NodeType, source.NodeValue, info)
        {
            children.AddRange(source.children);
        }

        public void AddChild(TreeNode child)
        {
            children.Add(child);
        }

        public void RemoveChild(int index)
        {
            children.RemoveAt(index);
        }

        public void RemoveChild(TreeNode child)
        {
            children.Remove(child);
        }

        public bool IsLastChild(TreeNode child)
        {
            return children.Count > 0 && children[children.Count - 1] == child;
        }

        /// <summary>The SQL text of this node and its children, without the nodes marked "NOT USED".</summary>
        public override string ToString()
        {
            return Tree.Traverse(this);
        }
    }

    public class TreeNodeCollection : List<TreeNode>
    {
        public void Insert(TreeNode node, int index)
        {
            base.Insert(index, node);
        }

        /// <summary>The first node whose info or text is the given one.</summary>
        public TreeNode Find(string text)
        {
            return Find(n => n.NodeInfo == text || n.NodeValue == text);
        }
    }

    /// <summary>
    /// A parsed statement. The searches include the start node; FindNode searches breadth first,
    /// so a clause of a statement is found before the same clause of a nested select.
    /// </summary>
    public class Tree
    {
        public TreeNode root;

        public Tree(TreeNode root)
        {
            this.root = root;
        }

        public override string ToString()
        {
            return Traverse(root);
        }

        /// <summary>Prints a node as SQL: each text once, children in order, nodes marked "NOT USED" left out.</summary>
        public static string Traverse(TreeNode node)
        {
            StringBuilder sb = new StringBuilder();
            TreeNode last = null;
            Print(node, sb, ref last);
            return sb.ToString();
        }

        static void Print(TreeNode node, StringBuilder sb, ref TreeNode last)
        {
            if (node.NodeInfo == "NOT USED")
                return;

            string text = node.NodeValue.Trim();
            if (text.Length > 0)
            {
                bool glued = text.StartsWith(",") || text.StartsWith(")") || node.NodeType == Tokens.oj ||
                             (sb.Length > 0 && sb[sb.Length - 1] == '(') ||
                             (text.StartsWith("(") && last != null && last.NodeType == Tokens.funcname);
                if (sb.Length > 0 && !glued)
                    sb.Append(' ');
                sb.Append(text);
                last = node;
            }

            foreach (TreeNode child in node.children)
                Print(child, sb, ref last);
        }

        TreeNode Search(TreeNode start, System.Predicate<TreeNode> match, bool reverse)
        {
            Queue<TreeNode> queue = new Queue<TreeNode>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                TreeNode node = queue.Dequeue();
                if (match(node))
                    return node;
                for (int i = 0; i < node.children.Count; i++)
                    queue.Enqueue(node.children[reverse ? node.children.Count - 1 - i : i]);
            }
            return null;
        }

        public TreeNode FindNode(TreeNode start, string value)
        {
            return Search(start, n => n.NodeValue == value, false);
        }

        public TreeNode FindNode(TreeNode start, Tokens type)
        {
            return Search(start, n => n.NodeType == type, false);
        }

        /// <summary>The first node whose info holds the text at the given position (0: starts with it).</summary>
        public TreeNode FindNode(TreeNode start, string info, int position)
        {
            return Search(start, n => n.NodeInfo.IndexOf(info) == position, false);
        }

        /// <summary>Whether the node is the start node or below it.</summary>
        public bool FindNode(TreeNode start, TreeNode node)
        {
            return Search(start, n => n == node, false) != null;
        }

        /// <summary>Like FindNode, but each level is searched from its last node to its first.</summary>
        public TreeNode FindNodeReverse(TreeNode start, Tokens type)
        {
            return Search(start, n => n.NodeType == type, true);
        }

        public TreeNode FindParent(TreeNode start, TreeNode node)
        {
            return Search(start, n => n.children.Contains(node), false);
        }

        /// <summary>The nearest node of the given type above the node.</summary>
        public TreeNode FindParent(TreeNode start, TreeNode node, Tokens type)
        {
            TreeNode parent = FindParent(start, node);
            while (parent != null && parent.NodeType != type)
                parent = parent == start ? null : FindParent(start, parent);
            return parent;
        }

        /// <summary>Adds every node of the type (start included) to found, and returns how many there were.</summary>
        public int FindAll(TreeNode start, Tokens type, ref TreeNodeCollection found)
        {
            int count = start.NodeType == type ? 1 : 0;
            if (count == 1)
                found.Add(start);
            foreach (TreeNode child in start.children)
                count += FindAll(child, type, ref found);
            return count;
        }

        public int FindAll(TreeNode start, Tokens type)
        {
            TreeNodeCollection found = new TreeNodeCollection();
            return FindAll(start, type, ref found);
        }

        public TreeNode PreviousNode(TreeNode start, TreeNode node)
        {
            return Sibling(start, node, -1);
        }

        public TreeNode NextNode(TreeNode start, TreeNode node)
        {
            return Sibling(start, node, 1);
        }

        TreeNode Sibling(TreeNode start, TreeNode node, int offset)
        {
            TreeNode parent = FindParent(start, node);
            if (parent == null)
                return null;
            int index = parent.children.IndexOf(node) + offset;
            return index >= 0 && index < parent.children.Count ? parent.children[index] : null;
        }

        public void RemoveNode(TreeNode node)
        {
            TreeNode parent = FindParent(root, node);
            if (parent != null)
                parent.RemoveChild(node);
        }
    }
}
