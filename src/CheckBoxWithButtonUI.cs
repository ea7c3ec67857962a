/*
 * Checkbox whose state changes only after the caller confirms. A click passes the proposed new
 * state to the caller's action, and the state flips only when the callback returned by Initialise
 * is called with true.
 */
using UnityEngine;

public class CheckBoxWithButtonUI : MonoBehaviour
{
	[SerializeField] private tk2dUIItem _mainButton;
	[SerializeField] private TextMeshController _buttonTMC;
	[SerializeField] private tk2dSprite _checkMark;
	
	bool _checkStatus;
	System.Action<bool> _requestedAction; 
	System.Action<bool> _requestedActionComplete; 
	
	public System.Action<bool> Initialise(bool checkStatus, string buttonText, System.Action<bool> requestedAction) {
		_checkStatus = checkStatus;
		
		_checkMark.gameObject.SetActive(_checkStatus);
		
		_requestedAction = requestedAction;
		_requestedActionComplete = _ActionsDone; 
		_buttonTMC.Text = buttonText;
		_buttonTMC.Commit();
		// Removing before adding keeps repeated Initialise calls from stacking click handlers.
		_mainButton.OnClickUIItem -= _mainButton_OnClickUIItem;
		_mainButton.OnClickUIItem += _mainButton_OnClickUIItem;
		
		return _requestedActionComplete;
	}

	private void OnDisable() {
		_mainButton.OnClickUIItem -= _mainButton_OnClickUIItem;
	}

	private void _mainButton_OnClickUIItem(tk2dUIItem obj) {
		
		_requestedAction.Invoke(!_checkStatus); 
	}
	
	private void _ActionsDone(bool success)
	{
		if (success)
		{
			// Starting unchecked, a click asks for true; calling the callback with true checks the
			// box, and calling it with false leaves it unchecked.
			_checkStatus = !_checkStatus;
			_checkMark.gameObject.SetActive(_checkStatus);
		}
	}
}
