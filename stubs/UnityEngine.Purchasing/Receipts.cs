// Stand-in for the UnityEngine.Purchasing.Security parsed receipts: plain data.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class AppleInAppPurchaseReceipt
    {
        public string productID { get; set; }
        public DateTime originalPurchaseDate { get; set; }
        public string originalTransactionIdentifier { get; set; }
        public DateTime purchaseDate { get; set; }
        public string transactionID { get; set; }
        public int quantity { get; set; }
        public DateTime cancellationDate { get; set; }
        public DateTime subscriptionExpirationDate { get; set; }
    }

    public class GooglePlayReceipt
    {
        public string packageName { get; set; }
        public string productID { get; set; }
        public DateTime purchaseDate { get; set; }
        public GooglePurchaseState purchaseState { get; set; }
        public string transactionID { get; set; }
        public string purchaseToken { get; set; }
    }

    /// <summary>
    /// This enum has no members here, so only the default value 0 exists; Unity IAP's enum names
    /// states such as Purchased and Cancelled.
    /// </summary>
    public enum GooglePurchaseState { }
}
