/*
 * Keeps a persistent stack of back-key handlers that callers push and remove. Each Escape press
 * runs the newest handler, popping it only while others remain, so the bottom handler stays and
 * answers every later press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AndroidBackButtonManager : MonoBehaviour {
	static AndroidBackButtonManager 	_sharedInstance;

	//--- Member
	List<VoidCallback>					_backButtonEventList = new List<VoidCallback>();
	public bool							_isEnabled = true;

	//--- Methods
	public static AndroidBackButtonManager GetSharedInstance() {
		// Builds a new GameObject kept across scene loads only when no instance exists; Awake also
		// stores the component, so an instance placed in a scene takes the field too.
		if(_sharedInstance == null) {
			GameObject go = new GameObject("AndroidBackButtonManager");
			_sharedInstance = go.AddComponent<AndroidBackButtonManager>();
			DontDestroyOnLoad(go);
		}
		return _sharedInstance;
	}
	void Awake() {
		AndroidBackButtonManager._sharedInstance = transform.GetComponent<AndroidBackButtonManager>();
	}
	public void SetBackButtonEvent(VoidCallback backButtonEvent) {
		this._backButtonEventList.Add(backButtonEvent);
	}
	public void RemoveBackButtonEvent(VoidCallback backButtonEvent) {
		this._backButtonEventList.Remove(backButtonEvent);
	}
	public void ClearBackButtonEvent() {
		this._backButtonEventList.Clear();
	}
	void Update() {
		if(_isEnabled) {
			if(Input.GetKeyDown(KeyCode.Escape)) {
				if(_backButtonEventList.Count > 0) {
					// With handlers [A, B], one press pops and runs B, leaving [A]; later presses
					// run A each time without removing it.
					VoidCallback voidCallback = _backButtonEventList[_backButtonEventList.Count-1];
					if(_backButtonEventList.Count > 1) {
						_backButtonEventList.RemoveAt(_backButtonEventList.Count-1);
					}
					voidCallback();
				}
			}
			else if(Input.GetKeyUp(KeyCode.T)) {
				// Releasing T logs how many handlers are stacked.
				Debug.Log(_backButtonEventList.Count);
			}
		}
	}

	public delegate void VoidCallback();
}
