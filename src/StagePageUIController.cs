/*
 * Builds one chapter's page of stage buttons from a small recycled pool of row anchors.
 * InitStageUI works out each stage's state, creates only enough rows to fill the viewport plus
 * two, sizes the content for every row and sets up the lock overlay. As the view scrolls,
 * UpdateScrollItem and RepositionScrollItem move anchors from one end of the pool to the other,
 * renaming each "Anchor<row>" so its name records the stage row it shows, and SetButtonState
 * redraws its buttons. RefreshUI rebuilds the states and redraws the pooled buttons in place.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class StagePageUIController : MonoBehaviour 
{
	private ScrollRect _scrollRect;
	private GameObject _baseButtonObj;
	private GameObject _baseButtonAnchor;
	/// <summary>
	/// One entry per stage of the chapter, indexed by stage number within the chapter;
	/// SetButtonState reads it, so it must be filled before any button is drawn.
	/// </summary>
	private List<StageButtonState> _stageButtonClearStateList = new List<StageButtonState>();
	/// <summary>
	/// Row anchors in display order from top to bottom; only the first and last entries are moved
	/// while recycling.
	/// </summary>
	private List<RectTransform> _stageButtonAnchorList = new List<RectTransform>();

	/// <summary>
	/// Set by RefreshUI to choose whose clear flags the stage states are rebuilt from.
	/// </summary>
	private int _pageIndex;
	private float _spaceX;
	private float _spaceY;

	private int _chapterIndex;
	/// <summary>
	/// Number of full rows, by integer division: 30 stages at 5 per row gives 6, and 32 also gives
	/// 6. Recycling never names a row at or past this value.
	/// </summary>
	private int _rowCount;

	private enum StageButtonState
	{
		Cleared = 0,
		CurrentStage,
		NotCleared
	}

	/// <summary>
	/// Finds the template button and anchor, which InitStageUI reuses as the first instances
	/// instead of cloning them.
	/// </summary>
	void Awake ()
	{
		_baseButtonObj = transform.Find("Viewport/Content/StageUIAnchor/StageButton0").gameObject;
		_baseButtonAnchor = transform.Find("Viewport/Content/StageUIAnchor/StageButtonAnchor").gameObject;
		_scrollRect = GetComponent<ScrollRect>();
		AudioManager.GetSharedInstance();
	}

	/// <summary>
	/// The state list is appended to here rather than cleared, so this is meant to run once per
	/// page; RefreshUI rebuilds it afterwards.
	/// </summary>
	public void InitStageUI(GameObject baseObj, int chapterIndex, int chapterStageCount)
	{
		// Pages sit side by side: with _rectSizeX of 720, chapter 2 is placed at x = 1440, at the
		// same height as baseObj.
		GetComponent<RectTransform>().transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(chapterIndex * StageUIController._sharedInstance._rectSizeX, baseObj.GetComponent<RectTransform>().anchoredPosition.y);
		_chapterIndex = chapterIndex;
		_baseButtonObj.gameObject.SetActive(true);

		transform.Find("Viewport/Content/StageUIAnchor/Img_Help").GetComponent<Button>().onClick.AddListener(() =>
		{
			// Opens help only when no HelpUI object exists, so repeated taps do not stack popups.
			if(GameObject.Find("HelpUI") == null)
			{
				AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
				PopupController.HelpInstance();
			}
		});

		#region STAGE_BUTTON_STATE

		// Only the first uncleared stage becomes CurrentStage: flags [true, true, false, false]
		// give Cleared, Cleared, CurrentStage, NotCleared. If every stage is cleared, no stage is
		// current.
		bool isCurrentStage = true;

		for (int i = 0; i < chapterStageCount; i++) 
		{
			if(GameDataManager.GetSharedInstance()._playerStat._stageClearStateList[chapterIndex][i])
				_stageButtonClearStateList.Add(StageButtonState.Cleared);
			else
			{
				if(isCurrentStage)
				{
					_stageButtonClearStateList.Add(StageButtonState.CurrentStage);
					isCurrentStage = false;
				} 
				else
				{
					_stageButtonClearStateList.Add(StageButtonState.NotCleared);
				}
			}
		}

		#endregion
	

		#region STAGE_BUTTON_INIT

		Vector2 btnSize = MenuSceneManager._buttonSize;
		_rowCount = chapterStageCount / MenuSceneManager._rowStageCount;

		// Centres the row on x = 0: with width 100, border 20 and 5 per row, xPos is -(120 * 4 *
		// 0.5) = -240, giving columns at -240, -120, 0, 120 and 240.
		float xPos = -(btnSize.x + MenuSceneManager._bording.x) * (MenuSceneManager._rowStageCount - 1) * 0.5f;
		float yPos = btnSize.y * -0.41f - MenuSceneManager._bording.y;
		yPos -= 150f;

		// Both operands are truncated to int before dividing. The two extra rows let a spare row
		// sit beyond each edge while rows are swapped. For example, a height of 900 with a pitch
		// of 140 gives 6 + 2 = 8 anchors.
		int row = (int)baseObj.GetComponent<ScrollRect>().viewport.rect.height / (int)(btnSize.y + MenuSceneManager._bording.y) + 2;

		for (int i = 0; i < row; i++) 
		{
			// SetParent keeps the world transform, so the scale is reset to one after reparenting
			// the clones.
			GameObject anchorObj = i == 0 ? _baseButtonAnchor : Instantiate(_baseButtonAnchor) as GameObject;
			anchorObj.name = "Anchor" + i;
			anchorObj.transform.SetParent(_baseButtonAnchor.transform.parent);
			anchorObj.transform.localScale = Vector3.one;
			anchorObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0f, -15f + yPos - i * (btnSize.y + MenuSceneManager._bording.y), 0f);
			_stageButtonAnchorList.Add(anchorObj.GetComponent<RectTransform>());
		}

		for (int col = 0; col < MenuSceneManager._rowStageCount; col++) 
		{
			for (int r = 0; r < row; r++) 
			{
				// Every anchor gets one button per column named "StageButton<col>", and later
				// lookups depend on that name. Column 2 in row 3 at 5 per row is stage index 17,
				// labelled "18".
				GameObject newObj = col == 0 && r == 0 ? _baseButtonObj : Instantiate(_baseButtonObj) as GameObject;
				newObj.transform.SetParent(_stageButtonAnchorList[r]);
				newObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(xPos + col * (btnSize.x + MenuSceneManager._bording.x), 0f, 0f);
				newObj.name = "StageButton" + col;
				newObj.transform.localScale = Vector3.one;
				int stageButtonIndex = col + r * MenuSceneManager._rowStageCount;
				SetButtonState(newObj.GetComponent<Button>(), stageButtonIndex);
				AddButtonListener(newObj.GetComponent<Button>());
			}
		}
		
		// The content is sized for every full row, not just the pooled ones, plus a fixed 158
		// margin, so the scroll range covers the whole chapter. For example, 6 rows at a pitch of
		// 140 give 998.
		_scrollRect.content.sizeDelta = new Vector2(_scrollRect.content.sizeDelta.x, chapterStageCount / MenuSceneManager._rowStageCount * (btnSize.y + MenuSceneManager._bording.y) + 158f);

		#endregion


		#region CHAPTER_PAGE_OPEN
		
		// Chapters beyond the last open pack are locked. Only the chapter directly after it
		// (isNextPage) keeps an active unlock button; later ones get it disabled and Image(1)
		// shown.
		if (_chapterIndex > GameDataManager.GetSharedInstance().GetLastPackIdx())
		{
			bool isNextPage = _chapterIndex - 1 == GameDataManager.GetSharedInstance().GetLastPackIdx() ? true : false;

			GetComponent<ScrollRect>().enabled = false;
			GameObject lockImg = transform.FindChild("PACK_LOCKED").gameObject;
			lockImg.SetActive(true);

			Button unlockBtn = lockImg.transform.FindChild("Button_Unlock_now").GetComponent<Button>();
			Button playBtn = lockImg.transform.FindChild("Button_Play").GetComponent<Button>();
			lockImg.transform.FindChild("Text").GetComponent<Text>().GetComponent<TextLocalizationController>().SetLocalizationStringWithReplace("Main_Unlock_Title", "*", GameData.GetRequiredStarCount(chapterIndex).ToString());

            if (chapterIndex > 0)
            {
                unlockBtn.onClick.AddListener(() =>
                {
                    AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
                    // The purchase id is built from chapterIndex - 1, which the chapterIndex > 0
                    // guard keeps non-negative; chapters at or past _openPackageMaxIdx show a
                    // notice instead.
                    if (chapterIndex < GameData._openPackageMaxIdx)
                    {
                        UnityInAppPurchaseManager.GetSharedInstance().InitiatingPurchase("bap_unlock_0" + (chapterIndex-1));
                    }
                    else
                    {
                        PopupController.NoticeUIInstance();
                    }
                });
            }

			// With enough total stars, Play opens the pack for saving; otherwise it pages the view
			// back to the last open pack.
			if(GameDataManager.GetSharedInstance().GetTotalStar() >= GameData.GetRequiredStarCount(chapterIndex))
			{
				playBtn.transform.FindChild("Text").GetComponent<TextLocalizationController>().SetLocalizationString("Main_Unlock_Star");
				playBtn.onClick.AddListener(() =>
				{
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
					if (chapterIndex < GameData._openPackageMaxIdx)
					{
						GameDataManager.GetSharedInstance().SaveOpenPack(chapterIndex);
					}
					else
					{
						PopupController.NoticeUIInstance();
					}
				});
			}
			else
			{
				playBtn.onClick.AddListener(() =>
				{
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
					StageUIController._sharedInstance.SetPage(GameDataManager.GetSharedInstance().GetLastPackIdx(), true);
				});
			}

			if(!isNextPage)
			{
				unlockBtn.enabled = false;
				unlockBtn.transform.FindChild("Image(1)").gameObject.SetActive(true);
			}
			
			transform.FindChild("Scrollbar").gameObject.SetActive(false);
		}
		else
		{
			// For an open chapter, scrolling and the scrollbar are turned on and the overlay is
			// hidden.
			GetComponent<ScrollRect>().enabled = true;
			transform.FindChild("PACK_LOCKED").gameObject.SetActive(false);
			transform.FindChild("Scrollbar").gameObject.SetActive(true);
		}
		#endregion
	}
	
	/// <summary>
	/// Unlike InitStageUI, the lock here depends on the chapter clear flag. Listeners are not added
	/// again; only enabled state and images are toggled. When isOnlyRefreshPackUI is true, only the
	/// lock overlay is updated.
	/// </summary>
	public void RefreshUI(int packIndex, bool isOnlyRefreshPackUI)
	{
		_pageIndex = packIndex;
		bool isCurrentStage = true;

		if(GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[packIndex])
		{
            GetComponent<ScrollRect>().enabled = true;
			transform.FindChild("PACK_LOCKED").gameObject.SetActive(false);
			transform.FindChild("Scrollbar").gameObject.SetActive(true);
		}
		else
		{
            GetComponent<ScrollRect>().enabled = false;
			GameObject lockImg = transform.FindChild("PACK_LOCKED").gameObject;
			lockImg.SetActive(true);

			Button purchaseBtn = lockImg.transform.FindChild("Button_Unlock_now").GetComponent<Button>();
			purchaseBtn.gameObject.SetActive(true);
			lockImg.transform.FindChild("Text").GetComponent<Text>().GetComponent<TextLocalizationController>().SetLocalizationStringWithReplace("Main_Unlock_Title", "*", GameData.GetRequiredStarCount(packIndex).ToString());

			bool isNextPage = packIndex - 1 == GameDataManager.GetSharedInstance().GetLastPackIdx() ? true : false;

			if(!isNextPage)
			{
				purchaseBtn.enabled = false;
				purchaseBtn.transform.FindChild("Image(1)").gameObject.SetActive(true);
			}
			else
			{
				// Re-enabled explicitly because an earlier refresh may have disabled it for this
				// page.
				purchaseBtn.enabled = true;
				purchaseBtn.transform.FindChild("Image(1)").gameObject.SetActive(false);
			}

			transform.FindChild("Scrollbar").gameObject.SetActive(false);


		}

		if(!isOnlyRefreshPackUI)
		{
			#region STAGE_BUTTON_STATE
			
			// Cleared before rebuilding, because SetButtonState indexes it by stage number.
			_stageButtonClearStateList.Clear();
			
			for (int i = 0; i < MenuSceneManager._chapterStageCount[_pageIndex]; i++) 
			{
				if(GameDataManager.GetSharedInstance()._playerStat._stageClearStateList[_pageIndex][i])
				{
					_stageButtonClearStateList.Add(StageButtonState.Cleared);
				}
				else
				{
					if(isCurrentStage)
					{
						_stageButtonClearStateList.Add(StageButtonState.CurrentStage);
						isCurrentStage = false;
					} 
					else
					{
						_stageButtonClearStateList.Add(StageButtonState.NotCleared);
					}
				}
			}
			
			#endregion
			
			#region STAGE_BUTTON_INIT
			
			Vector2 btnSize = MenuSceneManager._buttonSize;
			
			int row = (int)_scrollRect.viewport.rect.height / (int)(btnSize.y + MenuSceneManager._bording.y) + 2;
			
			// Buttons are redrawn at whatever rows their anchors currently show, so the scroll
			// position is kept.
			for (int col = 0; col < MenuSceneManager._rowStageCount; col++) 
			{
				for (int r = 0; r < row; r++) 
				{
					// Each anchor keeps its name and position after scrolling, so its row number is
					// read back from its name, skipping the six characters of "Anchor".
					GameObject buttonObj = _stageButtonAnchorList[r].FindChild("StageButton" + col).gameObject;
					int stageButtonIndex = col + int.Parse(_stageButtonAnchorList[r].name.Substring(6)) * MenuSceneManager._rowStageCount;
					SetButtonState(buttonObj.GetComponent<Button>(), stageButtonIndex);
				}
			}
			
			#endregion
		}
    }
    
    /// <summary>
    /// The component is looked up at click time, so a recycled button launches the stage last
    /// written to it by SetButtonState.
    /// </summary>
    private void AddButtonListener(Button bt)
    {
    	bt.onClick.AddListener(() =>
        {
            StageButtonClickEvent(bt.GetComponent<StageButtonController>());
        });
    }
    
    private void StageButtonClickEvent(StageButtonController bt)
    {
		// _maxPackStage here and in SetButtonState is the per-chapter stride of the global stage
		// number.
		Debug.Log("Stage Button Click : " + (_chapterIndex * GameData._maxPackStage + (bt._stageIndex + 1)));
    
    	AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);

		// Records the scene change, fades in the loading image, stores the selection and loads
		// stage data; GameScene is loaded only in the completion callback.
		GameData.prevScene = GameData.currScene;
    	GameData.currScene = PublicEnums.SCENESTATE.GameScene;

       	Image loadingImg = GameObject.Find ("LoadingImage").GetComponent<Image> ();
       	loadingImg.rectTransform.anchoredPosition = Vector3.zero;
       	// Setting alpha to 0 instantly makes the 0.3 s fade always start from transparent.
       	loadingImg.CrossFadeAlpha (0, 0f, false);
    	loadingImg.CrossFadeAlpha (1, 0.3f, false);

    	GameData._selectedPackIndex = _chapterIndex;
    	// Stored as a 1-based stage number, while _stageIndex is 0-based.
    	GameData._selectedStageIndex = bt._stageIndex + 1;

    	GameDataManager.GetSharedInstance().LoadStageData(GameData._selectedPackIndex, GameData._selectedStageIndex, new GameDataManager.VoidCallback(StageLoadFinishCallback));
    } 
    
    private void StageLoadFinishCallback()
	{
		SceneManager.LoadSceneAsync ("GameScene");
	}

    /// <summary>
    /// Resets the label, stage index, main-mission sprite and effect on every call, because
    /// recycled buttons may still show another row's data.
    /// </summary>
    private void SetButtonState(Button bt, int stageIndex)
    {
    	bt.transform.Find("Text").GetComponent<Text> ().text = (stageIndex + 1).ToString();
   		bt.GetComponent<StageButtonController> ()._stageIndex = stageIndex;
   		
    	int mainMissionState = GameDataManager.GetSharedInstance().GetMainMissionData(_chapterIndex * GameData._maxPackStage + stageIndex) ;
    	Image mainMission = bt.transform.FindChild ("MainMission/Image").GetComponent<Image>();
    	mainMission.sprite = StageUIController._sharedInstance.spriteSwap.mainMissionSprite [mainMissionState];
    	mainMission.SetNativeSize ();
    	bt.transform.FindChild ("fx_StageButton").gameObject.SetActive (false);

    	// If the chapter is not cleared, every button gets the locked sprite and is disabled,
    	// whatever its state.
    	if(GameDataManager.GetSharedInstance()._playerStat._chapterClearStateList[_chapterIndex])
    	{
    		// stageIndex must be below the list's count, so the state list must cover every row a
    		// pooled anchor can show.
    		switch (_stageButtonClearStateList[stageIndex]) 
			{
			case StageButtonState.Cleared:
				bt.GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonSprite [0];
				bt.GetComponent<Image>().SetNativeSize();
				bt.enabled = true;

				int currentStarCount = GameDataManager.GetSharedInstance()._playerStat._stageStarStateList[_chapterIndex][stageIndex];
				
				// All three stars are reset to empty, then the first currentStarCount are filled:
				// 2 stars fills Image0 and Image1 and leaves Image2 empty.
				for (int i = 0; i < 3; i++) 
				{
					bt.transform.FindChild("Image" + i).GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonStarSprite[0];
				}
				
				for (int i = 0; i < currentStarCount; i++) 
				{
					bt.transform.FindChild("Image" + i).GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonStarSprite[1];
				}
				
				break;
			case StageButtonState.CurrentStage:
				bt.GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonSprite [1];
				bt.GetComponent<Image>().SetNativeSize();
				bt.enabled = true;
				
				for (int i = 0; i < 3; i++) 
				{
					bt.transform.FindChild("Image" + i).GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonStarSprite[0];
				}

                bt.transform.FindChild("fx_StageButton").gameObject.SetActive(true);

				break;
			case StageButtonState.NotCleared:
				bt.GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonSprite [2];
				bt.GetComponent<Image>().SetNativeSize();
				// Disabling the Button component stops its click listener from firing.
				bt.enabled = false;
				
				for (int i = 0; i < 3; i++) 
				{
					bt.transform.FindChild("Image" + i).GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonStarSprite[0];
				}
				
				break;
			}
		}
		else
		{
			bt.GetComponent<Image>().sprite = StageUIController._sharedInstance.spriteSwap.stageButtonSprite [2];
			bt.GetComponent<Image>().SetNativeSize();
            bt.enabled = false;
		}
    }
    
    /// <summary>
    /// Swaps one row at a time and calls itself again, so a fast scroll that passes several rows is
    /// caught up in a single call. It stops when the threshold is no longer crossed or the pool
    /// reaches the first or last row.
    /// </summary>
    public void UpdateScrollItem(bool isScrollUp)
    {
    	if(!isScrollUp)
    	{
			RectTransform firstAnchor = _stageButtonAnchorList[0];

    		// Anchor y values are negative, so -y is the distance from the top of the content. An
    		// anchor at -200 with height 120 and border 20 is recycled once the content's y passes
    		// 200 + 60 + 20 = 280.
    		if(_scrollRect.content.anchoredPosition.y > - firstAnchor.anchoredPosition.y + MenuSceneManager._buttonSize.y / 2f + MenuSceneManager._bording.y)
    		{
                RectTransform lastAnchor = _stageButtonAnchorList [_stageButtonAnchorList.Count - 1];
                int firstAnchorIndex = int.Parse(firstAnchor.name.Substring(6));
                int lastAnchorIndex = int.Parse(lastAnchor.name.Substring(6));

    			if(lastAnchorIndex + 1 < _rowCount)
    			{
					// The top row moves below the last one and takes the next row number, so later
					// index arithmetic reads it from the name.
					firstAnchor.name = "Anchor" + (lastAnchorIndex + 1);

					firstAnchor.anchoredPosition = lastAnchor.anchoredPosition + new Vector2(0, -(MenuSceneManager._buttonSize.y + MenuSceneManager._bording.y));
					
					_stageButtonAnchorList.Remove(firstAnchor);
					_stageButtonAnchorList.Add(firstAnchor);

					for (int i = 0; i < MenuSceneManager._rowStageCount; i++) 
					{
						int stageButtonIndex = (lastAnchorIndex + 1) * MenuSceneManager._rowStageCount + i;
                        SetButtonState(firstAnchor.Find("StageButton" + i).GetComponent<Button>(), stageButtonIndex);
					}
					
					UpdateScrollItem(isScrollUp);
    			}
    		}
    	}
    	else
    	{
    		RectTransform lastAnchor = _stageButtonAnchorList [_stageButtonAnchorList.Count - 1];

    		// Compares the bottom of the viewport, in content coordinates, with the last anchor's
    		// top edge less a border; once the viewport bottom is above it, the last row is off
    		// screen below and is moved to the top.
    		if(_scrollRect.content.anchoredPosition.y + _scrollRect.viewport.rect.height < - lastAnchor.anchoredPosition.y - MenuSceneManager._buttonSize.y / 2f - MenuSceneManager._bording.y)
    		{
				RectTransform firstAnchor = _stageButtonAnchorList[0];
                int firstAnchorIndex = int.Parse(firstAnchor.name.Substring(6));
                int lastAnchorIndex = int.Parse(lastAnchor.name.Substring(6));

    			// Row 0 is the top, so nothing moves once the pool already shows it.
    			if(firstAnchorIndex - 1 >= 0)
    			{
					lastAnchor.name = "Anchor" + (firstAnchorIndex - 1);

					lastAnchor.anchoredPosition = _stageButtonAnchorList[0].anchoredPosition + new Vector2(0, MenuSceneManager._buttonSize.y + MenuSceneManager._bording.y);
					
					_stageButtonAnchorList.Remove(lastAnchor);
					_stageButtonAnchorList.Insert(0, lastAnchor);

					for (int i = 0; i < MenuSceneManager._rowStageCount; i++) 
					{
						int stageButtonIndex = (firstAnchorIndex - 1) * MenuSceneManager._rowStageCount + i;
                        SetButtonState(lastAnchor.Find("StageButton" + i).GetComponent<Button>(), stageButtonIndex);
					}
					
					UpdateScrollItem(isScrollUp);
    			}
    		}
    	}
    }

	/// <summary>
	/// Moves the top anchor to the bottom cloum + 1 times without checking scroll position, so
	/// cloum 2 gives three moves. Once the last row is reached, the remaining iterations do
	/// nothing.
	/// </summary>
	public void RepositionScrollItem(int cloum)
	{
		for (int i = 0; i < cloum + 1; i++) 
		{
			RectTransform firstAnchor = _stageButtonAnchorList[0];
			RectTransform lastAnchor = _stageButtonAnchorList [_stageButtonAnchorList.Count - 1];
			int firstAnchorIndex = int.Parse(firstAnchor.name.Substring(6));
			int lastAnchorIndex = int.Parse(lastAnchor.name.Substring(6));
			
			if(lastAnchorIndex + 1 < _rowCount)
			{
				firstAnchor.name = "Anchor" + (lastAnchorIndex + 1);
				
				firstAnchor.anchoredPosition = lastAnchor.anchoredPosition + new Vector2(0, -(MenuSceneManager._buttonSize.y + MenuSceneManager._bording.y));
				
				_stageButtonAnchorList.Remove(firstAnchor);
				_stageButtonAnchorList.Add(firstAnchor);
				
				for (int j = 0; j < MenuSceneManager._rowStageCount; j++) 
				{
					int stageButtonIndex = (lastAnchorIndex + 1) * MenuSceneManager._rowStageCount + j;
					SetButtonState(firstAnchor.Find("StageButton" + j).GetComponent<Button>(), stageButtonIndex);
				}
			}
		}
	}
}
