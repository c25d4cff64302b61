/*
 * A database node in the tree. It can be moved or added to a channel, replaced by another file,
 * closed or unmapped from a channel, and each of these reports success.
 */
using System.Windows.Forms;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IDatabaseItem : IPresentableObject
    {
        IDatabase Database { get; }

        IChannelItem Channel { get; }

        bool Move2Channel(IChannelItem channel);

        bool Add2Channel(IChannelItem channel);

        bool ReplaceDatabase(string filePath);

        bool CloseDatabase(bool fireNotification);

        bool RemoveChannelMapping(IChannelItem ch, bool fireNotification);
    }
}
