// Stand-in for Android.Database.DataSetObserver of Mono.Android: hears that an adapter's data
// changed.
namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged()
		{
		}

		public virtual void OnInvalidated()
		{
		}
	}
}
