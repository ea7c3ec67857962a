/*
 * Reveals hidden objects after repeated presses: the first 47 presses only count, and every press
 * after that activates them.
 */
using UnityEngine;

public class HiddenObjects : MonoBehaviour {
    [SerializeField] private tk2dUIItem _button;
    [SerializeField] private GameObject _hiddenObjects;
	
    /// <summary>
    /// The count is not reset on disable, so presses add up across enable cycles.
    /// </summary>
    private int _pressCounts;

    private void OnEnable() {
        _button.OnClickUIItem += _button_OnClickUIItem;
    }

    private void _button_OnClickUIItem(tk2dUIItem obj) {
        if(_pressCounts < 47)
            _pressCounts ++;
        else
            _hiddenObjects.SetActive(true);
    }

    private void OnDisable() {
        _button.OnClickUIItem -= _button_OnClickUIItem;
    }
}
