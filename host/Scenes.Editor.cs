// The map editor's scene (EditerScene): EditController and the mode button whose label it cycles.
// Its input fields, buttons, mission toggles, the Canvas/Boards anchor and the Prefabs/EditBoard
// cells are blank placeholders made where the code looks them up.
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	static partial void BuildEditorScene()
	{
		// The project's StreamingAssets folder, where the editor saves and MapTest reads.
		Directory.CreateDirectory(Application.streamingAssetsPath);
		Root("EditController").AddComponent<EditController>();
		Child(Root("EditerState"), "Text").AddComponent<Text>().text = "Board";
	}
}
