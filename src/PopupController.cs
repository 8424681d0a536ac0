using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using MinimalJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static PublicEnums;


public class PopupController : MonoBehaviour
{
    public delegate void VoidCallback();

    // static 인스턴스
    static PopupController _instance;
    static PopupController _optionInstacne;
    static PopupController _shopInstance;
    static PopupController _pauseInstance;
    static PopupController _creditInstance;
    static PopupController _yesNoInstance;
    static PopupController _yesInstance;
    static PopupController _helpInstance;
    static PopupController _languageInstance;
    static PopupController _getItemInstance;
    static PopupController _termsInstance;
    static PopupController _termsCheckInstance;
    Animation popupAnimation;
    string enter_animationClipName;
    string exit_animationClipName;
    public Vector3 startPos;
    public bool isClicked = false;

    VoidCallback successCallback;
    VoidCallback cancleCallback;
    VoidCallback resetCallback;
    VoidCallback yesCallback;
    VoidCallback noCallback;

    // 소멸자 인스턴스 초기화 =================================================================
    void OnDestroy()
    {
        _instance = null;
        _creditInstance = null;
        _shopInstance = null;
        _optionInstacne = null;
        _pauseInstance = null;
        _yesNoInstance = null;
        _yesInstance = null;
        _helpInstance = null;
        _languageInstance = null;
        _getItemInstance = null;
        _termsInstance = null;
        _termsCheckInstance = null;
    }

    // Instance 인스턴스 초기화 ===============================================================
    public static PopupController GetSharedInstance()
    {
        return _instance;
    }

    // 인스턴스 생성 =========================================================================
    // 스테이지 정보팝업
    public static PopupController StageInfoInstance(int stage, VoidCallback SuccessCallback)
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("StageInfoUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitStageInfoPopup(stage, SuccessCallback);

        return _instance;
    }

    //미션 정보 팝업
    public static PopupController MissionInfoInstance(VoidCallback SuccessCallback)
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("MissionInfoUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitMissionInfoPopup(SuccessCallback);
        return _instance;
    }

    // 스테이지 클리어 팝업
    public static PopupController StageClearInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("LevelClearUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitStageClearPopup();

        return _instance;
    }

    // 스테이지 실패 팝업 - 이어하기
    public static PopupController StageFailContinueInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("LevelFailUI_2").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitStageFailContinueInstance();

        return _instance;
    }

    // 스테이지 실패 팝업
    public static PopupController StageFailInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("LevelFailUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitStageFailInstance();

        return _instance;
    }

    // 인게임 Pause 팝업
    public static PopupController PauseInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("PausedUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _pauseInstance = Popup_Obj.AddComponent<PopupController>();
            _pauseInstance.InitPausePopupInstance(true);
        }
        else
        {
            _pauseInstance = Popup_Obj.GetComponent<PopupController>();
            _pauseInstance.InitPausePopupInstance(false);
        }
        _pauseInstance.startPos = Popup_Obj.transform.localPosition;
        _pauseInstance.isClicked = false;

        return _pauseInstance;
    }

    // 아이템 정보팝업
    public static PopupController ItemInfoInstance(VoidCallback ResetCallback)
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("ItemInfoUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitItemInfoInstance(ResetCallback);

        return _instance;
    }

    // 공지사항
    public static PopupController NoticeUIInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("NoticeUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _instance = Popup_Obj.AddComponent<PopupController>();
        }
        else
        {
            _instance = Popup_Obj.GetComponent<PopupController>();
        }
        _instance.startPos = Popup_Obj.transform.localPosition;
        _instance.isClicked = false;
        _instance.InitNoticePopup();

        return _instance;
    }

    // 설정 팝업
    public static PopupController SettingUIInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("SettingUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _optionInstacne = Popup_Obj.AddComponent<PopupController>();
            _optionInstacne.InitSettingPopup(true);
        }
        else
        {
            _optionInstacne = Popup_Obj.GetComponent<PopupController>();
            _optionInstacne.InitSettingPopup(false);
        }
        _optionInstacne.startPos = Popup_Obj.transform.localPosition;
        _optionInstacne.isClicked = false;

        return _optionInstacne;
    }

    // 크래딧 팝업
    public static PopupController CreditUIInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("CreditUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _creditInstance = Popup_Obj.AddComponent<PopupController>();
            _creditInstance.InitCreditPopup(true);
        }
        else
        {
            _creditInstance = Popup_Obj.GetComponent<PopupController>();
            _creditInstance.InitCreditPopup(false);
        }
        _creditInstance.startPos = Popup_Obj.transform.localPosition;
        _creditInstance.isClicked = false;

        return _creditInstance;
    }

    // 상점 팝업
    public static PopupController ShopUIInstance(int tabIdx)
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("ShopUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _shopInstance = Popup_Obj.AddComponent<PopupController>();
            _shopInstance.InitShopPopup(true, tabIdx);
        }
        else
        {
            _shopInstance = Popup_Obj.GetComponent<PopupController>();
            _shopInstance.InitShopPopup(false, tabIdx);
        }
        _shopInstance.startPos = Popup_Obj.transform.localPosition;
        _shopInstance.isClicked = false;

        return _shopInstance;
    }

    // Yes/No 팝업
    public static PopupController YesNoInstance(string titleId, string contentId, VoidCallback YesCallback, VoidCallback NoCallback = null, string buttonNoText = "", string buttonYesText = "")
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("Popup_YesNo").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _yesNoInstance = Popup_Obj.AddComponent<PopupController>();
            _yesNoInstance.InitYesNoPopup(titleId, contentId, YesCallback, NoCallback, buttonNoText, buttonYesText);
        }
        else
        {
            _yesNoInstance = Popup_Obj.GetComponent<PopupController>();
            _yesNoInstance.InitYesNoPopup(titleId, contentId, YesCallback, NoCallback, buttonNoText, buttonYesText);
        }
        _yesNoInstance.startPos = Popup_Obj.transform.localPosition;
        _yesNoInstance.isClicked = false;

        return _yesNoInstance;
    }

    // Ok 팝업
    public static PopupController OkInstance(string titleId, string contentId, bool onRectBanner, VoidCallback YesCallback, VoidCallback NoCallback, VoidCallback SuccessCallback, VoidCallback ResetCallback = null, bool isPause = false)
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("Popup_OK").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _yesInstance = Popup_Obj.AddComponent<PopupController>();
            _yesInstance.InitOkPopup(titleId, contentId, onRectBanner, YesCallback, NoCallback, SuccessCallback, ResetCallback, isPause);
        }
        else
        {
            _yesInstance = Popup_Obj.GetComponent<PopupController>();
            _yesInstance.InitOkPopup(titleId, contentId, onRectBanner ,YesCallback, NoCallback, SuccessCallback, ResetCallback, isPause);
        }
        _yesInstance.startPos = Popup_Obj.transform.localPosition;
        _yesInstance.isClicked = false;

        return _yesInstance;
    }

    // 도움말 팝업
    public static PopupController HelpInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("HelpUI").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _helpInstance = Popup_Obj.AddComponent<PopupController>();
            _helpInstance.InitHelpPopup(true);
        }
        else
        {
            _helpInstance = Popup_Obj.GetComponent<PopupController>();
            _helpInstance.InitHelpPopup(false);
        }
        _helpInstance.startPos = Popup_Obj.transform.localPosition;
        _helpInstance.isClicked = false;

        return _helpInstance;
    }

    // 언어 설정
    public static PopupController SettingLanguageInstance()
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("Setting_Launguage").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _languageInstance = Popup_Obj.AddComponent<PopupController>();
            _languageInstance.InitLanguagePopup(true);
        }
        else
        {
            _languageInstance = Popup_Obj.GetComponent<PopupController>();
            _languageInstance.InitLanguagePopup(false);
        }
        _languageInstance.startPos = Popup_Obj.transform.localPosition;
        _languageInstance.isClicked = false;

        return _languageInstance;
    }

    // 아이템 지급 팝업
    public static PopupController GetItemInstance(GIFTTYPE giftType)
    {
        GameObject Popup_Obj = GameObject.Find("PopupUI").transform.Find("Popup_ReciveGift").gameObject;
        Popup_Obj.SetActive(true);
        if (Popup_Obj.GetComponent<PopupController>() == null)
        {
            _getItemInstance = Popup_Obj.AddComponent<PopupController>();
            _getItemInstance.InitGetItemPopup(true, giftType);
        }
        else
        {
            _getItemInstance = Popup_Obj.GetComponent<PopupController>();
            _getItemInstance.InitGetItemPopup(false, giftType);
        }
        _getItemInstance.startPos = Popup_Obj.transform.localPosition;
        _getItemInstance.isClicked = false;

        return _getItemInstance;
    }

    // 이용 약관 팝업
    public static PopupController TermsInstance(bool isKorean)
    {
        GameObject termsObj;
            if (isKorean) {
                termsObj = GameObject.Find("Terms_KOREAN");
            } else {
                termsObj = GameObject.Find("Terms_ENGLISH");
            }

        _termsInstance = termsObj.AddComponent<PopupController>();
        _termsInstance.InitTermsPopup(isKorean);

        _termsInstance.startPos = termsObj.transform.localPosition;
        _termsInstance.isClicked = false;
        
        return _termsInstance;
    }

    // 이용 약관 확인 팝업
    public static PopupController TermsCheckInstance(bool isKorean)
    {
        GameObject termsObj;
            if (isKorean) {
                termsObj = GameObject.Find("PopupUI").transform.Find("Terms_KOREAN_CHECK").gameObject;
            } else {
                termsObj = GameObject.Find("PopupUI").transform.Find("Terms_ENGLISH_CHECK").gameObject;
            }

        termsObj.SetActive(true);
        if (termsObj.GetComponent<PopupController>() == null)
        {
            _termsCheckInstance = termsObj.AddComponent<PopupController>();
            _termsCheckInstance.InitTermsCheckPopup(isKorean, true);
        }
        else
        {
            _termsCheckInstance = termsObj.GetComponent<PopupController>();
            _termsCheckInstance.InitTermsCheckPopup(isKorean, false);
        }
        _termsCheckInstance.startPos = termsObj.transform.localPosition;
        _termsCheckInstance.isClicked = false;

        return _termsCheckInstance;
    }
    
    public void InitTermsCheckPopup(bool isKorean, bool isFirstInit) 
    {
        Button agree_button;
        Button policy_read_button = transform.FindChild("Popup/PrivacyPolicy/Text_Terms").GetComponent<Button>();
        if (isKorean) 
        {
            Button service_read_button = transform.FindChild("Popup/Terms of Service/Text_Terms").GetComponent<Button>();
            transform.FindChild("Popup/PrivacyPolicy/Scroll View_PrivacyPolicy").GetComponent<ScrollRect>().content.localPosition = Vector3.zero;
            transform.FindChild("Popup/Terms of Service/Scroll View_Terms of Service").GetComponent<ScrollRect>().content.localPosition = Vector3.zero;

            agree_button = transform.FindChild("Popup/Terms of Service/Button_Agree").GetComponent<Button>();

            if (isFirstInit)
            {
                policy_read_button.onClick.AddListener(delegate 
                {
                    PlayButtonSound();
                    Application.OpenURL("http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon");
                });
                
                service_read_button.onClick.AddListener(delegate 
                {
                    PlayButtonSound();
                    Application.OpenURL("http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon");
                });
            }
        }
        else 
        {
            transform.FindChild("Popup/PrivacyPolicy/Scroll View").GetComponent<ScrollRect>().content.localPosition = Vector3.zero;
            
            agree_button = transform.FindChild("Popup/PrivacyPolicy/Button_Agree").GetComponent<Button>();

            if (isFirstInit)
            {
                policy_read_button.onClick.AddListener(delegate 
                {
                    PlayButtonSound();
                    
                    Application.OpenURL("http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon_en");    
                });
            }
        }

        if (isFirstInit)
        {
            agree_button.onClick.AddListener(delegate 
            {
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                PlayButtonSound();
                CloseButton();
            });
        }
        
        
        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    public void InitTermsPopup(bool isKorean) 
    {
        
        Button agree_policy_button = transform.FindChild("Popup/PrivacyPolicy/Button_Agree").GetComponent<Button>();
        Button policy_read_button = transform.FindChild("Popup/PrivacyPolicy/Text_Terms").GetComponent<Button>();
        if (isKorean) 
        {
            Button agree_service_button = transform.FindChild("Popup/Terms of Service/Button_Agree").GetComponent<Button>();
            Button service_read_button = transform.FindChild("Popup/Terms of Service/Text_Terms").GetComponent<Button>();

            agree_policy_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Image policy_check = agree_policy_button.transform.FindChild("Image_Check").GetComponent<Image>();
                Image service_check = agree_service_button.transform.FindChild("Image_Check").GetComponent<Image>();
                
                policy_check.enabled = !policy_check.enabled;
                if (policy_check.enabled && service_check.enabled)
                {
                    AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                    isClicked = true;
                    Time.timeScale = 1f;
                    StartCoroutine(ExitAnimation(0.1f));
                    StartCoroutine(DelayHide(0.3f, delegate {
                        PlayerPrefs.SetInt("IsAgreeTerms", 1);
                        SceneManager.LoadSceneAsync("NewMenuScene");
                    }));
                }
            });

            agree_service_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Image policy_check = agree_policy_button.transform.FindChild("Image_Check").GetComponent<Image>();
                Image service_check = agree_service_button.transform.FindChild("Image_Check").GetComponent<Image>();
                
                service_check.enabled = !service_check.enabled;
                if (policy_check.enabled && service_check.enabled)
                {
                    AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                    isClicked = true;
                    Time.timeScale = 1f;
                    StartCoroutine(ExitAnimation(0.1f));
                    StartCoroutine(DelayHide(0.3f, delegate {
                        PlayerPrefs.SetInt("IsAgreeTerms", 1);
                        SceneManager.LoadSceneAsync("NewMenuScene");
                    }));
                }
            });
            
            policy_read_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Application.OpenURL("http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon");    
            });

            service_read_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Application.OpenURL("http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon");    
            });
        }
        else 
        {
            agree_policy_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Image policy_check = agree_policy_button.transform.FindChild("Image_Check").GetComponent<Image>();
                policy_check.enabled = !policy_check.enabled;
                if (policy_check.enabled)
                {
                    AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                    isClicked = true;
                    Time.timeScale = 1f;
                    StartCoroutine(ExitAnimation(0.1f));
                    StartCoroutine(DelayHide(0.3f, delegate {
                        PlayerPrefs.SetInt("IsAgreeTerms", 1);
                        SceneManager.LoadSceneAsync("NewMenuScene");
                    }));
                }
            });
            
            policy_read_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Application.OpenURL("http://pf.studio.example/policy/mview_policy/?game_name=ad_balloon_en");    
            });
        }
        

        
        
        
        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                if (GameObject.Find("Popup_OK") == null) {
                    OkInstance("End_Title", "End_Quit", true, delegate {
                        System.Diagnostics.Process.GetCurrentProcess().Kill();
                    }, null, delegate {
                        ExitGamePopup();
                    }, delegate {
                        AdmobManager.GetSharedInstance().HideBanner(ADTYPE.RectBanner);
                    }, false);
                }
                else {
                    ExitGamePopup();
                }
            });
        }));
    }

    public void InitGetItemPopup(bool isFirstInit, GIFTTYPE giftType)
    {
        Button ok_button = transform.FindChild("Popup/Button_OK").GetComponent<Button>();
        if (isFirstInit) 
        {
            ok_button.onClick.AddListener(delegate {
                PlayButtonSound();
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                CloseButton();
            });
        }

        string itemStr = string.Empty;
        switch (giftType) {
            case GIFTTYPE.RemoveOne:
                itemStr = "Get_Item_Hammer";
                break;
            case GIFTTYPE.VerticalPaint:
                itemStr = "Get_Item_Paint";
                break;
            case GIFTTYPE.HorizontalUpgrade:
                itemStr = "Get_Item_Pump";
                break;
            case GIFTTYPE.AddFiveMoves:
                itemStr = "Get_Item_Moves";
                break;
        }
        transform.Find("Popup/Text_Message").GetComponent<TextLocalizationController>().SetLocalizationStringWithReplace("Get_Item_Text", "*", LocalizationManager.GetSharedInstance().GetLocalizedString(itemStr));
        
        Image giftImage = transform.FindChild("Popup/GIFT/Image_Gift").GetComponent<Image>();
        if (giftType == GIFTTYPE.AddFiveMoves) {
            giftImage.sprite = StageManager.GetInstance().spriteSwap.addFiveMovesSprite;
        } 
        else {
            giftImage.sprite = StageManager.GetInstance().spriteSwap.itemSprite[(int)giftType];
        }
        giftImage.SetNativeSize();


        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        Animation giftEffect = transform.FindChild("Popup/GIFT/Image_Gift").GetComponent<Animation>();
        giftEffect.Stop();
        giftEffect.Play("Recive_Gift");
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
            StartCoroutine(DelayCallback(0.4f, delegate {
                Time.timeScale = 0f;
                BoardController.GetInstance().matchingGuideFx.SetActive(false);
            }));
        }));
    }

    public void InitLanguagePopup(bool isFirstInit)
    {
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        if (isFirstInit) 
        {
            exit_button.onClick.AddListener(delegate {
                PlayButtonSound();
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                CloseButton();
            });
            
            Debug.Log("Language Button Set");
            for (int i = 0 ; i < 14 ; i++)
            {
                AddLanguageButtonListener(transform.Find("Popup/Scroll View/Viewport/Content/Button_" + i).GetComponent<Button>(), i);
            }
        }

        // 현재 언어 카테고리의 버튼의 x 좌표를 구함
        int localIndex = LocalizationManager.GetSharedInstance()._localIndex;
        switch (localIndex)
        {
            case 0 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_English");
                break;    

            case 1 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Korean");
                break;   

            case 2 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Chinese01");
                break;   

            case 3 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Chinese02");
                break;   

            case 4 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Japanese");
                break;   

            case 5 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Vietnamese");
                break;   
                
            case 6 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Portuguese");
                break;   
                
            case 7 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Spanish");
                break;   

            case 8 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Russian");
                break;   

            case 9 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Slovak");
                break;   

            case 10 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_French");
                break;   

            case 11 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Czech");
                break;             

            case 12 :
                transform.Find("Popup/Text_Language").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Language_Kiswahili");
                break;             
        }

        Image selectedImage = transform.Find("Popup/SelectedImage").GetComponent<Image>(); 
        selectedImage.rectTransform.anchoredPosition = transform.Find("Popup/Scroll View/Viewport/Content/Button_"+ localIndex).GetComponent<RectTransform>().anchoredPosition;

        transform.Find("Popup/Scroll View/Viewport/Content/Button_"+ localIndex).GetComponent<Button>().interactable = false;

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    void AddLanguageButtonListener(Button bt, int localIndex)
    {
        bt.onClick.AddListener(delegate {
            PlayButtonSound();
            LocalizationManager.GetSharedInstance().LoadScript(localIndex);
            AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("NewMenuScene");
            Image image = GameObject.Find("LoadingImage").GetComponent<Image>();
            image.rectTransform.anchoredPosition = Vector3.zero;
            image.color = new Color(1f, 1f, 1f, 1f);
        });
    }

    public void InitHelpPopup(bool isFirstInit)
    {
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        if (isFirstInit) 
        {
            exit_button.onClick.AddListener(delegate {
                PlayButtonSound();
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                CloseButton();
            });
        }
        
        ScrollRect currentItemScrollView = transform.FindChild("Popup/Scroll View").GetComponent<ScrollRect>();
        currentItemScrollView.StopMovement();
        currentItemScrollView.content.localPosition = new Vector3(0, 0);
        
        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    // Yes/No 팝업 인스턴스
    public void InitYesNoPopup(string titleId, string contentId, VoidCallback YesCallback, VoidCallback NoCallback, string buttonNoText, string buttonYesText)
    {
        yesCallback = YesCallback;
        noCallback = NoCallback;

        Debug.Log("Yes No " + titleId);
        
        transform.FindChild("Popup/Text_Title").GetComponent<TextLocalizationController>().SetLocalizationString(titleId);
        transform.FindChild("Popup/Text_Message").GetComponent<TextLocalizationController>().SetLocalizationString(contentId);
        
        Button yes_button = transform.FindChild("Popup/Button_Yes").GetComponent<Button>();
        Button no_button = transform.FindChild("Popup/Button_No").GetComponent<Button>();
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        yes_button.onClick.RemoveAllListeners();
        no_button.onClick.RemoveAllListeners();
        exit_button.onClick.RemoveAllListeners();

        yes_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
            if (yesCallback != null) {
                yesCallback();
            }
            CloseButton();
        });
        no_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
            if (noCallback != null) {
                noCallback();
            }
            CloseButton();
        });
        exit_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
            if (noCallback != null) {
                noCallback();
            }
            CloseButton();
        });

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    // Yes 팝업 인스턴스
    public void InitOkPopup(string titleId, string contentId, bool onRectBanner, VoidCallback YesCallback, VoidCallback NoCallback, VoidCallback SuccessCallback, VoidCallback ResetCallback, bool isPause)
    {
        yesCallback = YesCallback;
        noCallback = NoCallback;
        successCallback = SuccessCallback;
        resetCallback = ResetCallback;

        if (onRectBanner)
        {
            AdmobManager.GetSharedInstance().LoadRectBanner();
            StartCoroutine(DelayCallback(0.1f, delegate {
                if (AdmobManager.GetSharedInstance().isLoadedRectBanner) {
                    AdmobManager.GetSharedInstance().ShowBanner(PublicEnums.ADTYPE.RectBanner);
                    this.transform.FindChild("Popup").localPosition = new Vector3(0, 250);
                }
                else {
                    this.transform.FindChild("Popup").localPosition = Vector3.zero;
                }
            }));
        }
        else
        {
            transform.FindChild("Popup").localPosition = Vector3.zero;
        }
        
        transform.FindChild("Popup/Text_Title").GetComponent<TextLocalizationController>().SetLocalizationString(titleId);
        transform.FindChild("Popup/Text_Message").GetComponent<TextLocalizationController>().SetLocalizationString(contentId);

        Button ok_button = transform.FindChild("Popup/Button_OK").GetComponent<Button>();
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        ok_button.onClick.RemoveAllListeners();
        exit_button.onClick.RemoveAllListeners();

        ok_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
            CloseButton();
            if (yesCallback != null) {
                yesCallback();
            }
        });
        exit_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
            if (noCallback != null) {
                noCallback();
            }
            CloseButton();
        });

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
            if (isPause) {
                Time.timeScale = 0;
            }
        }));
    }

    public void InitShopPopup(bool isFirstInit, int tabIdx)
    {
        // 옵션 선택 오브젝트 초기화
        GameObject itemTab1 = transform.FindChild("Popup/ITEM_TAB_1_Active").gameObject;
        GameObject itemTab2 = transform.FindChild("Popup/ITEM_TAB_2_Active").gameObject;
        GameObject itemTab3 = transform.FindChild("Popup/ITEM_TAB_3_Active").gameObject;

        if (tabIdx == 1) {
            itemTab1.SetActive(true);
            itemTab2.SetActive(false);
            itemTab3.SetActive(false);
        } 
        else if (tabIdx == 2) {
            itemTab1.SetActive(false);
            itemTab2.SetActive(true);
            itemTab3.SetActive(false);
        }
        else {
            itemTab1.SetActive(false);
            itemTab2.SetActive(false);
            itemTab3.SetActive(true);
        }

        if (isFirstInit) 
        {
            Button itemTab_select_2_Button1 = itemTab1.transform.FindChild("Button_TAB_2").GetComponent<Button>();
            itemTab_select_2_Button1.onClick.AddListener(delegate {
                PlayButtonSound();
                itemTab2.SetActive(true);
                itemTab1.SetActive(false);
                itemTab3.SetActive(false);
            });
            
            Button itemTab_select_3_Button1 = itemTab1.transform.FindChild("Button_TAB_3").GetComponent<Button>();
            itemTab_select_3_Button1.onClick.AddListener(delegate {
                PlayButtonSound();
                itemTab3.SetActive(true);
                itemTab1.SetActive(false);
                itemTab2.SetActive(false);
            });

            Button itemTab_select_1_Button2 = itemTab2.transform.FindChild("Button_TAB_1").GetComponent<Button>();
            itemTab_select_1_Button2.onClick.AddListener(delegate {
                PlayButtonSound();
                itemTab1.SetActive(true);
                itemTab3.SetActive(false);
                itemTab2.SetActive(false);
            });
            
            Button itemTab_select_3_Button2 = itemTab2.transform.FindChild("Button_TAB_3").GetComponent<Button>();
            itemTab_select_3_Button2.onClick.AddListener(delegate {
                PlayButtonSound();
                itemTab3.SetActive(true);
                itemTab1.SetActive(false);
                itemTab2.SetActive(false);
            });
            
            
            Button itemTab_select_1_Button3 = itemTab3.transform.FindChild("Button_TAB_1").GetComponent<Button>();
            itemTab_select_1_Button3.onClick.AddListener(delegate {
                PlayButtonSound();
                itemTab1.SetActive(true);
                itemTab3.SetActive(false);
                itemTab2.SetActive(false);
            });

            Button itemTab_select_2_Button3 = itemTab3.transform.FindChild("Button_TAB_2").GetComponent<Button>();
            itemTab_select_2_Button3.onClick.AddListener(delegate {
                PlayButtonSound();
                itemTab2.SetActive(true);
                itemTab1.SetActive(false);
                itemTab3.SetActive(false);
            });
            
            Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
            exit_button.onClick.AddListener(delegate {
                PlayButtonSound();
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                CloseButton();
            });

            // OnClick을 통해 구매를 시도할때 Parameter를 통해 어떤 productId 가 결제요청할 제품인지 전달

            for (int i = 0; i < 4; i++)
            {
                string itemName = "Sub_ITEM_" + (i + 1);
                string productId = "bap_hammer_0" + i;
                Button buyButton = itemTab1.transform.FindChild(itemName + "/Button_Buy").GetComponent<Button>();
                buyButton.onClick.AddListener(delegate {
                    PlayButtonSound();
                    UnityInAppPurchaseManager.GetSharedInstance().InitiatingPurchase(productId);
                });
            }

            for (int i = 0; i < 4; i++)
            {
                string itemName = "Sub_ITEM_" + (i + 1);
                string productId = "bap_pump_0" + i;
                Button buyButton = itemTab2.transform.FindChild(itemName + "/Button_Buy").GetComponent<Button>();
                buyButton.onClick.AddListener(delegate {
                    PlayButtonSound();
                    UnityInAppPurchaseManager.GetSharedInstance().InitiatingPurchase(productId);
                });
            }

            for (int i = 0; i < 4; i++)
            {
                string itemName = "Sub_ITEM_" + (i + 1);
                string productId = "bap_paint_0" + i;
                Button buyButton = itemTab3.transform.FindChild(itemName + "/Button_Buy").GetComponent<Button>();
                buyButton.onClick.AddListener(delegate {
                    PlayButtonSound();
                    UnityInAppPurchaseManager.GetSharedInstance().InitiatingPurchase(productId);
                });
            }
        }

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    public void InitCreditPopup(bool isFirstInit)
    {
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        if (isFirstInit) 
        {
            exit_button.onClick.AddListener(delegate {
                PlayButtonSound();
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                CloseButton();
            });
        }
        
        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    public void InitSettingPopup(bool isFirstInit)
    {
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        Button bgm_on_button = transform.FindChild("Popup/SoundSetting/BGM_ON_OFF/On").GetComponent<Button>();
        Button bgm_off_button = transform.FindChild("Popup/SoundSetting/BGM_ON_OFF/Off").GetComponent<Button>();
        
        Button sfx_on_button = transform.FindChild("Popup/SoundSetting/SFX_ON_OFF/On").GetComponent<Button>();
        Button sfx_off_button = transform.FindChild("Popup/SoundSetting/SFX_ON_OFF/Off").GetComponent<Button>();
        
        Button support_button = transform.FindChild("Popup/Button_Support").GetComponent<Button>();
        Button help_button = transform.FindChild("Popup/Button_Help").GetComponent<Button>();
        Button setting_language_button = transform.FindChild("Popup/Button_Language").GetComponent<Button>();
        Button sign_out_button = transform.FindChild("Popup/Button_LogINOUT").GetComponent<Button>();
        Button policy_open_button = transform.FindChild("Popup/Text_Terms").GetComponent<Button>();

        if (isFirstInit) 
        {
            Text verText = transform.FindChild("Popup/Text_Ver").GetComponent<Text>();
            verText.text = "Ver. " + Application.version;
            
            policy_open_button.onClick.AddListener(delegate {
                PlayButtonSound();
                TermsCheckInstance(UnityInAppPurchaseManager.GetSharedInstance().Get_ISO_Currency() == "KRW");
            });

            setting_language_button.onClick.AddListener(delegate {
                PlayButtonSound();
                SettingLanguageInstance();
            });
            
            support_button.onClick.AddListener(delegate {
                PlayButtonSound();
                Debug.Log("mail");
                Application.OpenURL("mailto:support@studio.example?subject=Balloon%20Animal%20Pop&body=");
            });

            help_button.onClick.AddListener(delegate {
                PlayButtonSound();
                HelpInstance();
            });

            exit_button.onClick.AddListener(delegate {
                PlayButtonSound();
                AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
                CloseButton();
            });

            bgm_on_button.onClick.AddListener(delegate {
                PlayButtonSound();
                GameData._isOnBGM = !GameData._isOnBGM;
                PlayerPrefs.SetInt("IsBgmMute", GameData._isOnBGM ? 0 : 1);
                bgm_on_button.transform.parent.FindChild("Off").gameObject.SetActive(true);
                bgm_on_button.transform.parent.FindChild("On").gameObject.SetActive(false);
                AudioManager.GetSharedInstance().SetMute(!GameData._isOnBGM);
            });

            bgm_off_button.onClick.AddListener(delegate {
                PlayButtonSound();
                GameData._isOnBGM = !GameData._isOnBGM;
                PlayerPrefs.SetInt("IsBgmMute", GameData._isOnBGM ? 0 : 1);
                bgm_off_button.transform.parent.FindChild("On").gameObject.SetActive(true);
                bgm_off_button.transform.parent.FindChild("Off").gameObject.SetActive(false);
                AudioManager.GetSharedInstance().SetMute(!GameData._isOnBGM);
            });

            sfx_on_button.onClick.AddListener(delegate {
                PlayButtonSound();
                GameData._isOnSFX = !GameData._isOnSFX;
                PlayerPrefs.SetInt("IsSfxMute", GameData._isOnSFX ? 0 : 1);
                sfx_on_button.transform.parent.FindChild("Off").gameObject.SetActive(true);
                sfx_on_button.transform.parent.FindChild("On").gameObject.SetActive(false);
                AudioManager.GetSharedInstance().SetSfxMute(!GameData._isOnSFX);
            });

            sfx_off_button.onClick.AddListener(delegate {
                PlayButtonSound();
                GameData._isOnSFX = !GameData._isOnSFX;
                PlayerPrefs.SetInt("IsSfxMute", GameData._isOnSFX ? 0 : 1);
                sfx_off_button.transform.parent.FindChild("On").gameObject.SetActive(true);
                sfx_off_button.transform.parent.FindChild("Off").gameObject.SetActive(false);
                AudioManager.GetSharedInstance().SetSfxMute(!GameData._isOnSFX);
            });

            sign_out_button.onClick.AddListener(delegate 
            {
                PlayButtonSound();
                if (Social.localUser.authenticated) 
                {
                    GooglePlayServiceManager.GetSharedInstance().GooglePlayLogOut();
                    sign_out_button.transform.Find("Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_In");
                }
                else
                {
                    GooglePlayServiceManager.GetSharedInstance().GooglePlayAuthenticate(delegate 
                    {
                        AdmobManager.GetSharedInstance().ResetInterstitialTimer(); 
                        sign_out_button.transform.Find("Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_Out");
                    },

                    delegate
                    {
                        AdmobManager.GetSharedInstance().ResetInterstitialTimer(); 
                        sign_out_button.transform.Find("Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_In");
                        
                    });
                }
            });
        }
        if (Social.localUser.authenticated) 
        {
            sign_out_button.transform.Find("Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_Out");
        }
        else
        {
            sign_out_button.transform.Find("Text").GetComponent<TextLocalizationController>().SetLocalizationString("Setting_Sign_In");
        }

        if (GameData._isOnBGM) {
            bgm_on_button.gameObject.SetActive(true);
            bgm_off_button.gameObject.SetActive(false);
        }
        else {
            bgm_on_button.gameObject.SetActive(false);
            bgm_off_button.gameObject.SetActive(true);
        }

        if (GameData._isOnSFX) {
            sfx_on_button.gameObject.SetActive(true);
            sfx_off_button.gameObject.SetActive(false);
        }
        else {
            sfx_on_button.gameObject.SetActive(false);
            sfx_off_button.gameObject.SetActive(true);
        }

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }
        
    public void InitNoticePopup()
    {
        Button exit_button = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        exit_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(CloseButton);
            CloseButton();
        });
        
        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(CloseButton);
        }));
    }

    public void InitMissionInfoPopup(VoidCallback SuccessCallback)
    {
        GameObject missionInfo = GameObject.Find("Popup/MISSION (1)");

        // missionInfo 정보를 위한 캔버스 상단 미션 정보
        int count = 0;
        for (int i = 0 ; i < 4 ; i++) 
        {
            Transform missionInfoUI = missionInfo.transform.FindChild("Mission_"+ i);

            GameObject missionTopUI = GameObject.Find("TopUI/MISSION/Mission_"+ i).gameObject;

            if (missionTopUI.activeSelf)
            {
                Image image = missionInfoUI.FindChild("Image").GetComponent<Image>();
                Text text = missionInfoUI.FindChild("Text_Count").GetComponent<Text>();

                image.sprite = missionTopUI.transform.FindChild("Image").GetComponent<Image>().sprite ;
                image.SetNativeSize();

                text.text = missionTopUI.transform.FindChild("Text_Count").GetComponent<Text>().text;

                missionInfoUI.gameObject.SetActive(true);
                
                count++;
            }
            else
            {
                missionInfoUI.gameObject.SetActive(false);
            }
        }

        if (count % 2 == 0) 
        {
            if (count == 2) 
            {
                missionInfo.transform.localPosition = new Vector3(130, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(0, missionInfo.transform.localPosition.y);
            }
        }
        else 
        {
            if (count == 1) 
            {
                missionInfo.transform.localPosition = new Vector3(200, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(60, missionInfo.transform.localPosition.y);
            }
        }
        successCallback = SuccessCallback;

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Infoappear";
        exit_animationClipName = "Popup_InfoDisAppear";
        StartCoroutine(EnterAnimation(0));
        ProcessOnlySuccess(2.5f, 2);

    }
    
    // 스테이지 정보 팝업
    public void InitStageInfoPopup(int stage, VoidCallback SuccessCallback) 
    {
        Button next_button = transform.FindChild("Popup/Button").GetComponent<Button>();
        AndroidBackButtonManager.VoidCallback backButtonEvent = () => {
            ProcessOnlySuccess(0.5f);
        };
        next_button.onClick.AddListener(delegate {
            AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(backButtonEvent);
            ProcessOnlySuccess(0.5f);
        });
        next_button.onClick.AddListener(delegate {
            PlayButtonSound();
        });
        
        successCallback = SuccessCallback;

        Text stageInfoText = transform.FindChild("Popup/Text_StageInfo").GetComponent<Text>();
        stageInfoText.GetComponent<TextLocalizationController>().SetLocalizationString("Game_Mission_Stage");
        stageInfoText.text += " " + (GameData._selectedPackIndex + 1) + "-" + GameData._selectedStageIndex;

        int starState = GameDataManager.GetSharedInstance()._playerStat._stageStarStateList[GameData._selectedPackIndex][GameData._selectedStageIndex-1];
        for (int i = 0 ; i < 3 ; i ++) 
        {
            Image starImage = transform.FindChild("Popup/Image_Star_" + (i+1)).GetComponent<Image>();
            if (i < starState) 
            {
                starImage.sprite = StageManager.GetInstance().spriteSwap.ingameResultStarSprite[1];
            }
            else 
            {
                starImage.sprite = StageManager.GetInstance().spriteSwap.ingameResultStarSprite[0];
            }
            starImage.SetNativeSize();
        }

        GameObject missionInfo = GameObject.Find("Popup/MISSION_Info");

        int count = 0;
        for (int i = 0 ; i < 4 ; i++) 
        {        
            Transform missionInfoUI = missionInfo.transform.FindChild("Mission_"+ i);

            GameObject missionTopUI = GameObject.Find("TopUI/MISSION/Mission_"+ i).gameObject;

            if (missionTopUI.activeSelf)
            {
                Image image = missionInfoUI.FindChild("Image").GetComponent<Image>();
                Text text = missionInfoUI.FindChild("Text_Count").GetComponent<Text>();

                image.sprite = missionTopUI.transform.FindChild("Image").GetComponent<Image>().sprite ;
                image.SetNativeSize();

                text.text = missionTopUI.transform.FindChild("Text_Count").GetComponent<Text>().text;
                
                missionInfoUI.gameObject.SetActive(true);
                
                count ++;
            }
            else
            {
                missionInfoUI.gameObject.SetActive(false);
            }
        }

        if (count % 2 == 0) 
        {
            if (count == 2) 
            {
                missionInfo.transform.localPosition = new Vector3(130, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(0, missionInfo.transform.localPosition.y);
            }
        }
        else 
        {
            if (count == 1) 
            {
                missionInfo.transform.localPosition = new Vector3(200, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(60, missionInfo.transform.localPosition.y);
            }
        }

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
        StartCoroutine(EnterAnimation(0.2f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(backButtonEvent);
        }));
    }

    public void InitStageClearPopup() 
    {
        bool isLoadedRectangleBanner = false;
        AdmobManager.GetSharedInstance().ShowBanner(PublicEnums.ADTYPE.RectBanner, delegate {
            StageManager.GetInstance().ResetTopUIPosition();
            AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
            isLoadedRectangleBanner = true;
        });

        if (isLoadedRectangleBanner) {
            this.transform.FindChild("Popup").transform.localPosition += new Vector3(0, 200);
        }

        Button nextButton = transform.FindChild("Popup/Button_Next").GetComponent<Button>();
        Button repeatButton = transform.FindChild("Popup/Button_Retry").GetComponent<Button>();
        Button exitButton = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        Button adButton = transform.FindChild("Popup/Button_Ads").GetComponent<Button>();

        exitButton.enabled = false;
        repeatButton.enabled = false;
        nextButton.enabled = false;

        // 별갯수 저장
        StartCoroutine(StarAnimation(StageManager.GetInstance().SaveScore()));

        transform.FindChild("Popup/Text_Stage").GetComponent<Text>().text = (GameData._selectedPackIndex + 1) + "-" + GameData._selectedStageIndex;
        transform.FindChild("Popup/Image (1)/Text").GetComponent<Text>().text = string.Format("{0}", StageManager.GetInstance().GetScore().ToString("#,##0"));

        JsonObject parametersJsonInfo = new JsonObject();
        parametersJsonInfo.set("chapter_index", GameData._selectedPackIndex + 1);
        parametersJsonInfo.set("stage_index", GameData._selectedStageIndex);
        parametersJsonInfo.set("isClear", true);
        NAnalytics.GetSharedInstance().Set("stage_clear", parametersJsonInfo);

        exitButton.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            StopAllCoroutines();
            for ( int  i = 1 ; i <= 3 ; i ++) {
                transform.FindChild("Popup/Star_" + i).gameObject.SetActive(false);
            }
            ExitButton();
        });
        nextButton.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            StopAllCoroutines();
            for ( int  i = 1 ; i <= 3 ; i ++) {
                transform.FindChild("Popup/Star_" + i).gameObject.SetActive(false);
            }
            StageManager.GetInstance().NextStage();
        });
        repeatButton.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            StopAllCoroutines();
            for ( int  i = 1 ; i <= 3 ; i ++) {
                transform.FindChild("Popup/Star_" + i).gameObject.SetActive(false);
            }
            RetryButton();
        });

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                StopAllCoroutines();
                for ( int  i = 1 ; i <= 3 ; i ++) {
                    transform.FindChild("Popup/Star_" + i).gameObject.SetActive(false);
                }
                ExitButton();
            });
        }));
    }

    public void InitStageFailContinueInstance()
    {
        JsonObject parametersJsonInfo = new JsonObject();
        parametersJsonInfo.set("chapter_index", GameData._selectedPackIndex + 1);
        parametersJsonInfo.set("stage_index", GameData._selectedStageIndex);
        parametersJsonInfo.set("isClear", false);
        NAnalytics.GetSharedInstance().Set("stage_clear", parametersJsonInfo);

        bool isAdShow = false;

        // 기본 최소 미션정보 담기
        GameObject missionInfo = transform.FindChild("Popup/Mission").gameObject;

        int count = 0;
        for (int i = 0 ; i < 4 ; i++)
        {        
            Transform missionInfoUI = missionInfo.transform.FindChild("Mission_"+ (i + 1));

            GameObject missionTopUI = GameObject.Find("TopUI/MISSION/Mission_"+ i).gameObject;

            if (missionTopUI.activeSelf)
            {
                Image image = missionInfoUI.FindChild("Image").GetComponent<Image>();
                Text text = missionInfoUI.FindChild("Text_Count").GetComponent<Text>();

                image.sprite = missionTopUI.transform.FindChild("Image").GetComponent<Image>().sprite ;
                image.SetNativeSize();
                
                text.text = missionTopUI.transform.FindChild("Text_Count").GetComponent<Text>().text;
                
                missionInfoUI.gameObject.SetActive(true);
                
                count ++;
                
                if (int.Parse(text.text) <= 0)
                {
                    missionInfoUI.FindChild("Clear").gameObject.SetActive(true);
                }
                else
                {
                    missionInfoUI.FindChild("Clear").gameObject.SetActive(false);
                }
            }
            else
            {
                missionInfoUI.gameObject.SetActive(false);
            }
        }

        if (count % 2 == 0) 
        {
            if (count == 2) 
            {
                missionInfo.transform.localPosition = new Vector3(130, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(0, missionInfo.transform.localPosition.y);
            }
        }
        else 
        {
            if (count == 1) 
            {
                missionInfo.transform.localPosition = new Vector3(200, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(60, missionInfo.transform.localPosition.y);
            }
        }
        
        Button exitButton = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        Button ads_button = transform.FindChild("Popup/Button_Ads").GetComponent<Button>();
        Button move_item =  transform.FindChild("Popup/Button_BUY").GetComponent<Button>();

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                StartCoroutine(ExitAnimation(0.1f));
                StartCoroutine(DelayHide(0.5f, delegate {
                    StageFailInstance();
                }));
            });
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_Failed1");
        }));
        exitButton.onClick.AddListener(delegate {
            PlayButtonSound();
            StartCoroutine(ExitAnimation(0.1f));
            StartCoroutine(DelayHide(0.5f, delegate {
                StageFailInstance();
            }));
            if (!isAdShow) {
                JsonObject adShowJsonInfo = new JsonObject();
                adShowJsonInfo.set("is_show", false);
                NAnalytics.GetSharedInstance().Set("move_ad_show", adShowJsonInfo);
            }
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
        });
        
        move_item.onClick.AddListener( delegate {
            PlayButtonSound();
            UnityInAppPurchaseManager.GetSharedInstance().InitiatingPurchase("bap_5moves_00");
        });

        ads_button.onClick.AddListener(delegate {
            PlayButtonSound();
            AdmobManager.GetSharedInstance().AdClosedRewardVideo(delegate {
                AdmobManager.GetSharedInstance().HideBanner(ADTYPE.RectBanner);
                StageManager.GetInstance().AddMoveCount(5);
                JsonObject adShowJsonInfo = new JsonObject();
                adShowJsonInfo.set("is_show", true);
                NAnalytics.GetSharedInstance().Set("move_ad_show", adShowJsonInfo);
                StageManager.GetInstance().SetState(STAGESTATE.Drawable);
                GetSharedInstance().Close();
                isAdShow = true;
            });
            AdmobManager.GetSharedInstance().ShowRewardVideo();
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                StageManager.GetInstance().PauseGame(true);
            });
            transform.FindChild("Popup/Button_Ads/Image_Disabled").gameObject.SetActive(true);
            ads_button.interactable = false;
            
        });

        if (!AdmobManager.GetSharedInstance().IsLoadedRewardVideo()) {
            ads_button.interactable = false;
            transform.FindChild("Popup/Button_Ads/Image_Disabled").gameObject.SetActive(true);
        }
    }

    public void InitStageFailInstance()
    {
        bool isLoadedRectangleBanner = false;
        AdmobManager.GetSharedInstance().ShowBanner(PublicEnums.ADTYPE.RectBanner, delegate {
            StageManager.GetInstance().ResetTopUIPosition();
            AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
            isLoadedRectangleBanner = true;
        });
        
        if (isLoadedRectangleBanner) {
            this.transform.FindChild("Popup").transform.localPosition += new Vector3(0, 200);
        }

        transform.FindChild("Popup/Text_Stage").GetComponent<Text>().text = (GameData._selectedPackIndex + 1) + "-" + GameData._selectedStageIndex;

        // 기본 최소 미션정보 담기
        GameObject missionInfo = transform.FindChild("Popup/Mission").gameObject;

        int count = 0;
        for (int i = 0 ; i < 4 ; i++)
        {        
            Transform missionInfoUI = missionInfo.transform.FindChild("Mission_"+ (i + 1));

            GameObject missionTopUI = GameObject.Find("TopUI/MISSION/Mission_"+ i).gameObject;

            if (missionTopUI.activeSelf)
            {
                Image image = missionInfoUI.FindChild("Image").GetComponent<Image>();
                Text text = missionInfoUI.FindChild("Text_Count").GetComponent<Text>();

                image.sprite = missionTopUI.transform.FindChild("Image").GetComponent<Image>().sprite ;
                image.SetNativeSize();
                
                text.text = missionTopUI.transform.FindChild("Text_Count").GetComponent<Text>().text;
                
                missionInfoUI.gameObject.SetActive(true);
                count ++;
                
                if (int.Parse(text.text) <= 0)
                {
                    missionInfoUI.FindChild("Clear").gameObject.SetActive(true);
                }
                else
                {
                    missionInfoUI.FindChild("Clear").gameObject.SetActive(false);
                }
            }
            else
            {
                missionInfoUI.gameObject.SetActive(false);
            }
        }

        if (count % 2 == 0) 
        {
            if (count == 2) 
            {
                missionInfo.transform.localPosition = new Vector3(130, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(0, missionInfo.transform.localPosition.y);
            }
        }
        else 
        {
            if (count == 1) 
            {
                missionInfo.transform.localPosition = new Vector3(200, missionInfo.transform.localPosition.y);
            }
            else 
            {
                missionInfo.transform.localPosition = new Vector3(60, missionInfo.transform.localPosition.y);
            }
        }

        Button repeatButton = transform.FindChild("Popup/Button_Retry").GetComponent<Button>();
        Button exitButton = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        Button ads_button = transform.FindChild("Popup/Button_Ads").GetComponent<Button>();

        bool isAdShow = false;

        repeatButton.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            RetryButton();
        });
        
        exitButton.onClick.AddListener(delegate {
            PlayButtonSound();
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            if (!isAdShow) {
                JsonObject parametersJsonInfo = new JsonObject();
                parametersJsonInfo.set("is_show", false);
                NAnalytics.GetSharedInstance().Set("move_ad_show", parametersJsonInfo);
            }
            ExitButton();
        });
        
        ads_button.onClick.AddListener(delegate {
            PlayButtonSound();
            if(!StageManager.GetInstance().isGetItemByAd)
            {
                AdmobManager.GetSharedInstance().AdClosedRewardVideo(delegate {
                    StageManager.GetInstance().isGetItemByAd = true;
                    StageManager.GetInstance().OpenGetItemPopup();
                    JsonObject parametersJsonInfo = new JsonObject();
                    parametersJsonInfo.set("is_show", true);
                    NAnalytics.GetSharedInstance().Set("move_ad_show", parametersJsonInfo);
                    isAdShow = true;
                });
                AdmobManager.GetSharedInstance().ShowRewardVideo();
            }
        });

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                ExitButton();
            });
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_Failed2");
        }));
    }

    public void InitPausePopupInstance(bool isFirstInit)
    {
        Button exitButton = transform.FindChild("Popup/Button_Exit").GetComponent<Button>();
        Button repeatButton = transform.FindChild("Popup/Button_Retry").GetComponent<Button>();
        Button continueButton = transform.FindChild("Popup/Button_Continue").GetComponent<Button>();

        if (isFirstInit) 
        {
            exitButton.onClick.AddListener(delegate {
                PlayButtonSound();
                ExitButton();
            });

            repeatButton.onClick.AddListener(delegate {
                PlayButtonSound();
                RetryButton();
            });

            continueButton.onClick.AddListener(delegate {
                PlayButtonSound();
                successCallback = delegate {
                    AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                    AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                        StageManager.GetInstance().PauseGame(true);
                    });
                };
                ContinueButton();
            });
        }

        if (StageManager.GetInstance().isContinue) {
            exitButton.interactable = false;
            repeatButton.interactable = false;
        }

        transform.FindChild("Popup/Text (1)").GetComponent<Text>().text = (GameData._selectedPackIndex + 1) + "-" + GameData._selectedStageIndex;

        AudioManager.GetSharedInstance().PauseBGM();
        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, true, delegate {
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                successCallback = delegate {
                    AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                    AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                        StageManager.GetInstance().PauseGame(true);
                    });
                };
                ContinueButton();
            });
        }));
    }

    public void InitItemInfoInstance(VoidCallback ResetCallback)
    {
        ITEMTYPE itemType = StageManager.GetInstance()._itemType;
        transform.FindChild("Popup/Text").GetComponent<TextLocalizationController>().SetLocalizationString("ITEM_INFO_" + ((int)itemType - 1));

        Image itemBtick = transform.FindChild("Popup/Image/Image0").GetComponent<Image>();
        itemBtick.sprite = itemBtick.transform.GetComponent<SpriteSwap>().itemSprite[(int)itemType - 1];
        itemBtick.SetNativeSize();
        Button close_button = transform.FindChild("Popup/Button_Close").GetComponent<Button>();
        close_button.onClick.AddListener(delegate {
            PlayButtonSound();
            successCallback = delegate {
                AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                    StageManager.GetInstance().PauseGame(true);
                });
            };
            CloseButton();
        });

        resetCallback = ResetCallback;

        popupAnimation = GetComponent<Animation>();
        enter_animationClipName = "Popup_Appear";
        exit_animationClipName = "Popup_Disappear";
        StartCoroutine(EnterAnimation(0.1f, false, delegate {
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                successCallback = delegate {
                    AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
                    AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
                        StageManager.GetInstance().PauseGame(true);
                    });
                };
                CloseButton();
            });
        }));
    }

    void ProcessOnlySuccess(float delay, float exit_animation_delay = 0) {
        if (!isClicked) {
            isClicked = true;
            StartCoroutine(ExitAnimation(exit_animation_delay));
            StartCoroutine(DelayHide(delay, successCallback));
        }
    }

    void PlayButtonSound() {
        AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
    }

    void RetryButton() {
        if (!isClicked) {
            // PointerClickCallback (PointerEventData eventData) 의 작동을  가로막고 있는 EventTrigger를 제거하도록 수정
            EventTrigger eventTrigger = gameObject.GetComponent<EventTrigger>();
            if (eventTrigger != null)
            {
                eventTrigger.triggers.Clear();
            }
            isClicked = true;
            Time.timeScale = 1f;
            StartCoroutine(ExitAnimation(0.1f));
            StartCoroutine(DelayHide(0.5f, successCallback));

            AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
            AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

            // 페이드 아웃이 되면, GameScene 로드
            AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("GameScene");
            Image image = GameObject.Find("LoadingImage").GetComponent<Image>();
            image.rectTransform.anchoredPosition = Vector3.zero;
            image.color = new Color(1f, 1f, 1f, 0f);
            StartCoroutine(ProcessLoading(image, asyncOperation));
        }
    }

    void ExitButton() {
        if (!isClicked) {
            isClicked = true;
            Time.timeScale = 1f;
            StartCoroutine(ExitAnimation(0.1f));
            StartCoroutine(DelayHide(1f, successCallback));
            if (GameData._isMapEditer) {
                SceneManager.LoadScene("EditerScene");
            } else {
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

                // 페이드 아웃이 되면, NewMenuScene 로드
                AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("NewMenuScene");
                Image image = GameObject.Find("LoadingImage").GetComponent<Image>();
                image.rectTransform.anchoredPosition = Vector3.zero;
                image.color = new Color(1f, 1f, 1f, 0f);
                StartCoroutine(ProcessLoading(image, asyncOperation));
            }
        }
    }

    void ContinueButton() {
        if (!isClicked) {
            Debug.Log("ContinueButton");
            isClicked = true;
            AudioManager.GetSharedInstance().ResumeBGM();
            Time.timeScale = 1f;
            StartCoroutine(ExitAnimation(0.1f));
            StartCoroutine(DelayHide(0.5f, successCallback));
        }
    }

    public void CloseButton() {
        if (!isClicked) {
            Debug.Log("CloseButton");
            isClicked = true;
            Time.timeScale = 1f;

            if (resetCallback != null) {
                resetCallback();
                resetCallback = null;
            }
            StartCoroutine(ExitAnimation(0.1f));
            StartCoroutine(DelayHide(0.3f, successCallback));
        }
    }

    void ExitGamePopup() {
        AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(delegate {
            if (GameObject.Find("Popup_OK") == null) {
                OkInstance("End_Title", "End_Quit", true, delegate {
                    #if UNITY_ANDROID
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                    #else
                    Application.Quit();
                    #endif
                }, null, delegate {
                    ExitGamePopup();
                }, delegate {
                    AdmobManager.GetSharedInstance().HideBanner(ADTYPE.RectBanner);
                },false);
            }
            else {
                ExitGamePopup();
            }
        });
    }

    public void Close()
    {
        Destroy(this.gameObject);
    }

    IEnumerator EnterAnimation(float delay, bool isPause = false, VoidCallback enterEndCallback = null) 
    {
        popupAnimation.Stop();
        yield return new WaitForSeconds(delay);
        AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_Popup");
        this.transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        popupAnimation.clip = popupAnimation.GetClip(enter_animationClipName);
        popupAnimation.Play();
        yield return new WaitForSeconds(popupAnimation.clip.length);
        if (isPause && !isClicked) {
            Time.timeScale = 0;
            BoardController.GetInstance().matchingGuideFx.SetActive(false);
        }
        if (enterEndCallback != null) {
            enterEndCallback();
        }
    }

    IEnumerator ExitAnimation(float delay)
    {
        popupAnimation.Stop();
        yield return new WaitForSeconds(delay);
        popupAnimation.clip = popupAnimation.GetClip(exit_animationClipName);
        popupAnimation.Play();
    }

    IEnumerator DelayCallback(float delayTime, VoidCallback callback) 
    {
        yield return new WaitForSeconds(delayTime);
        if (!isClicked && callback != null)
        {
            callback();
        }
    }

    IEnumerator DelayDestroy(float delayTime, VoidCallback callback = null) 
    {
        yield return new WaitForSeconds(delayTime);

        Destroy(this.gameObject);

        if (callback != null)
        {
            callback();
        }
    }

    IEnumerator DelayHide(float delayTime, VoidCallback closeEndCallback = null) 
    {
        yield return new WaitForSeconds(delayTime);
        this.transform.localPosition = startPos;

        if (closeEndCallback != null)
        {
            closeEndCallback();
        }

        this.gameObject.SetActive(false);
    }

    IEnumerator ProcessLoading(Image image, AsyncOperation asyncOperation)
    {
        if (BoardController.GetInstance() != null) {
            BoardController.GetInstance().balloonTasticFx.SetActive(false);
            BoardController.GetInstance().blockGroup.SetActive(false);
            BoardController.GetInstance().boardTopGroup.SetActive(false);
            BoardController.GetInstance().boardGroup.SetActive(false);
        }
        while (asyncOperation.progress < 0.9f)
        {
            image.color = new Color(1f, 1f, 1f, asyncOperation.progress);
            yield return null;
        }
        image.color = new Color(1f, 1f, 1f, 1f);
    }

    IEnumerator StarAnimation(int maxStar)
    {
        for (int i = 1 ; i <= maxStar ; i ++) {
            transform.FindChild("Popup/Star_" + i).gameObject.SetActive(true);
            transform.FindChild("Popup/Star_" + i).GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "clearstar_efx", false);
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_Star" + i);
            yield return new WaitForSeconds(0.3f + (0.1f * (2 * i - 1)));
        }
        transform.FindChild("Popup/Button_Next").GetComponent<Button>().enabled = true;
        transform.FindChild("Popup/Button_Retry").GetComponent<Button>().enabled = true;
        transform.FindChild("Popup/Button_Exit").GetComponent<Button>().enabled = true;
    }
}
