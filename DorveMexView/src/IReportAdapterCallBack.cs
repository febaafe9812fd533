/*
 * Declares a callback that receives the ReportObservation whose report button was pressed.
 */
using CalbeRel;

namespace DorveMexView
{
    public interface IReportAdapterCallBack
    {
        void ReportButtonPressed(ReportObservation observation);
    }
}
