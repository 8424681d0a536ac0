/*
 * Drives one board block: its type and hidden sub type, its stacked point value and the sprite
 * that matches it, its Spine creature animations, its point badge and its movement. Awake wires
 * the prefab's child objects. Start hooks pointer events so that presses and drags feed
 * LineController. FixedUpdate steps two motions: falling through queued drop positions, and a
 * lerped shuffle. The Init methods and SetColorType configure the block, AddPoint and
 * ProcessChangeInfo apply hits and turn counts, and ShowHideBlock strips clouds, bubbles and dark
 * clouds with mission and score updates. StartMoveTo, BackMoveTo and EndMoveTo chain through
 * iTween callbacks to loop a block around its column.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Spine.Unity;

public class Block : MonoBehaviour
{
    /// <summary>
    /// Parameterless callback that DelayCallback invokes once its wait ends; the lambdas passed to
    /// it capture block state such as a computed turn value.
    /// </summary>
    public delegate void VoidCallback();

    /// <summary>
    /// 좌표값
    /// </summary>
    public int _x;
    /// <summary>
    /// _x is the board column and _y the row: GetBoard(_x, _y) finds this block's cell, and
    /// StartMoveTo and BackMoveTo compare _y with the top and bottom indexes of column _x to size
    /// their tween times.
    /// </summary>
    public int _y;

    /// <summary>
    /// 블럭타입
    /// </summary>
    public PublicEnums.BLOCKTYPE _blockType;

    /// <summary>
    /// 블럭 하위타입
    /// </summary>
    public PublicEnums.BLOCKTYPE _subType;

    /// <summary>
    /// 블록 이미지
    /// </summary>
    Image _image;

	/// <summary>
	/// 블록 하위 이미지
	/// </summary>
	Image _subImage;

	/// <summary>
	/// 블럭 빛 이미지
	/// </summary>
	Image _glowImage;

	/// <summary>
	/// 미션 이동용 하위 이미지 복사본
	/// </summary>
	GameObject _subObject;

    /// <summary>
    /// 스파인 에니메이션 컨트롤러
    /// </summary>
    SkeletonAnimation _ani;
    /// <summary>
    /// _ani aliases whichever of these four Spine controllers the current type shows. SetColorType
    /// and SetNightColor reassign it, and AddPoint, ProcessChangeInfo and the column move animate
    /// through it, so Eagle and DarkCloudMaker blocks need SetColorType to have run first.
    /// </summary>
    SkeletonAnimation _aniBird;
    SkeletonAnimation _aniEagle;
    SkeletonAnimation _aniDarkCloud;
    SkeletonAnimation _aniDarkCloudNight;

    /// <summary>
    /// 드로잉 라인 이미지
    /// </summary>
    public DrawLine _imageLine;

	/// <summary>
	/// 성장 애니메이션
	/// </summary>
	Animation _growAnimation;

	/// <summary>
	/// 포인트 오브젝트
	/// </summary>
	GameObject _pointObject;
	// Whether the badge showed before the column move hid it.
	bool _isPointShown;

	/// <summary>
	/// 포인트 텍스트
	/// </summary>
	Text _pointText;

	/// <summary>
	/// 포인트 배경
	/// </summary>
	Image _pointBg;

	/// <summary>
	/// 업그레이드 이펙트
	/// </summary>
	GameObject _upgradeEffect;

	/// <summary>
	/// 이동 목표 위치
	/// </summary>
	Vector3 _destPosition = new Vector3();

	/// <summary>
	/// 이동 시작 위치
	/// </summary>
	Vector3 _startPosition = new Vector3();

    /// <summary>
    /// 낙하 포지션 정보
    /// </summary>
    List<Vector3> _dropPositions = new List<Vector3>();

    /// <summary>
    /// 낙하 시작 인덱스 정보
    /// </summary>
    List<Vector2> _dropIndexs = new List<Vector2>();

    /// <summary>
    /// 포인팅 되어있는 블럭개수
    /// </summary>
    int _stackPoint = 1;

    /// <summary>
    /// 추가될 포인트 양
    /// </summary>
    int _addStackValue = 1;

    /// <summary>
    /// 주변 추가 타겟인지
    /// </summary>
    bool _isActiveAroundAdd;

    /// <summary>
    /// 낙하 중인지
    /// </summary>
    bool _isDrop;

    /// <summary>
    /// 비어있는지
    /// </summary>
    bool _isEmpty;

    /// <summary>
    /// 이펙트가 시작되었는지
    /// </summary>
    bool _onEffect;

    /// <summary>
    /// 섞여지고 있는 도중인지
    /// </summary>
    bool _onShuffleAnimation;

    /// <summary>
    /// 온/오프 턴 수
    /// </summary>
    int _activeTurn = 0;

    /// <summary>
    /// 섞여지는동안 이동시킬 값
    /// </summary>
    float _shuffleMovef = 0f;

    /// <summary>
    /// 오더 카운트 정보
    /// </summary>
    int _orderCount = 0;

    /// <summary>
    /// Order count for box and pot blocks; the setter changes only the stored number, not the badge
    /// text.
    /// </summary>
    public int orderCount { get { return _orderCount; } set { _orderCount = value; } }

    void Awake()
	{
		// Every lookup expects the prefab's child names (Image, SubImage, GlowImage, Line,
		// Point/Text, Point/Bg, Block_Upgradefx and the four Ani objects), and the Image child
		// must also carry an Animation component for _growAnimation.
		_image = transform.FindChild("Image").GetComponent<Image>();
		_subImage = transform.FindChild("SubImage").GetComponent<Image>();
		_glowImage = transform.FindChild("GlowImage").GetComponent<Image>();
        _imageLine = transform.FindChild("Line").gameObject.AddComponent<DrawLine>();
		_growAnimation = transform.FindChild("Image").GetComponent<Animation>();
		_pointText = transform.FindChild("Point/Text").GetComponent<Text>();
		_pointBg = transform.FindChild("Point/Bg").GetComponent<Image>();

		// The parent of Point/Text is the Point badge, so the badge starts hidden until an Init
		// method shows it.
		_pointText.transform.parent.gameObject.SetActive(false);
		_pointObject = transform.FindChild("Point").gameObject;
		_imageLine.Init();
		_subImage.enabled = false;
		_growAnimation.enabled = true;
		_glowImage.enabled = false;
        _upgradeEffect = transform.FindChild("Block_Upgradefx").gameObject;
        _upgradeEffect.SetActive(false);

        // One clone of the sub image per block, parked under the scene object named SubImages;
        // SubImageMissionAnimation reuses it as the flying copy, so that object must exist when
        // Awake runs.
        _subObject = (GameObject)Instantiate(_subImage.gameObject);
		_subObject.transform.SetParent(GameObject.Find("SubImages").transform);
		_subObject.name = "subObject";
		_subObject.SetActive(false);

        // Each creature animation starts inactive; SetColorType switches on only the one its type
        // needs.
        _aniBird = transform.FindChild("AniBird").GetComponent<SkeletonAnimation>();
        _aniBird.gameObject.SetActive(false);
        _aniEagle = transform.FindChild("AniEagle").GetComponent<SkeletonAnimation>();
        _aniEagle.gameObject.SetActive(false);
        _aniDarkCloud = transform.FindChild("AniDarkCloud").GetComponent<SkeletonAnimation>();
        _aniDarkCloud.gameObject.SetActive(false);
        _aniDarkCloudNight = transform.FindChild("AniDarkCloudNight").GetComponent<SkeletonAnimation>();
        _aniDarkCloudNight.gameObject.SetActive(false);
    }

	/// <summary>
	/// PointerDown and BeginDrag both route to BeginDrag, and PointerUp and EndDrag both route to
	/// EndDrag, so a plain press starts a line before Unity recognises any drag.
	/// </summary>
	void Start()
	{
		// Trigger 준비
		var trigger = gameObject.AddComponent<EventTrigger>();

		// 실제 동작할 이벤트 설정
		var beginDragEntry = new EventTrigger.Entry();
		beginDragEntry.eventID = EventTriggerType.BeginDrag;
		beginDragEntry.callback.AddListener((eventdata) => { BeginDrag(); });
		trigger.triggers.Add(beginDragEntry);

		var endDragEntry = new EventTrigger.Entry();
		endDragEntry.eventID = EventTriggerType.EndDrag;
		endDragEntry.callback.AddListener((eventdata) => { EndDrag(); });
		trigger.triggers.Add(endDragEntry);

		var pointerEnterEntry = new EventTrigger.Entry();
		pointerEnterEntry.eventID = EventTriggerType.PointerEnter;
		pointerEnterEntry.callback.AddListener((eventdata) => { OnEnter(); });
		trigger.triggers.Add(pointerEnterEntry);

		var pointerDownEntry = new EventTrigger.Entry();
		pointerDownEntry.eventID = EventTriggerType.PointerDown;
		pointerDownEntry.callback.AddListener((eventdata) => { BeginDrag(); });
		trigger.triggers.Add(pointerDownEntry);

		var pointerUpEntry = new EventTrigger.Entry();
		pointerUpEntry.eventID = EventTriggerType.PointerUp;
		pointerUpEntry.callback.AddListener((eventdata) => { EndDrag(); });
		trigger.triggers.Add(pointerUpEntry);

		// SetParent keeps the world position, so from here on the badge stays where the block was
		// at Start and no longer follows this transform; StartMoveTo hides it while the block
		// travels for that reason.
		_pointObject.transform.SetParent(BoardController.GetInstance().boardTopGroup.transform);
	}

	/// <summary>
	/// Runs two independent motions each physics step: the drop queue, consumed one target at a
	/// time, and the shuffle lerp, which only advances while the stage is Drawable or Moveable.
	/// </summary>
	void FixedUpdate()
	{
        // 낙하 작업이 필요한 경우
        if (_dropPositions.Count > 0)
        {
            // Top부터 Reserve 낙하 시작
            int index = _dropPositions.Count - 1;

            // The target is the last element, which is the oldest one queued, because
            // AddDropPosition inserts at the front.
            float yMove = 0f;

			// xMove starts as the signed horizontal gap; the branches below turn it into a speed
			// of that gap plus 480 units per second in the same direction.
			float xMove = _dropPositions[index].x - transform.localPosition.x;	

			// 아래로 낙하
			if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
			{
				// Speed grows with the height still to fall: a block 200 units above its target
				// moves at -500 - 5 * 200 = -1500 units per second, and it slows toward 500 as it
				// closes in.
				yMove = -500f - 5f * (transform.localPosition.y - _dropPositions[index].y);
			}
			else if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockUp)
			{
				// BlockUp moves upward with a base of 500 units per second, reduced by five times
				// the ratio of target height to current height.
				yMove = 500f - 5f * (_dropPositions[index].y / transform.localPosition.y);
			}

			// Vertical motion stops only when y equals the target exactly; overshoot is caught by
			// the arrival check below, which snaps onto the target.
			if (_dropPositions[index].y != transform.localPosition.y)
			{
				transform.localPosition += new Vector3(0f, yMove * Time.smoothDeltaTime);
			}

			// Example: a target 100 units to the left gives xMove -100, raised to -580, so the
			// block moves 580 units per second and is clamped at the target instead of passing it.
			if (xMove < 0f)
			{
				xMove += -480f;
				float xStep = xMove * Time.smoothDeltaTime;

				if (transform.localPosition.x + xStep < _dropPositions[index].x)
				{
					transform.localPosition = new Vector3(_dropPositions[index].x, transform.localPosition.y);
				}
				else
				{
					transform.localPosition += new Vector3(xStep, 0f);
				}
			}
			// Mirror of the leftward case for targets to the right, clamped the same way.
			if (xMove > 0f)
			{
				xMove += 480f;
				float xStep = xMove * Time.smoothDeltaTime;

				if (transform.localPosition.x + xStep > _dropPositions[index].x)
				{
					transform.localPosition = new Vector3(_dropPositions[index].x, transform.localPosition.y);
				}
				else
				{
					transform.localPosition += new Vector3(xStep, 0f);
				}
			}

			// 마지막에 도착했다면
			if (((BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown && transform.localPosition.y <= _dropPositions[index].y) ||
			    (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockUp && transform.localPosition.y >= _dropPositions[index].y)))
            {
                // 보드의 나이트 타입이면 나이트 칼라로 변경
                if(BoardController.GetInstance().GetBoard((int)_dropIndexs[index].x, (int)_dropIndexs[index].y).GetComponent<Board>().GetType() == PublicEnums.BOARDTYPE.NightSky)
                {
                    // The night look follows the board cell of this drop step, so it is
                    // re-evaluated at each intermediate stop and not only at the last one.
                    SetNightColor(true);
                }
                else
                {
                    SetNightColor(false);
                }
                
                // 낙하 포지션으로 이동 시킴
                transform.localPosition = _dropPositions[index];

                // 낙하 포지션 정보에서 제거
                _dropPositions.RemoveAt(index);
                // Both lists are removed at the same index; they must stay parallel, which
                // AddDropPosition and Reset maintain.
                _dropIndexs.RemoveAt(index);

                // The landing clip plays only after the final queued stop.
                if (_dropPositions.Count == 0)
                {
                    _growAnimation.Stop();
                    _growAnimation.Play("0_test_block_fall");
                }
            }

            // 보드 윗쪽
            if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
            {
                // While the block is above the board's top edge its image stays hidden, so a block
                // falling in from above appears only once it is inside the board's range.
                float maxY = BoardController.GetInstance().GetMaxY();

                if (transform.localPosition.y > maxY)
                {
                    _image.gameObject.SetActive(false);
                }
                else
                {
                    _image.gameObject.SetActive(true);
                }
            }
            // 보드 밑쪽
            else if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockUp)
            {
                // In BlockUp mode the same rule applies below the bottom edge.
                float minY = BoardController.GetInstance().GetMinY();

                if (transform.localPosition.y < minY)
                {
                    _image.gameObject.SetActive(false);
                }
                else
                {
                    _image.gameObject.SetActive(true);
                }
            }
        }
        else if(_isDrop)
        {
            // With no queued drop but _isDrop set, the image is still hidden above the top edge in
            // BlockDown mode; in BlockUp mode it is simply shown.
            if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
            {
                float maxY = BoardController.GetInstance().GetMaxY();

                if (transform.localPosition.y > maxY)
                {
                    _image.gameObject.SetActive(false);
                }
                else
                {
                    _image.gameObject.SetActive(true);
                }
            }
            else if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockUp)
            {
                // 보드 밑쪽
                _image.gameObject.SetActive(true);
            }
        }

	    // 섞이기 에니메이션 처리
	    if (_onShuffleAnimation)
	    {
			// In any other stage state the shuffle pauses and later resumes where it left off,
			// since _shuffleMovef is kept.
			if (StageManager.GetInstance().GetState() == PublicEnums.STAGESTATE.Drawable ||
			    StageManager.GetInstance().GetState() == PublicEnums.STAGESTATE.Moveable)
			{
				// A fixed 0.05 per physics step, not scaled by time, so the move takes about
				// twenty steps whatever the distance.
				_shuffleMovef += 0.05f;

                float x = Mathf.Lerp(_startPosition.x, _destPosition.x, _shuffleMovef);
                float y = Mathf.Lerp(_startPosition.y, _destPosition.y, _shuffleMovef);

				transform.localPosition = new Vector3(x, y);

                // 섞이기 에니메이션 종료
        	    if (_shuffleMovef > 1f)
        	    {						
                    // Mathf.Lerp already clamps t at 1, so this final snap only removes float
                    // drift and ends the flag.
                    _onShuffleAnimation = false;
                    _shuffleMovef = 0f;
					transform.localPosition = new Vector3(_destPosition.x, _destPosition.y);
        	    }
			}          
	    }      
	}

	/// <summary>
	/// Inserts at the front so FixedUpdate, which consumes from the end, visits stops in the order
	/// they were added: adding A then B gives [B, A], and A is reached first. The board index is
	/// read on arrival for the night-sky check.
	/// </summary>
	public void AddDropPosition(Vector3 position, Vector2 boardIndex)
	{
        _dropPositions.Insert(0, position);
		_dropIndexs.Insert(0, boardIndex);
	}

    /// <summary>
    /// Also renames the GameObject; SetIdx(3, 7) names it Block_3_7.
    /// </summary>
    public void SetIdx(int x, int y)
    {
        _x = x;
        _y = y;

        transform.name = "Block_" + x + "_" + y;
    }

    public Vector2 GetIdx()
    {
        return new Vector2(_x, _y);
    }

    /// <summary>
    /// Returns types, stack values, flags, the sub image transform, badge, upgrade effect, creature
    /// alpha and drop queue to defaults; the sprites and the active creature are left for the next
    /// SetColorType.
    /// </summary>
    public void Reset()
    {
        _blockType = PublicEnums.BLOCKTYPE.Empty;
        _subType = PublicEnums.BLOCKTYPE.Empty;
        _stackPoint = 1;
        _addStackValue = 1;
        // The sub image colour and transform are restored because SetAlpha and the ink tween
        // change them.
        _subImage.color = new Color(1f, 1f, 1f, 1f);
        _subImage.transform.localPosition = new Vector3(0f, 0f);
        _subImage.transform.localScale = Vector3.one;

        _isActiveAroundAdd = false;
        _onShuffleAnimation = false;
        _isEmpty = false;
        _isDrop = false;

		_pointText.transform.parent.gameObject.SetActive(false);
		_upgradeEffect.SetActive(false);

		_aniEagle.skeleton.A = 1f;
		_aniBird.skeleton.A = 1f;
        _aniDarkCloud.skeleton.A = 1f;
        _aniDarkCloudNight.skeleton.A = 1f;

        _dropPositions.Clear();
        _dropIndexs.Clear();
    }

    /// <summary>
    /// Each call first clears every overlay (sub image, glow, creatures, badge) and re-parents the
    /// sub image to the block, then enables only what the new type needs; calling it again after a
    /// Fence therefore undoes the Fence re-parenting.
    /// </summary>
    public void SetColorType(PublicEnums.BLOCKTYPE blockType)
    {
        _blockType = blockType;

        _image.enabled = true;
        _subImage.enabled = false;
		_subImage.transform.SetParent(transform);
	    _subImage.raycastTarget = true;
		_glowImage.enabled = false;
        _aniBird.gameObject.SetActive(false);
        _aniEagle.gameObject.SetActive(false);
        _aniDarkCloud.gameObject.SetActive(false);
        _aniDarkCloudNight.gameObject.SetActive(false);

		_pointText.transform.parent.gameObject.SetActive(false);

		// Sprite arrays are indexed by the stack clamped to _maxStackSize: with a stack of 7 and a
		// maximum of 5, index 4 is used. The index assumes _stackPoint is at least 1.
		var maxSize = StageManager.GetInstance()._maxStackSize;
		var sizeInfo = (_stackPoint > maxSize) ? maxSize : _stackPoint;

		// 빈공간
		if (blockType == PublicEnums.BLOCKTYPE.Empty)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.emptySprite;
            // _isEmpty is set only here and cleared by AddPoint or Reset; ResetEmptyColor depends
            // on it.
            _isEmpty = true;
            _subType = PublicEnums.BLOCKTYPE.Empty;
        }
		// 파랑
		else if (blockType == PublicEnums.BLOCKTYPE.Blue)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.blueSprite[sizeInfo - 1];
        }
		// 노랑
		else if (blockType == PublicEnums.BLOCKTYPE.Yellow)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.yellowSprite[sizeInfo - 1];
        }
		// 초록
		else if (blockType == PublicEnums.BLOCKTYPE.Green)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.greenSprite[sizeInfo - 1];
        }
		// 분홍
		else if (blockType == PublicEnums.BLOCKTYPE.Pink)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.pinkSprite[sizeInfo - 1];
        }
		// 빨강
		else if (blockType == PublicEnums.BLOCKTYPE.Red)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.redSprite[sizeInfo - 1];
		}
        // 새장
        else if (blockType == PublicEnums.BLOCKTYPE.Fence)
        {
			// A Fence shows the bird animation behind a cage sprite. The cage moves into
			// boardTopGroup and has raycastTarget off, so it does not take the block's pointer
			// events.
			_aniBird.gameObject.SetActive(true);
            _aniBird.state.TimeScale = 0.7f;
            _aniBird.state.SetAnimation(0, "03_bird_fly", true);
            _aniBird.transform.localPosition = new Vector3(0f, 6.5f);
            _ani = _aniBird;

			_subImage.sprite = StageManager.GetInstance().spriteSwap.fenceSprite[0];
			_subImage.transform.SetParent (BoardController.GetInstance ().boardTopGroup.transform);
			_subImage.SetNativeSize();
			_subImage.raycastTarget = false;
            _image.enabled = false;
            _subImage.enabled = true;
        }
        else if(blockType == PublicEnums.BLOCKTYPE.Cloud)
        {
            // A Cloud hides the main image and shows only the cloud sprite; the type beneath it
            // stays in _subType and is revealed by ShowHideBlock.
            _subImage.sprite = StageManager.GetInstance().spriteSwap.cloudSprite;
            _subImage.SetNativeSize();
            _image.enabled = false;
            _subImage.enabled = true;
        }
		// 박스(알림사항없음)
		else if (blockType == PublicEnums.BLOCKTYPE.Box)
        {
            // Boxes load their sprite by name from ObjectPool instead of from spriteSwap.
            _image.sprite = ObjectPool.GetInstance().LoadImage("Component1");
        }
		// 돌맹이
		else if (blockType == PublicEnums.BLOCKTYPE.Rock)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.stoneSprite;
        }
		// 독수리
		else if (blockType == PublicEnums.BLOCKTYPE.Eagle)
        {
			_aniEagle.gameObject.SetActive(true);
			_aniEagle.state.TimeScale = 1f;
            _aniEagle.state.SetAnimation(0, "06_eagle1_normal", true);
            _aniEagle.transform.localPosition = Vector3.zero;
            _ani = _aniEagle;
			_image.enabled = false;
			_subImage.enabled = false;
		}
		// 카트
		else if (blockType == PublicEnums.BLOCKTYPE.Cart)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.cartSprite;
        }
        else if (blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
        {
            _aniDarkCloud.gameObject.SetActive(true);
            _aniDarkCloud.state.TimeScale = 1f;
            _aniDarkCloud.state.SetAnimation(0, "08_darkcloud_maker1_normal", true);
            _aniDarkCloud.transform.localPosition = Vector3.zero;
            _ani = _aniDarkCloud;
            _image.enabled = false;
            _subImage.enabled = false;
        }


        // Types with no branch above keep whatever sprite the image already had; SetNativeSize
        // runs for every type.
        _image.SetNativeSize();
    }

	/// <summary>
	/// Changes only the colour sprite, and only for the five colour types, leaving overlays, badge,
	/// sub type and creatures as they are; for any other type only _blockType changes.
	/// </summary>
	public void RePaintColor(PublicEnums.BLOCKTYPE blockType)
	{
		_blockType = blockType;

		var maxSize = StageManager.GetInstance()._maxStackSize;
		var sizeInfo = (_stackPoint > maxSize) ? maxSize : _stackPoint;

		// 파랑
		if (blockType == PublicEnums.BLOCKTYPE.Blue)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.blueSprite[sizeInfo - 1];
        }
		// 노랑
		else if (blockType == PublicEnums.BLOCKTYPE.Yellow)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.yellowSprite[sizeInfo - 1];
        }
		// 초록
		else if (blockType == PublicEnums.BLOCKTYPE.Green)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.greenSprite[sizeInfo - 1];
        }
		// 분홍
		else if (blockType == PublicEnums.BLOCKTYPE.Pink)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.pinkSprite[sizeInfo - 1];
        }
		// 빨강
		else if (blockType == PublicEnums.BLOCKTYPE.Red)
        {
			_image.sprite = StageManager.GetInstance().spriteSwap.redSprite[sizeInfo - 1];
		}

		_image.SetNativeSize();		
	}

    /// <summary>
    /// Switches between day and night art in three cases: the empty tile, the DarkCloudMaker
    /// animation and a DarkCloud sub type. The maker clip name carries the stack, so a stack of 2
    /// plays 08_darkcloud_maker2_normal once.
    /// </summary>
    public void SetNightColor(bool onNightColor)
    {
        if(onNightColor)
        {
            // 빈공간
            if (_blockType == PublicEnums.BLOCKTYPE.Empty)
            {
                _image.sprite = StageManager.GetInstance().spriteSwap.nightEmptySprite;
            }
            else if (_blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
            {
                _aniDarkCloud.gameObject.SetActive(false);
                _aniDarkCloudNight.gameObject.SetActive(true);
                _ani = _aniDarkCloudNight;
                _ani.state.SetAnimation(0, "08_darkcloud_maker" + _stackPoint + "_normal", false);
            }

            // This sub-type check is separate from the block-type chain, so a coloured block under
            // a dark cloud also changes its cloud sprite.
            if (_subType == PublicEnums.BLOCKTYPE.DarkCloud)
            {
                _subImage.sprite = StageManager.GetInstance().spriteSwap.nightDarkCloudSprite;
                _subImage.SetNativeSize();
            }
        }
        else
        {
            // 빈공간
            if (_blockType == PublicEnums.BLOCKTYPE.Empty)
            {
                _image.sprite = StageManager.GetInstance().spriteSwap.emptySprite;
            }
            else if (_blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
            {
                _aniDarkCloud.gameObject.SetActive(true);
                _aniDarkCloudNight.gameObject.SetActive(false);
                _ani = _aniDarkCloud;
                _ani.state.SetAnimation(0, "08_darkcloud_maker" + _stackPoint + "_normal", false);
            }

            if (_subType == PublicEnums.BLOCKTYPE.DarkCloud)
            {
                _subImage.sprite = StageManager.GetInstance().spriteSwap.darkCloudSprite;
                _subImage.SetNativeSize();
            }
        }

        _image.SetNativeSize();
    }

    /// <summary>
    /// Only records the hidden type; it stays invisible until ShowHideBlock passes it to
    /// SetColorType when a Cloud is cleared.
    /// </summary>
    public void InitOneBreakType(PublicEnums.BLOCKTYPE hideType)
	{
		_subType = hideType;
	}

	/// <summary>
	/// The badge background follows the order colour. Types outside the five colours keep the
	/// previous background colour, and the text shows orderCount as given.
	/// </summary>
	public void InitBoxType(PublicEnums.BLOCKTYPE orderType, int orderCount)
	{
		_subType = orderType;
	    _orderCount = orderCount;

	    _pointText.text = orderCount.ToString();

		if (orderType == PublicEnums.BLOCKTYPE.Blue)
			_pointBg.color = Color.blue;
		else if (orderType == PublicEnums.BLOCKTYPE.Green)
			_pointBg.color = Color.green;
		else if (orderType == PublicEnums.BLOCKTYPE.Yellow)
			_pointBg.color = Color.yellow;
		else if (orderType == PublicEnums.BLOCKTYPE.Red)
			_pointBg.color = Color.red;
		else if (orderType == PublicEnums.BLOCKTYPE.Pink)
			_pointBg.color = Color.magenta;

		_pointText.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// _activeTurn is the count the badge resets to; ProcessChangeInfo counts the shown text down
	/// and restores this value when it reaches zero.
	/// </summary>
	public void InitSharkType(int activeTurn)
	{
		_activeTurn = activeTurn;
		_pointBg.color = Color.white;
		_pointText.text = _activeTurn.ToString();
		_pointText.transform.parent.gameObject.SetActive(true);
	}

    public void InitAirBubbleType()
    {
        _subType = PublicEnums.BLOCKTYPE.AirBubble;

        _subImage.sprite = StageManager.GetInstance().spriteSwap.bubbleSprite;
        _subImage.SetNativeSize();
        _subImage.enabled = true;
    }

    /// <summary>
    /// Marks the block as covered by a dark cloud and calls NightBlock on its own board cell. With
    /// isAnimation, the cloud sprite starts at startPos in the block's local space and tweens over
    /// 0.5 s to just below the block's world position.
    /// </summary>
    public void InitInkType(bool isAnimation = false, Vector3 startPos = new Vector3())
    {
        _subType = PublicEnums.BLOCKTYPE.DarkCloud;

        _subImage.sprite = StageManager.GetInstance().spriteSwap.darkCloudSprite;
        _subImage.SetNativeSize();
        _subImage.enabled = true;

        BoardController.GetInstance().GetBoard(_x, _y).GetComponent<Board>().NightBlock();

		if (isAnimation)
		{
			// Stopping first keeps an earlier tween on the sub image from running alongside the
			// new one.
			iTween.Stop(_subImage.gameObject);
			_subImage.transform.localPosition = startPos;
			_subImage.transform.localScale = Vector3.one;
			iTween.MoveTo(_subImage.gameObject,
				iTween.Hash("position", transform.position + new Vector3(0f, -0.05f)
					, "time", 0.5f
					, "easetype", iTween.EaseType.easeInBack.ToString()));
		}
    }

	/// <summary>
	/// Same badge setup as the turn-based types, but the number is stored as the order count.
	/// </summary>
	public void InitPotType(int orderCount)
	{
		_orderCount = orderCount;
		_pointBg.color = Color.white;
		_pointText.text = orderCount.ToString();
		_pointText.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Badge and turn handling match InitSharkType.
	/// </summary>
	public void InitOctopusType(int activeTurn)
	{
		_activeTurn = activeTurn;
		_pointBg.color = Color.white;
		_pointText.text = _activeTurn.ToString();
		_pointText.transform.parent.gameObject.SetActive(true);
	}

	/// <summary>
	/// Raises the stack by point and refreshes sprite, creature animation and effects. For blocks
	/// that cannot stack, an animated call only replays the upgrade clip and changes nothing; a
	/// call with isAddAnimation false still adds the points.
	/// </summary>
	public void AddPoint(int point, bool isAddAnimation = true)
	{
		if (!IsStackBlockType() && isAddAnimation)
		{
            _growAnimation.Stop();
            _growAnimation.Play("0_test_block_upgrade_1-4");
			return;
		}

		// 5 이상 축하 에니메이션 재생여부
		bool onStarEffect = false;
		// The star effect fires only when the stack crosses 5: 3 + 2 = 5 triggers it, while 5 + 1
		// does not, because the block was already at 5.
		if (_stackPoint < 5 &&
		    _stackPoint + point >= 5)
		{
			onStarEffect = true;
		}

		_stackPoint += point;

		// A stack of zero or less skips every redraw and only hides the badge.
		if (_stackPoint > 0)
		{
			var maxSize = StageManager.GetInstance()._maxStackSize;
			var sizeInfo = (_stackPoint > maxSize) ? maxSize : _stackPoint;

		    // An empty tile whose colour came from SetEmptyColor turns into that colour from its
		    // second point on: going from stack 1 to 2 moves _subType into _blockType. Air bubbles
		    // are excluded so the bubble sub type is not promoted.
		    if (_blockType == PublicEnums.BLOCKTYPE.Empty && _stackPoint > 1 && _subType != PublicEnums.BLOCKTYPE.AirBubble)
		    {
				_blockType = _subType;
                _subType = PublicEnums.BLOCKTYPE.Empty;
		    }

            // Sizes 1 to 4 share one upgrade clip; 5 and above play the size-5 clip and also pulse
            // the glow image.
            if (sizeInfo <= 4 && isAddAnimation)
			{
				_growAnimation.Stop();
				_growAnimation.Play("0_test_block_upgrade_1-4");
			}
			else if (sizeInfo >= 5 && isAddAnimation)
			{     
				_growAnimation.Stop();
				_growAnimation.Play("0_test_block_upgrade_5");

                _glowImage.GetComponent<Animation>().Stop();
                _glowImage.GetComponent<Animation>().Play("0_test_block_upgrade_5");
            }

			// 파랑
			if (_blockType == PublicEnums.BLOCKTYPE.Blue)
            {
				_image.sprite = StageManager.GetInstance().spriteSwap.blueSprite[sizeInfo - 1];
            }
			// 노랑
			else if (_blockType == PublicEnums.BLOCKTYPE.Yellow)
            {
				_image.sprite = StageManager.GetInstance().spriteSwap.yellowSprite[sizeInfo - 1];
            }
			// 초록
			else if (_blockType == PublicEnums.BLOCKTYPE.Green)
            {
				_image.sprite = StageManager.GetInstance().spriteSwap.greenSprite[sizeInfo - 1];
            }
			// 분홍
			else if (_blockType == PublicEnums.BLOCKTYPE.Pink)
            {
				_image.sprite = StageManager.GetInstance().spriteSwap.pinkSprite[sizeInfo - 1];
            }
			// 빨강
			else if (_blockType == PublicEnums.BLOCKTYPE.Red)
            {
				_image.sprite = StageManager.GetInstance().spriteSwap.redSprite[sizeInfo - 1];
            }
			// 독수리
			else if (_blockType == PublicEnums.BLOCKTYPE.Eagle)
            {
				// Eagle clip names embed the stack, so stack 2 plays 06_eagle2_normal; from 4 on,
				// the fly clip and the EagleDead sound play instead.
				if (_stackPoint >= 4)
				{
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_EagleDead", 1.0f, false);
                     _ani.state.SetAnimation(0, "06_eagle" + _stackPoint + "_fly", true);
                }
                else
                {
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_EagleHit", 1.0f, false);
					_ani.state.SetAnimation(0, "06_eagle" + _stackPoint + "_normal", true);
                }

                EffectManager.GetInstance().ActiveEaglePopFx(GetPosition(), false);
            }
            else if (_blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
            {
                EffectManager.GetInstance().ActiveDarkCloudMakerPopFx(GetPosition());

                // Same threshold of 4 as the eagle, with the pop clip played once instead of a
                // loop.
                if (_stackPoint >= 4)
                {
                    _ani.state.SetAnimation(0, "08_darkcloud_maker4_pop", false);
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_DCloudDead1", 1.0f, false);
				}
                else
                {
                    _ani.state.SetAnimation(0, "08_darkcloud_maker" + _stackPoint + "_normal", false);
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_DcloudHit", 1.0f, false);
				}
            }
			_image.SetNativeSize();

			// 빛 효과 시작
			if (onStarEffect && isAddAnimation)
			{
                // 풍선 기본 생산 정보 저장
                if(IsBasicBlockType())
                {
                    GameDataManager.GetSharedInstance().SaveMakeBalloon(_blockType);
                }

				// The glow timing comes from the length of the size-5 upgrade clip; see
				// GlowImageEffect.
				StartCoroutine(GlowImageEffect(_growAnimation.GetClip("0_test_block_upgrade_5").length, onStarEffect));
			}

			_isEmpty = false;
		}
		else
		{
			_pointText.transform.parent.gameObject.SetActive(false);
		}
	}

    public void SetEmptyColor(PublicEnums.BLOCKTYPE type)
    {
        _subType = type;

        if (_subType == PublicEnums.BLOCKTYPE.Blue)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.blueSprite[0];
        }
        else if (_subType == PublicEnums.BLOCKTYPE.Yellow)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.yellowSprite[0];
        }
        else if (_subType == PublicEnums.BLOCKTYPE.Green)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.greenSprite[0];
        }
        else if (_subType == PublicEnums.BLOCKTYPE.Pink)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.pinkSprite[0];
        }
        else if (_subType == PublicEnums.BLOCKTYPE.Red)
        {
            _image.sprite = StageManager.GetInstance().spriteSwap.redSprite[0];
        }
        _image.SetNativeSize();
    }

	/// <summary>
	/// 블록의 타입별 처리 로직
	/// </summary>
	/// <returns><c>true</c>, if change info was processed, <c>false</c> otherwise.</returns>
	/// <param name="subValue">Sub value.</param>
	public bool ProcessChangeInfo(int subValue, float delay = 0f)
	{
		var isClear = false;

		// 새장
		if (_blockType == PublicEnums.BLOCKTYPE.Fence)
        {
			// AddPoint runs first, so the checks below see the new stack: starting from 1, the
			// second hit shows fenceSprite[1] and the third brings the stack to 4 and breaks the
			// cage.
			AddPoint(1, true);
            
			EffectManager.GetInstance().ActiveFencePopFx(GetPosition());
			if (_stackPoint < 4)
            {
				AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_CageHit", 1f, false);
				_subImage.sprite = StageManager.GetInstance().spriteSwap.fenceSprite[_stackPoint -1];
				_subImage.SetNativeSize();
            }
			// 마지막엔 파괴
			else if (_stackPoint >= 4 && 
			         StageManager.GetInstance().GetState () != PublicEnums.STAGESTATE.SetBoard)
			{
                // Breaking is skipped during SetBoard even at stack 4; otherwise the cage is
                // hidden, the cell's Board takes the block back, and true goes to the caller.
                _subImage.enabled = false;
                isClear = true;
                BoardController.GetInstance().GetBoard (_x, _y).GetComponent<Board>().ReturnBlockPool(false, false, true);
				AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_CageBreak", 1f, false);
			}
        }
        // 독수리
        else if (_blockType == PublicEnums.BLOCKTYPE.Eagle)
        {
            // The eagle counts the badge down. When it reaches zero it reports true and the badge
            // resets: text 1 becomes 0, returns true, and _activeTurn is shown again.
            var turn = int.Parse(_pointText.text)-1;
            if(turn == 0)
            {
                isClear = true;
                _pointText.text = _activeTurn.ToString();
            }
            else
            {
                _pointText.text = turn.ToString();
            }
        }
        // 검은 구름 제작소
        else if (_blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
        {
            var turn = int.Parse(_pointText.text) - 1;

            if (turn == 0)
            {
                // The trigger clip plays on track 0 and the idle clip is queued on track 1 with
                // its end time as the delay.
                var endTime = _ani.state.SetAnimation(0, "08_darkcloud_maker" + _stackPoint, false).endTime;
                _ani.state.AddAnimation(1, "08_darkcloud_maker" + _stackPoint + "_normal", false, endTime);
                isClear = true;
                _pointText.text = _activeTurn.ToString();
            }
            else
            {
                _pointText.text = turn.ToString();
            }
        }
		// 카트
		else if (_blockType == PublicEnums.BLOCKTYPE.Cart)
        {
            // Carts subtract subValue and clamp at zero: text 3 with subValue 2 shows 1, while
            // subValue 5 shows 0 and clears. The text update waits for delay, but the result is
            // returned at once.
            var turn = int.Parse(_pointText.text) - subValue;
            if (turn <= 0)
            {
                isClear = true;
                _subImage.enabled = false;
                StartCoroutine(DelayCallback(delay, () => {
                    _pointText.text = "0";
                }));
            }
            else
                StartCoroutine(DelayCallback(delay, () => {
                    _pointText.text = turn.ToString();
                }));
                
            ActiveAnimation("0_test_block_fall");
        }

		return isClear;
	}

	/// <summary>
	/// Coroutine: after 0.05 s it clears this block's effect and around-add flags, then has
	/// BoardController add _addStackValue to the surrounding blocks, passing the shape and line
	/// count through.
	/// </summary>
	public IEnumerator ProcessAroundAddPoint(bool isSquare, int lineCount)
	{
		yield return new WaitForSeconds(0.05f);

		OnEffect(false);
		_isActiveAroundAdd = false;
		BoardController.GetInstance().AddPointAround(_x, _y, _addStackValue, isSquare, lineCount);
	}

	/// <summary>
	/// Removes the topmost cover in priority order: a Cloud block type first, otherwise an
	/// AirBubble or DarkCloud sub type. Each branch plays its sound and effect unless the stage is
	/// in SetBoard, updates its mission when that mission type is active, and adds score (5, 5 or
	/// 10).
	/// </summary>
	public void ShowHideBlock()
	{
		_growAnimation.Stop();
		_growAnimation.Play("0_test_block_fall");

		// 구름블럭 쌓기 초기화 들어가는 경우 보드만 초기화
        if (_blockType == PublicEnums.BLOCKTYPE.Cloud)
        {
			if(StageManager.GetInstance()._stageState != PublicEnums.STAGESTATE.SetBoard)
			{
	            AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_WhiteCloud", 1.0f, false);
	            EffectManager.GetInstance().ActiveCloudPopFx(GetPosition());
	        }

			// 구름 처리
			if (StageManager.GetInstance().IsMissionType(PublicEnums.MISSIONTYPE.Cloud))
			{
				// 구름 미션은 스킵할 수 있으면 스킵
				if(StageManager.GetInstance().IsMissionAllClear(true) || 
				   StageManager.GetInstance().IsMissionClear(PublicEnums.MISSIONTYPE.Cloud))
				{
					// 미션 업데이트
					StageManager.GetInstance().UpdateMission(PublicEnums.MISSIONTYPE.Cloud, 1, true);
				}
				// 스킵이 안되면 애니메이션이 있는 미션 업데이트
				else
				{
					// 미션 업데이트
					StageManager.GetInstance().UpdateMission(PublicEnums.MISSIONTYPE.Cloud, 1, false);
					// Runs before the sub image is changed, because the flying copy takes the
					// current sub image sprite.
					SubImageMissionAnimation(PublicEnums.MISSIONTYPE.Cloud);
				}                
			}
            // Reveals the type stored by InitOneBreakType; SetColorType also clears the cloud
            // sprite.
            SetColorType(_subType);
			StageManager.GetInstance().AddScore(5f, new Vector3(), false);		
		}
		// 공기방울 블록 처리
		else if (_subType == PublicEnums.BLOCKTYPE.AirBubble)
        {
			if(StageManager.GetInstance()._stageState != PublicEnums.STAGESTATE.SetBoard)
			{
                AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_Bubble", 1.0f, false);
                EffectManager.GetInstance().ActiveBubblePopFx(GetPosition());
            }

			// 공기방울 처리
			if (StageManager.GetInstance().IsMissionType(PublicEnums.MISSIONTYPE.AirBubble))
			{
				// 공기방울 미션은 스킵할 수 있으면 스킵
				if(StageManager.GetInstance().IsMissionAllClear(true) || 
				   StageManager.GetInstance().IsMissionClear(PublicEnums.MISSIONTYPE.AirBubble))
				{
					// 미션 업데이트
					StageManager.GetInstance().UpdateMission(PublicEnums.MISSIONTYPE.AirBubble, 1, true);
				}
				// 스킵이 안되면 애니메이션이 있는 미션 업데이트
				else
				{
					// 미션 업데이트
					StageManager.GetInstance().UpdateMission(PublicEnums.MISSIONTYPE.AirBubble, 1, false);
					SubImageMissionAnimation(PublicEnums.MISSIONTYPE.AirBubble);
				}
			}
            // The bubble sprite is dropped but the main image is left as it is, since an air
            // bubble sits over a normal block.
            _subType = PublicEnums.BLOCKTYPE.Empty;
            _subImage.enabled = false;
			StageManager.GetInstance().AddScore(5f, new Vector3(), false);
        }
        // 검은 구름 블록 처리
        else if (_subType == PublicEnums.BLOCKTYPE.DarkCloud)
        {
            if (StageManager.GetInstance()._stageState != PublicEnums.STAGESTATE.SetBoard)
            {
                AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_DcloudDead (2)", 1.0f, false);
                EffectManager.GetInstance().ActiveDarkCloudPopFx(GetPosition());
            }

            // 검은 구름 처리
            if (StageManager.GetInstance().IsMissionType(PublicEnums.MISSIONTYPE.DarkCloud))
            {
                // 검은 구름 미션은 스킵할 수 있으면 스킵
                if (StageManager.GetInstance().IsMissionAllClear(true) || 
                    StageManager.GetInstance().IsMissionClear(PublicEnums.MISSIONTYPE.DarkCloud))
                {
                    // 미션 업데이트
                    StageManager.GetInstance().UpdateMission(PublicEnums.MISSIONTYPE.DarkCloud, 1, true);
                }
                // 스킵이 안되면 애니메이션이 있는 미션 업데이트
                else
                {
                    // 미션 업데이트
                    StageManager.GetInstance().UpdateMission(PublicEnums.MISSIONTYPE.DarkCloud, 1, false);
                    SubImageMissionAnimation(PublicEnums.MISSIONTYPE.DarkCloud);
                }
            }
            // Clearing the sub type also stops IsFixedBlockType from treating the block as fixed.
            _subType = PublicEnums.BLOCKTYPE.Empty;
            _subImage.enabled = false;
            StageManager.GetInstance().AddScore(10f, new Vector3(), false);
        }
    }

    /// <summary>
    /// Listed blockers map explicitly. Fence and every other type map by numeric value: the block
    /// type is cast to MISSIONTYPE and reduced by one, so the result depends on the ordering of
    /// both enums.
    /// </summary>
    public PublicEnums.MISSIONTYPE GetMissionType()
    {
        PublicEnums.MISSIONTYPE type;

        if (_blockType == PublicEnums.BLOCKTYPE.Fence)
        {
            type = (PublicEnums.MISSIONTYPE)_blockType - 1;
        }
        else if (_blockType == PublicEnums.BLOCKTYPE.Box)
        {
            type = PublicEnums.MISSIONTYPE.Box;
        }
        else if (_blockType == PublicEnums.BLOCKTYPE.Rock)
        {
            type = PublicEnums.MISSIONTYPE.Rock;
        }
        else if (_blockType == PublicEnums.BLOCKTYPE.Eagle)
        {
            type = PublicEnums.MISSIONTYPE.Eagle;
        }
        else if (_blockType == PublicEnums.BLOCKTYPE.Cart)
        {
            type = PublicEnums.MISSIONTYPE.Cart;
        }
        else if (_blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
        {
            type = PublicEnums.MISSIONTYPE.DarkCloudMaker;
        }
        else
        {
            type = (PublicEnums.MISSIONTYPE)_blockType - 1;
        }

        return type;
    }

    /// <summary>
    /// Score for clearing a blocker; every other type, colours included, gives 0.
    /// </summary>
    public int GetScorePoint()
    {
        int score = 0;

        if(_blockType == PublicEnums.BLOCKTYPE.Rock)
        {
            score = 15;
        }
        else if(_blockType == PublicEnums.BLOCKTYPE.Fence)
        {
            score = 40;
        }
        else if(_blockType == PublicEnums.BLOCKTYPE.Box)
        {
            score = 100;
        }
        else if(_blockType == PublicEnums.BLOCKTYPE.Eagle)
        {
            score = 80;
        }
        else if(_blockType == PublicEnums.BLOCKTYPE.Cart)
        {
            score = 100;
        }
        else if(_blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker)
        {
            score = 80;
        }

        return score;
    }

    /// <summary>
    /// Fixed blocks cannot start a line; any block with a DarkCloud sub type counts as fixed
    /// whatever its own type.
    /// </summary>
    public bool IsFixedBlockType()
    {
        if (_blockType == PublicEnums.BLOCKTYPE.Fence || 
            _blockType == PublicEnums.BLOCKTYPE.Cloud ||
            _blockType == PublicEnums.BLOCKTYPE.Rock ||
            _blockType == PublicEnums.BLOCKTYPE.Eagle ||
            _blockType == PublicEnums.BLOCKTYPE.Cart ||
            _blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker ||
            _subType == PublicEnums.BLOCKTYPE.DarkCloud)
            return true;

        return false;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the first test is Empty with an Empty sub type. Among
    /// fixed blocks only Fence, Eagle and DarkCloudMaker stack, taking hits through AddPoint;
    /// Cloud, Rock, Cart, any other dark-cloud-covered block, and Box do not.
    /// </summary>
    public bool IsStackBlockType()
    {
		if (_blockType == PublicEnums.BLOCKTYPE.Empty && _subType == PublicEnums.BLOCKTYPE.Empty ||
		    (IsFixedBlockType () && _blockType != PublicEnums.BLOCKTYPE.Fence && _blockType != PublicEnums.BLOCKTYPE.Eagle && _blockType != PublicEnums.BLOCKTYPE.DarkCloudMaker) ||
		    _blockType == PublicEnums.BLOCKTYPE.Box)
			return false;

        return true;
    }

    /// <summary>
    /// Depends on enum order: every BLOCKTYPE declared from Empty through Red counts as basic.
    /// </summary>
    public bool IsBasicBlockType()
    {
        if(_blockType >= PublicEnums.BLOCKTYPE.Empty && _blockType <= PublicEnums.BLOCKTYPE.Red)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The flag is cleared again by UnActiveAroundAdd, by Reset, or by ProcessAroundAddPoint when
    /// it runs.
    /// </summary>
    public void ActiveAroundAdd()
	{
		_isActiveAroundAdd = true;
	}

	public void UnActiveAroundAdd()
	{
		_isActiveAroundAdd = false;
	}

	public bool IsActiveAroundAdd()
	{
		return _isActiveAroundAdd;
	}

	/// <summary>
	/// Flag for other code to query through IsOnEffect; ProcessAroundAddPoint clears it.
	/// </summary>
	public void OnEffect(bool isOn)
	{
		_onEffect = isOn;
	}

	public bool IsOnEffect()
	{
		return _onEffect;
	}

	public int GetPoint()
	{
		return _stackPoint;
	}

	/// <summary>
	/// Returns the block type. Because it has the same signature, it hides System.Object.GetType
	/// for calls made through a Block reference; cast to object to get the runtime class.
	/// </summary>
	public PublicEnums.BLOCKTYPE GetType()
	{
		return _blockType;
	}

    public PublicEnums.BLOCKTYPE GetSubType()
    {
        return _subType;
    }

    /// <summary>
    /// Clears _isDrop after the given wait.
    /// </summary>
    IEnumerator DropEndCallback(float duration)
	{
		yield return new WaitForSeconds(duration);
		_isDrop = false;
	}

	/// <summary>
	/// Applies only to blocks marked empty: redraws the empty tile and asks the cell's Board to
	/// reapply its night state, since SetColorType always picks the day sprite.
	/// </summary>
	public void ResetEmptyColor()
	{
		if (_isEmpty)
		{
			SetColorType(PublicEnums.BLOCKTYPE.Empty);
            BoardController.GetInstance().GetBoard(_x, _y).GetComponent<Board>().NightBlock();
        }
	}

	/// <summary>
	/// Counts queued drops and the shuffle or column-move flag; the _isDrop field is not part of
	/// this test.
	/// </summary>
	public bool IsDrop()
	{
		if (_dropPositions.Count > 0 || _onShuffleAnimation)
			return true;

		return false;
	}

	public void ActiveAnimation(string animationClipName)
	{
		_growAnimation.Stop();
		_growAnimation.Play(animationClipName);
	}

	/// <summary>
	/// Flies a copy of the sub image from the block to the mission object's position. There is one
	/// copy per block, so a second flight that starts before the first ends reuses and restarts the
	/// same object.
	/// </summary>
	void SubImageMissionAnimation(PublicEnums.MISSIONTYPE missionType)
	{
		var missionObject = _subObject;
		missionObject.GetComponent<Image>().sprite = _subImage.sprite;
		missionObject.GetComponent<Image>().SetNativeSize();
		missionObject.SetActive(true);
		missionObject.transform.SetParent(transform.parent);
		missionObject.transform.localScale = Vector3.one;
		missionObject.transform.localPosition = transform.localPosition;
		float playTime;
		var effectImage = missionObject.transform.GetComponent<Image>();
		effectImage.color = new Color(1f, 1f, 1f, 1f);
		effectImage.enabled = true;
		// A random duration from 0.5 to 1.0 s; the same value is passed to
		// StageManager.ActiveMissionAnimation at the end.
		playTime = Random.Range(0.5f, 1.0f);

		var easyTween = missionObject.GetComponent<EasyTween>();
		var startPos = transform.localPosition;
		// The mission object's world position is converted into the parent's local space to match
		// startPos.
		var destPos = missionObject.transform.parent.InverseTransformPoint(StageManager.GetInstance().MissionObjectPos(missionType));

		easyTween.enabled = true;
		easyTween.SetAnimatioDuration(playTime);
		easyTween.ChangeSetState(true);
		// DEACTIVATE hides the copy when the tween closes, so it needs no manual cleanup.
		easyTween.animationParts.EndState = UITween.AnimationParts.EndTweenClose.DEACTIVATE;
		easyTween.SetAnimationPosition(destPos, startPos);
		easyTween.OpenCloseObjectAnimation();
		// Last sibling, so it renders over the other children of the same parent.
		missionObject.transform.SetAsLastSibling();

		StageManager.GetInstance().ActiveMissionAnimation(missionType, playTime);
	}

	/// <summary>
	/// Images are forced to white with the given alpha, while badge text and background keep their
	/// RGB; Spine skeletons take the alpha directly.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		var color = new Color(1f, 1f, 1f, alpha);
		_image.color = color;
		_subImage.color = color;
        _pointText.color = new Color(_pointText.color.r, _pointText.color.g, _pointText.color.b, alpha);
        _pointBg.color = new Color(_pointBg.color.r, _pointBg.color.g, _pointBg.color.b, alpha);
        _aniEagle.skeleton.A = alpha;
        _aniBird.skeleton.A = alpha;
        _aniDarkCloud.skeleton.A = alpha;
        _aniDarkCloudNight.skeleton.A = alpha;
    }

    public void ResetLine()
	{
		_imageLine.Reset();
	}

    /// <summary>
    /// Sets up the lerp that FixedUpdate runs; both positions are applied there as local
    /// coordinates.
    /// </summary>
    public void OnShuffleAniamtion(Vector3 startPos, Vector3 destPos)
    {
        _shuffleMovef = 0f;
        _startPosition = startPos;
        _destPosition = destPos;

        _onShuffleAnimation = true;
    }

	/// <summary>
	/// First leg of the column loop: the block flies to 0.3 above the column's top block while
	/// growing to 1.25, then iTween calls BackMoveTo by name, so that method name must not change.
	/// </summary>
	public void StartMoveTo()
	{
		// 독수리 날개짓 추가
		if(_blockType == PublicEnums.BLOCKTYPE.Eagle)
		{
			_ani.state.SetAnimation(0, "06_eagle" + _stackPoint + "_fly", true);
		}

		_onShuffleAnimation = true;
		int topBlockIdx = BoardController.GetInstance().GetTopBlockIdx(_x, -1);
		// _startPosition holds a world position here, and BackMoveTo returns the block to it.
		_startPosition = transform.position;
		// 섞이기 애니메이션 시작
		_destPosition = BoardController.GetInstance().GetBoard(_x, topBlockIdx).transform.position + new Vector3(0f, 0.3f);

		// The time grows by 0.1 s per row travelled: from row 5 to top index 1 it is 0.1 * 4 + 0.2
		// = 0.6 s, and 0.3 s when the block is already on the top row.
		float time = _y - topBlockIdx == 0 ? 0.3f : 0.1f * (_y - topBlockIdx) + 0.2f;
		_isPointShown = _pointObject.activeSelf;
		_pointObject.SetActive(false);

		iTween.MoveTo(gameObject,
			iTween.Hash("position", _destPosition
				, "time", time
				, "easetype", iTween.EaseType.easeInBack.ToString()
				, "oncomplete", "BackMoveTo"));	

		iTween.ScaleTo(gameObject,
			new Vector3(1.25f, 1.25f, 1.25f)
			, time);
	}

	/// <summary>
	/// Second leg: the block jumps to 0.5 below the column's bottom block and tweens back up to the
	/// saved start, so it appears to wrap around the column. From row 5 with bottom index 8 the
	/// time is 0.1 * 3 + 0.3 = 0.6 s, or 0.4 s on the bottom row.
	/// </summary>
	void BackMoveTo()
	{	
		int bottomBlockIdx = BoardController.GetInstance().GetBottomBlockIdx(_x);
		transform.position = BoardController.GetInstance().GetBoard(_x, bottomBlockIdx).transform.position + new Vector3(0f, -0.5f);

        float time = bottomBlockIdx - _y == 0 ? 0.4f : 0.1f * (bottomBlockIdx - _y) + 0.3f;
      
        iTween.MoveTo(gameObject,
			iTween.Hash("position", _startPosition
                , "time", time
				, "easetype", iTween.EaseType.easeInBack.ToString()
				, "oncomplete", "EndMoveTo"));

		StartCoroutine (DelayCallback (time, () => {
			// Every block gets its scale and badge back; only eagles have an idle clip to restore.
			iTween.ScaleTo(gameObject,
				new Vector3(1f, 1f, 1f)
				, 0.1f);
			_pointObject.SetActive(_isPointShown);
			if(_blockType == PublicEnums.BLOCKTYPE.Eagle)
			{
				_ani.state.SetAnimation(0, "06_eagle" + _stackPoint + "_normal", true);
			}
		}));
	}

	/// <summary>
	/// Reached by name through iTween's oncomplete; clearing the flag lets IsDrop report false
	/// again.
	/// </summary>
	private void EndMoveTo()
	{
		_onShuffleAnimation = false;
	}

	/// <summary>
	/// Waits on scaled game time, so pausing with timeScale also delays the callback.
	/// </summary>
	IEnumerator DelayCallback(float delay, VoidCallback callback)
	{
		yield return new WaitForSeconds(delay);
		callback();
	}

	/// <summary>
	/// Overlays the current sprite as a glow that fades in and out, then plays the grade-change
	/// Spine effect. With a clip length of 0.7 s, each fade lasts 0.2 s and the effect starts about
	/// 0.07 s after the fade-out begins.
	/// </summary>
	IEnumerator GlowImageEffect(float playTime, bool onStarEffect)
	{
		playTime /= 3.5f;
		_glowImage.sprite = _image.sprite;
		_glowImage.SetNativeSize();
		_glowImage.enabled = true;

		var easyTween = _glowImage.GetComponent<EasyTween>();

		easyTween.SetAnimatioDuration(playTime);
		easyTween.ChangeSetState(false);
		easyTween.SetFade();
		easyTween.OpenCloseObjectAnimation();

		yield return new WaitForSeconds(playTime);

		easyTween.SetAnimatioDuration(playTime);
		easyTween.ChangeSetState(true);
		easyTween.SetFade();
		easyTween.OpenCloseObjectAnimation();

		yield return new WaitForSeconds(playTime / 3f);


		// 5 이상 이펙트
		if (onStarEffect)
		{
			_upgradeEffect.SetActive(true);
			var ani = _upgradeEffect.GetComponent<SkeletonAnimation>();
			var effectEndTime = ani.state.SetAnimation(0, "5grade_change_efx", false).endTime;

			// The effect object is hidden 0.2 s after the clip's end time.
			StartCoroutine(DelayCallback(effectEndTime + 0.2f, () => {
				_upgradeEffect.SetActive(false);
			}));
		}
	}

	/// <summary>
	/// Pops the block from zero to full size over 0.8 s.
	/// </summary>
	public void StartScaleEffect()
	{
		transform.localScale = Vector3.zero;
		iTween.ScaleTo(gameObject,
			Vector3.one
			, 0.8f);
	}

	/// <summary>
	/// The cell's local position plus the BoardController object's local position; the effect
	/// managers receive this value. The scene is searched by name on each call.
	/// </summary>
	public Vector3 GetPosition()
	{
		return BoardController.GetInstance().GetBoard(_x, _y).transform.localPosition + GameObject.Find("BoardController").transform.localPosition;
	}

	/// <summary>
	/// Guards run in order: the drop flag, a stage that is not drawable, then item use, which takes
	/// the press before the fixed check, so items can target fixed blocks. Only a non-fixed block
	/// starts a line, after clearing its own line graphic.
	/// </summary>
	void BeginDrag()
	{
		// 저장된 드롭 블럭 리스트가 있는경우
		if (_isDrop)
			return;

		if (!StageManager.GetInstance().IsDrawable())
			return;

		// 라인 정보로 들어가기전에 아이템 사용 여부 체크
		if (StageManager.GetInstance().UseItem(this))
		{
			return;
		}
            
        // 고정 블록이면 고정
		if (IsFixedBlockType())
		{
			return;
		}

		_imageLine.Reset();
        LineController.GetInstance().AddBlock(this);

		StageManager.GetInstance().OnMouseGuide(true);
		StageManager.GetInstance().SetMouseGuide(Input.mousePosition);
	}

	/// <summary>
	/// Releasing on a block hands the collected line to LineController for matching, unless the
	/// drop flag is set or drawing is off.
	/// </summary>
	void EndDrag()
	{
		// 저장된 드롭 블럭 리스트가 있는경우
		if (_isDrop)
			return;

		if (!StageManager.GetInstance().IsDrawable())
			return;

		LineController.GetInstance().ProcessMatching();

		StageManager.GetInstance().OnMouseGuide(false);
	}

	/// <summary>
	/// If no line is being drawn but a drag is under way, entering a block tries to start one
	/// through BeginDrag. While drawing, fixed blocks are skipped except Carts, so a cart can join
	/// a line although BeginDrag never starts one on it.
	/// </summary>
	void OnEnter()
	{
		// 저장된 드롭 블럭 리스트가 있는경우
		if (_isDrop)
			return;

		if (!LineController.GetInstance().isDrawing)
        {
            // 드래그가 시작된상태라면 바로 드로잉 시작
            if (LineController.GetInstance().isDrag)
            {
                BeginDrag();
            }

			return;
        }

		// 드로잉이 가능하고 고정 블록이 아니면
        if (IsFixedBlockType() && _blockType != PublicEnums.BLOCKTYPE.Cart)
			return;

		LineController.GetInstance().AddBlock(this);
	}
}
