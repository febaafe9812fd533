namespace DorveMexView.Enumerations
{
    /// <summary>
    /// Choices offered on the on-site pages.
    /// </summary>
    public static class OnSite
    {
        /// <summary>
        /// The quick action items of an observation row; the values are the action ids.
        /// </summary>
        public enum AssessObservationOption { Edit, Delete }
    }
}
