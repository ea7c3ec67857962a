using UnityEngine;

/// <summary>
/// Base of every window. A window registers with the WindowsController when it is created (as
/// Unity instantiates its prefab) and leaves it, destroyed, when it closes.
/// </summary>
public class BaseWindow : MonoBehaviour
{
	protected WindowsController _windowsController;

	/// <summary>
	/// The type it was shown for; null for a window placed without WindowsController.ShowWindow.
	/// </summary>
	public WindowType? ShownType { get; set; }

	private void Awake()
	{
		_windowsController = AppController.GetInstance().WindowsController;
		_windowsController.OnWindowCreated(this);
	}

	private void OnDestroy()
	{
		if (_windowsController != null)
		{
			_windowsController.OnWindowDestroyed(this);
		}
	}

	/// <summary>
	/// Closes the window: it leaves the open list and is destroyed at the end of the frame.
	/// </summary>
	protected void OnWindowClose()
	{
		_windowsController.CloseWindow(this);
	}
}
