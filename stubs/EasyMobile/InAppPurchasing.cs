// Stand-in for the EasyMobile in-app purchasing API: answers every purchase unpaid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace EasyMobile
{
    public static class InAppPurchasing
    {
        public static event Action InitializeFailed;
        public static event Action InitializeSucceeded;
        public static event Action RestoreCompleted;
        public static event Action RestoreFailed;
        public static event Action<IAPProduct> PurchaseCompleted;
        public static event Action<IAPProduct> PurchaseDeferred;
        public static event Action<IAPProduct> PurchaseFailed;

        static bool bInitialized;
        static readonly List<IAPProduct> lstProducts = new List<IAPProduct>();

        internal static void Initialize()
        {
            lstProducts.Clear();
            string strPath = Path.Combine(Host.ResourcesPath, "EM_Settings.json");
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(strPath)))
                {
                    foreach (JsonElement elem in doc.RootElement.GetProperty("products").EnumerateArray())
                    {
                        lstProducts.Add(new IAPProduct
                        {
                            Name = Read(elem, "Name"),
                            Id = Read(elem, "Id"),
                            Description = Read(elem, "Description"),
                            Price = Read(elem, "Price")
                        });
                    }
                }
            }
            catch (Exception exc)
            {
                // The store stays unavailable, as when the real store cannot be reached.
                Debug.Log("IAP: initialize failed: " + exc.Message);
                InitializeFailed?.Invoke();
                return;
            }
            bInitialized = true;
            Debug.Log("IAP: initialized, " + lstProducts.Count + " product(s)");
            InitializeSucceeded?.Invoke();
        }

        static string Read(JsonElement elem, string strKey)
        {
            return elem.TryGetProperty(strKey, out JsonElement value) ? value.GetString() : string.Empty;
        }

        static IAPProduct Find(string strProductName)
        {
            return lstProducts.Find(p => p.Name == strProductName);
        }

        public static bool IsInitialized()
        {
            return bInitialized;
        }

        public static IAPProduct[] GetAllIAPProducts()
        {
            return lstProducts.ToArray();
        }

        public static Product GetProduct(string strProductName)
        {
            if (!bInitialized || Find(strProductName) == null)
                return null;
            return new Product { availableToPurchase = true, hasReceipt = false, receipt = null };
        }

        /// <summary>No store answers, so there is no localized data.</summary>
        public static ProductMetadata GetProductLocalizedData(string strProductName)
        {
            return null;
        }

        public static AppleInAppPurchaseReceipt GetAppleIAPReceipt(string strProductName)
        {
            return null;
        }

        public static GooglePlayReceipt GetGooglePlayReceipt(string strProductName)
        {
            return null;
        }

        // Set only by a test's own call; never by the host or a setting.
        static string strPaidByTest;

        /// <summary>Nobody pays in the stand-in: every purchase fails, unless a test paid for this one.</summary>
        public static void Purchase(string strProductName)
        {
            // An unknown name still gets an answer, so the caller's "processing" popup closes.
            IAPProduct product = Find(strProductName) ?? new IAPProduct { Name = strProductName };
            if (strProductName == strPaidByTest)
            {
                strPaidByTest = null;
                Debug.Log("IAP: purchase of " + strProductName + " completed");
                PurchaseCompleted?.Invoke(product);
                return;
            }
            Debug.Log("IAP: purchase of " + strProductName + " declined (unpaid)");
            PurchaseFailed?.Invoke(product);
        }

        /// <summary>For a test only, never the host: the next purchase of this product is paid, so it completes
        /// through the game's own purchase-completed handler.</summary>
        public static void CompletePurchaseForTest(string strProductName)
        {
            if (Find(strProductName) == null)
                throw new ArgumentException("No product named \"" + strProductName + "\" in the catalog");
            strPaidByTest = strProductName;
        }

        public static void RestorePurchases()
        {
            if (!bInitialized)
            {
                Debug.Log("IAP: restore failed (not initialized)");
                RestoreFailed?.Invoke();
                return;
            }
            Debug.Log("IAP: restore purchases, nothing to restore");
            RestoreCompleted?.Invoke();
        }
    }
}
