using UnityEngine.Purchasing;

public interface IAnalyticsProvider
{
    void Init();
    void SendEventUnlockPlane(int planeLvl);
    void SendEventPlayAd(AdPlaces adPlace);
    void SendEventBooster(string boosterName);
    void SendEventInappPurchase(Product product, string type);
    void SendEventRateUsWindow(string result);
    void SendEventBuyUpgrade(string upgradeName);
}
