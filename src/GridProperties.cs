/*
 * Rows for the detail grid of a database node; each row supplies a label, a value, whether the row
 * can be edited and a presenter that styles its cell. DatabaseProperty and
 * DatabaseFilePathProperty are fixed rows that cannot be edited, and their setters discard input.
 * DatabaseAliasProperty renames the owning database and keeps the new text only when Rename
 * succeeds. Presenters draw disabled rows in gray, and the file path presenter also shortens long
 * paths with a path-style ellipsis.
 */
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.Utils;
using System.Drawing;

namespace Vector.CANalyzer.AssignDB
{
    /// <summary>
    /// Read-only name/value row.
    /// </summary>
    internal class DatabaseProperty : IGridProperty
    {
        private string mName;
        private string mValue;

        public DatabaseProperty(string name, string value)
        {
            mName = name;
            mValue = value;
        }

        #region IGridProperty members

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
            // Ignores the value, so an edit in the grid never changes the row.
            set
            {
            }
        }
        /// <summary>
        /// Always false, so XtraGridPropertyPresenter draws the value gray.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A new presenter is created on each get.
        /// </summary>
        public IXtraGridPropertyPresenter Presenter
        {
            get
            {
                return (new XtraGridPropertyPresenter());
            }
        }
        #endregion
    }

    /// <summary>
    /// Read-only row for a file path; differs from DatabaseProperty only in its presenter.
    /// </summary>
    internal class DatabaseFilePathProperty : IGridProperty
    {
        private string mName;
        private string mValue;

        public DatabaseFilePathProperty(string name, string value)
        {
            mName = name;
            mValue = value;
        }

        #region IGridProperty members

        public string Name
        {
            get
            {
                return mName;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
            // Ignores the value, like DatabaseProperty.
            set
            {
            }
        }
        public bool Enabled
        {
            get
            {
                return false;
            }
        }

        public IXtraGridPropertyPresenter Presenter
        {
            get
            {
                // Adds path ellipsis trimming on top of the gray style for disabled rows.
                return (new XtraGridFilePathPresenter());
            }
        }
        #endregion
    }


    /// <summary>
    /// Editable row for the database name, unless it was created read-only.
    /// </summary>
    internal class DatabaseAliasProperty : IGridProperty
    {
        private string mName;
        private string mValue;
        private IDatabaseItem mOwner;
        private AssignDatabaseModel mModel;
        private bool mReadOnly;

        public DatabaseAliasProperty(AssignDatabaseModel model, IDatabaseItem owner, string propName, bool readOnly)
        {
            mName = propName;
            // The name is captured once, so a rename done elsewhere is not shown until the row is
            // rebuilt.
            mValue = owner.Database.Name;
            mOwner = owner;
            mModel = model;
            mReadOnly = readOnly;
        }

        #region IGridProperty members
        public string Name
        {
            get
            {
                return mName;
            }
        }

        public string Value
        {
            get
            {
                return mValue;
            }
            // Read-only rows ignore the value; if Rename fails, the old name stays shown.
            set
            {
                if (Enabled)
                {
                    if (mOwner.Database.Rename(value))
                    {
                        mValue = value;
                    }
                }
            }
        }

        public bool Enabled
        {
            get
            {
                return !mReadOnly;
            }
        }

        public IXtraGridPropertyPresenter Presenter
        {
            get
            {
                return (new XtraGridPropertyPresenter());
            }
        }
        #endregion

    }


    /// <summary>
    /// Changes only the color of disabled values; enabled values keep the grid's default look.
    /// </summary>
    internal class XtraGridPropertyPresenter : IXtraGridPropertyPresenter
    {
        public virtual void DrawPropertyValue(IGridProperty prop, RowCellCustomDrawEventArgs e)
        {
            if (!prop.Enabled)
            {
                e.Appearance.ForeColor = Color.Gray;
            }
        }
    }

    internal class XtraGridFilePathPresenter : XtraGridPropertyPresenter
    {
        public override void DrawPropertyValue(IGridProperty prop, RowCellCustomDrawEventArgs e)
        {
            // Trimming is set before the base call, so a disabled path is both shortened and gray.
            e.Appearance.TextOptions.Trimming = Trimming.EllipsisPath;
            base.DrawPropertyValue(prop, e);
        }
    }
}
