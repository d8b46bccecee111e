using UnityEngine.Purchasing;

namespace Swift.Purchaser
{
    public interface IProduct
    {
        string ProductId { get; }
        ProductType ProductType { get; }
        string DefaultPrice { get; }
        void OnPurchaseCompleted(Product product, bool silent);
    }
}
