/*
 * Runs the horizontal stage-pack pager of the menu: InitStageSelectUI builds one scroll view per
 * pack under a shared anchor, and shifting that anchor by whole page widths changes the page.
 * Drags arrive through MoveStageUI, which moves the anchor directly, and CheckSnap, which picks a
 * page and starts the ScrollTween coroutine; the buttons and SetPage move by index. Every page
 * change goes through SetPagePoint to update the pack title, page dots, star total and artwork.
 * _chapterScrollRect is indexed by pack and stays null until InitStageSelectUI runs, so refresh,
 * snap and culling calls need it first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageUIController : MonoBehaviour {
	#region singlton
	/// <summary>
	/// Static handle set in Awake and cleared in OnDestroy; other scripts reach this controller
	/// through it.
	/// </summary>
	public static StageUIController _sharedInstance;
	private GameObject _baseStageScrollUI;
	/// <summary>
	/// One ScrollRect per pack, with the array index equal to the pack index; index 0 is the
	/// template object itself.
	/// </summary>
	private ScrollRect[] _chapterScrollRect;
	private Transform _scrollRectAnchorTransform;
	private Button _backButton;
	private Text _packNameText;
	private Text _starText;
	private Button _leftButton;
	private Button _rightButton;
	public SpriteSwap spriteSwap;
	/// <summary>
	/// Width of one page in anchor units; page i sits at anchor x of -_rectSizeX * i.
	/// </summary>
	[HideInInspector]
	public float _rectSizeX;
	/// <summary>
	/// Converts screen-pixel drag deltas into Canvas reference units.
	/// </summary>
	private float _uiRatio;
	/// <summary>
	/// Last drag step from MoveStageUI, reused by ScrollTween as its starting speed.
	/// </summary>
	private float _velocity;
	public int _currPageIndex;
	public bool _isSnapCoroutine;
	#endregion

	#region init
	private void Awake()
	{
		_sharedInstance = GetComponent<StageUIController>();
		spriteSwap = GetComponent<SpriteSwap>();
		_scrollRectAnchorTransform = transform.FindChild("ScrollViewAnchor");
		_baseStageScrollUI = transform.Find("ScrollViewAnchor/StageSelectScrollView").gameObject;
		_backButton = transform.Find("BackButton").GetComponent<Button>();
		CanvasScaler refScaler = GameObject.Find("Canvas").GetComponent<CanvasScaler>();

		float aspectRatioX = refScaler.referenceResolution.x / refScaler.referenceResolution.y;
		float screenRatio = 1f * Screen.width / Screen.height;
		// Compares the screen's aspect to the reference aspect; e.g. a 1080x1920 reference
		// (0.5625) on a 1080x2160 screen (0.5) gives about 0.889.
		float scaleFitWidth = screenRatio / aspectRatioX;
		
		// With the example above, 1080 * 0.889 * 1.5 gives a page width of 1440.
		_rectSizeX = refScaler.referenceResolution.x * scaleFitWidth * 1.5f;
		// With a 1920-high reference and a 2160-pixel screen this is about 0.889 units per pixel.
		_uiRatio = refScaler.referenceResolution.y / Screen.height;
		_packNameText = transform.Find("PackNameText").GetComponent<Text>();
		_starText = GameObject.Find("PackUI/Image/Text").GetComponent<Text>();
		_leftButton = transform.Find("LeftButton").GetComponent<Button>();
		_rightButton = transform.Find("RightButton").GetComponent<Button>();
		// Must come after _packNameText, _starText and _sharedInstance are set, since SetPagePoint
		// uses all three.
		SetPagePoint(_currPageIndex);
	}

	/// <summary>
	/// Updates the header for a page without moving anything: the title with the pack number
	/// replacing "*", the page dots, the star sum and the theme artwork.
	/// </summary>
	private void SetPagePoint(int index)
	{
		_currPageIndex = index;
		_packNameText.GetComponent<TextLocalizationController>().SetLocalizationStringWithReplace("Main_Pack", "*", (index + 1).ToString());
		for (int i = 0; i < MenuSceneManager._chapterStageCount.Length; i++) {
			// pagecontrolSprite[0] marks the current page's dot and [1] every other dot; dots are
			// found by 1-based name.
			if (_currPageIndex == i)
				GameObject.Find("PackUI/PageControl/Image_Pack" + (i + 1)).GetComponent<Image>().sprite = _sharedInstance.spriteSwap.pagecontrolSprite[0];
			else
				GameObject.Find("PackUI/PageControl/Image_Pack" + (i + 1)).GetComponent<Image>().sprite = _sharedInstance.spriteSwap.pagecontrolSprite[1];
		}
		int starCount = 0;
		// Sums the per-stage star values stored for this pack; the total is shown against a fixed
		// 240.
		for (int i = 0; i < GameDataManager.GetSharedInstance()._playerStat._stageStarStateList[_currPageIndex].Count; i++) {
			starCount += GameDataManager.GetSharedInstance()._playerStat._stageStarStateList[_currPageIndex][i];
		}
		_starText.text = starCount + "/" + 240;
		GameObject.Find("PackUI/Theme_Artwork_0").GetComponent<Image>().sprite = GameObject.Find("PackUI/Theme_Artwork_0").GetComponent<SpriteSwap>().packThemeSprite[index];
	}

	private void Start()
	{
		_backButton.onClick.AddListener(delegate {
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/UI_button", 0.85f);
			MenuSceneUIController._sharedInstance.SetOnOffStageUI(false);
			MenuSceneUIController._sharedInstance.SetOnOffTopMenuUI(true);
		});
		// Left and right stop at the first and last pack and always animate.
		_leftButton.onClick.AddListener(delegate {
			if (_currPageIndex > 0)
				SetPage(_currPageIndex - 1, true, false);
		});
		_rightButton.onClick.AddListener(delegate {
			if (_currPageIndex < MenuSceneManager._chapterStageCount.Length - 1)
				SetPage(_currPageIndex + 1, true, false);
		});
	}

	/// <summary>
	/// Clones are instantiated from the template before it is initialized as pack 0, so each copy
	/// starts from the uninitialized template rather than from pack 0's contents.
	/// </summary>
	public void InitStageSelectUI()
	{
		_chapterScrollRect = new ScrollRect[MenuSceneManager._chapterStageCount.Length];
		for (int packIdx = 1; packIdx < MenuSceneManager._chapterStageCount.Length; packIdx++) {
			GameObject pageObj = Instantiate(_baseStageScrollUI, _scrollRectAnchorTransform);
			pageObj.name = "StageSelectScrollView" + packIdx;
			pageObj.GetComponent<StagePageUIController>().InitStageUI(_baseStageScrollUI, packIdx, MenuSceneManager._chapterStageCount[packIdx]);
			_chapterScrollRect[packIdx] = pageObj.GetComponent<ScrollRect>();
		}
		_baseStageScrollUI.GetComponent<StagePageUIController>().InitStageUI(_baseStageScrollUI, 0, MenuSceneManager._chapterStageCount[0]);
		_baseStageScrollUI.name = "StageSelectScrollView0";
		_chapterScrollRect[0] = _baseStageScrollUI.GetComponent<ScrollRect>();
	}

	public void RefreshStageSelectUI(int packIdx) {
		_chapterScrollRect[packIdx].gameObject.GetComponent<StagePageUIController>().RefreshUI(packIdx, false);
	}

	public void RefreshStageSelectUIAll(int targetPackIdx = -1)
	{
		for (int packIdx = 0; packIdx < MenuSceneManager._chapterStageCount.Length; packIdx++)
			//anchor에 들어가 있는 모든 패이지의 UI를 갱신함
		{
			// Every page except the target refreshes only its pack UI, and with -1 every page
			// refreshes fully.
			bool isOnlyRefreshPackUI = (targetPackIdx == packIdx)? false: true;
			if(targetPackIdx == -1)
				isOnlyRefreshPackUI = false;
			_chapterScrollRect[packIdx].gameObject.GetComponent<StagePageUIController>().RefreshUI(packIdx, isOnlyRefreshPackUI);
		}
	}
	#endregion

	#region SNAP
	/// <summary>
	/// Goes to a page by index: without tween it jumps the anchor at once, with tween it animates
	/// through ScrollTween; isFirstSetting only has effect in the jump branch.
	/// </summary>
	public void SetPage(int page, bool isTween, bool isFirstSetting = false)
	{
		_currPageIndex = page;
		if (!isTween)
		{
			_scrollRectAnchorTransform.localPosition = new Vector3(-_rectSizeX * page, _scrollRectAnchorTransform.localPosition.y, 0);
			_chapterScrollRect[page].GetComponent<Canvas>().enabled = true;
			SetPagePoint(page);
			
			if (isFirstSetting) {
				_sharedInstance.RefreshStageSelectUIAll();
				//OnEnable() 이후 하이어라키 설정 및 Ui 초기화가 진행되어 doTween Refresh()가 초기에는 작동하지 않음, 따라서 코드에서 1회 강제로 갱신 호출
				//UI상에서 줄 위치가 잘못나오는 버그 fix
				for (int orderPackIdx = 0; orderPackIdx <= _currPageIndex; orderPackIdx++) {
					// Row of the pack's last stage index, made 1-based; e.g. with 5 stages per
					// row, stage index 17 gives 17 / 5 = 3, then 4.
					int unclearRowIdx = GameDataManager.GetSharedInstance().GetLastStageIdxByPackIdx(orderPackIdx) / MenuSceneManager._rowStageCount;
					unclearRowIdx++;
					if (unclearRowIdx > 3) { //최대 표시 가능한 줄 개수(3) 이상일 때 스크롤 이동 필요
						// Scrolls the content by one button height plus spacing for each row
						// beyond three; for 4 rows that is one step, then RepositionScrollItem(0).
						GameObject.Find("StageSelectScrollView" + orderPackIdx + "/Viewport/Content").transform.localPosition
							= new Vector3(GameObject.Find("StageSelectScrollView" + orderPackIdx + "/Viewport/Content").transform.localPosition.x
							, (unclearRowIdx - 3) * (MenuSceneManager._buttonSize.y + MenuSceneManager._bording.y));
						transform.FindChild("ScrollViewAnchor/StageSelectScrollView" + orderPackIdx).GetComponent<StagePageUIController>().RepositionScrollItem(unclearRowIdx - 4);
					}
				}
			}
		}
		else
		{
			// Stops any running ScrollTween first so two coroutines do not move the anchor at
			// once.
			StopSnap();
			SetPagePoint(page);
			// Starting by name is what lets StopSnap stop it by the same name.
			StartCoroutine("ScrollTween", -_rectSizeX * page);
		}
	}

	/// <summary>
	/// Follows a drag: moves the anchor by the pixel delta converted to reference units, then
	/// enables the Canvas only of pages whose anchored x summed with the anchor's is within 0.9
	/// page widths of zero, disabling the rest.
	/// </summary>
	public void MoveStageUI(float deltaX)
	{
		_velocity = deltaX * _uiRatio;
		_scrollRectAnchorTransform.localPosition += new Vector3(_velocity, 0, 0);
		//스냅 시 오브젝트 정리
		for (int chapterNumCount = 0; chapterNumCount < _chapterScrollRect.Length; chapterNumCount++)
		{
			if (Mathf.Abs(_scrollRectAnchorTransform.GetComponent<RectTransform>().anchoredPosition.x + _chapterScrollRect[chapterNumCount].GetComponent<RectTransform>().anchoredPosition.x) < _rectSizeX * 0.9f)
				_chapterScrollRect[chapterNumCount].GetComponent<Canvas>().enabled = true;
			else
				_chapterScrollRect[chapterNumCount].GetComponent<Canvas>().enabled = false;
		}
	}

	/// <summary>
	/// Chooses a page when a drag ends: a positive delta picks the nearest page whose target lies
	/// to the right of the anchor, a negative delta the nearest to the left, and zero the page
	/// within half a width; past either end it falls back to the first or last page.
	/// </summary>
	public void CheckSnap(float deltaX)
	{
		if (deltaX > 0)
		{
			for (int chapterNumcount = MenuSceneManager._chapterStageCount.Length - 1; chapterNumcount >= 0; chapterNumcount--)
			{
				float targetX = -_rectSizeX * chapterNumcount;
				// With width 1000 and targets 0, -1000, -2000, an anchor at -1300 scanned from the
				// last page matches page 1 first.
				if (_scrollRectAnchorTransform.localPosition.x < targetX)
				{
					SetPagePoint(chapterNumcount);
					StartCoroutine("ScrollTween", targetX);
					return;
				}
			}
			StartCoroutine("ScrollTween", 0f);
			SetPagePoint(0);
		}
		else if (deltaX < 0)
		{
			for (int chapterNumcount = 0; chapterNumcount < MenuSceneManager._chapterStageCount.Length; chapterNumcount++)
			{
				float targetX = -_rectSizeX * chapterNumcount;
				// Same example from this side: -1300 > -2000 first holds at page 2.
				if (_scrollRectAnchorTransform.localPosition.x > targetX)
				{
					SetPagePoint(chapterNumcount);
					StartCoroutine("ScrollTween", targetX);
					return;
				}
			}
			StartCoroutine("ScrollTween", -(MenuSceneManager._chapterStageCount.Length - 1) * _rectSizeX);
			SetPagePoint(MenuSceneManager._chapterStageCount.Length - 1);
		}
		else
		{
			for (int chapterNumcount = 0; chapterNumcount < MenuSceneManager._chapterStageCount.Length; chapterNumcount++)
			{
				float targetX = -_rectSizeX * chapterNumcount;
				if (Mathf.Abs(_scrollRectAnchorTransform.localPosition.x - (targetX)) <= _rectSizeX * 0.5f)
				{
					SetPagePoint(chapterNumcount);
					StartCoroutine("ScrollTween", targetX);
					return;
				}
			}
			// Only reached when the anchor lies more than half a width outside the range; the
			// midpoint of the whole strip decides which end wins, e.g. -1000 for three pages of
			// width 1000.
			if (_scrollRectAnchorTransform.localPosition.x > (MenuSceneManager._chapterStageCount.Length - 1) * _rectSizeX * (-0.5f))
			{
				SetPagePoint(0);
				StartCoroutine("ScrollTween", 0f);
			}
			else
			{
				StartCoroutine("ScrollTween", -(MenuSceneManager._chapterStageCount.Length - 1) * _rectSizeX);
				SetPagePoint(MenuSceneManager._chapterStageCount.Length - 1);
			}
		}
	}

	/// <summary>
	/// Damped spring toward targetX: each frame the speed is pulled toward ten times the remaining
	/// distance and the anchor moves by speed times frame time, ending once within 10 units with
	/// speed at most 1.
	/// </summary>
	IEnumerator ScrollTween(float targetX)
	{
		float dist = Mathf.Abs(_scrollRectAnchorTransform.localPosition.x - targetX);
		
		while (Mathf.Abs(dist) > 10 || Mathf.Abs(_velocity) > 1)
		{
			dist = _scrollRectAnchorTransform.localPosition.x - (targetX);
			// Frames longer than 0.05 s use a fixed 0.05 s step and lerp factor 0.5, so a slow
			// frame cannot move the anchor further than a 0.05 s step would.
			if (Time.deltaTime > 0.05f)
			{
				_velocity = Mathf.Lerp(_velocity, -dist * 10, 0.5f);
				_scrollRectAnchorTransform.localPosition += new Vector3(_velocity * 0.05f, 0, 0);
			}
			else
			{
				// E.g. distance 500, speed 0 and a 0.02 s frame: speed becomes Lerp(0, -5000, 0.2)
				// = -1000 and the anchor moves -20.
				_velocity = Mathf.Lerp(_velocity, -dist * 10, Time.deltaTime * 10);
				_scrollRectAnchorTransform.localPosition += new Vector3(_velocity * Time.deltaTime, 0, 0);
			}
			yield return null;

			// 스냅 진행도중에도 오브젝트 정리
			for (int chapterNumcount = 0; chapterNumcount < _chapterScrollRect.Length; chapterNumcount++)
			{
				// Runs after the yield, so the culling sees the moved anchor; unlike MoveStageUI
				// it also re-enables the visible page's ScrollRect.
				if (Mathf.Abs(_scrollRectAnchorTransform.GetComponent<RectTransform>().anchoredPosition.x + _chapterScrollRect[chapterNumcount].GetComponent<RectTransform>().anchoredPosition.x) < _rectSizeX * 0.9f )
				{
					_chapterScrollRect[chapterNumcount].GetComponent<Canvas>().enabled = true;
					_chapterScrollRect[chapterNumcount].enabled = true;
				}
				else
					_chapterScrollRect[chapterNumcount].GetComponent<Canvas>().enabled = false;
			}
		}
	}

	public void StopSnap()
	{
		StopCoroutine("ScrollTween");
	}
	#endregion
	private void OnDestroy()
	{
		// Clears the static handle so it does not point at a destroyed object.
		_sharedInstance = null;
	}
}
