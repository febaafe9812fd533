/*
 * Stores one string value tied to an assessment and a parent list name; the database generates
 * InternalId, while Id is kept separately.
 */
using System;
using SQLite;

using DatabaseUtility;


namespace CalbeRel
{
    public class SiteInfoOption : IComparable<SiteInfoOption>
    {
        [PrimaryKey]
        [AutoIncrement]
        public int InternalId { get; set; }
        public int Id { get; set; }
        public string Value { get; set; }
        public int AssessmentId { get; set; }
        public string ParentListName { get; set; }

        public int CompareTo(SiteInfoOption other)
        {
            // Culture-sensitive string ordering by Value, which must be non-null on this instance.
            return Value.CompareTo(other.Value);
        }
    }
}
