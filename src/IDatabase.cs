/*
 * A loaded database: its current and original names, file path, bus type, manager type and channel
 * assignment. It can be renamed and lists the database items linked to it.
 */
using System.Collections.Generic;
using Vector.CANalyzer.Database;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IDatabase
    {
        string Name { get; }

        string OriginalName { get; }

        string FileName { get; }

        BusType NetworkType { get; }

        DBManagerType ManagerType { get; }

        ChannelMapping ChannelAssignment { get; }

        bool Rename(string newName);

        List<IDatabaseItem> LinkedDatabaseItems { get; }
    }
}
