// Stand-in for the 2D Toolkit (tk2d) UI and camera components: tk2dUIItem (a button),
// tk2dUIScrollableArea, tk2dUIMask and tk2dCameraAnchor. Nothing is drawn or touched here;
// the host's `click NAME` calls tk2dUIItem.SimulateClick, which fires the button's click events
// as a tap on it would.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public event Action OnClick;
	public event Action<tk2dUIItem> OnClickUIItem;

	/// <summary>
	/// A tap on the button: fires OnClick, then OnClickUIItem(this). An inactive object or a
	/// disabled item takes no taps, as in Unity; then nothing fires and false is returned.
	/// </summary>
	public bool SimulateClick()
	{
		if (!enabled || !gameObject.activeInHierarchy)
			return false;
		if (OnClick != null)
			OnClick();
		if (OnClickUIItem != null)
			OnClickUIItem(this);
		return true;
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	/// <summary>Length of the scrolled content, set by the game as it adds entries.</summary>
	public float ContentLength { get; set; }

	/// <summary>Length of the visible window (a prefab value, 0 on a blank placeholder).</summary>
	public float VisibleAreaLength { get; set; }
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dUIMask : MonoBehaviour
{
}

public class tk2dCameraAnchor : MonoBehaviour
{
	/// <summary>The camera whose edges the anchor follows; kept only.</summary>
	public Camera AnchorCamera { get; set; }
}
