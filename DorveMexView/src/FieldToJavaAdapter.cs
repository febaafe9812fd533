using CalbeRel;

namespace DorveMexView
{
    /// <summary>
    /// Carries a ReportField as a view's Tag, which must be a Java object, so that an event
    /// handler can find the field its view was built for.
    /// </summary>
    class FieldToJavaAdapter : Java.Lang.Object
    {
        public FieldToJavaAdapter(ReportField reportField)
        {
            ReportField = reportField;
        }

        public ReportField ReportField { get; }
    }
}
