/*
 * Contract for measuring items to a given column width and reporting their count.
 */
namespace CustomUIElements
{
    public interface IGridViewMeasuredAdapter
    {
        void MeasureItems(int iColumnWidth);

        int GetCount();
    }
}
