/*
 * Turns command objects into WinForms context menus: each command supplies a builder, and the
 * builder creates the matching ToolStripItem. Normal and checkable items wire Click to the
 * command's Execute, while the separator command yields a ToolStripSeparator with nothing to run.
 */
using System;
using System.Collections.Generic;
using Vector.CANalyzer;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    static class MenuCommands
    {
        public static ContextMenuStrip CreateContextMenu(List<IMenuCommand> commands)
        {
            // An empty command list gives no menu, so callers must handle null.
            if (commands.Count == 0) return null;

            ContextMenuStrip contextMenu = new ContextMenuStrip();

            foreach (IMenuCommand cmd in commands)
            {
                IMenuItemBuilder builder = cmd.CreateMenuItemBuilder();
                ToolStripItem menuItem = builder.CreateMenuItem();
                contextMenu.Items.Add(menuItem);
            }

            return contextMenu;
        }

        public static IMenuCommand Separator
        {
            // Each read returns a new separator command.
            get { return new MenuSeparator(); }
        }
    }


    class MenuSeparatorBuilder : IMenuItemBuilder
    {
        public ToolStripItem CreateMenuItem()
        {
            return new ToolStripSeparator();
        }
    }

    class MenuItemBuilder : IMenuItemBuilder
    {
        IMenuCommand mCommand;

        public MenuItemBuilder(IMenuCommand cmd)
        {
            mCommand = cmd;
        }
        public ToolStripItem CreateMenuItem()
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem();
            menuItem.Click += new EventHandler(mCommand.Execute);
            menuItem.Text = mCommand.Name;
            // Name and Enabled are read once when the item is built, so later changes to the
            // command do not reach an existing menu item.
            menuItem.Enabled = mCommand.Enabled;
            return menuItem;
        }
    }

    class CheckedMenuItemBuilder : IMenuItemBuilder
    {
        IMenuCommand mCommand;
        CheckState mState;
        public CheckedMenuItemBuilder(IMenuCommand cmd, CheckState state)
        {
            mCommand = cmd;
            mState = state;
        }
        public ToolStripItem CreateMenuItem()
        {
            ToolStripMenuItem menuItem = new ToolStripMenuItem();
            // CheckOnClick lets the item toggle its own check state when clicked, starting from
            // the state passed to the constructor.
            menuItem.CheckOnClick = true;
            menuItem.CheckState = mState;
            menuItem.Click += new EventHandler(mCommand.Execute);
            menuItem.Text = mCommand.Name;
            menuItem.Enabled = mCommand.Enabled;
            return menuItem;
        }
    }

    class MenuSeparator : IMenuCommand
    {
        #region IMenuCommand Members

        /// <summary>
        /// The separator is never enabled and has no name, and its Execute does nothing.
        /// </summary>
        public bool Enabled
        {
            get { return false; }
        }

        public string Name
        {
            get { return ""; }
        }

        public IMenuItemBuilder CreateMenuItemBuilder()
        {
            return new MenuSeparatorBuilder();
        }

        #endregion

        #region ICommand Members

        public void Execute(Object sender, EventArgs e)
        {
        }

        #endregion
    }
}
