/*
 * Names the database file formats; None is the zero default.
 */
namespace Vector.CANalyzer.AssignDB
{
    internal enum DataBaseFileType
    {
        None = 0,
        DBC,
        LDF,
        XML,
    }
}
