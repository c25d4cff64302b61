/*
 * Defines the contract shared by all tree nodes. The enum tags the four node kinds. The interface
 * covers context commands, the default action, detail-grid properties, and drag and drop of items
 * or files, where each drop action has a matching validity check.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.AssignDB
{
    internal enum PresentableObjectType { RootItem, ChannelItem, BusItem, DatabaseItem };

    internal interface IPresentableObject
    {
        PresentableObjectType ObjectType { get; }

        ITreeViewPresenter Presenter { get; }

        bool GetCommands(List<IMenuCommand> commands);

        void ProcessDefaultCommand();

        void GetDetailViewProperties(List<IGridProperty> propList);

        /// <summary>
        /// The effect is passed by ref so the implementation can set which drag effect is allowed.
        /// </summary>
        bool SupportsDrag(ref DragDropEffects effect);

        bool IsValidDropTarget(IPresentableObject draggedItem);

        bool IsValidFileDropTarget(string filePath);

        bool MoveItem(IPresentableObject draggedItem);

        bool AddItem(IPresentableObject draggedItem);

        bool DropFile(string filePath);
    }
}
