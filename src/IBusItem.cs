/*
 * Describes a bus node in the tree: its bus type, the channels and databases under it, and how to
 * add or create channels.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IBusItem : IPresentableObject
    {
        string Name { get; }

        BusType NetworkType { get; }

        List<IChannelItem> GetChannels();

        List<IDatabaseItem> GetDatabases();

        void IncrementConfiguredChannels();
        IChannelItem CreateChannels(int channel);
    }
}
