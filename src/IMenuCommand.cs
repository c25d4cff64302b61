/*
 * A command that also has a name and can build its own menu item.
 */
namespace Vector.CANalyzer.AssignDB
{
    internal interface IMenuCommand : ICommand
    {
        string Name { get; }

        IMenuItemBuilder CreateMenuItemBuilder();        
    }
}
