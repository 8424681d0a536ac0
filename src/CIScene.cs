/*
 * Runs the startup scene. It registers purchase callbacks that credit items or packs through
 * GameDataManager, starts the purchase service, and decides whether a terms popup is needed before
 * fetching star requirements and loading the menu. On first run the decision waits for the
 * purchase service to initialize, while a five-second ProcessTimeOut coroutine races it; whichever
 * finishes first stops or clears the other. Every path that does not show the popup ends in a load
 * of "NewMenuScene". Start separately picks the localization script from the saved index or the
 * system language, and activates the Facebook SDK.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class CIScene : MonoBehaviour
{
	private float _timeOut;

    #region Unity Life-Cycle
    // Awake is called when the script instance is being loaded.
    void Awake()
    {
		Application.targetFrameRate = 60;

		// Maps each product ID to a grant. The hammer, pump and paint IDs with suffix 00 to 03 add
		// 3, 16, 33 or 78 of RemoveOne, HorizontalUpgrade or VerticalPaint, and the unlock IDs 00
		// to 03 open packs 1 to 4. For example, "bap_pump_02" calls SaveGetItem(HorizontalUpgrade,
		// 33). An unlisted ID grants nothing but still sets isShowIAP.
		UnityInAppPurchaseManager.GetSharedInstance().PurchaseSuccessCallback = delegate(string productID) {
			Debug.Log ("ProductId : " + productID);

			AdmobManager.GetSharedInstance().isShowIAP = true;

			switch(productID){
			case "bap_hammer_00":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 3);
				break;
			case "bap_hammer_01":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 16);
				break;
			case "bap_hammer_02":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 33);
				break;
			case "bap_hammer_03":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 78);
				break;
			case "bap_pump_00":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 3);
				break;
			case "bap_pump_01":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 16);
				break;
			case "bap_pump_02":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 33);
				break;
			case "bap_pump_03":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 78);
				break;
			case "bap_paint_00":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 3);
				break;
			case "bap_paint_01":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 16);
				break;
			case "bap_paint_02":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 33);
				break;
			case "bap_paint_03":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 78);
				break;
			case "bap_unlock_00":
				GameDataManager.GetSharedInstance().SaveOpenPack(1);
				break;
			case "bap_unlock_01":
				GameDataManager.GetSharedInstance().SaveOpenPack(2);
				break;
			case "bap_unlock_02":
				GameDataManager.GetSharedInstance().SaveOpenPack(3);
				break;
			case "bap_unlock_03":
				GameDataManager.GetSharedInstance().SaveOpenPack(4);
				break;
			}
		};

		// A cancelled purchase grants nothing and only restores isShowIAP to true, as success
		// does.
		UnityInAppPurchaseManager.GetSharedInstance().PurchaseCanceledCallback = delegate() {
			Debug.Log("PurchaseCanceled!!");

			AdmobManager.GetSharedInstance().isShowIAP = true;
		};

		UnityInAppPurchaseManager.GetSharedInstance().InitInAppPurchase();

		// GetInt returns 0 for a key never stored, so a fresh install takes this branch. Every
		// path below stores 1 except the KRW popup path, which does not set it here.
		if( PlayerPrefs.GetInt ("IsAgreeTerms") == 0 ){
			Debug.Log ("Is Not Agree Term");
			// Started by name because only a coroutine started by name can be stopped by
			// StopCoroutine with that name, which both init callbacks rely on.
			StartCoroutine("ProcessTimeOut");

			UnityInAppPurchaseManager.GetSharedInstance().OnInitializedCallback = delegate () {
				StopCoroutine ("ProcessTimeOut");
		
				Debug.Log ("ISO CODE : " + UnityInAppPurchaseManager.GetSharedInstance().Get_ISO_Currency());

				// Only the "KRW" currency code shows the terms popup; any other code marks the
				// terms as agreed and continues to the star fetch.
				if (UnityInAppPurchaseManager.GetSharedInstance ().Get_ISO_Currency () == "KRW") {
					// isAgree
					PopupController.TermsInstance (true);
				} else {
					PlayerPrefs.SetInt ("IsAgreeTerms", 1);
					StartCoroutine (GetRequiredStartCount ());
				}
			};

			// When init fails, the terms are marked agreed without a popup, so later launches skip
			// this whole branch.
			UnityInAppPurchaseManager.GetSharedInstance().OnInitializedFailedCallback = delegate () {
				PlayerPrefs.SetInt ("IsAgreeTerms", 1);

				StopCoroutine ("ProcessTimeOut");

				StartCoroutine (GetRequiredStartCount ());
			};
		} else {
			StartCoroutine (GetRequiredStartCount ());	
		}
    }

	// Use this for initialization
	void Start ()
	{
		if( LocalizationManager.GetSharedInstance()._localIndex == -1 )
		{			
			switch(Application.systemLanguage )
			{
				case SystemLanguage.Korean:
					LocalizationManager.GetSharedInstance().LoadScript(1);
					break;
				case SystemLanguage.ChineseTraditional:
					LocalizationManager.GetSharedInstance().LoadScript(2);
					break;
				case SystemLanguage.ChineseSimplified:
					LocalizationManager.GetSharedInstance().LoadScript(3);
					break;
				case SystemLanguage.Japanese:
					LocalizationManager.GetSharedInstance().LoadScript(4);
					break;
				default:
					LocalizationManager.GetSharedInstance().LoadScript(0);
					break;
			}
		}else
		{
			LocalizationManager.GetSharedInstance().LoadScript(LocalizationManager.GetSharedInstance()._localIndex);
		}

		if( Facebook.Unity.FB.IsInitialized ) 
		{
			Facebook.Unity.FB.ActivateApp();
		}else
		{
			Facebook.Unity.FB.Init(()=>{
				Facebook.Unity.FB.ActivateApp();	
			});
		}
	}
    #endregion

    #region Private Coroutine
    /// <summary>
    /// Waits 0.15 seconds before starting the asynchronous load of the menu scene.
    /// </summary>
    private IEnumerator DelayLoadScene() {
        yield return new WaitForSeconds(0.15f);
        SceneManager.LoadSceneAsync("NewMenuScene");
    }

	/// <summary>
	/// If neither init callback has run within five seconds, both are cleared so a late init cannot
	/// show the popup or start another load. The terms are then marked agreed and the menu loads
	/// directly, skipping the star fetch.
	/// </summary>
	private IEnumerator ProcessTimeOut(){
		yield return new WaitForSeconds (5.0f);

		Debug.Log ("Time Out");

		UnityInAppPurchaseManager.GetSharedInstance ().OnInitializedCallback = null;
		UnityInAppPurchaseManager.GetSharedInstance ().OnInitializedFailedCallback = null;

		PlayerPrefs.SetInt ("IsAgreeTerms", 1);

		SceneManager.LoadSceneAsync ("NewMenuScene");
	}

	/// <summary>
	/// Holds the same product-to-grant mapping as the delegate assigned in Awake and differs only
	/// in its log text.
	/// </summary>
	void PurchaseSuccessCallback(string productID) {
		Debug.Log ("#################################### " + productID);

		AdmobManager.GetSharedInstance().isShowIAP = true;

		switch(productID){
			case "bap_hammer_00":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 3);
				break;
			case "bap_hammer_01":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 16);
				break;
			case "bap_hammer_02":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 33);
				break;
			case "bap_hammer_03":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 78);
				break;
			case "bap_pump_00":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 3);
				break;
			case "bap_pump_01":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 16);
				break;
			case "bap_pump_02":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 33);
				break;
			case "bap_pump_03":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 78);
				break;
			case "bap_paint_00":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 3);
				break;
			case "bap_paint_01":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 16);
				break;
			case "bap_paint_02":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 33);
				break;
			case "bap_paint_03":
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 78);
				break;
			case "bap_unlock_00":
				GameDataManager.GetSharedInstance().SaveOpenPack(1);
				break;
			case "bap_unlock_01":
				GameDataManager.GetSharedInstance().SaveOpenPack(2);
				break;
			case "bap_unlock_02":
				GameDataManager.GetSharedInstance().SaveOpenPack(3);
				break;
			case "bap_unlock_03":
				GameDataManager.GetSharedInstance().SaveOpenPack(4);
				break;
		}
	}

	/// <summary>
	/// Appends a random integer from 0 to 999 as a query value, so repeated requests usually differ
	/// in URL.
	/// </summary>
	private IEnumerator GetRequiredStartCount(){
		WWW www = new WWW("http://cdn.example/require_star.json?a=" + Random.Range(0,1000));
		yield return www;

		// On a network error the star counts keep their previous values and the menu still loads.
		if( www.error != null )
		{
			Debug.Log ("Get Map Data error : " + www.error);
			StartCoroutine (DelayLoadScene ());
			yield break;
		}

		// Started before the answer is read, so an answer that does not parse still goes on to the menu.
		StartCoroutine (DelayLoadScene ());

		MinimalJson.JsonObject data = MinimalJson.JsonObject.readFrom(www.text);

		Debug.Log (www.text);

		// The "chapter2" value becomes the requirement for index 1 and "chapter3" the requirement
		// for index 2.
		GameData.SetRequiredStarCount (1, data.get("chapter2").asInt ());
		GameData.SetRequiredStarCount (2, data.get("chapter3").asInt ());
	}
    #endregion
}
