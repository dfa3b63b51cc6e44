// Stand-in for VoxelBusters Native Plugins' billing (NPBinding.Billing, NPSettings.Billing.Products,
// BillingProduct, BillingTransaction): a store that answers UNPAID. A products request reports the
// products asked for, a purchase completes as FAILED, a restore returns nothing and nothing counts as
// purchased, unless a test marks a product paid with StandIn.BillingStore.MarkPaid. Answers come on the
// next frame, through the static events, as a real store answers later.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eBillingTransactionState
	{
		PURCHASED,
		FAILED,
		RESTORED,
		REFUNDED
	}

	public class BillingProduct
	{
		public string ProductIdentifier { get; internal set; }
		/// <summary>The price set in the settings.</summary>
		public float Price { get; internal set; }
		/// <summary>The store's price text, e.g. "$0.99"; empty when the store gave none.</summary>
		public string LocalizedPrice { get; internal set; }

		public override string ToString() => "BillingProduct " + ProductIdentifier + " (" + Price + ", " + LocalizedPrice + ")";
	}

	public class BillingTransaction
	{
		public string ProductIdentifier { get; internal set; }
		public eBillingTransactionState TransactionState { get; internal set; }
		public string TransactionReceipt { get; internal set; }
		public string Error { get; internal set; }

		public override string ToString() => "BillingTransaction " + ProductIdentifier + " " + TransactionState + (Error == null ? "" : " (" + Error + ")");
	}

	public class Billing
	{
		public static event Action<IList, string> BillingProductsRequestFinishedEvent;
		public static event Action<IList> TransactionFinishedEvent;

		/// <summary>Reports the products asked for, next frame, with no error.</summary>
		public void RequestForBillingProducts(List<BillingProduct> _billingProducts)
		{
			var found = new List<BillingProduct>(_billingProducts ?? new List<BillingProduct>());
			Debug.Log("Billing: products requested (" + found.Count + ")");
			StandIn.Deferred.After(0f, () => BillingProductsRequestFinishedEvent?.Invoke(found, null));
		}

		/// <summary>Fails, next frame, unless the product was marked paid; then it is purchased and owned.</summary>
		public void BuyProduct(string _productID)
		{
			var transaction = new BillingTransaction { ProductIdentifier = _productID };
			if (StandIn.BillingStore.IsPaid(_productID))
			{
				transaction.TransactionState = eBillingTransactionState.PURCHASED;
				transaction.TransactionReceipt = "stand-in-receipt-" + _productID;
				StandIn.BillingStore.Own(_productID);
			}
			else
			{
				transaction.TransactionState = eBillingTransactionState.FAILED;
				transaction.Error = "Payment declined (stand-in billing: unpaid)";
			}
			Debug.Log("Billing: buy " + _productID + " -> " + transaction.TransactionState);
			StandIn.Deferred.After(0f, () => TransactionFinishedEvent?.Invoke(new List<BillingTransaction> { transaction }));
		}

		public bool IsProductPurchased(string _productID) => StandIn.BillingStore.IsOwned(_productID);

		/// <summary>Reports, next frame, a RESTORED transaction for each product bought (none unless marked paid).</summary>
		public void RestoreCompletedTransactions()
		{
			var restored = new List<BillingTransaction>();
			foreach (string id in StandIn.BillingStore.Owned())
				restored.Add(new BillingTransaction { ProductIdentifier = id, TransactionState = eBillingTransactionState.RESTORED, TransactionReceipt = "stand-in-receipt-" + id });
			Debug.Log("Billing: restore -> " + restored.Count + " products");
			StandIn.Deferred.After(0f, () => TransactionFinishedEvent?.Invoke(restored));
		}

		internal static void ClearEvents()
		{
			BillingProductsRequestFinishedEvent = null;
			TransactionFinishedEvent = null;
		}
	}

	public static class NPBinding
	{
		static readonly Billing s_Billing = new Billing();
		public static Billing Billing => s_Billing;
	}

	public static class NPSettings
	{
		static readonly BillingSettings s_Billing = new BillingSettings();
		public static BillingSettings Billing => s_Billing;
	}

	public class BillingSettings
	{
		/// <summary>The products set up for the game (empty unless the host or a test sets them with StandIn.BillingStore.SetProducts); a new list each time.</summary>
		public List<BillingProduct> Products => StandIn.BillingStore.ProductList();
	}
}

namespace StandIn
{
	using VoxelBusters.NativePlugins;

	/// <summary>
	/// Stand-in only: the store behind the billing stand-in. The host or a test sets the products;
	/// a test may mark a product paid, after which buying it succeeds and it counts as owned.
	/// </summary>
	public static class BillingStore
	{
		static readonly List<BillingProduct> s_Products = new List<BillingProduct>();
		static readonly HashSet<string> s_Paid = new HashSet<string>();
		static readonly List<string> s_Owned = new List<string>();

		/// <summary>A product as the settings would list it.</summary>
		public static BillingProduct Product(string productId, float price, string localizedPrice = "")
		{
			return new BillingProduct { ProductIdentifier = productId, Price = price, LocalizedPrice = localizedPrice };
		}

		/// <summary>Replaces the products that NPSettings.Billing.Products lists.</summary>
		public static void SetProducts(params BillingProduct[] products)
		{
			s_Products.Clear();
			s_Products.AddRange(products);
		}

		/// <summary>From now on a purchase of this product succeeds (and the product then counts as owned).</summary>
		public static void MarkPaid(string productId) => s_Paid.Add(productId);

		internal static bool IsPaid(string productId) => productId != null && s_Paid.Contains(productId);
		internal static bool IsOwned(string productId) => productId != null && s_Owned.Contains(productId);
		internal static void Own(string productId)
		{
			if (!s_Owned.Contains(productId)) s_Owned.Add(productId);
		}
		internal static IEnumerable<string> Owned() => s_Owned.ToArray();
		internal static List<BillingProduct> ProductList() => new List<BillingProduct>(s_Products);

		internal static void Reset()
		{
			s_Products.Clear();
			s_Paid.Clear();
			s_Owned.Clear();
			VoxelBusters.NativePlugins.Billing.ClearEvents();
		}
	}
}
