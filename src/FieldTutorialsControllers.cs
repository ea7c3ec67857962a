/*
 * Decides at level start whether the level has a field tutorial, shows its steps, and advances
 * them as the game reports swaps, finished steps and bonus use. Init builds a table of readable
 * level numbers and tutorial types, picks the matching FieldTutorial, scales it to the screen and
 * makes the field hint the first step's cells. Later calls hide the current step when a move or
 * bonus starts and show the next one afterwards, until a step reports the end and a closing
 * message shows for two seconds. The same table decides whether a tutorial counts as passed, which
 * also gates bonus use.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Управляет ивентом Tutorial при старте уровня
/// </summary>
public class FieldTutorialsContoller : MonoBehaviour
{
	#region public
	public GameObject TaskZone;
	public Transform TutorialMasksParent;
	public GameObject YourselfGroup;
	public TextMeshController YourselfText;
	public GameObject[] BonusSelectMask;
	public TextMeshController[] BonusSelectText;
	public BonusesController BonusesController;
	#endregion
	#region private
	/// <summary>
	/// Stays null when the level has no tutorial; the step methods below use it only while
	/// _isTutorialComplete is false, and that flag starts true.
	/// </summary>
	private FieldTutorial _currentTutorial;
	/// <summary>
	/// Null until Init runs, so IsTutorialPassed and IsCanUseBonus need Init first.
	/// </summary>
	private TutorialLevelData[] _fieldTutorialData;
	public FieldTutorial[] Tutorials;
	#endregion
	#region serialize
	[SerializeField]
	private FieldController _fc;
	#endregion

	private int _season;
	private int _level;
	/// <summary>
	/// True only when a tutorial's first step did not already end, unlike _isTutorialComplete,
	/// which flips as soon as a tutorial is found.
	/// </summary>
	private bool _isTutorialExists;
	private bool _isTutorialComplete = true;
	private int _bonusTutorialType = -1;

	public TutorialInitResult Init(float fieldScale, int season, int level)
	{
		_season = season;
		_level = level;

		FieldTutorialType currentTutorialType = FieldTutorialType.None;

		TutorialInitResult result = new TutorialInitResult();

#region Tutorial data
		// Each entry takes a one-based readable level number; TutorialLevelData splits it into
		// season and level, twenty levels per season.
		_fieldTutorialData = new TutorialLevelData[]
		{
			new TutorialLevelData(1, FieldTutorialType.ThreeInLine),
			new TutorialLevelData(2, FieldTutorialType.FourInLine),
			new TutorialLevelData(3, FieldTutorialType.BreakStoneBlock),
			new TutorialLevelData(4, FieldTutorialType.Cross),
			new TutorialLevelData(5, FieldTutorialType.FiveInLine),
			new TutorialLevelData(7, FieldTutorialType.Mixer),
			new TutorialLevelData(9, FieldTutorialType.UpperLock),
			new TutorialLevelData(12, FieldTutorialType.BonusSingle),
			new TutorialLevelData(21, FieldTutorialType.Down),
			new TutorialLevelData(23, FieldTutorialType.BonusLine),
			new TutorialLevelData(28, FieldTutorialType.Acorn),
			new TutorialLevelData(41, FieldTutorialType.Crop),
			new TutorialLevelData(51, FieldTutorialType.Сreek),
			new TutorialLevelData(61, FieldTutorialType.Bush),
			new TutorialLevelData(81, FieldTutorialType.Rabbits),
			new TutorialLevelData(101, FieldTutorialType.Explosive),
			new TutorialLevelData(121, FieldTutorialType.TileBreaker2),
			new TutorialLevelData(141, FieldTutorialType.CabbageButterfly2),
			new TutorialLevelData(181, FieldTutorialType.Spread),
			new TutorialLevelData(501, FieldTutorialType.Locust),
			new TutorialLevelData(561, FieldTutorialType.TileBreaker),
			new TutorialLevelData(681, FieldTutorialType.Spider),
			new TutorialLevelData(686, FieldTutorialType.Spider2),
			new TutorialLevelData(1001, FieldTutorialType.Mole),
			new TutorialLevelData(1081, FieldTutorialType.Root),
			new TutorialLevelData(1181, FieldTutorialType.Gun),
			new TutorialLevelData(1261, FieldTutorialType.Rock),
			new TutorialLevelData(1421, FieldTutorialType.CabbageButterfly),
			new TutorialLevelData(1681, FieldTutorialType.Snail),
			new TutorialLevelData(1841, FieldTutorialType.Crow),
			new TutorialLevelData(1921, FieldTutorialType.Sheep),
			new TutorialLevelData(2041, FieldTutorialType.Bee),
			new TutorialLevelData(2241, FieldTutorialType.Stone),
			new TutorialLevelData(3041, FieldTutorialType.Crop2),
		};
#endregion

		// Tutorials that need the task zone pushed forward in z while they run.
		List<FieldTutorialType> moveUpTasks = new List<FieldTutorialType>()
		{
			FieldTutorialType.Snail,
		};

		// Only the first matching entry is used; a level with none keeps the type None and shows
		// nothing.
		TutorialLevelData currentTutorialData = _fieldTutorialData.FirstOrDefault(t => t.IsHaveTutorial(season, level));

		if (currentTutorialData != null)
		{
			currentTutorialType = currentTutorialData.GetTutorialType();
		}

		if (currentTutorialType != FieldTutorialType.None)
		{
			if (moveUpTasks.Contains(currentTutorialType))
			{
				TaskZone.transform.localPosition = new Vector3(TaskZone.transform.localPosition.x,
												TaskZone.transform.localPosition.y,
												-40);
			}

			_isTutorialComplete = false;

			_currentTutorial = Tutorials.FirstOrDefault(t => t.Type == currentTutorialType);

			// Shows the first step now; its result decides below whether the tutorial actually
			// runs.
			ShowTutorialResult showTutorialStateResult = _currentTutorial.ShowNextStep();

			// Рассчитываем, насколько маска соответствующего туториала не должна вылезать за игровое поле
			// Если не поместится, будем уменьшать
			float displayRatio = (float)Screen.width / (float)Screen.height;
			// Example: a 4:3 screen gives 1.333 / 1.5, so the mask is scaled to about 0.89; wider
			// screens keep their scale.
			float targetRatio = 1.5f;
			if (displayRatio < targetRatio)
			{
				_currentTutorial.SetScale(displayRatio / targetRatio);
			}

			// A tutorial whose first step already ends leaves Exist false and sends no hints.
			if (!showTutorialStateResult.TutorialEnds) {
				if (IsBonusTutoral(_currentTutorial.Type))
				{
					BonusesController.StartTutorialMode();
				}
				result.Exist = _isTutorialExists = true;
				_fc.ForceHintItems(showTutorialStateResult.HintCoords);
			}
		}

		return result;
	}

	/// <summary>
	/// Hides the current step after a swap; a later ReportStepFinished call advances to the next
	/// one.
	/// </summary>
	public void ReportSwapEnded()
	{
		if (!_isTutorialComplete)
		{
			_currentTutorial.HideCurrentStep();
		}
	}

	/// <summary>
	/// Advances the tutorial; on the last step it restores the task zone depth set for move-up
	/// tutorials, shows the closing message and marks the tutorial complete, otherwise it hints the
	/// next step's cells.
	/// </summary>
	public void ReportStepFinished()
	{
		if (!_isTutorialComplete)
		{
			ShowTutorialResult showTutorialResult = _currentTutorial.ShowNextStep();
			
            if (showTutorialResult.TutorialEnds)
			{
				TaskZone.transform.localPosition = new Vector3(TaskZone.transform.localPosition.x,
												TaskZone.transform.localPosition.y,
												-1);
				YourselfGroup.SetActive(true);
				YourselfText.Text = LangManager.GetText(_currentTutorial.PostMessage);
				YourselfText.Commit();
				StartCoroutine(WaitAndHideYourselfGroup());
				_isTutorialComplete = true;
			}
			else
			{
				_fc.ForceHintItems(showTutorialResult.HintCoords);
			}
		}
	}

	private IEnumerator WaitAndHideYourselfGroup()
	{
		yield return new WaitForSeconds(2.0f);
		YourselfGroup.SetActive(false);
	}

	/// <summary>
	/// Only bonus tutorials advance on bonus selection; their end path leaves the task zone depth
	/// as it is.
	/// </summary>
	public void OnBonusSelected()
	{
		if (!_isTutorialComplete && IsBonusTutoral(_currentTutorial.Type))
		{
			ShowTutorialResult showTutorialResult = _currentTutorial.ShowNextStep();

			if (showTutorialResult.TutorialEnds)
			{
				YourselfGroup.SetActive(true);
				YourselfText.Text = LangManager.GetText(_currentTutorial.PostMessage);
				YourselfText.Commit();
				StartCoroutine(WaitAndHideYourselfGroup());
				_isTutorialComplete = true;
			}
			else
			{
				_fc.ForceHintItems(showTutorialResult.HintCoords);
			}
		}
	}

	public void OnBonusUseEnded()
	{
		if (!_isTutorialComplete && IsBonusTutoral(_currentTutorial.Type))
		{
			ShowTutorialResult showTutorialResult = _currentTutorial.ShowNextStep();

			if (showTutorialResult.TutorialEnds)
			{
				YourselfGroup.SetActive(true);
				YourselfText.Text = LangManager.GetText(_currentTutorial.PostMessage);
				YourselfText.Commit();
				StartCoroutine(WaitAndHideYourselfGroup());
				_isTutorialComplete = true;
			}
			else
			{
				_fc.ForceHintItems(showTutorialResult.HintCoords);
			}
		}
	}

	public void OnBonuseUseStarted()
	{
		if (!_isTutorialComplete)
		{
			_currentTutorial.HideCurrentStep();
		}
	}

	private bool IsBonusTutoral(FieldTutorialType type)
	{
		return type == FieldTutorialType.BonusSingle || type == FieldTutorialType.BonusLine || type == FieldTutorialType.Mixer;
	}

	public bool IsTutorialComplete()
	{
		return _isTutorialComplete;
	}

	public bool GetTutorialExists() { return _isTutorialExists; }

	/// <summary>
	/// Only single tile, vertical line and mixer bonuses map to a tutorial; any other type returns
	/// false. Exclusive mode lets the bonus be used on the tutorial's own level, e.g. single tile
	/// on readable level 12.
	/// </summary>
	public bool IsCanUseBonus(BonusTypes type)
	{
		FieldTutorialType fieldTutorialType = FieldTutorialType.None;
		switch (type)
		{
			case BonusTypes.SingleTile:
				fieldTutorialType = FieldTutorialType.BonusSingle;
				break;

			case BonusTypes.LineVertical:
				fieldTutorialType = FieldTutorialType.BonusLine;
				break;

			case BonusTypes.Mixer:
				fieldTutorialType = FieldTutorialType.Mixer;
				break;
		}
		
		if (fieldTutorialType != FieldTutorialType.None && IsTutorialPassed(fieldTutorialType, _season, _level, true))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// A type absent from the table counts as passed.
	/// </summary>
	public bool IsTutorialPassed(FieldTutorialType tutorialType, int season, int level, bool exclusive = false)
	{
		TutorialLevelData tutorialData = _fieldTutorialData.FirstOrDefault(t => t.GetTutorialType() == tutorialType);

		if (tutorialData == null)
		{
			return true;
		}

		return tutorialData.IsPassed(season, level, exclusive);
	}

}

public class TutorialInitResult
{
	public List<ItemCoords> Coords;
	public bool Exist;
}

/// <summary>
/// Holds one tutorial's zero-based season and its level within that season.
/// </summary>
public class TutorialLevelData
{
	private int _season;
	private int _level;
	private FieldTutorialType _type;

	/// <summary>
	/// Example: 141 gives season 140 / 20 = 7 and level 140 % 20 = 0; 686 gives season 34, level 5.
	/// </summary>
	public TutorialLevelData(int readableLevelNumber, FieldTutorialType type)
	{
		_season = (readableLevelNumber - 1) / 20;
		_level = (readableLevelNumber - 1) % 20;
		_type = type;
	}

	public bool IsHaveTutorial(int season, int level)
	{
		if (_season == season && _level == level)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Compares season first, then level; exclusive also counts the tutorial's own level, e.g.
	/// level 11 of season 0 passes for readable level 12 only when exclusive.
	/// </summary>
	public bool IsPassed(int season, int level, bool exclusive = false)
	{
		if (season > _season)
		{
			return true;
		}
		else if (season < _season)
		{
			return false;
		}

		return exclusive ? (level >= _level) : (level > _level);
	}

	public FieldTutorialType GetTutorialType()
	{
		return _type;
	}

}
