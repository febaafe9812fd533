/*
 * Keeps a static lookup from task-type codes to drawable resource ids, so task types can be drawn
 * with either of two icon sets. Initialise must run first, because TaskType stays null until it
 * creates the map, adds the DEFAULT entry and fills the typed entries with the standard set.
 * SetAlternativeIcons can then be called again at any time to swap the typed entries between the
 * two sets, and it leaves DEFAULT untouched.
 */
using System.Collections.Generic;

namespace DorveMexView
{
    public class DrawableMapping
    {
        public static Dictionary<int, int> TaskType;

        /// <summary>
        /// The private constructor blocks instances, so every use goes through the static members.
        /// </summary>
        private DrawableMapping()
        {
        }

        public static void Initialise()
        {
            TaskType = new Dictionary<int, int>();

            //Default ICON set.
            TaskType.Add(TaskTypeConstant.DEFAULT, Resource.Drawable.mac_startwhite);

            SetAlternativeIcons(false);
        }

        public static void SetAlternativeIcons(bool bUseAlternatives)
        {
            // Every integer key from HAN through PLT_CHARGING_High_Ride is removed before
            // re-adding, because Dictionary.Add throws on a duplicate key; removing a key that is
            // absent does nothing.
            for (int i = TaskTypeConstant.HAN; i <= TaskTypeConstant.PLT_CHARGING_High_Ride; i++)
            {
                TaskType.Remove(i);
            }

            // The true branch fills the six codes with the alternative icons, and the false
            // branch, used by Initialise, fills them with the standard white icons.
            if (bUseAlternatives)
            {
                TaskType.Add(TaskTypeConstant.HAN, Resource.Drawable.mac_han);
                TaskType.Add(TaskTypeConstant.PWB, Resource.Drawable.mac_putinproggress);
                TaskType.Add(TaskTypeConstant.SPM, Resource.Drawable.mac_spm);
                TaskType.Add(TaskTypeConstant.LRA, Resource.Drawable.mac_lra);
                TaskType.Add(TaskTypeConstant.Shuttler_Lift_Truck, Resource.Drawable.mac_remainattask);
                TaskType.Add(TaskTypeConstant.PLT_CHARGING_High_Ride, Resource.Drawable.mac_pausedisplay);
            }
            else
            {
                TaskType.Add(TaskTypeConstant.HAN, Resource.Drawable.mac_help_white);
                TaskType.Add(TaskTypeConstant.PWB, Resource.Drawable.mac_handsatsidewhite);
                TaskType.Add(TaskTypeConstant.SPM, Resource.Drawable.mac_speaking_manwhite);
                TaskType.Add(TaskTypeConstant.LRA, Resource.Drawable.mac_listeningwhite);
                TaskType.Add(TaskTypeConstant.Shuttler_Lift_Truck, Resource.Drawable.mac_remainattaskwhite);
                TaskType.Add(TaskTypeConstant.PLT_CHARGING_High_Ride, Resource.Drawable.mac_feedbackwhite);
            }
        }
    }
}
