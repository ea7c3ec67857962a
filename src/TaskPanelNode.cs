/*
 * Displays one task's icon and remaining count, showing a check mark at zero, and caches its world
 * position for GetPos.
 */
using UnityEngine;

public class TaskPanelNode : MonoBehaviour {

	[SerializeField]
	private tk2dSprite taskIcon;
	[SerializeField]
	private TextMesh taskText;

	/// <summary>
	/// Only updated by Init and RefreshPos, so it can lag behind the live transform.
	/// </summary>
	private Vector3 _pos;
	[SerializeField]
	private GameObject _check;

	public void Init(TaskType type, int value)
	{
		gameObject.SetActive(true);
		taskIcon.SetSprite(TaskParticlesController.GetSpriteName(type));
		RefreshText(value);
		_pos = gameObject.transform.position;
		_check.SetActive(false);
	}

	public void RefreshPos()
	{
		_pos = gameObject.transform.position;
	}

	public Vector3 GetPos()
	{
		return _pos;
	}

	public void RefreshText(int value)
	{
		if(value == 0)
		{
			if(!_check.activeInHierarchy)
				_check.SetActive(true);
		}
		else
			_check.SetActive(false);

		taskText.text = value.ToString();
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}
}
