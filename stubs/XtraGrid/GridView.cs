// Stand-in: a small working replacement of the third-party XtraGrid grid, in its namespaces,
// with only the members the panel uses. This file: the views, their options and events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode
    {
        Default,
        Never
    }

    /// <summary>
    /// Passed to CustomDrawCell before a data cell is painted; the cell is painted with Appearance
    /// as the handlers leave it.
    /// </summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        private int mRowHandle;
        private GridColumn mColumn;
        private AppearanceObject mAppearance;

        public RowCellCustomDrawEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
        {
            mRowHandle = rowHandle;
            mColumn = column;
            mAppearance = appearance;
        }

        public int RowHandle
        {
            get { return mRowHandle; }
        }

        public GridColumn Column
        {
            get { return mColumn; }
        }

        public AppearanceObject Appearance
        {
            get { return mAppearance; }
        }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>
    /// A view of a GridControl. Ending its initialization lays out its grid control again.
    /// </summary>
    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public GridControl GridControl { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
            if (GridControl != null)
            {
                GridControl.RefreshGrid();
            }
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public class GridOptionsBehavior
    {
        public bool ImmediateUpdateRowPosition { get; set; }
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; }
        public bool AllowColumnResizing { get; set; }
        public bool AllowFilter { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowSort { get; set; }
    }

    public class GridOptionsMenu
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
        public bool EnableGroupPanelMenu { get; set; }
    }

    public class GridOptionsSelection
    {
        public bool EnableAppearanceHideSelection { get; set; }
    }

    /// <summary>
    /// ShowColumnHeaders and ShowIndicator (the row header) take effect; the rest is only kept.
    /// </summary>
    public class GridOptionsView
    {
        public GridOptionsView()
        {
            ShowColumnHeaders = true;
            ShowIndicator = true;
        }

        public bool ShowColumnHeaders { get; set; }
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowGroupPanel { get; set; }
        public bool ShowIndicator { get; set; }
    }

    /// <summary>
    /// A table of rows and columns. A row handle is the row's index in the data source.
    /// ShowingEditor is raised before an edit starts, CustomDrawCell before each data cell is
    /// painted.
    /// </summary>
    public class GridView : BaseView
    {
        private List<GridColumn> mColumns = new List<GridColumn>();
        private GridOptionsBehavior mOptionsBehavior = new GridOptionsBehavior();
        private GridOptionsCustomization mOptionsCustomization = new GridOptionsCustomization();
        private GridOptionsMenu mOptionsMenu = new GridOptionsMenu();
        private GridOptionsSelection mOptionsSelection = new GridOptionsSelection();
        private GridOptionsView mOptionsView = new GridOptionsView();

        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event CancelEventHandler ShowingEditor;

        #region Properties
        public List<GridColumn> Columns
        {
            get { return mColumns; }
        }

        public GridOptionsBehavior OptionsBehavior
        {
            get { return mOptionsBehavior; }
        }

        public GridOptionsCustomization OptionsCustomization
        {
            get { return mOptionsCustomization; }
        }

        public GridOptionsMenu OptionsMenu
        {
            get { return mOptionsMenu; }
        }

        public GridOptionsSelection OptionsSelection
        {
            get { return mOptionsSelection; }
        }

        public GridOptionsView OptionsView
        {
            get { return mOptionsView; }
        }

        public string PaintStyleName { get; set; }

        /// <summary>
        /// The column of the current cell, or null if there is none.
        /// </summary>
        public GridColumn FocusedColumn
        {
            get
            {
                DataGridViewCell cell = Grid.CurrentCell;
                return (cell == null) ? null : mColumns[cell.ColumnIndex];
            }
            set
            {
                int row = (Grid.CurrentCell == null) ? 0 : Grid.CurrentCell.RowIndex;
                Grid.CurrentCell = Grid.Rows[row].Cells[mColumns.IndexOf(value)];
            }
        }

        /// <summary>
        /// The row of the current cell, or int.MinValue if there is none.
        /// </summary>
        public int FocusedRowHandle
        {
            get
            {
                DataGridViewCell cell = Grid.CurrentCell;
                return (cell == null) ? int.MinValue : cell.RowIndex;
            }
            set
            {
                int column = (Grid.CurrentCell == null) ? FirstVisibleColumn() : Grid.CurrentCell.ColumnIndex;
                Grid.CurrentCell = Grid.Rows[value].Cells[column];
            }
        }

        /// <summary>
        /// The number of rows shown.
        /// </summary>
        public int RowCount
        {
            get { return Grid.Rows.Count; }
        }

        /// <summary>
        /// True while the current cell's editor is open.
        /// </summary>
        public bool IsEditing
        {
            get { return Grid.IsCurrentCellInEditMode; }
        }

        /// <summary>
        /// The text in the open editor.
        /// </summary>
        public object EditingValue
        {
            get { return Grid.EditingControl.Text; }
            set { Grid.EditingControl.Text = Convert.ToString(value); }
        }

        private DataGridView Grid
        {
            get { return GridControl.Grid; }
        }
        #endregion

        public int GetDataSourceRowIndex(int rowHandle)
        {
            return rowHandle;
        }

        /// <summary>
        /// The text shown in a cell.
        /// </summary>
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            return Convert.ToString(Grid.Rows[rowHandle].Cells[mColumns.IndexOf(column)].FormattedValue);
        }

        /// <summary>
        /// Opens the editor of the focused cell, unless its column is read-only or a ShowingEditor
        /// handler cancels.
        /// </summary>
        public void ShowEditor()
        {
            Grid.BeginEdit(true);
        }

        /// <summary>
        /// Writes the editor's value to the row's item and closes the editor.
        /// </summary>
        public void CloseEditor()
        {
            Grid.EndEdit();
        }

        internal object GetCellValue(object item, int columnIndex)
        {
            PropertyDescriptor property = FindProperty(item, columnIndex);
            return (property == null) ? null : property.GetValue(item);
        }

        internal void SetCellValue(object item, int columnIndex, object value)
        {
            PropertyDescriptor property = FindProperty(item, columnIndex);
            if (property != null)
            {
                property.SetValue(item, value);
            }
        }

        private PropertyDescriptor FindProperty(object item, int columnIndex)
        {
            return TypeDescriptor.GetProperties(item).Find(mColumns[columnIndex].FieldName, false);
        }

        internal void BuildColumns(DataGridView grid)
        {
            foreach (GridColumn column in mColumns)
            {
                DataGridViewTextBoxColumn gridColumn = new DataGridViewTextBoxColumn();
                gridColumn.Name = column.Name;
                gridColumn.HeaderText = column.Caption;
                gridColumn.Visible = column.Visible;
                gridColumn.ReadOnly = !column.OptionsColumn.AllowEdit || column.OptionsColumn.ReadOnly;
                if (column.OptionsColumn.FixedWidth)
                {
                    gridColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                    gridColumn.Width = column.Width;
                }
                else
                {
                    gridColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                grid.Columns.Add(gridColumn);
            }
            grid.ColumnHeadersVisible = mOptionsView.ShowColumnHeaders;
            grid.RowHeadersVisible = mOptionsView.ShowIndicator;
        }

        internal void RaiseShowingEditor(DataGridViewCellCancelEventArgs e)
        {
            CancelEventArgs args = new CancelEventArgs();
            if (ShowingEditor != null)
            {
                ShowingEditor(this, args);
            }
            e.Cancel = args.Cancel;
        }

        /// <summary>
        /// Lets the CustomDrawCell handlers set the cell's appearance, then paints the cell's
        /// background and its text with that appearance.
        /// </summary>
        internal void PaintCell(DataGridViewCellPaintingEventArgs e)
        {
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            AppearanceObject appearance = new AppearanceObject();
            appearance.ForeColor = selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor;
            if (CustomDrawCell != null)
            {
                CustomDrawCell(this, new RowCellCustomDrawEventArgs(e.RowIndex, mColumns[e.ColumnIndex], appearance));
            }

            e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.SelectionBackground | DataGridViewPaintParts.Border);
            // No SingleLine: under Mono it turns the ellipsis off.
            TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix;
            if (appearance.TextOptions.Trimming == Trimming.EllipsisPath)
            {
                flags |= TextFormatFlags.PathEllipsis;
            }
            else
            {
                flags |= TextFormatFlags.EndEllipsis;
            }
            Rectangle bounds = new Rectangle(e.CellBounds.X + 2, e.CellBounds.Y, e.CellBounds.Width - 4, e.CellBounds.Height - 1);
            TextRenderer.DrawText(e.Graphics, Convert.ToString(e.FormattedValue), e.CellStyle.Font, bounds, appearance.ForeColor, flags);
            e.Handled = true;
        }

        private int FirstVisibleColumn()
        {
            for (int i = 0; i < mColumns.Count; i++)
            {
                if (mColumns[i].Visible)
                {
                    return i;
                }
            }
            return 0;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>
    /// Layout information of a GridView. Empty: it is here so that this namespace, which a caller
    /// imports, exists.
    /// </summary>
    public class GridViewInfo
    {
    }
}
