/*
 * Shows a coin reward and grants it. Init writes the amount from UserDataHolder into the reward
 * label, and the take button awards the coins and closes the window. The button handler is
 * attached in OnEnable and removed in OnDisable.
 */
using UnityEngine;

public class PathNotesWindow : BaseWindow
{
	[SerializeField]
	private TextMeshController _header;

	[SerializeField]
	private TextMeshController _message;

	[SerializeField]
	private TextMeshController _takeText;

	[SerializeField]
	private TextMeshController _rewardText;

	[SerializeField]
	private tk2dUIItem _takeButton;

	[SerializeField]
	private GameObject[] _windowTexts;

	public void Start()
	{
		foreach (GameObject text in _windowTexts)
		{
			text.GetComponent<TextMeshController>().ChangeFontOfText();
		}
	}

	private void OnEnable()
	{
		_takeButton.OnClickUIItem += OnCloseButtonPressed;
	}

	private void OnDisable()
	{
		_takeButton.OnClickUIItem -= OnCloseButtonPressed;
	}

	public void Init()
	{
		int pathNotesCoins = UserDataHolder.GetPathNotesCoins();
		_rewardText.Text = pathNotesCoins.ToString();
		_rewardText.Commit();
	}

	private void OnCloseButtonPressed(tk2dUIItem obj)
	{
		// Coins are awarded before the window closes.
		UserDataHolder.AwardPathNotesCoins();
		OnWindowClose();
	}
}
