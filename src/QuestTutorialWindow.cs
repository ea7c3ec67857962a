/*
 * Runs a one-time tutorial that highlights a quest button owned by another screen. Init decides
 * whether to show the tutorial or close at once. StartWindow moves the button forward over a
 * background, lights its Glow child and subscribes to its click. The click handler undoes those
 * changes and closes the window. The tutorial is consumed in UserDataHolder when it starts, or
 * when the quest is already completed.
 */
using System;
using UnityEngine;

public class QuestTutorialWindow : BaseWindow
{
	public GameObject[] windowTexts;

	private GameObject _button;

	public GameObject background;

	private Action _callback;

	private Vector3 _startPos;

	/// <summary>
	/// Checks run in order. First it closes if a quest-tutorial or treasure window is already
	/// active. Then it consumes and closes if the quest is complete. Season 0 also needs level 8 or
	/// higher, while other seasons only need the tutorial not yet passed. Example: season 0 at
	/// level 5 closes.
	/// </summary>
	public void Init(int season, int level, GameObject button, Action callback)
	{
		_callback = callback;
		_button = button;
		foreach (GameObject text in windowTexts)
		{
			text.GetComponent<TextMeshController>().ChangeFontOfText();
		}
		ViralDataModel.ViralQuestData viralQuestData = ViralController.CheckViralQuest();
		WindowsController windowsController = AppController.GetInstance().WindowsController;
		if (windowsController.IsWindowTypeActive(WindowType.QuestTutorial) || windowsController.IsWindowTypeActive(WindowType.Treasure))
		{
			CloseWindow();
		}
		else if (viralQuestData.AlreadyCompleted)
		{
			UserDataHolder.QuestTutorialConsume();
			CloseWindow();
		}
		else if (season == 0)
		{
			if (level >= 8)
			{
				if (!UserDataHolder.QuestTutorialPassed())
				{
					StartWindow();
				}
				else
				{
					CloseWindow();
				}
			}
			else
			{
				CloseWindow();
			}
		}
		else if (!UserDataHolder.QuestTutorialPassed())
		{
			StartWindow();
		}
		else
		{
			CloseWindow();
		}
	}

	private void StartWindow()
	{
		SendTutorialData(false);
		_button.transform.Find("Glow").gameObject.SetActive(true);
		UserDataHolder.seasonTutorialSession = true;
		_startPos = _button.transform.localPosition;
		// Keeps x and y and sets the depth to -251. The original position is saved in _startPos so
		// the click handler can restore it.
		_button.transform.localPosition = new Vector3(_startPos.x, _startPos.y, -251f);
		background.SetActive(true);
		UserDataHolder.QuestTutorialConsume();
		_button.GetComponent<tk2dUIItem>().OnClickUIItem += QuestTutorialWindow_OnClickUIItem;
	}

	private void QuestTutorialWindow_OnClickUIItem(tk2dUIItem obj)
	{
		_button.transform.Find("Glow").gameObject.SetActive(false);
		_button.GetComponent<tk2dUIItem>().OnClickUIItem -= QuestTutorialWindow_OnClickUIItem;
		_button.transform.localPosition = _startPos;
		SendTutorialData(true);
		// This path calls OnWindowClose directly, so _callback runs only when Init chose
		// CloseWindow.
		OnWindowClose();
	}

	private void CloseWindow()
	{
		// Clears the tutorial-session flag, which QuestWindow reads to label its analytics as
		// tutorial.
		UserDataHolder.seasonTutorialSession = false;
		if (_callback != null)
		{
			_callback();
		}
		OnWindowClose();
	}

	private void SendTutorialData(bool finished)
	{
		AppController appController = AppController.GetInstance();
		AnalyticsEvent analyticsEvent = new AnalyticsEvent();
		analyticsEvent.event_id = "10.56";
		analyticsEvent.event_name = "tutorial app task";
		analyticsEvent.event_category = "screen view";
		analyticsEvent.event_label = ((!finished) ? "start" : "complete");
		analyticsEvent.screen = "app task";
		appController.AnalyticsSender.SendEvent(analyticsEvent);
	}
}
