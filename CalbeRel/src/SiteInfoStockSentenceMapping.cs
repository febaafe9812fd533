/*
 * Stores links between site-information stock sentences and assessments, one row per pair, with Id
 * assigned by auto-increment on insert. CreateRecord builds a row and inserts it at once. Link
 * turns StockSentenceId back into its sentence.
 */
using SQLite;
using System.Web;
using DatabaseUtility;

namespace CalbeRel
{
    public class SiteInfoStockSentenceMapping : ObservableTable<SiteInfoStockSentenceMapping>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int Id { get; set; }
        public int StockSentenceId { get; set; }
        public int AssessmentId { get; set; }

        public static void CreateRecord(int stockSentenceId, int assessmentId)
        {
            SiteInfoStockSentenceMapping sisEntry = new SiteInfoStockSentenceMapping();
            sisEntry.StockSentenceId = stockSentenceId;
            sisEntry.AssessmentId = assessmentId;
            DatabaseInterface.InsertRecord(sisEntry);
        }

        public SiteInfoStockSentence Link
        {
            get
            { 
                try
                {
                    // Blocks on the async lookup through Result; any exception is caught and
                    // turned into null, so callers must handle a null Link.
                    return DatabaseInterface.Database.FindAsync<SiteInfoStockSentence>(StockSentenceId).Result;
                }
                catch
                {
                    return null;
                }
            }
        }
    }
}
