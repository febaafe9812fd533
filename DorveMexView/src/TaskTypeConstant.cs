namespace DorveMexView
{
    /// <summary>
    /// The parent task ids that DrawableMapping gives their own icons; HAN to
    /// PLT_CHARGING_High_Ride are consecutive, as SetAlternativeIcons expects.
    /// </summary>
    public static class TaskTypeConstant
    {
        public const int DEFAULT = 0;
        public const int HAN = 1;
        public const int PWB = 2;
        public const int SPM = 3;
        public const int LRA = 4;
        public const int Shuttler_Lift_Truck = 5;
        public const int PLT_CHARGING_High_Ride = 6;
    }
}
