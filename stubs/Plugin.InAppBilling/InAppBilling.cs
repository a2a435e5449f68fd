// Stand-in for Plugin.InAppBilling: a store that holds the app's four coin packs, sells nothing (every purchase answers unpaid), and owns only what a test's own call added.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseState { Purchased, Canceled, Refunded, Purchasing, Failed, Restored, Deferred, FreeTrial, PaymentPending, Pending, Unknown }

    public enum ConsumptionState { NoYetConsumed, Consumed }

    /// <summary>
    /// Only a message is carried here; the plugin's exception also carries a PurchaseError value.
    /// </summary>
    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(string message) : base(message) { }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public PurchaseState State { get; set; }
        public ConsumptionState ConsumptionState { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);
        Task DisconnectAsync();
        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null);
        Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier);
    }

    public static class CrossInAppBilling
    {
        /// <summary>
        /// Current is typed StoreBilling here, not the plugin's IInAppBilling, so tests reach
        /// AddOwnedPurchase through it.
        /// </summary>
        public static StoreBilling Current { get; } = new StoreBilling();
    }

    public class StoreBilling : IInAppBilling
    {
        /// <summary>The app's products as the store lists them.</summary>
        readonly List<InAppBillingProduct> _catalogue = new List<InAppBillingProduct>
        {
            new InAppBillingProduct { ProductId = "coins100", Name = "100 монет", Description = "Горсть монет", LocalizedPrice = "99,00 ₽", MicrosPrice = 99_000_000 },
            new InAppBillingProduct { ProductId = "coins300", Name = "300 монет", Description = "Кошелёк монет", LocalizedPrice = "279,00 ₽", MicrosPrice = 279_000_000 },
            new InAppBillingProduct { ProductId = "coins500", Name = "500 монет", Description = "Мешок монет", LocalizedPrice = "449,00 ₽", MicrosPrice = 449_000_000 },
            new InAppBillingProduct { ProductId = "coins1000", Name = "1000 монет", Description = "Сундук монет", LocalizedPrice = "849,00 ₽", MicrosPrice = 849_000_000 }
        };
        readonly List<InAppBillingPurchase> _owned = new List<InAppBillingPurchase>();
        bool _connected;

        /// <summary>Only a test's own call may make the user own a purchase.</summary>
        public void AddOwnedPurchase(InAppBillingPurchase purchase)
        {
            lock (_owned) _owned.Add(purchase);
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            // Connecting always succeeds and enablePendingPurchases is ignored; no store is
            // contacted.
            _connected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            _connected = false;
            return Task.CompletedTask;
        }

        void EnsureConnected()
        {
            if (!_connected) throw new InAppBillingPurchaseException("Not connected to the store");
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            EnsureConnected();
            // itemType is ignored, so the coin packs are found even when subscriptions are asked
            // for.
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(_catalogue.Where(p => productIds.Contains(p.ProductId)).ToList());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            EnsureConnected();
            // itemType is ignored; only purchases given to AddOwnedPurchase and not yet consumed
            // come back.
            lock (_owned) return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_owned.Where(p => p.ConsumptionState == ConsumptionState.NoYetConsumed).ToList());
        }

        /// <summary>No payment can be made here: the purchase flow ends unpaid.</summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null)
        {
            EnsureConnected();
            return Task.FromResult<InAppBillingPurchase>(null);
        }

        public Task<bool> ConsumePurchaseAsync(string productId, string transactionIdentifier)
        {
            EnsureConnected();
            lock (_owned)
            {
                var purchase = _owned.FirstOrDefault(p => p.ProductId == productId && p.PurchaseToken == transactionIdentifier && p.ConsumptionState == ConsumptionState.NoYetConsumed);
                if (purchase == null) return Task.FromResult(false);
                purchase.ConsumptionState = ConsumptionState.Consumed;
                return Task.FromResult(true);
            }
        }
    }
}
