/*
 * Holds the server endpoint addresses, each built by appending path segments to one root. Query
 * and download endpoints build on SYMETRO_MOBILE_ROOT, and the _UP group builds on
 * SYMETRO_MOBILE_ROOT_UP. Changing the root therefore moves every endpoint together, except the
 * store link.
 */
namespace CalbeRel
{
    public class URLConsts
    {
        // Read from the environment variable SYMETRO_ROOT when it is set, so the app can be pointed at another server
        public static readonly string SYMETRO_ROOT = System.Environment.GetEnvironmentVariable("SYMETRO_ROOT") ?? "https://www.portal.example/";
        /// <summary>
        /// A fixed constant that is not derived from SYMETRO_ROOT, so overriding the root leaves it
        /// unchanged.
        /// </summary>
        public const string GOOGLE_PLAY_URL = "https://play.google.com/store/apps/details?id=com.example.dorvemex";
        /// <summary>
        /// Static fields initialize in declaration order, so SYMETRO_ROOT must stay above these
        /// fields. If it were moved below, it would still be null here and this would become just
        /// "mobile/". The root needs a trailing slash because nothing is inserted between the
        /// pieces: root R yields R + "mobile/".
        /// </summary>
        public static readonly string SYMETRO_MOBILE_ROOT = SYMETRO_ROOT + "mobile/";
        /// <summary>
        /// Base for the _UP endpoints below. Some of them share a last segment with a query
        /// endpoint (report_controls/, stock_sentences/) and differ only by this base.
        /// </summary>
        public static readonly string SYMETRO_MOBILE_ROOT_UP = SYMETRO_ROOT + "mobile_upload/";
        /// <summary>
        /// Every endpoint ends in a slash; for root R, VERSION_CHECK is R +
        /// "mobile/version_check/". Values are fixed at type initialization, so a later change to
        /// the environment variable is not seen.
        /// </summary>
        public static readonly string VERSION_CHECK = SYMETRO_MOBILE_ROOT + "version_check/";
        public static readonly string LOGIN = SYMETRO_MOBILE_ROOT + "login/";
        public static readonly string TASK_TYPES_TABLE = SYMETRO_MOBILE_ROOT + "task_types_table/";
        public static readonly string TASK_DETAILS = SYMETRO_MOBILE_ROOT + "task_details/";
        public static readonly string ASSESSMENT_DETAILS = SYMETRO_MOBILE_ROOT + "assessment_details/";
        public static readonly string SITE_CHARACTERISTICS = SYMETRO_MOBILE_ROOT + "get_site_characteristics/";
        public static readonly string REPORT_CONTROLS = SYMETRO_MOBILE_ROOT + "report_controls/";
        public static readonly string CONTROLS_TAGS_TABLE = SYMETRO_MOBILE_ROOT + "control_tags_table/";
        public static readonly string CONTROL_MAPPING = SYMETRO_MOBILE_ROOT + "get_control_tag_mappings/";
        public static readonly string REPORT_ACTION_PRIORITY = SYMETRO_MOBILE_ROOT + "report_action_priorities/";
        public static readonly string REPORT_OBSERVATION = SYMETRO_MOBILE_ROOT + "report_observation/";
        public static readonly string FILE_FORCE_DOWNLOAD = SYMETRO_MOBILE_ROOT + "download_file/";
        public static readonly string ASSESSMENT_FILES = SYMETRO_MOBILE_ROOT + "assessment_files/";
        public static readonly string STOCK_SENTENCES = SYMETRO_MOBILE_ROOT + "stock_sentences/";
        public static readonly string RISK_LEVEL_FOR_COMPANY = SYMETRO_MOBILE_ROOT + "risk_level_for_company/";
        public static readonly string USER_HOURS = SYMETRO_MOBILE_ROOT + "user_hours/";
        public static readonly string GET_RELATED_REPORTS = SYMETRO_MOBILE_ROOT + "get_related_reports/";
        public static readonly string DATA_TABLES = SYMETRO_MOBILE_ROOT + "data_tables/";
        public static readonly string SITE_INFO_STOCK_SENTENCES = SYMETRO_MOBILE_ROOT + "site_information_stock_sentences/";
        public static readonly string USER_SITE_INFO_STOCK_SENTENCES = SYMETRO_MOBILE_ROOT + "user_site_information_stock_sentences/";
        public static readonly string HISTORIC_NEGATIVE_OBSERVATIONS = SYMETRO_MOBILE_ROOT + "historic_negative_observations/";
        public static readonly string DYNAMIC_OBSERVATIONS = SYMETRO_MOBILE_ROOT + "dynamic_observations/";

        /// <summary>
        /// Built the same way on the other base; for root R, STATUS_CHECK_UP is R +
        /// "mobile_upload/status_check/".
        /// </summary>
        public static readonly string STATUS_CHECK_UP = SYMETRO_MOBILE_ROOT_UP + "status_check/";
        public static readonly string STOCK_SENTENCES_UP = SYMETRO_MOBILE_ROOT_UP + "stock_sentences/";
        public static readonly string SITE_INFO_STOCK_SENTENCES_UP = SYMETRO_MOBILE_ROOT_UP + "site_info_stock_sentences/";
        public static readonly string REPORT_CONTROLS_UP = SYMETRO_MOBILE_ROOT_UP + "report_controls/";
        public static readonly string CONTROL_MAPPING_UP = SYMETRO_MOBILE_ROOT_UP + "control_tag_mappings/";
        public static readonly string REPORT_OBSERVATION_UP = SYMETRO_MOBILE_ROOT_UP + "report_observation/";
        public static readonly string ASSESSMENT_FILE_UP = SYMETRO_MOBILE_ROOT_UP + "assessment_file/";
        public static readonly string PROPERTY_FILE_UP = SYMETRO_MOBILE_ROOT_UP + "property_file/";
        public static readonly string REPORT_DATA_UP = SYMETRO_MOBILE_ROOT_UP + "report_data/";
        public static readonly string DATA_TABLES_UP = SYMETRO_MOBILE_ROOT_UP + "data_tables/";
        public static readonly string HISTORIC_NEG_OBSERVATION_UP = SYMETRO_MOBILE_ROOT_UP + "historic_negative_observations_config/";
        /// <summary>
        /// Compile-time constants, unlike the endpoints above, so SYMETRO_ROOT does not affect
        /// them.
        /// </summary>
        public const string PRE_SALT = "PRE_SALT_PLACEHOLDER";
        public const string POST_SALT = "POST_SALT_PLACEHOLDER";

        /// <summary>
        /// All members are static, and this private constructor keeps the class from being
        /// instantiated.
        /// </summary>
        private URLConsts()
        {
        }
    }
}
