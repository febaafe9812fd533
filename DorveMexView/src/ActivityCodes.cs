namespace DorveMexView
{
    /// <summary>
    /// Request codes of the activities that FragControls starts through its parent. The results
    /// arrive at MainFragControls.OnActivityResult, which refreshes the list for these two codes.
    /// </summary>
    public enum ActivityCodes
    {
        EditReportControl = MainFragControls.REQUEST_ADDCUSTOMCONTROL,
        AddObservation = MainFragControls.REQUEST_ADDOBSERVATION
    }
}
