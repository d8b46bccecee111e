namespace GalaxyMerge.Behaviours
{
    public enum AircraftAction
    {
        IsInSlot,
        IsFighting,
        IsOffScreen,
        IsManuallyControlled,
        IsInBox,
        Appearing,
        Idle
    }
}
