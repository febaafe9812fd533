/*
 * Holds one stored integer, Version, as an observable database table row.
 */
using System;


using DatabaseUtility;

namespace CalbeRel
{
    public class DBVersion : ObservableTable<DBVersion>
    {
        public int Version { get; set; }
    }
}
