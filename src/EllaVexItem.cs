/*
 * A list item that shows a person's name and score, or for an empty slot the add text and an
 * invite button. OnInviteButtonPressed fires only from an item that has no person id.
 */
using System;
using UnityEngine;

public class EllaVexItem : BaseEllaVexItem
{
	[SerializeField] private TextMeshController _nameTextMesh;
	[SerializeField] private GUILocalizedText _inviteButtonText;
	[SerializeField] private tk2dUIItem _inviteButton;
	[SerializeField] private GameObject _scoreParent;

	public event Action OnInviteButtonPressed;

	public override void Initialize(EllaVexPersonData person)
	{
		base.Initialize(person);
		if (person == null)
		{
			_nameTextMesh.Text = LangManager.GetText(LangElement.level_dialog_add_msg);
			_nameTextMesh.Commit();
			_inviteButton.gameObject.SetActive(true);
			_inviteButtonText.UpdateText(null);
			_scoreParent.SetActive(false);
		}
		else
		{
			_nameTextMesh.Text = person.Name;
			_nameTextMesh.Commit();
			_inviteButton.gameObject.SetActive(false);
			_scoreParent.SetActive(true);
			_scoreTextMesh.Text = person.Score.ToString();
			_scoreTextMesh.Commit();
			_personId = person.Id;
		}
	}

	private void OnEnable()
	{
		_inviteButton.OnClickUIItem += InviteButton_OnClickUIItem;
	}

	private void OnDisable()
	{
		_inviteButton.OnClickUIItem -= InviteButton_OnClickUIItem;
	}

	private void InviteButton_OnClickUIItem (tk2dUIItem obj)
	{
		// _personId is set only in the filled branch and is not cleared in the empty one, so an
		// item keeps it after it has once shown a person.
		if (String.IsNullOrEmpty(_personId) && OnInviteButtonPressed != null)
		{
			OnInviteButtonPressed();
		}
	}
}
