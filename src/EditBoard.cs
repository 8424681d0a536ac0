/*
 * Shows a child "board" panel holding block-type and board-type text inputs, and lets the
 * EditController state choose which input is visible. Start adds a pointer-click trigger to this
 * object and caches the child references, so ChangeType and the getters and setters work only
 * after Start has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EditBoard : MonoBehaviour
{
	private GameObject board;
	private InputField _blockTypeInput;
	private InputField _boardTypeInput;
	private EventTrigger eventTrigger;

	#region Unity Life-Cycle

	// Use this for initialization
	void Start ()
	{
        // The click listener is attached at runtime, so clicks reach OnOffBoard without any
        // inspector setup.
        eventTrigger = gameObject.AddComponent<EventTrigger>();
        EventTrigger.Entry trigger = new EventTrigger.Entry();
        trigger.eventID = EventTriggerType.PointerClick;
        trigger.callback.AddListener((eventdata) => OnOffBoard());
        eventTrigger.triggers.Add(trigger);

		// These paths must match the child hierarchy; a missing child makes these lines throw.
		board = this.transform.FindChild ("board").gameObject;
		_blockTypeInput = this.transform.FindChild ("board/blockType").GetComponent<InputField> ();
		_boardTypeInput = this.transform.FindChild ("board/boardType").GetComponent<InputField> ();

		// Applies the current editor state at once, so input visibility is correct from the first
		// frame.
		ChangeType ();
	}
	#endregion

	#region Public Methods
	public void ChangeType(){
		EditController.EDITERSTATE state = EditController.GetInstance().state;
		// BoardEdit hides both inputs and each of the other two states shows exactly one; any
		// other state leaves visibility as it was.
		if( state == EditController.EDITERSTATE.BoardEdit )
		{
			_boardTypeInput.gameObject.SetActive( false );
			_blockTypeInput.gameObject.SetActive( false );
		}else if( state == EditController.EDITERSTATE.BoardTypeEdit )
		{
			_boardTypeInput.gameObject.SetActive( true );
			_blockTypeInput.gameObject.SetActive( false );
		}else if( state == EditController.EDITERSTATE.BlockTypeEdit )
		{
			_boardTypeInput.gameObject.SetActive( false );
			_blockTypeInput.gameObject.SetActive( true );
		}
	}

	private void OnOffBoard(){
        Debug.Log(gameObject.name);
		EditController.EDITERSTATE state = EditController.GetInstance().state;
		// Clicks in any state other than BoardEdit are ignored.
		if( state == EditController.EDITERSTATE.BoardEdit ){
			board.SetActive( !board.activeSelf );
		}
	}

	public string GetBlockType(){
		return _blockTypeInput.text;
	}

	public string GetBoardType(){
		return _boardTypeInput.text;
	}

	public void SetBlockType(string blockType){
		_blockTypeInput.text = blockType;
	}

	public void SetBoardType(string boardType){
		_boardTypeInput.text = boardType;
	}

	#endregion
}
