/*
 * Opens a database file, optionally fixed to a bus type and channel, and reports success.
 */
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IDBLoader
    {
        bool OpenDatabase(string fileName, BusType bt, int channel);

        bool OpenDatabase(string fileName, BusType bt);

        bool OpenDatabase(string fileName);
    }
}
