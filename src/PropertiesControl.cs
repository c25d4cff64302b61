/*
 * Shows the properties of the model's selected item as name/value rows in a grid, and hides itself
 * when there is nothing to show. Init must be called with the component before anything else; it
 * subscribes to the model's selection changes and to the measurement init and end events.
 * Measurement init disables the control and measurement end enables it again. While the control is
 * disabled, the grid opens no editors, and a property whose Enabled flag is false cannot be edited
 * in the value column. Value cells are painted by each property's presenter, and Dispose
 * unsubscribes only if Init has run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    public partial class PropertiesControl : UserControl
    {
        /// <summary>
        /// Set by Init from the component and null until then, so the handlers and
        /// UnregisterEventHandler rely on Init having run.
        /// </summary>
        AssignDatabaseModel mModel;
        AssignDatabaseComponent mComponent;

        #region Properties
        internal AssignDatabaseModel Model
        {
            get { return mModel; }
            private set { mModel = value; }
        }
        #endregion

        public PropertiesControl()
        {
            InitializeComponent();
        }

        internal void Init(AssignDatabaseComponent component)
        {
            mComponent = component;
            Model = mComponent.Model;

            Model.OnSelectionChanged += new AssignDatabaseModel.ItemChangedEventHandler(Model_OnSelectionChanged);
            component.OnMeasurementInit += new AssignDatabaseComponent.EventHandler(component_OnMeasurementInit);
            component.OnMeasurementEnd += new AssignDatabaseComponent.EventHandler(component_OnMeasurementEnd);
        }

        /// <summary>
        /// Removes the handlers that Init added; new delegates for the same target and method
        /// compare equal, so the removal matches.
        /// </summary>
        private void UnregisterEventHandler()
        {
            Model.OnSelectionChanged -= new AssignDatabaseModel.ItemChangedEventHandler(Model_OnSelectionChanged);
            mComponent.OnMeasurementInit -= new AssignDatabaseComponent.EventHandler(component_OnMeasurementInit);
            mComponent.OnMeasurementEnd -= new AssignDatabaseComponent.EventHandler(component_OnMeasurementEnd);
        }

        private void component_OnMeasurementEnd(object sender, EventArgs e)
        {
            this.Enabled = true;
        }

        /// <summary>
        /// Disabling the whole control also makes mGridView_ShowingEditor cancel every edit until
        /// measurement end.
        /// </summary>
        private void component_OnMeasurementInit(object sender, EventArgs e)
        {
            this.Enabled = false;
        }

        /// <summary>
        /// The selected item fills a fresh list through GetDetailViewProperties. A null item or an
        /// empty list only hides the control and leaves the previous rows in the binding source.
        /// </summary>
        private void Model_OnSelectionChanged(object sender, PresentableItemEventArgs e)
        {
            IPresentableObject item = e.Item;
            if (item == null)
            {
                this.Visible = false;
                return;
            }

            List<IGridProperty> propertyList = new List<IGridProperty>();
            item.GetDetailViewProperties(propertyList);

            if (propertyList.Count == 0)
            {
                this.Visible = false;
                return;
            }

            // Update the Detail view items
            this.Visible = true;
            // Clearing first stops rows from an earlier selection from mixing with the new item's
            // rows.
            mPropertyBindingSource.Clear();
            foreach (IGridProperty property in propertyList)
            {
                mPropertyBindingSource.Add(property);
            }
        }

        private void mGridView_ShowingEditor(object sender, CancelEventArgs e)
        {
            // Prevent end user from changing values indifferent palces
            if (this.Enabled == false)
            {
                e.Cancel = true;
                return;
            }
            // Enable depending items
            if (mGridView.FocusedColumn.Name == "colValue")
            {
                // FocusedRowHandle is a view row handle; GetDataSourceRowIndex maps it to the
                // binding-source index that the indexer expects.
                IGridProperty property = mPropertyBindingSource[mGridView.GetDataSourceRowIndex(mGridView.FocusedRowHandle)] as IGridProperty;
                if (property != null && (property.Enabled == false))
                {
                    e.Cancel = true;
                }
            }
        }

        private void mGridView_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            if (e.Column.Name == "colValue")
            {
                // The drawn row's handle is mapped the same way, and the property's presenter
                // paints the cell from the event args.
                IGridProperty property = mPropertyBindingSource[mGridView.GetDataSourceRowIndex(e.RowHandle)] as IGridProperty;
                if (property != null)
                {
                    property.Presenter.DrawPropertyValue(property, e);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Handlers are unregistered only when components exist, which InitializeComponent
            // always creates, and when Init registered them.
            if (disposing && (components != null))
            {
                if (mComponent != null) UnregisterEventHandler();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
