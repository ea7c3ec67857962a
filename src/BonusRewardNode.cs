/*
 * Shows a panel of bonus rewards. Each icon slot gets the sprite of the reward at the same index,
 * and the rewards' localized texts are joined with commas into one label; Hide only deactivates
 * the panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BonusRewardNode : MonoBehaviour
{
	[SerializeField] private tk2dSprite[] _icon;
	[SerializeField] private TextMeshController _finalTextMesh;

	public void Show(List<BonusRewardData> rewards)
	{
		var winString = string.Empty;
		gameObject.SetActive(true);
		for (int icon = 0; icon < _icon.Length; icon++)
		{
			// Rewards beyond the icon count are neither shown nor listed in the text; slots beyond
			// the reward count keep their current sprite.
			if (icon < rewards.Count)
			{
				_icon[icon].SetSprite(GetSpriteName(rewards[icon].Type));

				if (icon == 0)
				{
					winString = string.Format(GetRewardTextPattern(rewards[icon].Type), rewards[icon].Count);
				}
				else
				{
					// Two rewards give "A, B", where each part is its pattern formatted with that
					// reward's count; an empty list leaves the label empty.
					winString = winString + ", " + string.Format(GetRewardTextPattern(rewards[icon].Type), rewards[icon].Count);
				}
			}
		}
		_finalTextMesh.Text = winString;
		_finalTextMesh.Commit();
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	string GetSpriteName(BonusTypes type)
	{
		switch (type)
		{
			case BonusTypes.SingleTile:
				return "gameview_buster_hayfork";
			case BonusTypes.LineVertical:
				return "gameview_buster_plow";
			case BonusTypes.Mixer:
				return "gameview_buster_tornado";
		}

		return string.Empty;
	}

	string GetRewardTextPattern(BonusTypes type)
	{
		var pattern = "{0}";

		switch (type)
		{
			case BonusTypes.SingleTile:
				pattern = "+" + LangManager.GetText(LangElement.avard_dialog_pitchfork);
				break;
			case BonusTypes.LineVertical:
				pattern = "+" + LangManager.GetText(LangElement.avard_dialog_plow);
				break;
			case BonusTypes.Mixer:
				pattern = "+" + LangManager.GetText(LangElement.avard_dialog_tornado);
				break;
		}

		return pattern;
	}
}
