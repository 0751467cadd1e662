using OnePF;
using UnityEngine;

/// <summary>
/// Starts the store connection. initialized is set once the store has answered an inventory query;
/// purchases themselves are made and checked by their callers through OpenIAB.
/// </summary>
public class InAppPurchaseManager : MonoBehaviour
{
	public static InAppPurchaseManager Instance;

	public bool initialized;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		OpenIABEventManager.queryInventorySucceededEvent += OnStoreAnswered;
		OpenIABEventManager.queryInventoryFailedEvent += OnStoreFailed;
		OpenIAB.queryInventory();
	}

	void OnDestroy()
	{
		OpenIABEventManager.queryInventorySucceededEvent -= OnStoreAnswered;
		OpenIABEventManager.queryInventoryFailedEvent -= OnStoreFailed;
	}

	private void OnStoreAnswered(Inventory inventory)
	{
		initialized = true;
		OnDestroy();
	}

	private void OnStoreFailed(string error)
	{
		Debug.Log("In-app purchases unavailable: " + error);
		OnDestroy();
	}
}
