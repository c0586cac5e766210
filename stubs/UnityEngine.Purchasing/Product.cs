// Stand-in for UnityEngine.Purchasing.Product and ProductMetadata: plain store data.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        public bool availableToPurchase { get; set; }
        /// <summary>
        /// Here this is set apart from receipt, while Unity IAP derives it: true when receipt is
        /// not empty.
        /// </summary>
        public bool hasReceipt { get; set; }
        public string receipt { get; set; }
    }

    public class ProductMetadata
    {
        public string localizedTitle { get; set; }
        public string localizedDescription { get; set; }
        public string localizedPriceString { get; set; }
    }
}
