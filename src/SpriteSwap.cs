/*
 * Holds sprite references in Unity-serialized public fields, with no methods, so any code holding
 * this component can read or replace them.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteSwap : MonoBehaviour
{
	/// <summary>
	/// Each of the five block colours gets a sprite array, and no length is fixed in code, so array
	/// sizes are whatever the Inspector assigns.
	/// </summary>
	public Sprite[] blueSprite;
	public Sprite[] yellowSprite;
	public Sprite[] greenSprite;
	public Sprite[] pinkSprite;
	public Sprite[] redSprite;
	public Sprite emptySprite;
	public Sprite cloudSprite;
	public Sprite darkCloudSprite;
	public Sprite[] fenceSprite;
	public Sprite cartSprite;
	public Sprite stoneSprite;
	public Sprite mistSprite;
	public Sprite nightEmptySprite;
	public Sprite bubbleSprite;
	public Sprite nightDarkCloudSprite;
	public Sprite eagleMissionSprite;
	public Sprite birdMissionSprite;
	public Sprite bubbleMissionSprite;
	public Sprite darkCloudMakerMissionSprite;
	public Sprite[] nightSkySprite;
	public Sprite[] packThemeSprite;
	public Sprite[] itemSprite;
	public Sprite[] mainMissionSprite;
	public Sprite[] pagecontrolSprite;
	public Sprite[] numberSprite;
	public Sprite addFiveMovesSprite;
	public Sprite[] stageButtonStarSprite;
	public Sprite[] stageButtonSprite;
	public Sprite[] ingameGaugeStarSprite;
	public Sprite[] ingameResultStarSprite;
}
