/*
 * Observer callback signalled when a table's data has been updated.
 */
namespace DatabaseUtility
{
	public interface ITableObserver
	{
		void TableUpdated();
	}
}
