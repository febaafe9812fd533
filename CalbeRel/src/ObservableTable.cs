/*
 * Keeps a static observer list for each type argument and calls every registered observer's
 * TableUpdated on demand. Static fields are separate for each constructed generic type, so
 * ReportData and TaskDetails each get their own list. Observers are added with RegisterObserver,
 * removed one at a time or all at once, and notified in list order by NotifyTableUpdated.
 */
using System.Collections.Generic;
using DatabaseUtility;
using SQLite;

namespace CalbeRel
{
    public class ObservableTable<DerivedClass>
    {
        #region constructor

        public ObservableTable()
        {
        }

        #endregion

        #region observer code

        public static void RegisterObserver(DatabaseUtility.ITableObserver observer)
        {
            // Re-registering an observer that is already present moves it to the end of the
            // notification order.
            ObservableTable<DerivedClass>.m_lstObservers.Remove(observer); // to avoid duplicates
            ObservableTable<DerivedClass>.m_lstObservers.Add(observer);
        }
        public static void UnregisterObserver(DatabaseUtility.ITableObserver observer)
        {
            ObservableTable<DerivedClass>.m_lstObservers.Remove(observer);
        }

        public static void ClearAllObservers()
        {
            ObservableTable<DerivedClass>.m_lstObservers.Clear();
        }

        public static void NotifyTableUpdated()
        {
            foreach (ITableObserver it in ObservableTable<DerivedClass>.m_lstObservers)
            {
                it.TableUpdated();
            }
        }

        public static List<DatabaseUtility.ITableObserver> m_lstObservers = new List<DatabaseUtility.ITableObserver>();

        #endregion

        // Downloading functions

        #region downloader utility code

        public static int SafeParseInt(string sXmlValue)
        {
            // A missing value (null) becomes 0; any other text goes to int.Parse, so an empty or
            // non-numeric string throws.
            if(sXmlValue==null)
            {
                return 0;
            }
            return int.Parse(sXmlValue);
        }

        #endregion

    }
}
