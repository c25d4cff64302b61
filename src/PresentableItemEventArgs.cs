using System;

using Vector.CANalyzer.Database;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// The presentable item event args
    /// </summary>
    class PresentableItemEventArgs : EventArgs
    {
        private IPresentableObject mItem;

        /// <summary>
        /// Initializes a new instance of the <c>PresentableItemEventArgs</c> class.
        /// </summary>
        public PresentableItemEventArgs(IPresentableObject item)
        {
            mItem = item;
        }

        /// <summary>
        /// The presentable item
        /// </summary>
        public IPresentableObject Item
        {
            get { return mItem; }
        }
    }
}
