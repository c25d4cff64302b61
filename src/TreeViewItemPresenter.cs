using System.Windows.Forms;
using System.Drawing;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Represents a general tree view item
    /// </summary>
    class TreeViewItemPresenter : ITreeViewPresenter
    {
        private object mTag;
        private string mText;
        private string mImageKey;
        private string mToolTip;
        private Color mForeColor;

        /// <summary>
        /// Without a foreColor argument mForeColor stays default(Color), the empty color, so
        /// unselected nodes keep whatever ForeColor the node already had or the tree's default.
        /// </summary>
        public TreeViewItemPresenter(object tag, string text, string imageKey, string toolTip)
        {
            mTag = tag;
            mText = text;
            mImageKey = imageKey;
            mToolTip = toolTip;
        }

        /// <summary>
        /// Constructor.
        /// Creates a tree node with a specific foreground color.
        /// </summary>
        /// <param name="tag">tag object of the node</param>
        /// <param name="text">text of the node</param>
        /// <param name="imageKey">image key to be shown</param>
        /// <param name="toolTip">tool tip text</param>
        /// <param name="foreColor">foreground color</param>
        public TreeViewItemPresenter(object tag, string text, string imageKey, string toolTip, Color foreColor)
        {
            mTag = tag;
            mText = text;
            mImageKey = imageKey;
            mToolTip = toolTip;
            mForeColor = foreColor;
        }

        #region ITreeViewPresenter Members

        /// <summary>
        /// Method called to draw the tree node, for which this object is the presenter 
        /// </summary>
        /// <param name="node">node for which this presenter should draw</param>
        public virtual void DrawPropertyValue(TreeNode node)
        {
            // Every field is pushed onto the node on each draw, so one TreeNode can be reused for
            // a different presenter.
            node.Tag = mTag;
            node.Text = mText;
            node.ImageKey = mImageKey;
            node.SelectedImageKey = mImageKey;
            // The same key is used for normal, selected and state images so the icon does not
            // change when the node is selected.
            node.StateImageKey = mImageKey;

            // Selected nodes are forced to white text so they stay readable on the selection
            // highlight, whatever color was requested.
            if (node.IsSelected)
            {
                node.ForeColor = Color.White;
            }
            else
            {
                node.ForeColor = mForeColor;
            }
        }

        #endregion
    }
}
