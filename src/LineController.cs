/*
 * Tracks the chain of blocks the player draws and turns a finished drag into a match. Pointer and
 * drag events on the canvas set isDrag, and a release calls EndDrag, which runs ProcessMatching
 * only while the stage is drawable and a line is in progress. AddBlock grows the line, steps back
 * one block when the pointer returns to the previous block, or closes a square when it reaches an
 * earlier adjacent block; after each change it recolours Empty blocks and redraws the segments.
 * ProcessMatching scores the line, removes or upgrades blocks through BoardController, clears the
 * line with ResetLines and starts the drop or rise coroutine. The block list, currentX/currentY,
 * isMatchSquare and _lastBlock are shared state across these methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class LineController : MonoBehaviour
{
	#region singleton
	/// <summary>
	/// Created on first use by GetInstance and cleared in OnDestroy, so a destroyed component is
	/// not handed out again.
	/// </summary>
	private static LineController _sharedInstance;
	#endregion

	#region vars
	/// <summary>
	/// Colour of the current line as computed by GetLineColor; stays Empty while every block in the
	/// line is Empty.
	/// </summary>
	public PublicEnums.BLOCKTYPE lineType;
	/// <summary>
	/// Earlier block the line closed onto when it formed a square; AddBlock clears it whenever it
	/// adds a block or steps back.
	/// </summary>
	public Block _lastBlock;

	/// <summary>
	/// Blocks in drawing order: index 0 is where the line started and the last entry is the current
	/// head.
	/// </summary>
	private List<Block> _blocks = new List<Block>();
	/// <summary>
	/// Set only by ProcessMatching when a Box line is too short, so that ResetLines also restores
	/// Empty blocks' colour; ResetLines clears it again.
	/// </summary>
	private bool _isResetEmpty;

	public bool isDrawing;
	public bool isMatchSquare;
	public bool isDrag;

	/// <summary>
	/// Grid column and row of the line head, used by IsPossibleActive to test adjacency.
	/// </summary>
	public int currentX;
	public int currentY;

	/// <summary>
	/// -1 means no line; AddBlock moves it up or down one per step and clamps it to 0..7, so after
	/// eight additions it stays at 7.
	/// </summary>
	public int soundIndex = -1;
	#endregion

	#region public functions
	public static LineController GetInstance()
	{
		if (_sharedInstance == null)
		{
			_sharedInstance = GameObject.Find("LineController").AddComponent<LineController>();
		}
		return _sharedInstance;
	}

	/// <summary>
	/// BeginDrag and PointerDown both call OnBeginDrag, and EndDrag and PointerUp both call
	/// EndDrag, so a tap and a drag finish the same way. When both end events fire, the first match
	/// runs ResetLines, which clears isDrawing, and the isDrawing check in EndDrag makes the second
	/// call return early.
	/// </summary>
	void Awake()
	{
		EventTrigger TriggerRef = GameObject.Find("Canvas1").AddComponent<EventTrigger>();

		EventTrigger.Entry TriggerBeginDragRef = new EventTrigger.Entry();
		TriggerBeginDragRef.eventID = EventTriggerType.BeginDrag;
		TriggerBeginDragRef.callback.AddListener((eventdata) => { this.OnBeginDrag(); });
		TriggerRef.triggers.Add(TriggerBeginDragRef);

		EventTrigger.Entry TriggerEndDragRef = new EventTrigger.Entry();
		TriggerEndDragRef.eventID = EventTriggerType.EndDrag;
		TriggerEndDragRef.callback.AddListener((eventdata) => { this.EndDrag(); });
		TriggerRef.triggers.Add(TriggerEndDragRef);

		EventTrigger.Entry TriggerPointerDownRef = new EventTrigger.Entry();
		TriggerPointerDownRef.eventID = EventTriggerType.PointerDown;
		TriggerPointerDownRef.callback.AddListener((eventdata) => { this.OnBeginDrag(); });
		TriggerRef.triggers.Add(TriggerPointerDownRef);

		EventTrigger.Entry TriggerPointUpRef = new EventTrigger.Entry();
		TriggerPointUpRef.eventID = EventTriggerType.PointerUp;
		TriggerPointUpRef.callback.AddListener((eventdata) => { this.EndDrag(); });
		TriggerRef.triggers.Add(TriggerPointUpRef);
	}

	void OnDestroy()
	{
		_sharedInstance = null;
	}

	/// <summary>
	/// With blocks already in the line, a block that fails IsPossibleActive is ignored entirely,
	/// with no sound and no redraw.
	/// </summary>
	public void AddBlock(Block block)
	{
		if (_blocks.Count != 0)
		{
			if (IsPossibleActive(block) == false)
			{
				return;
			}
		}

		// Captured before the list changes so the end of the method can tell whether the line
		// colour changed.
		var lastType = GetLineColor();

		if (_blocks.Contains(block) == false)
		{
			block.ActiveAnimation("0_test_block_fall");

			_blocks.Add(block);

			Vector2 idx = block.GetIdx();
			currentX = (int)idx.x;
			currentY = (int)idx.y;

			// The matching guide is hidden only on the first block of a new line.
			if (isDrawing == false)
			{
				BoardController.GetInstance().matchingGuideFx.SetActive(false);
			}

			isDrawing = true;
			isMatchSquare = false;
			_lastBlock = null;
			
			soundIndex++;
			if (soundIndex > 7)
			{
				soundIndex = 7;
			}
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_LineDraw", 1.0f, false);
		}
		else
		{
			// The block is already part of the line.
			int lastIndex = _blocks.Count - 1;

			// With one block in the line, lastIndex is 0 and there is no earlier block to step back
			// to.
			if (lastIndex > 0)
			{
				// Stepping back: re-entering the second-to-last block drops the head. With A, B, C
				// (lastIndex 2), re-entering B removes C, and B becomes the head.
				if (_blocks[lastIndex - 1] == block)
				{
					_blocks[lastIndex - 1]._imageLine.Reset();

					_blocks[lastIndex]._imageLine.Reset();
					_blocks[lastIndex].ResetLine();

					// An Empty head loses the line colour once it leaves the line.
					if (_blocks[lastIndex].GetType() == PublicEnums.BLOCKTYPE.Empty)
					{
						_blocks[lastIndex].ResetEmptyColor();
					}

					_blocks.RemoveAt(lastIndex);

					// After RemoveAt, lastIndex - 1 is the index of the new last block.
					Vector2 idx = _blocks[lastIndex - 1].GetIdx();
					currentX = (int)idx.x;
					currentY = (int)idx.y;

					isMatchSquare = false;
					_lastBlock = null;

					soundIndex--;
					if (soundIndex < 0)
					{
						soundIndex = 0;
					}
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_LineDraw", 1.0f, false);
				}
				else if (_blocks[lastIndex] == block)
				{
					// Re-entering the head itself only clears its outgoing segment and any square
					// state; nothing is removed.
					_blocks[lastIndex]._imageLine.Reset();

					Vector2 idx = _blocks[lastIndex].GetIdx();
					currentX = (int)idx.x;
					currentY = (int)idx.y;

					isMatchSquare = false;
					_lastBlock = null;

					soundIndex--;
					if (soundIndex < 0)
					{
						soundIndex = 0;
					}
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_LineDraw", 1.0f, false);
				}
				else
				{
					// Any other member closes a square if it is adjacent to the head by
					// IsPossibleActive's rules.
					if (this.IsPossibleActive(block))
					{
						_lastBlock = block;

						// UpgradeBlock runs and the square sound plays only on the change into a
						// square, not on later re-entries while one is already closed.
						if (isMatchSquare == false)
						{
							BoardController.GetInstance().UpgradeBlock(-1, -1, lineType, true);
						}

						if (isMatchSquare == false)
						{
							AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_BlockSquarDraw", 1.0f, false);
						}

						isMatchSquare = true;
					}

					// This step sound plays even when the square test fails.
					soundIndex++;
					if (soundIndex > 7)
					{
						soundIndex = 7;
					}
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_LineDraw", 1.0f, false);
				}				
			}
			else
			{
				// A one-block line re-entering its only block just clears that block's segment.
				_blocks[lastIndex]._imageLine.Reset();
			}
		}	

		// Recolouring comes before drawing so segments are drawn over the updated colours; a
		// colour change or a Cart also refreshes the available-block highlights.
		ProcessEmptyObject(false);
		if (lastType != GetLineColor() || block.GetType() == PublicEnums.BLOCKTYPE.Cart)
		{
			ProcessLineDraw(true);
		}
		else
		{
			ProcessLineDraw(false);
		}	
	}

	/// <summary>
	/// Restarts the guide timer, shows available blocks again, and clears every block's line before
	/// emptying the list.
	/// </summary>
	public void ResetLines()
	{
		StageManager.GetInstance().guideTime = System.DateTime.Now;
		BoardController.GetInstance().OnShowAvailableBlocks(true);

		for (int i = 0; i < _blocks.Count; i++)
		{
			if (_isResetEmpty == true)
			{
				if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Empty)
				{
					_blocks[i].ResetEmptyColor();
				}
			}
			_blocks[i].ResetLine();
		}

		_isResetEmpty = false;
		isDrawing = false;

		soundIndex = -1;

		_blocks.Clear();
	}
	#endregion

	#region custom functions
	public void ProcessMatching()
	{
		// A single block is not a match; the line is dropped without scoring or using a move.
		if (_blocks.Count < 2)
		{
			GetInstance().ResetLines();
			return;
		}

		lineType = GetLineColor();

		// A line holding a Box needs at least three blocks, or it is dropped with Empty colours
		// restored. Only the first Box is handled: its orderCount falls by Count - 1 (four blocks
		// lower it by 3). The Box moves to the square's closing block, or to the head, and the old
		// Box returns to its sub-type colour unless it is that closing block.
		if (IsContainBlockType(PublicEnums.BLOCKTYPE.Box) == true)
		{
			if (_blocks.Count >= 3)
			{
				for (int i = 0; i < _blocks.Count; i++)
				{
					if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Box)
					{
						int count = _blocks.Count - 1;
						_blocks[i].orderCount -= count;
						bool isLastBlock = _lastBlock == _blocks[i] ? true : false;

						Block newBoxBlock = isMatchSquare ? _lastBlock : _blocks[_blocks.Count - 1];
						if (newBoxBlock.GetSubType() == PublicEnums.BLOCKTYPE.AirBubble)
						{
							newBoxBlock.ShowHideBlock();
						}

						newBoxBlock.SetColorType(PublicEnums.BLOCKTYPE.Box);
						newBoxBlock.InitBoxType(_blocks[i].GetSubType(), _blocks[i].orderCount);
						if (isLastBlock == false)
						{
							_blocks[i].SetColorType(_blocks[i].GetSubType());
						}

						break;
					}
				}
			}
			else
			{
				_isResetEmpty = true;
				GetInstance().ResetLines();
				return;
			}
		}

		float cartDelay = 0;

		float score = 0;
		// Score grows with length: 4 blocks give 15 and 9 give 120. Any other count, that is 10 or
		// more, leaves 0 and gets 150. A closed square adds 30, so a 5-block square scores 55.
		switch (_blocks.Count)
		{
			case 2:
				score = 5;
				break;

			case 3:
				score = 10;
				break;

			case 4:
				score = 15;
				break;

			case 5:
				score = 25;
				break;

			case 6:
				score = 40;
				break;

			case 7:
				score = 60;
				break;

			case 8:
				score = 85;
				break;

			case 9:
				score = 120;
				break;
		}

		if (score == 0)
		{
			score = 150;
		}

		// The score pops up at the square's closing block, or at the head.
		Vector3 scorePosition = (_lastBlock != null) ? _lastBlock.GetPosition() : _blocks[_blocks.Count - 1].GetPosition();

		if (isMatchSquare)
		{
			score += 30;
		}


		StageManager.GetInstance().AddScore(score, scorePosition, true);

		StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.CheckMatching);

		if (IsContainBlockType(PublicEnums.BLOCKTYPE.Cart) == true)
		{
			// cartDelay is 0.125 per block, so 4 blocks give 0.5; it is passed on to cart removal
			// and to the drop or rise. Each non-Cart block animates along the positions of every
			// block after it.
			cartDelay = 0.125f * _blocks.Count;
			Vector3 pos = _blocks[_blocks.Count - 1].transform.position;
			for (int i = 0; i < _blocks.Count; i++)
			{
				PublicEnums.BLOCKTYPE type = _blocks[i].GetType();
				int point = _blocks[i].GetPoint();

				if (type != PublicEnums.BLOCKTYPE.Cart)
				{
					List<Vector3> pathPositions = new List<Vector3>();
					for (int j = i + 1; j < _blocks.Count; j++)
					{
						pathPositions.Add(_blocks[j].transform.position);
					}

					StartCoroutine(ObjectPool.GetInstance().InCartLineAnimation(_blocks[i].transform.localPosition, pathPositions, type, point));
				}
			}
		}

		// Sum of all points in the line. The kept block later subtracts its own share and receives
		// the rest: with points 1, 2, 3 and a non-Cart head, the head gets 6 - 3 = 3 added.
		int lastRemoveValue = 0;

		for (int i = 0; i < _blocks.Count; i++)
		{
			lastRemoveValue += _blocks[i].GetPoint();
		}

		List<Vector2> targetIndex = new List<Vector2>();
		for (int i = 0; i < _blocks.Count; i++)
		{
			Vector2 idx = _blocks[i].GetIdx();

			int indexColumn = (int)idx.x;
			int indexRow = (int)idx.y;

			targetIndex.Add(idx);

			// In a square, only the block at _lastBlock's position can stay and be upgraded; every
			// other block is broken and removed.
			if (isMatchSquare)
			{
				int indexColumnUpgrade = (int)_lastBlock.GetIdx().x;
				int indexRowUpgrade = (int)_lastBlock.GetIdx().y;

				if (indexColumn == indexColumnUpgrade && indexRow == indexRowUpgrade && lineType != PublicEnums.BLOCKTYPE.Empty)
				{
					if (IsContainBlockType(PublicEnums.BLOCKTYPE.Box) == true)
					{
						if (_blocks[i].orderCount <= 0)
						{
							BoardController.GetInstance().RemoveBlock(indexColumn, indexRow);
						}
					}
					else
					{
						if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Cart)
						{
							lastRemoveValue -= _blocks[i].GetPoint();

							bool refresh = _blocks[i].ProcessChangeInfo(lastRemoveValue, cartDelay);
							if (refresh)
							{
								StartCoroutine(BoardController.GetInstance().RemoveBlockDelay(indexColumn, indexRow, cartDelay, null, true));
							}
						}
						else
						{
							BoardController.GetInstance().AddPointOnlyOneBreak(indexColumn, indexRow, 1);
							lastRemoveValue -= _blocks[i].GetPoint();
							BoardController.GetInstance().AddPoint(indexColumnUpgrade, indexRowUpgrade, lastRemoveValue);
						}

						AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/Pmg_e_missioncheck", 0.95f, false);
					}

					if (_blocks[i].GetSubType() == PublicEnums.BLOCKTYPE.AirBubble)
					{
						_blocks[i].ShowHideBlock();
					}
				}
				else
				{
					BoardController.GetInstance().AddPointOnlyOneBreak(indexColumn, indexRow, 1);
					BoardController.GetInstance().RemoveBlock(indexColumn, indexRow);
				}
			}
			else
			{
				// Without a square, the head is the kept block unless the line is Empty-coloured.
				// In a Box line it is removed only when its orderCount has reached zero or below.
				if (i == _blocks.Count - 1 && lineType != PublicEnums.BLOCKTYPE.Empty)
				{
					if (IsContainBlockType(PublicEnums.BLOCKTYPE.Box) == true)
					{
						if (_blocks[i].orderCount <= 0)
						{
							BoardController.GetInstance().RemoveBlock(indexColumn, indexRow);
						}
					}
					else
					{
						if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Cart)
						{
							lastRemoveValue -= _blocks[i].GetPoint();

							bool refresh = _blocks[i].ProcessChangeInfo(lastRemoveValue, cartDelay);
							if (refresh)
							{
								StartCoroutine(BoardController.GetInstance().RemoveBlockDelay(indexColumn, indexRow, cartDelay, null, true));
							}
						}
						else
						{
							BoardController.GetInstance().AddPointOnlyOneBreak(indexColumn, indexRow, 1);
							lastRemoveValue -= _blocks[i].GetPoint();
							BoardController.GetInstance().AddPoint(indexColumn, indexRow, lastRemoveValue);
						}

						AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/Pmg_e_missioncheck", 0.95f, false);
					}

					if (_blocks[i].GetSubType() == PublicEnums.BLOCKTYPE.AirBubble)
					{
						_blocks[i].ShowHideBlock();
					}
				}
				else
				{
					// In an Empty-coloured line, a Cart head gets Count - 1 through
					// ProcessChangeInfo; any other head is removed like the rest.
					if (i == _blocks.Count - 1)
					{
						if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Cart)
						{
							bool refresh = _blocks[i].ProcessChangeInfo(_blocks.Count - 1, cartDelay);
							if (refresh)
							{
								StartCoroutine(BoardController.GetInstance().RemoveBlockDelay(indexColumn, indexRow, cartDelay, null, true));
							}
						}
						else
						{
							BoardController.GetInstance().AddPointOnlyOneBreak(indexColumn, indexRow, 1);
							BoardController.GetInstance().RemoveBlock(indexColumn, indexRow);
						}
					}
					else
					{
						BoardController.GetInstance().AddPointOnlyOneBreak(indexColumn, indexRow, 1);
						BoardController.GetInstance().RemoveBlock(indexColumn, indexRow);
					}
				}
			}
		}

		// A square also adds every board position of the line colour to the targets passed to
		// ProcessNightSky, skipping positions already listed.
		if (isMatchSquare)
		{
			List<Vector2> removeIndexList = BoardController.GetInstance().GetBlockIdxByColor(lineType);
			for (int i = 0; i < removeIndexList.Count; i++)
			{
				if (targetIndex.Contains(removeIndexList[i]) == false)
				{
					targetIndex.Add(removeIndexList[i]);
				}
			}
		}

		// Each match uses up one move.
		StageManager.GetInstance().UpdateMoveCount(-1);
		BoardController.GetInstance().ProcessNightSky(targetIndex);

		// The line is cleared before the coroutine starts; the coroutine gets cartDelay as an
		// argument, so the emptied list does not affect it.
		ResetLines();

		// BlockDown mode drops blocks and every other mode moves them up.
		if (BoardController.GetInstance().gameMode == PublicEnums.GAMEMODE.BlockDown)
		{
			StartCoroutine(BoardController.GetInstance().ProcessDrop(false, false, true, cartDelay));
		}
		else
		{
			StartCoroutine(BoardController.GetInstance().ProcessUp(false, false, true, cartDelay));
		}

	}

	/// <summary>
	/// Empty blocks take the line colour. A one-block line, or a line that is still Empty-coloured,
	/// restores their colour instead.
	/// </summary>
	public void ProcessEmptyObject(bool lastRemove)
	{
		lineType = GetLineColor();

		if (_blocks.Count == 1)
		{
			if (_blocks[0].GetType() == PublicEnums.BLOCKTYPE.Empty)
			{
				_blocks[0].ResetEmptyColor();
			}
		}
		else
		{
			if (lineType == PublicEnums.BLOCKTYPE.Empty)
			{
				for (int i = 0; i < _blocks.Count; i++)
				{
					_blocks[i].ResetEmptyColor();
				}
			}
			else
			{
				for (int i = 0; i < _blocks.Count; i++)
				{
					if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Empty)
					{
						_blocks[i].SetEmptyColor(lineType);
					}
				}
			}
		}
	}

	public void ProcessLineDraw(bool refreshAvaliableBlock)
	{
		// Each block except the head gets a segment toward the next block along the axis with the
		// larger offset, and a tie goes vertical. An offset of x 40, y -10 gives a horizontal
		// segment of 40. Raising the next block's sibling order draws it above that segment.
		for (int i = 0; i < _blocks.Count; i++)
		{
			int c = i;
			int n = i + 1;

			if (n > _blocks.Count - 1)
			{
				break;
			}

			float valueX = _blocks[n].transform.localPosition.x - _blocks[c].transform.localPosition.x;
			float valueY = _blocks[n].transform.localPosition.y - _blocks[c].transform.localPosition.y;

			if (Mathf.Abs(valueX) > Mathf.Abs(valueY))
			{
				_blocks[c]._imageLine.SetValues(valueX, true, false);
			}
			else
			{
				_blocks[c]._imageLine.SetValues(valueY, false, true);
			}

			_blocks[n].transform.SetAsLastSibling();
		}

		// A closed square adds a segment from the head toward _lastBlock and a sub-line from
		// _lastBlock toward the block after it. That block wraps to index 0 when _lastBlock is the
		// head. _lastBlock's own segment is then cleared.
		if (isMatchSquare)
		{
			int lastIndex = _blocks.Count - 1;
			int fromIndex = _blocks.IndexOf(_lastBlock);
			int toIndex = _blocks.IndexOf(_lastBlock) + 1;
			if (toIndex > _blocks.Count - 1)
			{
				toIndex = 0;
			}

			float valueX = _blocks[fromIndex].transform.localPosition.x - _blocks[lastIndex].transform.localPosition.x;
			float valueY = _blocks[fromIndex].transform.localPosition.y - _blocks[lastIndex].transform.localPosition.y;

			if (Mathf.Abs(valueX) > Mathf.Abs(valueY))
			{
				_blocks[lastIndex]._imageLine.SetValues(valueX, true, false);
			}
			else
			{
				_blocks[lastIndex]._imageLine.SetValues(valueY, false, true);
			}

			_blocks[fromIndex].transform.SetAsLastSibling();

			valueX = _lastBlock.transform.localPosition.x - _blocks[toIndex].transform.localPosition.x;
			valueY = _lastBlock.transform.localPosition.y - _blocks[toIndex].transform.localPosition.y;

			if (Mathf.Abs(valueX) > Mathf.Abs(valueY))
			{
				_blocks[toIndex]._imageLine.SetSubLineValues(valueX, true);
			}
			else
			{
				_blocks[toIndex]._imageLine.SetSubLineValues(valueY, false);
			}

			_lastBlock._imageLine.Reset();
		}

		if (refreshAvaliableBlock)
		{
			BoardController.GetInstance().OnShowAvailableBlocks(false);
		}
	}

	/// <summary>
	/// The first non-Empty block decides the colour, and a Box counts as its sub-type. For Empty,
	/// X, Y the result is X; an empty or all-Empty list gives Empty.
	/// </summary>
	public PublicEnums.BLOCKTYPE GetLineColor()
	{
		PublicEnums.BLOCKTYPE type = PublicEnums.BLOCKTYPE.Empty;

		for (int i = 0; i < _blocks.Count; i++)
		{
			if (_blocks[i].GetType() != PublicEnums.BLOCKTYPE.Empty)
			{
				if (_blocks[i].GetType() == PublicEnums.BLOCKTYPE.Box)
				{
					type = _blocks[i].GetSubType();
				}
				else
				{
					type = _blocks[i].GetType();
				}				

				break;
			}
		}

		return type;
	}
	
	/// <summary>
	/// Reads the head without a count check, so callers only use it on a non-empty line. The block
	/// must be orthogonally adjacent to (currentX, currentY) or on it. It must also match the
	/// head's colour unless either side is Empty. Box blocks are never accepted, nothing joins once
	/// a Cart is in the line, and a Cart joins when none is present, whatever its colour. A block
	/// already in the line is accepted, but while a Cart is present only the second-to-last, which
	/// is a step back, is accepted.
	/// </summary>
	public bool IsPossibleActive(Block block)
	{
		int lastIndex = _blocks.Count - 1;
		Vector3 idx = block.GetIdx();
		int indexColumn = (int)idx.x;
		int indexRow = (int)idx.y;

		PublicEnums.BLOCKTYPE type = block.GetType();
		// An Empty head is judged by its sub-type.
		PublicEnums.BLOCKTYPE lastBlockType = _blocks[lastIndex].GetType();
		if (lastBlockType == PublicEnums.BLOCKTYPE.Empty)
		{
			lastBlockType = _blocks[lastIndex].GetSubType();
		}

		bool possible = false;

		if (currentX - 1 == indexColumn && currentY == indexRow)
		{
			possible = true;
		}
		else if (currentX + 1 == indexColumn && currentY == indexRow)
		{
			possible = true;
		}
		else if (currentX == indexColumn && currentY - 1 == indexRow)
		{
			possible = true;
		}
		else if (currentX == indexColumn && currentY + 1 == indexRow)
		{
			possible = true;
		}
		else if (currentX == indexColumn && currentY == indexRow)
		{
			possible = true;
		}

		if (possible)
		{
			// A Box head is judged by its sub-type.
			if (lastBlockType == PublicEnums.BLOCKTYPE.Box)
			{
				lastBlockType = _blocks[lastIndex].GetSubType();
			}

			if (lastBlockType != type && type != PublicEnums.BLOCKTYPE.Empty && lastBlockType != PublicEnums.BLOCKTYPE.Empty)
			{
				possible = false;
			}

			if (type == PublicEnums.BLOCKTYPE.Box)
			{
				possible = false;
			}

			if (IsContainBlockType(PublicEnums.BLOCKTYPE.Cart))
			{
				possible = false;
			}

			if (type == PublicEnums.BLOCKTYPE.Cart)
			{
				if (IsContainBlockType(PublicEnums.BLOCKTYPE.Cart) == false)
				{
					possible = true;
				}
				else
				{
					possible = false;
				}
			}

			if (this.IsContainBlock(block) == true)
			{
				// The Count - 2 >= 0 check keeps a one-block line from indexing before the start
				// of the list.
				if (IsContainBlockType(PublicEnums.BLOCKTYPE.Cart) == true && _blocks.Count - 2 >= 0)
				{
					if (block != _blocks[_blocks.Count - 2])
					{
						possible = false;
					}
					else
					{
						possible = true;
					}
				}
				else
				{
					possible = true;
				}
			}
		}

		return possible;
	}

	public bool IsContainBlock(Block block)
	{
		if (_blocks.Contains(block) == true)
		{
			return true;
		}
		return false;
	}
	public bool IsContainBlockType(PublicEnums.BLOCKTYPE blockType)
	{
		for (int i = 0; i < _blocks.Count; i++)
		{
			if (_blocks[i].GetType() == blockType)
			{
				return true;
			}
		}
		return false;
	}
	#endregion

	#region event functions
	void OnBeginDrag()
	{
		this.isDrag = true;

		PublicEnums.STAGESTATE stageState = StageManager.GetInstance().GetState();
	}

	void EndDrag()
	{
		isDrag = false;

		// Releases that come when the stage is not drawable, or when no line has started, do
		// nothing.
		if (StageManager.GetInstance().IsDrawable() == false)
		{
			return;
		}

		if (isDrawing == false)
		{
			return;
		}

		this.ProcessMatching();
	}
	#endregion
}
