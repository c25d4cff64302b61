// Stand-in: a small working replacement of the third-party XtraGrid grid, in its namespaces,
// with only the members the panel uses. This file: the control, which hosts a DataGridView
// that does the painting and editing for its GridView.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Shows the rows of DataSource (a list, e.g. a BindingSource) as its MainView (a GridView)
    /// lays them out. Its only child is a DataGridView filling it, with one column per GridColumn
    /// and one row per list item. The DataGridView runs in virtual mode: each cell reads and
    /// writes the property named by its column's FieldName on the row's item, looked up on the
    /// item's own type (Mono's data binding would use the first item's type for all rows).
    /// </summary>
    public class GridControl : Control, ISupportInitialize
    {
        private DataGridView mGrid;
        private object mDataSource;
        private BaseView mMainView;
        private List<BaseView> mViewCollection = new List<BaseView>();
        private bool mInitializing;
        private bool mRowsChanged;

        public GridControl()
        {
            mGrid = new DataGridView();
            mGrid.Dock = DockStyle.Fill;
            mGrid.AutoGenerateColumns = false;
            mGrid.AllowUserToAddRows = false;
            mGrid.AllowUserToDeleteRows = false;
            mGrid.MultiSelect = false;
            mGrid.BackgroundColor = SystemColors.Window;
            mGrid.VirtualMode = true;
            mGrid.CellValueNeeded += new DataGridViewCellValueEventHandler(Grid_CellValueNeeded);
            mGrid.CellValuePushed += new DataGridViewCellValueEventHandler(Grid_CellValuePushed);
            mGrid.CellBeginEdit += new DataGridViewCellCancelEventHandler(Grid_CellBeginEdit);
            mGrid.CellEndEdit += new DataGridViewCellEventHandler(Grid_CellEndEdit);
            mGrid.CellPainting += new DataGridViewCellPaintingEventHandler(Grid_CellPainting);
            Controls.Add(mGrid);
        }

        #region Properties
        public object DataSource
        {
            get { return mDataSource; }
            set
            {
                IBindingList oldList = mDataSource as IBindingList;
                if (oldList != null)
                {
                    oldList.ListChanged -= new ListChangedEventHandler(List_ListChanged);
                }
                mDataSource = value;
                IBindingList newList = mDataSource as IBindingList;
                if (newList != null)
                {
                    newList.ListChanged += new ListChangedEventHandler(List_ListChanged);
                }
                RefreshGrid();
            }
        }

        public BaseView MainView
        {
            get { return mMainView; }
            set
            {
                mMainView = value;
                RefreshGrid();
            }
        }

        public List<BaseView> ViewCollection
        {
            get { return mViewCollection; }
        }

        internal DataGridView Grid
        {
            get { return mGrid; }
        }

        internal IList List
        {
            get { return mDataSource as IList; }
        }
        #endregion

        void ISupportInitialize.BeginInit()
        {
            mInitializing = true;
        }

        void ISupportInitialize.EndInit()
        {
            mInitializing = false;
            RefreshGrid();
        }

        /// <summary>
        /// Rebuilds the DataGridView's columns from the main view and shows DataSource's rows again.
        /// </summary>
        internal void RefreshGrid()
        {
            if (mInitializing)
            {
                return;
            }
            mGrid.RowCount = 0;
            mGrid.Columns.Clear();
            GridView view = mMainView as GridView;
            if (view != null)
            {
                view.BuildColumns(mGrid);
            }
            RefreshRows();
        }

        private void RefreshRows()
        {
            int count = (List == null || mGrid.Columns.Count == 0) ? 0 : List.Count;
            if (mGrid.RowCount != count)
            {
                mGrid.RowCount = count;
            }
            mGrid.Invalidate();
        }

        /// <summary>
        /// A list that changes while a cell is being edited (the edited value changed it) is shown
        /// again once the edit has ended.
        /// </summary>
        private void List_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (mGrid.IsCurrentCellInEditMode)
            {
                mRowsChanged = true;
            }
            else if (!mInitializing)
            {
                RefreshRows();
            }
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (mRowsChanged)
            {
                mRowsChanged = false;
                RefreshRows();
            }
        }

        private void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            GridView view = mMainView as GridView;
            if (view != null && e.RowIndex < List.Count)
            {
                e.Value = view.GetCellValue(List[e.RowIndex], e.ColumnIndex);
            }
        }

        private void Grid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            GridView view = mMainView as GridView;
            if (view != null)
            {
                view.SetCellValue(List[e.RowIndex], e.ColumnIndex, e.Value);
            }
        }

        private void Grid_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            GridView view = mMainView as GridView;
            if (view != null)
            {
                view.RaiseShowingEditor(e);
            }
        }

        private void Grid_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            GridView view = mMainView as GridView;
            if (view != null && e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                view.PaintCell(e);
            }
        }
    }
}
