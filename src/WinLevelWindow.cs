using System;
using UnityEngine;

/// <summary>
/// Shown after a won level: the level, its score and stars and the friends top. Continue (or
/// close) closes it and then runs the callback with true.
/// </summary>
public class WinLevelWindow : BaseLevelWindow
{
	public tk2dUIItem ContinueButton;

	public GameObject EllaVexGroup;

	private Action<bool> _callback;

	public void Init(EndBattleResult result)
	{
		LevelEndData data = result.levelWinData;
		_season = data.Season;
		_level = data.LevelNumber;

		_headerTextMesh.Text = string.Format(LangManager.GetText(LangElement.victoryDialogTitleStart), AppController.GetInstance().GetCurrentReadableLevelNubmer());
		_headerTextMesh.Commit();
		scoreText.Text = string.Format(LangManager.GetText(LangElement.ulw_score), data.Points);
		scoreText.Commit();
		RefreshStarsGraphics(data.Stars);
		RefreshEllaVex();
	}

	public void AddCallback(Action<bool> callback)
	{
		_callback = callback;
	}

	public void HideEllaVex()
	{
		EllaVexGroup.SetActive(false);
	}

	public void ShowEllaVex()
	{
		EllaVexGroup.SetActive(true);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		ContinueButton.OnClickUIItem += OnCloseButtonPressed;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		ContinueButton.OnClickUIItem -= OnCloseButtonPressed;
	}

	protected override void OnCloseButtonPressed(tk2dUIItem obj)
	{
		OnWindowClose();
		if (_callback != null)
		{
			_callback(true);
		}
	}
}
