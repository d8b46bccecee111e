namespace GalaxyMerge.Utils
{
    // Target of the `Extensions` aliases; the extension methods live in the global Extensions class.
    public static class Extensions
    {
    }
}
