/*
 * Adds no members of its own, so this window behaves exactly as its BaseInfoWindow base.
 */
using UnityEngine;

public class MakeAWordActionWindow : BaseInfoWindow
{
}
