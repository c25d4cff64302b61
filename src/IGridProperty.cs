/*
 * Contract for one detail-grid row: label, editable value text, an editable flag and the presenter
 * that draws its cell.
 */
using DevExpress.XtraGrid.Views.Base;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IGridProperty
    {
        string Name { get; }
        string Value { get; set; }
        bool Enabled { get; }
        IXtraGridPropertyPresenter Presenter { get; }
    }
}
