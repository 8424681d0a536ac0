/*
 * Pools and plays short visual effects: Spine-animated item and obstacle pop effects, a combo
 * counter and floating score text, all kept as children of the one EffectManager object.
 * GetInstance attaches the component to the scene object named EffectManager on first use, and
 * Init must run next to fill the pools from Resources prefabs and take the Direction_COMBO child
 * as the combo template. Each Active method reuses the first inactive object in its list,
 * positions it and starts its animation or tween. It then relies on a coroutine or tween to
 * deactivate the object, and that is what returns it to the pool. When a growable pool has no
 * inactive object, one more is instantiated and the method calls itself to use it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

public class EffectManager : MonoBehaviour {	//싱글톤으로 구현되어 있음으로 클래스 생성 방법 EffectManager.GetInstance()
	#region singleton
	/// <summary>
	/// Set by GetInstance and cleared in OnDestroy, so a GetInstance call after this object is
	/// destroyed attaches a fresh component instead of returning the destroyed one.
	/// </summary>
	private static EffectManager _sharedInstance = null;
	#endregion

	#region private member variable
	private Vector3 relativePosition;		

	/// <summary>
	/// These counts are only the starting sizes of the Spine pools, which grow on demand; for the
	/// score text pool MAXSCOREEFFECT is a hard limit, since ActiveScoreEffect never adds objects.
	/// </summary>
	private const int MAXSCOREEFFECT = 20;
	private const int MAXITEMPAINTFX = 9;					//I9
	private const int MAXITEMPUMPFX = 9;					//I8
	private const int MAXCLOUDPOPFX = 4;					//O0
	private const int MAXFENCEPOPFX = 4;					//O1
	private const int MAXSTONEPOPFX = 4;					//O2
	private const int MAXCARTPOPFX = 4;						//O3
	private const int MAXEAGLEPOPFX = 4;					//O4
	private const int MAXDARKCLOUDPOP = 4;					//O5
	private const int MAXDARKCLOUDMAKERPOP = 4;				//O6
	private const int MAXBUBBLEPOPFX = 4;                   //O7
	private const int MAXBLOCKPOPFX = 9;                   //O8



	List<GameObject> bubbleEffect = new List<GameObject>();
	/// <summary>
	/// Fixed pool of score text objects, filled only in InitEtcEffect.
	/// </summary>
	List<GameObject> scoreEffect = new List<GameObject>();

	/// <summary>
	/// In each pool list an object is free exactly when activeSelf is false; lists are only
	/// appended to and never shrink.
	/// </summary>
	List<GameObject> _itemPaintFx = new List<GameObject>();			//I9
	List<GameObject> _itemPumpFx = new List<GameObject>();			//I8

	List<GameObject> _cloudPopFx = new List<GameObject>();			//O0
	List<GameObject> _fencePopFx = new List<GameObject>();			//O1
	List<GameObject> _stonePopFx = new List<GameObject>();			//O2
	List<GameObject> _cartPopFx = new List<GameObject>();			//O3
	List<GameObject> _eaglePopFx = new List<GameObject>();			//O4
	List<GameObject> _darkCloudPopFx = new List<GameObject>();		//O5
	List<GameObject> _darkCloudMakerPopFx = new List<GameObject>();	//O6
	List<GameObject> _bubblePopFx = new List<GameObject>();			//O7
	List<GameObject> _blockPopFx = new List<GameObject>();			//O8

	/// <summary>
	/// Holds the Direction_COMBO child at index 0 after Init; ActiveComboEffect grows this list by
	/// cloning index 0, so the list must be non-empty before a combo is shown.
	/// </summary>
	List<GameObject> _comboFx = new List<GameObject>();
	#endregion
	
	/// <summary>
	/// Requires a scene GameObject named EffectManager; GameObject.Find returns null otherwise and
	/// the AddComponent call then throws. The first call adds the component and later calls return
	/// the cached one.
	/// </summary>
	public static EffectManager GetInstance() {
		// 인스턴스가 없다면 (등록된 EffectManager가 없다면)
		if(_sharedInstance == null){
			// Manager를 붙일 게임 오브젝트 찾기
			_sharedInstance = GameObject.Find("EffectManager").AddComponent<EffectManager>();
		}
		return _sharedInstance;
	}
	// Use this for initialization
	public void Init() {
		relativePosition = GameObject.Find("BlockGroup").transform.localPosition;
		
		// Every pool and the combo template must exist before Active methods are used. The Spine
		// pools still work if Init was skipped, since they add clones lazily, but
		// ActiveComboEffect then has no template and ActiveScoreEffect shows nothing.
		InitItemFx();					//I9, I8
		InitComponentFx();				//O0 ~ O8
		InitEtcEffect();            	//score, combo
	}

	/// <summary>
	/// Clearing the static reference lets the next GetInstance rebuild the manager, for example
	/// after a scene change destroys this object.
	/// </summary>
	void OnDestroy() {
		_sharedInstance = null;
	}


	//스킬 페인트 이펙트
	private void InitItemFx()
	{
		// Each prefab is loaded once and instantiated repeatedly; a wrong path makes
		// Resources.Load return null and Instantiate then throws.
		UnityEngine.Object paintfxeffect = Resources.Load("Prefabs/ItemFx/ItemPaintFx");
		Transform parent = transform;
		for(int i=0; i<MAXITEMPAINTFX; ++i)
		{
			GameObject clone = Instantiate(paintfxeffect) as GameObject;
			// Scale is set after SetParent, so the value is the clone's local scale under the
			// manager.
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			// Clones start inactive, which marks them free for the Active methods.
			clone.SetActive(false);
			_itemPaintFx.Add(clone);
		}
		
		UnityEngine.Object skillpumpeffect = Resources.Load("Prefabs/ItemFx/ItemPumpFx");
		for(int i=0; i<MAXITEMPUMPFX; ++i)
		{
			GameObject clone = Instantiate(skillpumpeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_itemPumpFx.Add(clone);
		}
	}
	
	
	//컴포넌트 이펙트-파지
	private void InitComponentFx()
	{
		// Same load, instantiate and hide pattern for each obstacle pop pool; block pops start
		// with 9 clones and the others with 4.
		UnityEngine.Object cloudpopeffect = Resources.Load("Prefabs/ComponentFx/Cloud_Popfx");
		Transform parent = transform;
		for(int i=0; i<MAXCLOUDPOPFX; ++i)
		{
			GameObject clone = Instantiate(cloudpopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_cloudPopFx.Add(clone);
		}
		
		UnityEngine.Object fencepopeffect = Resources.Load("Prefabs/ComponentFx/Fence_Popfx");
		for(int i=0; i<MAXFENCEPOPFX; ++i)
		{
			GameObject clone = Instantiate(fencepopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_fencePopFx.Add(clone);
		}
		
		UnityEngine.Object stonepopeffect = Resources.Load("Prefabs/ComponentFx/Stone_Popfx");
		for(int i=0; i<MAXSTONEPOPFX; ++i)
		{
			GameObject clone = Instantiate(stonepopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_stonePopFx.Add(clone);
		}
		
		UnityEngine.Object cartpopeffect = Resources.Load("Prefabs/ComponentFx/Cart_Popfx");
		for(int i=0; i<MAXCARTPOPFX; ++i)
		{
			GameObject clone = Instantiate(cartpopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_cartPopFx.Add(clone);
		}
		
		UnityEngine.Object eaglepopeffect = Resources.Load("Prefabs/ComponentFx/Eagle_Popfx");
		for(int i=0; i<MAXEAGLEPOPFX; ++i)
		{
			GameObject clone = Instantiate(eaglepopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_eaglePopFx.Add(clone);
		}
		
		UnityEngine.Object darkcloudpopeffect = Resources.Load("Prefabs/ComponentFx/DarkCloud_Popfx");
		for(int i=0; i<MAXDARKCLOUDPOP; ++i)
		{
			GameObject clone = Instantiate(darkcloudpopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_darkCloudPopFx.Add(clone);
		}
		
		UnityEngine.Object darkcloudmakerpopeffect = Resources.Load("Prefabs/ComponentFx/DarkCloudMaker_Popfx");
		for(int i=0; i<MAXDARKCLOUDMAKERPOP; ++i)
		{
			GameObject clone = Instantiate(darkcloudmakerpopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_darkCloudMakerPopFx.Add(clone);
		}
		
		UnityEngine.Object bubblepopeffect = Resources.Load("Prefabs/ComponentFx/Bubble_Popfx");
		for(int i=0; i<MAXBUBBLEPOPFX; ++i)
		{
			GameObject clone = Instantiate(bubblepopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_bubblePopFx.Add(clone);
		}
		
		UnityEngine.Object blockpopeffect = Resources.Load("Prefabs/ComponentFx/Block_Popfx");
		for(int i=0; i<MAXBLOCKPOPFX; ++i)
		{
			GameObject clone = Instantiate(blockpopeffect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_blockPopFx.Add(clone);
		}
	}
	
	
	
	//스킬 존젤 페인트
	public void ActiveItemPaintFx(Vector3 position, PublicEnums.BLOCKTYPE colorType)
	{
		// Stays true only if the scan below finds no inactive clone.
		bool newInstance = true;
		for(int i=0; i<_itemPaintFx.Count; ++i)
		{
			// Takes the first inactive clone; a clone still waiting to be hidden is skipped even
			// if its time is nearly up.
			if(_itemPaintFx[i].activeSelf == false)
			{
				newInstance = false;
				
				// localPosition is relative to the manager's transform, so callers pass
				// coordinates in the manager's local space.
				_itemPaintFx[i].transform.localPosition = position;
				_itemPaintFx[i].SetActive(true);
				
				string skinName = string.Empty;
				// Picks the animation name from the block color; Pink uses the purple animation.
				if(colorType == PublicEnums.BLOCKTYPE.Blue)
				{
					skinName = "03_paintfx_blue";
				}
				else if(colorType == PublicEnums.BLOCKTYPE.Green)
				{
					skinName = "03_paintfx_green";
				}
				else if(colorType == PublicEnums.BLOCKTYPE.Pink)
				{
					skinName = "03_paintfx_purple";
				}
				else if(colorType == PublicEnums.BLOCKTYPE.Red)
				{
					skinName = "03_paintfx_red";
				}
				else if(colorType == PublicEnums.BLOCKTYPE.Yellow)
				{
					skinName = "03_paintfx_yellow";
				}
				
				SkeletonAnimation sa = _itemPaintFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				// Plays the chosen animation once on track 0; its entry.endTime is used as the
				// effect length, and the extra 0.1 s keeps the clone visible briefly past it.
				var entry = sa.state.SetAnimation(0,skinName, false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_itemPaintFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		// Growth path: a new inactive clone is appended and the method calls itself, and the
		// second scan reaches that clone at the end of the list at the latest, so the recursion is
		// one level deep. Example: with all 9 paint clones busy, a tenth is added and played, and
		// the pool holds 10 from then on.
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ItemFx/ItemPaintFx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_itemPaintFx.Add(clone);
			
			ActiveItemPaintFx(position, colorType);
		}
	}
	
	//스킬 펌프 페인트
	public void ActiveItemPumpFx(Vector3 position)
	{
		// Same scan, play and grow flow as ActiveItemPaintFx, with one fixed animation name and no
		// color choice.
		bool newInstance = true;
		for(int i=0; i<_itemPumpFx.Count; ++i)
		{
			if(_itemPumpFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_itemPumpFx[i].transform.localPosition = position;
				_itemPumpFx[i].SetActive(true);
				SkeletonAnimation sa = _itemPumpFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "02_pumpfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_itemPumpFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ItemFx/ItemPumpFx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_itemPumpFx.Add(clone);
			
			ActiveItemPumpFx(position);
		}
	}
	//컴포넌트 이펙트
	public void ActiveCloudPopFx(Vector3 position)
	{
		// The component pop methods below share this flow: take a free clone, play one animation
		// on track 0, hide it after endTime plus 0.1 s, or append a clone and recurse when none is
		// free.
		bool newInstance = true;
		for(int i=0; i<_cloudPopFx.Count; ++i)
		{
			if(_cloudPopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_cloudPopFx[i].transform.localPosition = position;
				_cloudPopFx[i].SetActive(true);
				SkeletonAnimation sa = _cloudPopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "01_cloud_popfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_cloudPopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Cloud_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_cloudPopFx.Add(clone);
			
			ActiveCloudPopFx(position);
		}
	}
	
	public void ActiveFencePopFx(Vector3 position)
	{
		bool newInstance = true;
		for(int i=0; i<_fencePopFx.Count; ++i)
		{
			if(_fencePopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_fencePopFx[i].transform.localPosition = position;
				_fencePopFx[i].SetActive(true);
				SkeletonAnimation sa = _fencePopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "03_fence_popfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_fencePopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Fence_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_fencePopFx.Add(clone);
			
			ActiveFencePopFx(position);
		}
	}
	
	public void ActiveStonePopFx(Vector3 position)
	{
		bool newInstance = true;
		for(int i=0; i<_stonePopFx.Count; ++i)
		{
			if(_stonePopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_stonePopFx[i].transform.localPosition = position;
				_stonePopFx[i].SetActive(true);
				SkeletonAnimation sa = _stonePopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "02_stone_popfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_stonePopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Stone_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_stonePopFx.Add(clone);
			
			ActiveStonePopFx(position);
		}
	}
	
	
	public void ActiveCartPopFx(Vector3 position)
	{
		// Unlike the other pops, this clone is not hidden by a direct timer; ITweenMoveAni waits
		// out the first animation, lifts the clone and then hides it.
		bool newInstance = true;
		for(int i=0; i<_cartPopFx.Count; ++i)
		{
			if(_cartPopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_cartPopFx[i].transform.localPosition = position;
				_cartPopFx[i].SetActive(true);
				SkeletonAnimation sa = _cartPopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "05_cart_getbubble", false);
				float duration = entry.endTime;
				// Stops any iTween motion still on this clone from an earlier use, so an old
				// upward move does not carry it away from the position just set.
				iTween.Stop(_cartPopFx[i]);
				// The lift starts after the same endTime plus 0.1 s wait, so it begins once
				// 05_cart_getbubble has finished.
				StartCoroutine(ITweenMoveAni(_cartPopFx[i], duration + 0.1f));
				
				// Queues 05_cart_fly on track 1 with that same delay, timing it to start with the
				// lift; being on its own track, it does not replace track 0.
				var entry2 = sa.state.AddAnimation(1, "05_cart_fly", false, duration + 0.1f);
				duration += entry2.endTime;
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Cart_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_cartPopFx.Add(clone);
			
			ActiveCartPopFx(position);
		}
	}
	
	
	public void ActiveEaglePopFx(Vector3 position, bool isBallonPop)
	{
		bool newInstance = true;
		for(int i=0; i<_eaglePopFx.Count; ++i)
		{
			if(_eaglePopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_eaglePopFx[i].transform.localPosition = position;
				_eaglePopFx[i].SetActive(true);
				SkeletonAnimation sa = _eaglePopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				Spine.TrackEntry entry = null;
				// The balloon variant is set to loop and the plain one plays once; either way the
				// clone is hidden after entry.endTime, with no extra 0.1 s added.
				if(isBallonPop == true)
				{
					entry = sa.state.SetAnimation(0, "06_eagle_balloon_popfx", true);
				}
				else
				{
					entry = sa.state.SetAnimation(0, "06_eagle_popfx", false);
				}
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_eaglePopFx[i], duration));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Eagle_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_eaglePopFx.Add(clone);
			
			ActiveEaglePopFx(position, isBallonPop);
		}
	}
	
	
	public void ActiveDarkCloudPopFx(Vector3 position)
	{
		bool newInstance = true;
		for(int i=0; i<_darkCloudPopFx.Count; ++i)
		{
			if(_darkCloudPopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_darkCloudPopFx[i].transform.localPosition = position;
				_darkCloudPopFx[i].SetActive(true);
				SkeletonAnimation sa = _darkCloudPopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "07_darkcloud_popfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_darkCloudPopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/DarkCloud_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_darkCloudPopFx.Add(clone);
			
			ActiveDarkCloudPopFx(position);
		}
	}
	
	
	public void ActiveDarkCloudMakerPopFx(Vector3 position)
	{
		bool newInstance = true;
		for(int i=0; i<_darkCloudMakerPopFx.Count; ++i)
		{
			if(_darkCloudMakerPopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_darkCloudMakerPopFx[i].transform.localPosition = position;
				_darkCloudMakerPopFx[i].SetActive(true);
				SkeletonAnimation sa = _darkCloudMakerPopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "08_darkcloud_makerpopfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_darkCloudMakerPopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/DarkCloudMaker_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_darkCloudMakerPopFx.Add(clone);
			
			ActiveDarkCloudMakerPopFx(position);
		}
	}
	
	
	public void ActiveBubblePopFx(Vector3 position)
	{
		bool newInstance = true;
		for(int i=0; i<_bubblePopFx.Count; ++i)
		{
			if(_bubblePopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_bubblePopFx[i].transform.localPosition = position;
				_bubblePopFx[i].SetActive(true);
				SkeletonAnimation sa = _bubblePopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "09_bubble_popfx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_bubblePopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Bubble_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_bubblePopFx.Add(clone);
			
			ActiveBubblePopFx(position);
		}
	}
	
	
	/// <summary>
	/// Block pops reuse the 9 clones made in Init before growing.
	/// </summary>
	public void ActiveBlockPopFx(Vector3 position)
	{
		bool newInstance = true;
		for(int i=0; i<_blockPopFx.Count; ++i)
		{
			if(_blockPopFx[i].activeSelf == false)
			{
				newInstance = false;
				
				_blockPopFx[i].transform.localPosition = position;
				_blockPopFx[i].SetActive(true);
				SkeletonAnimation sa = _blockPopFx[i].GetComponent<SkeletonAnimation>();	//<- Crash Point
				var entry = sa.state.SetAnimation(0, "5grade_get_efx", false);
				float duration = entry.endTime;
				StartCoroutine(DeActiveRemoveEffect(_blockPopFx[i], duration + 0.1f));
				
				break;
			}
		}
		
		if(newInstance == true)
		{
			UnityEngine.Object effect = Resources.Load("Prefabs/ComponentFx/Block_Popfx");
			Transform parent = transform;
			GameObject clone = Instantiate(effect) as GameObject;
			clone.transform.SetParent(parent);
			clone.transform.localScale = new Vector3(100f, 100f, 100f);
			clone.SetActive(false);
			_blockPopFx.Add(clone);
			
			ActiveBlockPopFx(position);
		}
	}

	#region Private Method
	void InitEtcEffect(){


		// Score texts keep scale 1 rather than 100.
		UnityEngine.Object scoreEffectPref = Resources.Load("Prefabs/TextScore");
		Transform parent = transform;
		for (int i = 0; i < MAXSCOREEFFECT; i++) {
			GameObject score = Instantiate(scoreEffectPref) as GameObject;
			score.transform.SetParent (parent);
			score.transform.localScale = new Vector3(1, 1, 1);
			score.SetActive(false);
			scoreEffect.Add(score);
		}

		//모든 콤보 효과 1로 만들어 두기
		GameObject combo = transform.FindChild("Direction_COMBO").gameObject;
		// The combo object taken above is an existing child rather than a loaded prefab; it is
		// hidden here so it counts as free and can serve as the template for later clones.
		combo.SetActive(false);
		_comboFx.Add (combo);
	}

	/// <summary>
	/// Each use looks up Set/Image_Num1_9 and Set/Num_10 under the chosen object, so every clone
	/// must carry those children from the template.
	/// </summary>
	public void ActiveComboEffect(Vector3 position, int comboCount){
		bool newInstance = true;
		for (int i = 0; i < _comboFx.Count; i++) {											
			if(_comboFx[i].activeSelf == false)
			{	
				newInstance = false;			
				GameObject oneToNineImage = _comboFx[i].transform.FindChild("Set/Image_Num1_9").gameObject;
				GameObject ten = _comboFx[i].transform.FindChild("Set/Num_10").gameObject;

				//메모리 낭비를 줄이기 위해 이미지 변경 내장 시스템 활용 붙여놓은 스크립트
				if(comboCount == 10){
					oneToNineImage.SetActive(false);		//최대 콤보 변경
					ten.SetActive(true);	//10콤보 변경
				}
				else
				{
					oneToNineImage.GetComponent<Image>().sprite = oneToNineImage.GetComponent<SpriteSwap>().numberSprite[comboCount];
					oneToNineImage.GetComponent<Image> ().SetNativeSize ();
					oneToNineImage.SetActive (true);
					ten.SetActive(false);
				}

				// The combo is hidden after a fixed 0.6 s, not after an animation length.
				_comboFx[i].transform.localPosition = position;
				_comboFx[i].SetActive (true);
				StartCoroutine (DeActiveRemoveEffect(_comboFx [i], 0.6f));
				break;
			}	
		}
		
		// Grows by cloning _comboFx[0] as it currently is, then hides the clone and recurses so
		// that clone is the one used.
		if(newInstance == true) {
			Transform parent = transform;
			GameObject newClone = GameObject.Instantiate(_comboFx[0]) as GameObject;
			newClone.transform.SetParent (parent);
			newClone.transform.localScale = new Vector3(1, 1, 1);
			newClone.SetActive(false);
			_comboFx.Add(newClone);
			
			ActiveComboEffect(position, comboCount);
		}
	}

	/// <summary>
	/// This pool never grows: when all score texts are active the call shows nothing.
	/// </summary>
	public void ActiveScoreEffect(Vector3 position, int score){


		for(int i=0; i<scoreEffect.Count; ++i)
		{											
			if(scoreEffect[i].activeSelf == false) {													
				scoreEffect[i].transform.localPosition = position;	
				scoreEffect[i].SetActive(true);
				// Moving it to the last sibling draws this text above the manager's other UI
				// children.
				scoreEffect[i].transform.SetAsLastSibling();
				Text scoreText = scoreEffect[i].GetComponent<Text>();
				scoreText.text = "+" + score.ToString();
				scoreText.color = Color.white;
				EasyTween scoreTween = scoreEffect[i].GetComponent<EasyTween>();
				// No coroutine hides the score text; it returns to the pool only through the
				// tween's end state, set to DEACTIVATE here.
				scoreTween.animationParts.EndState = UITween.AnimationParts.EndTweenClose.DEACTIVATE;
				// The text slides 35 units down onto the target over 0.6 s; for position (100,
				// 200, 0) it starts at (100, 235, 0).
				Vector3 startPosition = position + new Vector3(0,35,0);
				Vector3 endPosition = position;
				float effectDuration = 0.6f;
				scoreTween.SetAnimatioDuration(effectDuration);
				scoreTween.ChangeSetState(true);
				scoreTween.SetAnimationPosition(startPosition,endPosition,null, null);
				scoreTween.OpenCloseObjectAnimation();

				break;
			}																		
		}

	}
	
	/// <summary>
	/// Parameterless callback type taken by DeActiveEffect.
	/// </summary>
	public delegate void VoidCallback ();
		
		/// <summary>
		/// Waits delay seconds of scaled game time, then invokes activeFunction; a null callback
		/// throws when invoked.
		/// </summary>
		private IEnumerator DeActiveEffect(float delay, VoidCallback activeFunction)
		{
			yield return new WaitForSeconds(delay);
			activeFunction();
		}
		
		/// <summary>
		/// Only deactivates and never destroys, which frees the object for the next pool scan; the
		/// 2.0 s default applies when no delay is passed.
		/// </summary>
		private IEnumerator DeActiveRemoveEffect(GameObject obj, float delay = 2.0f)
		{
			yield return new WaitForSeconds(delay);
			obj.SetActive(false);
		}
		

		/// <summary>
		/// The cart sound plays as soon as the coroutine starts, before the wait.
		/// </summary>
		private IEnumerator ITweenMoveAni(GameObject obj, float delay)
		{
			AudioManager.GetSharedInstance ().PlaySimpleSound ("Sounds/SFX/BAP_GAME_CartUp", 1f, false);

			yield return new WaitForSeconds(delay);
			// The target is 4 units above wherever the clone is in world space after the wait; the
			// two-argument Vector3 leaves the z offset at 0.
			Vector3 destPos = obj.transform.position + new Vector3(0, 4.0f);
			iTween.MoveTo(obj, iTween.Hash(
				"position", destPos,
				"time", 1.0f,
				"easetype", (iTween.EaseType.easeInQuad).ToString())
				);
			
			// Hides the clone 0.9 s after the 1 s move starts; the next ActiveCartPopFx on this
			// clone stops whatever tween remains on it.
			StartCoroutine(DeActiveRemoveEffect(obj, 0.9f));
		}
	#endregion
}
