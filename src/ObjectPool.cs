/*
 * Pre-builds board objects, block objects and spare cart-animation images, then hands them out and
 * takes blocks back so they are reused during play instead of created anew. GetInstance lazily
 * makes the single pool object, and OnCreate must run before GetBoardObject or GetBlockObject can
 * return anything, since the queues start empty. GetBlockObject picks each block's type from a
 * scripted drop list first, then from box-drop sections loaded by SetDropBoxs, and otherwise from
 * BoardController. AddBlockObject returns a block, optionally flying it to a mission target before
 * a coroutine parks it off-screen. Sprites loaded by name are cached in a dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class ObjectPool : MonoBehaviour {

	/// <summary>
	/// Set lazily by GetInstance and cleared in OnDestroy, so the next GetInstance call builds a
	/// fresh pool object.
	/// </summary>
	static ObjectPool	_sharedInstance;
	const string		boardPath = "Prefabs/Board";
	const string		blockPath = "Prefabs/Block";

    // 생성된 board, block개체 수 조절로 Unity 부하를 줄인다.    플레이를 오래 했을 때 메모리 문제를 해결할 수 있다.
	const int			MAXBOARD = 72;           
	const int			MAXBLOCK = 100;
    const int MAXBLOCKIMAGE = 10;

	/// <summary>
	/// GetBlockObject creates a box only while the board holds fewer boxes than this. It stays 0
	/// until SetDropBoxs loads it, and a box count of 0 or more never passes that check.
	/// </summary>
	private int MAXBOX;                      // MAXBOX 는 0번째 배열에 들어있다.

	Queue<GameObject>	boards = new Queue<GameObject>();
	Queue<GameObject>	blocks = new Queue<GameObject>();
	/// <summary>
	/// Scripted block types, taken in order one per block created during CheckMatching, ahead of
	/// any box or random type.
	/// </summary>
	Queue<PublicEnums.BLOCKTYPE>	dropBlocks = new Queue<PublicEnums.BLOCKTYPE>();
	List<GameObject>	tmpBlockImage = new List<GameObject>();
	/// <summary>
	/// Each inner list is one section: element 0 holds its (min, max) move counts, and each later
	/// element holds (block type, order count) for one box. Only the front section is used.
	/// </summary>
	List<List<Vector2>> dropBoxs = new List<List<Vector2>>();

	Transform			parent;
	Dictionary<string, Sprite> images = new Dictionary<string, Sprite>();

	public static ObjectPool GetInstance() {
		if (_sharedInstance == null) {
			GameObject go = new GameObject("ObjectPool");
			_sharedInstance = go.AddComponent<ObjectPool>();
		}
		return _sharedInstance;
	}
	
	void OnDestroy() { _sharedInstance = null; }
	
	/// <summary>
	/// Each group is filled only while its collection is empty. A second call therefore refills a
	/// group whose objects are all handed out, but leaves a partly filled group alone.
	/// </summary>
	public void OnCreate() {
		GameObject board = Resources.Load(boardPath) as GameObject;
		GameObject block = Resources.Load(blockPath) as GameObject;
		parent = transform;
		if (boards.Count == 0) {
			for (int i = 0; i < MAXBOARD; i++) {
				GameObject go = Instantiate(board) as GameObject;
				// Pooled objects are moved far off-screen as well as deactivated.
				go.transform.localPosition = new Vector3( 0.0f, 10000.0f );
				go.transform.localScale = Vector3.one;
				go.transform.SetParent(parent);
				go.AddComponent<Board>();
				go.SetActive(false);
				boards.Enqueue(go);
			}
		}
		if (blocks.Count == 0) {
			for (int i = 0; i < MAXBLOCK; i++) {
				GameObject go = Instantiate(block) as GameObject;
				go.transform.localPosition = new Vector3( 0.0f, 1000.0f );
				go.transform.localScale = Vector3.one;
				go.transform.SetParent(parent);
				go.AddComponent<Block>();
				go.SetActive(false);
				blocks.Enqueue(go);
			}
		}

        // block을 카트에 집어넣을 때 임시로 이동될 블록 이미지를 활성화해서 필요할 때 하나씩 꺼내서 사용함
		if(tmpBlockImage.Count == 0) {
			for (int i = 0; i < MAXBLOCKIMAGE; i++) {
				GameObject go = new GameObject();
				// The temporary images are parented under BoardController, not the pool, so
				// BoardController must exist when this runs, and their positions are in its local
				// space.
				go.transform.SetParent(BoardController.GetInstance().transform);
				go.transform.localPosition = new Vector3( 0.0f, 1000.0f );
				go.transform.localScale = Vector3.one;
				go.AddComponent<Image>();
				go.SetActive(false);
				tmpBlockImage.Add(go);
			}
		}
	}

	/// <summary>
	/// Returns null once all boards are out. No method here puts a board back into the queue.
	/// </summary>
	public GameObject GetBoardObject() {
		GameObject go = null;
		if (boards.Count > 0) {
			go = boards.Dequeue();
			go.SetActive(true);
		}
		return go;
	}

	/// <summary>
	/// Returns null when the queue is empty. Otherwise it resets the tween, visuals and Block
	/// component, then picks a type in priority order: scripted drop list, then box section, then a
	/// random enabled type.
	/// </summary>
	public GameObject GetBlockObject() {
		GameObject go = null;
		if (blocks.Count > 0) {
			// The state is read once up front, and the random-type branches read it again.
			PublicEnums.STAGESTATE stageState = StageManager.GetInstance().GetState();
			go = blocks.Dequeue();
			PublicEnums.BLOCKTYPE type;

            // 프리팹의 좌표와 크기를 수정하면서 EasyTween에 의한 Animation이 작동할 수 있다
            // 초기화 과정에서 EasyTween도 비활성으로 만든다
			EasyTween et = go.GetComponent<EasyTween>();
			et.enabled = false;
			GameObject image = go.transform.FindChild("Image").gameObject;
			go.SetActive (true);
            go.transform.localScale = Vector3.one;
			image.GetComponent<Image>().color = new Color(255.0f, 255.0f, 255.0f, 255.0f);
			image.transform.localScale = Vector3.one;
			image.gameObject.SetActive(true);

			go.GetComponent<Block>().Reset();
			if(stageState == PublicEnums.STAGESTATE.CheckMatching && dropBlocks.Count > 0){
				go.GetComponent<Block>().SetColorType(dropBlocks.Dequeue());
			} else if(stageState == PublicEnums.STAGESTATE.CheckMatching && dropBoxs.Count > 0) {

                //입력 값
                int dropMinimumIndex = (int)dropBoxs[0][0].x;
				int dropMaximumIndex = (int)dropBoxs[0][0].y;

				int currentMoveCount = StageManager.GetInstance().GetMoveCount();   //사용된 턴
				// The move count counts down, so this is the moves left before it falls below min;
				// it is negative once the section has passed.
				int remainMoveCount = currentMoveCount - dropMinimumIndex ;         // Min ~ Max 사이에서 남은 턴
    			int currentBoxCount = BoardController.GetInstance().GetCountBlockByType(PublicEnums.BLOCKTYPE.Box);

                bool isDropBoxSection = false;
				bool isOverDropBoxSection = false;

                // Example with min 3, max 8: a move count of 5 is inside the inclusive section,
                // while 2 is below min and counts as past it.
                if (currentMoveCount >= dropMinimumIndex && currentMoveCount <= dropMaximumIndex)
                {
					isDropBoxSection = true;
				}
				if(dropMinimumIndex > currentMoveCount)
                {
					isOverDropBoxSection = true;
				}

				// Inside the section, a box drops on a one-in-ten roll (Range returns 0 to 9) or
				// when the moves left no longer exceed the boxes left. Count - 1 leaves out the
				// range entry. Example: min 3, move count 5, two boxes left gives 2 <= 2, so a box
				// is forced. Past the section, every new block tries to become a box.
				if( (isDropBoxSection == true && (UnityEngine.Random.Range (0, MAXBLOCKIMAGE) == 5 || remainMoveCount <= dropBoxs[0].Count - 1)) || isOverDropBoxSection == true) {
					// At the cap, the block falls through to a normal type and the box entry is
					// kept for a later block.
					if(currentBoxCount < MAXBOX) {
						PublicEnums.BLOCKTYPE limitedBlockType = (PublicEnums.BLOCKTYPE)(int)dropBoxs[0][1].x;
						int orderCount = (int)dropBoxs[0][1].y;

						go.GetComponent<Block>().SetColorType(PublicEnums.BLOCKTYPE.Box);
						go.GetComponent<Block>().InitBoxType(limitedBlockType, orderCount);
						// Removes the box just used. Once only the range entry remains, the whole
						// section is dropped and the next section moves to the front.
						dropBoxs[0].RemoveAt(1);
						if(dropBoxs[0].Count < 2) {
							dropBoxs.RemoveAt(0);
						}
						Debug.Log("Create Box");
						return go;
					}
				}

				// CheckMatching asks EnabledBlockType(false, false), other states ask (true,
				// false). An AirBubble result gets a second colour pick with (true, true) and is
				// then marked as an air bubble.
				Block blockCS = go.GetComponent<Block>();
				if(StageManager.GetInstance().GetState() == PublicEnums.STAGESTATE.CheckMatching) {
					type = BoardController.GetInstance().EnabledBlockType(false, false);
				} else {
					type = BoardController.GetInstance().EnabledBlockType(true, false);
				}
				if(type == PublicEnums.BLOCKTYPE.AirBubble) {
					blockCS.SetColorType(BoardController.GetInstance().EnabledBlockType(true, true));
					blockCS.InitAirBubbleType();
				} else {
					blockCS.SetColorType(type);
				}
			} else {
				// Same type selection as the box-section fallback above.
				Block blockCS = go.GetComponent<Block>();
				if(StageManager.GetInstance().GetState() == PublicEnums.STAGESTATE.CheckMatching) {
					type = BoardController.GetInstance().EnabledBlockType(false, false);
				} else {
					type = BoardController.GetInstance().EnabledBlockType(true, false);
				}
				if(type == PublicEnums.BLOCKTYPE.AirBubble) {
					blockCS.SetColorType(BoardController.GetInstance().EnabledBlockType(true, true));
					blockCS.InitAirBubbleType();
				} else {
					blockCS.SetColorType(type);
				}
			}
		}
		return go;
	}

	/// <summary>
	/// onAnimation counts only during CheckMatching or BonusTime. Cart mission blocks get the pop
	/// effect whether or not they animate.
	/// </summary>
	public void AddBlockObject(GameObject obj, bool onAnimation) {
		Block blockCS = obj.GetComponent<Block>();
		PublicEnums.STAGESTATE stageState = StageManager.GetInstance().GetState();
		onAnimation = onAnimation && (stageState == PublicEnums.STAGESTATE.CheckMatching ||
		                              stageState == PublicEnums.STAGESTATE.BonusTime);
		if(blockCS.GetMissionType() == PublicEnums.MISSIONTYPE.Cart) {
			EffectManager.GetInstance().ActiveCartPopFx(blockCS.GetPosition());
		}
		if(onAnimation && StageManager.GetInstance().IsMissionType(blockCS.GetMissionType())) {
			// The mission target is converted into the block parent's local space, since the tween
			// works in local positions.
			Vector3 endPos = obj.transform.parent.InverseTransformPoint(StageManager.GetInstance().MissionObjectPos(blockCS.GetMissionType()));
			EasyTween et = obj.GetComponent<EasyTween>();
			et.enabled = true;
			Vector3 startPos = obj.transform.localPosition;
			float time = UnityEngine.Random.Range(0.5f, 1.0f);
			// A cart block starts only the mission animation and is parked by the coroutine with
			// no flight tween.
			if(blockCS.GetMissionType() == PublicEnums.MISSIONTYPE.Cart) {
				StageManager.GetInstance().ActiveMissionAnimation(blockCS.GetMissionType(), 1.6f);

                StartCoroutine(DelayAddObjectPool(0.0f, obj));
            } else {
				if(blockCS.GetMissionType() == PublicEnums.MISSIONTYPE.RedFish ||
					blockCS.GetMissionType() == PublicEnums.MISSIONTYPE.PurpleFish ||
				   blockCS.GetMissionType() == PublicEnums.MISSIONTYPE.Eagle) {
					// Fish and eagle blocks are mirrored on x when the target is level with or to
					// the right of the start. Their flight is fixed at 1.5 s instead of the random
					// 0.5 to 1.0 s.
					if(startPos.x <= endPos.x) {
						obj.transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
					} else {
						obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					}
					time = 1.5f;
				}
				et.SetAnimatioDuration(time);
				et.ChangeSetState(true);
				// The tween deactivates the object when it ends, and the coroutine parks it after
				// the same duration.
				et.animationParts.EndState = UITween.AnimationParts.EndTweenClose.DEACTIVATE;
				et.SetAnimationPosition(endPos, startPos, null, null);
				et.OpenCloseObjectAnimation();
				// Moved to the last sibling so it draws above the other blocks while flying.
				obj.transform.SetAsLastSibling();
				StageManager.GetInstance().ActiveMissionAnimation(blockCS.GetMissionType(), time);
				StartCoroutine(DelayAddObjectPool(time, obj));
			}
		} else {
			// Without animation the block is parked at once, the same way DelayAddObjectPool does
			// it.
			obj.transform.SetParent(transform);
			obj.transform.localPosition = new Vector3( 0.0f, 10000.0f );
			obj.transform.name = "blockPool";
			obj.SetActive (false);
		}

		// The block is reset and requeued immediately, even while its animation or delayed parking
		// is still running. A GetBlockObject call before the delay ends can hand out the same
		// object, so the pending coroutine parks it only if it is still in the queue.
		blockCS.Reset();
		blocks.Enqueue(obj);
	}

	private IEnumerator DelayAddObjectPool(float delay, GameObject obj) {
		yield return new WaitForSeconds(delay);
		// Contains scans the whole queue.
		if(!blocks.Contains(obj)) {
			yield break;
		}
		obj.transform.SetParent(transform);
		obj.transform.localPosition = new Vector3( 0.0f, 10000.0f );
		obj.transform.name = "blockPool";
		obj.SetActive (false);
	}

	/************블록이 카드에 들어가는 애니메이션************/
	public void InCartAnimation(Vector3 startPos, Vector3  endPos, PublicEnums.BLOCKTYPE colorType, int stackPoint) {
		// Uses the first inactive temporary image. If none is free, it adds a new one and calls
		// itself, and that call finds the new image with stackPoint still unchanged. stackPoint is
		// decremented, then clamped to 0..4 to index five sprites per colour: 7 becomes 6 then 4,
		// and 0 becomes -1 then 0.
		bool isActiveSuccess = false;
		for(int i = 0; i < tmpBlockImage.Count; i++) {
			if(tmpBlockImage[i].activeSelf == false) {
				Image blockImage = tmpBlockImage[i].GetComponent<Image>();
				stackPoint--;
				if(stackPoint > 4) {
					stackPoint = 4;
				}
				else if(stackPoint < 0) {
					stackPoint = 0;
				}

				// 블럭 이미지 참조
				if(colorType == PublicEnums.BLOCKTYPE.Red) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.redSprite[stackPoint];
				} else if(colorType == PublicEnums.BLOCKTYPE.Blue) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.blueSprite[stackPoint];
				} else if(colorType == PublicEnums.BLOCKTYPE.Yellow) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.yellowSprite[stackPoint];
				} else if(colorType == PublicEnums.BLOCKTYPE.Green) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.greenSprite[stackPoint];
				} else if(colorType == PublicEnums.BLOCKTYPE.Pink) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.pinkSprite[stackPoint];
				} else if(colorType == PublicEnums.BLOCKTYPE.Empty) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.emptySprite;
				}
				blockImage.SetNativeSize();

                // Block 이미지를 startPos -> endPos 로 0.2 ~ 0.4s 동안 이동시킨다
				tmpBlockImage[i].transform.localPosition = startPos;
				float time = UnityEngine.Random.Range(0.2f, 0.4f);
				iTween.MoveTo(tmpBlockImage[i], iTween.Hash("position", endPos, "time", time, "easetype", iTween.EaseType.easeOutSine.ToString()));
				
                tmpBlockImage[i].SetActive(true);
				isActiveSuccess = true;
				// Deactivating after the move time frees the image for the next call.
				StartCoroutine(DelayDeActive(time, tmpBlockImage[i])); // 이동 후 animation 프리팹 비활성

                break;
			}
		}
		if(isActiveSuccess == false) {
			GameObject go = new GameObject();
			go.transform.SetParent(BoardController.GetInstance().transform);
			go.transform.localPosition = new Vector3( 0.0f, 1000.0f );
			go.transform.localScale = Vector3.one;
			go.AddComponent<Image>();
			go.SetActive(false);
			tmpBlockImage.Add(go);
			InCartAnimation(startPos, endPos, colorType, stackPoint);
		}
	}

	/************블록이 카드에 들어가는 애니메이션 - 선 형태로************/
	public IEnumerator InCartLineAnimation(Vector3 startPos, List<Vector3> targetPos,PublicEnums.BLOCKTYPE colorType, int stackPoint) {
		bool isActiveSuccess = false;
		for (int i = 0; i < tmpBlockImage.Count; i++) {
			if (tmpBlockImage[i].activeSelf == false) {
				Image blockImage = tmpBlockImage[i].GetComponent<Image>();
				stackPoint--;
				if (stackPoint > 4) {
					stackPoint = 4;
				}
				else if (stackPoint < 0) {
					stackPoint = 0;
				}

				if (colorType == PublicEnums.BLOCKTYPE.Red) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.redSprite [stackPoint];
				} else if (colorType == PublicEnums.BLOCKTYPE.Blue) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.blueSprite [stackPoint];
				} else if (colorType == PublicEnums.BLOCKTYPE.Yellow) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.yellowSprite [stackPoint];
				} else if (colorType == PublicEnums.BLOCKTYPE.Green) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.greenSprite [stackPoint];
				} else if (colorType == PublicEnums.BLOCKTYPE.Pink) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.pinkSprite [stackPoint];
				} else if (colorType == PublicEnums.BLOCKTYPE.Empty) {
					blockImage.sprite = StageManager.GetInstance().spriteSwap.emptySprite;
				}
				blockImage.SetNativeSize ();

                // Block 이미지를 startPos 에서 각 targetPos 로 구간마다 0.125s 동안 이동
				tmpBlockImage [i].transform.localPosition = startPos;
				float time = 0.125f;
				tmpBlockImage [i].SetActive (true);
				isActiveSuccess = true;
				for (int line_i = 0; line_i < targetPos.Count; line_i++) {

					iTween.MoveTo(tmpBlockImage [i], iTween.Hash("position", targetPos[line_i],"time", time, "easetype", iTween.EaseType.linear.ToString()));
					yield return new WaitForSeconds (time);
				}
				AudioManager.GetSharedInstance().PlaySimpleSound("Sounds/SFX/BAP_GAME_Cart", 1.0f, false);
				tmpBlockImage[i].SetActive(false); // 이동 후 animation 프리팹 비활성
				break;
			}
		}
		if(isActiveSuccess == false) {
			GameObject go = new GameObject();
			go.transform.SetParent(BoardController.GetInstance().transform);
			go.transform.localPosition = new Vector3( 0.0f, 1000.0f );
			go.transform.localScale = Vector3.one;
			go.AddComponent<Image>();
			go.SetActive(false);
			tmpBlockImage.Add(go);
			// The fallback starts a new coroutine instead of yielding to it, so this coroutine
			// ends at once while the animation runs in the new one.
			StartCoroutine(InCartLineAnimation(startPos, targetPos, colorType, stackPoint));
		}
	}

	IEnumerator DelayDeActive(float delay, GameObject obj) {
		yield return new WaitForSeconds(delay);
		obj.SetActive(false);
	}

	/// <summary>
	/// Replaces the queue with the array's integers cast to BLOCKTYPE, in array order.
	/// </summary>
	public void SetDropBlocksType(MinimalJson.JsonArray data) {
		dropBlocks.Clear();
		for(int i = 0; i < data.size(); i++) {
			dropBlocks.Enqueue((PublicEnums.BLOCKTYPE)data[i].asInt());
		}
	}

	// [ {appeared_max}, {min, max, boxList[ "block|move", ... ]}, ... ]
	public void SetDropBoxs(MinimalJson.JsonArray data) {
		// Element 0 only sets MAXBOX from appeared_max, and every later element becomes one
		// section. Each boxList string is split on '|', so "3|2" becomes (3, 2). int.Parse throws
		// on text that is not a number.
		dropBoxs.Clear();
		for(int i = 0; i < data.size(); i++) {
			if(i != 0) {                   
				List<Vector2> blockData = new List<Vector2>();
				MinimalJson.JsonObject jsonObject = data[i].asObject();
				int min = jsonObject.get("min").asInt();
				int max = jsonObject.get("max").asInt();
				blockData.Add(new Vector2(min, max));
				MinimalJson.JsonArray array = jsonObject.get("boxList").asArray();
				for(int j = 0; j < array.size(); j++) {
					int type = int.Parse(array[j].asString().Split('|')[0]);
					int remove = int.Parse(array[j].asString().Split('|')[1]);
					blockData.Add(new Vector2(type, remove));
				}
				dropBoxs.Add(blockData);
			} else {                             // 0번째 배열 = Max Value     즉  MAXBOX 가 들어가있다.
				MinimalJson.JsonObject jsonObject = data[i].asObject();
				MAXBOX = jsonObject.get("appeared_max").asInt();
			}
		}
	}

	public void ClearDropBlocksType() {
		dropBlocks.Clear();
	}

	public void ClearDropBox() {
		dropBoxs.Clear();
	}

	/// <summary>
	/// Every lookup is cached, failed loads included. A missing file logs once, and later calls
	/// return the cached null without logging.
	/// </summary>
	public Sprite LoadImage(string name) {  // Resources/Images 폴더에서 파일 불러옴

		Sprite image;
		if(images.ContainsKey(name)) {
			image = images[name];
		} else {
			image = Resources.Load<Sprite>("Images/" + name);
			if(image == null) {
				Debug.Log("Image Load Error : Not exist file [" + name + "]");
			}
			images.Add(name, image);
		}
		return image;
	}
}
