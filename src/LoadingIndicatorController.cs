/*
 * Shows the loading indicator with every anchor bound to the given camera, and hides it with the
 * anchors' camera cleared.
 */
using UnityEngine;

public class LoadingIndicatorController : MonoBehaviour
{
	[SerializeField] private tk2dCameraAnchor[] anchors;
	
	public void ShowLoadingIndicator(Camera targetCamera)
	{
		gameObject.SetActive(true);
		foreach (var anchor in anchors)
		{
			anchor.AnchorCamera = targetCamera;
		}
	}

	public void HideLoadingIndicator()
	{
		gameObject.SetActive(false);
		foreach (var anchor in anchors)
		{
			anchor.AnchorCamera = null;
		}
	}

}
