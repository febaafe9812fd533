// Stand-in for Android.Database.ICursor and CursorIndexOutOfBoundsException of Mono.Android: the
// rows a content provider answers with. No provider is installed here, so none is ever made.
namespace Android.Database
{
	public interface ICursor
	{
		bool MoveToFirst();

		string GetString(int columnIndex);

		int GetColumnIndex(string columnName);

		void Close();
	}

	public class CursorIndexOutOfBoundsException : System.Exception
	{
	}
}
