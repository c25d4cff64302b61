// Stand-in for Windows behaviour that Mono's WinForms lacks, used by the host program:
// - On F1, Windows sends WM_HELP to the focused control and, while no handler takes it, on to
//   its parents, so a control's HelpRequested handler also serves its children. Mono raises
//   HelpRequested on the focused control alone; an unhandled request is handed on to the parent.
// - On a right click, Windows raises a tree view's NodeMouseClick first and then shows the
//   node's ContextMenuStrip, so a menu set in NodeMouseClick shows at once. Mono shows the menu
//   before NodeMouseClick; the node's menu is shown after NodeMouseClick instead.
using System.Reflection;
using System.Windows.Forms;

namespace Stubs
{
    public static class WindowsBehaviour
    {
        private static readonly MethodInfo OnHelpRequested = typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Gives every control below root the Windows behaviour above.
        /// </summary>
        public static void Apply(Control root)
        {
            foreach (Control child in root.Controls)
            {
                child.HelpRequested += Child_HelpRequested;
                TreeView tree = child as TreeView;
                if (tree != null)
                {
                    tree.MouseDown += Tree_MouseDown;
                    tree.NodeMouseClick += Tree_NodeMouseClick;
                }
                Apply(child);
            }
        }

        private static void Child_HelpRequested(object sender, HelpEventArgs e)
        {
            Control parent = ((Control)sender).Parent;
            if (!e.Handled && parent != null)
            {
                OnHelpRequested.Invoke(parent, new object[] { e });
            }
        }

        private static void Tree_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode node = ((TreeView)sender).GetNodeAt(e.Location);
            if (e.Button == MouseButtons.Right && node != null)
            {
                node.ContextMenuStrip = null;
            }
        }

        private static void Tree_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right && e.Node.ContextMenuStrip != null)
            {
                e.Node.ContextMenuStrip.Show((TreeView)sender, e.Location);
            }
        }
    }
}
