/*
 * Builds and runs a match board of up to 8 by 9 cells: stage JSON decides which Board cells are
 * active and what Block each holds, and after a turn the coroutines here refill emptied cells by
 * moving blocks toward larger y (BlockDown) or toward smaller y (BlockUp). The turn-end chain runs
 * ProcessDrop or ProcessUp, then ProcessEffect, then ProcessMaxPoint. ProcessMaxPoint loops back
 * to the refill while splashes or full blocks remain, and otherwise goes on to ProcessSkill,
 * ProcessSpecialComponent and ProcessOilRoute, which hands control back to the player. The
 * coroutines coordinate through shared state rather than return values: the counters
 * _delayRemoveCount and _processWaterRouterCount, the per-column dropCount list, and polling of
 * IsDroppingBlock. InitBoard must run first, since every scan is bounded by the width and height
 * it reads, and the instance is reached through GetInstance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Every coroutine here is started on this component, so StopAllCoroutines ends every running
/// refill, effect, shuffle and fill chain at once. It also ends StageManager coroutines that this
/// component started, such as ProcessStageClear.
/// </summary>
public class BoardController : MonoBehaviour {

	/// <summary>
	/// Callback handed to RemoveBlockDelay; it receives the block's position just before the block
	/// goes back to the pool, so an effect can be played where the block was.
	/// </summary>
	public delegate void Vector3Callback(Vector3 v);

	/// <summary>
	/// Cached instance returned by GetInstance; OnDestroy sets it back to null so that a later call
	/// builds a fresh component instead of returning a destroyed one.
	/// </summary>
	private static BoardController _sharedInstance = null;
	
	/// <summary>
	/// Cell pitch in local units.
	/// </summary>
	private const int BOARDSIZE = 86;
	/// <summary>
	/// Used grid size, read from the stage's board data in InitBoard. Every scan is bounded by
	/// these two values, so they must not exceed the 8 columns and 9 rows of the boards array or
	/// indexing throws.
	/// </summary>
	private int _boardWidth = 0;
	private int _boardHeight = 0;
	
	/// <summary>
	/// _skillOnBg is the background toggled by HighlightingBoard; _skillOnFx is the skill animation
	/// root, shown by ProcessSkill and hidden when Update fires the skill.
	/// </summary>
	private GameObject _skillOnBg;
	private GameObject _skillOnFx;
	
	/// <summary>
	/// Grid index (x and y stored in a Vector3) of the block that started the current combo.
	/// ProcessMaxPoint measures distances from it, and it is set back to zero when a wave finds
	/// nothing to splash.
	/// </summary>
	private Vector3 _comboCenter;
	/// <summary>
	/// Cell the hint finger points at, as x and y indices; an x of -1 means no cell is chosen yet.
	/// GuideMatching keeps a chosen cell across calls, and ProcessOilRoute clears it at turn end so
	/// the next hint is picked afresh.
	/// </summary>
	private Vector2 _guideBlockIdx;

	/// <summary>
	/// Consecutive reshuffles that still left no valid move; ShuffleBlocks fails the stage when
	/// this reaches 30 and resets it to 0 once a shuffle succeeds.
	/// </summary>
	public int _shuffleCount = 0;
	/// <summary>
	/// Number of FillNightSky coroutines still running; ProcessOilRoute waits for it to reach zero
	/// before giving the board back to the player.
	/// </summary>
	public int _processWaterRouterCount = 0;
	/// <summary>
	/// Number of RemoveBlockDelay coroutines still pending; ProcessSpecialComponent waits for zero
	/// before refilling.
	/// </summary>
	public int _delayRemoveCount = 0;

    public GameObject boardGroup;
	public GameObject blockGroup;
	public GameObject boardTopGroup;
	public GameObject balloonTasticFx;
    public GameObject matchingGuideFx;

    /// <summary>
    /// True while the primary mouse button is held. Update raises it on press, clears it on release
    /// and, while it is set, passes the pointer position to StageManager every frame.
    /// </summary>
    public bool _isTouchDown = false;
	/// <summary>
	/// Re-entry guard for ProcessSpecialComponent: it is raised when a pass begins its scans and
	/// lowered just before ProcessOilRoute is started.
	/// </summary>
	public bool _isActiveSpecialProcess = false;

	public PublicEnums.GAMEMODE gameMode = PublicEnums.GAMEMODE.BlockDown;

	/// <summary>
	/// Fixed 8 by 9 pool of cells indexed [x, y]. Row y sits at y_pos - 85 * y, so y = 0 is the top
	/// row. Cells outside the stage size are kept but inactive, and the refill and neighbour checks
	/// treat an inactive cell as a hole.
	/// </summary>
	private Board[,] boards = new Board[8, 9];
    /// <summary>
    /// Conveyor runs built by InitOilGroup. Each inner list is one horizontal run of OilLeft or
    /// OilRight cells, ordered so that ProcessOilRoute can rotate blocks from the last entry to the
    /// first.
    /// </summary>
    private List<List<Board>> _oilBoardsGroup = new List<List<Board>>();
	/// <summary>
	/// Per-column count of blocks spawned during the current refill. Each new block starts 85 *
	/// (count + 1) beyond the entry row, so a column's new blocks queue up instead of overlapping;
	/// for example, the third block spawned in a column starts 255 units out. The refill resets
	/// every entry to zero when it settles.
	/// </summary>
	private List<int> dropCount = new List<int>();
	
	/// <summary>
	/// Returns the cached instance, creating it on first use by adding the component to the scene
	/// object named BoardController. That object must exist at that point, or Find yields null and
	/// AddComponent throws.
	/// </summary>
	public static BoardController GetInstance() {
		if (_sharedInstance == null) {
			_sharedInstance = GameObject.Find("BoardController").AddComponent<BoardController>();	
		}
		return _sharedInstance;
	}
	
	/// <summary>
	/// Looks up scene objects by name and path and hides the effect objects until they are needed.
	/// _skillOnBg is looked up under this object's parent, so the component needs a parent with
	/// that child.
	/// </summary>
	void Awake() {
        boardGroup = GameObject.Find("BoardGroup");
        blockGroup = GameObject.Find("BlockGroup");
		boardTopGroup = GameObject.Find("Canvas2/BlockGroup(TopDepth)");
		balloonTasticFx = GameObject.Find("Balloon_Tastic");
		matchingGuideFx = GameObject.Find("GUIDE_FINGER");
		
		_skillOnFx = GameObject.Find("Direction_SKILL");
		_skillOnBg = transform.parent.FindChild("SkillOnBg").gameObject;
		_skillOnFx.SetActive(false);
		balloonTasticFx.SetActive(false);
        matchingGuideFx.SetActive(false);
		
		// One drop counter per array column (8 in all), independent of the stage width, so
		// dropCount[x] is valid for any x the refill touches.
		for (int i = 0; i < 8; i++) {
			dropCount.Add(0);
		}
		// (-1, -1) marks that no hint cell has been chosen yet.
		_guideBlockIdx = new Vector2(-1f, -1f);
	}

	void Update() {
		// A press fires the skill only while the character's skill is armed and a colour has been
		// selected; a time scale of zero skips it.
		if (Input.GetMouseButtonDown(0)) {
			_isTouchDown = true;
			
			Character _character = StageManager.GetInstance().character;
			if (_character.isActiveSkill) {
				if (_character.blockType != PublicEnums.BLOCKTYPE.Empty && Time.timeScale != 0) {
					_skillOnFx.transform.FindChild("Info").localPosition = new Vector3(0, -300);
					_skillOnFx.SetActive(false);
					_character.isActiveSkill = false;
					
					Debug.Log("Active Skill " + _character.blockType);
					
					HighlightingBoard(false);
					// Ends the self-restarting OnSkillEffect cycle so the selected colour stops
					// changing; it also stops every other coroutine running on this component.
					StopAllCoroutines();
					
					// Every block of the skill colour gains one point, and its index is gathered
					// so night sky can spread from those cells.
					List<Vector2> nightskyList = new List<Vector2>();
					for (int x = 0; x < _boardWidth; x++) {
						for (int y = 0; y < _boardHeight; y++) {
							if (boards[x,y] != null && !boards[x,y].IsEmpty()) {
								Block block = boards[x, y].GetBlock();
								PublicEnums.BLOCKTYPE blockType = block.GetType();
							
								if (blockType == _character.blockType) {
									boards[x, y].GetBlock().AddPoint(1);
									nightskyList.Add(block.GetIdx());
								}
							}
						}
					}
					
					// With isReset true, this clears the fade mark on every cell, undoing the
					// skill-colour highlighting.
					OnShowAvailableBlocks(true);
					_character.ResetSkill();
					ProcessNightSky(nightskyList);
					
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_SkillUse", 1.0f);
					
					// Enters the turn-end chain without a refill. With repeat false,
					// ProcessMaxPoint either marks the nearest full block for a splash and
					// refills, or moves on to ProcessSkill.
					StartCoroutine( ProcessMaxPoint(false));
				}
			}
		}
		else if (Input.GetMouseButtonUp(0)) {
			_isTouchDown = false;
		}
		
		if (_isTouchDown) {
			StageManager.GetInstance().SetMouseGuide( Input.mousePosition );
		}
	}
	
	void OnDestroy() {
		_sharedInstance = null;
	}
	
	/// <summary>
	/// Rebuilds the board for the current stage: it stops running coroutines, clears the counters,
	/// lays out all 8 by 9 cells from the stage data, and then builds the conveyor groups and the
	/// blocks. The three groups are hidden here, and this method does not show them again.
	/// </summary>
	public void InitBoard(PublicEnums.GAMEMODE mode= PublicEnums.GAMEMODE.BlockDown) {
		StopAllCoroutines();
		gameMode = mode;
		
		_shuffleCount = 0;
		_delayRemoveCount = 0;
		_processWaterRouterCount = 0;
		
		boardGroup.SetActive(false);
		blockGroup.SetActive(false);
		boardTopGroup.SetActive(false);

		// Stage data holds one JSON object per cell in row-major order, with board_type and
		// block_type strings; the board data gives the used width and height.
		MinimalJson.JsonArray stageDataArr = StageManager.GetInstance().GetStageData();
		
		MinimalJson.JsonObject boardObj = StageManager.GetInstance().GetBoardData();
		_boardWidth = boardObj.get("x").asInt();
		_boardHeight = boardObj.get("y").asInt();
		
		
		// Starting x and y for cell (0, 0), so that the used area is centred on zero, with a
		// horizontal pitch of 86 and a vertical step of 85. Width 7 gives -86 * 3 = -258, so
		// columns run from -258 to 258; width 8 gives -43 - 86 * 3 = -301, so columns run from
		// -301 to 301. Height 9 gives 86 * 4 = 344, so rows run from 344 down to 344 - 85 * 8 =
		// -336; even heights use 76 per half row instead.
		int x_pos = _boardWidth % 2 == 0 ? -43 - BOARDSIZE * ((_boardWidth / 2) - 1) : -BOARDSIZE * (_boardWidth / 2);
		int y_pos = _boardHeight % 2 == 0 ? 76 * (_boardHeight / 2) : BOARDSIZE * (_boardHeight / 2);

		if (gameMode == PublicEnums.GAMEMODE.BlockDown) {
			// All 8 by 9 cells are visited, not just the used size, so cells left over from a
			// larger earlier stage are repositioned and hidden. A cell is taken from ObjectPool
			// only the first time and is reused afterwards.
			for (int y = 0; y < 9; y++) {
				for (int x = 0; x < 8; x++) {
					if (boards[x, y] == null) {
						boards[x, y] = ObjectPool.GetInstance().GetBoardObject().GetComponent<Board>();
						boards[x, y].transform.SetParent(boardGroup.transform);
					}
					boards[x, y].transform.localPosition = new Vector3(x_pos + BOARDSIZE * x, y_pos - 85 * y);
					boards[x, y].transform.localScale = Vector3.one;
					boards[x, y].SetIdx(x, y);
	
					if (x < _boardWidth && y < _boardHeight) {
						// Row-major lookup with row 0 at the top: cell (2, 3) on a width-7 board
						// reads entry 3 * 7 + 2 = 23.
						string type = stageDataArr[(y * _boardWidth)+ x].asObject().get("board_type").asString();
						// A board_type of "-1" marks a hole. The cell stays in the array but is
						// inactive, and many checks treat an inactive cell as a wall. It is made
						// basic so a conveyor type from an earlier stage does not stay on it.
						if (type == "-1") {
							boards[x, y].SetType(PublicEnums.BOARDTYPE.Basic);
							boards[x, y].gameObject.SetActive(false);
						}
						else {
							// Any other board_type is parsed as the numeric BOARDTYPE value; a
							// non-numeric string makes int.Parse throw.
							boards[x, y].SetType((PublicEnums.BOARDTYPE)int.Parse(type));
							boards[x, y].gameObject.SetActive(true);
						}
					}
					else {
						// Cells outside the used width or height are hidden, so they act as holes.
						boards[x, y].gameObject.SetActive(false);
					}
				}
			}
		}	
		else if (gameMode == PublicEnums.GAMEMODE.BlockUp) {
			for (int y = 0; y < 9; y++) {
				for (int x = 0; x < 8; x++) {
					if (boards[x, y] == null) {
						boards[x, y] = ObjectPool.GetInstance().GetBoardObject().GetComponent<Board>();
						boards[x, y].transform.SetParent(boardGroup.transform);
					}
					boards[x, y].transform.localPosition = new Vector3(x_pos + BOARDSIZE * x, y_pos - 85 * y);
					boards[x, y].transform.localScale = Vector3.one;
					boards[x, y].SetIdx(x, y);
	
					if (x < _boardWidth && y < _boardHeight) {
						// Flips the row: on a 9-row board, array row 0 reads stage row 8 and array
						// row 8 reads stage row 0.
						int _y = (_boardHeight - 1) - y;
						string type = stageDataArr[(_y * _boardWidth) + x].asObject().get("board_type").asString();
						if (type == "-1") {
							boards[x, y].SetType(PublicEnums.BOARDTYPE.Basic);
							boards[x, y].gameObject.SetActive(false);
						}
						else {
							boards[x, y].SetType((PublicEnums.BOARDTYPE)int.Parse(type));
							boards[x, y].gameObject.SetActive(true);
						}
					}
					else {
						boards[x, y].gameObject.SetActive(false);
					}
				}
			}
		}
		
		// Conveyor groups need the board types just set, and InitBlock needs the active flags, so
		// both calls must follow the layout loops.
		InitOilGroup();
		InitBlock();
	}
	
	/// <summary>
	/// Fills every active cell with a fresh pooled block built from its block_type code, then
	/// checks for a dead board. Every cell, active or not, first returns its old block, so no block
	/// from an earlier stage survives.
	/// </summary>
	void InitBlock() {
		MinimalJson.JsonArray stageDataArr = StageManager.GetInstance().GetStageData();
		
		if (gameMode == PublicEnums.GAMEMODE.BlockDown) {
			for (int y = 0; y < 9; y++) {
				for (int x = 0; x < 8; x++) {
					if (boards[x, y] != null) {
						boards[x, y].ReturnBlockPool();
						if (boards[x, y].gameObject.activeSelf) {
							Block _block = ObjectPool.GetInstance().GetBlockObject().GetComponent<Block>();
							_block.transform.SetParent(blockGroup.transform);
							_block.transform.localScale = Vector3.one;
							
							boards[x, y].SetBlock(_block);
							
							Block block = boards[x, y].GetBlock();
							string codes = stageDataArr[(y * _boardWidth ) + x].asObject().get("block_type").asString();
							
							// block_type is a '|'-separated code. The first field is the type, the
							// second an optional subtype (-1 when absent), and for Box a third
							// field holds its life. For example, the code "3|1" gives type 3 with
							// subtype 1, while "3" alone gives subtype -1.
							int blockType = int.Parse(codes.Split('|')[0]);
							int subType = -1;
							if (codes.Split('|').Length > 1) {
								subType = int.Parse(codes.Split('|')[1]);
							}
		
							if (blockType == -2) {
								// 아무 블록
								block.SetColorType(EnabledBlockType());
							}
							else {
								if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Fence) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Cloud) {
									// A Cloud with no subtype hides a random allowed colour;
									// otherwise the subtype is the colour it hides.
									PublicEnums.BLOCKTYPE oneBreakType = subType == -1 ? EnabledBlockType() : (PublicEnums.BLOCKTYPE)subType;
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitOneBreakType(oneBreakType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Box) {
									PublicEnums.BLOCKTYPE boxType = (PublicEnums.BLOCKTYPE)subType;
									// Box codes must carry a third field; without it the index is
									// out of range and InitBlock throws.
									int boxLife = int.Parse(codes.Split('|')[2]);
									
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitBoxType(boxType, boxLife);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Eagle) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitSharkType(subType);

								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.DarkCloud) {
									// A DarkCloud cell does not get the DarkCloud type itself: it
									// gets a random allowed colour, then an ink overlay on top.
									block.SetColorType( EnabledBlockType() );
									block.InitInkType();
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Cart) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitPotType(subType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitOctopusType(subType);
								}
								else if (blockType != -1) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
								}
							}
							boards[x, y].NightBlock();
						}
					}
				}
			}
		}
		else if (gameMode == PublicEnums.GAMEMODE.BlockUp) {
			for (int y = 0; y < 9; y++) {
				for (int x = 0; x < 8; x++) {
					if (boards[x, y] != null) {
						boards[x, y].ReturnBlockPool();
						if (boards[x, y].gameObject.activeSelf) {
							Block _block = ObjectPool.GetInstance().GetBlockObject().GetComponent<Block>();
							_block.transform.SetParent(blockGroup.transform);
							_block.transform.localScale = Vector3.one;
						
							boards[x, y].SetBlock(_block);
							
							Block block = boards[x, y].GetBlock();
							// Mirrored row, as in InitBoard's BlockUp branch, so each block lines
							// up with the board type read there.
							int _y = (_boardHeight - 1) - y;
							
							string codes = stageDataArr[(_y * _boardWidth ) + x].asObject().get("block_type").asString();
							int blockType = int.Parse(codes.Split('|')[0]);
							int subType = -1;
							if (codes.Split('|').Length > 1) {
								subType = int.Parse(codes.Split('|')[1]);
							}
						
							if (blockType == -2) {
								// 아무 블록 생성
								block.SetColorType(EnabledBlockType());
							}
							else {
								if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Fence) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Cloud) {
									PublicEnums.BLOCKTYPE oneBreakType = subType == -1 ? EnabledBlockType() : (PublicEnums.BLOCKTYPE)subType;
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitOneBreakType(oneBreakType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Box) {
									PublicEnums.BLOCKTYPE boxType = (PublicEnums.BLOCKTYPE)subType;
									int boxLife = int.Parse(codes.Split('|')[2]);
									
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitBoxType(boxType, boxLife);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Eagle) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitSharkType(subType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.DarkCloud) {
									block.SetColorType( EnabledBlockType() );
									block.InitInkType();
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.Cart) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitPotType(subType);
								}
								else if ((PublicEnums.BLOCKTYPE)blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
									block.InitOctopusType(subType);
								}
								else if (blockType != -1) {
									block.SetColorType((PublicEnums.BLOCKTYPE)blockType);
								}
							}
							boards[x, y].NightBlock();
						}
					}
				}
			}
		}
		// If the freshly built board has no possible move, it reshuffles at once. isFirstShuffle
		// true skips the banner, and the stage state is left at Shuffle afterwards.
		if (CheckShuffle()) {
			StartCoroutine( ShuffleBlocks(1.0f, true));
		}
	}
	
	 /// <summary>
	 /// Groups horizontal runs of conveyor cells, scanning each row left to right. A run ends when
	 /// the board type changes, at a null cell, or at the row's end, so runs never wrap to the next
	 /// row. OilLeft cells are inserted at the front and OilRight cells appended, so an OilLeft run
	 /// at x = 2, 3, 4 is stored as [4, 3, 2] and an OilRight run as [2, 3, 4]. ProcessOilRoute
	 /// relies on that order to move blocks in the conveyor's direction.
	 /// </summary>
	 void InitOilGroup() {
    	PublicEnums.BOARDTYPE type = PublicEnums.BOARDTYPE.Basic;
		List<Board> group = new List<Board>();
		_oilBoardsGroup.Clear();
		for (int y = 0; y < _boardHeight; y++) {
			for (int x = 0; x < _boardWidth; x++) {
				if (boards[x, y] != null) {
					PublicEnums.BOARDTYPE boardType = boards[x, y].GetType();
					
					// A type change closes the current run; Basic and other non-oil cells only
					// close runs, since neither insert branch adds them.
					if (type != boardType) {
						type = boardType;
						if (group.Count > 0) {
							_oilBoardsGroup.Add(group); 
							group = new List<Board>();
						}
					}
					
					if (boardType == PublicEnums.BOARDTYPE.OilLeft) {
						group.Insert(0, boards[x, y]);
					}
					else if (boardType == PublicEnums.BOARDTYPE.OilRight) {
						group.Add(boards[x, y]);
					}
				}
				else {
					if (group.Count > 0) {
						_oilBoardsGroup.Add(group);
						group = new List<Board>();
					}
				}
			}
			// Closes any run still open at the row's end.
			if (group.Count > 0) {
				_oilBoardsGroup.Add(group);
				group = new List<Board>();
			}
		}
	}
	
	
  	/// <summary>
  	/// Returns true when no move exists, meaning the board needs a shuffle, and false when at least
  	/// one move was counted. A starting block that is neither fixed nor a Box has a move when an
  	/// orthogonal neighbour in range holds a non-fixed block of the same type or of type Empty, or
  	/// holds a Cart. Each continue stops checking further directions for that start once one pair
  	/// is found.
  	/// </summary>
  	public bool CheckShuffle() {
  		int movablePairCount = 0;
		for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x,y] != null && boards[x,y].gameObject.activeSelf && !boards[x,y].IsEmpty()) {
	
					Block block = boards[x, y].GetBlock();
					if (block.IsFixedBlockType() || block.GetType() == PublicEnums.BLOCKTYPE.Box) {
						continue;
					}
					
					if (x - 1 >= 0 && boards[x - 1, y] != null && boards[x - 1, y].gameObject.activeSelf && !boards[x - 1, y].IsEmpty()) {
						Block targetBlock = boards[x - 1, y].GetBlock();
						
						// A block of type Empty matches any colour, so it counts as a partner too.
						if (block.GetType() == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
							if (!targetBlock.IsFixedBlockType()) {
								movablePairCount++;
								continue;
							}
						}
						// A Cart next to the block always counts, whatever the colours.
						if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
							movablePairCount++;
							continue;
						}
					}
					if (x + 1 < _boardWidth && boards[x + 1, y] != null && boards[x + 1, y].gameObject.activeSelf && !boards[x + 1, y].IsEmpty()) {
						Block targetBlock = boards[x + 1, y].GetBlock();
						
						if (block.GetType() == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
							if (!targetBlock.IsFixedBlockType()) {
								movablePairCount++;
								continue;
							}
						}
						
						if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
							movablePairCount++;
							continue;
						}
					}
					if (y + 1 < _boardHeight && boards[x, y + 1] != null && boards[x, y + 1].gameObject.activeSelf && !boards[x, y + 1].IsEmpty()) {
						Block targetBlock = boards[x, y + 1].GetBlock();
						
						if (block.GetType() == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
							if (!targetBlock.IsFixedBlockType()) {
								movablePairCount++;
								continue;
							}
						}
						if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
							movablePairCount++;
							continue;
						}
					}
					if (y - 1 >= 0 && boards[x, y - 1] != null && boards[x, y - 1].gameObject.activeSelf && !boards[x, y - 1].IsEmpty()) {
						Block targetBlock = boards[x, y - 1].GetBlock();
						
						if (block.GetType() == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
							if (!targetBlock.IsFixedBlockType()) {
								movablePairCount++;
								continue;
							}
						}
						if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
							movablePairCount++;
							continue;
						}
					}
				}
			}
		}
		if (movablePairCount > 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Reshuffles the movable blocks until a move exists. The banner plays only for a shuffle
	/// during play, and only on the first attempt of a series; the retries started below pass on
	/// the same isFirstShuffle flag.
	/// </summary>
	public IEnumerator ShuffleBlocks(float delay, bool isFirstShuffle = false) {
		StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.Shuffle);
		
		if (!isFirstShuffle) {
			if (_shuffleCount == 0) {
				GameObject directionObj = GameObject.Find("PopupUI/Direction_SHUFFLE");
				Animation anim = directionObj.transform.FindChild("Set").GetComponent<Animation>();
				anim.Stop();
				anim.Play("shuffle");
			}
		}
		
		yield return new WaitForSeconds(delay);
		
		StageManager.GetInstance().guideTime = System.DateTime.Now;
		Stack<Block> blocks = new Stack<Block>();
		
		// Collects the block of every active, filled cell whose block is not fixed; fixed blocks
		// stay where they are.
		for (int y = 0; y < 9; y++) {
			for (int x = 0; x < 8; x++) {
				if (boards[x, y] != null && boards[x, y].gameObject.activeSelf 
					&& !boards[x, y].IsEmpty()) {
					Block block = boards[x, y].GetBlock();
					bool fixedType = block.IsFixedBlockType();
					if ( !fixedType ) {
						blocks.Push( boards[x, y].GetBlock() );
					}
				}
			}
		}
		
		List<Block> randomList = new List<Block>();
		
		// Builds a random order by inserting each popped block at a random index from 0 to the
		// current list size. With A, B and C, C goes in first, B lands before or after it, then A
		// lands in any of three places, so each of the six orders is equally likely.
		while (blocks.Count > 0) {
			int ran = UnityEngine.Random.Range(0, randomList.Count + 1);
			randomList.Insert(ran, blocks.Pop());
		}
		
		// Pushes the shuffled list back onto the stack so the refill below can pop the blocks.
		for (int i = 0; i < randomList.Count; i++) {
			blocks.Push( randomList[i] );
		}
		
		
		
		randomList.Clear();
		
		// Refills cells using the same test and the same scan order as the collection, popping one
		// block per cell, so the number of blocks placed equals the number collected.
		for (int y = 0; y < 9; y++) {
			for (int x = 0; x < 8; x++) {
				if (boards[x, y] != null && boards[x, y].gameObject.activeSelf 
					&& !boards[x, y].IsEmpty()) {
					Block block = boards[x, y].GetBlock();
					bool fixedType = block.IsFixedBlockType();
					if (!fixedType) {
						boards[x, y].SetBlock( blocks.Pop(), !isFirstShuffle );
						boards[x, y].NightBlock();
					}
				}
			}
		}
		
		// Still no move: try again after 0.01 s, up to 30 attempts in a row. On the 30th, the
		// counter resets, every coroutine on this component stops and the stage fails.
		if (CheckShuffle()) {	
			_shuffleCount++;
			if (_shuffleCount >= 30) {
				_shuffleCount = 0;
				StopAllCoroutines();
				StartCoroutine( StageManager.GetInstance().ProcessStageFail(0.2f) );	
			}
			else {
				StartCoroutine( ShuffleBlocks(0.01f, isFirstShuffle) );	
			}
		}
		else {
			
			
			// Only a shuffle during play hands control back by setting Drawable; after the first
			// shuffle the state stays at Shuffle.
			if (!isFirstShuffle) {
				StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.Drawable);
			}
			_shuffleCount = 0;
			
	
		}
	}
	
	
/// <summary>
/// Picks a hint for the player and shows the finger over it for 1.7 s. From each movable start cell
/// it walks greedily, each step taking the first of left, right, y + 1 and y - 1 that is an
/// unvisited, active, filled, non-fixed neighbour of the start's type or of type Empty. A walk that
/// steps onto a Cart stops there, and the Cart is dropped from the chain. Each chain with at least
/// one step, plus its start cell, is a candidate, and a random cell of a random chain is chosen
/// unless one was chosen before.
/// </summary>
public IEnumerator GuideMatching() {
	List<List<Vector2>> matchingBlocks = new List<List<Vector2>>();
		
        for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x,y] != null && boards[x,y].gameObject.activeSelf && !boards[x,y].IsEmpty()) {
					Block block = boards[x, y].GetBlock();
					if (block.IsFixedBlockType() || block.GetType() == PublicEnums.BLOCKTYPE.Box) {
						continue;
					}
					
					int _x = x;
					int _y = y;
					
					PublicEnums.BLOCKTYPE curType = block.GetType();
					
					bool search = true;
					// notOnCart goes false when the walk steps onto a Cart. That stops the walk, and
					// the Cart cell is removed from the chain afterwards.
					bool notOnCart = true;
					List<Vector2> lineGroup = new List<Vector2>();
					
					// Each loop pass makes at most one step; search stays true only while a step
					// to a matching neighbour was taken.
					while (search && notOnCart) {
						search = false;
						notOnCart = true;
						
						if (_x - 1 >= 0 && !search &&  notOnCart && !lineGroup.Contains(new Vector2(_x - 1, _y))
							 && boards[_x - 1, _y] != null && boards[_x - 1, _y].gameObject.activeSelf && !boards[_x - 1, _y].IsEmpty()) {
							Block targetBlock = boards[_x - 1, _y].GetBlock();
							
							if (curType == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
								if (!targetBlock.IsFixedBlockType()) {
									search = true;
									_x--;
									lineGroup.Add(new Vector2(_x, _y) );
									// continue starts the next step from the new position, so
									// later directions are not tried from the old one.
									continue;
								}
							}
							if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
								_x--;
								notOnCart = false;
								lineGroup.Add(new Vector2(_x, _y) );
							}
						}
						if (_x + 1 < _boardWidth && !search && notOnCart  && !lineGroup.Contains(new Vector2(_x + 1, _y)) 
							&& boards[_x + 1, _y] != null && boards[_x + 1, _y].gameObject.activeSelf && !boards[_x + 1, _y].IsEmpty()) {
							Block targetBlock = boards[_x + 1, _y].GetBlock();
							
							if (curType == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
								if (!targetBlock.IsFixedBlockType()) {
									search = true;
									_x++;
									lineGroup.Add(new Vector2(_x, _y) );
									continue;
								}
							}
							
							if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
								_x++;
								notOnCart = false;
								lineGroup.Add(new Vector2(_x, _y) );
							}
						}
						if (_y + 1 < _boardHeight && !search  && notOnCart  && !lineGroup.Contains(new Vector2(_x, _y + 1))
							&& boards[_x, _y + 1] != null && boards[_x, _y + 1].gameObject.activeSelf && !boards[_x, _y + 1].IsEmpty()) {
							Block targetBlock = boards[_x, _y + 1].GetBlock();
							
							if (curType == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
								if (!targetBlock.IsFixedBlockType()) {
									search = true;
									_y++;
									lineGroup.Add(new Vector2(_x, _y) );
									continue;
								}
							}
							if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
								_y++;
								notOnCart = false;
								lineGroup.Add(new Vector2(_x, _y) );
							}
						}
						if (_y - 1 >= 0 && !search  && notOnCart  && !lineGroup.Contains(new Vector2(_x, _y - 1))
							&& boards[_x, _y - 1] != null && boards[_x, _y - 1].gameObject.activeSelf && !boards[_x, _y - 1].IsEmpty()) {
							Block targetBlock = boards[_x, _y - 1].GetBlock();
							
							if (curType == targetBlock.GetType() || targetBlock.GetType() == PublicEnums.BLOCKTYPE.Empty) {
								if (!targetBlock.IsFixedBlockType()) {
									search = true;
									_y--;
									lineGroup.Add(new Vector2(_x, _y) );
									continue;
								}
							}
							if (targetBlock.GetType() == PublicEnums.BLOCKTYPE.Cart) {
								_y--;
								notOnCart = false;
								lineGroup.Add(new Vector2(_x, _y) );
							}
							
						}
						
					}
					// The emptiness test comes before the Cart is dropped, so a start whose only
					// reachable neighbour is a Cart records the Cart, drops it here, and is still
					// stored alone as a candidate.
					if (lineGroup.Count > 0) {
						if (!notOnCart) {
							lineGroup.RemoveAt(lineGroup.Count-1);
						}
						lineGroup.Add(new Vector3(x, y));
						matchingBlocks.Add(lineGroup);
					}
				
				}
			}
		}
		if (matchingBlocks.Count > 0 && Time.timeScale != 0) {
			
			// A hint already chosen this turn is kept, so repeated calls point at the same cell
			// until ProcessOilRoute resets it.
			if (_guideBlockIdx.x == -1) {
				int index = UnityEngine.Random.Range(0, matchingBlocks.Count);
				int subIndex = UnityEngine.Random.Range(0, matchingBlocks[index].Count);
				_guideBlockIdx.x = matchingBlocks[index][subIndex].x;
				_guideBlockIdx.y = matchingBlocks[index][subIndex].y;
			}
			
			Block block = boards[(int)_guideBlockIdx.x, (int)_guideBlockIdx.y].GetBlock();
			matchingGuideFx.SetActive(true);
			matchingGuideFx.transform.localPosition = block.GetPosition() + new Vector3(20, -37);
			Animation anim = matchingGuideFx.transform.FindChild("Set").GetComponent<Animation>();
			anim.Stop();
			anim.Play("GuideFinger");
			
			// The finger stays visible for 1.7 s before it is hidden again.
			yield return new WaitForSeconds(1.7f);
			
			matchingGuideFx.SetActive(false);
		}
		else {
			matchingGuideFx.SetActive(false);
		}
		
		yield return null;
	}
	
	
	/// <summary>
	/// Splashes the 3 by 3 area around a block. lineCount is overwritten with 1, so the area is
	/// always the centre plus one cell each way, clipped at the board edge; for example, centre (0,
	/// 4) covers x 0 to 1 and y 3 to 5. Three passes run in order: gather the cells night sky may
	/// cover, spread night sky, then remove the centre block and apply points or damage to the
	/// rest.
	/// </summary>
	public void AddPointAround(int center_x, int center_y, int count, bool isSquare, int lineCount) {
		lineCount = 1;
		int start_x = center_x - lineCount < 0 ? 0 : center_x - lineCount;
		int end_x	= center_x + lineCount > _boardWidth - 1 ? _boardWidth - 1 : center_x + lineCount;
		
		int start_y = center_y - lineCount < 0 ? 0 : center_y - lineCount;
		int end_y	= center_y + lineCount > _boardHeight - 1 ? _boardHeight - 1 : center_y + lineCount;
		
		PublicEnums.BOARDTYPE centerBoardType = boards[center_x, center_y].GetType();
		bool processed = false;
		List<Vector2> nightskyCheckIdxs = new List<Vector2>();
		
		
		
		// Cells night sky may cover: active cells that are empty or that hold a non-fixed block or
		// a Box.
		for (int x = start_x; x < end_x + 1; x ++)	 {
			for (int y = start_y; y < end_y + 1; y ++) {
				if (boards[x, y] != null && boards[x, y].gameObject.activeSelf) {
					if (!boards[x, y].IsEmpty()) {
						PublicEnums.BLOCKTYPE type = boards[x, y].GetBlock().GetType();
						bool fixedType = boards[x, y].GetBlock().IsFixedBlockType();
						if (!fixedType || type == PublicEnums.BLOCKTYPE.Box) {
							Vector2 idx = new Vector2(x, y);
							nightskyCheckIdxs.Add(idx);
						}
					}
					else {
						Vector2 idx = new Vector2(x, y);
						nightskyCheckIdxs.Add(idx);
					}
				}
			}
		}
		
		
		
		for (int x = start_x; x < end_x + 1; x ++)	 {
			for (int y = start_y; y < end_y + 1; y ++) {
				if (x >= _boardWidth || x < 0 || y < 0 || y >= _boardHeight) {
					continue;
				}
				if (boards[x, y] != null && boards[x,y].gameObject.activeSelf) {
					PublicEnums.BOARDTYPE boardType =  boards[x, y].GetType();
					
					// Each Basic cell in the area that touches night sky and is empty or holds a
					// non-fixed or Box block starts a spread over the gathered cells. This runs
					// before any block in the area is removed or scored.
					if (boardType == PublicEnums.BOARDTYPE.Basic && IsAroundNightSky(new Vector2(x, y))) {
						if (!boards[x, y].IsEmpty()) {
							PublicEnums.BLOCKTYPE type = boards[x, y].GetBlock().GetType();
							bool fixedType = boards[x, y].GetBlock().IsFixedBlockType();
							if (!fixedType || type == PublicEnums.BLOCKTYPE.Box) {
								ProcessNightSky(nightskyCheckIdxs);
							}

						}
						else {
							ProcessNightSky(nightskyCheckIdxs);
						}
						
					}
				}
			}
		}
		for (int x = start_x; x < end_x + 1; x ++)	 {
			for (int y = start_y; y < end_y + 1; y ++) {
				if (x >= _boardWidth || x < 0 || y < 0 || y >= _boardHeight) {
					continue;
				}
				// The centre block itself is removed rather than scored.
				if (x == center_x && y == center_y) {
					if (IsAroundNightSky(new Vector2(x, y))) {
						processed = true;
					}
					boards[x, y].ReturnBlockPool(false, true);
				}
				else {
					if (boards[x, y] != null )
					{
						PublicEnums.BOARDTYPE boardType = boards[x, y].GetType();
						if (!boards[x, y].IsEmpty()) {
							if (IsAroundNightSky(new Vector2(x, y)) && boardType == PublicEnums.BOARDTYPE.Basic) {
								processed = true;
							}
							
							Block block = boards[x, y].GetBlock();
							PublicEnums.BLOCKTYPE type = block.GetType();
							PublicEnums.BLOCKTYPE subType = block.GetSubType();
							bool fixedType = block.IsFixedBlockType();
		
							// Movable blocks and Boxes gain count points; blocks with a bubble
							// subtype also toggle their cover, and the cell's board type is
							// processed.
							if (!fixedType || type == PublicEnums.BLOCKTYPE.Box) {
								block.AddPoint(count);
								
								if (subType == PublicEnums.BLOCKTYPE.AirBubble) {
									block.ShowHideBlock();
								}

								boards[x, y].ProcessBoardType();
							}
							else {
								// Fixed blocks react by type instead. Rocks are removed outright,
								// and Eagles and DarkCloudMakers gain one point and are removed at
								// 4 points, so an Eagle at 3 points is removed here. A Cart is
								// removed once ProcessChangeInfo reports a change.
								if (type == PublicEnums.BLOCKTYPE.Fence) {
									block.ProcessChangeInfo(0, 0f);
								}
								else if (type == PublicEnums.BLOCKTYPE.Cloud) {
									block.ShowHideBlock();
								}
								else if (type == PublicEnums.BLOCKTYPE.Rock) {
									boards[x, y].ReturnBlockPool(false);
								}
								else if (type == PublicEnums.BLOCKTYPE.Eagle || type == PublicEnums.BLOCKTYPE.DarkCloudMaker) {
									block.AddPoint(1);
									if (block.GetPoint() >= 4) {
										boards[x, y].ReturnBlockPool(false);
									}
								}
								else if (subType == PublicEnums.BLOCKTYPE.DarkCloud) {
									block.ShowHideBlock();
								}
								else if (type == PublicEnums.BLOCKTYPE.Cart) {
									bool isChange = block.ProcessChangeInfo(1, 0f);
									if (isChange) {
										boards[x, y].ReturnBlockPool(false);
									}
								}
							}
						}
						else {
							// An empty neighbour still has its board type processed.
							boards[x, y].ProcessBoardType();
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Handles a matched block's effect on its four orthogonal neighbours. The first two tests
	/// below skip the centre and the diagonals, and the third skips out-of-range cells, so centre
	/// (0, 0) leaves only (1, 0) and (0, 1). Neighbouring Clouds pop; Carts take addPoint only when
	/// it is not 1, and are removed when ProcessChangeInfo reports a change.
	/// </summary>
	public void AddPointOnlyOneBreak(int center_x, int center_y, int addPoint = 1) {
		bool cartProcess = false;
		
		for (int x = center_x - 1; x <= center_x + 1; x ++) {
			for (int y = center_y - 1; y <= center_y + 1; y ++) {
				if (x == center_x && y == center_y) {
					continue;
				}
				if (x != center_x && y != center_y) {
					continue;
				}
				if (x < 0 || x > _boardWidth - 1 || y < 0 || y > _boardHeight - 1) {
					continue;
				}	
				
				if (boards[x, y] != null && !boards[x, y].IsEmpty()) {
					Block block = boards[x, y].GetBlock();
					PublicEnums.BLOCKTYPE blockType = block.GetType();
					if (blockType == PublicEnums.BLOCKTYPE.Cloud) {
						
						EffectManager.GetInstance().ActiveCloudPopFx( boards[x, y].GetBlock().GetPosition());
						block.ShowHideBlock();
					}
					else if (blockType == PublicEnums.BLOCKTYPE.Cart && addPoint != 1) {
						bool isChange = block.ProcessChangeInfo(addPoint, 0.0f);
						cartProcess = true;
						
						if (isChange) {
							boards[x, y].OnAlphaEffect(false, true);
							boards[x, y].ReturnBlockPool(false);
						}
						
					}
				}
			}
		}
		
		// If any Cart took the hit, the centre block's around-add mark is cleared and the block is
		// removed. Otherwise, a basic centre in a square match with addPoint above 1 is marked, so
		// that ProcessEffect will later splash from it.
		if (cartProcess) {
			boards[center_x, center_y].GetBlock().UnActiveAroundAdd();
			boards[center_x, center_y].ReturnBlockPool(false);
			
			
		}
		else {
			Block curBlock = boards[center_x, center_y].GetBlock();
			bool isBasicType = curBlock.IsBasicBlockType();
			bool isSquare = LineController.GetInstance().isMatchSquare;
			
			if (isBasicType && isSquare && addPoint > 1) {
				curBlock.ActiveAroundAdd();
			}
		}
	}
	
	/// <summary>
	/// With y of 0 or more, every basic, non-fixed, active block in row y gains one point, with a
	/// pump effect. With a negative y and isPrevShow false, every active block of blockType gains
	/// one point; this is how ProcessDrop and ProcessUp boost the line colour after a square match.
	/// </summary>
	public void UpgradeBlock(int x, int y, PublicEnums.BLOCKTYPE blockType = PublicEnums.BLOCKTYPE.Empty, bool isPrevShow = false) {
		if (y >= 0) {
			Debug.Log("Upgrade Horizontal");
			// 가로 줄 +1
			for (int _x = 0; _x < _boardWidth; _x++) {
				if (boards[_x, y] != null && !boards[_x, y].IsEmpty() && boards[_x, y].gameObject.activeSelf) {
					Block _block = boards[_x, y].GetBlock();
					if (_block.IsBasicBlockType() && !_block.IsFixedBlockType()) {
						_block.AddPoint(1);	
						EffectManager.GetInstance().ActiveItemPumpFx(_block.GetPosition());
					}
				}
			}
		}
		else {
			// 같은 색 +1
			List<Vector2> nightskyList = new List<Vector2>();
			for (int _x = 0; _x < _boardWidth; _x++) {
				for (int _y = 0; _y < _boardHeight; _y++) {
					if (boards[_x, _y] != null && !boards[_x, _y].IsEmpty() && boards[_x, _y].gameObject.activeSelf) {
						Block _block = boards[_x, _y].GetBlock();
						if (!isPrevShow) {
							if (_block.GetType() == blockType) {
								_block.AddPoint(1);
								nightskyList.Add( _block.GetIdx() );
							}
						}
						else {
							if (!LineController.GetInstance().IsContainBlock( _block ) && _block.GetType() == blockType) {
								
								
							}
						}
					}
				}
			}
			if (!isPrevShow) {
			}
		}
	}
	
	/// <summary>
	/// Repaints every basic block in column x to blockType, with a paint effect; a negative x does
	/// nothing.
	/// </summary>
	public void PaintBlock(int x, int y, PublicEnums.BLOCKTYPE blockType) {
		if (x >= 0) {
			Debug.Log("Paint Vertical");
			// 세로 줄 블록 변경
			for (int _y = 0; _y < _boardHeight; _y++) {
				if (boards[x, _y] != null  && !boards[x, _y].IsEmpty() && boards[x, _y].gameObject.activeSelf) {
					Block _block = boards[x, _y].GetBlock();
					bool isBasic = _block.IsBasicBlockType();
					if (isBasic) {
						_block.RePaintColor(blockType);
						EffectManager.GetInstance().ActiveItemPaintFx(_block.GetPosition(), blockType);
					}
				}
			}
		}
	}
	/// <summary>
	/// Highlights the board and marks which cells the chosen item can target. OnAlphaEffect(false)
	/// leaves a cell as a target and OnAlphaEffect(true) marks it as not one, the same meaning
	/// OnShowAvailableBlocks gives these values. Active empty cells are always marked, and inactive
	/// cells are left untouched.
	/// </summary>
	public void ShowActivatedBlock(PublicEnums.ITEMTYPE itemType) {
		HighlightingBoard(true);
		
		// RemoveOne can target basic blocks, the special block types listed below, and blocks with
		// the DarkCloud subtype.
		if (itemType == PublicEnums.ITEMTYPE.RemoveOne) {
			for (int x = 0; x < _boardWidth; x++) {
				for (int y = 0; y < _boardHeight; y++) {
					if (boards[x, y] != null) {
						if (boards[x, y].gameObject.activeSelf && !boards[x, y].IsEmpty()) {
							Block block = boards[x, y].GetBlock();
							PublicEnums.BLOCKTYPE blockType = block.GetType();
							PublicEnums.BLOCKTYPE subType = block.GetSubType();
							
							bool isBasic = block.IsBasicBlockType();
							
							if (subType == PublicEnums.BLOCKTYPE.DarkCloud || 
								blockType == PublicEnums.BLOCKTYPE.Cloud || blockType == PublicEnums.BLOCKTYPE.Fence ||  blockType == PublicEnums.BLOCKTYPE.Eagle || isBasic || blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker ) {
								
								boards[x, y].OnAlphaEffect(false);
							}
							else {
								boards[x, y].OnAlphaEffect(true);
							}
						}
						else if (boards[x, y].gameObject.activeSelf && boards[x, y].IsEmpty()) {
							boards[x, y].OnAlphaEffect(true);
						}
					}
				}
			}
		}
		else if (itemType == PublicEnums.ITEMTYPE.HorizontalUpgrade) {
			for (int x = 0; x < _boardWidth; x++) {
				for (int y = 0; y < _boardHeight; y++) {
					if (boards[x, y] != null) {
						if (boards[x, y].gameObject.activeSelf && !boards[x, y].IsEmpty()) {
							Block block = boards[x, y].GetBlock();
							
							bool isBasic = block.IsBasicBlockType();
							if (isBasic && !block.IsFixedBlockType() ) {
								boards[x, y].OnAlphaEffect(false);
							}
							else {
								boards[x, y].OnAlphaEffect(true);
							}
						}
						else if (boards[x, y].gameObject.activeSelf && boards[x, y].IsEmpty()) {
							boards[x, y].OnAlphaEffect(true);
						}
					}
				}
			}
		}
		else if (itemType == PublicEnums.ITEMTYPE.VerticalPaint) {
			for (int x = 0; x < _boardWidth; x++) {
				for (int y = 0; y < _boardHeight; y++) {
					if (boards[x, y] != null) {
						if (boards[x, y].gameObject.activeSelf && !boards[x, y].IsEmpty()) {
							Block block = boards[x, y].GetBlock();
							
							PublicEnums.BLOCKTYPE blockType = block.GetType();
							bool isBasic = block.IsBasicBlockType();
							if (isBasic && blockType != PublicEnums.BLOCKTYPE.Empty) {
								boards[x, y].OnAlphaEffect(false);
							}
							else {
								boards[x, y].OnAlphaEffect(true);
							}
						}				
						else if (boards[x, y].gameObject.activeSelf && boards[x, y].IsEmpty()) {
							boards[x, y].OnAlphaEffect(true);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refills the board by moving blocks toward larger y, one cell per pass, and restarts itself
	/// every 0.025 s while anything moved. When nothing moves, it resets dropCount and, unless
	/// isSingleProcess is set, starts ProcessEffect. repeatCheck marks the restarts, so the
	/// square-match boost runs only on the first call; isDelay adds a wait before the first pass,
	/// which is plusDelay, or 0.5 s when plusDelay is 0.
	/// </summary>
	public IEnumerator ProcessDrop(bool isSingleProcess = false, bool repeatCheck = false, bool isDelay=false, float plusDelay = 0) {
		// 매치 스퀘어의 경우 아이템 먼저 생성해야 자연스러운 드랍 가능 
		
		if (LineController.GetInstance().isMatchSquare && !repeatCheck) {
			Debug.Log ("Update Block By Color");
			GetInstance().UpgradeBlock(-1, -1, LineController.GetInstance().lineType);
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_BlockSquarMade", 1f, false);
		}
		

		if (isDelay) {
			if (plusDelay != 0) {
				yield return new WaitForSeconds(plusDelay);
			}
			else {
				yield return new WaitForSeconds(0.5f);
			}
		}
		
				
		bool isRepeatSearch = false;
		
		// First pass, from the bottom row up, so lower blocks move before those above them. A
		// non-fixed block moves straight down into an empty active cell. Failing that, it slides
		// diagonally down-left or down-right into an empty active cell, but only when the cell
		// beside it on that side holds a fixed block or is a hole, so nothing directly above the
		// target could fill it.
		for (int y = _boardHeight - 1; y >= 0; y--) {
			for (int x = 0; x < _boardWidth; x++) {
				if (boards[x, y] != null) {
					if (!boards[x, y].IsEmpty()) {
						Block curBlock = boards[x, y].GetBlock();
						
						bool fixedType = curBlock.IsFixedBlockType();
						if (fixedType) {
							continue;
						}
						
						if (y + 1 < _boardHeight && boards[x, y + 1].IsEmpty() &&  boards[x, y + 1].gameObject.activeSelf) {
							// The block is handed over and the old cell cleared before
							// AddDropPosition queues the move to the new cell's position and
							// index.
							boards[x, y+1].DropBlock(boards[x, y].ReturnBlock());
							boards[x, y].SetBlockNull();
							
							boards[x, y+1].GetBlock().AddDropPosition( boards[x, y+1].transform.localPosition, new Vector2(x, y+1) );
							
							isRepeatSearch = true;
						}
						else {
							if (y + 1 < _boardHeight && x - 1 >= 0 && boards[x - 1, y + 1].IsEmpty()  && boards[x - 1, y + 1].gameObject.activeSelf) {
								if (!boards[x - 1, y].IsEmpty()) {
									Block checkBlock = boards[x - 1, y].GetBlock();
									
									bool fixedPosition = checkBlock.IsFixedBlockType();
									
									if (fixedPosition)  {
										boards[x - 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x - 1, y+1].GetBlock().AddDropPosition(boards[x - 1, y+1].transform.localPosition,  new Vector2(x - 1, y + 1));
										isRepeatSearch = true;
										continue;
									}
								}
								else {
									if (!boards[x - 1, y].gameObject.activeSelf) {
										boards[x - 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x - 1, y+1].GetBlock().AddDropPosition(boards[x - 1, y+1].transform.localPosition,  new Vector2(x - 1, y + 1));
										isRepeatSearch = true;
										continue;
									}
								}
							}
							if (y + 1 < _boardHeight && x + 1 < _boardWidth && boards[x + 1, y + 1].IsEmpty()  && boards[x + 1, y + 1].gameObject.activeSelf) {
								if (!boards[x + 1, y].IsEmpty()) {
									Block checkBlock = boards[x + 1, y].GetBlock();
		
									bool fixedPosition = checkBlock.IsFixedBlockType();
									if (fixedPosition) {
										boards[x + 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x + 1, y+1].GetBlock().AddDropPosition(boards[x + 1, y+1].transform.localPosition,  new Vector2(x + 1, y + 1));
										isRepeatSearch = true;
									}
								}
								else {
									if (!boards[x + 1, y].gameObject.activeSelf) {
										boards[x + 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x + 1, y +1].GetBlock().AddDropPosition(boards[x + 1, y+1].transform.localPosition,  new Vector2(x + 1, y + 1));
										isRepeatSearch = true;
									}
								
								}
							}
						}
					}
					else if ( y == 0 && boards[x, y] != null && boards[x, y].IsEmpty()  && boards[x, y].gameObject.activeSelf){
						GameObject _block = ObjectPool.GetInstance().GetBlockObject();
						
						_block.transform.SetParent(blockGroup.transform);
						_block.transform.localPosition = boards[x, 0].transform.localPosition + new Vector3(0, 85* (dropCount[x] + 1));
						_block.transform.localScale = Vector3.one;
						boards[x, y].DropBlock(_block.GetComponent<Block>());
						_block.transform.FindChild("Image").gameObject.SetActive(false);
						boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
						
						dropCount[x]++;
						isRepeatSearch = true;
					}
				}
			}
		}
		
		// If anything moved, it waits one short step and runs again as a fresh coroutine while
		// this one ends, so each pass sees the board the previous one left.
		if (isRepeatSearch) {
			yield return new WaitForSeconds(0.025f);
			StartCoroutine( ProcessDrop(isSingleProcess, true) );
		}
		else {
			// Second pass, run only when nothing moved. It looks for empty active cells whose
			// three cells toward row 0 are off the board or holes (IsNewTopBlock), which ordinary
			// falling cannot reach. The nearest filled cell above in the same column, across the
			// holes, gives up its block if it is not fixed, and the whole scan stops after one
			// such pull. If nothing above was pulled and the cell is its column's first active
			// cell, a new block spawns there.
			bool isBreak = false;
			for (int y = _boardHeight - 1; y >= 0 ; y--) {
				for (int x = 0; x < _boardWidth; x ++) {
					// Row 0 here repeats the spawn rule of the first pass.
					if (boards[x, y] != null && boards[x, y].IsEmpty() ) {
						if ( y == 0 ) {
							if (boards[x, y] != null && boards[x, y].IsEmpty() && boards[x, y].gameObject.activeSelf) {
								GameObject _block = ObjectPool.GetInstance().GetBlockObject();
		
								_block.transform.SetParent(blockGroup.transform);
								_block.transform.localScale = Vector3.one;
								_block.transform.localPosition = boards[x, 0].transform.localPosition + new Vector3(0, 85* (dropCount[x] + 1));
								
								boards[x, y].DropBlock(_block.GetComponent<Block>());
								
								_block.transform.FindChild("Image").gameObject.SetActive(false);
								boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
								
								dropCount[x]++;
								isRepeatSearch = true;
								continue;
							}
						}
						else if (IsNewTopBlock(x, y) && boards[x, y].gameObject.activeSelf) {
							for (int _y = y - 1; _y >= 0; _y--) {
								if (boards[x, _y] != null && boards[x, _y].gameObject.activeSelf && !boards[x, _y].IsEmpty()) {
									
									if (!boards[x, _y].GetBlock().IsFixedBlockType()) {
										boards[x, y].DropBlock(boards[x, _y].ReturnBlock());
										boards[x, _y].SetBlockNull();
										
										boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
										isRepeatSearch = true;
										isBreak = true;
									}
									// The nearest filled cell ends the search either way; a fixed
									// block there prevents the pull but still stops the search.
									break;
								}
							}
							
							if (!isBreak && GetTopBlockIdx(x) == y) {
								GameObject _block = ObjectPool.GetInstance().GetBlockObject();
		
								_block.transform.SetParent(blockGroup.transform);
								_block.transform.localScale = Vector3.one;
								_block.transform.localPosition = boards[x, y].transform.localPosition + new Vector3(0, 85* (dropCount[x] + 1));
								
								boards[x, y].DropBlock(_block.GetComponent<Block>());
								
								_block.transform.FindChild("Image").gameObject.SetActive(false);
								boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
								
								dropCount[x]++;
								isRepeatSearch = true;
								continue;
							}
						}
					}
					if (isBreak) {
						break;
					}
				}
				if (isBreak) {
					break;
				}
			}
			
			// Third pass, run when the second pulled nothing. It makes the same moves as the
			// first, except that a diagonal slide is also allowed when the side cell is empty,
			// whatever its active flag.
			if (!isBreak) {
				for (int y = _boardHeight - 1; y >= 0 ; y--) {
					for (int x = 0; x < _boardWidth; x ++) {
						if (boards[x, y] != null) {
							if (!boards[x, y].IsEmpty()) {
								Block curBlock = boards[x, y].GetBlock();
								
								bool fixedType = curBlock.IsFixedBlockType();
								if (fixedType) {
									continue;
								}
								
								if (y + 1 < _boardHeight && boards[x, y + 1].IsEmpty() &&  boards[x, y + 1].gameObject.activeSelf) {
									boards[x, y+1].DropBlock(boards[x, y].ReturnBlock());
									boards[x, y].SetBlockNull();
									
									boards[x, y+1].GetBlock().AddDropPosition( boards[x, y+1].transform.localPosition, new Vector2(x, y+1) );
									
									isRepeatSearch = true;
								}
								else {
									if (y + 1 < _boardHeight && x - 1 >= 0  && boards[x - 1, y + 1].IsEmpty()  && boards[x - 1, y + 1].gameObject.activeSelf) {
										if (!boards[x - 1, y].IsEmpty()) {
											Block checkBlock = boards[x - 1, y].GetBlock();
											
											bool fixedPosition = checkBlock.IsFixedBlockType();
											
											if (fixedPosition)  {
												boards[x - 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
												boards[x, y].SetBlockNull();
												boards[x - 1, y+1].GetBlock().AddDropPosition(boards[x - 1, y+1].transform.localPosition,  new Vector2(x - 1, y + 1));
												isRepeatSearch = true;
												continue;
											}
										}
										else {
											boards[x - 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
											boards[x, y].SetBlockNull();
											boards[x - 1, y+1].GetBlock().AddDropPosition(boards[x - 1, y+1].transform.localPosition,  new Vector2(x - 1, y + 1));
											isRepeatSearch = true;
											continue;
										}
									}
									if (y + 1 < _boardHeight && x + 1 < _boardWidth && boards[x + 1, y + 1].IsEmpty() && boards[x + 1, y + 1].gameObject.activeSelf) {
										if (!boards[x + 1, y].IsEmpty()) {
											Block checkBlock = boards[x + 1, y].GetBlock();
				
											bool fixedPosition = checkBlock.IsFixedBlockType();
											if (fixedPosition) {
												boards[x + 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
												boards[x, y].SetBlockNull();
												boards[x + 1, y+1].GetBlock().AddDropPosition(boards[x + 1, y+1].transform.localPosition,  new Vector2(x + 1, y + 1));
												isRepeatSearch = true;
											}
										}
										else {
											boards[x + 1 , y + 1].DropBlock(boards[x, y].ReturnBlock());
											boards[x, y].SetBlockNull();
											boards[x + 1, y+1].GetBlock().AddDropPosition(boards[x + 1, y+1].transform.localPosition,  new Vector2(x + 1, y + 1));
											isRepeatSearch = true;
										}
									}
								}
							}
							else if ( y == 0 && boards[x, y] != null && boards[x, y].IsEmpty()  && boards[x, y].gameObject.activeSelf){
								GameObject _block = ObjectPool.GetInstance().GetBlockObject();
								
								_block.transform.SetParent(blockGroup.transform);
								_block.transform.localScale = Vector3.one;
								_block.transform.localPosition = boards[x, 0].transform.localPosition + new Vector3(0, 85* (dropCount[x] + 1));
								
								boards[x, y].DropBlock(_block.GetComponent<Block>());
								_block.transform.FindChild("Image").gameObject.SetActive(false);
								
								
								boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
								dropCount[x]++;
								
								
								isRepeatSearch = true;
							}
						}
					}
				}
			}
			
			if (isRepeatSearch) {
				yield return new WaitForSeconds(0.025f);
				StartCoroutine( ProcessDrop(isSingleProcess, true) );
			}
			else {
				// Settled: it clears the spawn queues so the next refill starts its new blocks
				// just beyond the entry row.
				for (int i = 0; i < dropCount.Count; i++) {
					dropCount[i] = 0;
				}
				
				// Refills with isSingleProcess set stop here instead of starting another combo
				// check.
				if (!isSingleProcess) {
					StartCoroutine (ProcessEffect());
				}
			}
		}
	}
	
	/// <summary>
	/// Runs one splash wave once falling has stopped. After a square match, the last block of the
	/// line splashes its neighbours with 1 point and starts the combo. Otherwise, every block
	/// marked both around-add and on-effect splashes with its own point count, scanning from the
	/// bottom row up. Either way, the combo rises once per splash, and ProcessMaxPoint is told
	/// whether anything splashed.
	/// </summary>
	public IEnumerator ProcessEffect() {
		while (IsDroppingBlock()) {
			yield return new WaitForSeconds(0.01f);
		}
		
		bool isSquare = LineController.GetInstance().isMatchSquare;
		bool isRepeat = false;
		
		// 매치스퀘어 스플래시
		if (isSquare) {
			Block block = LineController.GetInstance()._lastBlock;
			
			if (block.IsBasicBlockType()) {
				isRepeat = true;
				StartCoroutine (block.ProcessAroundAddPoint(isSquare, 1) );
				StageManager.GetInstance().AddCombo();
				
				// The square's last block becomes the combo centre for the nearest-full-block
				// search.
				_comboCenter = new Vector3(block._x , block._y);
				
			}
			// Cleared so that later waves in the same turn take the marked-block path below.
			LineController.GetInstance().isMatchSquare = false;
		}
		else {
			//밑에줄에서부터 스플레시 연출
			for (int y = _boardHeight - 1; y >= 0; y--) {
				for (int x = 0; x < _boardWidth; x++) {
					if (!boards[x, y].gameObject.activeSelf ||boards[x, y] == null || boards[x, y].IsEmpty()) {
						continue;
					}
					Block block = boards[x, y].GetBlock();
					
					if (block.IsActiveAroundAdd() && block.IsOnEffect()) {
						StartCoroutine( block.ProcessAroundAddPoint(isSquare, block.GetPoint()) );
						StageManager.GetInstance().AddCombo();
						int combo = StageManager.GetInstance().GetCombo();
						// The first splash of a turn sets the combo centre; later ones show a
						// combo effect numbered combo - 1, so the second splash shows 1.
						if (combo == 1) {
							_comboCenter = new Vector3(x , y);
						}
						if (combo > 1) {
							EffectManager.GetInstance().ActiveComboEffect(block.GetPosition() + new Vector3(0, 10), combo - 1);
						}
						
						isRepeat = true;
					}
				}
			}
		}
		
		if (!isRepeat) {
			_comboCenter = Vector3.zero;
		}
		
		// If a splash set blocks falling, it waits for them; otherwise it waits a delay that
		// shrinks as the combo grows. For example, combo 10 gives 0.25 - 0.012 = 0.238 s in
		// BlockDown and 0.1 - 0.01 = 0.09 s in BlockUp.
		if (IsDroppingBlock()) {
			while (IsDroppingBlock()) {
				yield return new WaitForSeconds(0.1f);
			}
		}
		else {
			if (isRepeat) {
				float delay;
				if (gameMode == PublicEnums.GAMEMODE.BlockDown) {
					delay = 0.25f - StageManager.GetInstance().GetCombo() * 0.0012f;
				}
				else {
					delay = 0.1f - StageManager.GetInstance().GetCombo() * 0.001f;
				}
				yield return new WaitForSeconds(delay);
			}
		}

		// Max Point & 콤보 체크
		StartCoroutine( ProcessMaxPoint(isRepeat, _comboCenter) );
		
	}	

	/// <summary>
	/// Decides whether the turn's chain continues. Up to a combo of 10, it collects basic blocks
	/// with at least _maxStackSize points and marks the one nearest center_index to splash next. If
	/// one was marked or repeat is true, it refills, with a large-combo sequence above 10;
	/// otherwise it waits for falling to end, starts ProcessSkill and resets the combo.
	/// </summary>
	public IEnumerator ProcessMaxPoint(bool repeat, Vector3 center_index = new Vector3()) {
		int combo = StageManager.GetInstance().GetCombo();
		
		bool isBreak = false;
		List<Vector3> max_point_objects = new List<Vector3>();
		if (combo <= 10) {
			int _maxStackSize = StageManager.GetInstance()._maxStackSize;
			
			for (int y = _boardHeight - 1; y >= 0; y--) {
				for (int x = 0; x < _boardWidth; x ++) {
					if (boards[x, y] == null) {
						continue;
					}
					if (!boards[x, y].gameObject.activeSelf ||boards[x, y].IsEmpty()) {
						continue;
					}
					Block _block = boards[x, y].GetBlock();
					bool isBasic = _block.IsBasicBlockType();
					if (_block.GetPoint() >= _maxStackSize && isBasic) {
						max_point_objects.Add(new Vector3(x, y));
					}
				}
			}
		}
		
		Vector3 nearestIdx = new Vector3();
		
		if (max_point_objects.Count > 0) {
			
			float dist = 100f;
			Vector3 dist_block_idx = new Vector3(-1, -1);
			for (int i = 0; i < max_point_objects.Count; i++) {
				
				// Manhattan distance in cells. The start value of 100 exceeds any distance on an 8
				// by 9 grid, so the first candidate always qualifies, and <= lets later candidates
				// win ties. For example, with centre (3, 4) and full blocks at (1, 4) and (5, 4),
				// both 2 away, (5, 4) comes later in the scan and is chosen.
				float tmp_dist = Mathf.Abs(max_point_objects[i].x - center_index.x) + Mathf.Abs(max_point_objects[i].y - center_index.y);
				
				if (tmp_dist <= dist) {
					dist = tmp_dist;
					dist_block_idx = max_point_objects[i];
				}
			}
			if (dist_block_idx.x >= 0) {
				nearestIdx = dist_block_idx;
				// Marking both around-add and on-effect is what makes ProcessEffect splash this
				// block in the next wave.
				boards[(int)dist_block_idx.x, (int)dist_block_idx.y].GetBlock().ActiveAroundAdd();
				boards[(int)dist_block_idx.x, (int)dist_block_idx.y].GetBlock().OnEffect(true);
				isBreak = true;
			}
			
		}
		if (isBreak || repeat) {
			// Above a combo of 10 no full block is searched, so this branch is reached only
			// through repeat. It saves the combo and plays the big celebration. It then removes
			// every basic block with more than 4 points, spreads night sky from their cells,
			// refills and resets the combo.
			if (combo > 10) {
				GameDataManager.GetSharedInstance().SaveCombo();
				
				yield return new WaitForSeconds(0.15f);
				AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_Balloontastic", 1.0f );
				balloonTasticFx.SetActive(true);
				
				// endTime from the track entry set here is used at the end of this branch: after
				// the other waits, a final wait of endTime - 1 s comes before the effect is
				// hidden.
				float endTime = balloonTasticFx.GetComponent<Spine.Unity.SkeletonAnimation>().state.SetAnimation(0, "balloontastic", false).endTime;
				
				yield return new WaitForSeconds(1.0f);

				
				StageManager.GetInstance().AddCombo();
				
				List<Vector2> nightskyList = new List<Vector2>();
				
				for (int y = _boardHeight - 1; y >= 0; y--) {
					for (int x = 0; x < _boardWidth; x ++) {
						if (boards[x, y] == null) {
							continue;
						}
						if (!boards[x, y].gameObject.activeSelf ||boards[x, y].IsEmpty()) {
							continue;
						}
						Block _block = boards[x, y].GetBlock();
						
						// The threshold here is a fixed count, more than 4 points (5 or more), not
						// _maxStackSize.
						if ( _block.GetPoint() > 4  && _block.IsBasicBlockType()) {
							boards[x, y].ReturnBlockPool(false);
							nightskyList.Add( _block.GetIdx() );
						}
					}
				}
				
				ProcessNightSky(nightskyList);

				yield return new WaitForSeconds(0.1f);
				
				if (gameMode == PublicEnums.GAMEMODE.BlockDown) {
					StartCoroutine( ProcessDrop(false) );
				}
				else {
					StartCoroutine( ProcessUp(false) );
				}
				
				StageManager.GetInstance().ResetCombo();
				
				yield return new WaitForSeconds(endTime - 1f);
				
				balloonTasticFx.SetActive(false);
			}
			else {
				// A short pause, then another refill whose end starts ProcessEffect again, so the
				// chain loops until a wave finds nothing.
				yield return new WaitForSeconds(0.05f);
				
				if (gameMode == PublicEnums.GAMEMODE.BlockDown) {
					StartCoroutine( ProcessDrop(false) );
				}
				else {
					StartCoroutine( ProcessUp(false) );
				}
			}
		}
		else {
			// With no full block and no splash, the turn's combo phase is over.
			while (IsDroppingBlock()) {
				yield return new WaitForSeconds(0.01f);
			}

			StartCoroutine( ProcessSkill() );
			
			StageManager.GetInstance().ResetCombo();
		}
	}
	
	
	/// <summary>
	/// If the character's gauge is full, it waits for falling to end, shows the skill effect with
	/// the board highlighted, and arms the skill. The chain stops at that point, and Update
	/// restarts it with ProcessMaxPoint when the skill is used. Otherwise it goes straight on to
	/// ProcessSpecialComponent.
	/// </summary>
	IEnumerator ProcessSkill() {
		Character character = StageManager.GetInstance().character;
		
		if (character.IsMaxGuage()) {
			yield return new WaitForSeconds(0.25f);
			
			while (IsDroppingBlock()) {
				yield return new WaitForSeconds(0.01f);
			}
			
			_skillOnFx.SetActive(true);
			HighlightingBoard(true);
			Animation fullAnim = _skillOnFx.transform.FindChild("Set").GetComponent<Animation>();
			fullAnim.Stop();
			fullAnim.Play("SKILL_BALLOON_FULL");
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_SkillOn", 1.0f);
			
			yield return new WaitForSeconds(1f);
			
			Animation popupAnim = _skillOnFx.transform.FindChild("Info").GetComponent<Animation>();
			popupAnim.Stop();
			popupAnim.Play("SKILL_BALLOON_INFO_ON");
			
			yield return new WaitForSeconds(0.5f);
			
			character.ActiveSkill();
		}
		else {
			StartCoroutine( ProcessSpecialComponent() );
		}
	}
	
	
	/// <summary>
	/// Lets special blocks act, then hands over to ProcessOilRoute. The work is skipped during
	/// bonus time, while an item is being used, or while _isActiveSpecialProcess is set.
	/// DarkCloudMakers that report a change ink one plain basic block each. Eagles that report a
	/// change clear every basic, non-fixed block in their column with staggered delays, and a
	/// refill follows when anything was removed.
	/// </summary>
	IEnumerator ProcessSpecialComponent() {
		bool isRemoved = false;
		PublicEnums.STAGESTATE stageState = StageManager.GetInstance().GetState();
		
		if (!_isActiveSpecialProcess && stageState != PublicEnums.STAGESTATE.BonusTime && !StageManager.GetInstance().isItemProcess) {
			_isActiveSpecialProcess = true;
			bool isActiveOctopus = false;
			
			for (int y = 0; y < _boardHeight; y ++) {
				for (int x = 0; x < _boardWidth; x ++) {
					if (boards[x, y] == null) {
						continue;
					}
					if (!boards[x, y].gameObject.activeSelf ||boards[x, y].IsEmpty()) {
						continue;
					}
					Block block = boards[x, y].GetBlock();
					PublicEnums.BLOCKTYPE blockType = block.GetType();
					
					// Ink target: a random active, filled, basic block with no subtype, tried up
					// to 21 times (loopCount 0 to 20). After that, the first such block in a
					// column-by-column scan is used; if none exists at all, no block is inked.
					if ( blockType == PublicEnums.BLOCKTYPE.DarkCloudMaker) {
						bool isChange = block.ProcessChangeInfo(0, 0f);
						if (isChange) {
							bool isLoop = true;
							int loopCount = 0;
							
							while (isLoop) {
								if (loopCount > 20) {
									isLoop = false;
									// 마지막 블록 처리
									for (int sub_x = 0; sub_x < _boardWidth; sub_x++) {
										for (int sub_y = 0; sub_y < _boardHeight; sub_y++) {
											if (boards[sub_x, sub_y] != null && boards[sub_x, sub_y].gameObject.activeSelf && !boards[sub_x, sub_y].IsEmpty()) {
												Block sub_block = boards[sub_x, sub_y].GetBlock();
												bool sub_basicType = sub_block.IsBasicBlockType();
												PublicEnums.BLOCKTYPE sub_subType = sub_block.GetSubType();
												
												if (sub_basicType && sub_subType == PublicEnums.BLOCKTYPE.Empty) {
													sub_block.InitInkType(true, boards[x, y].transform.localPosition);
													
													// The attack sound plays once per pass, however many
													// makers fire.
													if (!isActiveOctopus) {
														AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_DcloudAttack", 1.0f);	
													}
													
													isLoop = false;
													isActiveOctopus = true;
													// Ends the column scan as well, so only one block is inked.
													sub_x = _boardWidth;
													break;
												}
											}
										}
									}   
								}
								else {
									int ran_x = UnityEngine.Random.Range(0, _boardWidth);
									int ran_y = UnityEngine.Random.Range(0, _boardHeight);
									
								if (boards[ran_x, ran_y] != null && boards[ran_x, ran_y].gameObject.activeSelf && !boards[ran_x, ran_y].IsEmpty()) {
									Block targetBlock = boards[ran_x, ran_y].GetBlock();
									
									PublicEnums.BLOCKTYPE subType = targetBlock.GetSubType();
									bool isBasic = targetBlock.IsBasicBlockType();
									
									if (isBasic && subType == PublicEnums.BLOCKTYPE.Empty) {
										targetBlock.InitInkType(true, boards[x, y].transform.localPosition);
										
										if (!isActiveOctopus) {
											AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_DcloudAttack", 1.0f);	
										}
										
										isLoop = false;
										isActiveOctopus = true;
									}
								}
								
								}
								loopCount++;
							}
							
						}
						
					}
				}
			}
			
			bool isFirstEffect = true;
			
			for (int y = 0; y < _boardHeight; y ++) {
				for (int x = 0; x < _boardWidth; x ++) {
					if (boards[x, y] == null) {
						continue;
					}
					if (!boards[x, y].gameObject.activeSelf ||boards[x, y].IsEmpty()) {
						continue;
					}
					Block block = boards[x, y].GetBlock();
					PublicEnums.BLOCKTYPE blockType = block.GetType();
					
					if (blockType == PublicEnums.BLOCKTYPE.Eagle) {
						bool isChange = block.ProcessChangeInfo(0, 0f);
						if (isChange) {
							
							// Only the first Eagle waits before its sound: 0.6 s if a maker inked
							// a block this pass, else 0.25 s.
							if (isFirstEffect) {
								isFirstEffect = false;
								
								if (isActiveOctopus) {
									yield return new WaitForSeconds(0.6f);
								}
								else {
									yield return new WaitForSeconds(0.25f);
								}
								
								
								AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_EagleFly", 1.0f);
							}
							
							Board lastBoard = null;
							
							block.StartMoveTo();
							
							int count = 1;
							// Clears upward from just above the Eagle to row 0, then from the
							// bottom row back toward it. The delay 0.1 * count - 0.01 * count is
							// 0.09 s per removal, so the first two above go at 0.09 and 0.18 s.
							// Removals below keep counting and add 0.3 s, so the next one after
							// those two goes at 0.27 + 0.3 = 0.57 s.
							for (int sub_y = (int)block.GetIdx().y - 1; sub_y >= 0; sub_y--) {
								if ( boards[x, sub_y] != null && boards[x, sub_y].gameObject.activeSelf &&  !boards[x, sub_y].IsEmpty()) {
									bool isBasic = boards[x, sub_y].GetBlock().IsBasicBlockType();
									bool isFix = boards[x, sub_y].GetBlock().IsFixedBlockType();
									if (isBasic && !isFix) {
										StartCoroutine( RemoveBlockDelay(x, sub_y, 0.1f * count - 0.01f * count, (Vector3 pos)=> {
											EffectManager.GetInstance().ActiveEaglePopFx(pos, true);
										}) );
										count++;
										
										isRemoved = true;
									}
								}
							}
							
							
							for (int sub_y = _boardHeight - 1; sub_y > (int)block.GetIdx().y; sub_y--) {
								if ( boards[x, sub_y] != null && boards[x, sub_y].gameObject.activeSelf &&  !boards[x, sub_y].IsEmpty()) {
									bool isBasic = boards[x, sub_y].GetBlock().IsBasicBlockType();
									bool isFix = boards[x, sub_y].GetBlock().IsFixedBlockType();
									if (isBasic && !isFix) {
										StartCoroutine( RemoveBlockDelay(x, sub_y, 0.1f * count - 0.01f * count + 0.3f, (Vector3 pos)=> {
											EffectManager.GetInstance().ActiveEaglePopFx(pos, true);
										}) );
										count++;
										
										isRemoved = true;
									}
								}
							}
						}
					}
				}
			}
		}
		
		// It waits for every delayed removal to finish, then one more second, and refills in
		// single-process mode so that no new combo wave starts. ProcessOilRoute then runs
		// alongside the refill and waits for falling itself before handing over control.
		if (isRemoved) {
			while (_delayRemoveCount > 0) {
				yield return new WaitForSeconds(0.001f);
			}
			yield return new WaitForSeconds(1f);
			if (gameMode == PublicEnums.GAMEMODE.BlockDown) {
				StartCoroutine( ProcessDrop(true) );
			}
			else {
				StartCoroutine( ProcessUp(true) );
			}
			
			_isActiveSpecialProcess = false;
			StartCoroutine ( ProcessOilRoute() );
		}
		else {
			while (_delayRemoveCount > 0) {
				yield return new WaitForSeconds(0.001f);
			}
			_isActiveSpecialProcess = false;
			StartCoroutine ( ProcessOilRoute() );
		}
	}
	
	/// <summary>
	/// Turn end. If conveyors exist and the stage is live (not bonus time, not ended, no item in
	/// use), then after 0.5 s every conveyor run shifts its blocks one cell along the run, with the
	/// last block wrapping to the first cell. It then waits for night sky fills and falling,
	/// returns control to the player and starts StageManager's clear check. Finally it reshuffles a
	/// dead board and resets the hint and item state.
	/// </summary>
	IEnumerator ProcessOilRoute() {
		PublicEnums.STAGESTATE stageState = StageManager.GetInstance().GetState();
		if (_oilBoardsGroup.Count > 0 && stageState != PublicEnums.STAGESTATE.BonusTime && !StageManager.GetInstance().IsStageEnd() && !StageManager.GetInstance().isItemProcess) {
			yield return new WaitForSeconds(0.5f);
			
			List<Block> blockList = new List<Block>();
			
			for (int i = 0; i < _oilBoardsGroup.Count; i++) {
				// A run holds only one oil type, so its first cell's type gives the run's
				// direction.
				PublicEnums.BOARDTYPE type = _oilBoardsGroup[i][0].GetType();
				
				blockList.Clear();
				for (int j = 0; j < _oilBoardsGroup[i].Count; j++) {
					Block block = _oilBoardsGroup[i][j].GetBlock();
					blockList.Add(block);
				}
				
				// The wrapping block starts one pitch outside the run's first cell, on the side it
				// enters from. For an OilRight run [2, 3, 4], the block at x = 4 moves to x = 2,
				// starting 86 to its left, while x = 2 and x = 3 pass theirs one step right. For
				// an OilLeft run [4, 3, 2], the block at x = 2 moves to x = 4, starting 86 to its
				// right.
				Block lastBlock = blockList[blockList.Count-1];
				if (lastBlock != null) {
					float xPos = 0;
					if (type == PublicEnums.BOARDTYPE.OilLeft) {
						xPos = -BOARDSIZE;
					}
					else if (type == PublicEnums.BOARDTYPE.OilRight) {
						xPos = BOARDSIZE;
					}
					lastBlock.StartScaleEffect();
					lastBlock.transform.localPosition = _oilBoardsGroup[i][0].transform.localPosition - new Vector3(xPos, 0);
				}
				// Rotates the list by one: [b0, b1, b2] becomes [b2, b0, b1], so cell j receives
				// the block of cell j - 1. A null last block rotates the same way.
				blockList.RemoveAt(blockList.Count -1);
				blockList.Insert(0, lastBlock);
				
				for (int j = 0; j < _oilBoardsGroup[i].Count; j++) {
					
					if (j == 0) {
						_oilBoardsGroup[i][j].SetBlock(blockList[j], true, true);
					}
					else {
						_oilBoardsGroup[i][j].SetBlock(blockList[j], true);
					}
				}
			}
		}
		
		if (StageManager.GetInstance().GetState() == PublicEnums.STAGESTATE.BonusTime) {
			yield return new WaitForSeconds(1f);
		}
		// Night sky flood fills must finish before the player can act.
		while (_processWaterRouterCount > 0) {
			yield return new WaitForSeconds(0.01f);
		}
		
		if (!StageManager.GetInstance().IsStageEnd()) {
			// Sets Moveable first, then Drawable only once falling has stopped; neither is set
			// once the stage has ended.
			StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.Moveable);
		}
		while (IsDroppingBlock() ) {
			yield return new WaitForSeconds(0.001f);
		}
		if (!StageManager.GetInstance().IsStageEnd()) {
			StageManager.GetInstance().SetState(PublicEnums.STAGESTATE.Drawable);
		}
		
		StartCoroutine( StageManager.GetInstance().ProcessStageClear() );
		
		LineController.GetInstance().lineType = PublicEnums.BLOCKTYPE.Empty;
		// A dead board after the turn triggers a shuffle with its banner, unless the stage has
		// ended.
		if (CheckShuffle() && !StageManager.GetInstance().IsStageEnd()) {
			StartCoroutine( ShuffleBlocks(1f, false) );
		}
		
		_guideBlockIdx.x = -1;
		StageManager.GetInstance().guideTime = System.DateTime.Now;
		StageManager.GetInstance().isItemProcess = false;
	}
	
	
	/// <summary>
	/// Flood-fills night sky from one cell over the cells listed in containIdx. A cell converts
	/// when it is Basic, listed, and either empty or holding an active non-fixed block or Box; it
	/// then starts a fill on each active orthogonal neighbour, 0.05 s apart. Converted cells are
	/// NightSky and no longer Basic, so the fill never revisits them and ends.
	/// _processWaterRouterCount counts live fills: a top-level call adds itself, a parent adds each
	/// child before starting it, and every call subtracts once when done.
	/// </summary>
	IEnumerator FillNightSky(Vector2 boardIdx, List<Vector2> containIdx, bool repeat = false) {
		int idxX = (int)boardIdx.x;
		int idxY = (int)boardIdx.y;
		
		int childFillCount = 0;
		// A child's count was already added by its parent before the child started, so the total
		// never drops to zero while a child is pending.
		if (!repeat) {
			_processWaterRouterCount++;
		}
		
		if (boards[idxX, idxY].GetType() == PublicEnums.BOARDTYPE.Basic && containIdx.Contains(boardIdx)) {
			bool canTurnNightSky = false;
			if (!boards[idxX, idxY].IsEmpty()) {
				if (boards[idxX, idxY].gameObject.activeSelf) {
					if (!boards[idxX, idxY].GetBlock().IsFixedBlockType() || boards[idxX, idxY].GetBlock().GetType() == PublicEnums.BLOCKTYPE.Box) {
						canTurnNightSky = true;
					}
				}
			}
			else {
				canTurnNightSky = true;
			}		
			
			if (canTurnNightSky) {
				boards[idxX, idxY].SetType(PublicEnums.BOARDTYPE.NightSky);
				
				if (idxX - 1 >= 0 && boards[idxX - 1, idxY] != null && boards[idxX - 1, idxY].gameObject.activeSelf) {
					// A top-level fill with two active neighbours counts 1, then 2 and 3 as it
					// schedules them; each of the three calls subtracts one when it finishes.
					_processWaterRouterCount++;
					yield return new WaitForSeconds(0.05f);
					StartCoroutine( FillNightSky(new Vector2(idxX - 1, idxY), containIdx, true));
					childFillCount++;
				}
				if (idxX + 1 < _boardWidth && boards[idxX + 1, idxY] != null && boards[idxX + 1, idxY].gameObject.activeSelf) {
					_processWaterRouterCount++;
					yield return new WaitForSeconds(0.05f);
					StartCoroutine(FillNightSky(new Vector2(idxX + 1, idxY), containIdx, true));
					childFillCount++;
				}
				if (idxY - 1 >= 0 && boards[idxX, idxY - 1] != null && boards[idxX, idxY - 1].gameObject.activeSelf ) {
					_processWaterRouterCount++;
					yield return new WaitForSeconds(0.05f);
					StartCoroutine(FillNightSky(new Vector2(idxX, idxY - 1), containIdx, true));
					childFillCount++;
				}
				if (idxY + 1 < _boardHeight && boards[idxX, idxY + 1] != null && boards[idxX, idxY + 1].gameObject.activeSelf ) {
					_processWaterRouterCount++;
					yield return new WaitForSeconds(0.05f);
					StartCoroutine(FillNightSky(new Vector2(idxX, idxY + 1), containIdx, true));
					childFillCount++;
				}
				
			}
		}
		_processWaterRouterCount--;
	}
	
	
	
	/// <summary>
	/// True when the cell is Basic and at least one orthogonal neighbour in range is active and
	/// already NightSky; a non-Basic cell, including one that is already NightSky, is never
	/// counted.
	/// </summary>
	bool IsAroundNightSky(Vector2 boardIdx) {
		int idxX = (int)boardIdx.x;
		int idxY = (int)boardIdx.y;
		
		bool isResult = false;
	
		if (boards[idxX, idxY].GetType() != PublicEnums.BOARDTYPE.Basic) {
			return false;
		}
		
		
		if (idxX - 1 >= 0 && boards[idxX - 1, idxY] != null 
				&& boards[idxX - 1, idxY].gameObject.activeSelf && boards[idxX - 1, idxY].GetType() == PublicEnums.BOARDTYPE.NightSky) {
				isResult = true;
		}
		if (idxX + 1 < _boardWidth && boards[idxX + 1, idxY] != null 
				&& boards[idxX + 1, idxY].gameObject.activeSelf &&  boards[idxX + 1, idxY].GetType() == PublicEnums.BOARDTYPE.NightSky) {
				isResult = true;
		}
		if (idxY - 1 >= 0 && boards[idxX, idxY - 1] != null 
				&& boards[idxX, idxY - 1].gameObject.activeSelf &&  boards[idxX, idxY - 1].GetType() == PublicEnums.BOARDTYPE.NightSky) {
				isResult =  true;
		}
		if (idxY + 1 < _boardHeight && boards[idxX, idxY + 1] != null 
				&& boards[idxX, idxY + 1].gameObject.activeSelf &&  boards[idxX, idxY + 1].GetType() == PublicEnums.BOARDTYPE.NightSky) {
			isResult = true;
		}
		
		return isResult;
	}
	
	/// <summary>
	/// Seeds a fill at each listed cell that touches existing night sky; the whole list is the area
	/// the fills may cover. With (2, 1) already NightSky and the list {(2, 2), (2, 3)}, (2, 2)
	/// seeds and converts, and its child converts (2, 3); any unlisted neighbour is left Basic.
	/// </summary>
	public void ProcessNightSky(List<Vector2> boardIdxList) {
		List<Vector2> containIdx = new List<Vector2>();
		
		for (int i = 0; i < boardIdxList.Count; i++) {
			if (IsAroundNightSky( boardIdxList[i] )) {
				containIdx.Add(boardIdxList[i]);
			}
		}
		
		for (int i = 0; i < containIdx.Count; i++) {
			StartCoroutine( FillNightSky(containIdx[i], boardIdxList) );
		}
	}
	
	/// <summary>
	/// Cycles the skill colour while the skill is armed. Each round picks the next colour value
	/// above beforeType, from 1 to 5, that is on the board, wrapping to the lowest one present. It
	/// then marks every other cell, plays a sound, sets the character's colour, waits 0.7 s and
	/// restarts itself. The cycle stops when the skill is no longer armed or when Update stops all
	/// coroutines on use.
	/// </summary>
	public IEnumerator OnSkillEffect(PublicEnums.BLOCKTYPE beforeType = PublicEnums.BLOCKTYPE.Empty) {
		PublicEnums.BLOCKTYPE skillType = PublicEnums.BLOCKTYPE.Empty;
		if ( !StageManager.GetInstance().character.isActiveSkill ) {
			yield break;
		}
		
		// With colours 1, 2 and 4 present and beforeType 2, colour 4 is chosen. From 4, no higher
		// colour is present, and the i == 5 branch runs only when colour 5 is present, so the
		// fallback below picks 1.
		for (int i = 1; i < 6; i++ ) {
			if ( GetCountBlockByType( (PublicEnums.BLOCKTYPE)i ) > 0 ) {
				if ( (int)beforeType < i ) {
					skillType = (PublicEnums.BLOCKTYPE)i;
					break;
				}
				else if (i == 5) {
					for (int j = 1; j < 6; j++) {
						if (GetCountBlockByType( (PublicEnums.BLOCKTYPE)j ) > 0) {
							skillType = (PublicEnums.BLOCKTYPE)j;
							break;
						}
					}
				}
			}
		}
		if (skillType == PublicEnums.BLOCKTYPE.Empty) {
			for (int i = 1; i < 6; i++) {
				if (GetCountBlockByType( (PublicEnums.BLOCKTYPE)i ) > 0) {
					skillType = (PublicEnums.BLOCKTYPE)i;
					break;
				}
			}
		}
		
		for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x, y] != null) {
					if (!boards[x, y].IsEmpty()) {
						Block block = boards[x, y].GetBlock();
						PublicEnums.BLOCKTYPE blockType = block.GetType();
						
						if (blockType != skillType) {
							boards[x, y].OnAlphaEffect(true);
						}
						else {
							boards[x, y].OnAlphaEffect(false);
						}
					}
					else {
						boards[x, y].OnAlphaEffect(true);
					}
				}
			}
		}
		
		yield return new WaitForSeconds(0.08f);
		AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_SkillSelect", 1.0f);
		StageManager.GetInstance().character.blockType = skillType;
		yield return new WaitForSeconds(0.7f);
		StartCoroutine (OnSkillEffect(skillType) );
	}
	
	/// <summary>
	/// Starts bonus time after topping one random block up to 5 points. A random cell qualifies
	/// when it holds a non-fixed, stackable block of a type other than Empty with fewer than 5
	/// points; it gains 5 - point (a block with 2 points gains 3) and is brought to the front.
	/// Misses retry through nested calls, each awaited, up to count 80, so at most 81 cells are
	/// tried, after which bonus time starts without a boosted block.
	/// </summary>
	public IEnumerator CreateMaxBlock(int count = 0) {
		int ran_x = UnityEngine.Random.Range(0, _boardWidth);
		int ran_y = UnityEngine.Random.Range(0, _boardHeight);
		
		if (boards[ran_x, ran_y] != null) {
			if (!boards[ran_x, ran_y].IsEmpty()) {
				Block block = boards[ran_x, ran_y].GetBlock();
				PublicEnums.BLOCKTYPE blockType = block.GetType();
				int point = block.GetPoint();
				if (point < 5 && blockType != PublicEnums.BLOCKTYPE.Empty 
					&& !block.IsFixedBlockType() && block.IsStackBlockType()) {
					boards[ran_x, ran_y].GetBlock().AddPoint(5-point);
					boards[ran_x, ran_y].GetBlock().transform.SetAsLastSibling();
					
					StartCoroutine(StageManager.GetInstance().ProcessBonusTime());
													
					AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/Pmg_e_missioncheck", 0.95f );
				}
				else {
					if (count < 80) {
						yield return StartCoroutine( CreateMaxBlock(count + 1) );
					}
					else {
						StartCoroutine(StageManager.GetInstance().ProcessBonusTime());
					}
				}
			}
			else {
				if (count < 80) {
					yield return StartCoroutine( CreateMaxBlock(count + 1) );
				}
				else {
					StartCoroutine(StageManager.GetInstance().ProcessBonusTime());
				}
			}
		}
		else {
			if (count < 80) {
				yield return StartCoroutine( CreateMaxBlock(count + 1) );
			}
			else {
				StartCoroutine(StageManager.GetInstance().ProcessBonusTime());
			}
		}
	}

	/// <summary>
	/// Fades the cells that cannot join the line being drawn, or clears all marks when isReset is
	/// true. Nothing changes while an item is selected.
	/// </summary>
	public void OnShowAvailableBlocks(bool isReset) {
		if (StageManager.GetInstance()._itemType != PublicEnums.ITEMTYPE.Empty) {
			return;
		}
		
		if (!isReset) {
			PublicEnums.BLOCKTYPE lineColor = LineController.GetInstance().GetLineColor();
			for (int x = 0; x < _boardWidth; x++) {
				for (int y = 0; y < _boardHeight; y++) {
					if (boards[x, y] != null) {
						bool isAlpha = true;
	                    if (!boards[x, y].IsEmpty()) {
							Block block = boards[x, y].GetBlock();
							PublicEnums.BLOCKTYPE blockType = block.GetType();
							
							
							// A cell stays unmarked if its block matches the line colour, the line
							// has no colour yet, or the block is of type Empty. A Box stays
							// unmarked only once it is in the line, a Cart only while the line
							// holds no Cart, and any block already in the line stays unmarked.
							// Empty cells are marked.
							if (blockType == lineColor || lineColor == PublicEnums.BLOCKTYPE.Empty ||
								blockType == PublicEnums.BLOCKTYPE.Empty) {
								isAlpha = false;
							}
							else if (blockType == PublicEnums.BLOCKTYPE.Box && 
								LineController.GetInstance().IsContainBlock(block)) {
								isAlpha = false;
							}
							else if (blockType == PublicEnums.BLOCKTYPE.Cart && 
								!LineController.GetInstance().IsContainBlockType(PublicEnums.BLOCKTYPE.Cart)) {
								isAlpha = false;
							}
							if (LineController.GetInstance().IsContainBlock(block)) {
								isAlpha = false;
							}
						}
						boards[x, y].OnAlphaEffect(isAlpha, true);
					}
				}
			}
		}
		else {
			for (int x = 0; x < _boardWidth; x++) {
				for (int y = 0; y < _boardHeight; y++) {
					if (boards[x, y] != null) {
						boards[x, y].OnAlphaEffect(false, true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Picks a random block type whose count on the board is still below its limit in
	/// StageManager's blockRatio. Index i of blockRatio stands for type value i, except index 6,
	/// which stands for type 11. Entries of 0 are never chosen, types absent from the board are
	/// always eligible, isOnlyBasicBlock ignores indices above 5, and exceptEmptyBlock leaves out
	/// type 0. With nothing eligible, it falls back to a uniform value from 0 to 5, or from 1 to 5
	/// when leaving out type 0.
	/// </summary>
	public PublicEnums.BLOCKTYPE EnabledBlockType(bool isOnlyBasicBlock = true, bool exceptEmptyBlock=false) {
		List<PublicEnums.BLOCKTYPE> blockList = new List<PublicEnums.BLOCKTYPE>();
		Dictionary<int, int> typeCounts = new Dictionary<int, int>();
		
		List<int> blockRatio = StageManager.GetInstance().blockRatio;
		
		for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x, y] != null && !boards[x, y].IsEmpty()) {
					PublicEnums.BLOCKTYPE type = boards[x, y].GetBlock().GetType();
					if (!typeCounts.ContainsKey((int)type)) {
						typeCounts.Add((int)type, 1);
					}
					else {
						typeCounts[(int)type]++;
					}
				}
			}
		}
		
		for (int i = 0; i < blockRatio.Count; i++) {
			if (blockRatio[i] == 0) {
				continue;
			}
			if (isOnlyBasicBlock && i > 5) {
				continue;
			}
			int typeValue = i;
			if (i > 5) {   // 6 -> cloud
				if (i == 6) {
					typeValue = 11; //  skip fence
				}
			}
			// With limits [0, 3, 3] and three type 1 blocks and one type 2 block on the board,
			// type 0 is skipped for its 0 limit and type 1 is full (3 < 3 fails), so only type 2
			// is eligible.
			if (typeCounts.ContainsKey(typeValue)) {
				if (typeCounts[typeValue] < blockRatio[i]) {
					if (exceptEmptyBlock) {
						if (typeValue != 0) {
							blockList.Add( (PublicEnums.BLOCKTYPE)typeValue );
						}
					}
					else {
						blockList.Add( (PublicEnums.BLOCKTYPE)typeValue );
					}
				}
			}
			else {
				if (exceptEmptyBlock) {
					if (typeValue != 0) {
						blockList.Add( (PublicEnums.BLOCKTYPE)typeValue );
					}
				}
				else {
					blockList.Add( (PublicEnums.BLOCKTYPE)typeValue );
				}
			}
		}
		
		if (blockList.Count == 0) {
			int randomInput;
			if (exceptEmptyBlock) {
				randomInput = UnityEngine.Random.Range(1, 6);
			}
			else {
				randomInput = UnityEngine.Random.Range(0, 6);
			}
			return (PublicEnums.BLOCKTYPE)randomInput;
		}
		else {
			int randomInput = UnityEngine.Random.Range(0, blockList.Count);
			return blockList[randomInput];	
		}

	}
	
	/// <summary>
	/// Top edge of the grid: row 0's y plus one step. For example, 9 rows give 344 + 86 = 430, and
	/// 8 rows give 304 + 76 = 380.
	/// </summary>
	public float GetMaxY() {
		return _boardHeight % 2 == 0 ? 76 * (_boardHeight / 2) + 76 : BOARDSIZE * (_boardHeight / 2) + BOARDSIZE;
	}
	/// <summary>
	/// Bottom edge: row 0's y less 85 per row, which is one step below the last row. For example, 9
	/// rows give 344 - 765 = -421, while the last row sits at -336.
	/// </summary>
	public float GetMinY() {
		int y_pos = _boardHeight % 2 == 0 ? 76 * (_boardHeight / 2) : BOARDSIZE * (_boardHeight / 2);
		y_pos -= (85 * _boardHeight);
		return y_pos;
	}
	
	/// <summary>
	/// Returns null for an index outside the used size, a hole or an empty cell, so callers can
	/// probe neighbours without their own bounds checks.
	/// </summary>
	public Block GetBlock(int x, int y) {
		if (x > _boardWidth - 1 || y > _boardHeight - 1 || x < 0 || y < 0) {
			return null;
		}
		if (boards[x, y] != null && boards[x,y].gameObject.activeSelf && !boards[x,y].IsEmpty()) {
			return boards[x, y].GetBlock();
		}
		return null;
	}
	
	/// <summary>
	/// Returns Vector3.zero for an out-of-range or inactive cell.
	/// </summary>
	public Vector3 GetBoardPos(int x, int y) {
		if (x > _boardWidth - 1 || y > _boardHeight - 1 || x < 0 || y < 0) {
			return Vector3.zero;
		}
		if (boards[x, y] != null && boards[x,y].gameObject.activeSelf) {
			return boards[x, y].transform.localPosition;
		}
		return Vector3.zero;
	}
	
	
	public GameObject GetBoard(int x, int y) {
		if (x > _boardWidth - 1 || y > _boardHeight - 1 || x < 0 || y < 0) {
			return null;
		}
		if (boards[x, y] != null && boards[x,y].gameObject.activeSelf) {
			return boards[x, y].gameObject;
		}
		return null;
	}
	
	/// <summary>
	/// No bounds or null check; the index must be a valid cell.
	/// </summary>
	public void RemoveBlock(int x, int y) {
		boards[x, y].ReturnBlockPool(false);
	}
	
	/// <summary>
	/// Removes a block after delay seconds. The counter rises before the wait, so
	/// ProcessSpecialComponent, which polls it, sees the removal as pending from the moment it is
	/// scheduled. The callback gets the block's position just before removal, isPot selects which
	/// ReturnBlockPool form is used, and the counter falls only after a further wait of 0.001 s.
	/// </summary>
	public IEnumerator RemoveBlockDelay(int x, int y, float delay, Vector3Callback callback, bool isPot = false) {
		_delayRemoveCount++;
		
		yield return new WaitForSeconds(delay);
		
		
		// A cell another removal has already emptied gets no pop effect.
		if (callback != null && !boards[x, y].IsEmpty()) {
			callback(boards[x, y].GetBlock().GetPosition());
		}
		if (!isPot) {
			boards[x, y].ReturnBlockPool(false, false, false);
		}
		else {
			boards[x, y].ReturnBlockPool(false);
		}
		
		yield return new WaitForSeconds(0.001f);
		
		_delayRemoveCount--;
	}
	
	/// <summary>
	/// Adds points to the block at (x, y) if there is one; the index is not range-checked.
	/// </summary>
	public void AddPoint(int x, int y, int count) {
		if (boards[x, y] != null && !boards[x, y].IsEmpty()) {
			boards[x, y].GetBlock().AddPoint(count);
		}
	}
	
	/// <summary>
	/// Looks from row y - 1 up to row 0 and returns true if any filled cell there holds a fixed
	/// block or is inactive; empty cells are passed over.
	/// </summary>
	public bool IsFixedTopBlock(int x, int y) {
		for (int _y = y - 1; _y >= 0; _y--) {
			if (!boards[x, _y].IsEmpty()) {
				if (boards[x, _y].GetBlock().IsFixedBlockType() || !boards[x, _y].gameObject.activeSelf) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True while any block in the used area is still moving; the turn-end coroutines poll it
	/// before they act.
	/// </summary>
	public bool IsDroppingBlock() {
		for (int x = 0; x < _boardWidth; x ++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x, y] != null && !boards[x, y].IsEmpty() && boards[x, y].GetBlock().IsDrop()) {
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Tells whether a cell can only be fed from outside the normal flow. It looks at row y + dir,
	/// the row blocks come from, and returns true only when the left, right and straight cells
	/// there are all off the board or inactive. The straight cell counts as open without a check
	/// whenever y + dir is 0 or less, while the side cells are read whenever y + dir is 0 or more.
	/// </summary>
	public bool IsNewTopBlock(int x, int y, int dir = -1) {
		bool isLeftNull = false;
		bool isUpNull = false;
		bool isRightNull = false;

		if (x - 1 >= 0 && y + dir >= 0) {
			if (!boards[x - 1, y + dir].gameObject.activeSelf) {
				isLeftNull = true;
			}
		}
		else {
			isLeftNull = true;
		}
		if (x + 1 < _boardWidth && y + dir >= 0) {
			if (!boards[x + 1, y + dir].gameObject.activeSelf) {
				isRightNull = true;
			}
		}
		else {
			isRightNull = true;
		}
		if (y + dir > 0) {
			if (!boards[x, y + dir].gameObject.activeSelf) {
				isUpNull = true;
			}
		}
		else {
			isUpNull = true;
		}
		
		
		if (isUpNull && isLeftNull && isRightNull) {
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Counts active, filled cells whose block has the given type.
	/// </summary>
	public int GetCountBlockByType(PublicEnums.BLOCKTYPE blockType) {
		int cnt = 0;
		for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if ( boards[x, y] != null ) {
					
					bool isNullBlock = !boards[x, y].gameObject.activeSelf ||  boards[x, y].IsEmpty();
					
					if (!isNullBlock && boards[x, y].GetBlock().GetType() == blockType ) {
						cnt++;
					}
				}
			}
		}
		return cnt;
	}

	/// <summary>
	/// Indices come from each block's own GetIdx, not from the loop counters.
	/// </summary>
	public List<Vector2> GetBlockIdxByColor(PublicEnums.BLOCKTYPE blockType) {
		List<Vector2> blockIdxList = new List<Vector2>();
		for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x, y] != null && !boards[x, y].IsEmpty() && boards[x, y].gameObject.activeSelf) {
					Block block = boards[x, y].GetBlock();
					if (block.GetType() == blockType) {
						blockIdxList.Add( block.GetIdx() );
					}
				}
			}
		}
		return blockIdxList;
	}

	/// <summary>
	/// Local position of the first active cell from row 0 in column x, offset by this object's own
	/// local position; Vector3.zero if the column has no active cell.
	/// </summary>
	public Vector3 GetTopBlockPosition(int x) {
		for (int y = 0; y < _boardHeight; y ++) {
			if (boards[x, y] != null && boards[x, y].gameObject.activeSelf) {
				return boards[x, y].transform.localPosition + this.transform.localPosition;
			}
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// With dir -1, returns the smallest active row in column x, which is the entry row for
	/// BlockDown; any other dir returns the largest, the entry row for BlockUp. Returns -1 for a
	/// column of holes. For example, if rows 0 and 1 of a column are holes, dir -1 gives 2.
	/// </summary>
	public int GetTopBlockIdx(int x, int dir = -1) {
		if (dir == -1) {
			for (int y = 0; y < _boardHeight; y ++) {
				if (boards[x, y] != null && boards[x, y].gameObject.activeSelf) {
					return y;
				}
			}
		}
		else {
			for (int y = _boardHeight - 1; y >= 0; y --) {
				if (boards[x, y] != null && boards[x, y].gameObject.activeSelf) {
					return y;
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Largest active row in column x, or -1; the same result as GetTopBlockIdx with a dir other
	/// than -1.
	/// </summary>
	public int GetBottomBlockIdx(int x) {
		for (int y = _boardHeight - 1; y >= 0; y--) {
			if (boards[x, y] != null && boards[x, y].gameObject.activeSelf) {
				return y;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Updates the look of every active NightSky cell from its NightSky neighbours.
	/// </summary>
	public void RefreshNightSky() {
		for (int x = 0; x < _boardWidth; x++) {
			for (int y = 0; y < _boardHeight; y++) {
				if (boards[x, y] != null && boards[x,y].gameObject.activeSelf && boards[x, y].GetType() == PublicEnums.BOARDTYPE.NightSky) {
					RefreshBoardNightSky(x, y);
				}
			}
		}
	}
	
	/// <summary>
	/// Counts the cell's active NightSky neighbours, with flags 0 to 3 standing for y - 1, x - 1, y
	/// + 1 and x + 1. One neighbour picks shape 3, turned to face it; two at right angles pick
	/// shape 2 with a matching turn; none, a straight pair, three or four pick shape 1, unturned.
	/// For example, neighbours at y + 1 and x + 1 give shape 2 at 0 degrees.
	/// </summary>
	void RefreshBoardNightSky(int idxX, int idxY) {
		int start_x = idxX - 1 < 0 ? 0 : idxX - 1;
		int end_x	= idxX + 1 > _boardWidth - 1 ? _boardWidth - 1 : idxX + 1;
		
		int start_y = idxY - 1 < 0 ? 0 : idxY - 1;
		int end_y	= idxY + 1 > _boardHeight - 1 ? _boardHeight - 1 : idxY + 1;
		
		bool[] directionCheck = new bool[4];
		int directionCheckCount = 0;
		
		for (int x = start_x; x <= end_x; x++) {
			for (int y = start_y; y <= end_y; y++) {
				// Skips diagonal cells and the cell itself, leaving the four orthogonal neighbours
				// inside the clipped area.
				if ((x != idxX && y != idxY) || (x == idxX && y == idxY)) {
					continue;
				}
				if ( boards[x, y] != null && boards[x, y].gameObject.activeSelf && boards[x, y].GetType() == PublicEnums.BOARDTYPE.NightSky) {
					if (y == idxY - 1 ) {
						directionCheck[0] = true;
						directionCheckCount++;
					}
					else if ( x == idxX - 1 ) {
						directionCheck[1] = true;
						directionCheckCount++;
					}
					else if ( y == idxY + 1 ) {
						directionCheck[2] = true;
						directionCheckCount++;
					}
					else if ( x == idxX + 1 ) {
						directionCheck[3] = true;
						directionCheckCount++;
					}
				}
			}
		}

		if (directionCheckCount == 1) {
			//끝 일자
			if (directionCheck[0]) {
				boards[idxX, idxY].RefreshNightSky(3, -90f);
			}
			else if (directionCheck[1]) {
				boards[idxX, idxY].RefreshNightSky(3, 0f);
			}
			else if (directionCheck[2]) {
				boards[idxX, idxY].RefreshNightSky(3, -270f);
			} 
			else if (directionCheck[3]) {
				boards[idxX, idxY].RefreshNightSky(3, -180f);
			}
			else {
				boards[idxX, idxY].RefreshNightSky(1, 0);
			}
		}
		else if (directionCheckCount == 2) {
			//코너
			if (directionCheck[2] && directionCheck[3]) {
				boards[idxX, idxY].RefreshNightSky(2, 0);
			}
			else if (directionCheck[2] && directionCheck[1]) {
				boards[idxX, idxY].RefreshNightSky(2, -90f);
			}
			else if (directionCheck[0] && directionCheck[3]) {
				boards[idxX, idxY].RefreshNightSky(2, -270f);
			}
			else if (directionCheck[0] && directionCheck[1]) {
				boards[idxX, idxY].RefreshNightSky(2, -180f);
			}
			else {
				boards[idxX, idxY].RefreshNightSky(1, 0);
			}
		}
		else {
			boards[idxX, idxY].RefreshNightSky(1, 0);
		}
	}
	
	/// <summary>
	/// Moves UI roots between canvases to change what draws above the board. true puts TopUI and
	/// BottomUI under Canvas0, lifts BalloonPump out to Canvas1 and shows _skillOnBg; false moves
	/// TopUI and BottomUI back under Canvas1 and BalloonPump back under BottomUI. The true branch
	/// finds BalloonPump by its path under BottomUI, so it expects the previous call to have been
	/// false.
	/// </summary>
	public void HighlightingBoard(bool isHighlighting) {
		if (isHighlighting) {
			
			GameObject.Find("TopUI").transform.SetParent(GameObject.Find("Canvas0").transform);
			GameObject.Find("BottomUI").transform.SetParent(GameObject.Find("Canvas0").transform);
			
			GameObject.Find("BottomUI/BalloonPump").transform.SetParent(GameObject.Find("Canvas1").transform);
			
			_skillOnBg.SetActive(true);
			
		}
		else {
			
			GameObject.Find("TopUI").transform.SetParent(GameObject.Find("Canvas1").transform);
			
			// Moves this object after its siblings; Unity UI draws later siblings on top.
			transform.SetAsLastSibling();
			
			GameObject.Find("BottomUI").transform.SetParent(GameObject.Find("Canvas1").transform);
			// BalloonPump is looked up by name alone because it is no longer under BottomUI at
			// this point.
			GameObject.Find("BalloonPump").transform.SetParent(GameObject.Find("BottomUI").transform);
			
			_skillOnBg.SetActive(false);
			
		}
		
	}
	
	/// <summary>
	/// Mirror of ProcessDrop for BlockUp. Blocks move toward smaller y, and new blocks enter at row
	/// _boardHeight - 1, starting 85 * (dropCount[x] + 1) below it. IsNewTopBlock looks at row y +
	/// 1, and GetTopBlockIdx uses the bottom-up search. The passes, restarts, reset and hand-off to
	/// ProcessEffect follow the same rules as in ProcessDrop.
	/// </summary>
	public IEnumerator ProcessUp(bool isSingleProcess = false, bool repeatCheck = false, bool isDelay=false, float plusDelay = 0) {
		// 매치 스퀘어의 경우 아이템 먼저 생성해야 자연스러운 드랍 가능 
		
		if (LineController.GetInstance().isMatchSquare && !repeatCheck) {
			Debug.Log ("Update Block By Color");
			GetInstance().UpgradeBlock(-1, -1, LineController.GetInstance().lineType);
			AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_BlockSquarMade", 1f, false);
		}
		

		if (isDelay) {
			if (plusDelay != 0) {
				yield return new WaitForSeconds(plusDelay);
			}
			else {
				yield return new WaitForSeconds(0.5f);
			}
		}
		
				
		bool isRepeatSearch = false;
		
		for (int y = _boardHeight - 1; y >= 0; y--) {
			for (int x = 0; x < _boardWidth; x++) {
				if (boards[x, y] != null) {
					if (!boards[x, y].IsEmpty()) {
						Block curBlock = boards[x, y].GetBlock();
						
						bool fixedType = curBlock.IsFixedBlockType();
						if (fixedType) {
							continue;
						}
						// A non-fixed block moves straight into an empty active cell at y - 1;
						// failing that, it moves diagonally toward smaller y under the same
						// side-cell rule as ProcessDrop's first pass.
						if (y - 1 >= 0 && boards[x, y - 1].IsEmpty() &&  boards[x, y - 1].gameObject.activeSelf) {
							boards[x, y - 1].DropBlock(boards[x, y].ReturnBlock());
							boards[x, y].SetBlockNull();
							
							boards[x, y - 1].GetBlock().AddDropPosition( boards[x, y - 1].transform.localPosition, new Vector2(x, y - 1) );
							
							isRepeatSearch = true;
						}
						else {
							if (y - 1 >= 0 && x - 1 >= 0 && boards[x - 1, y - 1].IsEmpty() &&  boards[x - 1, y - 1].gameObject.activeSelf) {
								if (!boards[x - 1, y].IsEmpty()) {
									Block checkBlock = boards[x - 1, y].GetBlock();
									
									bool fixedPosition = checkBlock.IsFixedBlockType();
									if (fixedPosition)  {
										boards[x - 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x - 1, y - 1].GetBlock().AddDropPosition(boards[x - 1, y - 1].transform.localPosition,  new Vector2(x - 1, y - 1));
										isRepeatSearch = true;
										continue;
									}
								}
								else {
									if (!boards[x - 1, y].gameObject.activeSelf) {
										boards[x - 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x - 1, y - 1].GetBlock().AddDropPosition(boards[x - 1, y - 1].transform.localPosition,  new Vector2(x - 1, y - 1));
										isRepeatSearch = true;
										continue;
									}
								}
							}
							if (y - 1 >= 0 && x + 1 < _boardWidth && boards[x + 1, y - 1].IsEmpty() && boards[x + 1, y - 1].gameObject.activeSelf) {
								if (!boards[x + 1, y].IsEmpty()) {
									Block checkBlock = boards[x + 1, y].GetBlock();
		
									bool fixedPosition = checkBlock.IsFixedBlockType();
									if (fixedPosition) {
										boards[x + 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x + 1, y - 1].GetBlock().AddDropPosition(boards[x + 1, y - 1].transform.localPosition,  new Vector2(x + 1, y - 1));
										isRepeatSearch = true;
									}
								}
								else {
									if (!boards[x + 1, y].gameObject.activeSelf) {
										boards[x + 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
										boards[x, y].SetBlockNull();
										boards[x + 1, y - 1].GetBlock().AddDropPosition(boards[x + 1, y - 1].transform.localPosition,  new Vector2(x + 1, y - 1));
										isRepeatSearch = true;
									}
								
								}
							}
						}
					}
					else if ( y == _boardHeight - 1 && boards[x, y] != null && boards[x, y].IsEmpty()  && boards[x, y].gameObject.activeSelf){
						GameObject _block = ObjectPool.GetInstance().GetBlockObject();
						
						_block.transform.SetParent(blockGroup.transform);
						_block.transform.localPosition = boards[x, _boardHeight - 1].transform.localPosition - new Vector3(0, 85* (dropCount[x] + 1));
						_block.transform.localScale = Vector3.one;
						boards[x, y].DropBlock(_block.GetComponent<Block>());
						_block.transform.FindChild("Image").gameObject.SetActive(false);
						boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
						
						dropCount[x]++;
						isRepeatSearch = true;
					}
				}
			}
		}
		
		if (isRepeatSearch) {
			yield return new WaitForSeconds(0.025f);
			StartCoroutine( ProcessUp(isSingleProcess, true) );
		}
		else {
			// Second pass: pulls the nearest block from larger y across holes into a cell that can
			// only be fed from outside, or spawns a block at the column's last active row.
			bool isBreak = false;
			for (int y = _boardHeight - 1; y >= 0 ; y--) {
				for (int x = 0; x < _boardWidth; x ++) {
					if (boards[x, y] != null && boards[x, y].IsEmpty() ) {
						if ( y == _boardHeight - 1 ) {
							if (boards[x, y] != null && boards[x, y].IsEmpty() && boards[x, y].gameObject.activeSelf) {
								GameObject _block = ObjectPool.GetInstance().GetBlockObject();
		
								_block.transform.SetParent(blockGroup.transform);
								_block.transform.localScale = Vector3.one;
								_block.transform.localPosition = boards[x, _boardHeight - 1].transform.localPosition - new Vector3(0, 85* (dropCount[x] + 1));
								
								boards[x, y].DropBlock(_block.GetComponent<Block>());
								
								_block.transform.FindChild("Image").gameObject.SetActive(false);
								boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
								
								dropCount[x]++;
								isRepeatSearch = true;
								continue;
							}
						}
						else if (IsNewTopBlock(x, y, 1) && boards[x, y].gameObject.activeSelf) {
							for (int _y = y + 1; _y < _boardHeight; _y++) {
								if (boards[x, _y] != null && boards[x, _y].gameObject.activeSelf && !boards[x, _y].IsEmpty()) {
									
									if (!boards[x, _y].GetBlock().IsFixedBlockType()) {
										boards[x, y].DropBlock(boards[x, _y].ReturnBlock());
										boards[x, _y].SetBlockNull();
										
										boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
										isRepeatSearch = true;
										isBreak = true;
									}
									break;
								}
							}
							
							if (!isBreak && GetTopBlockIdx(x, 1) == y) {
								GameObject _block = ObjectPool.GetInstance().GetBlockObject();
		
								_block.transform.SetParent(blockGroup.transform);
								_block.transform.localScale = Vector3.one;
								_block.transform.localPosition = boards[x, y].transform.localPosition - new Vector3(0, 85* (dropCount[x] + 1));
								boards[x, y].DropBlock(_block.GetComponent<Block>());
								
								_block.transform.FindChild("Image").gameObject.SetActive(false);
								
								boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
								dropCount[x]++;
								isRepeatSearch = true;
								continue;
							}
						}
					}
					if (isBreak) {
						break;
					}
				}
				if (isBreak) {
					break;
				}
			}
			
			// Third pass, as in ProcessDrop: a diagonal move is also allowed when the side cell is
			// empty.
			if (!isBreak) {
				for (int y = _boardHeight - 1; y >= 0 ; y--) {
					for (int x = 0; x < _boardWidth; x ++) {
						if (boards[x, y] != null) {
							if (!boards[x, y].IsEmpty()) {
								Block curBlock = boards[x, y].GetBlock();
								
								bool fixedType = curBlock.IsFixedBlockType();
								if (fixedType) {
									continue;
								}
								if (y - 1 >= 0 && boards[x, y - 1].IsEmpty() &&  boards[x, y - 1].gameObject.activeSelf) {
									boards[x, y - 1].DropBlock(boards[x, y].ReturnBlock());
									boards[x, y].SetBlockNull();
									
									boards[x, y - 1].GetBlock().AddDropPosition( boards[x, y - 1].transform.localPosition, new Vector2(x, y - 1) );
									
									isRepeatSearch = true;
								}
								else {
									if (y - 1 >= 0 && x - 1 >= 0 && boards[x - 1, y - 1].IsEmpty() &&  boards[x - 1, y - 1].gameObject.activeSelf) {
										if (!boards[x - 1, y].IsEmpty()) {
											Block checkBlock = boards[x - 1, y].GetBlock();
											
											bool fixedPosition = checkBlock.IsFixedBlockType();
											if (fixedPosition)  {
												boards[x - 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
												boards[x, y].SetBlockNull();
												boards[x - 1, y - 1].GetBlock().AddDropPosition(boards[x - 1, y - 1].transform.localPosition,  new Vector2(x - 1, y - 1));
												isRepeatSearch = true;
												continue;
											}
										}
										else {
											boards[x - 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
											boards[x, y].SetBlockNull();
											boards[x - 1, y - 1].GetBlock().AddDropPosition(boards[x - 1, y - 1].transform.localPosition,  new Vector2(x - 1, y - 1));
											isRepeatSearch = true;
											continue;
										}
									}
									if (y - 1 >= 0 && x + 1 < _boardWidth && boards[x + 1, y - 1].IsEmpty() && boards[x + 1, y - 1].gameObject.activeSelf) {
										if (!boards[x + 1, y].IsEmpty()) {
											Block checkBlock = boards[x + 1, y].GetBlock();
				
											bool fixedPosition = checkBlock.IsFixedBlockType();
											if (fixedPosition) {
												boards[x + 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
												boards[x, y].SetBlockNull();
												boards[x + 1, y - 1].GetBlock().AddDropPosition(boards[x + 1, y - 1].transform.localPosition,  new Vector2(x + 1, y - 1));
												isRepeatSearch = true;
											}
										}
										else {
											boards[x + 1 , y - 1].DropBlock(boards[x, y].ReturnBlock());
											boards[x, y].SetBlockNull();
											boards[x + 1, y - 1].GetBlock().AddDropPosition(boards[x + 1, y - 1].transform.localPosition,  new Vector2(x + 1, y - 1));
											isRepeatSearch = true;
										}
									}
								}
							}
							else if ( y == _boardHeight -1 && boards[x, y] != null && boards[x, y].IsEmpty()  && boards[x, y].gameObject.activeSelf){
								GameObject _block = ObjectPool.GetInstance().GetBlockObject();
								
								_block.transform.SetParent(blockGroup.transform);
								_block.transform.localPosition = boards[x, _boardHeight - 1].transform.localPosition - new Vector3(0, 85* (dropCount[x] + 1));
								_block.transform.localScale = Vector3.one;
								
								boards[x, y].DropBlock(_block.GetComponent<Block>());
								_block.transform.FindChild("Image").gameObject.SetActive(false);
								
								
								boards[x, y].GetBlock().AddDropPosition( boards[x, y].transform.localPosition,  new Vector2(x, y));
								dropCount[x]++;
								
								
								isRepeatSearch = true;
							}
						}
					}
				}
			}
			
			if (isRepeatSearch) {
				yield return new WaitForSeconds(0.025f);
				StartCoroutine( ProcessUp(isSingleProcess, true) );
			}
			else {
				for (int i = 0; i < dropCount.Count; i++) {
					dropCount[i] = 0;
				}
				
				if (!isSingleProcess) {
					StartCoroutine (ProcessEffect());
				}
			}
		}
	}
}
