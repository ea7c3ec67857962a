/*
 * Builds a vertical scrollable list of rows copied from EntryGO inside ContainerArea. Init
 * destroys the rows of the previous build and resets the spawn position and the scroll length.
 * Each InstantiateEntry or InstantiateDummy then places one row below the last, grows the scroll
 * content by a fixed step and appends the row to a list whose index is the creation order.
 * OnAvatarLoaded uses that index to reach one row.
 */
using System;
using Facebook.Unity;
using System.Linq;

using UnityEngine;
using System.Collections.Generic;


public class DEllaVexController : MonoBehaviour
{
 public GameObject EntryGO;
 public GameObject ContainerArea;
 public int FirstEntryX;
 public int FirstEntryY;
 public int entryScrolableSize;
 public int entrySizeY;
 public tk2dUIScrollableArea scrolableArea;
 public GameObject noOneOnLevel;
 public GameObject someOneOnLevel;

 int ySpawnPositionLast;
 List<DEllaVexEntry> ellaVexButtons;

 int entrysZAxis = 12;


 public void Init()
 {
  // With no prefab, a blank EntryGO is made into the row prefab that the rows are copied from: a
  // DEllaVexEntry with its collider and button, kept inactive as a prefab is not in the scene.
  if (EntryGO.GetComponent<DEllaVexEntry>() == null)
  {
   EntryGO.SetActive(false);
   EntryGO.AddComponent<BoxCollider>();
   EntryGO.AddComponent<tk2dUIItem>();
   EntryGO.AddComponent<DEllaVexEntry>();
  }

  // On the first Init the list is still null, so reading Count throws, and the catch treats that
  // as an empty list.
  try{
   if(ellaVexButtons.Count != 0)
   {
    foreach(var entry in ellaVexButtons)
    {
     GameObject.Destroy(entry.gameObject);
    }
   }
  }catch(NullReferenceException)
  {
   //zero elements
  }

  ySpawnPositionLast = FirstEntryY;
  ellaVexButtons = new List<DEllaVexEntry>();
  scrolableArea.ContentLength = 0;

 }

 public void FinisfScrolableInitialization()
 {
  
 }


 public void InstantiateDummy()
 {
  // No row is made while the container is inactive in the hierarchy, so the list can then hold
  // fewer rows than were requested.
  if(!ContainerArea.activeInHierarchy)
   return;

  var newEntry = InstatiateSingleDummy(FirstEntryX, ySpawnPositionLast);
  ellaVexButtons.Add(newEntry);
  // With FirstEntryY 0 and entrySizeY 60, rows land at y 0, -60 and -120.
  ySpawnPositionLast -= entrySizeY;
  scrolableArea.ContentLength += entryScrolableSize;
 }

 public void InstantiateEntry(EllaVexPersonData item, int placement)
 {
  if(!ContainerArea.activeInHierarchy)
   return;

  var newEntry = InstatiateSingleEntry(FirstEntryX, ySpawnPositionLast, placement, item);
  ellaVexButtons.Add(newEntry);
  ySpawnPositionLast -= entrySizeY;
  scrolableArea.ContentLength += entryScrolableSize;
 }

 DEllaVexEntry InstatiateSingleEntry(int x, int y, int placement, EllaVexPersonData item)
 {
  var addedGameObject = GameObject.Instantiate(EntryGO);
  addedGameObject.SetActive(true);
  addedGameObject.transform.parent = ContainerArea.transform;
  addedGameObject.transform.localPosition = new Vector3(x, y, entrysZAxis);

  var dEllaVexScript = addedGameObject.GetComponent<DEllaVexEntry>();
  dEllaVexScript.Initialize (item);

  // The first placement decides which banner shows: the nobody-on-level banner when that top entry
  // is the player with score 0, otherwise the other one.
  if(placement == 0)
  {
   if(item.isPlayer && item.Score == 0)
   {
    someOneOnLevel.SetActive(false);
    noOneOnLevel.SetActive(true);
   }
   else
   {
    someOneOnLevel.SetActive(true);
    noOneOnLevel.SetActive(false);
   }
  }

  // The top three placements keep their medal frame even for the player; a player further down
  // gets the Player frame through placement -1.
  if(placement > 2 && item.isPlayer)
  {
   placement = -1;
  }

  switch (placement)
  {
   case 0:
    dEllaVexScript.SetFrameType (EllavexPlayersVariants.Gold);
    break;
   case 1:
    dEllaVexScript.SetFrameType (EllavexPlayersVariants.Silver);
    break;
   case 2:
    dEllaVexScript.SetFrameType (EllavexPlayersVariants.Bronze);
    break;
   case -1:
    dEllaVexScript.SetFrameType (EllavexPlayersVariants.Player);
    break;
   default:
    dEllaVexScript.SetFrameType (EllavexPlayersVariants.Default);
    break;
  }

  return dEllaVexScript;
 }

 DEllaVexEntry InstatiateSingleDummy(int x, int y)
 {
  var addedGameObject = GameObject.Instantiate(EntryGO);
  addedGameObject.SetActive(true);
  addedGameObject.transform.parent = ContainerArea.transform;
  addedGameObject.transform.localPosition = new Vector3(x, y, entrysZAxis);

  var dEllaVexScript = addedGameObject.GetComponent<DEllaVexEntry>();
  dEllaVexScript.InitializeDummy ();
  // Filler rows have their collider turned on so they can receive clicks.
  var dCollider = dEllaVexScript.GetComponent<BoxCollider> ();
  dCollider.enabled = true;

  return dEllaVexScript;
 }

 public void OnAvatarLoaded(int buttonNumber, LoadedAvatarData data)
 {
  if (buttonNumber < 0 || buttonNumber >= ellaVexButtons.Count)
  {
   return;
  }
  ellaVexButtons[buttonNumber].GetComponent<DEllaVexEntry>().OnAvatarLoaded(data);
 }
}
