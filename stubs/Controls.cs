// Stand-in for the product's framework (Welririx), the host that loads the applets and can't be
// had here: the web controls that the view page places, the tree's nodes, the grid, and the
// commands that the applets send to the client, each readable when printed.
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;

namespace Welririx.UI.Web.Controls
{
    public class Page : System.Web.UI.Page
    {
        public string HeaderTitle { get; set; }
    }

    public class NavigationBar : WebControl
    {
    }

    public class Tree : WebControl
    {
    }

    public class GroupBox : Panel
    {
    }

    public class Splitter : WebControl
    {
    }

    public class UserControlContainer : Panel
    {
    }

    public class TreeNodeWeb
    {
        public TreeNodeWeb(string id, string displayText)
        {
            Id = id;
            DisplayText = displayText;
            Children = new List<TreeNodeWeb>();
        }

        public string Id { get; private set; }
        public string DisplayText { get; private set; }
        public string IconUrl { get; set; }
        public bool IsSortedByText { get; set; }
        public List<TreeNodeWeb> Children { get; private set; }

        /// <summary>
        /// The text, the ID, and the children, ordered by text where IsSortedByText is set.
        /// </summary>
        public override string ToString()
        {
            IEnumerable<TreeNodeWeb> children = IsSortedByText ? Children.OrderBy(child => child.DisplayText) : (IEnumerable<TreeNodeWeb>)Children;
            return DisplayText + " (" + Id + ")" + (Children.Count == 0 ? "" : " [" + string.Join(", ", children) + "]");
        }
    }

    /// <summary>
    /// What the client posts for a tree: the node that the user acted on.
    /// </summary>
    public class TreeSelectionState
    {
        public string ActionNodeId { get; set; }
    }

    public class Grid
    {
        private readonly string id;

        public Grid(string id, string onDoubleClickRuleId)
        {
            this.id = id;
            OnDoubleClickRuleId = onDoubleClickRuleId;
            Rows = new List<DataRow>();
        }

        public string OnDoubleClickRuleId { get; set; }
        public List<DataRow> Rows { get; set; }

        public override string ToString()
        {
            return "Grid " + id + " (double-click rule: " + (OnDoubleClickRuleId ?? "none") + ") rows: "
                + string.Join("; ", Rows.Select(row => string.Join(" ", row.ItemArray)));
        }
    }

    /// <summary>
    /// A command for the client, printed as its name and its parts.
    /// </summary>
    public abstract class Command
    {
        private readonly string text;

        protected Command(params object[] parts)
        {
            text = GetType().Name + " " + string.Join(" ", parts);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class CmdAddRootTreeNode : Command
    {
        public CmdAddRootTreeNode(string treeId, TreeNodeWeb node) : base(treeId, node)
        {
        }
    }

    public class CmdTreeReplaceNode : Command
    {
        public CmdTreeReplaceNode(string treeId, string nodeId, TreeNodeWeb node) : base(treeId, nodeId, node)
        {
        }
    }

    public class CmdResetNode : Command
    {
        public CmdResetNode(string treeId, string nodeId) : base(treeId, nodeId)
        {
        }
    }

    public class CmdNoMoreTreeNodes : Command
    {
        public CmdNoMoreTreeNodes(string treeId, string nodeId) : base(treeId, nodeId)
        {
        }
    }

    public class CmdAddTreeNode : Command
    {
        public CmdAddTreeNode(string treeId, string parentId, TreeNodeWeb node) : base(treeId, parentId, node)
        {
        }
    }

    public class CmdSetInternalButtonDisabled : Command
    {
        public CmdSetInternalButtonDisabled(string buttonId, bool disabled) : base(buttonId, disabled)
        {
        }
    }
}
