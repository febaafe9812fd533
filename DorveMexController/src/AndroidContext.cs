namespace DorveMexController
{
    /// <summary>
    /// The application context for the controllers, reading this part's strings.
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
