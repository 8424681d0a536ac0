/*
 * Models one cell of a puzzle grid: it holds a single Block reference plus a board type that
 * drives an overlay image and, for Ice, a Spine mist animation. SetIdx and SetBlock keep the
 * block's indices and position in step with the cell, and ReturnBlockPool sends the block back to
 * ObjectPool while reporting score and mission progress to StageManager. When a full-stack block
 * pops during matching or bonus time, ProcessBoardType counts hits on Ice and later reverts the
 * cell to Basic. Awake must run before SetType, OnAlphaEffect or ProcessBoardType, since it
 * fetches the child components they use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class Board : MonoBehaviour {

	public int _x;
	public int _y;
	private Block _block;
	public PublicEnums.BOARDTYPE _boardType;
    private Image _image;
    private Image _subImage;
	private GameObject _subObject;
    /// <summary>
    /// Only the Ice branch of SetType assigns this, as an alias of _aniMist; ProcessBoardType reads
    /// it only while the type is Ice.
    /// </summary>
    private SkeletonAnimation _ani;
    private SkeletonAnimation _aniMist;
	/// <summary>
	/// Hit counter for Ice; the ice clears once it reaches _breakMax, which SetType sets to 2 for
	/// Ice and 0 for Basic.
	/// </summary>
	private int _breakCount;
	private int _breakMax;

	// Use this for initialization
	void Awake () {
        _image = GetComponent<Image> ();

        _subImage = transform.FindChild ("SubBoard").GetComponent<Image> ();
		// A clone of the overlay is kept under the "SubImages" object, hidden, so
		// SubImageMissionAnimation can fly a copy away while the original overlay stays on the
		// cell.
		_subObject = (GameObject)Instantiate (_subImage.gameObject);
		_subObject.transform.SetParent (GameObject.Find ("SubImages").transform);
		_subObject.SetActive (false);

        _aniMist = transform.FindChild("AniMist").GetComponent<SkeletonAnimation>();
        _aniMist.gameObject.SetActive(false);
	}

	public void SetIdx(int x, int y)
	{
		_x = x;
		_y = y;
		this.transform.name = "Board_" + x + "_" + y;
	}

	/// <summary>
	/// Passing null empties the cell. The move animation receives the block's old position before
	/// the snap below, so it has a start point.
	/// </summary>
	public void SetBlock(Block block, bool onMoveAnimation = false, bool onScaleAnimation = false)
	{
		this._block = block;
		if(_block != null)
		{
			_block.SetIdx (_x, _y);
			if (onMoveAnimation) {
				_block.OnShuffleAniamtion (_block.transform.localPosition, this.transform.localPosition);
			}
			_block.transform.localPosition = this.transform.localPosition;
			_block.transform.localScale = Vector3.one;
			if (onScaleAnimation) {
				_block.StartScaleEffect ();
			}
		}
	}

	/// <summary>
	/// Unlike SetBlock, this leaves the block's transform alone and needs a non-null block, because
	/// SetIdx is called without a check.
	/// </summary>
	public void DropBlock(Block block)
	{
		this._block = block;
		_block.SetIdx (_x, _y);
	}

	/// <summary>
	/// Tells the block whether it sits on a NightSky cell so it can pick its colouring.
	/// </summary>
	public void NightBlock()
	{
		if (_block != null) {
			_block.SetNightColor (_boardType == PublicEnums.BOARDTYPE.NightSky ? true : false);
		}
	}

	public Block GetBlock()
	{
		return this._block;
	}

	public void SetType(PublicEnums.BOARDTYPE boardType)
	{
		this._boardType = boardType;

        // Hiding the mist first means switching away from Ice removes it; only the Ice branch
        // shows it again.
        _aniMist.gameObject.SetActive(false);
		if(boardType == PublicEnums.BOARDTYPE.Basic)
		{
			// Basic resets both counters, so a cell reverted from Ice starts counting from zero if
			// made Ice again.
			_breakCount = 0;
			_breakMax = 0;
            _subImage.enabled = false;
        }
        else if (_boardType == PublicEnums.BOARDTYPE.Ice)
        {
            _subImage.enabled = false;
            _breakCount = 0;
            _breakMax = 2;
            _aniMist.gameObject.SetActive(true);
            _aniMist.state.TimeScale = 1f;
            _aniMist.state.SetAnimation(0, "10_mist2_normal", false);
            _aniMist.transform.localPosition = Vector3.zero;
            _ani = _aniMist;
            _ani.skeleton.A = 1f;
        }
		else if (_boardType == PublicEnums.BOARDTYPE.NightSky)
		{
			_subImage.sprite = StageManager.GetInstance().spriteSwap.nightSkySprite[0];

			// Mission progress is skipped in the SetBoard state, so laying out the initial board
			// is not counted as clearing.
			if (StageManager.GetInstance ().GetState () != PublicEnums.STAGESTATE.SetBoard)
			{
				if (StageManager.GetInstance ().IsMissionType (PublicEnums.MISSIONTYPE.NightSky)) {
					StageManager.GetInstance ().UpdateMission (PublicEnums.MISSIONTYPE.NightSky, 1, true);
					StageManager.GetInstance ().IsMissionAllClear (true);
				}
			}

			BoardController.GetInstance ().RefreshNightSky ();

            _subImage.color = new Color(1, 1, 1, 1);
			_subImage.enabled = true;
			// Resized after the sprite is chosen so the overlay takes the sprite's own dimensions.
			_subImage.SetNativeSize ();

			NightBlock ();
		}
        else if(_boardType == PublicEnums.BOARDTYPE.OilLeft)
        {
            _subImage.color = new Color(1, 1, 1, 1);
            _subImage.enabled = true;

            Sprite sprite = ObjectPool.GetInstance().LoadImage("img_oilboard_left");
            _subImage.sprite = sprite;       
        }
        else if (_boardType == PublicEnums.BOARDTYPE.OilRight)
        {
            _subImage.color = new Color(1, 1, 1, 1);
            _subImage.enabled = true;

            Sprite sprite = ObjectPool.GetInstance().LoadImage("img_oilboard_right");
            _subImage.sprite = sprite; 
        }
    }



	/// <summary>
	/// Blocks reporting IsActiveAroundAdd stay in the cell and only play OnEffect, unless
	/// isAllReturn forces removal. In SetBoard and Shuffle states no score or mission work happens,
	/// but the block is still pooled.
	/// </summary>
	public void ReturnBlockPool(bool isAllReturn = false, bool isPlaySound = false, bool isMissionCount = true)
	{
		if (_block != null)
		{
			if (!_block.IsActiveAroundAdd () || isAllReturn)
			{
				PublicEnums.STAGESTATE stageState = StageManager.GetInstance ().GetState ();
				bool isMissionAnimation = false;

				// min max 스코어 체크
				if (stageState != PublicEnums.STAGESTATE.SetBoard && stageState != PublicEnums.STAGESTATE.Shuffle)
				{
					// A zero point is treated as 1; with _maxStackSize 1, a zero-point block then
					// counts as a full-stack pop.
					int blockPoint = _block.GetPoint () == 0 ? 1 : _block.GetPoint();
					int maxStackSize = StageManager.GetInstance()._maxStackSize;

					if (blockPoint >= maxStackSize)
					{
						// Scoring, the pop effect and board-type processing run only in
						// CheckMatching or BonusTime; mission updates only in CheckMatching.
						if (stageState == PublicEnums.STAGESTATE.CheckMatching || stageState == PublicEnums.STAGESTATE.BonusTime) {
							StageManager.GetInstance ().AddScore (0f, _block.GetPosition (), false);
							if (stageState == PublicEnums.STAGESTATE.CheckMatching) {
								// isMissionAnimation is true only while that mission still needs
								// progress; it is passed to the pool and, inverted, to
								// UpdateMission.
								if (StageManager.GetInstance ().IsMissionAllClear (true) || StageManager.GetInstance ().IsMissionClear (_block.GetMissionType ())) {
									isMissionAnimation = false;
								} else {
									isMissionAnimation = true;
								}
								StageManager.GetInstance ().UpdateMission (_block.GetMissionType (), 1, !isMissionAnimation);
							}
							if (isPlaySound) {
								// The pop sound plays only when the combo is 1 or less; a combo of
								// 2 gives 2-1=1, so no sound.
								if (StageManager.GetInstance ().GetCombo () - 1 < 1) {
									AudioManager.GetSharedInstance ().PlaySimpleSound ("Sounds/SFX/BAP_GAME_BlockPop", 1f, false);
								}
							}
							EffectManager.GetInstance ().ActiveBlockPopFx (_block.GetPosition ());

							ProcessBoardType ();
						}
					}
					else
					{
						PublicEnums.BLOCKTYPE blockType = _block.GetType ();

						// && binds tighter than ||: Box, Rock and Cart count on any removal, while
						// Fence, Eagle and DarkCloudMaker count only with a point of 4 or more.
						if (blockType == PublicEnums.BLOCKTYPE.Fence && _block.GetPoint () >= 4
							|| blockType == PublicEnums.BLOCKTYPE.Box
							|| blockType == PublicEnums.BLOCKTYPE.Rock
							|| blockType == PublicEnums.BLOCKTYPE.Eagle && _block.GetPoint () >= 4
							|| blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker && _block.GetPoint () >= 4
							|| blockType == PublicEnums.BLOCKTYPE.Cart
							)
						{
							if (StageManager.GetInstance ().IsMissionAllClear (true) || StageManager.GetInstance ().IsMissionClear (_block.GetMissionType ())) {
								isMissionAnimation = false;
							} else {
								isMissionAnimation = true;
							}
							StageManager.GetInstance ().UpdateMission (_block.GetMissionType (), 1, !isMissionAnimation);

							StageManager.GetInstance ().AddScore (_block.GetScorePoint (), Vector3.zero, false);

							if (blockType == PublicEnums.BLOCKTYPE.Rock) {
								AudioManager.GetSharedInstance ().PlaySimpleSound ("Sounds/SFX/BAP_GAME_RockBreak", 1f, false);
								EffectManager.GetInstance ().ActiveStonePopFx (_block.GetPosition ());
							}
						}
					}

					// An AirBubble sub type reveals its hidden block when isMissionCount is set.
					if (_block.GetSubType () == PublicEnums.BLOCKTYPE.AirBubble && isMissionCount) {
						_block.ShowHideBlock ();
					}

					
				}

				ObjectPool.GetInstance ().AddBlockObject (_block.gameObject, isMissionAnimation);

				_block = null;

			} else {

				// The block is not removed here; it stays referenced by this cell.
				_block.OnEffect (true);

			}
		}
	}

	/// <summary>
	/// Trace for Ice with _breakMax 2: first hit sets the count to 1, plays "10_mist2", then loops
	/// "10_mist1_normal" 0.1 s after it ends. Second hit sets the count to 2, plays "10_mist1",
	/// updates the Ice mission and reverts to Basic when that clip ends. A third hit before the
	/// revert gives 3 and does nothing. Other types are ignored.
	/// </summary>
	public void ProcessBoardType()
	{
		if (_boardType == PublicEnums.BOARDTYPE.Ice)
		{
			_breakCount++;
			if (_breakCount >= _breakMax)
			{
				if (_breakCount < 3) {
					
					// The clip's endTime is used both as the mission animation delay and as the
					// wait before the revert.
					float delay = _ani.state.SetAnimation (0, "10_mist" + (3 - _breakCount), false).endTime;

					if (StageManager.GetInstance ().IsMissionType (PublicEnums.MISSIONTYPE.Ice)) {
						StageManager.GetInstance ().UpdateMission (PublicEnums.MISSIONTYPE.Ice, 1, false);
						StageManager.GetInstance ().ActiveMissionAnimation (PublicEnums.MISSIONTYPE.Ice, delay);
						StageManager.GetInstance ().IsMissionAllClear (true);
					}

					StartCoroutine (DelayCallback (delay, () => {
						SetType (PublicEnums.BOARDTYPE.Basic);
					}));

					// The 10 points are added at once, not after the delay.
					StageManager.GetInstance ().AddScore (10f, Vector3.zero, false);
				}
			}
			else
			{
				float delay = _ani.state.SetAnimation (0, "10_mist" + (3 - _breakCount), false).endTime;
				_ani.state.AddAnimation(0, "10_mist" + (3 - (_breakCount + 1)) + "_normal", true, delay + 0.1f);

			}
		}
	}

	void SubImageMissionAnimation(PublicEnums.BOARDTYPE boardType)
	{
		_subObject.GetComponent<Image> ().sprite = _subImage.sprite;
		_subObject.GetComponent<Image> ().SetNativeSize ();
		_subObject.SetActive (true);
		GameObject panel = _subObject;
		panel.transform.SetParent (transform.parent);
		panel.transform.localScale = Vector3.one;
		panel.transform.localPosition = this.transform.localPosition;
		Image image = panel.transform.GetComponent<Image> ();
		image.color = new Color (1, 1, 1, 1);
		image.enabled = true;
		EasyTween easeTween = panel.GetComponent<EasyTween> ();
		Vector3 startPos = this.transform.localPosition;
		// Converts the mission object's world position into the panel parent's local space so it
		// is comparable with localPosition.
		Vector3 endPos = panel.transform.parent.InverseTransformPoint (StageManager.GetInstance ().MissionObjectPos(PublicEnums.MISSIONTYPE.Ice));
		easeTween.enabled = true;
		// Each flying copy gets a random duration between 0.5 and 1 second, and the mission
		// animation is given the same value.
		float duration = UnityEngine.Random.Range (0.5f, 1f);
		easeTween.SetAnimatioDuration (duration);
		easeTween.ChangeSetState (true);
		easeTween.animationParts.EndState = UITween.AnimationParts.EndTweenClose.DEACTIVATE;
		easeTween.SetAnimationPosition (endPos, startPos, null, null);
		easeTween.OpenCloseObjectAnimation ();

		// Moves the copy to the end of its siblings so it draws over the other cells.
		panel.transform.SetAsLastSibling();

		StageManager.GetInstance ().ActiveMissionAnimation (PublicEnums.MISSIONTYPE.Ice, duration);
	}

	/// <summary>
	/// roundingIdx is 1-based: 1 selects nightSkySprite[0]. degree rotates the overlay about the z
	/// axis.
	/// </summary>
	public void RefreshNightSky(int roundingIdx, float degree)
	{
		_subImage.sprite = StageManager.GetInstance().spriteSwap.nightSkySprite[roundingIdx-1];
		_subImage.transform.localRotation = Quaternion.Euler (0, 0, degree);
		_subImage.SetNativeSize ();
	}

	/// <summary>
	/// With isOn, the block and overlay drop to 0.15 alpha, except that a NightSky overlay stays
	/// opaque when isBoardOn. With isOn false, the block returns to full alpha, but the overlay is
	/// restored only when isBoardOn.
	/// </summary>
	public void OnAlphaEffect(bool isOn, bool isBoardOn = true)
	{
		if (isOn)
		{
			if (_block != null)
			{
				_block.SetAlpha(0.15f);
			}

			if (isBoardOn)
			{
				if (_boardType != PublicEnums.BOARDTYPE.NightSky)
				{
					_subImage.color = new Color(1, 1, 1, 0.15f);
					_aniMist.skeleton.A = 0.15f;
				}
			}
			else
			{
				_subImage.color = new Color(1, 1, 1, 0.15f);
                _aniMist.skeleton.A = 0.15f;
            }
		}
		else
		{
			if (_block != null)
			{
				_block.SetAlpha(1f);
			}

			if (isBoardOn)
			{
				_subImage.color = new Color(1, 1, 1, 1);
                _aniMist.skeleton.A = 1f;
            }
			else
			{
				_subImage.color = new Color(1, 1, 1, 0.15f);
                _aniMist.skeleton.A = 0.15f;
            }
		}
	}
	/// <summary>
	/// Declared with the same signature as object.GetType, so calls through a Board reference
	/// return the board type instead of the runtime Type.
	/// </summary>
	public PublicEnums.BOARDTYPE GetType()
	{
		return this._boardType;
	}

	/// <summary>
	/// Same as GetBlock; the block stays in the cell.
	/// </summary>
	public Block ReturnBlock() {
		return this._block;
	}

	/// <summary>
	/// Drops the reference without pooling the block, so the caller must handle the block object
	/// itself.
	/// </summary>
	public void SetBlockNull()
	{
		this._block = null;
	}

	public bool IsEmpty() {
		if (this._block == null) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// The coroutine runs on this component, so Unity stops it if the GameObject is deactivated or
	/// destroyed before the delay ends.
	/// </summary>
	private IEnumerator DelayCallback(float delay, VoidCallback callback)
	{
		yield return new WaitForSeconds (delay);
		callback ();
	}

	public delegate void VoidCallback();
}
