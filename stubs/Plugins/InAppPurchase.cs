// Stand-in for the studio's in-app billing service (InAppPurchase): store reachable after Initialize, every purchase unpaid.
using System;

public class InAppPurchase
{
	public enum InAppPurchaseStatus { Checking, Available, NotReachable, NoInternet }

	private static InAppPurchase instance;
	public static InAppPurchase Instance { get { return instance ?? (instance = new InAppPurchase()); } }

	private bool approveNext;

	public InAppPurchaseStatus Status { get; private set; }

	public void Initialize()
	{
		Status = InAppPurchaseStatus.Available;
	}

	// No payment is ever taken: the answer is false unless a test approved this one purchase.
	public void PurchaseProduct(string productId, Action<bool> callback)
	{
		bool paid = approveNext && Status == InAppPurchaseStatus.Available;
		if (paid) { approveNext = false; }
		Console.WriteLine("[billing] " + productId + (paid ? " paid (approved by test)" : " unpaid"));
		if (callback != null) { callback(paid); }
	}

	// Test only: the next purchase answers true.
	public void ApproveNextPurchaseForTest()
	{
		approveNext = true;
	}
}
