namespace DorveMexView
{
    /// <summary>
    /// Keys of the intent extras passed between screens, each equal to the key its receiving
    /// screen reads.
    /// </summary>
    public static class IntentParameters
    {
        // ActivityAddObservation: id of the previous negative observation to follow up
        public const string AddHistoric = ActivityAddObservation.INTENT_ADDHISTORIC;
        // ActivityAddMultiObservations: JSON list of the observations to review
        public const string AddList = ActivityAddMultiObservations.INTENT_ADDLIST;

        // ActivityRelatedAssessments
        public const string ParentId = ActivityRelatedAssessments.PARENT_ID;
        public const string CurrentRelatedList = ActivityRelatedAssessments.CURRENT_RELATED_LIST;
        public const string Type = ActivityRelatedAssessments.INTENT_TYPE;
        public const string IsOutstanding = ActivityRelatedAssessments.IS_OUTSTANDING;
        public const string IsObservationDownload = ActivityRelatedAssessments.IS_OBSERVATION_DOWNLOAD;
        // The result key that ActivityRelatedAssessments writes as a literal, misspelt as it is
        public const string AssessmentSelections = "assessment_seclections";
    }
}
