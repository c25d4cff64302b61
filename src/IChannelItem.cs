/*
 * Describes a channel node: its number, its parent bus and the databases assigned to it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IChannelItem : IPresentableObject
    {
        int ChannelNumber { get; }

        IBusItem Bus { get; }

        List<IDatabaseItem> GetDatabases();
    }
}
