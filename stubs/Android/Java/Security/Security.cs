// Stand-in for Java.Security.GeneralSecurityException of Mono.Android: the part of the namespace
// the app imports.
namespace Java.Security
{
	public class GeneralSecurityException : System.Exception
	{
		public GeneralSecurityException(string message) : base(message)
		{
		}
	}
}
