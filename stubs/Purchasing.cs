// Stand-in for Unity IAP (UnityEngine.Purchasing, a billing service): the store answers unpaid and
// tells the listener why. Only a test's own call may make it answer paid; the start never does.
namespace UnityEngine.Purchasing
{
    public interface IStoreListener
    {
        void ProcessPurchase(string productId);

        void OnPurchaseFailed(string productId, string reason);
    }

    public static class StoreController
    {
        public static bool answersPaid;

        public static void InitiatePurchase(string productId, IStoreListener listener)
        {
            if (answersPaid)
                listener.ProcessPurchase(productId);

            else
                listener.OnPurchaseFailed(productId, "payment declined");
        }
    }
}
