/*
 * Seven colors numbered from zero, then none as value seven.
 */
using UnityEngine;

public enum TaskColor
{
	red,
	green,
	blue,
	yellow,
	purple,
	orange,
	white,
	none
}
