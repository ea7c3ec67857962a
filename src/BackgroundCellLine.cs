/*
 * A serializable array of GameObjects, so one row of objects can be set in the Unity inspector.
 */
using UnityEngine;

[System.Serializable]
public class BackgroundCellLine
{
    public GameObject[] Item;
}
