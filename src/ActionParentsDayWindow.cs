/*
 * Empty window type that inherits everything from BaseWindow and adds no behaviour.
 */
using UnityEngine;

public class ActionParentsDayWindow : BaseWindow
{
	
}
