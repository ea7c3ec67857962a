/*
 * Labels a button and runs a caller-given action on each click. Initialise subscribes and
 * OnDisable unsubscribes, so clicks after re-enabling need another Initialise call.
 */
using UnityEngine;

public class ButtonPreciseUI : MonoBehaviour
{
	[SerializeField] private tk2dUIItem _mainButton;
	[SerializeField] private TextMeshController _buttonTMC;
	
	private System.Action _requestedAction; 
	
	public void Initialise(string buttonText, System.Action requestedAction) {
		_requestedAction = requestedAction;
		_buttonTMC.Text = buttonText;
		_buttonTMC.Commit();
		_mainButton.OnClickUIItem += _mainButton_OnClickUIItem;
	}

	private void OnDisable() {
		_mainButton.OnClickUIItem -= _mainButton_OnClickUIItem;
	}

	private void _mainButton_OnClickUIItem(tk2dUIItem obj) {
		_requestedAction.Invoke(); 
	}

}
