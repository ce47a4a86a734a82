// Stand-in for Plugin.InAppBilling: a store in which nothing has been bought. It connects, lists no
// purchases, names a price for each product asked for, and every purchase ends as the store ends it
// when the user cancels. It never answers paid; only a test may set CrossInAppBilling.Current to its own.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
	public enum ItemType { InAppPurchase, Subscription }

	public enum PurchaseState { Purchased, Restored, Canceled, Failed }

	public enum PurchaseError { UserCancelled }

	public class InAppBillingPurchase
	{
		public string Id { get; set; }
		public string ProductId { get; set; }
		public string PurchaseToken { get; set; }
		public string Payload { get; set; }
		public PurchaseState State { get; set; }
		public DateTime TransactionDateUtc { get; set; }
	}

	public class InAppBillingProduct
	{
		public string ProductId { get; set; }
		public string LocalizedPrice { get; set; }
	}

	public class InAppBillingPurchaseException : Exception
	{
		public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
		{
			PurchaseError = error;
		}

		public PurchaseError PurchaseError { get; }
	}

	public interface IInAppBillingVerifyPurchase
	{
	}

	public interface IInAppBilling
	{
		Task<bool> ConnectAsync(ItemType itemType);
		Task DisconnectAsync();
		Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null);
		Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
		Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null);
	}
}

namespace Plugin.InAppBilling
{
	public static class CrossInAppBilling
	{
		public static IInAppBilling Current { get; set; } = new UnpaidStore();
	}

	class UnpaidStore : IInAppBilling
	{
		public Task<bool> ConnectAsync(ItemType itemType) => Task.FromResult(true);

		public Task DisconnectAsync() => Task.CompletedTask;

		public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, IInAppBillingVerifyPurchase verifyPurchase = null) =>
			Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

		public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) =>
			Task.FromResult(productIds.Select(id => new InAppBillingProduct { ProductId = id, LocalizedPrice = "€2.99" }));

		public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload, IInAppBillingVerifyPurchase verifyPurchase = null)
		{
			Console.WriteLine("purchase: " + productId + " cancelled");
			return Task.FromException<InAppBillingPurchase>(new InAppBillingPurchaseException(PurchaseError.UserCancelled));
		}
	}
}
