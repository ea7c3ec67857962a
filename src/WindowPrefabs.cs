using System.Reflection;
using UnityEngine;

/// <summary>
/// What a window's prefab holds beyond the placeholders that the engine gives its serialized
/// fields: the text objects of its text lists, the children that the code finds by name, the
/// components it gets from a plain GameObject field, and the values of its serialized value arrays.
/// WindowsController applies it to each window as it is created, before its OnEnable.
/// </summary>
public static class WindowPrefabs
{
	private const int LANGUAGE_BUTTON_SIZE = 80;

	public static void Complete(BaseWindow window)
	{
		AddTextsToTextLists(window);

		LevelStartWindow levelStart = window as LevelStartWindow;
		if (levelStart != null)
		{
			for (int i = 0; i < levelStart.taskSpritesGO.Length; i++)
			{
				Require<tk2dSprite>(levelStart.taskSpritesGO[i]);
				Child(levelStart.taskSpritesGO[i], "target" + (i + 1) + "Checked");
			}
			Require<tk2dSprite>(Child(levelStart.FBbutton2.gameObject, "Sprite"));
		}

		BaseLevelWindow levelWindow = window as BaseLevelWindow;
		if (levelWindow != null)
		{
			foreach (tk2dSprite star in levelWindow.Stars)
			{
				star.SetSprite("star");
			}
			AddFlowerEventPanel(levelWindow);
		}

		if (window is ActionFarmersMarketWindow || window is ActionParentsDayWindow || window.GetComponent<EllaVexChampion>() != null)
		{
			// These have no code of their own (the champion list is carried by a plain window):
			// the prefab's close button sends the close to the window.
			tk2dUIItem closeButton = Require<tk2dUIItem>(Child(window.gameObject, "CloseButton"));
			closeButton.OnClick += () => AppController.GetInstance().WindowsController.CloseWindow(window);
		}

		EveryDayGiftWindow giftWindow = window as EveryDayGiftWindow;
		if (giftWindow != null)
		{
			// A node for each of the seven days of the gift cycle.
			foreach (EveryDayGiftNode placeholder in giftWindow.Nodes)
			{
				Object.DestroyImmediate(placeholder.gameObject);
			}
			giftWindow.Nodes = new EveryDayGiftNode[7];
			for (int i = 0; i < giftWindow.Nodes.Length; i++)
			{
				giftWindow.Nodes[i] = Child(window.gameObject, "Day" + (i + 1)).AddComponent<EveryDayGiftNode>();
			}
		}

		LanguageSelectWindow languageSelect = window as LanguageSelectWindow;
		if (languageSelect != null)
		{
			languageSelect.buttons = LanguageButtons(languageSelect.buttons, languageSelect.transform);
		}

		MultiLanguageSelectWindow multiLanguageSelect = window as MultiLanguageSelectWindow;
		if (multiLanguageSelect != null)
		{
			multiLanguageSelect.buttonSize = LANGUAGE_BUTTON_SIZE;
			multiLanguageSelect.buttons = LanguageButtons(multiLanguageSelect.buttons, multiLanguageSelect.containerToScroll.transform);
			// The list shows four buttons at a time and scrolls through the rest.
			multiLanguageSelect.scrolableArea.ContentLength = LANGUAGE_BUTTON_SIZE * multiLanguageSelect.buttons.Length;
			multiLanguageSelect.scrolableArea.VisibleAreaLength = LANGUAGE_BUTTON_SIZE * 4;
		}

		LanguageSelectionWindow languageSelection = window as LanguageSelectionWindow;
		if (languageSelection != null)
		{
			// Its RU and EN buttons carry their own labels; the prefab lists no other text.
			GUILocalizedText[] labels = (GUILocalizedText[])GetField(languageSelection, "_localizedTexts");
			foreach (GUILocalizedText label in labels)
			{
				Object.DestroyImmediate(label.gameObject);
			}
			SetField(languageSelection, "_localizedTexts", new GUILocalizedText[0]);
		}

		BuyBonusWindow buyBonus = window as BuyBonusWindow;
		if (buyBonus != null)
		{
			// The three bundles, each with its own button named after it.
			for (int i = 0; i < buyBonus.Packages.Length; i++)
			{
				buyBonus.Packages[i].Type = BonusPackageType.Package1 + i;
				((tk2dUIItem)GetField(buyBonus.Packages[i], "_mainButton")).gameObject.name = buyBonus.Packages[i].Type.ToString();
			}
		}

		BuyLivesWindow buyLives = window as BuyLivesWindow;
		if (buyLives != null)
		{
			// The buy button's own item carries its name.
			((tk2dUIItem)GetField(buyLives.BuyButton, "_button")).gameObject.name = "BuyButton";
		}

		AdWindowController adWindow = window as AdWindowController;
		if (adWindow != null)
		{
			Require<GUILocalizedText>(adWindow.headerText.gameObject);
			Require<tk2dSprite>(adWindow.rewardImage);
		}

		AuthSucessWindow authSucessWindow = window as AuthSucessWindow;
		if (authSucessWindow != null)
		{
			// The message's place without and with the first-login reward.
			SetField(authSucessWindow, "_mainMessagePosition", new[] { new Vector3(0f, 0f, -1f), new Vector3(0f, 40f, -1f) });
		}

		FlowerEvent.FlowerEventRewardWindow flowerRewardWindow = window as FlowerEvent.FlowerEventRewardWindow;
		if (flowerRewardWindow != null)
		{
			// Where the rewards fly to, for two, three and four rewards in a row.
			flowerRewardWindow.endPoints = new[]
			{
				new Vector3(-100f, -150f, -1f), new Vector3(100f, -150f, -1f),
				new Vector3(-200f, -150f, -1f), new Vector3(0f, -150f, -1f), new Vector3(200f, -150f, -1f),
				new Vector3(-300f, -150f, -1f), new Vector3(-100f, -150f, -1f), new Vector3(100f, -150f, -1f), new Vector3(300f, -150f, -1f),
			};
			flowerRewardWindow.maxHeight = new[] { 150f, 150f, 150f, 180f, 150f, 150f, 180f, 180f, 150f };
			// As many reward nodes as the event's largest checkpoint has rewards.
			System.Array.Resize(ref flowerRewardWindow.rewardNodes, System.Linq.Enumerable.Max(FlowerEvent.FlowerEventController.Instance.GetCheckpointsInfo(), c => c.rewards.Count));
			for (int i = 0; i < flowerRewardWindow.rewardNodes.Length; i++)
			{
				if (flowerRewardWindow.rewardNodes[i] == null)
				{
					flowerRewardWindow.rewardNodes[i] = Require<FlowerEvent.FlowerEventRewardNode>(Child(window.gameObject, "rewardNodes[" + i + "]"));
				}
			}
			flowerRewardWindow.delay = 0.5f;
			flowerRewardWindow.animationDuration = 1f;
			flowerRewardWindow.upMoveDuration = 0.4f;
			// The take button shows once the chest has given out the rewards.
			flowerRewardWindow.getRewardButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The language list: a button for each language, in the order of the list in
	/// MultiLanguageSelectWindow, each named after its language and carrying it.
	/// </summary>
	private static tk2dUIItem[] LanguageButtons(tk2dUIItem[] placeholders, Transform parent)
	{
		foreach (tk2dUIItem placeholder in placeholders)
		{
			Object.DestroyImmediate(placeholder.gameObject);
		}
		LangType[] languages = { LangType.RU, LangType.EN, LangType.ES, LangType.AR, LangType.JA, LangType.KR, LangType.DE, LangType.FR, LangType.IT, LangType.PT, LangType.TR };
		tk2dUIItem[] buttons = new tk2dUIItem[languages.Length];
		for (int i = 0; i < languages.Length; i++)
		{
			GameObject button = new GameObject(languages[i].ToString());
			button.transform.parent = parent;
			button.transform.localPosition = new Vector3(0f, -LANGUAGE_BUTTON_SIZE * i, 0f);
			button.AddComponent<LanguageButton>().language = languages[i];
			buttons[i] = button.AddComponent<tk2dUIItem>();
		}
		return buttons;
	}

	/// <summary>
	/// Every GameObject array named ...Texts (windowTexts, TaskTexts, GetButtonTexts) lists text
	/// objects, each with its TextMeshController.
	/// </summary>
	private static void AddTextsToTextLists(BaseWindow window)
	{
		for (System.Type type = window.GetType(); type != typeof(BaseWindow); type = type.BaseType)
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (field.FieldType != typeof(GameObject[]) || !field.Name.EndsWith("Texts"))
				{
					continue;
				}
				GameObject[] texts = (GameObject[])field.GetValue(window);
				if (texts == null)
				{
					continue;
				}
				foreach (GameObject text in texts)
				{
					if (text != null)
					{
						Require<TextMeshController>(text).TryFindTextMesh();
					}
				}
			}
		}
	}

	/// <summary>
	/// The level windows carry the flower event's panel, which knows its window. The field is set
	/// before the panel's Awake, as the prefab's reference would be.
	/// </summary>
	private static void AddFlowerEventPanel(BaseLevelWindow window)
	{
		GameObject panel = new GameObject("FlowerEventGUIController");
		panel.SetActive(false);
		panel.transform.parent = window.transform;
		panel.transform.localPosition = Vector3.zero;
		FlowerEvent.FlowerEventGUIController gui = panel.AddComponent<FlowerEvent.FlowerEventGUIController>();
		SetField(gui, "_levelWindow", window);
		panel.SetActive(true);
	}

	private static T Require<T>(GameObject go) where T : Component
	{
		T component = go.GetComponent<T>();
		return component != null ? component : go.AddComponent<T>();
	}

	private static GameObject Child(GameObject parent, string name)
	{
		Transform child = parent.transform.Find(name);
		if (child != null)
		{
			return child.gameObject;
		}
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	private static object GetField(object target, string name)
	{
		return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
	}

	private static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
	}
}
