namespace GalaxyMerge.Model
{
    public enum CurrencyType
    {
        Gold,
        Gems
    }
}
