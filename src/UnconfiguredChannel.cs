using System.Drawing;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Represents an "unconfigured" channel view item in the assign DB panel. This object is a simple
    /// placeholder, associated with a BusItem, to display channels that have no respective physical
    /// channel attached (because the HW chassis is incomplete, or because the CANdb used in 
    /// the CANalyzer configuration defines more channels than configured in the HW chassis)
    /// </summary>
    class UnconfiguredChannel : Channel
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="number">channel number</param>
        /// <param name="b">the bus item to which it belongs</param>
        /// <param name="component">the component object</param>
        public UnconfiguredChannel(int number, IBusItem b, AssignDatabaseComponent component)
            : base(number, b, component)
        {
        }

        #region IPresentableObject Members

        /// <summary>
        /// Overrides only the look: gray text and a disabled icon. Drag, drop and commands are
        /// inherited unchanged from Channel.
        /// </summary>
        public override ITreeViewPresenter Presenter
        {
            get
            {
                // TEXT_CHANNEL_DISABLED is used as a format string with the channel number as {0}.
                string txt = string.Format(TextResources.TEXT_CHANNEL_DISABLED, this.ChannelNumber.ToString() );
                return new TreeViewItemPresenter(this, txt, DBConst.DISABLED_CHANNEL_PNG, "", Color.Gray);
            }
        }

        #endregion
    }
}
