/*
 * Holds one process-wide instance of each of three controllers, which other code reaches through
 * these static properties.
 */
using Android.Content;

namespace DorveMexController
{
    public class Controllers
    {
        public static UserAccountController UserAccountController { get; private set; }
        public static SymetroTasksController SymetroTasksController { get; private set; }
        public static AssessmentController AssessmentController { get; private set; }

        /// <summary>
        /// Each property stays null until this runs, and calling it again replaces all three.
        /// </summary>
        public static void CreateControllers(Context context)
        {
            UserAccountController = new UserAccountController();
            SymetroTasksController = new SymetroTasksController();
            AssessmentController = new AssessmentController(context);
        }

        
    }
}
