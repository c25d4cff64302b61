// Stand-in: a small working replacement of the third-party XtraGrid grid, in its namespaces,
// with only the members the panel uses. This file: the appearance a custom-draw handler sets.
using System.Drawing;

namespace DevExpress.Utils
{
    /// <summary>
    /// How text that does not fit its cell is cut.
    /// </summary>
    public enum Trimming
    {
        /// <summary>Cut at the end with an ellipsis.</summary>
        Default,
        /// <summary>Cut in the middle of a path, keeping its start and file name.</summary>
        EllipsisPath
    }

    /// <summary>
    /// Text layout options of an appearance.
    /// </summary>
    public class TextOptions
    {
        public Trimming Trimming { get; set; }
    }

    /// <summary>
    /// Colours and text options used to paint one cell.
    /// </summary>
    public class AppearanceObject
    {
        private TextOptions mTextOptions = new TextOptions();

        public Color ForeColor { get; set; }

        public TextOptions TextOptions
        {
            get { return mTextOptions; }
        }
    }
}
