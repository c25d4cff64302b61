/*
 * Draws the value part of a tree node.
 */
using System.Windows.Forms;
namespace Vector.CANalyzer.AssignDB
{
    internal interface ITreeViewPresenter
    {
        void DrawPropertyValue(TreeNode node);
    }
}
