/*
 * Decides whether a net can catch a given item.
 */
using UnityEngine;

public class Net : BaseItem
{
	/// <summary>
	/// Returns true when the item, taken as a Tile, is a simple tile or sits on a locust. The item
	/// must be a Tile.
	/// </summary>
	public static bool CanCatch(BaseItem item)
	{
		bool result = false;
		if ((item as Tile).IsSimpleTile())
		{
			result = true;
		}
		if ((item as Tile).IsOnLocust())
		{
			result = true;
		}
		return result;
	}
}
