/*
 * Wraps Unity IAP as a lazily created singleton that registers the game's products, tracks store
 * readiness and forwards store events to callbacks that callers assign. Callers set the callbacks,
 * call InitInAppPurchase and wait for OnInitializedCallback, because Unity IAP answers
 * asynchronously through OnInitialized or OnInitializeFailed. After initialization, prices and the
 * currency code read from product metadata are served from cached fields. InitiatingPurchase
 * starts a store purchase whose outcome arrives through ProcessPurchase or OnPurchaseFailed. Each
 * callback is optional and is skipped when null.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;


using Facebook.Unity;


public class UnityInAppPurchaseManager : IStoreListener
{
	/// <summary>
	/// Created on the first GetSharedInstance call and reused on every later call.
	/// </summary>
	private static UnityInAppPurchaseManager _sharedInstance;

	/// <summary>
	/// Both stay null until OnInitialized runs, so InitiatingPurchase and ProcessAppleRestore need
	/// a successful initialization first.
	/// </summary>
	private IStoreController _storeController;
	private IExtensionProvider _extensions;

	private bool _isInAppInitialized = false;

	public delegate void StringCallback(string productId);
	public delegate void VoidCallback();

	public StringCallback PurchaseSuccessCallback;
	public VoidCallback OnInitializedCallback;
	public VoidCallback OnInitializedFailedCallback;
	public VoidCallback VelificationFailedCallback;
	public VoidCallback PurchaseFailedCallback;
	public VoidCallback PurchaseCanceledCallback;

	/// <summary>
	/// Overwritten for each product in OnInitialized, so it holds the code of the last product
	/// enumerated.
	/// </summary>
	private string _isoCurrency;

	/// <summary>
	/// Maps product id to the store's localized price text and is filled in OnInitialized.
	/// </summary>
	public Dictionary<string, string> _priceDict = new Dictionary<string, string> ();

	public static UnityInAppPurchaseManager GetSharedInstance ()
	{	
		if (_sharedInstance == null) {  
			_sharedInstance = new UnityInAppPurchaseManager ();

		}
		return _sharedInstance;
	}

	public void InitInAppPurchase ()
    {
		// Each product is registered under the same id for Google Play and the Apple App Store;
		// hammer, pump, paint and moves items are consumable, while unlock items are
		// non-consumable and so can be restored.
		ConfigurationBuilder builder = ConfigurationBuilder.Instance ( StandardPurchasingModule.Instance() );	

		//addproduct
		builder.AddProduct ("bap_hammer_00", ProductType.Consumable, new IDs {
			{ "bap_hammer_00", GooglePlay.Name},
			{ "bap_hammer_00", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_hammer_01", ProductType.Consumable, new IDs {
			{ "bap_hammer_01", GooglePlay.Name},
			{ "bap_hammer_01", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_hammer_02", ProductType.Consumable, new IDs {
			{ "bap_hammer_02", GooglePlay.Name},
			{ "bap_hammer_02", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_hammer_03", ProductType.Consumable, new IDs {
			{ "bap_hammer_03", GooglePlay.Name},
			{ "bap_hammer_03", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_pump_00", ProductType.Consumable, new IDs {
			{ "bap_pump_00", GooglePlay.Name},
			{ "bap_pump_00", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_pump_01", ProductType.Consumable, new IDs {
			{ "bap_pump_01", GooglePlay.Name},
			{ "bap_pump_01", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_pump_02", ProductType.Consumable, new IDs {
			{ "bap_pump_02", GooglePlay.Name},
			{ "bap_pump_02", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_pump_03", ProductType.Consumable, new IDs {
			{ "bap_pump_03", GooglePlay.Name},
			{ "bap_pump_03", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_paint_00", ProductType.Consumable, new IDs {
			{ "bap_paint_00", GooglePlay.Name},
			{ "bap_paint_00", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_paint_01", ProductType.Consumable, new IDs {
			{ "bap_paint_01", GooglePlay.Name},
			{ "bap_paint_01", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_paint_02", ProductType.Consumable, new IDs {
			{ "bap_paint_02", GooglePlay.Name},
			{ "bap_paint_02", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_paint_03", ProductType.Consumable, new IDs {
			{ "bap_paint_03", GooglePlay.Name},
			{ "bap_paint_03", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_5moves_00", ProductType.Consumable, new IDs {
			{ "bap_5moves_00", GooglePlay.Name},
			{ "bap_5moves_00", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_unlock_00", ProductType.NonConsumable, new IDs {
			{ "bap_unlock_00", GooglePlay.Name},
			{ "bap_unlock_00", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_unlock_01", ProductType.NonConsumable, new IDs {
			{ "bap_unlock_01", GooglePlay.Name},
			{ "bap_unlock_01", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_unlock_02", ProductType.NonConsumable, new IDs {
			{ "bap_unlock_02", GooglePlay.Name},
			{ "bap_unlock_02", AppleAppStore.Name},
		});

		builder.AddProduct ("bap_unlock_03", ProductType.NonConsumable, new IDs {
			{ "bap_unlock_03", GooglePlay.Name},
			{ "bap_unlock_03", AppleAppStore.Name},
		});

		// The result comes back later through OnInitialized or OnInitializeFailed on this
		// instance.
		UnityPurchasing.Initialize ( this, builder );
	}

	public void OnInitialized (IStoreController controller, IExtensionProvider extentions)
    {
		_storeController = controller;
		_extensions = extentions;

		// Set before the prices are cached, so GetIsInAppInitialized reports true as soon as the
		// controller is stored.
		_isInAppInitialized = true ;

		foreach (Product product in _storeController.products.all) {
			_priceDict.Add (product.definition.id, product.metadata.localizedPriceString);
			_isoCurrency = product.metadata.isoCurrencyCode;
		}

		if (OnInitializedCallback != null)
			OnInitializedCallback ();
	}

	public void OnInitializeFailed (InitializationFailureReason error)
    {
		Debug.Log ("IAP Initialized failed : " + error);

		if( OnInitializedFailedCallback != null )
			OnInitializedFailedCallback();
	}


	/// <summary>
	/// Returns null for an id that is not in the cache, which includes every id before
	/// initialization succeeds.
	/// </summary>
	public string GetPriceStrings(string productId)
    {
		Debug.Log (productId);
		
		if (_priceDict.ContainsKey (productId))
		{
			Debug.Log ("Contains");
			return _priceDict[productId];	
		}
		else
			Debug.Log("Does not exist product id");

		return null;
	}

	public string Get_ISO_Currency()
	{
		return _isoCurrency;
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
		bool validPurchase = true;

		// Receipts are checked locally against the store key data and this app's bundle
		// identifier; a receipt that fails the check raises IAPSecurityException.
		var validator = new CrossPlatformValidator(GooglePlayTangle.Data (),
			AppleTangle.Data (), Application.bundleIdentifier);

		try {
			var result = validator.Validate (e.purchasedProduct.receipt);

			Debug.Log ("Receipt is valid. Contents:");
			foreach (IPurchaseReceipt productReceipt in result) {
				Debug.Log (productReceipt.productID);
				Debug.Log (productReceipt.purchaseDate);
				Debug.Log (productReceipt.transactionID);
			}
		} catch (IAPSecurityException) {
			Debug.Log ("Invalid receipt, not unlocking content");
			validPurchase = false;
		}

		// Only a receipt that passes validation reaches PurchaseSuccessCallback with the product
		// id; a rejected one triggers VelificationFailedCallback instead.
		if (validPurchase){
			if (PurchaseSuccessCallback != null)
				PurchaseSuccessCallback (e.purchasedProduct.definition.id);
		}
		else {
			if( VelificationFailedCallback != null)
				VelificationFailedCallback();

		}


		// Complete is returned in both cases, so the store treats the transaction as finished and
		// does not deliver it again.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed (Product i, PurchaseFailureReason p)
    {
		Debug.Log ("Purchase Failed : " + i.definition.id + " || " + p);

		// User cancellation is reported through its own callback; every other failure reason goes
		// to PurchaseFailedCallback.
		switch (p) {
		case PurchaseFailureReason.UserCancelled:
			if (PurchaseCanceledCallback != null)
				PurchaseCanceledCallback ();
			break;

		default:
			if (PurchaseFailedCallback != null)
				PurchaseFailedCallback ();
			break;
		}	
	}


	/// <summary>
	/// The result arrives later through ProcessPurchase or OnPurchaseFailed.
	/// </summary>
	public void InitiatingPurchase(string productId)
    {
		_storeController.InitiatePurchase (productId);
	}

	/// <summary>
	/// Asks the Apple extension to replay past transactions; restored purchases come back through
	/// ProcessPurchase.
	/// </summary>
	public void ProcessAppleRestore ()
	{
		_extensions.GetExtension<IAppleExtensions> ().RestoreTransactions (result => {
			if (result) {
			}
		});

	}

	public bool GetIsInAppInitialized()
    {
		return _isInAppInitialized;
	}

}
