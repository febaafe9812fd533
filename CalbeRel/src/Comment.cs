/*
 * Database row holding one assessment comment as HTML, with an auto-assigned Id.
 */
using SQLite;

namespace CalbeRel
{
    public class Comment : ObservableTable<Comment>
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int AssessmentId { get; set; }
        public string CommentHtml { get; set; }
    }
}
