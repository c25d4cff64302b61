// Stand-in: a small working replacement of the third-party XtraGrid grid, in its namespaces,
// with only the members the panel uses. This file: the grid column and its options.
using System.ComponentModel;

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// Per-column options. A column is edited only if AllowEdit is true and ReadOnly false;
    /// FixedWidth keeps Width, other columns share the rest of the grid's width.
    /// </summary>
    public class OptionsColumn
    {
        public OptionsColumn()
        {
            AllowEdit = true;
            AllowMove = true;
        }

        public bool AllowEdit { get; set; }
        public bool AllowMove { get; set; }
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
    }

    /// <summary>
    /// One column of a GridView, showing the data source property named by FieldName.
    /// </summary>
    public class GridColumn : Component
    {
        private OptionsColumn mOptionsColumn = new OptionsColumn();

        public GridColumn()
        {
            Visible = true;
            VisibleIndex = -1;
            Width = 75;
        }

        public string Name { get; set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; }

        public OptionsColumn OptionsColumn
        {
            get { return mOptionsColumn; }
        }
    }
}
