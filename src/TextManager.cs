/*
 * Loads one language's text resource into a key-to-string dictionary when the first instance is
 * created, then answers lookups that return null for unknown keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TextManager : MonoBehaviour {
	static TextManager			_sharedInstance;

	const SystemLanguage		DEFAULT_LANGUAGE	= SystemLanguage.Korean;
	const string				TEXT_FILE_NAME_FORMAT = "Data/Texts/{0}";

	//--- Members
	Dictionary<string, string>	_dic = new Dictionary<string, string>();

	//--- Methods
	public static TextManager GetInstance() {
		if(_sharedInstance == null) {
			GameObject go = new GameObject("TextManger");
			_sharedInstance = go.AddComponent<TextManager>();
			_sharedInstance.Load();
			DontDestroyOnLoad(go);
		}
		return _sharedInstance;
	}
	public void Load() {
		// Starts with the Korean file path and switches only for an English system language, so a
		// French device, for example, still reads the Korean file.
		string fileName = string.Format(TEXT_FILE_NAME_FORMAT, DEFAULT_LANGUAGE);
		switch (Application.systemLanguage) {
			case SystemLanguage.English:
				fileName = string.Format(TEXT_FILE_NAME_FORMAT, SystemLanguage.English);
				break;
		}
		TextAsset texts = Resources.Load<TextAsset>(fileName);
		if(texts == null) {
			Debug.LogErrorFormat("{0} file is Not Found", fileName);
			return;
		}
		// Cleared only after the file is found, so a failed reload keeps the previous texts.
		_dic.Clear();
		string[] splitStrArr = texts.text.Split('\n');
		string[] splitStr = {"\t||\t"};
		for(int i = 0; i < splitStrArr.Length; i++) {
			if(string.IsNullOrEmpty(splitStrArr[i])) continue;
			// Each line holds a key, then tab, two pipes, tab, then the value; lines with fewer
			// than two parts are skipped, a written backslash-n becomes a real newline, and for a
			// duplicate key the first line wins.
			string[] arr = splitStrArr[i].Split(splitStr, StringSplitOptions.None);
			if(arr.Length < 2) continue;
			string key = arr[0];
			string value = arr[1].Replace("\\n", "\n");
			if(_dic.ContainsKey(key) == false) {
				_dic.Add(key, value);
			}
		}
	} //end Load()
	public string GetText(string key) {
		if(_dic.ContainsKey(key)) {
			return _dic[key];
		}
		return null;
	}
	public string GetTutorialText(int stage, int index) {
		// Stage 3, index 0 builds the key TUTORIAL_3_0.
		string key = "TUTORIAL_"+stage+"_"+index;
		if(_dic.ContainsKey(key)) {
			return _dic[key];
		}
		return null;
	}
}
