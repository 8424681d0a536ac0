// The host's scene table: what each scene the game loads holds in place of the Unity scene file.
// Only the root objects that carry the project's scene components, the inspector fields they
// need, and the few placeholder states the code relies on; everything else the code looks up is
// a blank placeholder that the engine stand-in makes on first use. Art is blank.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The project's scene-held components that GetComponent adds on a placeholder.</summary>
	public static readonly HashSet<Type> PlaceholderComponents = new HashSet<Type> {
		typeof(TextLocalizationController), typeof(StagePageUIController),
		typeof(SnapScrollRectController), typeof(StageButtonController)
	};

	static readonly Dictionary<string, Action> _table = new Dictionary<string, Action> {
		{ "CIScene", BuildStartUp },
		{ "NewMenuScene", BuildMenu },
		{ "GameScene", BuildGame },
		{ "EditerScene", BuildEditor },
	};

	static partial void BuildGameScene();
	static partial void BuildEditorScene();

	static void BuildGame() { BuildGameScene(); }
	static void BuildEditor() { BuildEditorScene(); }

	/// <summary>Builds the named scene; the engine runs its Awakes once it is all built.</summary>
	public static void Build(string name)
	{
		_table[name]();
	}

	static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.isPlaceholder = true;
		return go;
	}

	/// <summary>The object at PATH under PARENT; the stand-in makes it (blank, active) where
	/// missing.</summary>
	static GameObject Child(GameObject parent, string path)
	{
		return parent.transform.Find(path).gameObject;
	}

	/// <summary>Fills every sprite field of a SpriteSwap with blank sprites named after the field,
	/// arrays long enough for every index the code uses (the combo digit reaches past 10).</summary>
	static SpriteSwap Sprites(GameObject go)
	{
		SpriteSwap swap = go.AddComponent<SpriteSwap>();
		foreach (FieldInfo field in typeof(SpriteSwap).GetFields())
		{
			if (field.FieldType == typeof(Sprite))
				field.SetValue(swap, Blank(field.Name));
			else
			{
				Sprite[] sprites = new Sprite[20];
				for (int i = 0; i < sprites.Length; i++)
					sprites[i] = Blank(field.Name + i);
				field.SetValue(swap, sprites);
			}
		}
		return swap;
	}

	static Sprite Blank(string name)
	{
		Sprite sprite = new Sprite();
		sprite.name = name;
		return sprite;
	}

	static void OffScreen(GameObject go)
	{
		((RectTransform)go.transform).anchoredPosition = new Vector2(5000f, 0f);
	}

	/// <summary>The start-up scene; its Korean terms popup's agree checks start unticked, and the
	/// quit popup waits hidden.</summary>
	static void BuildStartUp()
	{
		Root("CIScene").AddComponent<CIScene>();
		GameObject terms = Root("Terms_KOREAN");
		foreach (string part in new[] { "PrivacyPolicy", "Terms of Service" })
			Child(terms, "Popup/" + part + "/Button_Agree/Image_Check").AddComponent<Image>().enabled = false;
		Child(Root("PopupUI"), "Popup_OK").SetActive(false);
	}

	static void BuildMenu()
	{
		GameObject menu = Root("MenuSceneUI");
		menu.AddComponent<MenuSceneUIController>();
		GameObject stageUI = Child(menu, "StageUIAnchor");
		stageUI.AddComponent<StageUIController>();
		Sprites(stageUI);
		GameObject page = Child(stageUI, "ScrollViewAnchor/StageSelectScrollView");
		ScrollRect scroll = page.AddComponent<ScrollRect>();
		scroll.viewport = (RectTransform)Child(page, "Viewport").transform;
		scroll.viewport.sizeDelta = new Vector2(800f, 1000f);
		scroll.content = (RectTransform)Child(page, "Viewport/Content").transform;
		page.AddComponent<StagePageUIController>();
		page.AddComponent<SnapScrollRectController>();
		Sprites(Child(menu, "PackUI/Theme_Artwork_0"));
		OffScreen(Child(Root("LoadingUI"), "LoadingImage"));

		GameObject popups = Root("PopupUI");
		foreach (string name in new[] { "ShopUI", "Popup_OK", "SettingUI", "Setting_Apple_UI", "Terms_ENGLISH_CHECK",
			"Terms_KOREAN_CHECK", "HelpUI", "NoticeUI", "Setting_Launguage" })
			Child(popups, name);
		// The help and terms check popups scroll their text back to the top.
		foreach (string path in new[] { "HelpUI/Popup/Scroll View", "Terms_ENGLISH_CHECK/Popup/PrivacyPolicy/Scroll View",
			"Terms_KOREAN_CHECK/Popup/PrivacyPolicy/Scroll View_PrivacyPolicy", "Terms_KOREAN_CHECK/Popup/Terms of Service/Scroll View_Terms of Service" })
			Child(popups, path).AddComponent<ScrollRect>().content = (RectTransform)Child(popups, path + "/Viewport/Content").transform;

		// Three acts follow the pages: each curtain's ActCenter crosses the middle of the screen
		// halfway between two pages, as the stage anchor scrolls.
		GameObject background = Root("MenuBackground");
		MenuBackgroundController backgroundController = background.AddComponent<MenuBackgroundController>();
		float pageWidth = StagePageWidth();
		backgroundController._actCtrls = new GameObject[3];
		backgroundController._curtainCtrls = new CurtainController[2];
		for (int i = 0; i < 3; i++)
		{
			GameObject act = Child(background, "Act" + i);
			Child(act, "Layer0");
			act.AddComponent<ActController>();
			backgroundController._actCtrls[i] = act;
			if (i == 0)
				continue;
			GameObject curtain = Child(background, "Curtain" + i);
			Child(curtain, "ActCenter").transform.localPosition = new Vector3(pageWidth * (i - 0.5f), 0f, 0f);
			CurtainController curtainController = curtain.AddComponent<CurtainController>();
			curtainController._actIndex = i;
			curtainController._moveAmount = 100f;
			curtainController._stageAnchor = (RectTransform)Child(stageUI, "ScrollViewAnchor").transform;
			backgroundController._curtainCtrls[i - 1] = curtainController;
			BackgroundLayerController layer = Child(act, "Layer0").AddComponent<BackgroundLayerController>();
			layer._actIndex = i;
			layer._moveAmount = 0.5f;
			layer._actCenterTransform = Child(curtain, "ActCenter").transform;
		}
	}

	/// <summary>The page width StageUIController works out from the Canvas's reference resolution
	/// and the screen.</summary>
	static float StagePageWidth()
	{
		Vector2 reference = new CanvasScaler().referenceResolution;
		return reference.x * (1f * Screen.width / Screen.height) / (reference.x / reference.y) * 1.5f;
	}
}
