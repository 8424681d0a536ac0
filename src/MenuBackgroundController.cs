/*
 * Shows one act object at a time behind the menu and starts menu music. Awake publishes the
 * instance as _sharedInstance and makes only the first act active. CurtainController calls
 * SetActIndex through that instance every frame as curtains cross the screen centre. Start calls
 * PlayBGM on the AudioManager after a short delay.
 */
using UnityEngine;
using System.Collections;

public class MenuBackgroundController : MonoBehaviour {

    public static MenuBackgroundController _sharedInstance;

    public GameObject[] _actCtrls;
    public CurtainController[] _curtainCtrls;
    public int _currActIndex;

    void Awake()
    {
        // Cleared in OnDestroy, so code that reaches the instance after this object is destroyed
        // gets null.
        _sharedInstance = GetComponent<MenuBackgroundController>();

        Application.targetFrameRate = 60;

        // Only act 0 starts out visible.
        for(int i = 0; i < _actCtrls.Length; ++i)
        {
            if(i == 0)
            {
                _actCtrls[i].SetActive(true);
            }
            else
            {
                _actCtrls[i].SetActive(false);
            }
        }

        // The AudioManager instance is requested here in Awake, before Start's coroutine plays
        // music through it.
        AudioManager.GetSharedInstance();
    }

    void Start ()
    {
        StartCoroutine(PlayBgm());
    }

    void OnDestroy()
    {
        _sharedInstance = null;
    }

    IEnumerator PlayBgm()
    {
        // Playback waits 0.1 seconds after Start.
        yield return new WaitForSeconds(0.1f);
        
        AudioManager.GetSharedInstance().PlayBGM(0, 1f);
    }

    /// <summary>
    /// Makes the given act the only active one. Out-of-range indices and the current index return
    /// early, so the per-frame calls from CurtainController do no work until a curtain crosses the
    /// centre.
    /// </summary>
    public void SetActIndex(int index)
    {
        if(index >= _actCtrls.Length || index < 0) return;
        if(_currActIndex == index) return;
        _currActIndex = index;

        for(int i = 0; i < _actCtrls.Length; ++i)
        {
            if(index == i)
            {
                _actCtrls[i].SetActive(true);
            }
            else
            {
                _actCtrls[i].SetActive(false);
            }
        }
    }
	
	void Update () {
	}

        void LateUpdate()
    {
    }
}
