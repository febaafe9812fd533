/*
 * Runs control searches against the current task's assessment and remembers the kind and arguments
 * of the last search, so the caller can re-run it later, for example when the "include hidden"
 * choice changes. Text, tag and unverified searches cancel any search still running and then start
 * a new one with a fresh cancellation token. Each search reads the assessment id from the current
 * task and returns null when that id is 0. The last-search kind and its text or tag are recorded
 * only when a search actually runs.
 */
using DorveMexController;
using static DorveMexController.Controllers;
using CalbeRel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorveMexController
{
    public class ControlsSearcher
    {
        /// <summary>
        /// Records which search ran last, so RepeatLastSearchAsync can replay it; None sends a
        /// replay to the all-controls search.
        /// </summary>
        enum LastSearchType : int
        {
            None = 0,
            All,
            Text,
            Tag,
            Unverified
        }

        /// <summary>
        /// A single token source is shared by the searches; it is replaced after each cancel, so a
        /// new search never starts with an already-cancelled token.
        /// </summary>
        private CancellationTokenSource m_cancelTokenSourceSearchControls;

        /// <summary>
        /// The tag and text are kept only so a replay can pass the same argument again.
        /// </summary>
        private string m_sTag;
        private string m_sText;
        private LastSearchType m_eLastSearch;

        public ControlsSearcher()
        {
            m_cancelTokenSourceSearchControls = new CancellationTokenSource();

            m_sTag = "";
            m_sText = "";
            m_eLastSearch = LastSearchType.None;
        }

        /// <summary>
        /// Cancel must run before the token source is replaced; otherwise the new source would be
        /// cancelled and the old search would keep running.
        /// </summary>
        private void CancelPreviousSearch()
        {
            m_cancelTokenSourceSearchControls.Cancel();
            m_cancelTokenSourceSearchControls = new CancellationTokenSource();
        }

        /// <summary>
        /// When the assessment id is 0, null is returned and the recorded text and kind are left as
        /// they were; the previous search has still been cancelled.
        /// </summary>
        public async Task<List<CalbeRel.ReportControl>> SearchReportControlsAsync(string sTextToFind, bool bIncludeHidden)
        {
            CancelPreviousSearch();

            int iAssessmentId = Controllers.UserAccountController.GetCurrentTask().AssessmentId;
            if (iAssessmentId != 0)
            {
                m_sText = sTextToFind;
                m_eLastSearch = LastSearchType.Text;
                return await DatabaseInterface.SearchForControlAsync(sTextToFind, iAssessmentId, bIncludeHidden, m_cancelTokenSourceSearchControls);
            }
            return null;
        }

        public async Task<List<ReportControl>> FilterByControlTagAsync(string sTag, bool bIncludeHidden, int tagId = -1)
        {
            CancelPreviousSearch();

            // A tagId of -1 looks the tag up by name; any other value looks it up by id and
            // ignores sTag for the lookup.
            ControlTag controlTag = (tagId == -1) ? await DatabaseInterface.Database.Table<ControlTag>().Where(ct => ct.Name == sTag).FirstOrDefaultAsync()
                                                    : await DatabaseInterface.Database.Table<ControlTag>().Where(ct => ct.Id == tagId).FirstOrDefaultAsync();
            int iAssessmentId = Controllers.UserAccountController.GetCurrentTask().AssessmentId;
            // Null is returned both when the tag is unknown and when no assessment is active,
            // without touching the recorded tag.
            if (controlTag == null || iAssessmentId == 0) return null;
            
            m_sTag = sTag;
            m_eLastSearch = LastSearchType.Tag;

            return await DatabaseInterface.SearchForControlTagAsync(iAssessmentId, controlTag.Id, bIncludeHidden, m_cancelTokenSourceSearchControls);
        }

        public async Task<List<ReportControl>> GetUnverifiedControlsAsync(bool bIncludeHidden)
        {
            CancelPreviousSearch();

            int iAssessmentId = Controllers.UserAccountController.GetCurrentTask().AssessmentId;
            if (iAssessmentId != 0)
            {
                m_eLastSearch = LastSearchType.Unverified;

                // With bIncludeHidden false, only rows with Included set are returned. Neither
                // query is given the shared token, so a later search does not cancel these
                // queries.
                List<ReportControl> searchResults = (bIncludeHidden) ?
                    await DatabaseInterface.Database.Table<ReportControl>().Where(rc => rc.AssessmentId == iAssessmentId && rc.Status == "Unverified").ToListAsync()
                    : await DatabaseInterface.Database.Table<ReportControl>().Where(rc => rc.AssessmentId == iAssessmentId && rc.Included == true && rc.Status == "Unverified").ToListAsync();
                
                return searchResults;

                
            }
            return null;
        }

        public async Task<List<ReportControl>> RepeatLastSearchAsync(bool bIncludeHidden)
        {
            // Example: after FilterByControlTagAsync("X", true, 5), a replay calls
            // FilterByControlTagAsync("X", flag) with tagId -1, so the tag is found by its name
            // rather than its id.
            switch(m_eLastSearch)
            {
                case LastSearchType.All:
                case LastSearchType.None:
                    return await SearchAllReportControlsAsync(bIncludeHidden);
                case LastSearchType.Tag:
                    return await FilterByControlTagAsync(m_sTag, bIncludeHidden);
                case LastSearchType.Text:
                    return await SearchReportControlsAsync(m_sText, bIncludeHidden);
                case LastSearchType.Unverified:
                    return await GetUnverifiedControlsAsync(bIncludeHidden);
                default:
                    return await SearchReportControlsAsync("", bIncludeHidden);
            }
        }

        /// <summary>
        /// An empty stored tag turns this into an all-controls search. Because
        /// SearchAllReportControlsAsync clears the tag, a tag replay that follows an all-search
        /// also lists every control.
        /// </summary>
        public async Task<List<ReportControl>> RepeatLastTagSearchAsync(bool bIncludeHidden)
        {
            if(m_sTag == "")
                m_eLastSearch = LastSearchType.All;
            else m_eLastSearch = LastSearchType.Tag;

            return await RepeatLastSearchAsync(bIncludeHidden);
        }

        /// <summary>
        /// The tag is cleared even when the assessment id is 0. This method does not call
        /// CancelPreviousSearch; it passes the current token source as it is.
        /// </summary>
        public async Task<List<ReportControl>> SearchAllReportControlsAsync(bool bIncludeHidden)
        {
            m_sTag = "";

            int iAssessmentId = Controllers.UserAccountController.GetCurrentTask().AssessmentId;
            if (iAssessmentId != 0)
            {
                m_eLastSearch = LastSearchType.All;
                return await DatabaseInterface.SearchForControlAsync("", iAssessmentId, bIncludeHidden, m_cancelTokenSourceSearchControls);
            }
            return null;
        }
    }
}
