/*
 * A lazily created singleton that survives scene loads and loads one language's strings from an
 * XML resource into a dictionary keyed by element name, picking a matching font. The chosen index
 * is saved under "LocalizationIndex" and read back in Awake, where -1 means no language has been
 * chosen yet. LoadScript must run before the setters and lookups, which otherwise find no IDs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.UI;

public class LocalizationManager : MonoBehaviour {

	private static LocalizationManager _sharedInstance;
	public int _localIndex;

	private Dictionary<string, string> _scriptDictionary = new Dictionary<string, string>();
	private Font _currFont;

	public static LocalizationManager GetSharedInstance()
	{
		if (_sharedInstance == null) {
			GameObject newGo = new GameObject ("LocalizationManager");
			// AddComponent runs Awake right away, so _localIndex is already read from PlayerPrefs
			// when this returns.
			_sharedInstance = newGo.AddComponent<LocalizationManager>();
			DontDestroyOnLoad (newGo);
		}
		return _sharedInstance;
	}

	void Awake()
	{
		Debug.Log ("LocalizationManager Awake");
		_localIndex = PlayerPrefs.GetInt ("LocalizationIndex", -1);
	}

	public int GetLocalizedTextCount()
	{
		return _scriptDictionary.Count;
	}

	public void LoadScript(int localIndex){
		// Clearing first drops any key the new language lacks, instead of keeping the old
		// language's text.
		_scriptDictionary.Clear ();

		PlayerPrefs.SetInt ("LocalizationIndex", localIndex);

		LoadLocalFont(localIndex);

		string relatedCountryCode = LocalIndexToLocalCode(localIndex);

		_localIndex = localIndex;

		// For example, index 2 loads "LocalizationXML/BAP_chi_tra"; if the resource is missing,
		// txtAsset is null and the following lines throw.
		TextAsset txtAsset = (TextAsset)Resources.Load("LocalizationXML/BAP_" + relatedCountryCode);

		XmlDocument LanguageXml = new XmlDocument();
		LanguageXml.XmlResolver = null;
		Debug.Log (txtAsset.text);
		LanguageXml.LoadXml(txtAsset.text);

		// Expects a root "text" element with a "BAP" child. Each child element's name becomes a
		// key and its inner text the value, and a repeated name overwrites the earlier one.
		XmlNode languageNode = LanguageXml.SelectSingleNode("text/"+"BAP");

		foreach( XmlNode txtNode in languageNode.ChildNodes )
		{
			_scriptDictionary[txtNode.LocalName] = txtNode.InnerText;
		}
	}

	public void LoadLocalFont(int localIndex)
	{
		// Only indices 0 and 1 have their own fonts; every other index falls back to the built-in
		// Arial.
		switch(localIndex)
		{
		case 0://ENG
			_currFont = Resources.Load<Font>("Font/RockoUltraFLF");
			break;
		case 1://KOR
			_currFont = Resources.Load<Font>("Font/BMJUA_ttf_0");
			break;
		default:
			_currFont = Resources.GetBuiltinResource<Font>("Arial.ttf");
			break;
		}
	}

	public Font GetCurrentLocalFont()
	{
		return _currFont;
	}

	/// <summary>
	/// An unknown ID only logs and leaves the text and font unchanged; isFixedFont true keeps the
	/// label's own font.
	/// </summary>
	public void SetLabelLocalization(string strId, bool isFixedFont,ref Text uiText)
	{
		if( _scriptDictionary.ContainsKey(strId) == false )
		{
			Debug.Log ("ID does not exist : " + strId + " " + uiText.name);
		}else
		{
			uiText.text = _scriptDictionary[strId];
			if( isFixedFont == false )
				uiText.font = _currFont;
		}
	}

	public void SetLabelLocalizationWithReplace(string strId, bool isFixedFont,ref Text uiText, string oldValue, string newValue)
	{
		if( _scriptDictionary.ContainsKey(strId) == false )
		{
			Debug.Log ("ID does not exist : " + strId + " " + uiText.name);
		}else
		{
			uiText.text = _scriptDictionary[strId].Replace(oldValue, newValue);
			if( isFixedFont == false )
				uiText.font = _currFont;
		}
	}

	public string GetLocalizedString(string strId)
	{
		if( _scriptDictionary.ContainsKey(strId) == false )
		{
			Debug.Log ("ID does not exist. : " + strId );
			return null;
		}

		return _scriptDictionary [strId];
	}

	/// <summary>
	/// Any index outside 0 to 13 maps to "eng", the same code as 0.
	/// </summary>
	public string LocalIndexToLocalCode(int index)
	{
		switch (index) {
		case 0:
			return "eng";              // English global        
		case 1:
			return "kor";              // Korean korean
		case 2:
			return "chi_tra";              // Chinese Traditional chinese traditional
		case 3:
			return "chi_sim";              // Chinese Simplified chinese simplified
		case 4:
			return "jap";           // Japanese japanese      
		case 5:
			return "vtm";             // Vietnames vietnameese
		case 6:
			return "prt";           // Portuguese portuguese      
		case 7:
			return "esp";           // Spanish Castilian spanish     
		case 8:
			return "rus";           // Russian russian   
		case 9:
			return "slv";           // Slovenian slovene   
		case 10:
			return "fre";            // French french    
		case 11:
			return "cze";           // Czech czech     
		case 12:
			return "kis";
		case 13:
			return "deu";              // deuchi       
		default:                    return "eng";
		}
	}
}
