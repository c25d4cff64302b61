/*
 * Builds one Windows Forms menu item.
 */
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IMenuItemBuilder
    {
        ToolStripItem CreateMenuItem();
    }
}
