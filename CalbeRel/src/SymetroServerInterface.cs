using DatabaseUtility;

namespace CalbeRel
{
	public class SymetroServerInterface
	{
		// The codes that downloads and uploads report through Constants.OnDataReturn, in the
		// numbering of Constants so that callers can switch on either
		public enum eOperation
		{
			SUCCESS = Constants.SUCCESS,
			DOWNLOAD_COMPLETE = Constants.SUCCESS,
			UPLOAD_COMPLETE = Constants.SUCCESS,
			OK = Constants.NETWORK_DOWN,
			DOWNLOAD_FAILED = Constants.BAD_RESULT,
			UPLOAD_FAILED = Constants.BAD_RESULT,
			SESSION_EXPIRED = Constants.INVALID_CREDENTIALS,
			DOWNLOAD_CANCELLED = Constants.CANCELLED,
			UPLOAD_CANCELLED = Constants.CANCELLED,
			VERBOSE = Constants.MSG
		}
	}
}
