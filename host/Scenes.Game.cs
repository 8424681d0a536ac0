// GameScene in the host's scene table: the objects that carry the play scene's components and
// the placeholder states its code relies on.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void BuildGameScene()
	{
		GameObject stageManager = Root("StageManager");
		stageManager.AddComponent<StageManager>();
		Sprites(stageManager);

		GameObject canvas = Root("Canvas2");
		Child(canvas, "SkillOnBg");
		Child(canvas, "BoardController");
		Child(canvas, "BoardGroup");
		Child(canvas, "BlockGroup");
		Child(canvas, "BlockGroup(TopDepth)");
		Child(canvas, "TopUI/MISSION/Mission_0");
		Child(canvas, "TopUI/MISSION/Mission_1");
		Child(canvas, "TopUI/MISSION/Mission_2");
		Child(canvas, "TopUI/MISSION/Mission_3");
		Child(canvas, "Balloon_Tastic");
		Sprites(Child(canvas, "EffectManager/Direction_COMBO/Set/Image_Num1_9"));
		// localPosition zero would mean "tutorial showing".
		OffScreen(Child(canvas, "TutorialUI"));
		OffScreen(Child(Root("LoadingUI"), "LoadingImage"));

		GameObject popups = Root("PopupUI");
		foreach (string name in new[] { "StageInfoUI", "MissionInfoUI", "LevelFailUI", "PausedUI", "ItemInfoUI",
			"LevelClearUI", "ShopUI", "LevelFailUI_2", "Popup_ReciveGift", "Popup_OK" })
			Child(popups, name);
		Sprites(Child(popups, "ItemInfoUI/Popup/Image/Image0"));
	}
}
