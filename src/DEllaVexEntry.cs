/*
 * One row of the scrollable list. Initialize fills in the name, score and person id, or the
 * add-friend text. SetFrameType picks the frame sprite and nudges the placeholder and the avatar,
 * and InitializeDummy hides both content blocks for filler rows. A click on the row opens the
 * friend invite flow of the current social network, and the row's own avatar handler replaces the
 * placeholder once a texture with its person id arrives.
 */
using UnityEngine;

public class DEllaVexEntry : BaseEllaVexItem
{
	[SerializeField] private TextMeshController _nameTextMesh;
	[SerializeField] private GameObject _scoreParent;
	public GameObject avatarBlock;
	public GameObject textBlock;
	public tk2dSprite avatarFrame;

	EllavexPlayersVariants myFrameType;

	public void InitializeDummy()
	{
		avatarBlock.SetActive(false);
		textBlock.SetActive(false);
	}

	void OnEnable()
	{
		// The tk2dUIItem is looked up on this object, so the row must carry one, as the
		// controller's generated prefab does.
		this.gameObject.GetComponent<tk2dUIItem>().OnClickUIItem += OnInvitePressed;
	}
	
	void OnDisable()
	{
		this.gameObject.GetComponent<tk2dUIItem>().OnClickUIItem -= OnInvitePressed;
	}

	private void OnInvitePressed (tk2dUIItem buttonObj)
	{
		var sNetworkWorker = AppController.GetInstance().SocialWorker;

		// Facebook and OK use the social worker's invite window; VK opens the separate VkInvite
		// window instead.
		if (sNetworkWorker.GetCurrentType() == SocialNetworkType.Facebook)
		{
			sNetworkWorker.ShowInviteFriendsWindow(InviteWindowMode.Invite);
		}
		if (sNetworkWorker.GetCurrentType() == SocialNetworkType.VK)
		{
			AppController.GetInstance().WindowsController.ShowWindow(WindowType.VkInvite);
		}
		if (sNetworkWorker.GetCurrentType() == SocialNetworkType.OK)
		{
			sNetworkWorker.ShowInviteFriendsWindow(InviteWindowMode.Invite);
		}
	}

	public void SetFrameType(EllavexPlayersVariants frameType = EllavexPlayersVariants.Default)
	{
		myFrameType = frameType;
		switch (frameType)
		{
			case EllavexPlayersVariants.Gold:
				avatarFrame.SetSprite ("ulw_Gold");
				TopScoreDummyReplacement();
				break;
			case EllavexPlayersVariants.Silver:
				avatarFrame.SetSprite ("ulw_Silver");
				TopScoreDummyReplacement();
				break;
			case EllavexPlayersVariants.Bronze:
				avatarFrame.SetSprite ("ulw_Bronze");
				TopScoreDummyReplacement();
				break;
			case EllavexPlayersVariants.Player:
				avatarFrame.SetSprite ("ulw_Player");
				PictureFrameReplacement();
				TopScoreDummyReplacement();
				break;
			case EllavexPlayersVariants.Default:
				avatarFrame.SetSprite ("ulw_Default");
				PictureFrameReplacement();
				TopScoreDummyReplacement();
				break;
		}
	}

	public void TopScoreDummyReplacement()
	{
		// The shift is relative to the current world position, 5 left and 1 up, so each call adds
		// to the last; the controller calls SetFrameType once per row.
		this._dummy.gameObject.transform.position = new Vector3 (_dummy.gameObject.transform.position.x - 5f, _dummy.gameObject.transform.position.y + 1f, _dummy.gameObject.transform.position.z);

	}

	private void PictureFrameReplacement()
	{
		// Lowers the real avatar by 1.5 world units from where it is now, adding up over repeated
		// calls like the placeholder shift.
		_realAvatarRenderer.gameObject.transform.position = new Vector3 (_realAvatarRenderer.gameObject.transform.position.x, _realAvatarRenderer.gameObject.transform.position.y - 1.5f, _realAvatarRenderer.gameObject.transform.position.z);
	}

	public override void Initialize(EllaVexPersonData person)
	{
		base.Initialize(person);
		if (person == null)
		{
			_nameTextMesh.Text = LangManager.GetText(LangElement.level_dialog_add_msg);
			_nameTextMesh.Commit();
			_scoreParent.SetActive(false);
		}
		else
		{
			string name = person.Name;
			// Names longer than 12 characters are cut to their first 12: ABCDEFGHIJKLMN becomes
			// ABCDEFGHIJKL.
			if (name.Length > 12)
			{
				name = name.Substring (0, 12);
			}
			_nameTextMesh.Text = name;
			_nameTextMesh.Commit();

			_scoreParent.SetActive(true);
			_scoreTextMesh.Text = person.Score.ToString();
			_scoreTextMesh.Commit();
			_personId = person.Id; 
		}
	}

	/// <summary>
	/// This is declared virtual rather than override. It runs only when called through a
	/// DEllaVexEntry reference, as the controller does.
	/// </summary>
	public virtual void OnAvatarLoaded(LoadedAvatarData data)
	{
		if (data != null && !string.IsNullOrEmpty(_personId) && data.Id == _personId)
		{
			_realAvatarRenderer.enabled = true;
			_realAvatarRenderer.material.mainTexture = data.Texture;
			_dummy.gameObject.SetActive(false);
		}
	}
}
