/*
 * Links a DynamicObservation id to an assessment and keeps a slot for the id of an observation
 * added from it. CreateRecord builds the row and inserts it at once. Link resolves the observation
 * by its primary key.
 */
using System.Runtime;
using SQLite;
using DatabaseUtility;

namespace CalbeRel
{
    public class DynamicObservationMapping : ObservableTable<DynamicObservationMapping>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int DynamicObservationId { get; set; }
        public int AssessmentId { get; set; }
        public int AddedObservationId { get; set; }

        public static void CreateRecord(int dynamicObservationId, int assessmentId)
        {
            var observationMapping = new DynamicObservationMapping
            {
                DynamicObservationId = dynamicObservationId,
                AssessmentId = assessmentId,
                AddedObservationId = int.MaxValue
            };

            DatabaseInterface.InsertRecord(observationMapping);
        }

        /// <summary>
        /// Blocks on FindAsync. Any exception while looking up or waiting yields null, so callers
        /// must handle a null link.
        /// </summary>
        public DynamicObservation Link
        {
            get
            {
                try
                {
                    return DatabaseInterface.Database.FindAsync<DynamicObservation>(DynamicObservationId).Result;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
