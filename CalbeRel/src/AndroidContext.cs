namespace CalbeRel
{
	/// <summary>
	/// The application context for the model classes, reading this part's strings.
	/// </summary>
	public class AndroidContext : DatabaseUtility.AndroidContext
	{
		public static new AndroidContext Instance { get; } = new AndroidContext();

		private AndroidContext()
			: base(typeof(Resource.String))
		{
		}
	}
}
