/*
 * Puts the top three persons on three podium columns. After base setup and sorting by the type's
 * own comparison, first place goes to the middle column, second to column 2 and third to column 0,
 * and then the columns rise in turn.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EllaVexChampion : EllaVexController
{
	[SerializeField] private ChampionColumn[] _columns;
	public EllaVexPersonData[] _personsArray;

	public override void Init(EllaVexPersonData player, EllaVexPersonData[] others = null, bool callFromChampionList = false)
	{
		base.Init(player, others, true);
		_personsArray = _persons.ToArray();
		System.Array.Sort(_personsArray);

		RefreshGraphics();
		LoadAvatars();
		StartCoroutine(StartAnimations());
	}

	protected override void RefreshGraphics()
	{
		_columns[1].Initialize(_personsArray[0]);
		if (_personsArray.Length > 1)
		{
			_columns[2].Initialize(_personsArray[1]);
		}
		if (_personsArray.Length > 2)
		{
			_columns[0].Initialize(_personsArray[2]);
		}
	}

	IEnumerator StartAnimations()
	{
		// Waits one frame, then starts third, second and first place half a second apart.
		yield return null;
		_columns[0].StartAnimation();
		yield return new WaitForSeconds(0.5f);
		_columns[2].StartAnimation();
		yield return new WaitForSeconds(0.5f);
		_columns[1].StartAnimation();
	}

	protected override void OnAvatarLoaded(LoadedAvatarData data)
	{
		for (int i = 0; i < _columns.Length; i++)
		{
			_columns[i].OnAvatarLoaded(data);
		}
	}
}
