/*
 * Links a PreviousNegativeObservation id to an assessment. CreateRecord inserts the link
 * immediately and returns nothing. Link looks up the observation by that id.
 */
using System.Runtime;
using Android.Runtime;
using DatabaseUtility;
using SQLite;

namespace CalbeRel
{
    public class ObservationMapping : ObservableTable<ObservationMapping>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int NegativeObservationId { get; set; }
        public int AssessmentId { get; set; }

        public static void CreateRecord(int negativeObservationId, int assessmentId)
        {
            var observationMapping = new ObservationMapping
            {
                NegativeObservationId = negativeObservationId,
                AssessmentId = assessmentId,
            };

            DatabaseInterface.InsertRecord(observationMapping);
        }

        public PreviousNegativeObservation Link
        {
            get
            {
                // Blocks on FindAsync. Any exception while querying or waiting is swallowed and
                // turned into null, so callers must check for null.
                try
                {
                    return DatabaseInterface.Database.FindAsync<PreviousNegativeObservation>(NegativeObservationId).Result;
                }
                catch
                {
                    return null;
                }

            }
        }
    }
}
