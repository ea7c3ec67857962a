/*
 * Pairs an item type with a Package flag, copied by value.
 */
using UnityEngine;
using System;

public struct FieldItemData
{
		public ItemType Type;
		public bool Package;
}
