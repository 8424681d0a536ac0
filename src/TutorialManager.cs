/*
 * Drives the tutorial popups shown on the scene object named TutorialUI. InitTutorial, keyed by
 * stage, and InitItemTutorial, keyed by an item's first use, both instantiate a numbered prefab
 * under Popup, play its first Spine animation and register SkipButton for the back key. The OK
 * button runs NextPage, which steps through the pages or, after the last one, restores the UI,
 * unregisters the back handler, destroys the prefab and activates the item for item tutorials.
 * ProcessAnimationEnd runs for each shown page, hiding the OK button until that page has played
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class TutorialManager : MonoBehaviour {

	static TutorialManager	_sharedInstance;

	//--- Members
	Dictionary<int, int>	_tutorialStages = new Dictionary<int, int>();
	/// <summary>
	/// Maps the same stage keys as _tutorialStages to the tutorial index used in prefab, animation
	/// and text names; _tutorialStages holds each tutorial's page count.
	/// </summary>
	Dictionary<int, int>	_tutorialIdxs = new Dictionary<int, int>();
	GameObject				_tutorialPopup;
	/// <summary>
	/// One flag per page, set once that page's animation has finished; rebuilt to _endPage entries
	/// for each tutorial.
	/// </summary>
	List<bool>				_playedTutorial = new List<bool>();
	Text					_infoText;
	Button					_nextPgaeButton;
	int						_currPage;
	/// <summary>
	/// Highest zero-based page reached in the current tutorial.
	/// </summary>
	int						_playedMaxPage;
	int						_endPage;
	int						_stageIdx;
	int						_tutorialIdx;
	/// <summary>
	/// Resting position saved in Init; the UI moves to the origin while a tutorial shows and
	/// returns here on finish or skip.
	/// </summary>
	Vector3					_startPos;
	Vector2					_basicPopupSize = new Vector3(420f, 420f);
	/// <summary>
	/// Popup and button layout used only for tutorial 17.
	/// </summary>
	Vector2					_horizontalPopupSize = new Vector3(580f, 150f);
	Vector3					_basicPopupButtonPos = new Vector3(276f, 47f);
	Vector3					_horizontalPoupButtonPos = new Vector3(326f, 47f);

	//--- Methods
	public static TutorialManager GetSharedInstance() {
		// Adds the component to the scene object named TutorialUI and runs Init; OnDestroy clears
		// the field, so a later scene gets a fresh one.
		if(_sharedInstance == null) {
			GameObject go = GameObject.Find("TutorialUI");
			_sharedInstance = go.AddComponent<TutorialManager>();
			_sharedInstance.Init();
		}
		return _sharedInstance;
	}
	void OnDestroy() {
		_sharedInstance = null;
	}
	public void Init() {
		// Must be read before any tutorial moves the transform to Vector3.zero.
		_startPos = transform.localPosition;

		//--- 튜토리얼 Stage와 Index 추가
		this._tutorialStages.Add(1, 3); 	//--- 스테이지1, 저매니팩터 설명
		this._tutorialIdxs.Add(1, 1); 
		this._tutorialStages.Add(3, 1); 	//--- 스테이지3, 뽑는 조건 설명
		this._tutorialIdxs.Add(3, 2); 
		this._tutorialStages.Add(6, 1); 	//--- 스테이지6, 하나만 제거 아이템 설명
		this._tutorialIdxs.Add(6, 3); 
		this._tutorialStages.Add(8, 1); 	//--- 스테이지8, 가로 확장 아이템 설명
		this._tutorialIdxs.Add(8, 4); 
		this._tutorialStages.Add(17, 1); 	//--- 스테이지17, 랜덤 랭킹 시스템 설명
		this._tutorialIdxs.Add(17, 5); 
		this._tutorialStages.Add(34, 1); 	//--- 스테이지34, 세로 칠하기 아이템 설명
		this._tutorialIdxs.Add(34, 7); 
		this._tutorialStages.Add(55, 1); 	//--- 스테이지55, 게임오버 방지 아이템 설명
		this._tutorialIdxs.Add(55, 9); 
		this._tutorialStages.Add(81, 1); 	//--- 스테이지81, 아이템 2중 사용 설명
		this._tutorialIdxs.Add(81, 10); 
		this._tutorialStages.Add(120, 2); 	//--- 스테이지120, 특이점 돌파 설명
		this._tutorialIdxs.Add(120, 12); 
		this._tutorialStages.Add(161, 1); 	//--- 스테이지161, 스테이지 뽑기 설명
		this._tutorialIdxs.Add(161, 13); 
		this._tutorialStages.Add(2, 1); 	//--- 아이템 잠김
		this._tutorialIdxs.Add(2, 17); 
		this._tutorialStages.Add(200, 2); 	//--- 스테이지200, 데스매치 설명
		this._tutorialIdxs.Add(200, 14); 
		this._tutorialStages.Add(5, 2); 	//--- 스테이지5, 보스조건 설명
		this._tutorialIdxs.Add(5, 19); 
		this._tutorialStages.Add(4, 1); 	//--- 스테이지4, 지뢰아이템 설명
		this._tutorialIdxs.Add(4, 18); 

		//--- UI 찾기
		this._infoText = transform.FindChild("Popup/TutorialText/Text").GetComponent<Text>();
		this._nextPgaeButton = transform.FindChild("Popup/Button_OK").GetComponent<Button>();
		// Stopping all coroutines keeps a pending ProcessAnimationEnd from showing the button
		// again; the button stays hidden until the next page's animation ends.
		this._nextPgaeButton.onClick.AddListener(delegate() {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f, false);
			StopAllCoroutines();
			StartCoroutine(NextPage());
			this._nextPgaeButton.gameObject.SetActive(false);
		});
	} //end Init()
	//--- 스테이지를 조건으로 튜토리얼을 찾아 온/오프 해주는 함수
	public bool InitTutorial (int stageIdx) {
		// A stage with no entry returns false and leaves the UI untouched.
		bool			isDrawTutorial = _tutorialStages.ContainsKey(stageIdx);

		if(isDrawTutorial == true) {
			transform.localPosition = Vector3.zero;

			_tutorialIdx = _tutorialIdxs[stageIdx];
			_stageIdx = stageIdx;
			_currPage = 0;
			_playedMaxPage = 0;
			_endPage = _tutorialStages[stageIdx];
		
			// Pads to two digits: index 3 loads Tutorial03, index 12 loads Tutorial12.
			string tutorialIdx = (_tutorialIdx < 10)? "0"+_tutorialIdx : _tutorialIdx.ToString();
			UnityEngine.Object tutorialPrefab = Resources.Load("Prefabs/Tutorial/Tutorial"+tutorialIdx);
			this._tutorialPopup = Instantiate(tutorialPrefab) as GameObject;
			// Parenting under Popup lets teardown find the clone there by its name, such as
			// Tutorial03(Clone).
			this._tutorialPopup.transform.SetParent(transform.FindChild("Popup"));
			this._tutorialPopup.transform.localScale = new Vector3(1f, 1f, 1f);
			this._tutorialPopup.transform.localPosition = new Vector3(0, 47f, 0);

			//--- 튜토리얼 타입에 따른 팝업창 변경
			if(_tutorialIdx == 17) { //--- 가로 튜토리얼
				transform.FindChild("Popup/Bg").GetComponent<RectTransform>().sizeDelta = _horizontalPopupSize;
				transform.FindChild("Popup/Button_Right").transform.localPosition = _horizontalPoupButtonPos;
				transform.FindChild("Popup/TutorialText").localPosition = new Vector3(0f, -112f);
				_nextPgaeButton.transform.localPosition = new Vector3(0, -240);
			} else { 
				transform.FindChild("Popup/Bg").GetComponent<RectTransform>().sizeDelta = _basicPopupSize;
				transform.FindChild("Popup/Button_Right").transform.localPosition = _basicPopupButtonPos; 
				if(_tutorialIdx == 19) { //--- 스테이지 레이드 튜토리얼
					transform.FindChild("Popup/TutorialText").localPosition = new Vector3(0f, -297f);
					_nextPgaeButton.transform.localPosition = new Vector3(0, -425);
				} else {
					transform.FindChild("Popup/TutorialText").localPosition = new Vector3(0f, -236f);
					_nextPgaeButton.transform.localPosition = new Vector3(0, -364);
				}
			}

			_tutorialPopup.SetActive(true);
			SkeletonAnimation skeletonAnimation = _tutorialPopup.transform.FindChild("Page00").GetComponent<SkeletonAnimation>();
			float endTime;

			//--- 별코인, 스테이지 레이드, 데스매치는 Idle과 발동시 첫 장면의 Astar의 둘 다 플레이 생기는 문제를 해결하기 위해 예외처리를 해줌.
			if(_tutorialIdx == 1 || _tutorialIdx == 12 || _tutorialIdx == 14 || _tutorialIdx == 19) {
				endTime = skeletonAnimation.state.SetAnimation(0, "T" + (_tutorialIdx) + "_" + 1, false).endTime;
			}
			else {
				endTime = skeletonAnimation.state.SetAnimation(0, "T" + (_tutorialIdx), false).endTime;
			}
			// Stage 120 has two pages, so the flags become [false, false].
			this._playedTutorial.Clear();
			for(int i = 0; i < _endPage; i++) {
				_playedTutorial.Add(false);
			}
			StartCoroutine(ProcessAnimationEnd(endTime));
			// From here the back key opens the skip popup for this tutorial.
			AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(SkipButton);
		}
		return (isDrawTutorial);
	} //end InitTutorial()

	/// <summary>
	/// Shows a one-page tutorial only the first time RemoveOne, VerticalPaint or HorizontalUpgrade
	/// is used, marked by a PlayerPrefs key written before display; other item types, or a stage
	/// that is not drawable, return false.
	/// </summary>
	public bool InitItemTutorial(PublicEnums.ITEMTYPE itemType) {
		bool			isDrawTutorial = false;

		if(StageManager.GetInstance().IsDrawable() == false) {
			return false;
		}
		// The basic layout is applied before the type check, so it is set even when no tutorial
		// follows.
		transform.FindChild("Popup/Bg").GetComponent<RectTransform>().sizeDelta = _basicPopupSize;
		transform.FindChild("Popup/Button_Right").transform.localPosition = _basicPopupButtonPos; 
		transform.FindChild("Popup/TutorialText").localPosition = new Vector3(0f, -259f);
		_nextPgaeButton.transform.localPosition = new Vector3(0, -387);

		if(itemType == PublicEnums.ITEMTYPE.RemoveOne) {
			if(!PlayerPrefs.HasKey("IsUsedRemoveOne")) {
				PlayerPrefs.SetInt("IsUsedRemoveOne", 1);
				isDrawTutorial = true; 
				_tutorialIdx = 6;
			}
		} else if(itemType == PublicEnums.ITEMTYPE.VerticalPaint) {
			if(!PlayerPrefs.HasKey("IsUsedVerticalPaint")) {
				PlayerPrefs.SetInt("IsUsedVerticalPaint", 1);
				isDrawTutorial = true; 
				_tutorialIdx = 11;
			}
		} else if(itemType == PublicEnums.ITEMTYPE.HorizontalUpgrade) {
			if(!PlayerPrefs.HasKey("IsUsedHorizontalUpgrade")) {
				PlayerPrefs.SetInt("IsUsedHorizontalUpgrade", 1);
				isDrawTutorial = true; 
				_tutorialIdx = 8;
			}
		}	
		if(isDrawTutorial == true) {
			transform.localPosition = Vector3.zero;

			_currPage = 0;
			_playedMaxPage = 0;
			// One page means the first OK press goes straight to teardown; _stageIdx keeps its
			// last stage value.
			_endPage = 1;
		
			string tutorialIdx = (_tutorialIdx < 10)? "0"+_tutorialIdx : _tutorialIdx.ToString();
			UnityEngine.Object tutorialPrefab = Resources.Load("Prefabs/Tutorial/Tutorial"+tutorialIdx);
			this._tutorialPopup = Instantiate(tutorialPrefab) as GameObject;
			this._tutorialPopup.transform.SetParent(transform.FindChild("Popup"));
			this._tutorialPopup.transform.localScale = new Vector3(1f, 1f, 1f);
			this._tutorialPopup.transform.localPosition = new Vector3(0, 47f, 0);

			_tutorialPopup.SetActive(true);
			SkeletonAnimation skeletonAnimation = _tutorialPopup.transform.FindChild("Page00").GetComponent<SkeletonAnimation>();

			float endTime = skeletonAnimation.state.SetAnimation(0, "T" + (this._tutorialIdx), false).endTime;

			this._playedTutorial.Clear();
			for(int i = 0; i < _endPage; i++) {
				_playedTutorial.Add(false);
			}
			StartCoroutine(ProcessAnimationEnd(endTime));
			AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(SkipButton);
		}
		return (isDrawTutorial);
	} //end InitItemTutorial()

	/// <summary>
	/// Sets the page's localized text, then waits endTime seconds before marking the page played
	/// and showing the OK button.
	/// </summary>
	IEnumerator	ProcessAnimationEnd(float endTime) {
		//--- 다음 페이지에서 이전페이지로 다시 돌아왔을 때는 다음 버튼은 무조건 있고 이전버튼은 애니메이션이 끝났을 때 버튼을 만들어야 하기에Flag를 설정했다.
		bool 	isOnPreButton = true;
		bool	isOnNextButton = true;

		//--- 맨 처음 페이지이거나 다음 페이지에서 이전 페이지로 넘어왔어도 애니메이션이 플레이되지 않은 페이지였다면 관련 버튼은 끔.
		if(_currPage == 0) { isOnPreButton = false; }
		// On a page's first showing the button hides until its animation ends; a page that has
		// already played keeps the button visible throughout.
		if(_playedTutorial[_currPage] == false) { isOnPreButton = isOnNextButton = false; }
		_nextPgaeButton.gameObject.SetActive(isOnNextButton);

		//--- 스테이지 튜토리얼 텍스트 넣어줌
		_infoText.GetComponent<TextLocalizationController>().SetLocalizationString("TUTORIAL_"+_tutorialIdx+"_"+_currPage);

		//--- 스페인 애니메이션이 끝나면 모든 버튼은 켜줌
		yield return new WaitForSeconds(endTime);
		isOnPreButton = isOnNextButton = true;

		if(_playedMaxPage <= _currPage) { _playedMaxPage = _currPage; }
		if(_playedTutorial[_currPage] == false) {
			_playedTutorial[_currPage] = true;
			isOnPreButton = isOnNextButton = true;
		}

		if(_currPage == 0) { isOnPreButton = false; }
		_nextPgaeButton.gameObject.SetActive(isOnNextButton);
	} //end ProcessAnimationEnd()
	/// <summary>
	/// The back key stays off for the whole step, including the 0.2 s page swap, so Escape cannot
	/// start a skip in between.
	/// </summary>
	IEnumerator	NextPage () {
		AndroidBackButtonManager.GetSharedInstance()._isEnabled = false;
		// With _endPage 2, a press on page 0 advances to page 1; a press on page 1 falls to the
		// teardown branch.
		if(_currPage + 1 < _endPage) { 
			_currPage++;
			// Pages are found by the name Page0 followed by the index.
			GameObject prePage = _tutorialPopup.transform.FindChild("Page0"+(_currPage-1)).gameObject;
			GameObject nextPage = _tutorialPopup.transform.FindChild("Page0"+_currPage).gameObject;
			
			//--- 다음 페이지 액티브 해줌, 이전 페이지에서 애니메이션이 끝난 뒤에 붙여줌.
			prePage.SetActive(false);
			yield return new WaitForSeconds(0.2f);
			nextPage.SetActive(true);

			//--- 다음 페이지에 애니메이션 플레이
			SkeletonAnimation skeletonAnimation = nextPage.GetComponent<SkeletonAnimation>();
			// Zero-based page n plays T{index}_{n+1}; page 1 of tutorial 12 plays T12_2.
			float endTime = skeletonAnimation.state.SetAnimation(0, "T" + (_tutorialIdx)+"_"+(_currPage+1), false).endTime;
			StartCoroutine(ProcessAnimationEnd(endTime));
		} else { 
			// Stamps guideTime in StageManager before the UI returns to its resting position.
			StageManager.GetInstance().guideTime = DateTime.Now;
			transform.localPosition = _startPos;

			string tutorialIdx = (_tutorialIdx < 10)? "0"+_tutorialIdx : _tutorialIdx.ToString();
			AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(SkipButton);
			// Found by name under Popup, so it matches the clone made by either Init method.
			Destroy(transform.FindChild("Popup/Tutorial" + tutorialIdx + "(Clone)").gameObject);
			// Only item tutorials 6, 8 and 11 equip an item on finishing.
			if(_tutorialIdx == 6) { //--- 하나만 제거 아이템 장착
				StageManager.GetInstance().ActiveItem(PublicEnums.ITEMTYPE.RemoveOne);
			} else if(_tutorialIdx == 8) { //--- 가로 확장 아이템 장착
				StageManager.GetInstance().ActiveItem(PublicEnums.ITEMTYPE.HorizontalUpgrade);
			} else if(_tutorialIdx == 11) { //--- 세로 칠하기 아이템 장착
				StageManager.GetInstance().ActiveItem(PublicEnums.ITEMTYPE.VerticalPaint);
			}
			yield return null;
		}
		AndroidBackButtonManager.GetSharedInstance()._isEnabled = true;
	} //end NextPage()
	/// <summary>
	/// Steps back one page and replays its animation; on page 0 it does nothing.
	/// </summary>
	IEnumerator	PrePage () {
		if(_currPage - 1 >= 0) { 
			_currPage--;
			GameObject prePage = _tutorialPopup.transform.FindChild("Page0"+(_currPage)).gameObject;
			GameObject nextPage = _tutorialPopup.transform.FindChild("Page0"+(_currPage+1)).gameObject;
		
			//--- 이전 페이지 애니메이션이 끝난 뒤에 붙여줌.
			nextPage.SetActive(false);
			yield return new WaitForSeconds(0.2f);
			prePage.SetActive(true);
			SkeletonAnimation skeletonAnimation = prePage.GetComponent<SkeletonAnimation>();
			// After the decrement, _currPage+1 names the earlier page's animation; returning to
			// page 0 plays T{index}_1.
			float endTime = skeletonAnimation.state.SetAnimation(0, "T" + (_tutorialIdx)+"_"+(_currPage+1), false).endTime;
			StartCoroutine(ProcessAnimationEnd(endTime));
		} else {
			yield return null;
		}
	} //end PrePage()
	/// <summary>
	/// Run by the back-key manager, which has already popped this handler unless it was the only
	/// one. When no Popup_OK object exists and a tutorial is showing, it opens the skip popup;
	/// otherwise it registers itself again so the next back press still reaches it.
	/// </summary>
	void	SkipButton() {
		if(GameObject.Find("Popup_OK") == null && _tutorialPopup != null) {
			//--- 현재 튜토리얼 튜토리얼 화면 안보이게
			StartCoroutine(OnOffTutorialSkeleton(0.05f, false));

			//--- 팝업 띄우기
			PopupController.OkInstance("Skip_Title", "Skip_Text", false, delegate() {
				// Repeats NextPage's teardown with the back key turned off around it.
				StageManager.GetInstance().guideTime = DateTime.Now;
				transform.localPosition = _startPos;

				string tutorialIdx = (_tutorialIdx < 10)? "0"+_tutorialIdx : _tutorialIdx.ToString();
				AndroidBackButtonManager.GetSharedInstance()._isEnabled = false;
				AndroidBackButtonManager.GetSharedInstance().RemoveBackButtonEvent(SkipButton);
				Destroy(transform.FindChild("Popup/Tutorial" + tutorialIdx + "(Clone)").gameObject);
				if(_tutorialIdx == 6) { //--- 하나만 제거 아이템 장착
					StageManager.GetInstance().ActiveItem(PublicEnums.ITEMTYPE.RemoveOne);
				} else if(_tutorialIdx == 8) { //--- 가로 확장 아이템 장착
					StageManager.GetInstance().ActiveItem(PublicEnums.ITEMTYPE.HorizontalUpgrade);
				} else if(_tutorialIdx == 11) { //--- 세로 칠하기 아이템 장착
					StageManager.GetInstance().ActiveItem(PublicEnums.ITEMTYPE.VerticalPaint);
				}
				AndroidBackButtonManager.GetSharedInstance()._isEnabled = true;
			} , null, null, delegate() {
				// Registers SkipButton again, since the press that opened the popup popped it,
				// then shows the tutorial once more.
				AndroidBackButtonManager.GetSharedInstance()._isEnabled = false;
				AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(SkipButton);
				AndroidBackButtonManager.GetSharedInstance()._isEnabled = true;
				//--- 팝업이 뜨고 7프레임뒤에 튜토리얼 화면 보이게
				StartCoroutine(OnOffTutorialSkeleton(0.13f, true));
			}, true);
		} else {
			AndroidBackButtonManager.GetSharedInstance().SetBackButtonEvent(SkipButton);
			AndroidBackButtonManager.GetSharedInstance()._isEnabled = true;
		}
	}
	IEnumerator OnOffTutorialSkeleton(float delay, bool isOn) {
		yield return new WaitForSeconds(delay);
		// The prefab may have been destroyed during the delay, so its visibility changes only
		// while it still exists.
		if(_tutorialPopup != null) {
			_tutorialPopup.SetActive(isOn);
		}
	}
}
