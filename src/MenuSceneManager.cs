/*
 * Holds static layout constants for the stage menu: stages per chapter, stages per row, button
 * size and spacing.
 */
using UnityEngine;
using UnityEngine.Purchasing;

// A chapter has 80 stages

public class MenuSceneManager : MonoBehaviour
{
	public static int[] _chapterStageCount = new int[]{ 80, 80, 80 };
	public static int _rowStageCount = 5;
	public static Vector2 _buttonSize = new Vector2(126, 126);
	public static Vector2 _bording = new Vector2(15, 15);
}
