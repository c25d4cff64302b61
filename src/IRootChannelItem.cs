/*
 * The tree root: it lists the bus nodes and finds one by bus type.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IRootChannelItem : IPresentableObject
    {
        string Name { get; }
        List<IBusItem> GetBuses();
        IBusItem GetBus(BusType busType);
    }
}
