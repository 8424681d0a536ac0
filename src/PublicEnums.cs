/*
 * Declares the game's shared enumerations as nested types of a MonoBehaviour with no members of
 * its own, so other code names them as PublicEnums.BLOCKTYPE and the like.
 */
using UnityEngine;

public class PublicEnums : MonoBehaviour
{
	public enum BLOCKTYPE
	{
		Empty = 0,
		Blue = 1,
		Yellow = 2,
		Green = 3,
		Pink = 4,
		Red = 5,
		Fence = 6,
		Cloud = 7,
		Box = 8,
		Rock = 9,
		Eagle = 10,
		AirBubble = 11,
		DarkCloud = 12,
		Cart = 13,
		DarkCloudMaker = 14
	}

	public enum ITEMTYPE
	{
		Empty = 0,
		RemoveOne = 1,
		HorizontalUpgrade = 2,
		VerticalPaint = 3
	}

	public enum ADTYPE
	{
		BandBannerTop = 0,
		BandBannerBottom = 1,
		RectBanner = 2,
		Interstitial = 3,
		RewareVideo = 4
	}

	/// <summary>
	/// Cloud and AirBubble share 5, Eagle and DarkCloudMaker 80, and Box and Cart 100, so a number
	/// converted back to this enum cannot tell those names apart.
	/// </summary>
	public enum COMPONENTPOINT
	{
		Cloud = 5,
		Rock = 15,
		Vautour = 40,
		Box = 100,
		Eagle = 80,
		AirBubble = 5,
		DarkCloud = 10,
		Cart = 100,
		DarkCloudMaker = 80,
		Ice = 10
	}

	public enum GIFTTYPE
	{
		RemoveOne = 0,
		HorizontalUpgrade = 1,
		VerticalPaint = 2,
		AddFiveMoves = 3
	}

	public enum SCENESTATE
	{
		MenuScene = 0,
		GameScene = 1
	}

	public enum BOARDTYPE
	{
		Basic = 0,
		Ice = 1,
		NightSky = 2,
		OilLeft = 3,
		OilRight = 4
	}

	/// <summary>
	/// Colours sit one below their BLOCKTYPE values: BLOCKTYPE.Red is 5, but 5 here is RedFish, so
	/// a cast by number between the two enums shifts the name.
	/// </summary>
	public enum MISSIONTYPE
	{
		Blue = 0,
		Yellow = 1,
		Green = 2,
		Pink = 3,
		Red = 4,
		RedFish = 5,
		PurpleFish = 6,
		Ice = 7,
		Box = 8,
		NightSky = 9,
		Cloud = 10,
		Rock = 11,
		Eagle = 12,
		AirBubble = 13,
		DarkCloud = 14,
		Cart = 15,
		DarkCloudMaker = 16
	}

	public enum GAMEMODE
	{
		BlockDown = 0,
		BlockUp = 1
	}

	public enum STAGESTATE
	{
		SetBoard = 0,
		ReadyGo = 1,
		Drawable = 2,
		CheckMatching = 3,
		Shuffle = 4,
		BonusTime = 5,
		Moveable = 6,
		End = 7
	}
}
