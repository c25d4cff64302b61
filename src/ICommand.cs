/*
 * A command with an enabled state and a handler shaped like an event handler.
 */
using System;

namespace Vector.CANalyzer.AssignDB
{
    internal interface ICommand
    {
        bool Enabled { get; }
        void Execute(object sender, EventArgs e);
    }
}
