namespace GalaxyMerge.Controllers
{
    // Stored in the profile as a number: append only.
    public enum NotificationType
    {
        ComeBack,
        GatheredGold,
        ProtectTheGalaxy
    }
}
