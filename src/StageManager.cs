/*
 * Runs one stage of a block-matching puzzle. Awake wires scene objects and ads, then reads the
 * stage JSON. While play goes on, the class tracks score, combo, moves and mission counts.
 * LoadStageData builds the board and calls InitUI, whose stage-info popup callback enables the
 * board; ActiveReadyGoMsg then sets the state to Drawable. Other controllers reach this object
 * through GetInstance to add score, combos and mission progress, and call ProcessStageClear to
 * settle the outcome. _stageState gates drawing, items and pausing: clearing missions with moves
 * left starts BonusTime, and running out of moves ends in a clear or fail popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using Spine.Unity;
using MinimalJson;
using UnityEngine.SceneManagement;

// 스테이지를 총괄하는 매니져
public class StageManager : MonoBehaviour 
{
    /// <summary>
    /// Signature of the parameterless callbacks that DelayCallback runs after its wait.
    /// </summary>
    public delegate void VoidCallback();

    /// <summary>
    /// Finds the GameObject named "StageManager" on the first call and caches its component in the
    /// static field. OnDestroy clears that field, so after a scene reload the next call searches
    /// the new scene instead of returning a destroyed instance.
    /// </summary>
    public static StageManager GetInstance()
    {
        if(_sharedInstance == null)
            _sharedInstance = GameObject.Find("StageManager").GetComponent<StageManager>();

        return _sharedInstance;
    }

    void Awake()
    {
        // Multi-Touch disable
        Application.targetFrameRate = 60;
        // With multi-touch off, Unity reports only one touch, so board input sees a single pointer
        // at a time.
        Input.multiTouchEnabled = false;

        // Saves the outgoing scene before overwriting the current one, so prevScene names the
        // scene that led here.
        GameData.prevScene = GameData.currScene;
        GameData.currScene = PublicEnums.SCENESTATE.GameScene;

        // load and show admob banner
        AdmobManager.GetSharedInstance().LoadBandBannerTop();
        AdmobManager.GetSharedInstance().LoadRectBanner();
        AdmobManager.GetSharedInstance().LoadRewarVideo();
        // ShowInterstitial is a coroutine, so it must run on a MonoBehaviour; this object hosts it
        // with a zero delay.
        StartCoroutine(AdmobManager.GetSharedInstance().ShowInterstitial(0f));

        // GameScene 오브젝트 생성
        ObjectPool.GetInstance().OnCreate();
        EffectManager.GetInstance().Init();
        ComboBarController.GetInstance().Init();
        BoardController.GetInstance();

        spriteSwap = GetComponent<SpriteSwap>();

        _missionClearText = GameObject.Find("Direction_MISSIONCLEAR");
        _radialSlideUI = GameObject.Find("RadialSlideUI");
        _mouseGuide = GameObject.Find("MouseGuide");
        _msgResult = GameObject.Find("ResultText");
        // The progress bar component is added at runtime rather than found. ResetStage and
        // AddScore write its _value and its text.
        _scoreBar = GameObject.Find("ScoreProgressBar").AddComponent<CustomProgressBar>();
        _canvas = GameObject.Find("Canvas2");
        _fpsText = GameObject.Find("FpsText").GetComponent<Text>();

        // GameObject.Find returns only active objects, so every panel is located while still
        // active and then hidden. Later checks such as PauseGame's Find("PausedUI") == null rely
        // on a hidden panel not being found.
        GameObject.Find("StageInfoUI").SetActive(false);
        GameObject.Find("MissionInfoUI").SetActive(false);
        GameObject.Find("LevelFailUI").SetActive(false);
        GameObject.Find("PausedUI").SetActive(false);
        GameObject.Find("ItemInfoUI").SetActive(false);
        GameObject.Find("LevelClearUI").SetActive(false);
        GameObject.Find("ShopUI").SetActive(false);
        GameObject.Find("LevelFailUI_2").SetActive(false);
        GameObject.Find("Popup_ReciveGift").SetActive(false);
        GameObject.Find("Popup_OK").SetActive(false);

        // 캐릭터를 생성한다.
        character = GameObject.Find("BalloonPump").AddComponent<Character>();
        character.Reset();

        _fpsText.gameObject.SetActive(false);
        _missionClearText.SetActive(false);
        _mouseGuide.SetActive(false);
        // Keeps the position the ad-offer widget has in the scene as the slide-in target for
        // CountDownRadialSlideUI, then parks it off screen at (-680, -219). The countdown resets
        // it to that same spot.
        _radialSlideUIPos = _radialSlideUI.transform.position;
        _radialSlideUI.transform.localPosition = new Vector3(-680.0f, -219.0f);
        for(int i=0; i<_missionObject.Length; i++)
        {
            // Slot objects are found by path "MISSION/Mission_0" to "Mission_3", one per
            // MAXMISSION entry, and InitUI fills them in order.
            _missionObject[i] = GameObject.Find("MISSION/Mission_" + i).gameObject;
        }

        for(int i=0; i<_starImage.Length; i++)
        {
            // Scene star images are numbered 1 to 3 while the array runs 0 to 2. Sprite 0 is the
            // unlit star; AddScore swaps in sprite 1 when a threshold is reached.
            _starImage[i] = GameObject.Find("ScoreProgressBar/Image_Star_" + (i+1)).GetComponent<Image>();
            _starImage[i].sprite = spriteSwap.ingameGaugeStarSprite[0];
        }

        // 아이템 이펙트 관리
        for(int i=0; i<_itemFxObject.Length; i++)
        {
            // Effect objects Item_01 to Item_03 land at indices 0, 1 and 2, which UseItem uses for
            // the hammer (RemoveOne), pump (HorizontalUpgrade) and paint (VerticalPaint)
            // animations.
            _itemFxObject[i] = GameObject.Find("Item_0"+(i+1)).GetComponent<SkeletonAnimation>();
        }

        // 콤보 시 요정들 관리
        for(int i=0; i<_fairyBoys.Length; i++)
        {
            // Fairies Fairy0 to Fairy4 start hidden and are shown one at a time by OnFairyBoy as
            // the combo grows.
            _fairyBoys[i] = GameObject.Find("Fairy"+i).GetComponent<SkeletonAnimation>();
            _fairyBoys[i].gameObject.SetActive(false);
        }

        // 스테이지 데이터를 로드한다.
        if(GameData._selectedStageIndex == 0)
            StartCoroutine(LoadStageData(1));
        else      
            StartCoroutine(LoadStageData(GameData._selectedPackIndex * GameData._maxPackStage + GameData._selectedStageIndex));
    
        // PlayBgm waits 0.1 s before choosing the track from the pack index.
        StartCoroutine(PlayBgm());
    }

    // Use this for initialization
    void Start () 
    {
        // 밴드 배너 눌렀을때 띄워줄 기능
        AdmobManager.GetSharedInstance().ShowBanner(PublicEnums.ADTYPE.BandBannerTop, RepositionTopUIIsLoaded);
        // The top band banner is shown and its load callback pushes the top UI up. The bottom and
        // rectangle banners are hidden during play.
        AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerBottom);
        AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

        // The purchase success and cancel handlers both set isShowIAP to true. Success also grants
        // the bought product through PurchaseSuccessCallback.
        UnityInAppPurchaseManager.GetSharedInstance().PurchaseSuccessCallback = PurchaseSuccessCallback;
        UnityInAppPurchaseManager.GetSharedInstance().PurchaseCanceledCallback = () =>
        {
            Debug.Log("PurchaseCanceled!!");
            AdmobManager.GetSharedInstance().isShowIAP = true;
        };    
        
        // 아이템 관리
        for(int i=0; i<3; i++)
        {
            _itemButtons[i] = GameObject.Find("Button_Item_"+i);
            // _itemUIposY is overwritten on each pass, so it ends as the y of Button_Item_2.
            // OnOffItemButtons returns all three buttons to that single y.
            _itemUIposY = _itemButtons[i].transform.position.y;
        }

        // Each item button follows the same rule. If the player owns at least one of that item, it
        // is armed through ActiveItem; otherwise the shop opens on page 1, 2 or 3, but only while
        // IsDrawable is true. Button i reads _items[i].
        GameObject.Find("Button_Item_0").GetComponent<Button>().onClick.AddListener(() => 
        {
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);//SFX

            if(GameDataManager.GetSharedInstance()._playerStat._items[0] > 0) // 망치
            {
                ActiveItem(PublicEnums.ITEMTYPE.RemoveOne);
            }
            else if(this.IsDrawable())
            {
                PopupController.ShopUIInstance(1);
            }
        });
        GameObject.Find("Button_Item_1").GetComponent<Button>().onClick.AddListener(() => 
        {
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);//SFX

            if(GameDataManager.GetSharedInstance()._playerStat._items[1] > 0) // 펌프
            {
                ActiveItem(PublicEnums.ITEMTYPE.HorizontalUpgrade);
            }
            else if(this.IsDrawable())
            {
                PopupController.ShopUIInstance(2);
            }
        });
        GameObject.Find("Button_Item_2").GetComponent<Button>().onClick.AddListener(() =>
        {
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);

            if(GameDataManager.GetSharedInstance()._playerStat._items[2] > 0) // 페인트
            {
                ActiveItem(PublicEnums.ITEMTYPE.VerticalPaint);
            }
            else if(this.IsDrawable())
            {
                PopupController.ShopUIInstance(3);
            }
        });

        for(int i=0; i<3; i++)
        {
            // Writes the owned count of each item under its button. The same refresh is repeated
            // after every grant or use of an item.
            GameObject.Find("Button_Item_"+i+"/Text").GetComponent<Text>().text = GameDataManager.GetSharedInstance()._playerStat._items[i].ToString();
        }
            
        // 일시정지 버튼
        var btn = GameObject.Find("TopUI/Button_Pause").GetComponent<Button>();
        btn.onClick.AddListener(() =>
        { 
            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
            // Passes false so that a pause refused by PauseGame does not re-register the Android
            // back-button handler.
            PauseGame(false);
        });
        _radialSlideUI.GetComponent<Button>().onClick.AddListener(() =>
            {
                // The close handler is registered before the video is shown, so the reward popup
                // opens when the video closes. The offer is then hidden and its countdown stopped,
                // and a "shown" analytics event is sent.
                AdmobManager.GetSharedInstance().AdClosedRewardVideo(() => 
                {
                    StageManager.GetInstance().OpenGetItemPopup();
                });
                AdmobManager.GetSharedInstance().ShowRewardVideo();
                JsonObject parametersJsonInfo = new JsonObject();
                parametersJsonInfo.set("is_show", true);
                NAnalytics.GetSharedInstance().Set("item_ad_show", parametersJsonInfo);
                this.StopRadialSlideUI();
            }
        );
    }
    
    // Update is called once per frame
    void Update () 
    {
        #region CountDown ADItemButton
        // The ad offer is checked only from stage number 11 onward, while the state is Drawable,
        // CheckMatching or Moveable and the game is not paused. After 300 s since _rewardItemAds
        // with a video loaded, isGetItemByAd becomes true, which ends further checks in this
        // scene. The offer itself appears only if more than 5 moves remain and not every mission
        // is done. Without a loaded video, the timer restarts and the check runs again 300 s
        // later.
        if(!isGetItemByAd && (GameData._selectedPackIndex * GameData._maxPackStage + GameData._selectedStageIndex) >= 11)
            if((_stageState == PublicEnums.STAGESTATE.Drawable || _stageState == PublicEnums.STAGESTATE.CheckMatching || _stageState == PublicEnums.STAGESTATE.Moveable) && Time.timeScale != 0.0f)
            {
                DateTime endTime = DateTime.Now;
                TimeSpan timeDiff = endTime - GameData._rewardItemAds;
                if(timeDiff.TotalSeconds >= 300) // 5분
                {
                    if(AdmobManager.GetSharedInstance().IsLoadedRewardVideo())
                    {
                        isGetItemByAd = true;
                        if(int.Parse(_moveText.text) > 5 && !IsMissionAllClear(true))
                        {
                            GameData._rewardItemAds = System.DateTime.Now;
                            StartCoroutine("CountDownRadialSlideUI");    
                        }
                    }
                    else
                    {
                        GameData._rewardItemAds = System.DateTime.Now;
                    }
                }
        }
        #endregion

        // 5초 이상 팁
        if((System.DateTime.Now - guideTime).TotalSeconds >= 5 && IsDrawable() && !LineController.GetInstance().isDrawing)
        {
            guideTime = System.DateTime.Now;
            if(this._itemType == PublicEnums.ITEMTYPE.Empty && GameObject.Find("TutorialUI").transform.localPosition != Vector3.zero && Time.timeScale != 0)
            {
                StartCoroutine(BoardController.GetInstance().GuideMatching());
            }
        }
    }

    void OnDestroy()
    {
        // Clears the static cache so GetInstance does not hand out this destroyed object after the
        // scene unloads.
        _sharedInstance = null;
    }

    void RepositionTopUIIsLoaded()
    {
        // ResetTopUIPosition is guarded by isRepositionTopUI, so the 93-unit shift is never
        // applied twice.
        ResetTopUIPosition();
    }

    /// <summary>
    /// Moves TopUI up 93 units and hides AdImage. The flag ensures this happens at most once per
    /// StageManager instance.
    /// </summary>
    public void ResetTopUIPosition()
    {
        if(!isRepositionTopUI)
        {
            var TopUI = GameObject.Find("TopUI");
            TopUI.transform.localPosition += new Vector3(0, 93.0f);
            isRepositionTopUI = true;
            GameObject.Find("AdImage").SetActive(false);
        }
    }

    /// <summary>
    /// Grants one random item to the saved player stats, refreshes the three button counts, and
    /// shows the gift popup for that item.
    /// </summary>
    public void OpenGetItemPopup()
    {
        // Random.Range with ints excludes the upper bound, so idx is 1..10: RemoveOne 8/10,
        // HorizontalUpgrade 1/10 and VerticalPaint 1/10.
        int getItemIdx = UnityEngine.Random.Range(1, 11);

        PublicEnums.ITEMTYPE itemType;

        if(getItemIdx >= 1 && getItemIdx <= 8)
        {
            itemType = PublicEnums.ITEMTYPE.RemoveOne;
        }
        else if(getItemIdx == 9)
        {
            itemType = PublicEnums.ITEMTYPE.HorizontalUpgrade;
        }
        else
        {
            itemType = PublicEnums.ITEMTYPE.VerticalPaint;
        }

        GameDataManager.GetSharedInstance().SaveGetItem(itemType, 1);

        for(int i=0; i<3; i++)
        {
            GameObject.Find("Button_Item_"+i+"/Text").GetComponent<Text>().text = GameDataManager.GetSharedInstance()._playerStat._items[i].ToString();
        }

        // The gift type is found by subtracting one from the ITEMTYPE value, so the two enums must
        // keep that offset for each item.
        PopupController.GetItemInstance((PublicEnums.GIFTTYPE)((int)itemType - 1));
    }

    public void OpenMissionPopup()
    {
        // The mission popup calls MissionPopupActiveBoard when it closes, which is what starts
        // play.
        PopupController.MissionInfoInstance(MissionPopupActiveBoard);
    }

    /// <summary>
    /// Makes the board visible, starts the 0.1 s ready timer that enables drawing, binds the back
    /// button to pause, and lets the tutorial decide from the stage number whether to show itself.
    /// </summary>
    void MissionPopupActiveBoard()
    {
        // board group에 있는 컴포넌트 활성화
        BoardController.GetInstance().boardGroup.SetActive(true);
        BoardController.GetInstance().blockGroup.SetActive(true);
        BoardController.GetInstance().boardTopGroup.SetActive(true);
              
        StartCoroutine(ActiveReadyGoMsg());

        //뒤로가기 관리
        AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
        AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(() =>
        {
            StageManager.GetInstance().PauseGame(true);
        });

        // 튜토리얼
        TutorialManager.GetSharedInstance().InitTutorial(GameData._selectedPackIndex * GameData._maxPackStage + GameData._selectedStageIndex);
    }

    /// <summary>
    /// Does the same board activation and ready timer as MissionPopupActiveBoard, without rebinding
    /// the back button or starting a tutorial.
    /// </summary>
    public void TutorialPopupActiveBoard()
    {
        BoardController.GetInstance().boardGroup.SetActive(true);
        BoardController.GetInstance().blockGroup.SetActive(true);
        BoardController.GetInstance().boardTopGroup.SetActive(true);

        StartCoroutine(ActiveReadyGoMsg());
    }

    public IEnumerator LoadStageData(int stage)
    {
        // The SetBoard state makes IsDrawable false while the stage loads, so taps and item
        // buttons do nothing until ActiveReadyGoMsg switches to Drawable.
        this.SetState(PublicEnums.STAGESTATE.SetBoard);
        _stageIdx = stage;        
        
        string mapData = string.Empty;
        if(GameData._isMapEditer) // 맵 수정시
        {
            // In map-editor mode, the stage is read from "map<stage>.json" in StreamingAssets. If
            // the request reports an error, mapData stays empty and that is what gets parsed
            // below.
            WWW data = new WWW("file:///" + Application.streamingAssetsPath + "/map" + stage + ".json");
            yield return data;

            Debug.Log(Application.streamingAssetsPath + "/map" + stage);
            if(string.IsNullOrEmpty(data.error)) // 에러 없음
            {
                mapData = data.text;
            }
        }
        else
        {
            // Outside the editor, the JSON text comes from GameDataManager, which NextStage fills
            // through its LoadStageData before reloading this scene.
            mapData = GameDataManager.GetSharedInstance()._stageData;
        }

        var jsondata = JsonObject.readFrom(mapData);

        // board size
        _stageDatajson = JsonArray.readFrom(jsondata.get("board").ToString());
        _boardDatajson = JsonObject.readFrom(jsondata.get("board_size").ToString());

        // mission set
        JsonArray missionData = JsonArray.readFrom(jsondata.get("mission").ToString());
        // Clears the last stage's mission lists and slot counts so nothing carries over. InitUI
        // fills _missionIdx again and depends on this clear, because Dictionary.Add throws on a
        // key that is already present.
        _mission.Clear();
        _missionIdx.Clear();

        // mission clear
        for(int i=0; i<MAXMISSION; i++)
        {
            _missionCount[i] = 0;
            _missionText[i] = null;
        }

        // The position in the "mission" array is the MISSIONTYPE value and the number is the
        // required count; InitUI casts the index back to the type. A 0 means that mission is not
        // used.
        for (int i = 0; i < missionData.size(); i++)
        {
            _mission.Add(missionData[i].asInt());
        }

        // block ratio
        JsonArray blockRatioData = JsonArray.readFrom(jsondata.get("block_ratio").ToString());
        // Block ratios are copied into the public list for other code to read.
        blockRatio.Clear();
        for(int i=0; i<blockRatioData.size(); i++)
        {
            blockRatio.Add(blockRatioData[i].asInt());
        }

        // Only the starting move count is stored here. InitUI writes it into _moveText, and from
        // then on the text is the value that is read and changed.
        _moveCount = jsondata.get("move_count").asInt();

       // drop setting
        if(jsondata.get("drop_cards") != null)
            ObjectPool.GetInstance().SetDropBlocksType(jsondata.get("drop_cards").asArray());
        else
            ObjectPool.GetInstance().ClearDropBlocksType();

        if(jsondata.get("drop_boxs") != null)
            ObjectPool.GetInstance().SetDropBoxs(jsondata.get("drop_boxs").asArray());
        else
            ObjectPool.GetInstance().ClearDropBox(); 

        // star process
        if(jsondata.get("star1") != null)
        {
            _maxScore = jsondata.get("star1").asInt();
            if(_maxScore == 0.0f)
            {
                _maxScore = 3000.0f;
                _starPercent[0] = 30.0f;
                _starPercent[1] = 90.0f;
                _starPercent[2] = 100.0f;
            }
            else
            {
                _starPercent[0] = 100.0f;
                _starPercent[1] = jsondata.get("star2").asInt();
                _starPercent[2] = jsondata.get("star3").asInt();

                float star1 = _maxScore; // 점수 기준
                float star2 = _maxScore + (_maxScore * (_starPercent[1] - 100.0f) * 0.01f);
                float star3 = _maxScore + (_maxScore * (_starPercent[2] - 100.0f) * 0.01f);
                _maxScore = star3;
                _starPercent[0] = (star1 / _maxScore) * 100.0f;
                _starPercent[1] = (star2 / _maxScore) * 100.0f;
                _starPercent[2] = 100.0f;
            }
        }
        else
        {
            _maxScore = 3000.0f;
            _starPercent[0] = 30.0f;
            _starPercent[1] = 90.0f;
            _starPercent[2] = 100.0f;
        }

        // 보드를 세팅
        BoardController.GetInstance().InitBoard(GameData.gameMode);
        
        this.InitUI();
    }

    // 보드의 데이터를 전달해주는 함수
    public MinimalJson.JsonArray GetStageData()
    {
        return _stageDatajson;
    }

    public MinimalJson.JsonObject GetBoardData()
    {
        return _boardDatajson;
    }

    // 스테이지의 처음 UI 세팅
    public void InitUI()
    {
        // idx counts the slots filled so far. Missions are packed into consecutive slots in
        // MISSIONTYPE order, whatever their position in the JSON array.
        int idx = 0;

        // move counting text init
        GameObject topUI = GameObject.Find("TopUI");

        for(int i=0; i<MAXMISSION; i++)
        {
            _missionObject[i].SetActive(false);
        }

        // mission counting text init
        for (int i = 0; i < _mission.Count; i++)
        {
            // A type with a count of 0 does not advance idx, so the slot at the current idx gets
            // its text zeroed and stays hidden until the next used mission takes it.
            GameObject missionObject = _missionObject[idx];
            if(_mission[i] > 0)
            {
                // 텍스트 초기화
                Text text = missionObject.transform.FindChild("Text_Count").GetComponent<Text>();
                Image img = missionObject.transform.FindChild("Image").GetComponent<Image>();
                text.text = _mission[i].ToString();

                PublicEnums.MISSIONTYPE missionType = (PublicEnums.MISSIONTYPE)i;
                img.sprite = GetMissionImage(missionType);
                img.SetNativeSize();

                // SetNativeSize is overridden for the NightSky icon, which is forced to 75x75.
                if(missionType == PublicEnums.MISSIONTYPE.NightSky)
                {
                    img.rectTransform.sizeDelta = new Vector2(75, 75);
                }

                // _missionIdx maps a mission type to its slot. UpdateMission,
                // ProcessMissionAnimation and MissionObjectPos all go through it, so types not
                // used in this stage never reach a slot.
                _missionIdx.Add(missionType, idx); 

                _missionCount[idx] = _mission[i];
                _missionText[idx] = text;

                idx++;

                // 활성화
                missionObject.SetActive(true);
            }
            else
            {
                missionObject.transform.FindChild("Text_Count").GetComponent<Text>().text = "0";
                missionObject.SetActive(false);
            }

            // At most MAXMISSION slots are filled; any further used missions in the list are not
            // shown or tracked.
            if(idx >= MAXMISSION)
                break;
        }

        GameObject missionUI = GameObject.Find("TopUI/MISSION");
        // Centers the row of slots by how many are used: 1 goes to x=150, 2 to 95, 3 to 50, and 4
        // or 0 to 0.
        if(idx % 2 == 0) // 짝수
        {
            if(idx == 2)
            {
                missionUI.transform.localPosition = new Vector3(95.0f, missionUI.transform.localPosition.y);
            }
            else
            {
                missionUI.transform.localPosition = new Vector3(0.0f, missionUI.transform.localPosition.y);
            }
        }
        else // 홀수
        {
            if(idx == 1)
            {
                missionUI.transform.localPosition = new Vector3(150.0f, missionUI.transform.localPosition.y);
            }
            else
            {
                missionUI.transform.localPosition = new Vector3(50.0f, missionUI.transform.localPosition.y);
            }
        }

        GameObject moveUI = topUI.transform.FindChild("Move").gameObject;
        // The move counter text is the live move count. IsDrawable, IsStageEnd, ProcessStageClear
        // and the bonus loop all read it with int.Parse, and UpdateMoveCount and AddMoveCount
        // write it.
        _moveText = moveUI.transform.FindChild("Text").GetComponent<Text>();
        _moveText.text = _moveCount.ToString();

        // reset stage
        ResetStage();

        // 스테이지 시작 하는 팝업 활성화
        // 리뷰 요청 팝업
        if((GameData._selectedPackIndex * GameData._maxPackStage + GameData._selectedStageIndex) == 11 && !PlayerPrefs.HasKey("IsReview"))
        {
            PlayerPrefs.SetInt("IsReview", 1);

            PopupController.OkInstance("Grade_Title", "Grade_rating", false, () => 
            {
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.app");
            }, null, () =>
            {
                PopupController.StageInfoInstance(GameData._selectedStageIndex, this.MissionPopupActiveBoard);
            });
        }
        else
        {
            PopupController.StageInfoInstance(GameData._selectedStageIndex, this.MissionPopupActiveBoard);
        }
    }

    #region 보드 점수 시스템
    /// <summary>
    /// Puts score, stars, item state, combo, the skill gauge and the mission animation count back
    /// to a fresh start, and replays the slot animations.
    /// </summary>
    private void ResetStage()
    {
        // item
        _itemType = PublicEnums.ITEMTYPE.Empty;
        isItemProcess = false;

        // score;
        _score = 0.0f;
        _scoreBar._value = 0.0f;
        _scoreBar.SetText("0");

        for(int i=0; i<3; i++)
        {
            _starOn[i] = false;
            _starImage[i].sprite = spriteSwap.ingameGaugeStarSprite[0];
        }

        _activeMissionAniCount = 0;
        // 스킬 처리
        this.character.ResetSkill();

        // combo;
        _combo = 0;
        ComboBarController.GetInstance().ResetCombo(true);

        // 미션 오브젝트 애니메이션 리셋
        ResetMissionAnimation();
    }

    /// <summary>
    /// When addValue is 0, the points are computed. BonusTime gives 200; otherwise it is 5 plus a
    /// combo bonus chosen by _combo-1. For example, _combo=4 picks case 3, giving 5+10=15.
    /// _combo=12 gives 150 and shows a score effect; _combo up to 2 or above 12 gives 5. Any other
    /// addValue is added as given, with an effect only when onScoreEffect is set.
    /// </summary>
    public void AddScore(float addValue, Vector3 position = new Vector3(), bool onScoreEffect = false)
    {
        if(addValue == 0)
        {
            if(this._stageState == PublicEnums.STAGESTATE.BonusTime)
            {
                addValue = _bonusPoint;
            }
            else
            {
                var value = 0.0f;

                switch(_combo - 1)
                {
                    case 1: value = 0; break;
                    case 2: value = 5; break;
                    case 3: value = 10; break;
                    case 4: value = 20; break;
                    case 5: value = 35; break;
                    case 6: value = 55; break;
                    case 7: value = 80; break;
                    case 8: value = 105; break;
                    case 9: value = 135; break;
                    case 10: value = 175; break;
                    case 11: 
                        value = 145; 
                        EffectManager.GetInstance().ActiveScoreEffect(position, (int)(_basicPoint + value));
                        break;
                }
                
                addValue = _basicPoint + value;
            }        
        }
        else if(onScoreEffect)
            EffectManager.GetInstance().ActiveScoreEffect(position, (int)addValue);

        _score += addValue;

        // The bar has three segments: 0 to 0.26 up to star one, 0.26 to 0.61 up to star two, and
        // 0.61 to 0.92 up to star three, then 1.0. With thresholds 900/2700/3000, a score of 1800
        // is halfway through the second segment: 0.26+0.5*0.35=0.435.
        float barValue = 0;
        float percent;

        // 게이지 증가량 0.26 / 0.35 / 0.31
        if(_score < (_starPercent[0] * 0.01f) * _maxScore)
        {
            float max = (_starPercent[0] * 0.01f) * _maxScore;
            percent = _score / max;
            barValue = percent * 0.26f;
        }
        else if(_score < (_starPercent[1] * 0.01f) * _maxScore)
        {
            float min = (_starPercent[0] * 0.01f) * _maxScore;
            float max = (_starPercent[1] * 0.01f) * _maxScore;
            percent = (_score - min) / (max - min);
            barValue = 0.26f + (percent * 0.35f);

            // The first time the score passes star one, the star sprite is lit and its FX_STAR
            // animation plays. After the animation's end time, the FX object is hidden again.
            if(!_starOn[0])
            {
                _starOn[0] = true;
                _starImage[0].sprite = spriteSwap.ingameGaugeStarSprite[1];
                
                var fxStar = _starImage[0].transform.FindChild("FX_STAR");
                fxStar.gameObject.SetActive(true);
                // 애니메이션 길이 만큼만 지나서 반짝이 비활성화, Sprite 변경
                var endTime = fxStar.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ingame_star", false).endTime;
                        
                StartCoroutine(DelayCallback(endTime, () =>{
                    _starImage[0].sprite = spriteSwap.ingameGaugeStarSprite[1];
                    _starImage[0].transform.FindChild("FX_STAR").gameObject.SetActive(false);
                }));
            }
        }
        else if(_score < (_starPercent[2] * 0.01f) * _maxScore)
        {
            float min = (_starPercent[1] * 0.01f) * _maxScore;
            float max = (_starPercent[2] * 0.01f) * _maxScore;
            percent = (_score - min) / (max - min);
            barValue = 0.61f + (percent * 0.31f);

            // One large addition can jump past two thresholds, so every star up to this segment
            // that is still unlit is lit here. _starOn keeps each star from replaying its effect.
            for(int i=0; i<2; i++)
            {
                if(!_starOn[i])
                {
                    _starOn[i] = true;
                    _starImage[i].sprite = spriteSwap.ingameGaugeStarSprite[1];
                    
                    var fxStar = _starImage[i].transform.FindChild("FX_STAR");
                    fxStar.gameObject.SetActive(true);
                    // 애니메이션 길이 만큼만 지나서 반짝이 비활성화, Sprite 변경
                    var endTime = fxStar.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ingame_star", false).endTime;
                        
                    StartCoroutine(DelayCallback(endTime, () =>{
                        fxStar.parent.GetComponent<Image>().sprite = spriteSwap.ingameGaugeStarSprite[1];
                        fxStar.gameObject.SetActive(false);
                    }));
                }
            }
        }
        else
        {
            // Reaching the third threshold fills the bar and lights any star still off.
            barValue = 1.0f;

            for(int i=0; i<3; i++)
            {
                if(!_starOn[i])
                {
                    _starOn[i] = true;
                    _starImage[i].sprite = spriteSwap.ingameGaugeStarSprite[1];

                    var fxStar = _starImage[i].transform.FindChild("FX_STAR");
                    fxStar.gameObject.SetActive(true);
                    // 애니메이션 길이 만큼만 지나서 반짝이 비활성화, Sprite 변경
                    var endTime = fxStar.GetComponent<SkeletonAnimation>().state.SetAnimation(0, "ingame_star", false).endTime;
                        
                    StartCoroutine(DelayCallback(endTime, () =>{
                        fxStar.parent.GetComponent<Image>().sprite = spriteSwap.ingameGaugeStarSprite[1];
                        fxStar.gameObject.SetActive(false);
                    }));
                }
            }
        }

        _scoreBar._value = barValue;

        // Clamps the bar to 1.0.
        if(_scoreBar._value >= 1.0f)
            _scoreBar._value = 1.0f;

        // The "#,##0" format adds group separators, so 12345 is shown as "12,345" in a culture
        // that uses commas.
        _scoreBar.SetText(string.Format("{0}", ((int)_score).ToString("#,##0")));
    }

    /// <summary>
    /// _combo-1 is the combo shown to the player, so the first match only sets _combo to 1. At
    /// combo 1 the item buttons slide away. Odd combos 1, 3, 5, 7 and 9 call in fairies 0 to 4
    /// (combo/2), and each combo plays its own numbered sound.
    /// </summary>
    public void AddCombo()
    {
        _combo++;

        if(_combo - 1 > 0)
        {
            this.character.IncreaseSkillGauge();
            ComboBarController.GetInstance().UpdateCombo();

            // 콤보시 아이템 버튼 숨기기
            if((_combo - 1) == 1)
            {
                OnOffItemButtons(false);
            }

            // 요정이 등장하는 조건
            if((_combo - 1) % 2 != 0 || (_combo - 1) == 1)
            {
                StartCoroutine(OnFairyBoy(true, false, (_combo - 1) / 2));
            }
            
            if(_combo - 1 >= 1)
            {
                AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_Combo" + (_combo - 1), 1);
            }
        }       
    }

    /// <summary>
    /// A previous _combo of 10 or more uses the max-combo exit animation. A smaller non-zero combo
    /// uses the normal exit. A combo of 0 does nothing, so the item buttons are not moved.
    /// </summary>
    public void ResetCombo()
    {
        int prevCombo = _combo;
        _combo = 0;

        if(prevCombo >= 10)
        {
            ComboBarController.GetInstance().ResetCombo(true);
            StartCoroutine(OnFairyBoy(false, true));
        }
        else if(prevCombo > 0)
        {
            ComboBarController.GetInstance().ResetCombo(false);
            StartCoroutine(OnFairyBoy(false, false));
        }
    }

    /// <summary>
    /// When isOn is true, one fairy plays "framein" and then loops "dance"; indexes of 5 or more
    /// are ignored. When isOn is false, every visible fairy plays its exit animation, the coroutine
    /// waits for the end time of the last one started, hides them all, and slides the item buttons
    /// back.
    /// </summary>
    IEnumerator OnFairyBoy(bool isOn, bool isMaxCombo, int fairyIdx = -1)
    {        
        if(isOn)
        {
            if(fairyIdx < 5)
            {
                AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_FariyStart", 1);
                _fairyBoys[fairyIdx].gameObject.SetActive(true);
                
                var endTime = _fairyBoys[fairyIdx].state.SetAnimation(0, "framein", false).endTime;
                _fairyBoys[fairyIdx].state.AddAnimation(0, "dance", true, endTime);
           }
        }
        else
        {
            float endTime = 0.0f;
            if(isMaxCombo)
            {
                for(int i=0; i<_fairyBoys.Length; i++)
                {
                    if(_fairyBoys[i].gameObject.activeSelf)
                    {
                        endTime = _fairyBoys[i].state.SetAnimation(0, "combo_old", false).endTime;
                    }
                }
                AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_FariyEnd", 1);
            }
            else
            {
                for(int i=0; i<_fairyBoys.Length; i++)
                {
                    if(_fairyBoys[i].gameObject.activeSelf)
                    {
                        endTime = _fairyBoys[i].state.SetAnimation(0, "frameout", false).endTime;
                    }
                }
            }

            yield return new WaitForSeconds(endTime);
            for(int i=0; i<_fairyBoys.Length; i++)
            {
                if(_fairyBoys[i].gameObject.activeSelf)
                {
                    _fairyBoys[i].gameObject.SetActive(false);
                }
            }

            this.OnOffItemButtons(true);
        }

        yield return null;
    }
    #endregion

    public int GetCombo()
    {
        return _combo;
    }

    /// <summary>
    /// Drawable is refused while in BonusTime, so the bonus loop cannot be broken by drawing. Every
    /// other change is accepted, including leaving BonusTime for End.
    /// </summary>
    public void SetState(PublicEnums.STAGESTATE state)
    {
        // 보너스 타임에서 드로잉 불가능
        if(state == PublicEnums.STAGESTATE.Drawable && _stageState == PublicEnums.STAGESTATE.BonusTime)
            return;

        _stageState = state;
    }

    public PublicEnums.STAGESTATE GetState()
    {
        return _stageState;
    }

    /// <summary>
    /// Drawing is allowed only when the move count is above 0, the state is Drawable and no blocks
    /// are still dropping.
    /// </summary>
    public bool IsDrawable()
    {
        if(int.Parse(_moveText.text) > 0 && this._stageState == PublicEnums.STAGESTATE.Drawable && !BoardController.GetInstance().IsDroppingBlock())
            return true;

        return false;
    }

    #region 미션 관련 처리
    /// <summary>
    /// Colored missions use sprite 4 of their color set. Both fish types share the bird icon. Any
    /// type not listed returns null.
    /// </summary>
    private Sprite GetMissionImage(PublicEnums.MISSIONTYPE type)
    {
        Sprite sprite = null;
        if(type == PublicEnums.MISSIONTYPE.Blue)
            sprite = spriteSwap.blueSprite[4];
        else if(type == PublicEnums.MISSIONTYPE.Yellow)
            sprite = spriteSwap.yellowSprite[4];
        else if(type == PublicEnums.MISSIONTYPE.Green)
            sprite = spriteSwap.greenSprite[4];
        else if(type == PublicEnums.MISSIONTYPE.Pink)
            sprite = spriteSwap.pinkSprite[4];
        else if(type == PublicEnums.MISSIONTYPE.Red)
            sprite = spriteSwap.redSprite[4];
        else if(type == PublicEnums.MISSIONTYPE.RedFish)
            sprite = spriteSwap.birdMissionSprite;
        else if(type == PublicEnums.MISSIONTYPE.PurpleFish)
            sprite = spriteSwap.birdMissionSprite;
        else if(type == PublicEnums.MISSIONTYPE.Ice)
            sprite = spriteSwap.mistSprite;
        else if(type == PublicEnums.MISSIONTYPE.NightSky)
            sprite = spriteSwap.nightSkySprite[0];
        else if(type == PublicEnums.MISSIONTYPE.Cloud)
            sprite = spriteSwap.cloudSprite;
        else if(type == PublicEnums.MISSIONTYPE.Rock)
            sprite = spriteSwap.stoneSprite;
        else if(type == PublicEnums.MISSIONTYPE.Eagle)
            sprite = spriteSwap.eagleMissionSprite;
        else if(type == PublicEnums.MISSIONTYPE.AirBubble)
            sprite = spriteSwap.bubbleMissionSprite;
        else if(type == PublicEnums.MISSIONTYPE.DarkCloud)
            sprite = spriteSwap.darkCloudSprite;
        else if(type == PublicEnums.MISSIONTYPE.Cart)
            sprite = spriteSwap.cartSprite;
        else if(type == PublicEnums.MISSIONTYPE.DarkCloudMaker)
            sprite = spriteSwap.darkCloudMakerMissionSprite;

        return sprite;
    }

    /// <summary>
    /// Adds the change, which may be negative, to the move count shown on screen.
    /// </summary>
    public void UpdateMoveCount(int addValue)
    {
        // move count up dated
        int moveCount = int.Parse(_moveText.text);
        _moveText.text = (moveCount + addValue).ToString();
    }

    /// <summary>
    /// Lowers the stored count of a used mission by count, never below 0. The text is updated only
    /// on request, because ProcessMissionAnimation lowers the shown number separately. Types not
    /// used in this stage are ignored.
    /// </summary>
    public void UpdateMission(PublicEnums.MISSIONTYPE type, int count, bool textUpdate = false)
    {
        if(_missionIdx.ContainsKey(type))
        {
            int idx = _missionIdx[type];
            _missionCount[idx] -= count;

            if(_missionCount[idx] < 0)
                _missionCount[idx] = 0;

            if (textUpdate)
            {
                _missionText[idx].text = _missionCount[idx].ToString();
            }
        }
    }

    public bool IsMissionType(PublicEnums.MISSIONTYPE type)
    {
        if(_missionIdx.ContainsKey(type))
            return true;
   
        return false;
    }

    public void ActiveMissionAnimation(PublicEnums.MISSIONTYPE type, float duration)
    {
        StartCoroutine(ProcessMissionAnimation(type, duration));
    }

    /// <summary>
    /// The counter goes up before the wait and down after it, so ProcessStageClear and
    /// ActiveResultMsg hold off until every pending mission animation finishes. Each run lowers the
    /// shown number by exactly one, never below 0, whatever count UpdateMission subtracted.
    /// </summary>
    IEnumerator ProcessMissionAnimation(PublicEnums.MISSIONTYPE type, float duration)
    {
        _activeMissionAniCount++;
        yield return new WaitForSeconds(duration);

        if(_missionIdx.ContainsKey(type))
        {
            int idx = _missionIdx[type];

            // 효과 애니메이션
            Animation animation = _missionText[idx].transform.parent.GetComponent<Animation>();
            animation.Play();

            int shownCount = int.Parse(_missionText[idx].text);
            shownCount -= 1;

            if(shownCount < 0)
                shownCount = 0;

            _missionText[idx].text = shownCount.ToString();
        }
        _activeMissionAniCount--;
    }

    /// <summary>
    /// Replays the default Animation on each visible mission slot.
    /// </summary>
    public void ResetMissionAnimation()
    {
        for(int i=0; i<MAXMISSION; i++)
        {
            if(_missionObject[i].activeSelf)
            {
                Animation animation = _missionObject[i].transform.GetComponent<Animation>();
                animation.Play();
            }
        }
    }

    // 미션오브젝트 위치
    public Vector3 MissionObjectPos(PublicEnums.MISSIONTYPE type)
    {
        // The dictionary indexer throws for a type not used in this stage. The slot's position is
        // added to the MISSION container's local position, then converted to world space through
        // the container's parent.
        int idx = _missionIdx[type];
        Vector3 startPos = _missionText[idx].transform.parent.localPosition + _missionText[idx].transform.parent.parent.localPosition;
        Vector3 worldPos = _missionText[idx].transform.parent.parent.parent.TransformPoint(startPos);
        return worldPos;
    }
    #endregion

    #region 스테이지 종료 확인
    /// <summary>
    /// Returns true once moves are at or below 0 or every slot count is 0. Slots a stage does not
    /// use stay at 0, so a stage with no missions counts as cleared.
    /// </summary>
    public bool IsStageEnd()
    {
        Boolean isClearMission = true, isMoveCountZero = false;

        if(int.Parse(_moveText.text) <= 0)
            isMoveCountZero = true;
        
        for(int i=0; i<_missionCount.Length; i++)
        {
            if(_missionCount[i] > 0)
                isClearMission = false;
        }

        if(isMoveCountZero || isClearMission)
            return true;

        return false;
    }

    /// <summary>
    /// With true, the stored counts decide. With false, the numbers on screen decide, which can
    /// still be above zero while mission animations are pending; unused slots with no text are
    /// skipped.
    /// </summary>
    public bool IsMissionAllClear(bool isStandardRealValue = true)
    {
        bool isClear = true;
        for(int i=0; i<_missionCount.Length; i++)
        {
            if(isStandardRealValue)
            {
                if(_missionCount[i] > 0)
                {
                    isClear = false;
                }            
            }
            else
            {
                if(_missionText[i] != null && int.Parse(_missionText[i].text) > 0)
                {
                    isClear = false; 
                }    
            }
        }

        return isClear;
    }

    /// <summary>
    /// Returns true for a type that this stage does not use.
    /// </summary>
    public bool IsMissionClear(PublicEnums.MISSIONTYPE missionType)
    {
        bool isClear = true;

        if(_missionIdx.ContainsKey(missionType))
        {
            if(_missionCount[_missionIdx[missionType]] > 0)
                isClear = false;
        } 
           
        return isClear;
    }

    public IEnumerator ProcessStageClear()
    {
        // Polls until all pending mission animations finish, so the counts on screen match the
        // stored counts before the outcome is chosen.
        while(_activeMissionAniCount > 0)
        {
            yield return new WaitForSeconds(0.001f);
        }
                
        Boolean isClearMission = true, isMoveCountZero = false;

        if(int.Parse(_moveText.text) <= 0)
            isMoveCountZero = true;
        
        for(int i=0; i<_missionCount.Length; i++)
        {
            if(_missionCount[i] > 0)
                isClearMission = false;
        }

        // There are three outcomes. No moves with all missions done means a clear. No moves with
        // missions left means a fail. Moves left with all missions done means BonusTime. Each
        // branch checks for End, and the bonus branch also checks for BonusTime, so repeated calls
        // cannot start the same outcome twice.
        if(isMoveCountZero) // 움직임 끝남
        {
            if(isClearMission) // 미션 다 클리어
            {
                if(this._stageState != PublicEnums.STAGESTATE.End)
                {
                    SetState(PublicEnums.STAGESTATE.End);

                    // 미션 컴플릿 애니메이션
                    if(GameObject.Find("MISSION") != null)
                    {     
                        yield return new WaitForSeconds(0.25f);

                        this.StopRadialSlideUI();
                        _missionClearText.SetActive(true);
                        AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_MissionClear", 1);
                        GameObject.Find("MISSION").SetActive(false);
                        Animation missionClearAnim = _missionClearText.transform.FindChild("Set").GetComponent<Animation>();
                        missionClearAnim.Stop();
                        // Moves the banner to y=-226 and restarts its clip from the start.
                        _missionClearText.transform.localPosition = new Vector3(_missionClearText.transform.localPosition.x, -226);
                        missionClearAnim.Play("MissionClear");
                        yield return new WaitForSeconds(0.9f);
                    }

                    // 스테이지 끝
                    StartCoroutine(ActiveResultMsg(true));
                    AudioManager.GetSharedInstance().StopBGM();
                    AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_Success", 1);
                    
                    Debug.Log("Popup stage clear");
                }
            }
            else
            {
                if(this._stageState != PublicEnums.STAGESTATE.End)
                {
                    SetState(PublicEnums.STAGESTATE.End);
                    
                    // 스테이지 끝
                    StartCoroutine(ActiveResultMsg(false));
                    AudioManager.GetSharedInstance().StopBGM();
                    
                    Debug.Log("Popup stage fail");
                }
            }
        }
        else // 움직임 남았을때
        {
            if(this._stageState != PublicEnums.STAGESTATE.End && isClearMission && this._stageState != PublicEnums.STAGESTATE.BonusTime) // 보너스 타임 돌입
            {
                SetState(PublicEnums.STAGESTATE.BonusTime);
                // Stores the moves left at the start of the bonus, which ProcessBonusTime uses to
                // slow down its first steps.
                _startBonusMoveCount = int.Parse(_moveText.text);

                if(GameObject.Find("MISSION") != null)
                {
                    StopRadialSlideUI();
                    _missionClearText.SetActive(true);
                    GameObject.Find("MISSION").SetActive(false);

                    AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_UI_MissionClear", 1);

                    Animation missionClearAnim = _missionClearText.transform.FindChild("Set").GetComponent<Animation>();
                    missionClearAnim.Stop();
                    _missionClearText.transform.localPosition = new Vector3(_missionClearText.transform.localPosition.x, -226);
                    missionClearAnim.Play("MissionClear");
                    yield return new WaitForSeconds(0.5f);
                }

                StartCoroutine(ProcessBonusTime());
            }
        }
    }

    /// <summary>
    /// Used when the board has no matching blocks: after the delay, the stage ends and the plain
    /// fail popup opens, without the continue offer.
    /// </summary>
    public IEnumerator ProcessStageFail(float delay)
    {
        yield return new WaitForSeconds(delay);
        SetState(PublicEnums.STAGESTATE.End);
        
        // 스테이지 끝
        StartCoroutine(ActiveResultMsg(false, true));
        AudioManager.GetSharedInstance().StopBGM();
                    
        Debug.Log("Popup stage fail");
    }

    /// <summary>
    /// Waits for the mission animations and then one short frame before picking the popup. The
    /// fail-with-continue popup is offered only once per scene, because isContinue stays set.
    /// </summary>
    IEnumerator ActiveResultMsg(bool isClear, bool isNoMatchingBlock = false)
    {
        while(_activeMissionAniCount > 0)
        {
            yield return new WaitForSeconds(0.01f);
        }
        yield return new WaitForSeconds(0.01f);
        if(isClear)
        {
            PopupController.StageClearInstance();
        }
        else
        {
            if(!isContinue && !isNoMatchingBlock)
            {
                isContinue = true;
                PopupController.StageFailContinueInstance();
            }
            else
            {
                PopupController.StageFailInstance();
            }
        }
    }

    /// <summary>
    /// The 0.1 s wait comes before drawing is enabled. guideTime is reset at the same moment, so
    /// the first hint waits a full 5 s.
    /// </summary>
    IEnumerator ActiveReadyGoMsg()
    {
        yield return new WaitForSeconds(0.1f);
        guideTime = System.DateTime.Now;
        this.SetState(PublicEnums.STAGESTATE.Drawable);
    }

    /// <summary>
    /// Stars are counted from _starOn. The result is saved with a zero-based stage index, stage
    /// index minus one, except in map-editor mode or before data has loaded. The count is returned
    /// either way.
    /// </summary>
    public int SaveScore()
    {
        int starCount = 0;
        for(int i=0; i<_starOn.Length; i++)
        {
            if(_starOn[i])
                starCount++;
        }
        
        if(!GameData._isMapEditer && GameData._isLoadedData)
        {
            GameDataManager.GetSharedInstance().SaveClearStage(GameData._selectedPackIndex, GameData._selectedStageIndex - 1, starCount);
        }

        return starCount;
    }
    #endregion

    public int GetScore()
    {
        return (int)_score;
    }

    /// <summary>
    /// Sets the move count to the given value; it does not add to it. It shows the +5 moves gift
    /// popup and restarts the background music, which the fail path stopped. If the board needs a
    /// shuffle and the stage is not over, a shuffle follows.
    /// </summary>
    public void AddMoveCount(int moveCount)
    {
        PopupController.GetItemInstance(PublicEnums.GIFTTYPE.AddFiveMoves);
        _moveText.text = moveCount.ToString();

        StartCoroutine(PlayBgm());
    
        if(BoardController.GetInstance().CheckShuffle()) // 셔플
		{
			if(!GetInstance().IsStageEnd()) // 스테이지 종료 여부 체크
			{
				StartCoroutine(BoardController.GetInstance().ShuffleBlocks(1.0f));
			}
		}
    }

    public int GetMoveCount()
    {
        return int.Parse(_moveText.text);
    }

    public IEnumerator ProcessBonusTime() // 보드 보너스 총괄
    {
        int moveCount = int.Parse(this._moveText.text);
        // The first five bonus steps run slower. Starting a bonus with 8 moves, step one waits
        // 0.15*5=0.75 s, and with 6 moves left it waits 0.45 s. Once five or more moves are spent,
        // each step waits 0.15 s.
        float delay = _startBonusMoveCount - moveCount >= 5 ? 0.15f : 0.15f * (5 - (_startBonusMoveCount - moveCount));

        yield return new WaitForSeconds(delay);
        
        // 루프 종료
        if(moveCount <= 0 && this._stageState != PublicEnums.STAGESTATE.End)
        {
            yield return new WaitForSeconds(0.2f);

            StartCoroutine(BoardController.GetInstance().ProcessMaxPoint(false));
            Debug.Log("StageClear!");
        }
        else if(this._stageState == PublicEnums.STAGESTATE.BonusTime)
        {
            // Each bonus step spends one move and awaits CreateMaxBlock. If the state has left
            // BonusTime during the wait, nothing is done.
            _moveText.text = (int.Parse(_moveText.text) - 1).ToString();
            yield return StartCoroutine(BoardController.GetInstance().CreateMaxBlock(0));
        }
    }

    /// <summary>
    /// An item can be armed only when drawing is allowed, no item is armed, and the item info panel
    /// is not active. If InitItemTutorial returns true the tutorial takes over and the item is not
    /// armed. Otherwise the hint is hidden, valid blocks are highlighted, and the info popup opens
    /// with ResetItem as its close callback.
    /// </summary>
    public void ActiveItem(PublicEnums.ITEMTYPE itemType)
    {
        // 슈팅 가능 여부, 아이템 정보창이 안떠있으면 아이템 버튼 활성화
        if(this.IsDrawable() && this._itemType == PublicEnums.ITEMTYPE.Empty && GameObject.Find("ItemInfoUI") == null)
        {
            if(!TutorialManager.GetSharedInstance().InitItemTutorial(itemType))
            {
                BoardController.GetInstance().matchingGuideFx.SetActive(false);
                _itemType = itemType;
                BoardController.GetInstance().ShowActivatedBlock(itemType);
                PopupController.ItemInfoInstance(ResetItem);
            }
        }
    }

    /// <summary>
    /// Returns true whenever an item is armed, even when the tapped block cannot take it, so the
    /// tap is used up by item mode. Returns false only with no item armed. While isItemProcess is
    /// set, every tap is swallowed; ResetStage clears the flag.
    /// </summary>
    public bool UseItem(Block block) // 아이템 사용 처리 블럭이 변경되었으면 true 아니면 false
    {
        bool isBasicBlock = block.IsBasicBlockType();
        PublicEnums.BLOCKTYPE blockType = block.GetType();
        PublicEnums.BLOCKTYPE blockSubType = block.GetSubType();

        if(this.isItemProcess) // 현재 아이템 처리 중이면 블록 터치 못하게
        {
            return true;
        }

        if(_itemType == PublicEnums.ITEMTYPE.RemoveOne)// 망치
        {
            Boolean isPossibleBlock = false;
            
            List<Vector2> boardIdxList = new List<Vector2>();

            // The hammer accepts clouds, dark clouds, fences, sealed blocks (eagle and cloud
            // maker) and basic blocks. Any other block does nothing, but the tap still returns
            // true.
            if(blockSubType == PublicEnums.BLOCKTYPE.DarkCloud || blockType == PublicEnums.BLOCKTYPE.Cloud) // 클라우드 or 진구름
            {
                isPossibleBlock = true;
            }
            else if(blockType == PublicEnums.BLOCKTYPE.Fence) // 울타리
            {
                isPossibleBlock = true;
            }
            else if(blockType == PublicEnums.BLOCKTYPE.Eagle || blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker) // 봉인블럭
            {
                isPossibleBlock = true;
            }
            else if(isBasicBlock) // 구름 없을 때
            {
                isPossibleBlock = true;
            }

            if(isPossibleBlock)
            {
                this.isItemProcess = true;

                // item anim setting
                _itemFxObject[0].transform.localPosition = block.GetPosition() + new Vector3(10, 50);
                // Two separate timers run here. The hit lands 0.55 s before the needle animation
                // ends. At 0.35 s, the popup closes and the board's drop or rise pass starts.
                var endTime = _itemFxObject[0].state.SetAnimation(0, "01_needle", false).endTime;

                StartCoroutine(DelayCallback(endTime - 0.55f, () => 
                {
                    AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_ItemHammer", 1);
                
                    if(blockSubType == PublicEnums.BLOCKTYPE.DarkCloud || blockType == PublicEnums.BLOCKTYPE.Cloud) // 구름
                    {
                        StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);
                        block.ShowHideBlock();
                        isPossibleBlock = true;
                    }
                    else if(blockType == PublicEnums.BLOCKTYPE.Fence) // 울타리
                    {
                        StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);
                        block.ProcessChangeInfo(0, 0);
                        isPossibleBlock = true;
                    }
                    else if(blockType == PublicEnums.BLOCKTYPE.Eagle || blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker) // 봉인
                    {
                        StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);
                        block.AddPoint(1, true);

                        // Each hammer hit adds one point to a sealed block; once its point reaches
                        // 4, the block goes back to the pool.
                        if(block.GetPoint() >= 4)
                        {
                            Board board = BoardController.GetInstance().GetBoard((int)block.GetIdx().x, (int)block.GetIdx().y).GetComponent<Board>(); 
                            board.ReturnBlockPool(false, false, true);
                        }

                        isPossibleBlock = true;
                    }
                    else if(isBasicBlock) // 구름 없을 때
                    {
                        StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);	
                        Vector2 idx = block.GetIdx();
                        // boardIdxList is shared by both delayed callbacks. ProcessNightSky at
                        // 0.35 s gets the removed block's index only if the hit callback has
                        // already run.
                        boardIdxList.Add(idx);
                                    
                        Board board = BoardController.GetInstance().GetBoard((int)block.GetIdx().x, (int)block.GetIdx().y).GetComponent<Board>();
                        board.ReturnBlockPool(false, false, true);

                        board.ProcessBoardType(); // 보드 타입 처리     

                        isPossibleBlock = true;
                    }

                    GameDataManager.GetSharedInstance().SaveUseItem(PublicEnums.ITEMTYPE.RemoveOne);

                	JsonObject parametersJsonInfo = new JsonObject();
                    parametersJsonInfo.set("item_type", "remove");
                    NAnalytics.GetSharedInstance().Set("use_item", parametersJsonInfo);

                    for(int i=0; i<3; i++)
                    {
                        GameObject.Find("Button_Item_"+i+"/Text").GetComponent<Text>().text = GameDataManager.GetSharedInstance()._playerStat._items[i].ToString();
                    }
                }));

                StartCoroutine(DelayCallback(0.35f, () => 
                {
                    PopupController.GetSharedInstance().CloseButton();

                    if(BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
                    {
                        StartCoroutine(BoardController.GetInstance().ProcessDrop());
                    }
                    else
                    {
                        StartCoroutine(BoardController.GetInstance().ProcessUp());
                    }

                    BoardController.GetInstance().ProcessNightSky(boardIdxList);
                }));
            }
            
            return true;
        }
        else if(_itemType == PublicEnums.ITEMTYPE.HorizontalUpgrade) // 펌프
        {
            // The pump needs a basic, unfixed block. It upgrades using the tapped block's row with
            // -1 as the column, then runs the board pass with the third flag set.
            if(isBasicBlock && !block.IsFixedBlockType())
            {
                this.isItemProcess = true;

                // item anim setting
                _itemFxObject[1].transform.localPosition = block.GetPosition() + new Vector3(0, -130);
                _itemFxObject[1].state.SetAnimation(0, "02_pump", false);

                StartCoroutine(DelayCallback(0.3f, () => 
                {
                    AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_ItemPump", 1);


                    PopupController.GetSharedInstance().CloseButton();

                    BoardController.GetInstance().UpgradeBlock(-1, (int)block.GetIdx().y, PublicEnums.BLOCKTYPE.Empty, false);
                    StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);

                    if(BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
                    {
                        StartCoroutine(BoardController.GetInstance().ProcessDrop(false, false, true));
                    }
                    else
                    {
                        StartCoroutine(BoardController.GetInstance().ProcessUp(false, false, true));
                    }

                    GameDataManager.GetSharedInstance().SaveUseItem(PublicEnums.ITEMTYPE.HorizontalUpgrade);

                	JsonObject parametersJsonInfo = new JsonObject();
                    parametersJsonInfo.set("item_type", "upgrade");
                    NAnalytics.GetSharedInstance().Set("use_item", parametersJsonInfo);

                    for(int i=0; i<3; i++)
                    {
                        GameObject.Find("Button_Item_"+i+"/Text").GetComponent<Text>().text = GameDataManager.GetSharedInstance()._playerStat._items[i].ToString();
                    }
                }));
            }
    
            return true;
        }
        else if(_itemType == PublicEnums.ITEMTYPE.VerticalPaint) // 페인트
        {
            // Paint needs a basic, non-empty block. The effect is placed 75 units above the
            // column's top block, and PaintBlock is given the tapped column, -1 as the row, and
            // the tapped block's type.
            if(isBasicBlock && blockType != PublicEnums.BLOCKTYPE.Empty)
            {
                this.isItemProcess = true;

                // item anim setting
                _itemFxObject[2].transform.localPosition = new Vector3(block.GetPosition().x + 30, BoardController.GetInstance().GetTopBlockPosition((int)block.GetIdx().x).y + 75);
                _itemFxObject[2].state.SetAnimation(0, "03_paint", false);
                            
                StartCoroutine(DelayCallback(0.3f, () => 
                {
                    AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_ItemPaint", 1);


                    PopupController.GetSharedInstance().CloseButton();

                    BoardController.GetInstance().PaintBlock((int)block.GetIdx().x, -1, blockType);
                    StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);

                    if(BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
                    {
                        StartCoroutine(BoardController.GetInstance().ProcessDrop(false, false, true));
                    }
                    else
                    {
                        StartCoroutine(BoardController.GetInstance().ProcessUp(false, false, true));
                    }

                    GameDataManager.GetSharedInstance().SaveUseItem(PublicEnums.ITEMTYPE.VerticalPaint);

                	JsonObject parametersJsonInfo = new JsonObject();
                    parametersJsonInfo.set("item_type", "paint");
                    NAnalytics.GetSharedInstance().Set("use_item", parametersJsonInfo);

                    for(int i=0; i<3; i++)
                    {
                        GameObject.Find("Button_Item_"+i+"/Text").GetComponent<Text>().text = GameDataManager.GetSharedInstance()._playerStat._items[i].ToString();
                    }
                }));
            }
    
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Waits the given time in scaled seconds, then runs the callback. Pausing through timeScale
    /// delays it.
    /// </summary>
    IEnumerator DelayCallback(float delay, VoidCallback callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }

    /// <summary>
    /// Disarms the item and brings back the normal board highlighting; the item info popup calls
    /// this when it closes.
    /// </summary>
    public void ResetItem()
    {
        _itemType = PublicEnums.ITEMTYPE.Empty;
        BoardController.GetInstance().OnShowAvailableBlocks(true);
        BoardController.GetInstance().HighlightingBoard(false);
    }

    public void OnMouseGuide(bool isOn)
    {
        _mouseGuide.SetActive(isOn);
    }
    /// <summary>
    /// Converts a screen point at depth 10 to world space, then to viewport 0..1, and maps that
    /// onto the canvas with its center as the origin. On a 1080x1920 canvas, viewport (0.5, 0.25)
    /// gives (0, -480).
    /// </summary>
    public void SetMouseGuide(Vector3 position)
    {
        RectTransform rectTr = _canvas.GetComponent<RectTransform>();
        position = new Vector3(position.x, position.y, 10.0f);
        position = Camera.main.ScreenToWorldPoint(position);
        position = Camera.main.WorldToViewportPoint(position);

        position = new Vector2(position.x * rectTr.sizeDelta.x - rectTr.sizeDelta.x * 0.5f, position.y * rectTr.sizeDelta.y - rectTr.sizeDelta.y * 0.5f);
        _mouseGuide.transform.localPosition = position;
    }

    public void PauseGame(bool isBackButton)
    {
        GameObject pauseUI = GameObject.Find("PausedUI");
        GameObject popupReward = GameObject.Find("Popup_ReciveGift");
        GameObject shopUI = GameObject.Find("ShopUI");
        GameObject tutorialUI = GameObject.Find("TutorialUI");

        // A pause is allowed only while drawing or matching, with no item armed, no pause, gift or
        // shop panel active, TutorialUI away from the origin and no Balloon_Tastic object present.
        // When the back button caused a refused pause, the handler is cleared and bound again, so
        // the next press tries to pause again.
        if((this._stageState == PublicEnums.STAGESTATE.CheckMatching || this._stageState == PublicEnums.STAGESTATE.Drawable) 
            && this._itemType == PublicEnums.ITEMTYPE.Empty && pauseUI == null && popupReward == null && shopUI == null && tutorialUI.transform.localPosition != Vector3.zero
            && GameObject.Find("Balloon_Tastic") == null)
        {
            PopupController.PauseInstance();
        }
        else if(isBackButton)
        {
            AndroidBackButtonManager.GetSharedInstance().ClearBackButtonEvent();
            AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(() =>
            {
                PauseGame(true);
            });
        }
    }

    public void NextStage()
    {
        // Going past _maxPackStage means the pack is finished. For example, with 20 stages per
        // pack, stage 20 becomes 21 and takes the pack-end branch.
        GameData._selectedStageIndex += 1;

        if(GameData._selectedStageIndex > GameData._maxPackStage) // 챕터 끝
        {
            // If the next pack index is at or beyond _openPackageMaxIdx, the game returns to the
            // menu with a flag that scrolls it to the next page. The same happens when the next
            // pack's clear flag is not set.
            if(GameData._selectedPackIndex + 1 >= GameData._openPackageMaxIdx) // 해금 안했을 때
            {
                GameData._isScrollNextPage = true;
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

                AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("NewMenuScene");
                Image loadingImage = GameObject.Find("LoadingImage").GetComponent<Image>();
                loadingImage.rectTransform.anchoredPosition = Vector3.zero;
                loadingImage.color = new Color(1, 1, 1, 0);
                StartCoroutine(ProcessLoading(loadingImage, asyncOperation));
            }
            else if(GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[GameData._selectedPackIndex + 1]) // 다음 챕터 해금 했을 때
            {
                // When the next pack's clear flag is set, play moves to its stage 1. The stage
                // JSON is loaded first, and only its callback reloads GameScene, so LoadStageData
                // there finds the data ready.
                GameData._selectedPackIndex += 1;
                GameData._selectedStageIndex = 1;

                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

                Image loadingImage = GameObject.Find("LoadingImage").GetComponent<Image>();
                loadingImage.rectTransform.anchoredPosition = Vector3.zero;
                // The loading image is set to transparent at once, then fades in over 0.3 s while
                // the data loads.
                loadingImage.CrossFadeAlpha(0, 0, false);
                loadingImage.CrossFadeAlpha(1, 0.3f, false);
                GameDataManager.GetSharedInstance().LoadStageData(GameData._selectedPackIndex, GameData._selectedStageIndex, () => 
                {
                    SceneManager.LoadSceneAsync("GameScene");
                });
            }
            else
            {
                GameData._isScrollNextPage = true;
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

                AsyncOperation asyncOperation = SceneManager.LoadSceneAsync("NewMenuScene");
                Image loadingImage = GameObject.Find("LoadingImage").GetComponent<Image>();
                loadingImage.rectTransform.anchoredPosition = Vector3.zero;
                loadingImage.color = new Color(1, 1, 1, 0);
                StartCoroutine(ProcessLoading(loadingImage, asyncOperation));
            }
        }
        else
        {
            AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.BandBannerTop);
            AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);

            Image loadingImage = GameObject.Find("LoadingImage").GetComponent<Image>();
            loadingImage.rectTransform.anchoredPosition = Vector3.zero;
            loadingImage.CrossFadeAlpha(0, 0, false);
            loadingImage.CrossFadeAlpha(1, 0.3f, false);
            GameDataManager.GetSharedInstance().LoadStageData(GameData._selectedPackIndex, GameData._selectedStageIndex, () => 
            {
                SceneManager.LoadSceneAsync("GameScene");
            });
        }
    }

    IEnumerator ProcessLoading(Image image, AsyncOperation asyncOperation)
    {
        // Unity's async load reports progress up to 0.9 until the scene is ready to activate, so
        // the image alpha follows the progress and is then set to fully opaque.
        while(asyncOperation.progress < 0.9f)
        {
            image.color = new Color(1, 1, 1, asyncOperation.progress);
            yield return null;
        }

        image.color = new Color(1, 1, 1, 1);
    }

    IEnumerator CountDownRadialSlideUI()
    {
        // item radial UI
        Image timerImage = _radialSlideUI.transform.FindChild("Image_Circle").GetComponent<Image>();
        timerImage.fillAmount = 1.0f;
        float sec = 0.0f;
        _radialSlideUI.transform.localPosition = new Vector3(-680, -219);
        _radialSlideUI.SetActive(true);
        _radialSlideUI.GetComponent<Button>().enabled = false;
        AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/BGM/BAP_BGM_ADballoon", 1);
        // The widget slides in over 0.6 s, and its button is enabled after 0.35 s. Each outer pass
        // takes 20 steps of 0.05 s, so the ring drains in about 30 s, since fillAmount is 1 -
        // sec/30.
        iTween.MoveTo(_radialSlideUI, iTween.Hash("position", _radialSlideUIPos, "time", 0.6f, "easetype", iTween.EaseType.easeOutQuad.ToString()));
        yield return new WaitForSeconds(0.35f);
        _radialSlideUI.GetComponent<Button>().enabled = true;
        while(timerImage.fillAmount > 0.0f)
        {
            for(int i=0; i<20; i++)
            {
                yield return new WaitForSeconds(0.05f);
                sec += 0.05f;
                timerImage.fillAmount = 1f - (sec/30.0f);
            }
        }

        // A widget still active at timeout means the offer was not taken, so a "not shown" event
        // is sent before it is hidden and parked off screen.
        if(_radialSlideUI.activeInHierarchy)
        {
            JsonObject parametersJsonInfo = new JsonObject();
            parametersJsonInfo.set("is_show", false);
            NAnalytics.GetSharedInstance().Set("item_ad_show", parametersJsonInfo);
        }

        _radialSlideUI.SetActive(false);
        _radialSlideUI.transform.localPosition = new Vector3(-680, -219);
    }

    /// <summary>
    /// StopCoroutine by name only stops coroutines that were started by name, as the offer above is.
    /// </summary>
    public void StopRadialSlideUI()
    {
        _radialSlideUI.SetActive(false);
        StopCoroutine("CountDownRadialSlideUI");
    }

    void OnOffItemButtons(bool isOn)
    {
        // Stops any running tween first, so a quick hide-then-show does not leave two moves
        // fighting. Hide drops each button one world unit below _itemUIposY.
        for(int i=0; i<3; i++)
        {
            iTween.Stop(_itemButtons[i]);
            if(isOn)
            {
                iTween.MoveTo(_itemButtons[i], iTween.Hash("position", new Vector3(_itemButtons[i].transform.position.x, _itemUIposY), "time", 0.3f, "easetype", iTween.EaseType.linear.ToString()));
            }
            else
            {
                iTween.MoveTo(_itemButtons[i], iTween.Hash("position", new Vector3(_itemButtons[i].transform.position.x, _itemUIposY - 1.0f), "time", 0.25f, "easetype", iTween.EaseType.linear.ToString()));
            }                    
        }
    }

    IEnumerator PlayBgm()
    {
        AudioManager.GetSharedInstance();
        yield return new WaitForSeconds(0.1f);
        // Packs 0, 2, 4 and so on play track 1, and packs 1, 3, 5 and so on play track 2.
        if((GameData._selectedPackIndex + 1) % 2 == 0)
        {
            AudioManager.GetSharedInstance().PlayBGM(2, 1.0f);
        }
        else
        {
            AudioManager.GetSharedInstance().PlayBGM(1, 1.0f);
        }
    }

    // 구매 성공시
	private void PurchaseSuccessCallback(string productID)
	{
        AdmobManager.GetSharedInstance().isShowIAP = true;

        // Item products give 3, 16, 33 or 78 of the item for suffixes _00 to _03, and the unlock
        // products open packs 1 to 4. The moves product hides the rectangle banner, sets the moves
        // to 5, re-enables drawing and closes the shop. Unknown IDs only refresh the counts.
        switch(productID)
        {
            // 놀이기구 아이템 구매시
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
            
            // 놀이공원 구매시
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
       
            // 무빙 획득시
            case "bap_5moves_00":
                AdmobManager.GetSharedInstance().HideBanner(PublicEnums.ADTYPE.RectBanner);
                StageManager.GetInstance().AddMoveCount(5);
                StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.Drawable);
                PopupController.GetSharedInstance().Close(); // 상점창 끄기
                break;
                
        }

        for(int i=0; i<3; i++)
        {
            GameObject.Find("Button_Item_"+i+"/Text").GetComponent<Text>().text = GameDataManager.GetSharedInstance()._playerStat._items[i].ToString();
        }
    }

    private static StageManager _sharedInstance;
    /// <summary>
    /// Number of mission slots in the top UI; it sizes _missionText, _missionCount and
    /// _missionObject.
    /// </summary>
    private const int MAXMISSION = 4;

    // current status
    public PublicEnums.STAGESTATE _stageState;
    /// <summary>
    /// Item armed by ActiveItem, or Empty; UseItem reads it to decide what a tap does.
    /// </summary>
    public PublicEnums.ITEMTYPE _itemType;

    // widget & object
    private GameObject _canvas;
    private GameObject _mouseGuide;
    private GameObject _msgResult;
    private GameObject _radialSlideUI;
    private Vector3 _radialSlideUIPos;
    private GameObject _missionClearText;
    public Character character;
    private CustomProgressBar _scoreBar;
    private Text _moveText;
    private Text _fpsText;

    // json script
    private JsonArray _stageDatajson;
    private JsonObject _boardDatajson;
    private Dictionary<PublicEnums.MISSIONTYPE, int> _missionIdx = new Dictionary<PublicEnums.MISSIONTYPE, int>();
    
    // data for game mode
    private float _score;
    /// <summary>
    /// Only a starting value; LoadStageData replaces it with the third star's score.
    /// </summary>
    private float _maxScore = 1000.0f;
    private float _itemUIposY;
    /// <summary>
    /// Base points for a match; AddScore adds the combo bonus to it.
    /// </summary>
    private const float _basicPoint = 5;
    /// <summary>
    /// Points for each block scored during BonusTime when AddScore gets 0.
    /// </summary>
    private const float _bonusPoint = 200;
    private int _moveCount;
    private int _stageIdx;
    private List<int> _mission = new List<int>();
    private int _combo;
    public  int _maxStackSize = 5;

    private float updateInterval = 0.5f;
    private float accum = 0;
    private float frames = 0;
    private float timeleft;
    /// <summary>
    /// Time of the last hint or start of drawing; Update measures the 5 s hint delay from it.
    /// </summary>
    public DateTime guideTime;

    #region 활성화된 애니메이션 개수
    /// <summary>
    /// Number of mission count animations still waiting. The end-of-stage coroutines poll it until
    /// it returns to 0.
    /// </summary>
    private int _activeMissionAniCount;
    #endregion

    // mission display in the board
    private Text[] _missionText = new Text[MAXMISSION];
    /// <summary>
    /// Remaining required count for each slot, matched to slots by _missionIdx. Unused slots stay
    /// 0, which counts as cleared.
    /// </summary>
    public int[] _missionCount = new int[MAXMISSION];

    public List<int> blockRatio = new List<int>();
    private GameObject[] _missionObject = new GameObject[MAXMISSION];
    private GameObject[] _itemButtons = new GameObject[3];

    // 요정들
    private SkeletonAnimation[] _fairyBoys = new SkeletonAnimation[5];
    // 아이템 연출 이펙트
    private SkeletonAnimation[] _itemFxObject = new SkeletonAnimation[3];
    // 게이지 스타
    private bool[] _starOn = new bool[3];
    private Image[] _starImage = new Image[3];
    private float[] _starPercent = new float[3];
    public bool isItemProcess;
    /// <summary>
    /// Set after the fail-with-continue popup has been shown, so later fails in this scene show the
    /// plain fail popup.
    /// </summary>
    public bool isContinue;
    private int _startBonusMoveCount;
    private bool isRepositionTopUI;
    /// <summary>
    /// Set once the ad offer check has passed in Update, which stops further offers in this scene.
    /// </summary>
    public bool isGetItemByAd;
    public SpriteSwap spriteSwap;
}
