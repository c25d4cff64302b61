/*
 * Draws a property's value into an XtraGrid cell using the grid's cell custom-draw arguments.
 */
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using System.Windows.Forms;

namespace Vector.CANalyzer.AssignDB
{
    internal interface IXtraGridPropertyPresenter
    { 
        void DrawPropertyValue(IGridProperty prop, RowCellCustomDrawEventArgs e);
    }
}
