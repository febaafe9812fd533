/*
 * Declares a callback telling an implementer that a filter has changed.
 */
using CalbeRel;

namespace DorveMexView
{
    public interface IFilteredObservationObserver
    {
        void FilterChanged();
    }
}
