namespace DorveMexView
{
    /// <summary>
    /// TaskDetails.TaskStatus values with a meaning in the app, beyond 0 (pending) and 1
    /// (complete) that TaskDetails documents and 2 that the portal also sends.
    /// </summary>
    public static class TaskStatusMobile
    {
        /// <summary>
        /// The assessment has been returned by the assessment manager and is ready; the diary
        /// leaves such tasks off when they are chargeable.
        /// </summary>
        public const int lstAMRetReady = 3;
    }
}
