/*
 * Puts a localized string into the Text on the same object. The string comes either from the
 * inspector's _localizationId at Start or from an ID passed in later.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextLocalizationController : MonoBehaviour {
	private Text _text;
	public string _localizationId;

	#region Unity Life-Cycle
	// Use this for initialization
	void Start ()
	{
		// If a setter ran before Start, _text is already set and this is skipped, so the inspector
		// ID does not overwrite text set from code.
		if( _text == null )
		{
			_text = GetComponent<Text>();
			LocalizationManager.GetSharedInstance().SetLabelLocalization(_localizationId, false, ref _text);
		}
	}
	#endregion

	#region Public Methods
	public void SetLocalizationString(string stringId){
		if( _text == null )
		{
			_text = GetComponent<Text>();
		}

		_localizationId = stringId;

		LocalizationManager.GetSharedInstance().SetLabelLocalization(stringId, false, ref _text);
	}

	public void SetLocalizationStringWithReplace(string stringId, string oldValue, string newValue){
		if( _text == null )
		{
			_text = GetComponent<Text>();
		}

		_localizationId = stringId;

		LocalizationManager.GetSharedInstance().SetLabelLocalizationWithReplace(stringId, false, ref _text, oldValue, newValue);
	}
	#endregion
}
