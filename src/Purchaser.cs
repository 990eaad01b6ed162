using UnityEngine;
using UnityEngine.Purchasing;

namespace CompleteProject
{
    /// <summary>
    /// Buys the game's in-app products. The one product is the no-ads non-consumable: once it is
    /// paid, GameManager no longer counts game overs for ads and the review prompt.
    /// </summary>
    public class Purchaser : MonoBehaviour, IStoreListener
    {
        private const string noADSProductId = "com.zentetec.pop.noads";

        public void BuyNonConsumable()
        {
            StoreController.InitiatePurchase(noADSProductId, this);
        }

        public void ProcessPurchase(string productId)
        {
            // GameManager reads "NoADS" at every game over, so the purchase takes effect at once and
            // lasts across launches.
            if (productId.Equals(noADSProductId))
                PlayerPrefs.SetInt("NoADS", 1);
        }

        public void OnPurchaseFailed(string productId, string reason)
        {
            Debug.Log("Purchase of " + productId + " failed: " + reason);
        }
    }
}
