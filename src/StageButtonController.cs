/*
 * Holds the stage index that SetButtonState writes and clicks read.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class StageButtonController : MonoBehaviour 
{
	public int _stageIndex;
	public int _scrollColumn;

	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}
}
