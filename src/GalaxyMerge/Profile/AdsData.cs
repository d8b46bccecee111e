/*
 * Keeps a serializable profile flag for disabling ads; the default container sets it to false.
 */
namespace GalaxyMerge.Profile
{
  public class AdsData : ProfileNode<AdsData.AdsDataContainer, AdsData>
  {
    [System.Serializable]
    public class AdsDataContainer
    {
      public bool adsDisabled = false;
    }

    public override AdsDataContainer GetDefaultData() => new AdsDataContainer { adsDisabled = false };
  }
}
