/*
 * Fills the scrollable start list: persons are sorted, each becomes a row whose index is its
 * placement, and short lists are padded with filler rows.
 */
using System;
using System.Security;
using System.Linq;

using Facebook.Unity;


using UnityEngine;

public class EllaVexStart : EllaVexController
{
 [SerializeField] private EllaVexPersonData[] _personsArray;

 public DEllaVexController dEllaVexController;


 public override void Init(EllaVexPersonData player, EllaVexPersonData[] others = null, bool callFromChampionList = false)
 {
  base.Init(player, others, false);
  _personsArray = _persons.ToArray();
  System.Array.Sort(_personsArray);

  LoadAvatars();
  RefreshGraphics();
 }

 protected override void RefreshGraphics()
 {
  dEllaVexController.Init(); //initiate scroller

  for(int i = 0; i < _personsArray.Length ; ++i)
  {
   dEllaVexController.InstantiateEntry(_personsArray[i], i);
  }

  // The list always shows at least four rows, so two persons get two filler rows after them.
  if(_personsArray.Length < 4)
  {
   for(int i = 0; i < (4 - _personsArray.Length); ++i)
   {
    dEllaVexController.InstantiateDummy();
   }   
  }

  dEllaVexController.FinisfScrolableInitialization();
 }

 protected override void OnAvatarLoaded(LoadedAvatarData data)
 {
  // Row index i is person i because persons are added in order before any filler row.
  for (int i = 0; i < _personsArray.Length; i++)
  {
   dEllaVexController.OnAvatarLoaded(i, data);
  }
 }
}
