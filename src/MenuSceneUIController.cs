/*
 * Runs the menu scene. Awake records the scene change and loads localization if none is present.
 * It then caches UI references by hierarchy path and hides the popup objects. On the first menu
 * run it signs in to Google Play Games; on later visits it installs purchase callbacks and may
 * show an interstitial. Start fills the pack and stage labels from saved progress and wires the
 * button listeners. It then either moves into the stage list after a return from GameScene or
 * installs the Android back-button quit prompt. SetOnOffTopMenuUI and SetOnOffStageUI switch
 * between the top menu and stage panels and swap back-button handlers as they do.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Facebook.Unity;
using UnityEngine.SceneManagement;

/**
 *	Stage Scene UI Controller
 **/
public class MenuSceneUIController : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null outside this scene's lifetime. The
	/// stage-list back-button handler reaches the controller through it.
	/// </summary>
	public static MenuSceneUIController _sharedInstance = null;
	/// <summary>
	/// True until the stage list is first opened in this scene instance. It is passed as the third
	/// SetPage argument so StageUIController can treat that first opening differently; NextPage and
	/// the start button both clear it.
	/// </summary>
	private bool _isFirstStart = true;
	private GameObject _baseStageUIAnchor = null;
	private ScrollRect _chapterSelectScrollRect = null;
	private SnapScrollRectController _stageSelectScrollRect = null;
	private int _pageCount = 0;
	private GameObject _topMenuUIAnchor = null;
	private GameObject _stageUIAnchor = null;
	private GameObject _packUI = null;
	private Button _quickStartButton = null;
	private Button _startButton = null;
	private Button _contectButton = null;
	private Button _rateButton = null;
	private Button _shopButton = null;
	private Button _gameCenterButton = null;
	public Button _gameCenterAndroidButton = null;
	private Button _shareButton = null;
	private Button _settingButton = null;
	private Button _cheatButton = null;
	private Button _changeModeButton = null;
	private Button _moreGamesButton = null;

	/// <summary>
	/// Filled from saved progress in SetUIByLoadedData; the pack index chooses which page the stage
	/// list opens on.
	/// </summary>
	private int _lastPackageIndex = 0;
	private int _lastStageIndex = 0;

	/// <summary>
	/// Set when the achievements screen is opened from the Android button; nothing in this class
	/// clears it.
	/// </summary>
	public bool _isShowAchievement = false;

	/**
	 * Function : Unity Awake
	 * Param :
	 * Return :
	 **/
	void Awake() {
		// Load Script
		if (LocalizationManager.GetSharedInstance().GetLocalizedTextCount() == 0) {
			// Loads only when no localized text exists yet, so returning to the menu does not
			// reload the script.
			LocalizationManager.GetSharedInstance().LoadScript(LocalizationManager.GetSharedInstance()._localIndex);
		}

		// Setting Current Scene
		GameData.prevScene = GameData.currScene;
		// prevScene takes the old currScene before it is overwritten. Start and the interstitial
		// check below compare it to decide what to do on entry.
		GameData.currScene = PublicEnums.SCENESTATE.MenuScene;

		// Playback is delayed by 0.1 seconds inside PlayBgm.
		StartCoroutine(PlayBgm());

		// Create Manager
		GameDataManager.GetSharedInstance();
		// These calls only make sure the singletons exist before later code uses them.
		AdmobManager.GetSharedInstance();

		// Assing
		_sharedInstance = GetComponent<MenuSceneUIController>();
		// Each path must match the scene hierarchy; a missing child makes Find return null and the
		// chained .gameObject or GetComponent call throws.
		_topMenuUIAnchor = transform.Find("TopMenuUI").gameObject;
		_stageUIAnchor = transform.Find("StageUIAnchor").gameObject;
		_quickStartButton = transform.Find("TopMenuUI/QuickStartButton").GetComponent<Button>();
		_startButton = transform.Find("TopMenuUI/StartButton").GetComponent<Button>();
		_packUI = transform.Find("PackUI").gameObject;
		_rateButton = transform.Find("RateButton").GetComponent<Button>();
		_shopButton = transform.Find("BottomUI/ShopButton").GetComponent<Button>();
		_gameCenterButton = transform.Find("BottomUI/GameCenterButton").GetComponent<Button>();
		_gameCenterAndroidButton = transform.Find("BottomUI/GameCenterButton_android").GetComponent<Button>();
		_shareButton = transform.FindChild("BottomUI/ShareButton").GetComponent<Button>();
		_settingButton = transform.FindChild("BottomUI/SettingButton").GetComponent<Button>();
		_cheatButton = _packUI.transform.FindChild("Button_Cheat").GetComponent<Button>();
		_changeModeButton = _packUI.transform.FindChild("Button_ChangeMode").GetComponent<Button>();
		_moreGamesButton = transform.FindChild("BottomUI/MoreGamesButton").GetComponent<Button>();

		// GameObject.Find only returns active objects, so these popups must start active in the
		// scene. Once hidden here, the back-button handlers rely on Find returning null to mean
		// the popup is closed.
		GameObject.Find("ShopUI").SetActive(false);
		GameObject.Find("Popup_OK").SetActive(false);
		GameObject.Find("SettingUI").SetActive(false);
		GameObject.Find("Setting_Apple_UI").SetActive(false);
		GameObject.Find("Terms_ENGLISH_CHECK").SetActive(false);
		GameObject.Find("Terms_KOREAN_CHECK").SetActive(false);
		GameObject.Find("HelpUI").SetActive(false);
		GameObject.Find("NoticeUI").SetActive(false);
		GameObject.Find("Setting_Launguage").SetActive(false);

		// On the first menu run the Android achievements button stays disabled until sign-in
		// finishes; both the success and failure callbacks enable it again.
		if (GameData._isFirstRunMenu) {
			_gameCenterAndroidButton.interactable = false;
			GooglePlayServiceManager.GetSharedInstance();

			// 단순 접속
			SignInGPGS();

			GameData._isFirstRunMenu = false;
		} else {
			// 인앱 결제 성공
			UnityInAppPurchaseManager.GetSharedInstance().PurchaseSuccessCallback = delegate (string productID) {
				Debug.Log("ProductId : " + productID);
				AdmobManager.GetSharedInstance().isShowIAP = true;

				switch (productID) {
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

			// A cancelled purchase sets isShowIAP just as a successful one does.
			UnityInAppPurchaseManager.GetSharedInstance().PurchaseCanceledCallback = delegate () {
				Debug.Log("PurchaseCanceled!!");
				AdmobManager.GetSharedInstance().isShowIAP = true;
			};

			// 단순 씬 이동
			_gameCenterAndroidButton.interactable = true;

			// The interstitial shows only on entry from a different scene, and never on the
			// first-run path.
			if (GameData.prevScene != GameData.currScene) {
				StartCoroutine(AdmobManager.GetSharedInstance().ShowInterstitial(0.1f));
			}
		}

		// 통계
		NAnalytics.GetSharedInstance().SetConnectURL("https://analytics.example/prod");
		NAnalytics.GetSharedInstance().SetAppKey("ANALYTICS_APP_KEY");
	}

	/**
	 * Function : Unity Start
	 * Param :
	 * Return :
	 **/
	void Start() {
		// Init Ad
		AdmobManager.GetSharedInstance().LoadBandBannerTop();
		// Both banners are loaded here but hidden again at the end of Start.
		AdmobManager.GetSharedInstance().LoadRectBanner();

		Text startButtonText = _startButton.transform.Find("Text (1)").GetComponent<Text>();

		// Add Callback
		SetUIByLoadedData();
		// SetUIByLoadedData fills _lastPackageIndex and the selected pack and stage before the
		// stage-select UI is built and before any SetPage call.
		StageUIController._sharedInstance.InitStageSelectUI();
		_moreGamesButton.onClick.AddListener(()=> {
			if (Application.platform == RuntimePlatform.Android) {
				Application.OpenURL("https://play.google.com/store/apps/dev?id=DEVELOPER_ID");
			} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
				Application.OpenURL("https://itunes.apple.com/developer/sample-developer/id000000000");
			}
		});
		// Hides the banners, marks GameScene as current and loads the saved next stage. The scene
		// load starts only inside LoadStageData's completion callback.
		_quickStartButton.onClick.AddListener(()=> {
			Debug.Log("Quick Start Button Click");
			AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
			AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

			GameData.prevScene = GameData.currScene;
			GameData.currScene = PublicEnums.SCENESTATE.GameScene;
			GameDataManager.GetSharedInstance().LoadStageData(GameData._selectedPackIndex, GameData._selectedStageIndex, ()=> {
			AsyncOperation nextSceneLoadingOperation = SceneManager.LoadSceneAsync("GameScene");

			// Centres the loading image and makes it transparent so ProcessLoading can fade it in
			// as the load progresses.
			Image loadingImage = GameObject.Find("LoadingImage").GetComponent<Image>();
			loadingImage.rectTransform.anchoredPosition = Vector3.zero;
			loadingImage.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

			StartCoroutine(ProcessLoading(loadingImage, nextSceneLoadingOperation));
			});
		});
		// Opens the stage list at the last played pack; the first-start flag is passed once and
		// then cleared.
		_startButton.onClick.AddListener(()=> {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			Debug.Log("Start Button Click");
			StartCoroutine(AdmobManager.GetSharedInstance().ShowInterstitial(0.0f));
			SetOnOffTopMenuUI(false);
			SetOnOffStageUI(true);

			StageUIController._sharedInstance.SetPage(_lastPackageIndex, false, _isFirstStart);
			_isFirstStart = false;
		});
		_rateButton.onClick.AddListener(()=> {
			Debug.Log("Rate Button Click");
		});
		_shopButton.onClick.AddListener(()=> {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			Debug.Log("Shop Button Click");
			PopupController.ShopUIInstance(1);
		});
		// When signed in, shows achievements. Otherwise it authenticates again and resets the
		// interstitial timer on either outcome.
		_gameCenterAndroidButton.onClick.AddListener(()=> {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			if (Social.localUser.authenticated) {
				GooglePlayServiceManager.GetSharedInstance().ShowAchievement();
				Debug.Log("Game Center Button Click");
				_isShowAchievement = true;
			} else {
				GooglePlayServiceManager.GetSharedInstance().GooglePlayAuthenticate(()=> {
					AdmobManager.GetSharedInstance().ResetInterstitialTimer();
				}, ()=> {
					AdmobManager.GetSharedInstance().ResetInterstitialTimer();
				});
			}
		});
		_gameCenterButton.onClick.AddListener(()=> {
			
		});
		_shareButton.onClick.AddListener(()=>{
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			Debug.Log("Share Button Click");
			ShareActionController.ShareAction("Balloon Animal Pop", "Url");
		});
		_settingButton.onClick.AddListener(()=> {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			Debug.Log("Setting Button Click");
			PopupController.SettingUIInstance();
		});
		// Acts only when the chapter clear state for the current page is true. It then saves every
		// stage 0 to _maxPackStage-1 of that page with the value 3 and loads NewMenuScene.
		_cheatButton.onClick.AddListener(()=> {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			Debug.Log("Cheat Button Click");

			if (GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[StageUIController._sharedInstance._currPageIndex]) {
				for (int i = 0; i < GameData._maxPackStage; ++i) {
					GameDataManager.GetSharedInstance().SaveClearStage(StageUIController._sharedInstance._currPageIndex, i, 3);
				}
				SceneManager.LoadScene("NewMenuScene");
			}
		});
		// Any mode other than BlockDown switches to BlockDown, and BlockDown switches to BlockUp;
		// the label follows the new mode.
		_changeModeButton.onClick.AddListener(delegate {
			if (GameData.gameMode == PublicEnums.GAMEMODE.BlockDown) {
				GameData.gameMode = PublicEnums.GAMEMODE.BlockUp;
				_changeModeButton.transform.FindChild("Text").GetComponent<Text>().text = "Up";
			} else {
				GameData.gameMode = PublicEnums.GAMEMODE.BlockDown;
				_changeModeButton.transform.FindChild("Text").GetComponent<Text>().text = "Down";
			}
		});

		// Banner
		AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
		AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

		// The Android button is shown and the other is hidden on every platform.
		_gameCenterAndroidButton.gameObject.SetActive(true);
		_gameCenterButton.gameObject.SetActive(false);

		// After a game, NextPage goes straight to the stage list. Otherwise the back button on the
		// top menu asks whether to quit.
		if (GameData.prevScene == PublicEnums.SCENESTATE.GameScene) {
			StartCoroutine(NextPage());
		} else {
			AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
			AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(()=> {
				// A null from every Find means no popup is open, so the quit popup opens. Its
				// first callback kills the process, and the others re-arm this handler through
				// ExitGamePopup or hide the rectangle banner. With a popup open, the handler is
				// only re-armed.
				if (GameObject.Find("Popup_OK") == null && GameObject.Find("ShopUI") == null && GameObject.Find("SettingUI") == null && GameObject.Find("Setting_Apple_UI") == null) {
					PopupController.OkInstance("End_Title", "End_Quit", true, ()=> {
						System.Diagnostics.Process.GetCurrentProcess().Kill();
					}, null, ()=> {
						ExitGamePopup();
					}, ()=> {
						AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);
					}, false);
				} else {
					ExitGamePopup();
				}
			});
		}
	}

	/**
	 * Function : Unity Update
	 * Param :
	 * Return :
	 **/
	void Update() {
		// Only in debug builds, pressing A loads the editor scene.
		if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.A)) {
			SceneManager.LoadScene("EditerScene");
		}
	}

	/**
	 * Function : Set On/Off Top Menu UI
	 * Param :
	 * - bool isOn
	 * Return :
	 **/
	public void SetOnOffTopMenuUI(bool isOn) {
		// Activates one anchor and slides the other 3000 units off to the side, so only one panel
		// is active at the origin.
		_topMenuUIAnchor.SetActive(isOn);
		_stageUIAnchor.SetActive(!isOn);

		_topMenuUIAnchor.transform.localPosition = isOn ? Vector3.zero : new Vector3(-3000.0f, 0.0f, 0.0f);
		_stageUIAnchor.transform.localPosition = isOn ? new Vector3(3000.0f, 0.0f, 0.0f) : Vector3.zero;

		// Turning the menu off leaves the back handler alone; both callers that pass false call
		// SetOnOffStageUI(true) next, and that replaces it.
		if (isOn == true) {
			AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(()=> {
				if (GameObject.Find("Popup_OK") == null && GameObject.Find("ShopUI") == null && GameObject.Find("SettingUI") == null && GameObject.Find("Setting_Apple_UI") == null) {
					PopupController.OkInstance("End_Title", "End_Quit", true, ()=> {
						System.Diagnostics.Process.GetCurrentProcess().Kill();
					}, null, ()=> {
						ExitGamePopup();
					}, ()=> {
						AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);
					}, false);
				} else {
					ExitGamePopup();
				}
			});
		}
	}

	/**
	 * Function : Set On/Off Stage UI
	 * Param :
	 * - bool isOn
	 * Return :
	 **/
	public void SetOnOffStageUI(bool isOn) {
		// The back handler calls SetOnOffStageUI(false) first, because that call clears back
		// events. Reversing the two calls would erase the quit handler that
		// SetOnOffTopMenuUI(true) installs.
		if (isOn == true) {
			_packUI.transform.localPosition = Vector3.zero;
			_packUI.SetActive(true);
			AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
			AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(()=> {
				MenuSceneUIController._sharedInstance.SetOnOffStageUI(false);
				MenuSceneUIController._sharedInstance.SetOnOffTopMenuUI(true);
			});
		} else {
			_packUI.SetActive(false);
			AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
		}

		// Mirrors SetOnOffTopMenuUI: the stage anchor sits at the origin when shown and 3000 units
		// to the right when hidden.
		_stageUIAnchor.SetActive(isOn);
		_topMenuUIAnchor.SetActive(!isOn);

		_topMenuUIAnchor.transform.localPosition = isOn ? new Vector3(-3000.0f, 0.0f, 0.0f) : Vector3.zero;
		_stageUIAnchor.transform.localPosition = isOn ? Vector3.zero : new Vector3(3000.0f, 0.0f, 0.0f);
	}

	/**
	 * Function : Is First Run
	 * Param :
	 * - bool isOnlyCheck
	 * Return :
	 **/
	private bool IsFirstRun(bool isOnlyCheck) {
		// With isOnlyCheck true, this only reports whether the FIRST_RUN key is absent. Otherwise
		// the first call creates the key, grants 3 of each of the three items and returns true,
		// and every later call returns false. The grant therefore happens once while the key stays
		// stored.
		if (isOnlyCheck == true) {
			if (PlayerPrefs.HasKey("FIRST_RUN")) {
				return false;
			} else {
				return true;
			}
		} else {
			if (PlayerPrefs.HasKey("FIRST_RUN")) {
				return false;
			} else {
				PlayerPrefs.SetInt("FIRST_RUN", 0);

				// 아이템 3개 주기
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.RemoveOne, 3);
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.HorizontalUpgrade, 3);
				GameDataManager.GetSharedInstance().SaveGetItem(PublicEnums.ITEMTYPE.VerticalPaint, 3);

				return true;
			}
		}
	}

	/**
	 * Function : Authorized Success Callback
	 * Param :
	 * Return :
	 **/
	private void AuthorizedSuccessCallback() {
		// IsFirstRun(false) is called for its one-time item grant; its return value changes
		// nothing here.
		if (IsFirstRun(false)) {
		}

		_gameCenterAndroidButton.interactable = true;

		// Android updates the button under SettingUI, other platforms the one under
		// Setting_Apple_UI. Transform.Find reaches these children even though Awake made them
		// inactive, but PopupUI itself must be active for GameObject.Find.
		if (Application.platform == RuntimePlatform.Android) {
			GameObject.Find("PopupUI").transform.Find("SettingUI/Popup/Button_LogINOUT/Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_Out");
		} else {
			GameObject.Find("PopupUI").transform.Find("Setting_Apple_UI/Popup/Button_LogINOUT/Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_Out");
		}
	}

	/**
	 * Function : Play Bgm
	 * Param :
	 * Return :
	 **/
	private IEnumerator PlayBgm() {
		// Waits 0.1 seconds, then plays BGM track 0 at volume 1.0.
		yield return new WaitForSeconds(0.1f);

		AudioManager.GetSharedInstance().PlayBGM(0, 1.0f);		
	}

	/**
	 * Function : Sign In GPGS
	 * Param :
	 * Return :
	 **/
	private void SignInGPGS() {
		// On failure it runs the same one-time grant and enables the button, so either outcome
		// leaves the button usable.
		GooglePlayServiceManager.GetSharedInstance().GooglePlayAuthenticate(AuthorizedSuccessCallback, ()=> {
			IsFirstRun(false);

			_gameCenterAndroidButton.interactable = true;

			Debug.Log("GooglePlayAuthenticate Failed");
		});
	}

	/**
	 * Function : Set UI By Load
	 * Param :
	 * Return :
	 **/
	public void SetUIByLoadedData() {
		_lastPackageIndex = GameDataManager.GetSharedInstance().GetLastPackIdx();
		_lastStageIndex = GameDataManager.GetSharedInstance().GetLastStageIdx();
		// The selected stage is the saved stage plus one, while the pack is kept as stored, and
		// only the pack gets +1 in the labels. Example: last pack 0 and last stage 4 give pack 0
		// and stage 5. The label then reads "1-5" and the pack title replaces "*" with "1".
		GameData._selectedStageIndex = _lastStageIndex+1;
		GameData._selectedPackIndex = _lastPackageIndex;

		Text stageIndexText = _quickStartButton.transform.FindChild("StageIndexText").GetComponent<Text>();
		stageIndexText.text = (GameData._selectedPackIndex+1) + "-" + GameData._selectedStageIndex;

		Text startButtonText = _startButton.transform.Find("Text (1)").GetComponent<Text>();
		startButtonText.GetComponent<TextLocalizationController>().SetLocalizationStringWithReplace("Title_Pack", "*", (_lastPackageIndex+1).ToString());
	}

	/**
	 * Function : Purchase Success Callback
	 * Param :
	 * - string productID
	 * Return :
	 **/
	private void PurchaseSuccessCallback(string productID) {
		// Grants the same items and packs as the handler assigned in Awake, without logging the
		// product ID.
		AdmobManager.GetSharedInstance().isShowIAP = true;

		switch (productID) {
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

	/**
	 * Function : Process Loading
	 * Param :
	 * - Image image
	 * - AsyncOperation asyncOperation
	 * Return :
	 **/
	private IEnumerator ProcessLoading(Image image, AsyncOperation asyncOperation) {
		// Alpha follows load progress each frame, so progress 0.45 gives alpha 0.45. Unity reports
		// the loading phase only up to 0.9, so the loop stops there and the image is set fully
		// opaque.
		while (asyncOperation.progress < 0.9f) {
			image.color = new Color(1.0f, 1.0f, 1.0f, asyncOperation.progress);

			yield return null;
		}

		image.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	/**
	 * Function : Exit Game Popup
	 * Param :
	 * Return :
	 **/
	private void ExitGamePopup() {
		// Installs the same quit-prompt handler as Start and SetOnOffTopMenuUI. It calls itself
		// again only from callbacks, so each back press re-arms the handler instead of looping.
		AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(()=> {
			if (GameObject.Find("Popup_OK") == null && GameObject.Find("ShopUI") == null && GameObject.Find("SettingUI") == null && GameObject.Find("Setting_Apple_UI") == null) {
				PopupController.OkInstance("End_Title", "End_Quit", true, ()=> {
					System.Diagnostics.Process.GetCurrentProcess().Kill();
				}, null, ()=> {
					ExitGamePopup();
				}, ()=> {
					AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);
				}, false);
			} else {
				ExitGamePopup();
			}
		});
	}

	/**
	 * Function : Next Page
	 * Param :
	 * Return :
	 **/
	private IEnumerator NextPage() {
		// Makes the loading image opaque at the centre while it switches to the stage list. After
		// 0.5 seconds it puts the image back at its earlier position.
		Image loadingImage = GameObject.Find("LoadingImage").GetComponent<Image>();
		Vector3 startPos = loadingImage.transform.localPosition;
		loadingImage.rectTransform.anchoredPosition = Vector3.zero;
		loadingImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

		SetOnOffTopMenuUI(false);
		SetOnOffStageUI(true);

		yield return new WaitForSeconds(0.5f);

		loadingImage.transform.localPosition = startPos;

		// Opens the next pack only if the game asked to scroll and that pack exists. With 4
		// chapter entries, pack 2 opens page 3; pack 3 gives 4, which is not below 4, so the last
		// saved pack opens.
		if (GameData._isScrollNextPage == true && GameData._selectedPackIndex+1 < MenuSceneManager._chapterStageCount.Length) {
			StageUIController._sharedInstance.SetPage(GameData._selectedPackIndex+1, false, true);
		} else {
			StageUIController._sharedInstance.SetPage(_lastPackageIndex, false, true);
		}
		// Clearing both flags makes later start-button presses and returns behave normally.
		_isFirstStart = false;
		GameData._isScrollNextPage = false;
	}

	/**
	 * Function : Unity On Destroy
	 * Param :
	 * Return :
	 **/
	void OnDestroy() {
		// Clears the static reference set in Awake, so scripts reading it after this object is
		// destroyed get null.
		_sharedInstance = null;
	}
}
