// Stand-in for Windows behaviour that Mono's WinForms lacks: on F1, Windows sends WM_HELP to the
// focused control and, while no handler takes it, on to its parents, so a control's
// HelpRequested handler also serves its children. Mono raises HelpRequested on the focused
// control alone; this hands an unhandled request on to the parent, as Windows does.
using System.Reflection;
using System.Windows.Forms;

namespace Stubs
{
    public static class HelpRequests
    {
        private static readonly MethodInfo OnHelpRequested = typeof(Control).GetMethod("OnHelpRequested", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Hands the help requests of every control below root on to its parent.
        /// </summary>
        public static void Bubble(Control root)
        {
            foreach (Control child in root.Controls)
            {
                child.HelpRequested += Child_HelpRequested;
                Bubble(child);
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
    }
}
